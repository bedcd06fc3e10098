using UnityEngine;
using System.Collections.Generic;

namespace Zalritor
{
	// Manager of the Defend (rescue victims) mode: victim homes, escape vehicles, rescue count.
	public class GameManagerDefend : MonoBehaviour
	{
		public static GameManagerDefend s;
		public List<Building> victimHomes = new List<Building>();
		[HideInInspector] public int numVictimsRescued;

		void Awake()
		{
			s = this;
		}

		// Nearest home entrance point: with goal=false the "Entrance" points around the homes,
		// with goal=true the "Goal" triggers inside them (a victim that reached an entrance walks in).
		// Falls back to the other kind when a home has none of the asked kind.
		public GameObject getClosestVictimHomeEntrance(Vector3 pos, bool goal = false)
		{
			GameObject best = findClosest(pos, goal);
			if (best == null)
				best = findClosest(pos, !goal);
			return best;
		}

		GameObject findClosest(Vector3 pos, bool goal)
		{
			GameObject best = null;
			float bestDist = Mathf.Infinity;
			foreach (Building home in victimHomes)
			{
				if (home == null)
					continue;
				foreach (Transform t in home.GetComponentsInChildren<Transform>())
				{
					bool match = goal ? t.name == "Goal" : t.name.StartsWith("Entrance");
					if (!match)
						continue;
					float d = (t.position - pos).sqrMagnitude;
					if (d < bestDist)
					{
						bestDist = d;
						best = t.gameObject;
					}
				}
			}
			return best;
		}

		// Nearest escape or pick-up vehicle that has someone in it (its player becomes the savior).
		public PlayerEntity getEscapeVehicleNearest(Vector3 pos)
		{
			PlayerEntity best = null;
			float bestDist = Mathf.Infinity;
			foreach (PlayerEntity e in FindObjectsOfType<PlayerEntity>())
			{
				mgCar car = e as mgCar;
				if (e.player == null || !((car != null && car.isEscapeVehicle) || e.isPickUp || e.gameObject.tag == "PickUpCar"))
					continue;
				float d = (e.transform.position - pos).sqrMagnitude;
				if (d < bestDist)
				{
					bestDist = d;
					best = e;
				}
			}
			return best;
		}

		public void rewardRescue(BotBrain botBrain)
		{
			numVictimsRescued++;
			print("Victim rescued (" + numVictimsRescued + ")" + (botBrain ? " by " + botBrain.name : string.Empty));
		}
	}
}
