/*
 * Holds the HUD references and writes Game's team kill and flag counters into their text fields
 * when asked. Any text field left unassigned is simply skipped.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Zalritor
{
	// In-game HUD canvas: clock, team info panel and team stats, between-rounds panel.
	public class CanvasGame : MonoBehaviour
	{
		/// <summary>
		/// This is set in Awake, so the most recently awakened canvas is the one reached through
		/// CanvasGame.s.
		/// </summary>
		public static CanvasGame s;
		public Infotags infotags;
		public GameObject flagIconBluePrefab;
		public GameObject flagIconRedPrefab;
		public GameObject panelMoreGames;
		public GameObject panelTeamInfo;
		public Text txtClock;
		public Text txtBlueKills;
		public Text txtRedKills;
		public Text txtBlueFlags;
		public Text txtRedFlags;

		void Awake()
		{
			s = this;
			// Without an inspector reference, the first Infotags found among the children is used.
			if (infotags == null)
				infotags = GetComponentInChildren<Infotags>();
		}

		public void showPanelTeamInfo(bool show)
		{
			if (panelTeamInfo)
				panelTeamInfo.SetActive(show);
		}

		/// <summary>
		/// The call does nothing before a Game instance exists.
		/// </summary>
		public void updateStats()
		{
			Game g = Game.s;
			if (g == null)
				return;
			if (txtBlueKills) txtBlueKills.text = g.teamBlueKills.ToString();
			if (txtRedKills) txtRedKills.text = g.teamRedKills.ToString();
			if (txtBlueFlags) txtBlueFlags.text = g.teamBlueFlags.ToString();
			if (txtRedFlags) txtRedFlags.text = g.teamRedFlags.ToString();
		}
	}
}
