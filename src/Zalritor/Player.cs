/*
 * Holds a participant's identity, team, status and round counters. init gives a client its
 * nickname and level, ties the player to its PlayerEntity, registers bots with BotManager and
 * starts the client on team blue. assignTeam sets the team name, its enemy and the enum, then
 * passes the team on to the nametag and the car. die and doDamage track deactivation, flag drops
 * and kills.
 */
using UnityEngine;

namespace Zalritor
{
	// One participant (local client, remote player, bot or NPC victim), bound to the PlayerEntity it controls.
	public class Player : MonoBehaviour
	{
		[HideInInspector] public Transform tf;
		[HideInInspector] public bool isClient;
		[HideInInspector] public bool isBot;
		[HideInInspector] public int photonID;
		[HideInInspector] public int actorID;
		[HideInInspector] public string nickname = string.Empty;
		[HideInInspector] public string teamName = string.Empty;
		[HideInInspector] public string enemyTeamName = string.Empty;
		[HideInInspector] public TeamName teamNameEnum = TeamName.none;
		[HideInInspector] public bool isEnemy;
		[HideInInspector] public int curLevel;
		[HideInInspector] public bool isActive;
		[HideInInspector] public float secsSinceKilled;
		[HideInInspector] public float timeOfLastActivity;
		[HideInInspector] public int cFreezeMode;
		public bool canExitCar;
		[HideInInspector] public PlayerEntity curEntity;
		[HideInInspector] public mgCar drivingCar;
		[HideInInspector] public bool isInCar;
		[HideInInspector] public mgNetPlayer netPlayer;
		[HideInInspector] public int flagsWon;
		[HideInInspector] public int killsWon;
		[HideInInspector] public bool killedHoldingFlag;
		[HideInInspector] public bool botIsFinished;

		public void init(bool isClient, int photonID, int actorID, int carNum, bool isBot)
		{
			this.isClient = isClient;
			this.photonID = photonID;
			this.actorID = actorID;
			this.isBot = isBot;
			tf = transform;
			isActive = true;
			secsSinceKilled = 0;
			timeOfLastActivity = Time.time;
			netPlayer = GetComponent<mgNetPlayer>();

			// The client's nickname comes from the login form, then from saved prefs, then
			// "Guest".
			if (isClient)
			{
				nickname = phpLogin.formNickname;
				if (string.IsNullOrEmpty(nickname))
					nickname = PlayerPrefs.GetString("nickname");
				if (string.IsNullOrEmpty(nickname))
					nickname = "Guest";
				assignLevel(phpLogin.xp);
			}
			else if (isBot)
				nickname = "Bot " + photonID;

			PlayerEntity entity = GetComponent<PlayerEntity>();
			if (entity)
			{
				// The entity is initialised before it is bound, and it is bound to this player
				// only if it is not already.
				if (!entity.initialized)
					entity.init();
				if (entity.player != this)
					entity.insertPlayer(this);
				if (curEntity == null)
					curEntity = entity;
			}

			// The Contains check keeps a bot from being listed twice when init runs again.
			// OnDestroy removes it.
			if (isBot && curEntity && curEntity.botBrain && BotManager.s && !BotManager.s.bots.Contains(this))
				BotManager.s.bots.Add(this);

			// A client without a team joins blue by default.
			if (isClient && teamName.Length == 0)
				assignTeam("blue");
		}

		void Update()
		{
			secsSinceKilled += Time.deltaTime;
		}

		void OnDestroy()
		{
			if (BotManager.s)
				BotManager.s.bots.Remove(this);
		}

		public void assignTeam(string newTeamName)
		{
			// The name is lowercased, so "Red" and "RED" both map to red. Null and unknown names
			// leave the player without a team or enemy.
			teamName = (newTeamName ?? string.Empty).ToLower();
			if (teamName == "blue")
			{
				teamNameEnum = TeamName.Blue;
				enemyTeamName = "red";
			}
			else if (teamName == "red")
			{
				teamNameEnum = TeamName.Red;
				enemyTeamName = "blue";
			}
			else
			{
				teamNameEnum = TeamName.none;
				enemyTeamName = string.Empty;
			}

			Nametag nametag = GetComponent<Nametag>();
			if (nametag)
				nametag.assignTeam(teamName);
			if (drivingCar)
			{
				drivingCar.assignTeam(teamName);
				// a jet starts on its team's carrier deck, where mgCar.revive puts it after a death
				if (drivingCar.jetParams && drivingCar.jetParams.aircraftCarrier)
					drivingCar.jetParams.aircraftCarrier.init(drivingCar);
			}
			assignIsEnemy();
		}

		public void assignIsEnemy()
		{
			Player client = Game.s ? Game.s.client : null;
			// Only other players count, and only once a client exists. A teamless player or one on
			// another team is an enemy.
			isEnemy = client != null && client != this && (teamNameEnum == TeamName.none || teamNameEnum != client.teamNameEnum);
		}

		public void assignLevel(int xp)
		{
			curLevel = Game.calcLevel(xp);
		}

		public void die(InjuryCause cause)
		{
			// Repeated calls are ignored until isActive is set again. The carried flag, if any,
			// goes home and the loss is recorded.
			if (!isActive)
				return;
			isActive = false;
			secsSinceKilled = 0;
			PlayerEntity e = curEntity ? curEntity : drivingCar;
			if (e && e.flagAttached)
			{
				killedHoldingFlag = true;
				e.flagAttached.drop();
				e.flagAttached = null;
			}
		}

		public void selfDestruct(string reason)
		{
			if (isClient && Game.s)
				Game.s.inform(reason);
			// Taking health plus one forces health below zero. For example, health 50 gets −51.
			if (curEntity)
				curEntity.addHealth(-curEntity.health - 1, InjuryCause.Suicide);
		}

		// dmg is negative; returns the damage done (0 when none).
		public float doDamage(Player target, float dmg, Vector3 relativePos)
		{
			// Positive or zero damage, inactive targets and missing entities all return 0 without
			// changing anything.
			if (target == null || dmg >= 0 || !target.isActive)
				return 0;
			PlayerEntity e = target.curEntity;
			if (e == null || !e.isActive)
				return 0;
			e.addHealth(dmg, InjuryCause.Projectile);
			// A kill is counted only when this hit is the one that deactivates the entity.
			if (!e.isActive)
			{
				killsWon++;
				if (Game.s)
					Game.s.addTeamKill(teamNameEnum);
			}
			// The requested damage is returned as given, not the amount of health actually lost.
			return dmg;
		}
	}
}
