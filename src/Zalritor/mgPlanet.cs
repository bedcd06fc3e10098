/*
 * Keeps a list of rigidbodies, seeded in Start from the active scene bodies and extended through
 * addRigidbody. Each FixedUpdate drops destroyed bodies and accelerates the rest toward the
 * centre.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Zalritor
{
	// Spherical world: pulls its registered rigidbodies toward its centre each physics step.
	public class mgPlanet : MonoBehaviour
	{
		public float gravity = 9.81f;
		public float playerFrict = 1;
		public float waterRadius;
		[HideInInspector] public Transform tf;
		[HideInInspector] public Rigidbody playerRB;
		List<Rigidbody> bodies = new List<Rigidbody>();

		void Awake()
		{
			tf = transform;
		}

		void Start()
		{
			foreach (Rigidbody rb in FindObjectsOfType<Rigidbody>())
				addRigidbody(rb);
		}

		public void addRigidbody(Rigidbody rb)
		{
			// Duplicates are ignored, so a body is not pulled twice per step.
			if (rb && !bodies.Contains(rb))
				bodies.Add(rb);
		}

		public void assignPlayerRB(Rigidbody rb)
		{
			playerRB = rb;
			addRigidbody(rb);
		}

		public Vector3 getUpDir(Vector3 pos)
		{
			return (pos - transform.position).normalized;
		}

		void FixedUpdate()
		{
			// Destroyed bodies are removed before the loop touches them.
			bodies.RemoveAll(rb => !rb);
			foreach (Rigidbody rb in bodies)
				rb.AddForce(-getUpDir(rb.position) * gravity, ForceMode.Acceleration);
		}
	}
}
