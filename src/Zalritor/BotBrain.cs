/*
 * Each physics step turns the entity's target into a steer vector of up to ±480 sideways and ±270
 * upward, which getSteerVector hands out. For cars that are not jets it also sets steer and
 * throttle directly. In arena play with a team, chooseTarget refreshes the target by object name
 * first. intendFlyAway overrides all of this with a straight climb at full throttle.
 */
using UnityEngine;

namespace Zalritor
{
	// AI driver of a bot or pick-up vehicle: steers toward the entity's target (in capture-the-flag,
	// the enemy flag, or the home base while carrying it).
	public class BotBrain : MonoBehaviour
	{
		public float bulletVelocityCoef = 1;
		public float arriveDist = 5;
		[HideInInspector] public int cStuckframes;
		[HideInInspector] public bool flyingAway;
		[HideInInspector] public Vector2 steerVector;

		PlayerEntity entity;
		mgCar car;

		void Start()
		{
			entity = GetComponent<PlayerEntity>();
			car = entity as mgCar;
		}

		public Vector2 getSteerVector()
		{
			return steerVector;
		}

		/// <summary>
		/// Clearing the target as well keeps the entity from holding a goal once the flight away
		/// has begun.
		/// </summary>
		public void intendFlyAway()
		{
			flyingAway = true;
			if (entity)
				entity.assignTarget(null);
		}

		void chooseTarget()
		{
			Player p = entity.player;
			if (p == null || Game.playMode != PlayMode.Arena || p.teamName.Length == 0)
				return;
			// The goal is found by object name, for example "flag-red" for a blue player without
			// the flag or "baseTrig-blue" once it carries one. It is only looked up again when the
			// current target's name differs.
			string goal = entity.flagAttached ? "baseTrig-" + p.teamName : "flag-" + p.enemyTeamName;
			if (entity.target == null || entity.target.name != goal)
				entity.assignTarget(GameObject.Find(goal));
		}

		void FixedUpdate()
		{
			if (entity == null || !entity.initialized || entity.player == null || !entity.isActive)
				return;
			if (flyingAway)
			{
				steerVector = new Vector2(0, 270);
				if (car)
				{
					car.throttle = 1;
					car.steer = 0;
				}
				return;
			}
			chooseTarget();
			if (entity.targetTF == null || entity.player.cFreezeMode > 0)
			{
				steerVector = Vector2.zero;
				if (car && car.carType != CarType.Jet)
					car.throttle = 0;
				return;
			}

			// Example: a target 10 to the right and 10 ahead in local space gives angRight 45°, so
			// steerVector.x is 0.5 × 480 = 240 and angUp is 0. Angles past 90° clamp to the full
			// ±480 or ±270.
			Vector3 local = entity.tf.InverseTransformPoint(entity.targetTF.position);
			float angRight = Mathf.Atan2(local.x, local.z) / Mathf.PI * 180;
			float angUp = Mathf.Atan2(local.y, new Vector2(local.x, local.z).magnitude) / Mathf.PI * 180;
			steerVector = new Vector2(Mathf.Clamp(angRight / 90f, -1, 1) * 480, Mathf.Clamp(angUp / 90f, -1, 1) * 270);
			if (car == null || car.carType == CarType.Jet)
				return;

			// Wheel steering saturates at half the vector's range. The same 45° target already
			// gives full steer 1.
			float steer = Mathf.Clamp(angRight / 45f, -1, 1);
			// The car stops once it is within arriveDist of the target, measured as the straight
			// distance in local space.
			float throttle = local.magnitude > arriveDist ? 1 : 0;
			// The counter grows by one per slow frame while driving forward at under 1 speed.
			// After 120 such frames it keeps counting only in this reversing branch until 180, so
			// the reversal lasts 60 steps before the counter resets.
			if (cStuckframes > 120)
			{
				// stuck: back up for a second while turning the other way
				throttle = -1;
				steer = -steer;
				if (++cStuckframes > 180)
					cStuckframes = 0;
			}
			else if (throttle > 0 && entity.curVelocityMag < 1)
				cStuckframes++;
			else
				cStuckframes = 0;
			car.steer = steer;
			car.throttle = throttle;
		}
	}
}
