/*
 * Drives a bouncing, physics-based character that hops toward one target at a time. The target is
 * a home building's goal entrance, its savior player, or a short detour point set after bumping
 * into something. slowUpdate runs twice a second to pick targets and measure distances.
 * FixedUpdate steers, pushes, bounces and adds extra gravity, and it also runs the jump into the
 * savior vehicle's passenger hold zone. A static field marks the one victim currently jumping, and
 * FixedUpdate starts a new jump only while that field is empty. While the victim is held, its
 * physics is off and LateUpdate pins it to the hold zone.
 */
using UnityEngine;
using Zalritor;

public class Victim : MonoBehaviour, IPassenger {
	/// <summary>
	/// Counter shared by all victims; Awake increments it before taking it, so the first victim
	/// gets id 2.
	/// </summary>
	public static int cID = 1;
	
	public float speed = 10f; // 10
	public float jumpAngToTarget = 10; // 10, smaller will jump more towards the target
	/// <summary>
	/// A detour point steers the victim for this many seconds, and collisions within twice this
	/// time keep alternating the detour side.
	/// </summary>
	public float tempTargetDur = 5; // if victim stops long enough, target is reset
	/// <summary>
	/// slowUpdate calls resetPos once the victim falls below this height.
	/// </summary>
	public float autoKillAtYpos = -10;
	public string nickname = "Victim";
	
	[HideInInspector] public Transform tf;
	[HideInInspector] public Rigidbody rb;
	[HideInInspector] public bool isGettingAbducted;
	[HideInInspector] public bool isEscaping;
	/// <summary>
	/// Squared distance to the current target, refreshed by slowUpdate only while that target is
	/// not the savior; 0 when there is no target.
	/// </summary>
	[HideInInspector] public float sqrDistToHomeTarget;
	[HideInInspector] public Player attacker;
	[HideInInspector] public Player savior;
	[HideInInspector] public Building homeBuilding;
    public AudioClip[] ouchClips;

	private bool dbMode;
	private int id;
	private PlayerEntity curEntity;
	private Player player;
	private bool runningToSavior;
	/// <summary>
	/// Counts FixedUpdate steps; combined with id to steer only on alternate steps.
	/// </summary>
	private int cFrame;
	private float timeOfLastBounce;
	private bool onGround;
	private bool headingTowardGoal;
	private bool withinGoal;
	private bool inHoldZone;
	private Transform holdZoneTF;
	private Vector3 enteredHoldZonePos;
	private float prevSqrDistToHoldZone;
	/// <summary>
	/// These timestamps start at -999, so "seconds since" checks such as the 5 s and 8 s waits pass
	/// from the start.
	/// </summary>
	private float timeEnteredHoldZone = -999;
	private float timeExitedHoldZone = -999;
	private float timeJumpTowardHoldZone = -999;
	private AudioSource audioSrc;
	private bool physicsActive = true;
	private int cFramesOffGround;
	/// <summary>
	/// Set to 100 when a jump starts and lowered by 5 per FixedUpdate, so an undisturbed jump
	/// reaches enterHoldZone after about 20 steps.
	/// </summary>
	private float jumpTowardHoldZoneEnergy;
    /// <summary>
    /// Shared by all victims; cleared by enterHoldZone, jumpOutOfHoldZone and abducted.
    /// </summary>
    private static Victim oneVictimJumpingTowardHoldZone;
	
	// tempTargetPos is used for when the victim is getting stuck on rough terrain
	private Vector3? tempTargetPos;
	private float startTempTargetTime;
	private Vector3 prevTempTurnDir;
	private static float lastOuchClipTime;

    /// <summary>
    /// Stays Infinity until first measured, so the closeness checks fail before then.
    /// </summary>
    private float sqrDistToSavior = Mathf.Infinity;
	
