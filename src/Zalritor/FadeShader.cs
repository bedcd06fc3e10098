/*
 * Fades the material alpha back toward origAlpha at fadeSpeed per second after any flash. The
 * starting value is read from the material.
 */
using UnityEngine;

namespace Zalritor
{
	// Force-field material: setAlpha flashes the alpha, which then fades back to origAlpha.
	public class FadeShader : MonoBehaviour
	{
		public float origAlpha = 0.2f;
		public float fadeSpeed = 1;
		[HideInInspector] public float alpha;
		Material mat;

		void Awake()
		{
			Renderer r = GetComponent<Renderer>();
			if (r)
				mat = r.material;
			// The inspector value is overwritten by the material's own alpha whenever a renderer
			// material exists.
			if (mat)
				origAlpha = mat.color.a;
			alpha = origAlpha;
		}

		public void setAlpha(float a)
		{
			alpha = a;
			apply();
		}

		public void setOrigAlpha(float a)
		{
			origAlpha = a;
			alpha = a;
			apply();
		}

		void Update()
		{
			if (alpha == origAlpha)
				return;
			// Example: after setAlpha(1) with origAlpha 0.2 and fadeSpeed 1, the fade back takes
			// 0.8 seconds.
			alpha = Mathf.MoveTowards(alpha, origAlpha, fadeSpeed * Time.deltaTime);
			apply();
		}

		void apply()
		{
			if (!mat)
				return;
			Color c = mat.color;
			c.a = alpha;
			mat.color = c;
		}
	}
}
