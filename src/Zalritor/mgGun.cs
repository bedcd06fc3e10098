/*
 * Each frame the gun re-resolves its owning PlayerEntity, Player and Rigidbody, and recharges ammo
 * on its own timer. After that, only an active, unfrozen local client entity with the chat
 * unfocused aims and fires. fire limits volleys to one per fireInterval and calls shoot on every
 * launcher. reset refills all launchers and restarts both timers.
 */
using UnityEngine;

namespace Zalritor
{
	// Vehicle guns: the local client fires its weapons with mouse button 0 at the centre of the
	// screen. Ammo comes back one shot per rechargeSecs.
	public class mgGun : MonoBehaviour
	{
		public WeaponLauncher[] weapons;
		public Transform firePoint;
		public float aimDist = 1000;
		public float fireInterval = 0.15f;
		public float rechargeSecs = 1;
		public int finishHonorPoints = 1000;
		public bool debugMode;
		[HideInInspector] public Vector3 aimPos;
		[HideInInspector] public bool isPanning;
		[HideInInspector] public Player player;
		[HideInInspector] public Rigidbody rb;
		[HideInInspector] public PlayerEntity entity;
		/// <summary>
		/// Starts far in the past so the first shot is not held back by fireInterval.
		/// </summary>
		float lastFireTime = -999;
		float lastRechargeTime;

		void Awake()
		{
			if (!firePoint)
				firePoint = transform;
			// Launchers are gathered from the children when none were assigned.
			if (weapons == null || weapons.Length == 0)
				weapons = GetComponentsInChildren<WeaponLauncher>();
			findOwner();
		}

		void findOwner()
		{
			if (!entity)
				entity = GetComponentInParent<PlayerEntity>();
			if (entity)
			{
				player = entity.player;
				if (!rb)
					rb = entity.rb ? entity.rb : entity.GetComponent<Rigidbody>();
			}
			if (!rb)
				rb = GetComponentInParent<Rigidbody>();
		}

		void Update()
		{
			// Repeated every frame so that a player inserted into the entity after Awake is picked
			// up.
			findOwner();
			// Runs before the guards, so ammo also refills for bots and for frozen or dead bodies.
			recharge();
			if (!player || !player.isClient || !entity || !entity.isActive || player.cFreezeMode > 0)
				return;
			if (Game.s && Game.s.isChatFocused)
				return;
			Camera cam = Game.s && Game.s.cam && Game.s.cam.cam ? Game.s.cam.cam : Camera.main;
			if (cam)
				aimPos = cam.ScreenPointToRay(new Vector3(Screen.width / 2f, Screen.height / 2f, 0)).GetPoint(aimDist);
			if (Input.GetMouseButton(0))
				fire();
		}

		void recharge()
		{
			// rechargeSecs 1 with the last recharge at 10.0: at 10.6 nothing happens, and at 11.0
			// each launcher below AmmoMax gains one shot.
			if (Time.time - lastRechargeTime < rechargeSecs)
				return;
			lastRechargeTime = Time.time;
			foreach (WeaponLauncher w in weapons)
				if (w && w.cAmmo < w.AmmoMax)
					w.cAmmo++;
		}

		public void fire()
		{
			if (Time.time - lastFireTime < fireInterval)
				return;
			// Checked before lastFireTime is updated, so a refused call does not start a new
			// interval.
			if (!player || !player.curEntity)
				return;
			lastFireTime = Time.time;
			foreach (WeaponLauncher w in weapons)
				if (w)
					w.shoot(this);
		}

		public void reset()
		{
			isPanning = false;
			lastFireTime = -999;
			lastRechargeTime = Time.time;
			foreach (WeaponLauncher w in weapons)
				if (w)
					w.cAmmo = w.AmmoMax;
		}

		public void resetGun()
		{
			reset();
		}

		public void addMyHonorPoints()
		{
			if (Game.s)
				Game.s.updateAndSaveClientXP(phpLogin.curXP + finishHonorPoints);
		}
	}
}