    /// <summary>
    /// Initialises the entity before inserting the new Player, records the start pose as the spawn
    /// point and starts slowUpdate. In soccer games even ids chase the ball and odd ids chase the
    /// object tagged Player.
    /// </summary>
    public void Awake() {
		tf = transform;
		rb = GetComponent<Rigidbody>();
        // Unity caps spin in radians per second, which limits tumbling after hits.
        rb.maxAngularVelocity = 1;
		curEntity = GetComponent<PlayerEntity>();
		audioSrc = GetComponent<AudioSource>();
        curEntity.init();
		player = gameObject.AddComponent<Player>();
        cID++;
        id = cID;
		player.init(false, cID, cID, 1, true);
		player.nickname = nickname+" "+cID;
		curEntity.insertPlayer(player);
        curEntity.spawnTF = new GameObject().transform;
        curEntity.spawnTF.position = curEntity.tf.position;
        curEntity.spawnTF.rotation = curEntity.tf.rotation;
		// Victims are up to four units slower by id, so with the default speed of 10 the victim with
		// id 4 moves at 6 and the one with id 5 at 10 again.
		speed -= (id % 5) * 1; // according to playerCount
		if ( Game.s.isSoccerGame ) {
			if ( (id % 2) == 0 ) {
				curEntity.assignTarget(GameObject.Find("SoccerBall"));
			} else {
				curEntity.assignTarget(GameObject.FindGameObjectWithTag("Player"));
			}
		}
		gameObject.tag = "Victim";
        InvokeRepeating("slowUpdate", 0, 0.5f);
    }

	/// <summary>
	/// Joins the client's team and falls back to the client as savior if none was assigned.
	/// </summary>
	void Start() {
		player.assignTeam(Game.s.client.teamName);
		if (!savior) {
			savior = Game.s.client;
		}
    }

    private void OnDestroy() {
        StopAllCoroutines();
    }

	/// <summary>
	/// Resetting the three timestamps to -999 lifts the hold-zone wait times left over from the
	/// previous savior.
	/// </summary>
	public void assignSavior(Player newSavior) {
		savior = newSavior;
		print(id+" new savior="+savior.nickname);
		timeExitedHoldZone = -999;
		timeEnteredHoldZone = -999;
		timeJumpTowardHoldZone = -999;
	}
	
	public void assignAttacker(Player _attacker) {
		attacker = _attacker;
	}
	
	/// <summary>
	/// Skipped entirely while escaping.
	/// </summary>
	void slowUpdate() {
        if (isEscaping) {
            return;
        }
		if ( savior ) {
			sqrDistToSavior = (tf.position - savior.tf.position).sqrMagnitude;
		}
		// While chasing the savior, the home distance keeps its last value.
		if ( curEntity.targetTF != savior.tf ) {
			updateSqrDistToHome();
		}
		if ( inHoldZone ) {
			Vector3 aPos = enteredHoldZonePos - tf.position;
			float sqrDist = aPos.sqrMagnitude;
			// 9000 is about 95 units squared. A new barn is chosen only if it is over 100 units
			// from the entry point and within 50 units of the victim.
			if ( (sqrDist > 9000) && (GameManagerDefend.s.victimHomes.Count > 0) ) { // if pushed far away by buddy, find new HoldZone
				Building closestBuilding = Building.getClosestBuilding(tf.position, GameManagerDefend.s.victimHomes.ToArray());
				Vector3 aPosB = closestBuilding.tf.position - enteredHoldZonePos;
				if (aPosB.sqrMagnitude > 10000) { // don't poll for new hold zone if just moved nearby in same building
					Vector3 aPosC = closestBuilding.transform.position - tf.position;
					if ( aPosC.sqrMagnitude < 2500 ) { // don't poll for new hold zone if far away from every barn
                        MonoBehaviour.print("JUMP TOWARD NEW BARN!");
                        jumpOutOfHoldZone();
					}
				}
			}
		} else if ( !runningToSavior ) {
			// NOT RUNNING TO SAVIOR
			GameObject goalEntrance = null;
			if ( withinGoal || headingTowardGoal ) {
				// About a 2% chance per call, so at 0.5 s per call the victim leaves the goal
				// after about 25 s on average.
				if ( Random.value > 0.98f ) {
					goalEntrance = GameManagerDefend.s.getClosestVictimHomeEntrance(tf.position);
					headingTowardGoal = false;
					withinGoal = false;
				}
			} else if ( !headingTowardGoal && (sqrDistToHomeTarget < 40) ) {
				goalEntrance = GameManagerDefend.s.getClosestVictimHomeEntrance(tf.position, true);
			}
			if ( goalEntrance && (goalEntrance != curEntity.target) ) {
				homeBuilding = goalEntrance.GetComponentInParent<Building>();
				curEntity.assignTarget(goalEntrance);
			}
			if ( curEntity.target && (curEntity.target.name == "Goal") ) { 
				headingTowardGoal = true;
			} else {
				headingTowardGoal = false;
			}
		}
		if ( !runningToSavior && ((Time.time - timeExitedHoldZone) > 5) ) { // allow victims to wander before wanting to run to defender
			// Runs to the savior once 5 s have passed since leaving a hold zone, if the savior is
			// nearer than home or within about 31.6 units, and only while the savior has over 20
			// health.
			if ( (sqrDistToHomeTarget > sqrDistToSavior) || (sqrDistToSavior < 1000) ) {
				if ( savior.curEntity.health > 20) {
					runToSavior();
				}
			}
		}
		// Gives up on a savior more than 150 units away when any home exists.
		if ( runningToSavior && (sqrDistToSavior > 22500) && (GameManagerDefend.s.victimHomes.Count > 0) ) {
			if ( dbMode ) {
				print(id+" give up on savior");
			}
			findNewHome();
		}
		if ( tf.position.y < autoKillAtYpos ) {
			resetPos();
		}
		
	}
	
