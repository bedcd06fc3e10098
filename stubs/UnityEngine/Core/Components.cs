// Stand-in for the Unity engine: renderers, materials, lights, cameras, audio, text meshes and assets as plain field holders (nothing is drawn or played).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Material : Object
	{
		public Color color { get; set; } = Color.white;
		public Texture mainTexture { get; set; }
		public Material() { name = "Material"; }
		public Material(Material source) { name = source.name; color = source.color; mainTexture = source.mainTexture; }
	}

	public class Renderer : Component
	{
		public bool enabled { get; set; } = true;
		public Material sharedMaterial { get; set; }
		public Material[] sharedMaterials { get; set; } = new Material[0];
		bool own, ownAll;
		public Material material
		{
			get { if (!own) { own = true; sharedMaterial = sharedMaterial == null ? new Material() : new Material(sharedMaterial); if (sharedMaterials.Length > 0) sharedMaterials[0] = sharedMaterial; } return sharedMaterial; }
			set { sharedMaterial = value; own = true; if (sharedMaterials.Length > 0) sharedMaterials[0] = value; }
		}
		public Material[] materials
		{
			get
			{
				if (sharedMaterials.Length == 0) sharedMaterials = new[] { material };
				if (!ownAll) { ownAll = true; for (int i = 0; i < sharedMaterials.Length; i++) if (sharedMaterials[i] != null && !(i == 0 && own)) sharedMaterials[i] = new Material(sharedMaterials[i]); if (sharedMaterials[0] != null) { sharedMaterial = sharedMaterials[0]; own = true; } }
				return sharedMaterials;
			}
			set { sharedMaterials = value ?? new Material[0]; }
		}
		internal override void OnCloned() { own = ownAll = false; sharedMaterials = (Material[])sharedMaterials.Clone(); }
	}
	public class MeshRenderer : Renderer { }
	public class SkinnedMeshRenderer : Renderer { }
	public class TrailRenderer : Renderer
	{
		public float time { get; set; } = 5;
		public float widthMultiplier { get; set; } = 1;
		public float minVertexDistance { get; set; } = 0.1f;
		public void Clear() { }
	}

	public class Light : Behaviour
	{
		public Color color { get; set; } = Color.white;
	}

	public class Camera : Behaviour
	{
		public float fieldOfView { get; set; } = 60;
		public static Camera main
		{
			get { foreach (Camera c in Engine.cameras) if (!c.destroyed && c.enabled && c.go.live && c.CompareTag("MainCamera")) return c; return null; }
		}
		float Focal { get { return Screen.height * 0.5f / Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); } }
		public Ray ScreenPointToRay(Vector3 pos)
		{
			Vector3 d = new Vector3(pos.x - Screen.width * 0.5f, pos.y - Screen.height * 0.5f, Focal);
			// The ray starts at the camera position and ignores the viewport rect; Unity starts it
			// on the near clip plane.
			return new Ray(transform.position, transform.TransformDirection(d));
		}
		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 l = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float z = Math.Abs(l.z) < 1e-6f ? 1e-6f : l.z;
			return new Vector3(Screen.width * 0.5f + l.x / z * Focal, Screen.height * 0.5f + l.y / z * Focal, l.z);
		}
	}

	public class AudioClip : Object { public float length { get; set; } }
	public class AudioSource : Behaviour
	{
		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1;
		public float pitch { get; set; } = 1;
		public bool loop { get; set; }
		public float spatialBlend { get; set; }
		public float dopplerLevel { get; set; } = 1;
		bool playing; double started;
		/// <summary>
		/// Pitch is ignored, so a clip counts as playing for exactly its length in simulated
		/// seconds, while in Unity pitch changes how long it plays.
		/// </summary>
		public bool isPlaying { get { return playing && (loop || Time.now < started + (clip != null ? clip.length : 0)); } }
		public void Play() { playing = true; started = Time.now; }
		public void Stop() { playing = false; }
		/// <summary>
		/// Neither overload sounds or touches isPlaying, whereas in Unity PlayOneShot plays the
		/// clip and isPlaying is true while it does.
		/// </summary>
		public void PlayOneShot(AudioClip clip) { }
		public void PlayOneShot(AudioClip clip, float volumeScale) { }
	}
	public static class AudioListener
	{
		public static float volume { get; set; } = 1;
	}

	public class TextMesh : Component
	{
		public string text { get; set; } = "";
	}

	public class Texture : Object
	{
		int w, h;
		public virtual int width { get { return w; } set { w = value; } }
		public virtual int height { get { return h; } set { h = value; } }
	}
	public class Texture2D : Texture { public Texture2D(int width, int height) { this.width = width; this.height = height; } }
	public class Sprite : Object
	{
		/// <summary>
		/// The texture, rect and pivot are ignored and an empty sprite comes back, unlike Unity,
		/// which builds the sprite from them.
		/// </summary>
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return new Sprite(); }
	}
	public class TextAsset : Object
	{
		readonly string content;
		public TextAsset() : this("") { }
		public TextAsset(string text) { content = text ?? ""; }
		public string text { get { return content; } }
		public override string ToString() { return content; }
	}

	public static class RenderSettings
	{
		public static bool fog { get; set; }
	}
}
