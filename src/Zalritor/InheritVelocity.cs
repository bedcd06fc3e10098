using UnityEngine;

namespace Zalritor
{
	// Moves its object by a velocity that decays by frict every frame.
	public class InheritVelocity : MonoBehaviour
	{
		public Vector3 vel;
		public float frict = 1;

		public void init(Vector3 _vel, float _frict)
		{
			vel = _vel;
			frict = _frict;
		}

		void Update()
		{
			transform.position += vel * Time.deltaTime;
			vel *= frict;
		}
	}
}
