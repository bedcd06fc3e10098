/*
 * Creates three 3D audio sources on first use. One-shots share one source, while the jump and
 * turbo loops each get their own. Volumes are scaled by the game's sfx setting.
 */
using UnityEngine;

namespace Zalritor
{
	// Car audio: one-shot clips on one source, the jump and turbo loops on their own sources.
	public class CarSound : MonoBehaviour
	{
		public AudioClip explodeClip;
		public AudioClip jumpClip;
		public AudioClip splashClip;
		public AudioClip turboClip;
		public float volume = 1;
		AudioSource sfx, jumpSrc, turboSrc;

		public void init()
		{
			// Later calls return early, so the sources are added only once however often init
			// runs.
			if (sfx)
				return;
			sfx = addSource(false);
			jumpSrc = addSource(true);
			turboSrc = addSource(true);
		}

		AudioSource addSource(bool loop)
		{
			AudioSource src = gameObject.AddComponent<AudioSource>();
			src.loop = loop;
			src.spatialBlend = 1;
			return src;
		}

		float vol()
		{
			// Without a Game instance the component's own volume is used unscaled.
			return Game.s ? volume * Game.s.sfxVol : volume;
		}

		void oneShot(AudioClip clip)
		{
			if (!clip)
				return;
			init();
			sfx.PlayOneShot(clip, vol());
		}

		void startLoop(bool jumpLoop, AudioClip clip)
		{
			if (!clip)
				return;
			init();
			AudioSource src = jumpLoop ? jumpSrc : turboSrc;
			// A loop that is already playing is left alone, so repeated calls neither restart it
			// nor pick up a newer volume.
			if (src.isPlaying)
				return;
			src.clip = clip;
			src.volume = vol();
			src.Play();
		}

		/// <summary>
		/// Both loops are stopped first, so only the explosion clip is heard.
		/// </summary>
		public void explode()
		{
			stopJump();
			stopTurbo();
			oneShot(explodeClip);
		}

		public void jump()
		{
			startLoop(true, jumpClip);
		}

		public void stopJump()
		{
			if (jumpSrc && jumpSrc.isPlaying)
				jumpSrc.Stop();
		}

		public void splash()
		{
			oneShot(splashClip);
		}

		public void startTurbo()
		{
			startLoop(false, turboClip);
		}

		public void stopTurbo()
		{
			if (turboSrc && turboSrc.isPlaying)
				turboSrc.Stop();
		}

		void OnDestroy()
		{
			stopJump();
			stopTurbo();
		}
	}
}
