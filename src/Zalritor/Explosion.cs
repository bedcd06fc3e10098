/*
 * When the blast goes off, every rigidbody within radius gets one explosion force, and the object
 * then drifts each frame until it is destroyed.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Zalritor
{
	// Blast: pushes the rigidbodies in radius away once (players' bodies by force*playerForceCoef),
	// drifts with vel and removes itself after lifeTime seconds.
	public class Explosion : MonoBehaviour
	{
		public float force = 1000;
		public float playerForceCoef = 1;
		public float radius = 10;
		public float damageCoef = 1;
		public float upwardsModifier = 1;
		public float lifeTime = 5;
		public Vector3 vel;
		bool exploded;

		void Start()
		{
			// A blast set up through init has already gone off, so Start does not repeat it.
			if (!exploded)
				explode();
		}

		public void init(float _force, float _playerForceCoef, float _radius, float _damageCoef, Vector3 _vel)
		{
			force = _force;
			playerForceCoef = _playerForceCoef;
			radius = _radius;
			damageCoef = _damageCoef;
			vel = _vel;
			explode();
		}

		void explode()
		{
			exploded = true;
			Vector3 pos = transform.position;
			HashSet<Rigidbody> done = new HashSet<Rigidbody>();
			foreach (Collider col in Physics.OverlapSphere(pos, radius))
			{
				Rigidbody rb = col.attachedRigidbody;
				// Colliders without an attached body fall back to a Rigidbody on their root
				// object.
				if (!rb)
					rb = col.transform.root.GetComponent<Rigidbody>();
				// Bodies with several colliders in range are pushed only once, because the set
				// rejects repeats.
				if (!rb || !done.Add(rb))
					continue;
				float f = rb.GetComponent<PlayerEntity>() ? force * playerForceCoef : force;
				rb.AddExplosionForce(f, pos, radius, upwardsModifier);
			}
			Destroy(gameObject, lifeTime);
		}

		void Update()
		{
			transform.position += vel * Time.deltaTime;
		}
	}
}