	public void resetPos() {
        // Drops the victim 50 units above the client player.
        tf.position = Game.s.client.tf.position + Vector3.up * 50;
	}
    
    void updateSqrDistToHome() {
        if ( curEntity.targetTF ) {
            sqrDistToHomeTarget = Vector3.SqrMagnitude(tf.position - curEntity.targetTF.transform.position);
        } else {
            sqrDistToHomeTarget = 0;
        }
    }
	
	/// <summary>
	/// Clears the movement flags and picks the closest entrance. It runs to the savior instead if
	/// no entrance is found, or on a 20% chance when the savior is within 100 units and has over 10
	/// health. Without any homes it always runs to the savior.
	/// </summary>
	public void findNewHome() {
        if (isEscaping) {
            return;
        }
		runningToSavior = false;
		headingTowardGoal = false;
		withinGoal = false;
        GameObject newHome = null;
        if ( GameManagerDefend.s.victimHomes.Count > 0 ) {
            newHome = GameManagerDefend.s.getClosestVictimHomeEntrance(tf.position, true);
            if ( !newHome ||  ((Random.value > 0.8f) && ((tf.position - savior.tf.position).sqrMagnitude < 10000)) ) {
                if ( savior.curEntity.health > 10 ) {
                    runToSavior();
                }
            } else {
                if ( newHome ) {
                    if ( dbMode ) {
                        print(id+" target="+newHome.name);
                    }
                    curEntity.assignTarget(newHome);
                    headingTowardGoal = true;
                }
            }
        } else {
            runToSavior();
        }
	}
    
    /// <summary>
    /// Ignored while escaping; otherwise the savior becomes the entity's target.
    /// </summary>
    void runToSavior() {
        if (isEscaping) {
            return;
        }
        if (dbMode) {
            print(id+" runToSavior: "+savior.gameObject);
        }
        runningToSavior = true;
        curEntity.assignTarget(savior.tf.gameObject);
    }

	void OnTriggerEnter(Collider other) {
		if ( other.name == "Goal" ) {
			withinGoal = true;
		}
	}
	
	void OnTriggerExit(Collider other) {
        // Exits are ignored while physics is off, so withinGoal keeps its value during that time.
        if (!physicsActive) {
            return;
        }
		if ( other.name == "Goal" ) {
			withinGoal = false;
		}
	}
	
