/*
 * Tracks health and the death and revive cycle of a body, and keeps a few per-frame measurements
 * for other code. init caches the transform, Rigidbody, colliders, gun and BotBrain and fills
 * health. addHealth clamps each change and calls explode at zero or below; explode turns the body
 * off through applyActive, reports the death to its Player and starts a coroutine that calls
 * revive after Game.respawnDelay. Update and FixedUpdate refresh camera distance, the in-front
 * flag, speed and the planet-relative up direction, but only after init has run.
 */
using UnityEngine;
using System.Collections;

namespace Zalritor
{
	// Base of controllable bodies (vehicles, victims): health, death and respawn, freeze, team flag.
	public class PlayerEntity : MonoBehaviour
	{
		public float maxHealth = 100;
		/// <summary>
		/// init and revive both set health to maxHealth, so a value set here is replaced as soon as
		/// init runs.
		/// </summary>
		public float health = 100;
		public float armorCoef = 1;
		public float damageUpgrade;
		public int typeNum = 1;
		public bool isPickUp;
		public bool isSpawnProtectable = true;
		public bool showTeammateProtected = true;
		public BotBrain botBrain;
		public mgGun gun;
		public Transform spawnTF;
		public float throttleCoef = 1;
		public float turboThrottleCoef = 0.5f;
		public float turboJuiceBurnRate = 25;
		public float turboJuiceRechargeRate = 10;

		[HideInInspector] public Transform tf;
		[HideInInspector] public Rigidbody rb;
		[HideInInspector] public Collider[] colliders;
		[HideInInspector] public Player player;
		[HideInInspector] public bool isActive;
		[HideInInspector] public bool isVehicle;
		[HideInInspector] public bool isInFront;
		[HideInInspector] public float curVelocityMag;
		[HideInInspector] public Flag flagAttached;
		[HideInInspector] public GameObject target;
		[HideInInspector] public Transform targetTF;
		/// <summary>
		/// Set at the end of init; Update and FixedUpdate do nothing while it is false.
		/// </summary>
		[HideInInspector] public bool initialized;

		protected Game g;
		protected CarCam carCam;
		protected HitInfo recentHitInfo;
		protected Vector3 rbDeathVel;
		/// <summary>
		/// Unit vector from the planet centre to this body, or world up when there is no planet;
		/// written in FixedUpdate.
		/// </summary>
		protected Vector3 localPlanetUp = Vector3.up;
		protected float distToCam;
		protected float distToPlanet;
		protected int netID;
		protected bool optimized;
		protected int curLap;
		protected int curPathNum;
		protected int goalPathNum;
		protected int cPathsMetCurLap;

		protected void Start()
		{
			// When init has already been called, Start skips it so that components and health are
			// not reset a second time.
			if (!initialized)
				init();
		}

		public virtual void init()
		{
			tf = transform;
			g = Game.s;
			if (rb == null)
				rb = GetComponent<Rigidbody>();
			// Cached once, so colliders added to the hierarchy later are not switched by
			// setActive.
			colliders = GetComponentsInChildren<Collider>();
			if (gun == null)
				gun = GetComponentInChildren<mgGun>();
			if (botBrain == null)
				botBrain = GetComponent<BotBrain>();
			health = maxHealth;
			isActive = true;
			initialized = true;
		}

		public virtual void insertPlayer(Player _player)
		{
			player = _player;
			// A null player clears the link and returns, leaving netID and carCam as they were.
			if (player == null)
				return;
			player.curEntity = this;
			netID = player.photonID;
			// Only the local client's entity gets the game camera.
			if (player.isClient && g)
				carCam = g.cam;
		}

		public void addHealth(float amount, InjuryCause cause)
		{
			if (!isActive)
				return;
			// Example: health 30 and amount -50 give -20, which calls explode; health 90 and
			// amount +30 are clamped to a maxHealth of 100.
			health += amount;
			if (health > maxHealth)
				health = maxHealth;
			if (health <= 0)
				explode(cause);
		}

		protected virtual void explode(InjuryCause deathCause)
		{
			// Keeps a second death from starting another revive coroutine while the body is down.
			if (!isActive)
				return;
			rbDeathVel = rb ? rb.velocity : Vector3.zero;
			isActive = false;
			applyActive(false);
			// Player.die ignores repeated calls, so mgCar.explode's own call for the client is harmless.
			if (player)
				player.die(deathCause);
			// The base setActive only switches renderers and colliders and leaves the GameObject
			// active, which the coroutine needs in order to keep running until revive.
			StartCoroutine(reviveAfter(Game.respawnDelay));
		}

