/*
 * Keeps a mine's age and, on the first explode call only, spawns the effect, configures its
 * Explosion and destroys the mine.
 */
using UnityEngine;

namespace Zalritor
{
	// Mine: counts its age; explode() spawns the blast and removes the mine.
	public class ExplosiveMine : MonoBehaviour
	{
		public GameObject explosionFX;
		public float force = 20000;
		public float playerForceCoef = 1;
		public float radius = 15;
		public float damageCoef = 1;
		public float timeAlive;
		[HideInInspector] public bool hasExploded;

		void Update()
		{
			timeAlive += Time.deltaTime;
		}

		public void explode()
		{
			if (hasExploded)
				return;
			hasExploded = true;
			if (explosionFX)
			{
				GameObject obj = Instantiate(explosionFX, transform.position, Quaternion.identity);
				Explosion ex = obj.GetComponent<Explosion>();
				// Zero velocity keeps the spawned blast where the mine was.
				if (ex)
					ex.init(force, playerForceCoef, radius, damageCoef, Vector3.zero);
			}
			Destroy(gameObject);
		}
	}
}
