/*
 * Each physics step, a wheel finds its mgCar among its parents if not yet set and turns the car's
 * engineThrottle into drive. With a WheelCollider the drive becomes motor torque; without one, a
 * downward raycast decides grounding, and a forward force is applied only while the car is active.
 * onGround is recomputed only while the game has isSlowerOffroad set.
 */
using UnityEngine;

namespace Zalritor
{
	// One wheel: drives its car's engineThrottle into the WheelCollider (or, without one, into a
	// raycast wheel) and reports ground contact; onGround marks a wheel off the "Road".
	public class SuperWheel : MonoBehaviour
	{
		public WheelCollider wheelCol;
		public float torqueCoef = 0.25f;
		public float radius = 0.5f;
		[HideInInspector] public bool isGrounded;
		[HideInInspector] public bool onGround;
		[HideInInspector] public mgCar car;

		void Awake()
		{
			if (!wheelCol)
				wheelCol = GetComponent<WheelCollider>();
		}

		void FixedUpdate()
		{
			if (!car)
				car = GetComponentInParent<mgCar>();
			if (!car)
				return;
			// Scaled by mass so heavier cars get the same feel: throttle 0.8, coefficient 0.25 and
			// mass 1000 give 200; with no Rigidbody the mass counts as 1.
			float torque = car.engineThrottle * torqueCoef * (car.rb ? car.rb.mass : 1);
			RaycastHit hit = default(RaycastHit);
			bool hasHit = false;
			if (wheelCol)
			{
				wheelCol.motorTorque = torque;
				isGrounded = wheelCol.isGrounded;
			}
			else
			{
				hasHit = castDown(out hit);
				isGrounded = hasHit;
				if (isGrounded && car.rb && car.isActive)
					car.rb.AddForce(transform.forward * torque / radius);
			}
			// Cleared on every step, so it stays false unless the offroad check below runs and
			// finds a non-Road surface.
			onGround = false;
			// Reuses the hit from the raycast wheel and casts again only when no hit was taken
			// yet.
			if (isGrounded && Game.s && Game.s.isSlowerOffroad && (hasHit || castDown(out hit)))
				onGround = hit.collider.tag != "Road";
		}

		bool castDown(out RaycastHit hit)
		{
			// Reach is the collider radius plus the suspension travel, or the plain radius, plus a
			// 0.1 margin: 0.4 + 0.3 + 0.1 gives 0.8.
			float len = (wheelCol ? wheelCol.radius + wheelCol.suspensionDistance : radius) + 0.1f;
			int mask = ~((1 << LayerMask.NameToLayer("Player")) | (1 << LayerMask.NameToLayer("Ignore Raycast")));
			// A hit on anything under the same root, such as the car's own body, does not count as
			// ground.
			return Physics.Raycast(transform.position, -transform.up, out hit, len, mask) && hit.collider.transform.root != transform.root;
		}
	}
}
