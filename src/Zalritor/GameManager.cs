/*
 * Runs the round timer from Game's start time and limits. It ends the round when the time reaches
 * zero, redraws the clock only when the whole seconds change, ranks players, resets their battle
 * counters and turns the client's round results into saved XP.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Zalritor
{
	// Round manager on the Game object: the round clock, results ranking, XP of the round.
	public class GameManager : MonoBehaviour
	{
		public float xpPerKill = 100;
		[HideInInspector] public List<Player> sortedPlayerList;
		[HideInInspector] public bool clockRunning;

		void Start()
		{
			StartCoroutine(startSinglePlayerRound());
		}

		// Game.Start freezes the single-player client; the first round unfreezes it and starts the clock.
		IEnumerator startSinglePlayerRound()
		{
			// Waiting one frame lets Game's own Start run before this check and the unfreeze.
			yield return null;
			Game g = Game.s;
			if (g == null || !g.isPlayLevel || !Game.isSinglePlayer || g.client == null)
				yield break;
			if (g.client.curEntity)
				g.client.curEntity.stopFreezeMode();
			if (Game.playMode != PlayMode.Race && !clockRunning)
				startClock();
		}

		public void startClock()
		{
			Game g = Game.s;
			// A clock already running in Battle is not restarted. In any other state,
			// startFirstRound runs and the time is reset.
			if (clockRunning && g.gameState == GameState.Battle)
				return;
			g.startFirstRound();
			g.curTimeLeft = g.beganTimeLeft;
			g.prevTimeLeft = g.curTimeLeft;
			clockRunning = true;
			showClock();
		}

		void Update()
		{
			if (!clockRunning)
				return;
			Game g = Game.s;
			if (g.gameState == GameState.Results)
			{
				clockRunning = false;
				return;
			}
			g.prevTimeLeft = g.curTimeLeft;
			// Time left is recomputed from the start time each frame rather than counted down, so
			// frame jitter does not add up.
			g.curTimeLeft = g.beganTimeLeft - (Time.time - g.startTime);
			if (g.curTimeLeft <= 0)
			{
				g.curTimeLeft = 0;
				clockRunning = false;
			}
			// The text is rewritten only when the whole second changes, for example 59.9 to 58.9
			// but not 59.9 to 59.1, and once more when the clock stops.
			if (Mathf.FloorToInt((float)g.curTimeLeft) != Mathf.FloorToInt((float)g.prevTimeLeft) || !clockRunning)
				showClock();
			// clockRunning is false from then on, so endRound is called only once per run of the
			// clock.
			if (!clockRunning)
				g.endRound();
		}

		void showClock()
		{
			Game g = Game.s;
			if (g.canvasGame && g.canvasGame.txtClock)
				g.canvasGame.txtClock.text = Game.getClockTxt((float)g.curTimeLeft, false);
		}

		public void saveMyXP()
		{
			Game g = Game.s;
			Player c = g.client;
			if (c == null)
				return;
			// Example without flags: 3 kills at 100 give 300, doubled to 600 on the winning team,
			// then scaled by Game.xpCoef and rounded.
			float xp = c.killsWon * xpPerKill + c.flagsWon * Game.flagWinBonusCoef * (1 + g.distBetweenBases * Game.distBetweenBasesFlagWinBonusCoef);
			if (g.winningTeam.Length > 0 && g.winningTeam == c.teamName)
				xp *= 2;
			int earned = Mathf.RoundToInt(xp * Game.xpCoef);
			print("saveMyXP: earned " + earned + " XP");
			g.updateAndSaveClientXP(phpLogin.curXP + earned);
		}

		public void sortThePlayerList()
		{
			// Flags won rank first, and kills break ties.
			sortedPlayerList = Game.s.getAllPlayers().OrderByDescending(p => p.flagsWon).ThenByDescending(p => p.killsWon).ToList();
		}

		public void resetAllPlayerBattleProps()
		{
			foreach (Player p in Game.s.getAllPlayers())
			{
				p.killsWon = 0;
				p.flagsWon = 0;
				p.killedHoldingFlag = false;
			}
		}
	}
}
