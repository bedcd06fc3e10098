/*
 * Gives a Player its room-side actions. It logs flag grabs, credits the capturing team before
 * telling Game about the capture, and writes the current GameState into the Photon room's custom
 * properties. getRndAvatarConfig builds a random comma-separated avatar string.
 */
using UnityEngine;
using System.Collections;

namespace Zalritor
{
	// Network side of a player in an online room: flag events and the room's game state.
	public class mgNetPlayer : MonoBehaviour
	{
		static readonly string[] avatarParts = { "skin", "hair", "eyes", "mouth", "shirt", "pants", "shoes" };
		const int avatarChoicesPerPart = 8;

		[HideInInspector] public Player player;

		void Awake()
		{
			player = GetComponent<Player>();
		}

		public void flagGrab()
		{
			print(player.nickname + " grabbed the " + player.enemyTeamName + " flag");
		}

		public void flagWon()
		{
			// A player on team none credits neither side, but flagCaptured still runs.
			if (player.teamNameEnum == TeamName.Blue)
				Game.s.teamBlueFlags++;
			else if (player.teamNameEnum == TeamName.Red)
				Game.s.teamRedFlags++;
			Game.s.flagCaptured(player.curEntity);
		}

		public void updateGameStateRoomProp(GameState state)
		{
			// Outside a room nothing is sent.
			if (!PhotonNetwork.inRoom)
				return;
			Hashtable props = new Hashtable();
			props["curGameState"] = state;
			PhotonNetwork.room.SetCustomProperties(props);
		}

		// e.g. "skin=3,hair=0,eyes=5,mouth=1,shirt=7,pants=2,shoes=4"
		public static string getRndAvatarConfig()
		{
			string config = string.Empty;
			foreach (string part in avatarParts)
			{
				if (config.Length > 0)
					config += ",";
				// Unity's integer Random.Range excludes its upper bound, so each part gets a
				// choice from 0 to 7.
				config += part + "=" + Random.Range(0, avatarChoicesPerPart);
			}
			return config;
		}
	}
}
