/*
 * Switches the splash scene between the login view and the lobby view, and fills the player info
 * text from phpLogin's static fields. Awake publishes the instance in s. Start shows the lobby
 * when the player is already logged in outside single player; otherwise it calls init, which hides
 * every lobby panel, clears texts and destroys the room buttons. Both paths end in updateUI. Panel
 * references left empty are skipped by the private setActive helper.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Zalritor
{
	public class SplashUI : MonoBehaviour
	{
		/// <summary>
		/// Set in Awake and not cleared, so it points to the SplashUI that woke last.
		/// </summary>
		public static SplashUI s;

		public GameObject panel_splash;
		public GameObject panel_lobby;
		public Button bBack;
		public GameObject panel_RoomListing;
		public GameObject panel_createRoom;
		public GameObject panel_leaders;
		public GameObject panel_news;
		public Text playersRoomsTxt;
		public Text newsText;
		public Text tLobbyNicknames;
		public Text txtPlayerInfo;
		public GameObject roomBtnPrefab;
		public GameObject leaderBtnPrefab;
		public Transform roomBtnsParentTF;
		public Transform leaderBtnsParentTF;
		public GameObject loadingObj;

		private void Awake()
		{
			s = this;
		}

		// Back in the splash scene while still logged in, nobody logs in again, so the lobby is shown here.
		private void Start()
		{
			if (phpLogin.logged && !Game.isSinglePlayer)
			{
				showLobby();
			}
			else
			{
				init();
			}
		}

		public void updateUI()
		{
			// With no info text assigned there is nothing to fill.
			if (!txtPlayerInfo)
			{
				return;
			}
			if (!phpLogin.logged)
			{
				txtPlayerInfo.text = string.Empty;
				return;
			}
			// The form nickname wins when it is not empty; otherwise the Photon player name is
			// used.
			string nickname = phpLogin.formNickname.Length > 0 ? phpLogin.formNickname : PhotonNetwork.playerName;
			// The guest mark is added for a guest login and also whenever loggedWithIP holds any
			// text.
			if (phpLogin.isGuest || phpLogin.loggedWithIP.Length > 0)
			{
				nickname += " (Guest)";
			}
			// Scaled and floored for display only: an xpCoef of 1.5 and curXP of 1001 give 1501.5,
			// shown as "1,501".
			int shownXP = Mathf.FloorToInt(Game.xpCoef * phpLogin.curXP);
			int shownXPNeeded = Mathf.FloorToInt(Game.xpCoef * phpLogin.xpNeeded);
			txtPlayerInfo.text = "Welcome, " + nickname + "!"
				+ "\nLevel " + phpLogin.curLevel + "   XP " + mgExtensions.commas(shownXP) + " / " + mgExtensions.commas(shownXPNeeded)
				+ "\nMotor Bucks $" + mgExtensions.commas(phpLogin.curMotorBucks)
				+ "\nRank " + (phpLogin.curRank > 0 ? "#" + mgExtensions.commas(phpLogin.curRank) : "-");
		}

		public void showLobby()
		{
			setActive(panel_splash, false);
			setActive(panel_lobby, true);
			setActive(loadingObj, false);
			updateUI();
		}

		// Back to the splash/login view after logout.
		public void init()
		{
			setActive(panel_lobby, false);
			setActive(panel_splash, true);
			setActive(panel_RoomListing, false);
			setActive(panel_createRoom, false);
			setActive(panel_leaders, false);
			setActive(panel_news, false);
			setActive(loadingObj, false);
			if (bBack)
			{
				bBack.gameObject.SetActive(false);
			}
			if (tLobbyNicknames)
			{
				tLobbyNicknames.text = string.Empty;
			}
			if (playersRoomsTxt)
			{
				playersRoomsTxt.text = string.Empty;
			}
			// Room buttons from an earlier visit are removed; a missing parent is ignored.
			mgExtensions.DestroyChildren(roomBtnsParentTF);
			updateUI();
		}

		/// <summary>
		/// Null-tolerant wrapper, so unassigned panels leave the view switch unaffected.
		/// </summary>
		private void setActive(GameObject obj, bool b)
		{
			if (obj)
			{
				obj.SetActive(b);
			}
		}
	}
}
