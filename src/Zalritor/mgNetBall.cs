using UnityEngine;

namespace Zalritor
{
	// Ball pushed along the velocity of the shots that hit it.
	public class mgNetBall : MonoBehaviour
	{
		public float hitForce = 20;
		[HideInInspector] public Rigidbody rb;

		void Awake()
		{
			rb = GetComponent<Rigidbody>();
		}

		public void hit(mgProjectile projectile)
		{
			if (!rb || projectile == null)
				return;
			rb.AddForce(projectile.velocity.normalized * hitForce * rb.mass, ForceMode.Impulse);
		}
	}
}