		IEnumerator reviveAfter(float delay)
		{
			yield return new WaitForSeconds(delay);
			revive();
		}

		protected virtual void revive()
		{
			health = maxHealth;
			isActive = true;
			applyActive(true);
			// Vehicles keep their position here; other bodies go back to spawnTF with zero
			// velocity.
			if (!isVehicle && spawnTF)
			{
				tf.position = spawnTF.position;
				tf.rotation = spawnTF.rotation;
				if (rb)
					rb.velocity = Vector3.zero;
			}
			if (player)
			{
				player.isActive = true;
				player.secsSinceKilled = 0;
			}
		}

		// mgCar hides setActive (not virtual), so its version is reached through the derived type.
		void applyActive(bool b)
		{
			mgCar car = this as mgCar;
			if (car != null)
				car.setActive(b);
			else
				setActive(b);
		}

		public void setActive(bool b)
		{
			isActive = b;
			// Renderers are looked up on every call, unlike colliders, which come from the list
			// cached in init.
			foreach (Renderer r in GetComponentsInChildren<Renderer>())
				r.enabled = b;
			if (colliders != null)
				foreach (Collider c in colliders)
					if (c)
						c.enabled = b;
		}

		protected void showChildren(GameObject obj, bool show)
		{
			if (obj == null)
				return;
			foreach (Renderer r in obj.GetComponentsInChildren<Renderer>())
				r.enabled = show;
		}

		public virtual void startFreezeMode()
		{
			if (player)
				player.cFreezeMode++;
		}

		public virtual void stopFreezeMode()
		{
			// The count does not drop below zero; mgGun refuses to fire while it is above zero, so
			// each start needs a matching stop.
			if (player && player.cFreezeMode > 0)
				player.cFreezeMode--;
		}

		// mgCar's override shows the blast; nothing calls it on other entities.
		public virtual void showDamageBlast(PlayerEntity fromEntity, Vector3 pos, int weaponNum = 0)
		{
		}

		public void assignRecentHitInfo(Vector3 pos, Vector3 vel)
		{
			recentHitInfo = new HitInfo(pos, vel);
		}

		public void assignTarget(GameObject newTarget)
		{
			target = newTarget;
			targetTF = newTarget ? newTarget.transform : null;
		}

		public void bulletForce(Vector3 force, Vector3 relativePos, Collider col)
		{
			// The impulse goes to the hit collider's own Rigidbody when it has one, otherwise to
			// the body's main Rigidbody.
			Rigidbody r = col ? col.GetComponent<Rigidbody>() : null;
			if (r == null)
				r = rb;
			if (r == null)
				return;
			r.AddForce(force, ForceMode.Impulse);
			// Torque is the cross product of the hit offset and the force, turned into local space
			// for AddRelativeTorque; an offset of (0,1,0) with a force of (0,0,1) gives (1,0,0), a
			// spin about x.
			r.AddRelativeTorque(r.transform.InverseTransformDirection(Vector3.Cross(relativePos, force)));
		}

		protected virtual void Update()
		{
			if (!initialized)
				return;
			Camera c = (g && g.cam && g.cam.cam) ? g.cam.cam : Camera.main;
			if (c)
			{
				Vector3 d = tf.position - c.transform.position;
				distToCam = d.magnitude;
				// Positive when the body lies in the half-space ahead of the camera; a body behind
				// the camera gives a negative dot product.
				isInFront = Vector3.Dot(c.transform.forward, d) > 0;
			}
		}

		protected void FixedUpdate()
		{
			if (!initialized)
				return;
			if (rb)
				curVelocityMag = rb.velocity.magnitude;
			if (g && g.planet)
			{
				Vector3 d = tf.position - g.planet.tf.position;
				distToPlanet = d.magnitude;
				localPlanetUp = d.normalized;
			}
			else
			{
				// Without a planet, the height y serves as the distance and world up as the up
				// direction.
				distToPlanet = tf.position.y;
				localPlanetUp = Vector3.up;
			}
		}
	}
}
