using UnityEngine;
using System.Collections.Generic;

namespace Zalritor
{
	// Keeps the bot players and reports their flag grabs and captures to the game.
	public class BotManager : MonoBehaviour
	{
		public static BotManager s;
		public List<Player> bots = new List<Player>();

		void Awake()
		{
			s = this;
		}

		public void flagGrab(Flag flag, mgCar car)
		{
			print(car.player.nickname + " grabbed flag " + (flag ? flag.teamNameTxt : string.Empty));
		}

		public void flagWon(mgCar car)
		{
			if (car.player.teamNameEnum == TeamName.Blue)
				Game.s.teamBlueFlags++;
			else if (car.player.teamNameEnum == TeamName.Red)
				Game.s.teamRedFlags++;
			Game.s.flagCaptured(car);
		}
	}
}