	void OnCollisionEnter(Collision collision) {
		// 5000 is about 70.7 units per second of relative speed.
		if ( collision.relativeVelocity.sqrMagnitude > 5000 ) {
			sayOuch();
        }
		if ( collision.collider.gameObject.layer == LayerMask.NameToLayer("Ground")
			|| collision.collider.gameObject.layer == LayerMask.NameToLayer("Collider_Road")
			|| collision.collider.gameObject.layer == LayerMask.NameToLayer("Player")
		) {
			// Touching ground, road or a player counts as grounded. Any other hit sets a detour
			// point 20 units to one side of the victim.
			onGround = true;
		} else {
			
			float ang = 0;
			// Without a target the detour goes to the victim's left.
			Vector3 tempTargetPosAdd = -tf.right;
			if (curEntity.targetTF) {
				Vector3 aPos = tf.InverseTransformPoint(curEntity.targetTF.position);
				if (dbMode) {
					db.cube(curEntity.targetTF.position, 3);
				}
				// A hit within 2 × tempTargetDur (10 s by default) of the last detour takes the
				// side opposite the previous right-turn choice.
				if ( (Time.time - startTempTargetTime) < tempTargetDur*2f ) {
					tempTargetPosAdd = (prevTempTurnDir == Vector3.right) ? -tf.right : tf.right;
				} else {
					// Only the sign is used: a target on the local right (positive x) picks the
					// right side.
					ang = Mathf.Atan2(aPos.x, aPos.z) / Mathf.PI;
					if (ang > 0) {
						prevTempTurnDir = Vector3.right;
						tempTargetPosAdd = tf.right;
					} else {
						prevTempTurnDir -= Vector3.right;
						tempTargetPosAdd = -tf.right;
					}
				}
			}
			tempTargetPos = tf.position + tempTargetPosAdd * 20;
			if (dbMode) {
				db.cube(tempTargetPos.Value, 1.02f, string.Empty);
			}
			// Restarting the timer makes FixedUpdate follow the new point for tempTargetDur
			// seconds.
			startTempTargetTime = Time.time;
			
		}
	}
	
	void OnCollisionExit(Collision collision) {
        if (!physicsActive) {
            return;
        }
		// Only ground and road end grounding; leaving a player does not.
		if ( collision.collider.gameObject.layer == LayerMask.NameToLayer("Ground") 
		    || collision.collider.gameObject.layer == LayerMask.NameToLayer("Collider_Road") ) {
			onGround = false;
		}
	}
	
	/// <summary>
	/// Inactive means kinematic and no collisions. When activating with a delay, detectCollisions
	/// keeps its current value until delayedCollisionsActivate runs.
	/// </summary>
	void setPhysicsActive(bool active, float detectCollisionsDelay=0) {
		physicsActive = active;
		rb.isKinematic = !physicsActive;
		if ( active && detectCollisionsDelay > 0 ) {
			Invoke("delayedCollisionsActivate", detectCollisionsDelay);
		} else {
			rb.detectCollisions = physicsActive;
		}
	}
	
	void delayedCollisionsActivate() {
		rb.detectCollisions = true;
	}
	
    public void startGettingAbducted() {
		isGettingAbducted = true;
        sayOuch();
	}
	
	public void stopGettingAbducted() {
		isGettingAbducted = false;
	}
    
    void sayOuch() {
        // The timestamp is static, so all victims together play at most one clip every 0.2 s.
        if ( (Time.time - lastOuchClipTime) < 0.2f ) {
            return;
        }
		audioSrc.PlayOneShot(ouchClips[Random.Range(0, ouchClips.Length)]);
        audioSrc.pitch = Random.Range(0.8f, 1.6f);
        lastOuchClipTime = Time.time;
    }
	
	public void abducted() {
        if (oneVictimJumpingTowardHoldZone == this) {
            oneVictimJumpingTowardHoldZone = null;
        }
	}
	
	/// <summary>
	/// Acts only while the client is the savior and the victim is not escaping. It leaves the
	/// current vehicle and adopts the player of the nearest escape vehicle, whose timers
	/// assignSavior resets.
	/// </summary>
	public void enterEscapeZone(bool doRemoveFromList = true) {
        if ((savior != Game.s.client) || isEscaping) {
            return;
        }
		jumpOutOfHoldZone(doRemoveFromList);
		assignSavior(GameManagerDefend.s.getEscapeVehicleNearest(tf.position).player);
	}
	
