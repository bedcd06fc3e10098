/*
 * Fills red and blue team text rows with the info strings of a list of Infotag entries, and each
 * row has a flag icon child that is shown when its tag's showFlag is set. init builds the row
 * arrays from the two panels' children and starts a refresh once per second; addTag calls init the
 * first time it is used. updateUI clears every row and then gives out rows in list order within
 * each team, so a tag's row is its position among its own team's tags.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace Zalritor
{
    public class Infotags : MonoBehaviour {
	List<Infotag> playerInfoTags;
	public Text[] playerInfoTxtsRed;
	public Text[] playerInfoTxtsBlue;

	int cInfoTxtRed;
	int cInfoTxtBlue;

	public Transform panelRedTeam;
	public Transform panelBlueTeam;

	bool inited = false;
	public void init()
	{
		inited = true;
		playerInfoTags = new List<Infotag>();

		playerInfoTxtsRed = new Text[panelRedTeam.childCount];
		for (int i =0; i < panelRedTeam.childCount; i++)
		{
			playerInfoTxtsRed[i] = panelRedTeam.GetChild(i).GetComponent<Text>();
			if (!playerInfoTxtsRed[i])
				continue;
			playerInfoTxtsRed[i].text = string.Empty;
			// Red rows get the blue flag prefab as child 0, and clearUI and updateUI later switch
			// it on or off.
			GameObject newGo = (GameObject)Instantiate(CanvasGame.s.flagIconBluePrefab);
			newGo.transform.SetParent(playerInfoTxtsRed[i].transform, false);
			newGo.SetActive(false);
		}


		playerInfoTxtsBlue = new Text[panelBlueTeam.childCount];

		for (int i = 0; i < panelBlueTeam.childCount; i++)
		{
			playerInfoTxtsBlue[i] = panelBlueTeam.GetChild(i).GetComponent<Text>();
			if (!playerInfoTxtsBlue[i])
				continue;
			playerInfoTxtsBlue[i].text = string.Empty;
			GameObject newGo = (GameObject)Instantiate(CanvasGame.s.flagIconRedPrefab);
			newGo.transform.SetParent(playerInfoTxtsBlue[i].transform, false);
			newGo.SetActive(false);

		}

		InvokeRepeating("updateUI", 0F, 1F);

	}

	public Infotag addTag(string _teamName)
	{
		if (!inited)
			init();
		Infotag g;
		// Any name other than "red" goes to blue, which matches updateUI.
		if (_teamName == "red")
		{

			// updateUI resets and recounts these counters, so this increment does not decide where
			// the tag appears.
			cInfoTxtRed++;
			g = new Infotag();


		}
		else
		{
			cInfoTxtBlue++;
			g = new Infotag();

		}
		g.teamName = _teamName;
		playerInfoTags.Add(g);
		return g;

	}

	public void removeTag(Infotag _playerInfoTag)
	{
		// The flag is hidden and redrawn before removal; then clearing and redrawing moves the
		// remaining tags up into the freed rows.
		_playerInfoTag.showFlag = false;
		updateUI();

		playerInfoTags.Remove(_playerInfoTag);
		clearUI();


		updateUI();
	}

	void clearUI()
	{

		foreach (Text t in playerInfoTxtsRed)
		{
			if (t)
			{
				t.text = string.Empty;
				if (t.transform.GetChild(0))
					t.transform.GetChild(0).gameObject.SetActive(false);
			}
		}
		foreach (Text t in playerInfoTxtsBlue)
		{
			if (t)
			{
				t.text = string.Empty;
				if (t.transform.GetChild(0))
					t.transform.GetChild(0).gameObject.SetActive(false);
			}
		}
	}

	void updateUI()
	{
		clearUI();
		cInfoTxtRed = 0;
		cInfoTxtBlue = 0;

		foreach (Infotag p in playerInfoTags)
		{
			if (p == null)
				continue;

			if (p.teamName == "red")
			{
				cInfoTxtRed++;
				// Tags beyond the row count are counted but not shown; for example, with 4 red
				// rows the fifth red tag is skipped.
				if (cInfoTxtRed <= playerInfoTxtsRed.Length)
				{
					// A missing row still uses up its slot, so the tag meant for it is not shown
					// anywhere.
					if (playerInfoTxtsRed[cInfoTxtRed - 1] == null)
						continue;
					GameObject flagIcon = playerInfoTxtsRed[cInfoTxtRed - 1].transform.GetChild(0).gameObject;
					flagIcon.SetActive(false);
					if (p.showFlag)
						flagIcon.SetActive(true);
					playerInfoTxtsRed[cInfoTxtRed - 1].text = p.infoString;
				}
			}
			else
			{
				cInfoTxtBlue++;
				if (cInfoTxtBlue <= playerInfoTxtsBlue.Length)
				{
					if (playerInfoTxtsBlue[cInfoTxtBlue - 1] == null)
						continue;
					GameObject flagIcon = playerInfoTxtsBlue[cInfoTxtBlue - 1].transform.GetChild(0).gameObject;
					flagIcon.SetActive(false);
					if (p.showFlag)
						flagIcon.SetActive(true);
					playerInfoTxtsBlue[cInfoTxtBlue - 1].text = p.infoString;
				}


			}



		}

	}

}
}
