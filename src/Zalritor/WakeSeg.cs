/*
 * Grows a wake piece in x and z from its Awake scale and destroys it after lifeTime seconds.
 * setParent moves it under the map's world transform and turns off collisions between it and the
 * car's colliders.
 */
using UnityEngine;

namespace Zalritor
{
	// One boat wake segment: spreads out and disappears after lifeTime seconds.
	public class WakeSeg : MonoBehaviour
	{
		public float lifeTime = 3;
		public float growRate = 0.5f;
		[HideInInspector] public mgCar car;
		float age;
		Vector3 startScale;

		void Awake()
		{
			startScale = transform.localScale;
		}

		public void setParent(mgCar _car)
		{
			car = _car;
			if (MapManager.s && MapManager.s.worldTF)
				transform.parent = MapManager.s.worldTF;
			Collider myCol = GetComponent<Collider>();
			if (myCol && car)
				foreach (Collider col in car.GetComponentsInChildren<Collider>())
					Physics.IgnoreCollision(myCol, col);
		}

		void Update()
		{
			age += Time.deltaTime;
			// A growRate of 0.5 at age 2 gives a factor of 2, doubling x and z while y stays at
			// its start value.
			float sc = 1 + age * growRate;
			transform.localScale = new Vector3(startScale.x * sc, startScale.y, startScale.z * sc);
			if (age >= lifeTime)
				Destroy(gameObject);
		}
	}
}
