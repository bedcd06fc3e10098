/*
 * Tracks a building's health, which never drops below zero, and picks the nearest of a given set
 * of buildings.
 */
using UnityEngine;

namespace Zalritor
{
	// Destructible building; victims shelter in the ones listed by GameManagerDefend.
	public class Building : MonoBehaviour
	{
		public float health = 100;
		[HideInInspector] public Transform tf;

		void Awake()
		{
			tf = transform;
		}

		public void addHealth(float amount)
		{
			health += amount;
			if (health < 0)
				health = 0;
		}

		/// <summary>
		/// Null entries are skipped, and an empty or all-null array returns null. Squared distances
		/// keep the same order as real distances, so no square root is needed.
		/// </summary>
		public static Building getClosestBuilding(Vector3 pos, Building[] buildings)
		{
			Building best = null;
			float bestDist = Mathf.Infinity;
			foreach (Building b in buildings)
			{
				if (b == null)
					continue;
				float d = (b.transform.position - pos).sqrMagnitude;
				if (d < bestDist)
				{
					bestDist = d;
					best = b;
				}
			}
			return best;
		}
	}
}
