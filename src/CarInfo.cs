/*
 * Stores per-car match results, XP and level, plus a bot flag, photonID and nickname, as plain
 * public fields.
 */
using UnityEngine;

public class CarInfo : MonoBehaviour
{
    public int killsWon = 0;
		public int rankWon = 0;
		public double rankWonElapsedTime = 0;
		public int xpEarned = 0;
		
		public int curXP = 0;
		public int curLevel = 0;

		public bool isBot = false;
		public string photonID = string.Empty;
		public string nickname = string.Empty;

}
