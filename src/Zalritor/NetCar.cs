/*
 * Records which car the component belongs to and whether it is occupied. It hands out finishing
 * ranks from the shared Game.rankCount, together with the time elapsed since the round start.
 */
using UnityEngine;

namespace Zalritor
{
	// Network component on a car's root: who sits in the car and the race ranks won.
	public class NetCar : MonoBehaviour
	{
		[HideInInspector] public mgCar car;
		[HideInInspector] public bool occupied;

		public void enterCar(mgCar _car)
		{
			car = _car;
			occupied = true;
		}

		public void exitCar(mgCar _car)
		{
			car = _car;
			occupied = false;
		}

		public void rankWon()
		{
			// The counter is shared, so each call takes the next rank: the first finisher gets 1,
			// the next 2.
			int rank = ++Game.rankCount;
			mgCar c = car ? car : GetComponent<mgCar>();
			if (c)
			{
				c.rankWon = rank;
				c.rankWonElapsedTime = Time.time - Game.s.startTime;
			}
			print("rankWon: " + rank);
		}

		public void rankWonBot(int photonID)
		{
			Player bot = Game.s.getPlayerWithPhotonID(photonID);
			// Bots unknown to Game are searched in BotManager's list by their photon ID.
			if (bot == null && Game.s.botManager)
				bot = Game.s.botManager.bots.Find(p => p && p.photonID == photonID);
			if (bot == null || bot.drivingCar == null)
				return;
			bot.drivingCar.rankWon = ++Game.rankCount;
			bot.drivingCar.rankWonElapsedTime = Time.time - Game.s.startTime;
			print("rankWonBot: " + bot.nickname + " " + bot.drivingCar.rankWon);
		}
	}
}