	public void enterHoldZone(Transform _holdZoneTF) {
        // The jumping slot is freed first, so even a refused entry lets another victim jump.
        oneVictimJumpingTowardHoldZone = null;
		if (savior.drivingCar.passengers.Count == savior.drivingCar.maxPassengers ) {
			print(id+" cannot enter hold zone because there is already max passengers in savior vehicle!");
			holdZoneTF = null;
			rb.detectCollisions = true;
			return;
		}
		savior.drivingCar.addPassenger(player);
		holdZoneTF = _holdZoneTF;
		inHoldZone = true;
		timeEnteredHoldZone = Time.time;
		// slowUpdate measures how far the victim gets pushed from this position.
		enteredHoldZonePos = tf.position;
        
		// The first rescue by the client only shows a message. Later entries into an escape
		// vehicle grant the reward and switch physics off for good.
		if ( savior.isClient && GameManagerDefend.s.numVictimsRescued == 0 ) {
			Game.s.informBottom("Get to the Airport!", 10);
		} else if ( savior.drivingCar.isEscapeVehicle ) {
			GameManagerDefend.s.rewardRescue(savior.curEntity.botBrain);
			isEscaping = true;
            setPhysicsActive(false, 0);
		}
	}
	
	/// <summary>
	/// Impulse is 25 × mass toward the current target plus straight up. Collisions stay off until
	/// the victim enters or leaves the hold zone.
	/// </summary>
	public void jumpTowardHoldZone() {
        oneVictimJumpingTowardHoldZone = this;
        timeJumpTowardHoldZone = Time.time;
        runningToSavior = false;
		Vector3 aPos = curEntity.targetTF.position - tf.position;
		Vector3 dir = aPos.normalized;
		rb.AddForce((dir + Vector3.up) * rb.mass * 25, ForceMode.Impulse);
		rb.detectCollisions = false;
        jumpTowardHoldZoneEnergy = 100;
	}
	
	/// <summary>
	/// Passing false leaves the vehicle's passenger list unchanged. Clearing the target makes the
	/// next FixedUpdate call findNewHome.
	/// </summary>
	public void jumpOutOfHoldZone(bool doRemoveFromList=true) {
		if ( doRemoveFromList && savior.drivingCar.passengers.Contains(player) ) {
			savior.drivingCar.removePassenger(player);
		}
        if (oneVictimJumpingTowardHoldZone == this) {
            oneVictimJumpingTowardHoldZone = null;
        }
		timeExitedHoldZone = Time.time;
		holdZoneTF = null;
		inHoldZone = false;
		runningToSavior = false;
		// The delay keeps collisions off for 0.1 s, so the victim does not collide with the vehicle
		// it is leaving.
		setPhysicsActive(true, 0.1f);
		curEntity.assignTarget(null);
		// Matching the car's velocity keeps the victim from being flung or left behind when
		// released.
		rb.velocity = savior.drivingCar.rb.velocity;
		rb.AddForce((tf.forward + Vector3.up) * rb.mass * 2, ForceMode.Impulse);
		// The delayed call set up above turns collisions back on after 0.1 s.
		rb.detectCollisions = false;
		Game.s.informBottom("");
	}

