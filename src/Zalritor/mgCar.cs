/*
 * Runs one drivable vehicle (car, jet or other CarType) for a local client, a bot or a remote
 * player. It reads input and manages turbo juice in Update, and applies jumping, buoyancy,
 * steering torque, thrust, self-righting and friction in FixedUpdate. It also handles passengers,
 * race checkpoints and laps, flag capture, and the death explosion and respawn. init() must run
 * before insertPlayer attaches a Player: it finds the child transforms (Exploder, CenterOfMass,
 * wheels, lights) and the Rigidbody. Until a player is attached, Update and FixedUpdate return at
 * once. Update writes throttle, steer and turboActive, and FixedUpdate consumes them; FixedUpdate
 * recounts wheelsOnGround, which the next Update reads for bot turbo choices.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Zalritor {

public class mgCar : PlayerEntity
{
	public Transform debugDummy;
	/// <summary>
	/// Set in init only when carType is Jet; the jet branches in Update, FixedUpdate, revive and
	/// assignTeam read it.
	/// </summary>
	[HideInInspector]	public JetParams 		jetParams;
	/// <summary>
	/// When false, Update skips keyboard input for this car and FixedUpdate skips its whole ground
	/// and air friction block.
	/// </summary>
	public bool 	isController=true;
	/// <summary>
	/// Local client only: with no grounded wheel and the right mouse button held, FixedUpdate turns
	/// the car toward a point 1000 units along the mouse ray, blending by airSteerSpeed each fixed
	/// step.
	/// </summary>
	public bool 	canSteerInAir;
	public CarType 	carType=CarType.Car;
	public bool 	isTank;
	/// <summary>
	/// For cars not driven by the local client, FixedUpdate sets a uniform scale of 1 +
	/// distToCam*0.0001*scaleWithDistCoef, clamped to [1, scaleWithDistMax]; at distance 1000 with
	/// coefficient 4 that gives 1.4.
	/// </summary>
	public bool 	scaleWithDist;
	/// <summary>
	/// Added to Game.waterY to move the waterline used for underwaterDepth, so a positive value
	/// makes the car count as submerged sooner.
	/// </summary>
	public float 	floatOffsetY=0;
	public Collider	netSphereCol;
	
	// damage
	private GameObject 			exploderObj;
	private Vector3 			exploderObjLocalPos;	// to get relative offset to ship
	private Exploder.ExploderObject exploder;
	/// <summary>
	/// Local rotation of the exploder mesh taken at init, applied again as an extra rotation on top
	/// of deathRot when the mesh is blown apart.
	/// </summary>
	private Quaternion exploderMeshOrientation;

	/// <summary>
	/// Roll input worked out each jet fixed step; it stays 0 while any wheel is grounded.
	/// </summary>
	[HideInInspector] public float bank;
	[HideInInspector]	public Ceto.BuoyantStructure 	buoyStruct;

	// steer
	[SerializeField] private float steerCoef=90;
	/// <summary>
	/// While steering, a downward force of mass * |local yaw rate| * this value is added to keep
	/// the car planted in turns.
	/// </summary>
	[SerializeField] private float xtraDownForceOnSteer=4;
	/// <summary>
	/// When grounded and steering, throttle magnitude is raised to at least this value;
	/// Mathf.Sign(0) is 1, so zero throttle becomes +minSteerThrottle.
	/// </summary>
	[SerializeField] private float minSteerThrottle=0.1f;
	/// <summary>
	/// Multiplies yaw angular velocity on each fixed step without steering; with 0.9, about 35% of
	/// a spin is left after 10 steps.
	/// </summary>
	[SerializeField] private float steerDampCoef=0.9f;
	/// <summary>
	/// Maps the slip ratio wheelSlipCoef/speed² (when it is at most 1) to the fraction of sideways
	/// velocity removed on each grounded step.
	/// </summary>
	public AnimationCurve wheelSlipCurve;
	public float airSteerSpeed=0.1f;

	[HideInInspector] 	public bool isUniCar ;		// all wheels in one
	[HideInInspector] 	public bool dbMode ;		// uninitialized dbMode car (trying to reconnect, waiting for NetCar to init)
	[HideInInspector] 	public bool insideLoop ;	// multi-car loop checkpoint
	/// <summary>
	/// Spawn point chosen by the last gotoCheckpoint; the next respawn skips it, so two respawns in
	/// a row never use the same point when there are others.
	/// </summary>
	private Transform 	prevRespawnTF;
	private bool 		pFinished= false;

	// database
	[HideInInspector] 	public bool dbCar;			// player's stock car from database

	// throttle
	[HideInInspector] 	public float steer;
	/// <summary>
	/// Steer value kept from the previous steering step; compared by sign when throttle is zero.
	/// </summary>
	float prevSteerDir;
	[HideInInspector] 	public float throttle;
	[HideInInspector] 	public bool isBraking;		// braking
	/// <summary>
	/// True when any SuperWheel reports onGround; each such wheel slows the car when
	/// g.isSlowerOffroad is set.
	/// </summary>
	[HideInInspector] 	public bool isOffroad;	

	public bool canGrabFlag=true;
	/// <summary>
	/// isFloating takes this value whenever the car is under the waterline; only floating cars get
	/// water jetwash thrust and the buoyancy push.
	/// </summary>
	public bool hasFloatTires=true;
	public float scaleWithDistCoef=4;
	public float scaleWithDistMax=2f;
	[HideInInspector]	public float wheelGraphicPosLerpCoef=1;
	/// <summary>
	/// Numerator of the slip ratio; with 100, any local speed below 10 makes the ratio exceed 1, so
	/// sideways velocity is removed entirely.
	/// </summary>
	public float wheelSlipCoef=100;

	/// <summary>
	/// Renderers whose shared material name starts with "ColorMe", collected in init; assignColor
	/// tints them and assignTeam may swap their material.
	/// </summary>
	MeshRenderer []colorRenderers;
	SkinnedMeshRenderer colorSkinnedRenderer;

	// graphics
	//------------
	public GameObject fx_splash;
	public GameObject fx_spark;
	public GameObject fx_grass;
	public GameObject fx_explode;
	/// <summary>
	/// Debris prefabs spawned on explode when not optimized; one tagged "BlastTire" is placed over
	/// the wheel with the same array index, so its order must match WheelFL, WheelFR, WheelBL,
	/// WheelBR.
	/// </summary>
	public GameObject []blastObjs;
	public float blastObjRndForce=10;
	private GameObject antennae;
	private GameObject wakeSprayL;
	private GameObject wakeSprayR;
	private GameObject wakeSprayLB;
	private GameObject wakeSprayRB;
	private Light		tailLightL;
	private Light		tailLightR;
	/// <summary>
	/// A new wake segment is spawned only after the car has moved 4 to 6 units from here.
	/// </summary>
	private Vector3 	prevWakeSegPos=Vector3.zero;

	// turbo
	//------------
	public bool turboEnabled=true;
	public bool botTurboAlwaysOn;
	private GameObject turboFX;
	public GameObject jumpTurboFX;
	/// <summary>
	/// Turbo fuel from 0 to 100: burned while turboActive (twice as fast in super turbo), recharged
	/// while inactive; turbo only starts above 20.
	/// </summary>
	[HideInInspector] public float turboJuice=100;
	[HideInInspector] public bool pressingTurbo;
	[HideInInspector] 	public bool 	turboActive;
	/// <summary>
	/// Set by driving through a Decal_Speed trigger; it forces turboDesired, doubles the burn, and
	/// ends once juice drops below 20.
	/// </summary>
	[HideInInspector] 	public bool superTurboActive;
	/// <summary>
	/// In multiplayer, the turbo wish for players other than the local client comes from this flag.
	/// </summary>
	[HideInInspector] 	public bool muTurboActive;
	/// <summary>
	/// Whether turbo is wanted this frame; Update rebuilds it from keys, bot rules or muTurboActive
	/// before deciding turboActive.
	/// </summary>
	bool turboDesired;
	/// <summary>
	/// Scales the extra forward thrust that active turbo adds while no wheel is grounded.
	/// </summary>
	public float airborneThrottleCoef=40;

	// physics
	[HideInInspector]	public float curSpeedFactor;
	/// <summary>
	/// Speed in the car's own horizontal plane (local x and z), ignoring local vertical motion.
	/// </summary>
	[HideInInspector] 	public float curSpeed;
	[HideInInspector] 	public float recordSpeed;
	/// <summary>
	/// With timeOfLastTurboOn, detects turbo being switched on again within 0.2 s of when it was
	/// last wanted; that costs 10% of the velocity.
	/// </summary>
	bool prevTurboState;
	float timeOfLastTurboOn;

	float[]	engineForceValues;
	float[]	gearSpeeds;
	int	currentGear;

	/// <summary>
	/// Per-step multipliers: groundFrict scales local forward speed when grounded, waterFrict
	/// scales velocity and spin in water when there is no BuoyantStructure, airFrict scales local x
	/// and z in the air when there is no planet.
	/// </summary>
	public float groundFrict=0.97f;
	public float waterFrict=0.93f;
	public float airFrict=0.99f;
	/// <summary>
	/// Strength of the self-righting spring used when pushUprightIfFlipped is set; airborne, it
	/// also sets the slerp step (30 * 0.002 = 0.06 per fixed step).
	/// </summary>
	public float uprightSpringCoef=30;

	/// <summary>
	/// rb.velocity in the car's local axes, refreshed each FixedUpdate and passed to
	/// updateBoatGraphics.
	/// </summary>
	[HideInInspector] public Vector3 relativeVelocity;

	// info
	[HideInInspector] public CarSound	carSound;
	[HideInInspector] public Transform cockpit;		// inside cockpit
	[HideInInspector] public Transform cockpitCamPos;


	private GameObject []wheels;
	private WheelCollider []wheelCols;
	private SuperWheel []superWheels;
	/// <summary>
	/// Recounted in FixedUpdate only after the jet and jump code, so those parts see the count from
	/// the previous step.
	/// </summary>
	[HideInInspector] public int	wheelsOnGround;
	/// <summary>
	/// Number of consecutive fixed steps spent in water; 1 means the car has just entered (splash
	/// check), and 0 means out of water.
	/// </summary>
	[HideInInspector] public int	cOnWater;
	[HideInInspector] public bool 	isFloating;
	[HideInInspector] public bool 	isInLake;
	/// <summary>
	/// Positive when the car is below the waterline; a BuoyantStructure that reports being in water
	/// forces it to 1.
	/// </summary>
	[HideInInspector] public float	underwaterDepth;

	// jumping
	private int cJumpLock;
	/// <summary>
	/// Fixed steps since the last OnCollisionEnter; side-roll recovery runs only below 10, and the
	/// starting value 9999 rules it out before any collision.
	/// </summary>
	private int cFramesSinceCol=9999;

	public bool jumpEnabled = true;
	/// <summary>
	/// Jump force is up * jumpForce * mass * 100, times 30 more for a jump from the ground.
	/// </summary>
	public float jumpForce = 1;
	/// <summary>
	/// Air boosts per jump; the post-increment test allows maxJumpFrames+1 boost steps.
	/// </summary>
	public int maxJumpFrames=10;
    [HideInInspector] public float engineThrottle;
    /// <summary>
    /// Turned on in insertPlayer for a local client's non-jet car; enables the self-righting
    /// torques in FixedUpdate.
    /// </summary>
    private bool pushUprightIfFlipped=false;
    /// <summary>
    /// Collision damage is relative speed * coef / (wheelsOnGround+1); a 20 m/s hit with all 4
    /// wheels down costs 20*0.25/5 = 1 health.
    /// </summary>
    private float colliderDamageCoef=0.25f;
	bool pressingJump;
	[HideInInspector] public int cJumpFrames;
	/// <summary>
	/// Water damage per second, multiplied by curVelocityMag, applied to local client and bot cars
	/// while submerged.
	/// </summary>
	public float waterDmg=30;

	AudioSource snd;
	AudioSource sndBoost;

	private Vector3 exploderOrigWorldScale=Vector3.one;

	// AI-bots
	public bool isRaceBot;
	[HideInInspector] public int  rankWon;							// the rank a bot won -- used to compare two finishers and determine who really won
	[HideInInspector] public double rankWonElapsedTime;				// used for auto determining race finishing rank
	/// <summary>
	/// Selects grounded counting from SuperWheel.isGrounded (true) or from WheelCollider.isGrounded
	/// (false).
	/// </summary>
	[HideInInspector] public bool useRayCol;

	[HideInInspector] public NetCar netcar;
	/// <summary>
	/// While true, getPathNum picks the nearest of the next 100 path points instead of stepping one
	/// point at a time.
	/// </summary>
	private bool insideAllowCutting;
	[HideInInspector] public Transform inGravZone;
	public GameObject wakeSeg;
	bool hasWakeSpray;
	private Vector2 addMouseOffsetPan=Vector2.zero;
	int shiftFPS=0;

    /// <summary>
    /// Throttle saved by startFreezeMode and restored by stopFreezeMode.
    /// </summary>
    protected float freezeThrottle;
    
    [HideInInspector] public bool isEscapeVehicle=false;
    public int maxPassengers=1;
	public List<Player> passengers;
    public Transform passengerHoldZone;
    public GameObject pasZoneExplodeOnEntry;
    
    /// <summary>
    /// Rigidbody mass right after init, before any passenger mass is added.
    /// </summary>
    float emptyMass;

	/// <summary>
	/// Pose taken before base.explode runs; the wreck, debris and exploder mesh are all placed from
	/// it.
	/// </summary>
	[HideInInspector] public Vector3 deathPos;
	private Quaternion deathRot;
	private int cFixedFrame;
	private float lastCollisionTime;
	private ContactPoint[] contactPoints = new ContactPoint[10];
    
    /// <summary>
    /// Returns false when the car is full or already holds this passenger; otherwise it adds the
    /// passenger and adds their entity's mass to the car.
    /// </summary>
    public bool addPassenger(Player passenger)
    {
		if(passengers.Count==maxPassengers || passengers.Contains(passenger))
			return false;

        // if someone is about to rescue the victims- explode protective area
        if(pasZoneExplodeOnEntry)
        {
            // A squared distance of 200 means within about 14.1 units of the car.
            if((pasZoneExplodeOnEntry.transform.position-tf.position).sqrMagnitude < 200f)
            {
                pasZoneExplodeOnEntry.SendMessage("explode");
            }
        }

		passengers.Add(passenger);

		rb.mass += passenger.curEntity.rb.mass;
		// A bot-driven pickup that has just filled its last seat is told to leave.
		if(isPickUp && passengers.Count==maxPassengers && botBrain)
			botBrain.intendFlyAway();	// done loading passengers

        return true;
    }

	/// <summary>
	/// Subtracts the passenger's current entity mass, so car mass returns to its earlier value only
	/// if that mass has not changed since addPassenger.
	/// </summary>
	public bool removePassenger(Player passenger)
	{
		print("removePassenger:"+passenger.actorID);
		if(passengers.Count==0 || !passengers.Contains(passenger))
		{
			print("Cannot find passenger!");
			return false;
		}

		passengers.Remove(passenger);
		rb.mass -= passenger.curEntity.rb.mass;
		print("REMOVED!");

		return true;
	}

	public override void init()
	{
		base.init();

		throttle = 0;
		engineThrottle = 0;
		curSpeed = 0;
		recordSpeed = 0;
		isVehicle = true;
		// Only renderers whose first shared material name starts with "ColorMe" are kept; the rest
		// are never tinted.
		colorRenderers = Array.FindAll(GetComponentsInChildren<MeshRenderer>(), r => r.sharedMaterial != null && r.sharedMaterial.name.StartsWith("ColorMe"));

		if(carType==CarType.Jet)
			jetParams = GetComponent<JetParams>();
		
		// EXPLOSION (from Exploder)
		Transform exploderTF = tf.Find ("Exploder");
		
		if (exploderTF)
		{
			exploder = exploderTF.GetComponent<Exploder.ExploderObject>();
			// The first child of the Exploder object is the mesh that is detached and broken apart
			// in explode.
			exploderObj = exploder.transform.GetChild(0).gameObject;
			// World scale is kept because the mesh is unparented at death, and this value then
			// becomes its localScale, so it keeps its on-car size.
			exploderOrigWorldScale = exploderObj.transform.lossyScale;
			exploderObj.tag = "Exploder";
			exploderMeshOrientation = exploderObj.transform.localRotation;
			// Offset of the exploder mesh from the car along the car's axes, captured at init and
			// turned with the car at the death position.
			exploderObjLocalPos = tf.InverseTransformDirection(exploderObj.transform.position-tf.position);
		}

		// BUOYANCY:
		buoyStruct = GetComponent<Ceto.BuoyantStructure>();
		// With a Rigidbody and a CenterOfMass child, the child's position sets the centre of mass;
		// otherwise the Rigidbody is found or created with mass 100, and a CenterOfMass marker is
		// made at the physics-computed centre.
		if(rb && tf.Find("CenterOfMass"))
		{
			rb.centerOfMass = tf.Find("CenterOfMass").localPosition;
		}
		else
		{
			rb = GetComponent<Rigidbody>();

			if (rb == null)
			{
				rb = gameObject.AddComponent<Rigidbody>();
				rb.mass = 100;
				print ("TEMP assume mass 100");
			}

			Transform comTF = new GameObject("CenterOfMass").transform;
			comTF.parent = tf;
			comTF.localPosition = rb.centerOfMass;
		}
	    emptyMass = rb.mass;

		// Multiplies the existing value, so each extra call to init scales top speed by
		// g.topSpeedCoef again.
		throttleCoef *= g.topSpeedCoef;
		netcar = tf.root.GetComponent<NetCar>();
		if(tf.Find("Body"))
		{
			// TailLightR is looked up whenever TailLightL exists.
			if(tf.Find("Body").Find("Lights") && tf.Find("Body").Find("Lights").Find("TailLightL"))
			{
				tailLightL = tf.Find("Body").Find("Lights").Find("TailLightL").GetComponent<Light>();
				tailLightR = tf.Find("Body").Find("Lights").Find("TailLightR").GetComponent<Light>();
			}
			if(tf.Find("Body").Find("TurboFX")!=null)	
				turboFX = tf.Find("Body").Find("TurboFX").gameObject;
		}
		if(tf.Find("Antennae")!=null)		antennae = tf.Find("Antennae").gameObject;

		if(isPickUp)
			gameObject.tag = "PickUpCar";

		// detect if car's wheels are part of the main body
		if(tf.Find("WheelFL")!=null)
		{
			// Four named wheels in the order FL, FR, BL, BR; BlastTire debris uses the same
			// indices.
			wheels = new GameObject[4];
			wheels[0] = tf.Find("WheelFL").gameObject;
			wheels[1] = tf.Find("WheelFR").gameObject;
			wheels[2] = tf.Find("WheelBL").gameObject;
			wheels[3] = tf.Find("WheelBR").gameObject;
			superWheels = new SuperWheel[wheels.Length];
			// Ray mode needs only the SuperWheels; wheelCols stays null, so grounded counting goes
			// through SuperWheel.isGrounded.
			if(useRayCol)
			{
				int i=0;
				foreach(GameObject wheel in wheels)
				{
					superWheels[i]= wheel.GetComponent<SuperWheel>();
					i++;
				}
			}
			else if(tf.root.GetComponentInChildren<WheelCollider>()!=null)
			{
				wheelCols = new WheelCollider[wheels.Length];
				int i=0;
				foreach(GameObject wheel in wheels)
				{
					superWheels[i] = wheel.GetComponent<SuperWheel>();
					wheelCols[i] = superWheels[i].wheelCol;
					i++;
				}
			}
		}
		else if(isUniCar && tf.Find("Wheel"))	// BIKE
		{
			// Bike layout: every WheelCollider under the car becomes a wheel and is enabled
			// together with its SuperWheel.
			wheelCols = GetComponentsInChildren<WheelCollider>();
			wheels = new GameObject[wheelCols.Length];
			superWheels = new SuperWheel[wheels.Length];

			int i1=0;
			foreach(WheelCollider wheelCol in wheelCols)
			{
				wheels[i1] = wheelCol.gameObject;
				wheelCol.enabled = true;
				superWheels[i1] = wheels[i1].GetComponent<SuperWheel>();
				superWheels[i1].enabled = true;
				i1++;
			}
		}

		if(isUniCar)
            rb.isKinematic = false;

		carSound = (CarSound) transform.GetComponent ("CarSound");

		cockpit = tf.Find("Body/Cockpit");
		if(cockpit)
			cockpitCamPos = cockpit.Find("CockpitCamPos");

        if(carType==CarType.Jet)
        {
			// Jets in a play level start at full throttle unless they are pickups; otherwise their
			// turbo effect is hidden.
			if(g.isPlayLevel && !isPickUp)
			{
            	throttle = 1;
	            engineThrottle = 1;
			}
			else if(turboFX)
				turboFX.SetActive(false);
        }
	}

	/// <summary>
	/// A ground jump uses 30x the force, resets the air-boost counter, stops all spin and sets the
	/// 10-step jump lock; an air boost pushes with 100 * jumpForce * mass per fixed step.
	/// </summary>
	void jump (bool fromGround)
	{
		float forceCoef=100;
		if(fromGround)
		{
			forceCoef*=30;	// * mass
			cJumpFrames = 0;
			carSound.jump();
			rb.angularVelocity = new Vector3(0, 0, 0);
			cJumpLock = 10;
		}

		rb.AddForce (tf.up * jumpForce * rb.mass * forceCoef);
	}

	public override void insertPlayer(Player _player)
	{
		base.insertPlayer(_player);

		// Links the player to this car in both directions; ejectPlayer clears these again.
		player.curEntity = this;
		player.drivingCar = this;
		player.isInCar = true;

		if(player.isClient && carType!=CarType.Jet)
			pushUprightIfFlipped=true;

		// allow player to take planetary turns easily  (OPTIMIZED)
		if(g.planet)
			g.planet.assignPlayerRB (rb);

		// From NET
		if(carSound!=null)
		{
			carSound.init();
			snd = gameObject.AddComponent<AudioSource>();
			sndBoost = gameObject.AddComponent<AudioSource>();
		}

		// Continuous collision detection is used only for the local client's car.
		if(player.isClient && rb!=null)
			rb.collisionDetectionMode = CollisionDetectionMode.Continuous;

		if(player.isClient || g.isInGarage)
		{
			// The saved colour is a 1-based index into MainMenu.carColorChoices, keyed by login
			// name and car type; 0 means no saved choice, so no colour is applied.
			int carColor = PlayerPrefs.GetInt(phpLogin.formLogin+"-carColor"+typeNum);
			if(carColor>0)
			{
				MainMenu.carColorChoice = MainMenu.carColorChoices[carColor-1];
				assignColor(MainMenu.carColorChoice);
            }
        }

		if(tf.Find("wakeSprayL"))
		{
            // wakeSprayR is expected whenever wakeSprayL exists, and wakeSprayRB whenever
            // wakeSprayLB exists.
            hasWakeSpray = true;
            wakeSprayL = tf.Find("wakeSprayL").gameObject;
            wakeSprayR = tf.Find("wakeSprayR").gameObject;
            {
	            if(tf.Find("wakeSprayLB"))
	            {
		            wakeSprayLB = tf.Find("wakeSprayLB").gameObject;
		            wakeSprayRB = tf.Find("wakeSprayRB").gameObject;
	            }
            }

            // Jets not driven by the local client get their spray objects disabled and
            // hasWakeSpray cleared.
            if (carType == CarType.Jet && !player.isClient)
            {
                hasWakeSpray = false;
                wakeSprayL.gameObject.SetActive(false);
                wakeSprayR.gameObject.SetActive(false);
	            if(wakeSprayLB)				wakeSprayLB.gameObject.SetActive(false);
	            if(wakeSprayRB)				wakeSprayRB.gameObject.SetActive(false);
            }
		}
	}

	/// <summary>
	/// Does nothing while player.canExitCar is false; otherwise it unlinks the player, drops the
	/// camera and removes CarSound, after which Update and FixedUpdate return early because player
	/// is null.
	/// </summary>
	public void ejectPlayer()
	{
		if(!player.canExitCar)
		{
			print ("WARNING: ejectPlayer() called but player.canExitCar==false!  (ABORT)");
			return;
		}

		print ("ejectPlayer");
		player.isInCar = false;
		player.curEntity = null;
		player = null;
		carCam=null;

		if(carSound)
			Destroy(carSound);
	}

	public void turnOffEngine()
	{
		turboActive = false;
		superTurboActive = false;
		if(carSound)
			carSound.stopTurbo();
		turboFX.SetActive(false);
	}

	/// <summary>
	/// The blast prefab is chosen by the attacker's team (index 0 for Blue, 1 for any other team)
	/// from this car's gun weapon; it is placed 60% of the way from the hit point to the car centre
	/// and given the car's velocity.
	/// </summary>
	public override void showDamageBlast (PlayerEntity fromEntity, Vector3 pos, int weaponNum=0)
	{
		int side;
		if(fromEntity.player.teamNameEnum==TeamName.Blue)	side = 0;
		else 													side = 1;

		GameObject blast = (GameObject) Instantiate(gun.weapons[weaponNum].projectileObj.GetComponent<mgProjectile>().damageBlasts[side]);
		blast.transform.position = Vector3.Lerp(pos,tf.position,0.6f);
		InheritVelocity iv = blast.AddComponent<InheritVelocity>();
		iv.init (rb.velocity, 0.99f);
	}

	public void allPassengersJumpOut(bool alsoDestroyObj=false)
	{
		if(passengers.Count==0)	return;

		// Loops over a copy because the list is replaced afterwards; each passenger must carry an
		// IPassenger component.
		foreach(Player passenger in passengers.ToArray())
		{
			passenger.GetComponent<IPassenger>().jumpOutOfHoldZone();
			if(alsoDestroyObj)
			{
				print("Destroying: "+passenger.nickname);
				Destroy(passenger.gameObject);
			}
		}
		passengers = new List<Player>();
	}

	/// <summary>
	/// The tf check stops a second call from running the death sequence again. The pose is recorded
	/// before base.explode so the wreck and mesh appear where the car was.
	/// </summary>
	protected override void explode(InjuryCause deathCause)
	{
		if(tf==null)			// if not already exploded..
			return;
		
		deathPos = tf.position;
		deathRot = tf.rotation;

		base.explode(deathCause);

		allPassengersJumpOut();
		turnOffEngine();
		if(carSound != null)
		{
			carSound.explode();
		}
        if (jetParams != null)
        {
            jetParams.explode();
		}
		
		GameObject wreckedCar = null;
		if(fx_explode)
		{
			wreckedCar = (GameObject)Instantiate (fx_explode,deathPos, Quaternion.identity);
			if(deathCause==InjuryCause.Projectile)
			{
				if(recentHitInfo!=null && recentHitInfo.velocity!=Vector3.zero)
				{
					// The wreck's blast direction is the average of the hitting projectile's
					// velocity and the car's death velocity; the Explosion is re-initialised with
					// its own settings plus this force.
					Vector3 force = Vector3.Lerp( recentHitInfo.velocity, rbDeathVel,0.5f);
					Explosion wreckExplosion = wreckedCar.GetComponent<Explosion>();
					wreckExplosion.init(wreckExplosion.force, wreckExplosion.playerForceCoef, wreckExplosion.radius, wreckExplosion.damageCoef, force);
				}
			}
			foreach(Rigidbody wreckChildRB in wreckedCar.transform.GetComponentsInChildren<Rigidbody>())
			{
				// Each rigidbody in the wreck carries on with 40% of the car's death velocity.
				wreckChildRB.velocity += rbDeathVel*0.4f;
			}
		}

		// DESTROY WHEELS etc..
		if(!optimized)
		if(blastObjs!=null && blastObjs.Length>0)
		{
			int i=0;
			foreach(GameObject otherBit in blastObjs)
			{
				// Debris starts at a random point 2 units around a spot 1 unit above the death
				// position; the index i counts all blastObjs, so a tire at index i sits over
				// wheels[i].
				Vector3 pos = deathPos+new Vector3(0,1,0) + UnityEngine.Random.onUnitSphere*2;
				if(otherBit.tag == "BlastTire")
				{
					pos = wheels[i].transform.position+new Vector3(0,1,0);
				}

				GameObject wheelBit = (GameObject)Instantiate (otherBit, pos, Quaternion.identity);
				if(blastObjRndForce!=0)
				{
					// Each piece is pushed outward from the car and in a random direction, then
					// given the full death velocity.
					wheelBit.GetComponent<Rigidbody>().AddForce( (wheelBit.transform.position-transform.position).normalized * blastObjRndForce);
					wheelBit.GetComponent<Rigidbody>().AddForce( UnityEngine.Random.onUnitSphere * blastObjRndForce);
				}
				wheelBit.GetComponent<Rigidbody>().velocity += rbDeathVel;
				i++;
			}
		}

		// For the local client: leaves the car when allowed, resets the gun, and kills the player
		// if still seated.
		if(player.isClient)
		{
			if(g && player.drivingCar && player.canExitCar)
				g.exitCar();

			if(gun)
				gun.reset();
			
			if(player.isInCar)
				player.die(deathCause);
		}

		// drop current flag if attached..
		if(Game.playMode == PlayMode.Arena && flagAttached)
		{
			print(this+" Dropping Flag!");
			flagAttached.drop();
			player.killedHoldingFlag = true;
		}

		// explode mesh
		if(exploder)
		{
			// The exploder mesh is reactivated and detached, returned to its original world scale,
			// placed at the death position plus its init offset turned by deathRot, given death
			// velocity plus a third of exploder.Force upward, then shattered.
			exploderObj.SetActive(true);
			exploderObj.transform.parent = null;
			exploderObj.transform.localScale = exploderOrigWorldScale;
			exploderObj.transform.position = deathPos+deathRot*exploderObjLocalPos;
			exploderObj.transform.rotation = deathRot;
			exploderObj.transform.Rotate(exploderMeshOrientation.eulerAngles);
			exploderObj.GetComponent<Rigidbody>().velocity = rbDeathVel + Vector3.up * exploder.Force/3;

			exploder.ExplodeObject(exploderObj);
		}

	}

	public void setActive(bool b)
	{
		base.setActive(b);
		// Extra bits..
		if(antennae!=null)
			showChildren(antennae,b);
	}
    
	/// <summary>
	/// Race bots are not revived once the phase reaches kill-all. Otherwise juice is refilled,
	/// throttle and water state are cleared, and the car is moved to a spawn; jets re-initialise
	/// their carrier afterwards.
	/// </summary>
	protected override void revive()
	{
		if(isRaceBot && Game.chosenPhase >= Game.kPhaseKillAll)
		{
			print ("Game.chosenPhase="+Game.chosenPhase+" so, ignoring revive()");
			return;
		}

		base.revive();
		
		turboJuice = 100;
		throttle = 0;
		engineThrottle = 0;
		cOnWater = 0;
		isInLake = false;
		gotoCheckpoint();
        if(carType==CarType.Jet && jetParams.aircraftCarrier)
           jetParams.aircraftCarrier.init(this);
	}
	
	/// <summary>
	/// Stops all motion first. With no play mode the car is lifted 500 units. Local clients and
	/// bots scan spawnPos_1, spawnPos_2 and so on until a number is missing, and pick the nearest
	/// point more than 100 away that is not the previous spawn, falling back to spawnTF.
	/// </summary>
	private void gotoCheckpoint()
	{
		if(isRaceBot && Game.chosenPhase >= Game.kPhaseKillAll)
		{
			print ("Game.chosenPhase="+Game.chosenPhase+" so, ignoring gotoCheckpoint()");
			return;
		}

		if(rb!=null)
		{
			rb.velocity = Vector3.zero;
            rb.angularVelocity = Vector3.zero;
		}
		if(player.isBot)
			botBrain.cStuckframes=0;

		if(Game.playMode==PlayMode.None)
		{
			print ("No play mode, so push car high up into air");
			tf.position = new Vector3 (tf.position.x, tf.position.y+500, tf.position.z);
			return;
		}

		Transform bestSpawnTF=null;
		Transform bestCandidate=null;
		float closestDist=999999;
		Transform spawns=null;
		if(GameObject.Find("spawns"))
			spawns = GameObject.Find("spawns").transform;

		if(spawns != null)
		{
			if(player.isClient || player.isBot)
			{
				if(spawns!=null)
				{
					for(int sNum=1; sNum<999; sNum++)
					{
						if(spawns.Find("spawnPos_"+sNum)==null)
						{
							// missing a spawn number?  Then stop
							break;
						}

						bestSpawnTF = spawns.Find("spawnPos_"+sNum);
						if(!bestSpawnTF)
						{
							break;
						}
						
						// Example: points at 50, 300 and 800 units, with the 300 one used last
						// time: 50 is too close and 300 is skipped, so 800 is chosen.
						if(bestSpawnTF!=prevRespawnTF)		// don't respawn in same place!
						{
							float distToTF = Vector3.Distance(tf.position, bestSpawnTF.position);
							if(distToTF > 100)					// don't respawn near other cars, possible spawn collision is slow proble
							{
								if(distToTF<closestDist)
								{
									closestDist = distToTF;
									bestCandidate = bestSpawnTF;
								}
							}
						}
					}

					if(bestCandidate == null)
					{
                        bestCandidate = spawnTF;
					}

					if(bestCandidate!=null)
					{
							// Drops the car 15 units above the spawn, shifted up to 10 units
							// sideways at random so cars sharing a spawn do not overlap exactly.
							tf.position = bestCandidate.transform.position+Vector3.up*15+tf.right*UnityEngine.Random.Range(-10f,10f);
							tf.rotation = bestCandidate.transform.rotation;
						prevRespawnTF = bestCandidate;

						tf.rotation = bestCandidate.transform.rotation;
						return;
					}
					// Reaching here means no candidate and no spawnTF, so the car stays where it
					// is.
					return;
				}
			}
		}

		// add force up into sky  - force players to respawn in safe area
		if(g.gameState==GameState.Race)
		{
			resetToTrack();
		}else if(spawnTF!=null)
		{
			tf.position = spawnTF.position;
			tf.rotation = spawnTF.rotation;
		}
	}

	/// <summary>
	/// Only prints a message; a race respawn that reaches here does not move the car.
	/// </summary>
	public void resetToTrack()
	{
		print("TODO:resetToTrack");
	}

    Collider teamForceFieldCol;
	/// <summary>
	/// The lowercased name builds the material resource path, while colour and force-field choices
	/// use player.teamName. A local client makes the enemy force field visible; otherwise the car's
	/// non-wheel colliders stop colliding with its own team's field.
	/// </summary>
	public void assignTeam(string newTeamName)
	{
        newTeamName = newTeamName.ToLower();
        if(player.isClient && GameObject.FindGameObjectWithTag("ForceField-"+player.enemyTeamName)!=null)
        {
            // make forcefield blue
            GameObject mesh = GameObject.FindGameObjectWithTag("ForceField-"+player.enemyTeamName).gameObject;
            mesh.layer = LayerMask.NameToLayer("ForceField-on");
            mesh.SendMessage("setOrigAlpha", 0.2f);
        }
        else if(player.teamName.Length>0 && GameObject.FindGameObjectWithTag(	"ForceField-"+player.teamName))
        {
            teamForceFieldCol = GameObject.FindGameObjectWithTag(	"ForceField-"+player.teamName).GetComponent<Collider>();
            foreach(Collider carCol in tf.root.GetComponentsInChildren<Collider>())
            {
                if(carCol.GetComponent<WheelCollider>()==null)
                    Physics.IgnoreCollision(carCol, teamForceFieldCol);
            }
            // ignore root's collider
            Collider rootCol = tf.root.GetComponent<Collider>();
            if(rootCol!=null)
            {
                print ("rootCol="+rootCol+"  IGNORE:"+teamForceFieldCol);
                Physics.IgnoreCollision(rootCol, teamForceFieldCol);
            }
        }

		SendMessage("setNameColor", player.teamName, SendMessageOptions.DontRequireReceiver);
		if(colorSkinnedRenderer!=null)
			colorSkinnedRenderer.gameObject.SendMessage ("setNameColor", player.teamName, SendMessageOptions.DontRequireReceiver);

		{
            bool none=false;
            if(player.teamName == "blue")
                none = assignColor (new Color(0.5f,0.5f,0.9f));
			else if(player.teamName == "red")
                none = assignColor (new Color(0.9f,0.5f,0.5f));
            else
                none =assignColor (Color.white);

            // assignColor returns false when the first material is not a ColorMe material, or when
            // there are no colour renderers; a texture material named "car", typeNum and team is
            // then loaded into each colour renderer.
            if(!none && colorRenderers!=null)
            {
                print ("Applying Color Texture..");
                foreach(MeshRenderer colorRenderer in colorRenderers)
                {
                    
                    print ("colorRenderer="+colorRenderer+" LOAD: "+"car"+this.typeNum+newTeamName);
				    colorRenderer.material = Resources.Load("car"+this.typeNum+newTeamName) as Material;
                }
            }

            // aircraft carrier
            if(carType==CarType.Jet && Game.s.baseBlue)
            {
                if(newTeamName == "blue")
                    jetParams.aircraftCarrier = Game.s.baseBlue.transform.GetComponentInChildren<AircraftCarrier>();
                else if(newTeamName == "red")
                     jetParams.aircraftCarrier = Game.s.baseRed.transform.GetComponentInChildren<AircraftCarrier>();
            }

			// if i'm the client, make this other player an enemy or teammate to me
			// NOTE: This will fail if this is a bot, as this player hasn't been activated yet.. (therefore enemyteam name is wrong)
			if(!player.isClient && g.client!=null)
				player.assignIsEnemy();
        }
	}

	/// <summary>
	/// Tints every material whose name starts with "ColorMe". It returns true only when the very
	/// first material counted (n==1) is one; renderer.materials gives this renderer its own
	/// material instances, so other cars are not tinted.
	/// </summary>
	public bool assignColor(Color newColor)
	{
		bool none=false;

		int n=0;
		if(colorRenderers==null)
			return false;	// no color renderers
		foreach(Renderer renderer in colorRenderers)
		{
			foreach(Material mat in renderer.materials)
			{
				n++;
				if(mat.name.Substring(0,7) == "ColorMe")
				{
					if(n==1)
						none = true;
					mat.color=newColor;
					print ("assignColor "+mat.name+": mat.color="+mat.color);
				}
			}
		}
		return none;
	}

	/// <summary>
	/// Only the local client tracks leaving cutting and gravity zones.
	/// </summary>
	void OnTriggerExit (Collider col)
	{
		if(player==null)
			return;

		if(player.isClient)
		{
			if(col.name == "AllowCutting")
			{
				insideAllowCutting=false;
			}
			else if(col.name == "GravZone")
			{
				inGravZone=null;
			}
		}
	}

	/// <summary>
	/// Reacts by trigger name. Race checks and flag or base logic run for local clients and bots;
	/// road, speed, finish, loop and gravity triggers run for every car.
	/// </summary>
	void OnTriggerEnter (Collider col)
	{
		if(player==null)
			return;
		
		if(player.isClient || player.isBot)
		{
			if(Game.playMode==PlayMode.Race)
			{

				if(col.name == "ResetCube")
				{
					// In a race, a ResetCube counts as going the wrong way, which costs 100
					// health.
					wrongWay ();
				}
				else if(col.name == "AllowCutting")
				{
					insideAllowCutting=true;
				}
			}
            if(player.isClient && passengers.Count>0 && col.name == "VictimEscapeZone")
            {
				// Each passenger must have a Victim component; reaching the escape zone hands all
				// of them over and empties the list.
				foreach(Player p in passengers.ToArray())
				{
            		p.GetComponent<Victim>().enterEscapeZone();
				}

				passengers = new List<Player>();
            }
			if(!isPickUp)
			{
				if(Game.playMode==PlayMode.Arena && isActive)
				{
					if(canGrabFlag && col.name == "flag-"+player.enemyTeamName)
                    {
						grabFlag(col.gameObject.GetComponent<Flag>());
                    }
				}

				// Entering your own base trigger while carrying a flag scores it through
				// BotManager for bots or the net player for humans.
				if(col.name == "baseTrig-"+player.teamName)
				{
					if(flagAttached)
					{
                        if(player.isBot)
                        {
                            BotManager.s.flagWon(this);
						}
						else
                        {
							if(player.netPlayer)
							{
                                player.netPlayer.flagWon();
							}
                            else
							{
								print ("TODO:  Need flagWon implementation for single player!");
							}
						}
					}
				}
			}

		}

        if(col.name == "Collider_Road_Bot")
        {
            print ("HIT Collider_Road_Bot !!!");
            addHealth(-100, InjuryCause.Suicide);
        }
        else if(col.name == "Decal_Speed")
        {
			superTurboActive = true;
            turboJuice = 100;
        }
        else if(col.name == "FinishBox")
		{
			if(g.totalLaps>1)
			{
				// A lap counts only after more than half the path points were passed this lap;
				// with 40 points, cPathsMetCurLap must reach 21.
				if(cPathsMetCurLap> (Game.paths.points.Count/2))
					newLap();
				if(player.isClient)
					g.setLap(curLap);
			}
		}
        else if(col.name == "CubeLoop_enter")
        {
            insideLoop = true;
        }
        else if (col.name == "CubeLoop_exit")
        {
            insideLoop = false;
        }else if (col.name == "GravZone")
        {
			inGravZone=col.transform;
        }

	}

	/// <summary>
	/// Works only during the Battle state and only when no flag is attached; in multiplayer the
	/// grab is reported through BotManager for bots or through netPlayer.
	/// </summary>
	private void grabFlag(Flag flag)
	{
		if(g.gameState != GameState.Battle)
		{
			print ("IGNORING grabFlag:  because g.gameState!=GameState.Battle!");
			return;
		}
		if(!flagAttached)	// i have no flag attached, therefore i am grabbing flag
		{
			print ("i have no flag attached, therefore i am grabbing "+player.enemyTeamName);
			flag.attachTo(player.drivingCar);
			flagAttached = flag;

			if(!Game.isSinglePlayer)
			{
				if(player.isBot)
				{
					BotManager.s.flagGrab(flag,this);
				}
				else
				{
					player.netPlayer.flagGrab();
				}
			}
		}
	}

	/// <summary>
	/// The local client finishes once curLap passes g.totalLaps; other players are marked finished,
	/// and a race bot reports its rank through netcar only the first time.
	/// </summary>
	private void newLap()
	{
		curLap++;
		cPathsMetCurLap = 0;
		curPathNum = 0;
		print (gameObject + ": newLap: " +curLap);
		if(player.isClient)
		{
			if(curLap > g.totalLaps)
			{
				finishLine();
            }
		}
		else if(curLap > g.totalLaps)
		{
			if(isRaceBot  &&  !player.botIsFinished)
			{
				netcar.rankWonBot(player.photonID);
			}
			player.botIsFinished=true;
		}
	}

	/// <summary>
	/// A huge cFreezeMode keeps the car frozen; the gun is reset, and single-player clients add
	/// honor points.
	/// </summary>
	public void finishLine()
	{
		print ("finishLine()");
		player.cFreezeMode = 999999;	// stop controlling car

		StartCoroutine(g.setGameState(GameState.FinishRace));
		
		// No more guns
		SendMessage ("resetGun");

		if(Game.isSinglePlayer && player.isClient)
		{
			SendMessage("addMyHonorPoints");
		}
	}

	/// <summary>
	/// When getPathNum reports a new point, goalPathNum is set 5 ahead of the old point. It wraps
	/// in multi-lap races (37+5 with 40 points gives 2) and clamps to the last point otherwise;
	/// forward moves add to cPathsMetCurLap.
	/// </summary>
	public void updatePathPos()
	{
		if(Game.paths==null)	return;

		ArrayList paths = Game.paths.points;
		int firstPointAhead = getPathNum();
		
		if(curPathNum != firstPointAhead)
		{
			goalPathNum = curPathNum+5;	// WAS 2 in small races
			
			if(goalPathNum >= paths.Count)
			{
				if(g.totalLaps>1)
					goalPathNum -= paths.Count;
				else
					goalPathNum = paths.Count-1;
			}
			
			if(firstPointAhead > curPathNum)
				cPathsMetCurLap++;
		}
		
		curPathNum = firstPointAhead;
	}

	/// <summary>
	/// Moves at most one point per call: forward when the next point is closer than the current
	/// one, backward (never below 0) when the previous point is closer. At the last point of a
	/// multi-lap race it wraps to 0.
	/// </summary>
	private int getPathNum()
	{
		if(dbMode)
			return 0;
		
		int checkpoint = curPathNum;
		if(checkpoint < (Game.paths.points.Count-1))
		{
			// Check this car's distance to checkpoints near this car's position
			
			if(insideAllowCutting)
			{
				return getClosestNextPointNum(100);
			}else{
				float distToCurPoint = Vector3.Distance (tf.position, (Game.paths.points[checkpoint] as Point).position);
				float distToNextPoint= Vector3.Distance (tf.position, (Game.paths.points[checkpoint+1] as Point).position);
	
				if(player.isClient && Game.chosenPhase != Game.kPhaseFreeRoam)
				{
					// Outside free roam, a local client farther than Game.maxDistToTrack from both
					// points is treated as going the wrong way and loses 100 health.
					if(distToCurPoint > Game.maxDistToTrack && distToNextPoint > Game.maxDistToTrack)
					{
						print ("Too Far From Track!  Wrong Way!   distToCurPoint:"+distToCurPoint+"    isPlayer="+player.isClient);
						wrongWay();
					}
				}
				 
				float distToPrevPoint;
				// Work around for very first checkpoint being -1/null on race tracks
				if(checkpoint >= 1)
					distToPrevPoint= Vector3.Distance (tf.position, (Game.paths.points[checkpoint-1] as Point).position);
				else
					distToPrevPoint= 999999;
				
				if(distToCurPoint > distToNextPoint)
				{
					// going FORWARD
					checkpoint++;
				}
				else if(distToCurPoint > distToPrevPoint)
				{
					// going BACKWARD
					checkpoint--;
					if(checkpoint<0)
						checkpoint=0;
				}
			}
		}
		else if(g.totalLaps>1)	// new lap
		{
			print ("NEW LAP!");
			checkpoint = 0;
		}
		
		return checkpoint;
	}

	/// <summary>
	/// Searches only forward, from curPathNum through at most numAhead points, and returns the
	/// nearest; it returns 0 when curPathNum is already past the end.
	/// </summary>
	private int getClosestNextPointNum(int numAhead)
	{
		float closestDist=999999;
		int closestNum = 0;
		for(int i=curPathNum; i<(Game.paths.points.Count); i++)
		{
			float distToCurPoint = Vector3.Distance (tf.position, (Game.paths.points[i] as Point).position);
			if(distToCurPoint < closestDist)
			{
				closestNum = i;
				closestDist = distToCurPoint;
			}
			if(--numAhead <= 0)	break;
		}
		return closestNum;
	}

	/// <summary>
	/// The message is not started again while it is still the last inform message; the 100 damage
	/// applies every time.
	/// </summary>
	private void wrongWay()
	{
		if(player.isClient)
		{	
			string m	= "WRONG WAY!" ;
			if(g.lastInformMsg != m)
				g.StartCoroutine(g.inform (m, 0.5f, Color.red, false));
		}
		
		addHealth(-100, InjuryCause.Suicide);
	}

    /// <summary>
    /// Saves throttle, switches tail-light components on, cancels turbo and zeroes input;
    /// stopFreezeMode restores only throttle, so steer stays 0 until new input.
    /// </summary>
    public override void startFreezeMode()
    {
        base.startFreezeMode();
        freezeThrottle = throttle;
        
        if(tailLightL!=null)
        {
			tailLightL.enabled=true;
            tailLightR.enabled=true;
        }

		if(turboActive)
		{ 
			carSound.stopTurbo();
			turboFX.SetActive(false);
            turboActive = false;
            superTurboActive = false;
		}
		
        pressingTurbo = false;
        throttle = 0;
        steer = 0;
    }

	public override void stopFreezeMode()
	{
		base.stopFreezeMode();
		throttle = freezeThrottle;
	}

	// Update is called once per frame
	protected override void Update ()
	{
		if(player==null)	return;	// not yet initialized
		
		base.Update();

		// Frozen cars get no input at all; the turbo block below still runs.
		if(player.cFreezeMode>0)
		{
            steer=0;
            throttle=0;
            engineThrottle=0;
		}
		else if(player.isClient)	// Client Input for Throttle/Brakes
		{
			if(isController)
			{
				turboDesired = false;
				if(Input.anyKey)
				{
					player.timeOfLastActivity = Time.time;
				}

				// While chat has focus, steering stops and car throttle drops to 0; jets keep
				// their throttle so they do not stall.
				if(Game.s.isChatFocused)
				{
				    steer = 0;
                    if(carType != CarType.Jet)
					    throttle = 0;

					if(pressingJump)
					{
						pressingJump=false;
						carSound.stopJump();
					}
				}
				else
				{
                    if(Input.GetKey(KeyCode.Q))	// In case "." or left-shift isn't working..
						steer = -1;
					else
						steer = Input.GetAxisRaw("Horizontal");
					float yForce=0;
					if(carType == CarType.Jet)
					{
						yForce = Input.GetAxisRaw ("Vertical");
						if(yForce==0)
						{
							if(Input.GetKey(KeyCode.Z))
							{
								yForce=1;
							}
						}
						// Jet throttle is a level moved by input at jetThrottleRate per second and
						// clamped to 0..1; at rate 0.5, holding up for 1 s takes 0.2 to 0.7.
						throttle += yForce * jetParams.jetThrottleRate * Time.deltaTime;
						throttle = Mathf.Clamp01(throttle);
		            }
					else
				    {
						yForce = Input.GetAxisRaw ("Vertical");
						if(yForce==0)
						{
							if(Input.GetKey(KeyCode.Z))
							{
								yForce=1;
							}
						}

						// Car throttle follows the axis directly, from -1 to 1; Z gives full
						// forward when the axis is idle.
						throttle = yForce;
					}

					if(carType == CarType.Car)
						if(Input.GetKey(KeyCode.Space) && jumpEnabled && player.cFreezeMode==0 )
						{
							pressingJump = true;
						} else {
							pressingJump = false;
							carSound.stopJump();
						}
				}
			}
		}

        if(tailLightL!=null)
        {
            // Tail lights show while reversing or braking; isBraking comes from the previous
            // FixedUpdate.
            tailLightL.gameObject.SetActive((throttle < 0 || isBraking));
            tailLightR.gameObject.SetActive(tailLightL.gameObject.GetActive());
        }

		if(isActive)
        if(turboEnabled)
        {
			if(player.isClient)
			{
            if(turboEnabled && !Game.s.isChatFocused)
            {
				if(carType == CarType.Jet)
				{
					if(jetParams.autoTurboOnRunway && jetParams.isOnRunway)
						turboDesired = true;
					else if(Input.GetAxisRaw ("Vertical")>0 || Input.GetKey(KeyCode.Z))
						turboDesired = true;
				}
                else if(Input.GetKey(KeyCode.RightShift) || Input.GetKey(KeyCode.LeftShift))
                {
                    turboDesired = true;
                }
            }
			}else if(Game.isSinglePlayer)
			{
				if(player.isBot)
				{
					if(botTurboAlwaysOn)
					{
						turboDesired = true;
					}else if(carType==CarType.Jet || wheelsOnGround>=2)
					{
						if(turboJuice > 90 || turboDesired)
						{
							if(turboJuice>10 && Mathf.Abs(steer)<0.05f)
							{
								turboDesired = true;
							}else
								turboDesired = false;	// still recharging 
						}
						else
							turboDesired = false;
					}
				}
			}else{
				turboDesired = muTurboActive;
			}

			if(superTurboActive)
				turboDesired = true;
            
            // apply turbo change penalty to discourage friction-less turbo-click-speeding
            if(turboDesired && turboDesired!=prevTurboState && Time.time - timeOfLastTurboOn < 0.2f)
            {
                rb.velocity*=0.9f;
            }
            if (turboDesired)
                timeOfLastTurboOn = Time.time;
            prevTurboState = turboDesired;

			if(turboDesired)
            {
				// Juice burns only while turbo is active; super turbo burns double, so at a burn
				// rate of 30 one second costs 30, or 60 in super.
				if(turboJuice > 0)	// doing turbo is using up juice.. (otherwise turbo is just engaged, but not on)
				{
					if(turboActive)
					{
						turboJuice -= Time.deltaTime * turboJuiceBurnRate;
						if(superTurboActive)	// extra burn rate for superturbos..
							turboJuice -= Time.deltaTime * turboJuiceBurnRate;
					}
					if(superTurboActive && turboJuice < 20)
						superTurboActive = false;	// end of super
					if(turboJuice < 0)
					{
						turboJuice = 0;
						if(turboActive)
						{
							carSound.stopTurbo();
						}
					}
				}
			
				// The 20-juice start threshold means an emptied tank must recharge past 20 before
				// turbo restarts.
				if(!turboActive && turboJuice > 20)	// start turbo
				{
					carSound.startTurbo();
					pressingTurbo=true;
					turboActive = true;
				}
			
				pressingTurbo = true;
			}
			else
			{
				// Turbo released..
				
				if(pressingTurbo && turboActive)
				{
					carSound.stopTurbo();
				}
				turboActive = false;
				superTurboActive = false;
			}
			
			if(!turboActive)
			{
				// The check comes before the add, so juice can end slightly above 100 after one
				// recharge step.
				if(turboJuice<100)
					turboJuice += Time.deltaTime * turboJuiceRechargeRate;
			}
			
			// if it runs out, immediately turn off turbo
			if(turboJuice<=0)
			{
				turboActive = false;
				superTurboActive = false;
			}

			// Active turbo pins car throttle to full; jets keep their own throttle level.
			if(carType!=CarType.Jet)
			if(turboActive)
				throttle = 1;

			if(turboFX!=null)
				turboFX.SetActive(turboActive);
		}
	}

	void OnCollisionEnter (Collision col)
	{
		// Every collision restarts the count for side-roll recovery, even for cars that take no
		// damage here.
		cFramesSinceCol = 0;
		if(player == null || !player.isClient)
			return;

		if(carType==CarType.Jet)
			if(jetParams.isOnRunway)
				return;

		if(health<=0)
			return;

		Vector3 vel = col.relativeVelocity;
		float velMag = vel.magnitude;
		{
			// Dividing by grounded wheels + 1 makes hits taken on all four wheels five times
			// milder than airborne ones.
			float dmg = -(velMag * colliderDamageCoef / (wheelsOnGround+1));
            addHealth(dmg, InjuryCause.Suicide);
		}

	}


	// Almost all physics updates for car occur here
	private void FixedUpdate()
	{
		if(player==null)	return;	// not yet initialized
		
		cFixedFrame++;

		base.FixedUpdate();
		
		// Frozen or inactive cars skip all physics, including the collision counter.
		if(player.cFreezeMode>0  || !isActive)
		{
			return;
		}

		cFramesSinceCol++;

		relativeVelocity = tf.InverseTransformDirection(rb.velocity);
		curSpeed = new Vector3(relativeVelocity.x, 0, relativeVelocity.z).magnitude;
		if(curSpeed>recordSpeed)
			recordSpeed = curSpeed;
		
		curSpeedFactor = Mathf.Abs(relativeVelocity.z / 50);
		
		if(!isVehicle)
			return;
		
		// BRAKING?
		isBraking = false;
		// Braking means asking for reverse while the car still moves forward or is at rest.
		if(throttle<0 && relativeVelocity.z>=0)
		{
			isBraking = true;
		}

		bool addedJumpTurbo=false;
		// A ground jump needs the lock at 0 and a grounded wheel (last step's count) or floating;
		// otherwise held jump gives air boosts while juice lasts, burning at twice the turbo rate.
		if(jumpEnabled && player.cFreezeMode==0 && pressingJump && carType==CarType.Car)
		{
			if(cJumpLock==0 && (wheelsOnGround > 0 || isFloating))		// only if jump button was lifted..
			{
				jump(true);
				addedJumpTurbo=true;
			}
			else if(turboJuice>0 && cJumpFrames++<=maxJumpFrames)
			{
				jump (false);
				turboJuice -= Time.deltaTime*turboJuiceBurnRate*2;
				addedJumpTurbo=true;
			}
		}
		if(jumpTurboFX && GameObjectExtensions.GetActive(jumpTurboFX)!=addedJumpTurbo)
			jumpTurboFX.SetActive(addedJumpTurbo);

		// airborne steering  (for trick modes)
		if(player.isClient && canSteerInAir)
		{
			if(wheelsOnGround==0 && Input.GetMouseButton(1))
			{
				Quaternion origRot = tf.localRotation;
				Vector3 endPos;
				Ray camRay = g.cam.cam.ScreenPointToRay(Input.mousePosition);
				endPos = camRay.GetPoint(1000);
				tf.LookAt(endPos);
				tf.localRotation = Quaternion.Lerp(origRot, tf.localRotation, airSteerSpeed);
			}
		}

		if(g.planet)
		{
			// On a planet, depth is measured against distance from the planet rather than world
			// height.
			underwaterDepth = Game.waterY+floatOffsetY - distToPlanet;
		}
		else
		{
			underwaterDepth = Game.waterY+floatOffsetY - tf.position.y;
		}

		if(buoyStruct!=null)
		{
			if(buoyStruct.isInWater)
			{
				underwaterDepth = 1;
			}else{
				cOnWater = 0;
			}
		}

		if(underwaterDepth>0 && !CarCam.insideUnderwaterTunnel)
		{
			cOnWater++;
			
			isFloating = hasFloatTires;
			
			if(cOnWater==1)
			{
				// A splash plays only on the first water step, and only when falling faster than
				// 10 units/s, in world space or in planet space.
				if(g.planet==null && rb.velocity.y<-10 || (g.planet!=null && g.planet.tf.InverseTransformVector(rb.velocity).y<-10))
				{
					carSound.splash();
					if(fx_splash)
						Instantiate(fx_splash, tf.position, Quaternion.identity);
				}
			}
			
			if(buoyStruct==null)
			{
				rb.velocity *= waterFrict;
				rb.angularVelocity *= waterFrict;
			}

			if(isActive)
			{
				if(waterDmg>0)
				if(player.isClient || player.isBot)
				{
					// Drowning damage grows with speed: waterDmg * curVelocityMag per second.
					addHealth(-waterDmg*curVelocityMag* Time.deltaTime, InjuryCause.Suicide);
					if(health<=0)
					{
						player.selfDestruct("Drowned!");
                    }
                }
			}
        }
		else
		{
			cOnWater=0;
			isFloating = false;
		}

		if(isFloating && cOnWater>0)
		{
			// Floating cars get forward jetwash thrust and damping; below the waterline they are
			// pushed up along localPlanetUp by depth * mass * 40.
			rb.AddForce(tf.forward * throttle * throttleCoef*rb.mass*30);	// WATER JETWASH
			rb.velocity *= 0.98f;
			if(underwaterDepth>0)
			{
				rb.AddForce(localPlanetUp * (underwaterDepth*rb.mass*40) );
				rb.velocity *= 0.97f;
				rb.angularVelocity *= 0.98f;
			}
		}
		if(isInLake)
			cOnWater++;

		if(!optimized)
		if(wakeSeg!=null)
			updateBoatGraphics(relativeVelocity);

		if(this.scaleWithDist && player.isClient==false)
		{
			float scaleCoef = distToCam*0.0001f * scaleWithDistCoef;
			float scale = Mathf.Clamp(1 + scaleCoef, 1, scaleWithDistMax);
			tf.localScale = new Vector3(scale,scale,scale);
		}

		// JETS:
		if(carType == CarType.Jet && isActive)
		{
		    calculateJetForces();

			if(player.isClient)
			{
			    // On the runway the local client jet is held at full throttle, and its rotation is
			    // recorded for takeoff; the runway flag is cleared when the jet is more than 600
			    // units from its carrier.
			    if (jetParams.isOnRunway)
			    {
			        throttle = 1f;
			        jetParams.timeSinceRunway = 0;
			        jetParams.exitRunwayRot = tf.localRotation;
			        float distFromAircraftCarrier = (jetParams.aircraftCarrier.transform.position-tf.position).magnitude;
			        if(distFromAircraftCarrier>600)
			        {
						jetParams.isOnRunway=false;
						print ("WARNING: Player is faraway from its runway, yet still thinks we are on runway! (FIXING)");
					}
	    		}else{
			        jetParams.timeSinceRunway += Time.deltaTime;
			        float timeAttempt2SetLevel = 1.2f;
			        // For 1.2 s after leaving the runway, rotation blends from the takeoff pose
			        // and vertical velocity is scaled up from 0; at 0.6 s it is halved.
			        if (jetParams.timeSinceRunway < timeAttempt2SetLevel)
			        {
			            tf.localRotation = Quaternion.Lerp(jetParams.exitRunwayRot, tf.localRotation, jetParams.timeSinceRunway / timeAttempt2SetLevel);
			            rb.velocity = new Vector3(rb.velocity.x,Mathf.Lerp(0, rb.velocity.y, jetParams.timeSinceRunway / timeAttempt2SetLevel),rb.velocity.z);
			        }
	    		}
			}

			// change rotation, based on mouse..
			if(player.isClient || player.isBot)
			{
				Vector3 passiveLookDir;
				Ray camRay = new Ray( tf.position, tf.forward);
				Vector2 mouseCtrPos = Input.mousePosition;
				Vector2 addMouseOffset = Vector2.zero;
				float mouseOffsetPercentX=0;
				float mouseOffsetPercentY=0;
				if(player.isClient)
				{
					if (jetParams.isOnRunway) 
					{
					// TO KEEP PLANE CENTERED ON LANDING..
					mouseCtrPos = new Vector2(Screen.width/2f,Screen.height*0.6f);
				}
					else if(PauseMenu.isVisible)	// Main Menu should control how cars spin on screen
					{
						mouseCtrPos = new Vector2(Screen.width/2f, Screen.height/2f);
					}
					
					
					// Mouse offset as a fraction of the screen from its centre (-0.5..0.5), scaled
					// to a 960x540 pixel offset from g.screenCenter; the mouse at 75% of the width
					// gives +0.25, or 240 pixels right.
					mouseOffsetPercentX = Mathf.Clamp (mouseCtrPos.x, 0, Screen.width)/Screen.width -0.5f;
					mouseOffsetPercentY = Mathf.Clamp (mouseCtrPos.y, 0, Screen.height)/Screen.height -0.5f;
					
					if(PauseMenu.isVisible && !CarCam.viewModeCockpit)
					{
						// all planes spin around kind of weird cube initial background.. let it spin upward..
						mouseOffsetPercentY = 0.02f;
					}
					addMouseOffset.x = 960*mouseOffsetPercentX;
					addMouseOffset.y = 540*mouseOffsetPercentY;
					
					camRay = g.cam.cam.ScreenPointToRay(g.screenCenter+addMouseOffset);
					passiveLookDir = camRay.GetPoint(1000);
				}
				else
				{
					// bots don't "look" but they do have steerVector, which is similar..
					addMouseOffset = botBrain.getSteerVector();
					passiveLookDir = tf.position + tf.forward*100;
				}
				
				Quaternion lookQt = Quaternion.LookRotation(passiveLookDir-tf.position, localPlanetUp);
				bank = 0;
				
				// ROTATION
                if(wheelsOnGround == 0)
				{
					// Roll comes only from sideways offset and only while airborne; pitch comes
					// from vertical offset, and both are clamped by bankingClamp.
					bank = -addMouseOffset.x*jetParams.mouseSensitivity.x;
					bank = Mathf.Clamp (bank, -jetParams.bankingClamp.x, jetParams.bankingClamp.x);		// clamp
				}
					
				float yOffset = Mathf.Clamp (-addMouseOffset.y*jetParams.mouseSensitivity.y, -jetParams.bankingClamp.y, jetParams.bankingClamp.y);
				lookQt.eulerAngles = new Vector3(yOffset, lookQt.eulerAngles.y, lookQt.eulerAngles.z);
				float rotCoef = jetParams.jetRotSpeed;
                if(cOnWater>0)
                {
					rotCoef *= jetParams.underwaterSteerFrict;
                    bank *= jetParams.underwaterSteerFrict;

					rb.velocity *= jetParams.underwaterFrict;
                }

				// Turn rate drops with forward speed and has a floor of 0.1; at jetRotSpeed 2,
				// speed 200 and coefficient 10 it is 2 - 200*0.0001*10 = 1.8.
				rotCoef -= Mathf.Abs(relativeVelocity.z) * 0.0001f * jetParams.rotSpeedToVelCoef;
				if(rotCoef<0.1f) rotCoef=0.1f;
				if(gun && gun.isPanning)
				{
					// Console Desktop Control
					if(CarCam.viewModeCockpit)
					{
						tf.Rotate(-addMouseOffset.y*rotCoef * 0.18f * Time.deltaTime, 0, 0);
						tf.Rotate (0,0, -addMouseOffset.x*rotCoef  * 0.12f * Time.deltaTime);
					}
					else
					{
						lookQt = new Quaternion(Mathf.Clamp (lookQt.x, -0.3f, 0.2f), lookQt.y, lookQt.z, lookQt.w);
						tf.localRotation = Quaternion.Lerp(tf.rotation, lookQt, jetParams.jetRotSpeed*Time.deltaTime);
					}
				}
				else
				{
					tf.localRotation = Quaternion.Lerp(tf.rotation, lookQt, rotCoef*Time.deltaTime);
					if(bank!=0)
					{
						// ROTATE AROUND FORWARD AXIS	(bank left or right based on input)
						tf.RotateAround (tf.position, tf.forward, bank*jetParams.jetBankZCoef*rotCoef);
						
						// this line will simulate lift loss:
 						tf.RotateAround (tf.position, tf.right, -Mathf.Abs(bank*jetParams.jetBankXCoef*rotCoef));
					}
				}

			}
		}
		
		//------------------------
		// CONTROL STEERING, etc.
		//------------------------
		wheelsOnGround = 0;

		isOffroad = false;

		if(useRayCol)
		{
			foreach(SuperWheel superWheel in superWheels)
			{
				if(superWheel.isGrounded)
					wheelsOnGround++;
			}
		}
		else if(wheelCols!=null)
			foreach(WheelCollider wheelCol in wheelCols)
			{
				if(wheelCol.isGrounded)
					wheelsOnGround++;
			}
		
		{
			int cOffroadWheels=0;
			if(superWheels != null)
			{
				foreach(SuperWheel superWheel in superWheels)
				{
					if(superWheel.onGround)
					{
						isOffroad = true;
						cOffroadWheels++;
					}
				}
			}

			if(isOffroad && g.isSlowerOffroad)
			{
				// Each off-road wheel applies the horizontal slow-down once; a coefficient of 0.99
				// with 2 wheels gives 0.9801 per step.
				for(int i=1; i<=cOffroadWheels; i++)	// For each wheel missing from pavement, slow car by a lot...
					rb.velocity = new Vector3(rb.velocity.x*g.slowerOffroadCoef, rb.velocity.y, rb.velocity.z*g.slowerOffroadCoef);
			}

			// JUMP lock
			if(cJumpLock>0)
				cJumpLock--;
			// STEERING
			if(steer!=0f)
			{
				// set airborne steering coef
				float steerToApply = steer;	//coef of forward movement..
				float goDir=1;
				// forward or backward steering?
				if(throttle==0 && Mathf.Sign(prevSteerDir) == Mathf.Sign(steer))
				{
					// keep steeering, as we're going in the same direction we just were..
					steerToApply = prevSteerDir;

				}
				else if(throttle>=0)
				{
					goDir=1;
				}
				else if(throttle<0)
				{
					// Reversing flips the steering direction; zero throttle with the same steer
					// sign as before keeps forward steering.
					goDir=-1;
				}
				
				prevSteerDir = steer;
				
				if(wheelsOnGround > 0)
				{
					// If not pressing gas, we can still steer at a slower rate, by pretending to be going forwward
					if(Mathf.Abs(throttle)<minSteerThrottle)
					{
						// Writes throttle itself, so the engine sees at least minSteerThrottle
						// while turning.
						throttle = Mathf.Sign(throttle)*minSteerThrottle;
					}
					
					float amt=  steer*goDir * rb.mass* steerCoef;
					rb.AddRelativeTorque (0, amt, 0);
				}
				else
				{
					rb.AddRelativeTorque (0, steer*goDir* rb.mass * steerCoef*0.4f, 0);
				}
				rb.AddForce(-tf.up*(rb.mass*Mathf.Abs( tf.InverseTransformVector(rb.angularVelocity).y) * xtraDownForceOnSteer));
			}
			else
			{
				// damp spinning out
				Vector3 av = rb.angularVelocity;
				av.y *= steerDampCoef;
				rb.angularVelocity = av;
			}
		
			if(carType == CarType.Jet)
			{
				if(throttle != 0)
				{
					Vector3 thrustForward = tf.forward*rb.mass*throttle*throttleCoef;
					rb.AddForce(thrustForward);
				}
			}else{
				// Car engine throttle builds up and decays by 3% per step, levelling off near 32.3
				// times throttle*throttleCoef.
				engineThrottle += throttle*throttleCoef;
				engineThrottle *= 0.97f;
			}

			if(turboActive)
			{
				if(carType != CarType.Jet)
				{
					engineThrottle += throttle*turboThrottleCoef;
					if(superTurboActive)
						engineThrottle += throttle*g.superTurboCoef;
				}
				
				// Airborne turbo adds forward thrust even for cars, scaled by
				// airborneThrottleCoef.
				if(wheelsOnGround==0)
				{
					Vector3 thrustForward = tf.forward*rb.mass*turboThrottleCoef * airborneThrottleCoef;
					rb.AddForce(thrustForward);
				}
			}

            if (pushUprightIfFlipped)
            {
				// if wheels are all off the ground, flip guaranteed..
				if(wheelsOnGround==0)
				{
					// Airborne: the car slerps a little each step toward facing the same way but
					// level with the ground or planet surface.
					Quaternion prevRot = tf.rotation;
					Vector3 localLookAtPos;
					if(g.planet)
					{
						localLookAtPos = g.planet.tf.InverseTransformPoint(tf.position+tf.forward);
						localLookAtPos = localLookAtPos.normalized*distToPlanet;	// planet forward
					}
					else
					{
						localLookAtPos = tf.position+tf.forward;
						localLookAtPos.y = tf.position.y;
					}
					tf.LookAt(localLookAtPos, localPlanetUp);
					float coef = uprightSpringCoef;
					tf.rotation = Quaternion.Slerp(prevRot, tf.rotation, coef*0.002f);
				}
                else if(g.planet==null)
                {
                    float rightSpring = tf.forward.y;
                    float fwdSpring = -tf.right.y;
					// special recovery mode, for being caught with both right/left wheels off ground
                    if (cFramesSinceCol < 10 && tf.localEulerAngles.z > 80 && tf.localEulerAngles.z < 280)
                    {
                        float frictCoef = rb.angularVelocity.magnitude;
                        if(frictCoef<4)	frictCoef=4;
						
						float zRotForce = tf.InverseTransformVector(rb.angularVelocity).z;
						if(tf.localEulerAngles.z >= 180)
							zRotForce += 10 * frictCoef;
						else
							zRotForce -= 10 * frictCoef;
                        rb.AddRelativeTorque (new Vector3(0,0,zRotForce * Mathf.Abs(fwdSpring)*rb.mass*1700));
                        rb.AddForce( g.cam.carTF.up *rb.mass*100);
                    }
                    else	// normal balance
                    {
                        // Normal balance springs pitch and roll toward level; the spring is five
                        // times weaker with four grounded wheels.
                        float coefCtr=1.2f;
                        if(wheelsOnGround <= 0 || wheelsOnGround >= 4)
                            coefCtr*= 0.2f;
                        rb.AddRelativeTorque (new Vector3(rightSpring * rb.mass*uprightSpringCoef*coefCtr,0,fwdSpring * rb.mass*uprightSpringCoef*coefCtr));
                    }
                }
            }

			// FRICTION  (NOTE: Updates friction regardless of controller, so bot cars like Ai PickUp work)
			if(isController)
			{
				if(wheelsOnGround > 0)
				{
					Vector3 v = tf.InverseTransformVector(rb.velocity);	// store velocity, to derive % slip coef for smart ground friction
					
					// DYNAMITE Force and Stop:
					if(carType!=CarType.Jet)
					if(isController && Mathf.Abs(engineThrottle)<4 && steer==0)
					{
						// A nearly idle car with no steering brakes hard: under 2 units/s forward
						// and 3 total it stops in local x and z; otherwise it loses 15% per step.
						if( Mathf.Abs(v.z)<2 && curVelocityMag < 3)
						{
							rb.velocity = tf.TransformDirection(new Vector3(0, v.y, 0));
						
						}
						else
							rb.velocity *= 0.85f;

						isBraking = true;
					}
					else
					{
						// calculate wheel slip friction:
						float frictCoef = wheelSlipCoef / v.sqrMagnitude;	// reverse parabola: closer to zero, higher friction..
						
						if(frictCoef>1)
						{
							frictCoef=1;
							v.x = 0;
						}
						else
						{
							frictCoef = wheelSlipCurve.Evaluate(frictCoef);
							v.x = v.x * (1-frictCoef);		// Remove velocity, not used to traveling..
						}
						
						v.z = v.z * groundFrict;	// keep forward/backward momentum..
						rb.velocity = tf.TransformVector(v);
					}
				}
				else	// less air friction
				{
	                // also push based on planet's friction, so entities can move along planets better..
	                if(!g.planet)
	                {
						// Without a planet, airborne cars lose a little horizontal local speed
						// each step; vertical speed is left to gravity.
						Vector3 v = tf.InverseTransformVector(rb.velocity);
						v.x = v.x * airFrict;
						v.z = v.z * airFrict;
						rb.velocity = tf.TransformVector(v);
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Needs g.water. While on water, a wake segment is dropped each time the car moves 4 to 6
	/// units, laid 0.2 above the water plane with yaw only.
	/// </summary>
	void updateBoatGraphics (Vector3 relativeVelocity)
	{
		if(g.water==null)	return;
		
		if(cOnWater > 0 && Vector3.Distance(prevWakeSegPos, tf.position) > 3 + UnityEngine.Random.Range(1.0f,3.0f))
		{
			GameObject seg = (GameObject)Instantiate(wakeSeg, tf.position, tf.rotation);
			seg.GetComponent<WakeSeg>().setParent(this);
			seg.transform.position = new Vector3(tf.position.x, g.water.transform.position.y + 0.2f, tf.position.z);
			seg.transform.localEulerAngles = new Vector3(0, tf.localEulerAngles.y, 0);
			prevWakeSegPos = tf.position;
		}
	}

    /// <summary>
    /// Skips all lift when a planet has zero friction. On the runway it removes vertical velocity
    /// and returns before the height limit.
    /// </summary>
    private void calculateJetForces()
    {
		if(g.planet && g.planet.playerFrict==0) return;

		if(!player.isClient && jetParams.isOnRunway)
			print (netID+" isOnRunway!");

	    if(jetParams.isOnRunway)
	    {
			// slow down, but allow yawing, as to not re-initiate "takeoff" again accidentally take off again..
	        rb.velocity = new Vector3 (rb.velocity.x,0,rb.velocity.z);
	        return;
	    }
	    else
	    {
		    Vector3 localVelocity = tf.InverseTransformDirection(rb.velocity);
	
		    float forwardVelocity = Mathf.Max(0, localVelocity.z);
	
		    {
			    // air resistance reduces forward velocity
	
			    float dot = 0;
			    if (forwardVelocity > 0)
			    {
			        dot = Vector3.Dot(transform.forward, rb.velocity.normalized);
			        // Squaring the alignment makes drag stronger when the nose is off the travel
			        // direction; an alignment of 0.9 gives 0.81.
			        dot = dot * dot; //this improves the aero dynamics, slowing you down more when not facing the direction of motion
			        float aeroFactor = jetParams.aerodynamicEffect;
			        if(g.planet)
			        	aeroFactor *= g.planet.playerFrict;
			        rb.velocity = Vector3.Lerp(rb.velocity, transform.forward * forwardVelocity, dot * forwardVelocity * aeroFactor * Time.deltaTime);
			    }
			}

				// Lift follows local forward speed along the nose and flips when moving backward;
				// touching ground or water adds an upward part so the jet keeps traction.
				Vector3 forwardPush = localVelocity.z * tf.forward;
				if(wheelsOnGround>0 || cOnWater>0)
					forwardPush.y = forwardPush.y + (localVelocity.z*jetParams.groundedLiftCoef);	// planes push UP when grounded, so they can have some traction!

				// jet falls back to the ground naturally if you aren't eating fuel..
			if (g.planet)
				forwardPush *= g.planet.playerFrict;

				rb.AddForce(forwardPush * jetParams.jetLiftCoef);
	    }

        if(g.jetHeightLimit > 0)
        {
            if(rb.position.y > g.jetHeightLimit)
            {
                // Above g.jetHeightLimit, a downward force of excess height * mass pulls the jet
                // back; 50 units over with mass 1000 gives 50000.
                rb.AddForce(-Vector3.up * (rb.position.y-g.jetHeightLimit) * rb.mass);
            }
        }

    }
}
}