	void FixedUpdate() {
		cFrame++;
		if ( savior.isActive ) {
            if (inHoldZone || (oneVictimJumpingTowardHoldZone == this)) {
                if (inHoldZone) {
                    if ( physicsActive ) {
                        setPhysicsActive(false, 0);
                    }
                    // A savior below 10 health ejects the victim.
                    if (savior.curEntity.health < 10) {
                        jumpOutOfHoldZone();
                    } else {
                        Quaternion localRot = tf.localRotation;
                        tf.rotation = holdZoneTF.root.rotation;
                        if (savior.isClient) {
                            tf.Rotate(0,180,0);
                        }
                        // Energy is 0 once in the hold zone, so the rotation moves 25% toward the
                        // vehicle's facing each step.
                        tf.rotation = Quaternion.Slerp(localRot, tf.localRotation, 0.25f / (jumpTowardHoldZoneEnergy+1));
                    }
                } else { // is jumpingTowardHoldZone
                    jumpTowardHoldZoneEnergy -= 5;
                    if (jumpTowardHoldZoneEnergy < 0) {
                        jumpTowardHoldZoneEnergy = 0;
                        enterHoldZone(savior.drivingCar.passengerHoldZone);
                    } else {
                        sqrDistToSavior = (tf.position - savior.tf.position).sqrMagnitude;
                        Vector3 prevDirToHoldZone = savior.drivingCar.passengerHoldZone.transform.position - tf.position;
                        float sqrDistToHoldZone = prevDirToHoldZone.sqrMagnitude;
                        // After four steps (energy under 80), moving away from the hold zone ends
                        // the jump. The next step then either abandons it or enters the zone. The
                        // wait also avoids comparing against a distance left over from an earlier
                        // jump.
                        if ((jumpTowardHoldZoneEnergy < 80) && (sqrDistToHoldZone > prevSqrDistToHoldZone)) { // if moved farther from holdZone, lose jumpEnergy
                            jumpTowardHoldZoneEnergy = 0;
                        }
                        prevSqrDistToHoldZone = sqrDistToHoldZone;
                        // After ten steps (energy under 50), a savior over 10 units away makes the
                        // victim drop out.
                        if ((jumpTowardHoldZoneEnergy < 50) && (sqrDistToSavior > (10 * 10))) { // vehicle drove off after failed to be reclaimed
                            jumpOutOfHoldZone();
                        } else {
                            Vector3 dirToHoldZone = savior.drivingCar.passengerHoldZone.position + Vector3.up - tf.position;
                            // The pull grows with distance plus one unit in that direction, scaled
                            // by energy + 1 and halved. Damping and a 5% positional lerp keep the
                            // victim from overshooting.
                            Vector3 aForce = (dirToHoldZone + dirToHoldZone.normalized) * rb.mass * (jumpTowardHoldZoneEnergy + 1);
                            rb.AddForce(aForce / 2);
                            rb.velocity *= 0.96f;
                            tf.position = Vector3.Lerp(tf.position, savior.drivingCar.passengerHoldZone.position, 0.05f);
                        }
                    }
                }
                // Held or jumping victims skip the normal steering below.
                return;
            }
		}
		
		if ( !curEntity.targetTF ) {
			if ( dbMode ) {
				print(id+" no more targetTF, so findNewHome()");
			}
			findNewHome();
			return;
		}
		
		if ( isGettingAbducted ) {
			return;
		}
		
		// The id offset splits victims across steps: id 2 steers on odd frames, id 3 on even
		// frames.
		if ( ((cFrame + id) % 2) == 0 ) {
			return;
		}
		
		// is close to savior?
        if ( !oneVictimJumpingTowardHoldZone 
            && savior.isActive 
			&& onGround
			&& (sqrDistToSavior < 300) 
			&& savior.drivingCar.passengers.Count < savior.drivingCar.maxPassengers
		) {
			// && binds tighter than ||, so an escape vehicle skips both waits. Otherwise 8 s since
			// leaving a hold zone and 2 s since the last jump are required. The enclosing check
			// needs the savior within about 17.3 units and a free seat.
			if ( savior.drivingCar.isEscapeVehicle || ((Time.time - timeExitedHoldZone) > 8) && ((Time.time - timeJumpTowardHoldZone) > 2) ) {
				jumpTowardHoldZone();
			}
		}
		// Inside the goal it is heading for, the victim stops steering, including the damping at
		// the end.
		if ( withinGoal && headingTowardGoal ) {
			return;
		}

		Vector3 targetPos = curEntity.targetTF.position;
		// A detour point replaces the target for tempTargetDur seconds and is then cleared.
		if ( tempTargetPos != null ) {
			if ( (Time.time - startTempTargetTime) < tempTargetDur ) {
				targetPos = tempTargetPos.Value;
				if ( dbMode ) {
					db.lineFollow(9, tf.position, tempTargetPos.Value);
				}
			} else {
				tempTargetPos = null;
			}
		}
		Vector3 dirToTarget;
		Vector3 aPos = targetPos - tf.position;
		dirToTarget = aPos.normalized;
		float angToTarget = Vector3.Angle(dirToTarget, tf.forward);
		bool goForward = angToTarget > jumpAngToTarget;
		if ( !onGround || ( angToTarget > jumpAngToTarget )) {
			Quaternion localRot = tf.localRotation;
			Vector3 targetFlat = targetPos;
			// Flattening the target to the victim's own height makes LookAt turn only around the
			// vertical axis.
			targetFlat.y = tf.position.y;
			tf.LookAt(targetFlat);
			// Turning scales with speed: at 10 units/s and a 0.02 s step the victim turns 8% of
			// the way, and a still victim does not turn.
			tf.rotation = Quaternion.Slerp(localRot, tf.localRotation, rb.velocity.magnitude * Time.deltaTime * 0.4f);
		}
		if ( onGround ) {
			cFramesOffGround = 0;
			// This value is squared. The thresholds 35 and 80 are about 5.9 and 8.9 units.
			float distToTarget = Vector3.SqrMagnitude(tf.position - targetPos);
			float tempDist = 35;
			if ( runningToSavior ) {
				tempDist = 80;
			}
			if ( distToTarget > tempDist ) {
				goForward = true;
				// The multiplier is sqrDist × 0.0005 clamped to 0.5–1.5. At 2000 (about 45 units)
				// it is 1.0; from 3000 up it is 1.5.
				rb.AddRelativeForce(0,0,(rb.mass * speed) * Mathf.Clamp((distToTarget*0.0005f), 0.5f, 1.5f));
			} else {
				goForward = false;
			}
			if ( goForward ) { // goal angle is straight in front? then will move more quickly forward and bounce less
				// The second limit is 20/(v²+1) seconds: 20 s at rest, about 0.2 s at 10 units/s.
				// An off-angle target allows a bounce every 0.5 s.
				if ( (((Time.time - timeOfLastBounce) > 0.5f) && (angToTarget > jumpAngToTarget)) || (Time.time - timeOfLastBounce) > (20f/(rb.velocity.sqrMagnitude+1))) { // bounce more often if not already moving fast
					timeOfLastBounce = Time.time;
					rb.AddForce(Vector3.up * rb.mass * 8, ForceMode.Impulse); // can help victims to climb small hills
					if ( (Time.time - startTempTargetTime) < tempTargetDur ) {
						// During a detour each bounce also pushes backward in proportion to the
						// angle off target.
						rb.AddForce(-tf.forward * rb.mass * angToTarget * 0.1f, ForceMode.Impulse);
					}
				}
			}
		} else {
			cFramesOffGround++;
			// Extra gravity grows as 0.2 × n², where n counts only steering steps, and reaches the
			// cap of 80 at n = 20.
			float gravForce = cFramesOffGround * cFramesOffGround * 0.2f;
			if ( gravForce > 80 ) {
				gravForce = 80;
			}
			rb.AddForce(0, -rb.mass * gravForce, 0);
		}
		
		// Horizontal speed loses 3% per steering step within about 5.5 units of home or while
		// heading to a goal.
		if ( (sqrDistToHomeTarget < 30) || headingTowardGoal ) {
			rb.velocity = new Vector3(rb.velocity.x * 0.97f, rb.velocity.y, rb.velocity.z * 0.97f);
		}
		
	}
	
	/// <summary>
	/// Each frame this overrides any movement and keeps the held victim 1 unit above the hold zone
	/// along the vehicle's up axis.
	/// </summary>
	void LateUpdate() {
		if ( tf && inHoldZone && !physicsActive ) {
			tf.position = holdZoneTF.position + holdZoneTF.root.up * 1;
		}
	}
	
}
