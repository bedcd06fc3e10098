/*
 * Moves one fired shot and works out what it hits. fire sets damage, speed and velocity from the
 * shooter and caches the list of enemies. Update then either follows a rigidbody or steps the
 * position by hand, checks for water, tests proximity to enemies, and every fourth frame casts a
 * ray along the path travelled. A hit leads to impact, which spawns effects, digs a crater, shakes
 * the camera and calls explode; explode applies blast effects, area damage to enemies and a
 * physical push before the object is destroyed. Player damage is applied only when the shooter is
 * the local client or a bot.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Zalritor
{
	public class mgProjectile : MonoBehaviour
	{
		public float	damage = 4f;
		public int		speed = 600;
		public float	life = 8f;//shot life duration
		public int		impactForce = 200;
		public float	impactArea = 10f;
		public float	scaleDistHitArea = 2f;
	
		public float	explodeDistThresh;
		public float	areaDmgDist;
		public float	hitBlastFXDur = 10f;
		public float	hitBlastForce = 50000f;
		public float	hitBlastPlayerForceCoef = 0.1f;
		public float	hitBlastRadius = 20f;
		public GameObject hitBlastFX;
		public float	hitBlastExtraDmg;
		public bool		showTeamColorBlastOnHit = true;
		GameObject impactPrefab;
		public GameObject[] impactPrefabs;//0:blue  1:red (if length is 1, no color)
		public bool		impactHoles = true;
		public GameObject damageBlast;
		public GameObject[] damageBlasts;
		public GameObject damageBlastBIG;
		[HideInInspector]
		public bool doDamage;
		[HideInInspector]
		public Transform tf;
		[HideInInspector]
		public Rigidbody rb;
		[HideInInspector]
		public PlayerEntity pentity;
		[HideInInspector]
		public Player player;
		[HideInInspector]
		public Vector3 velocity;
		Vector3 rayVelocity;
		[HideInInspector]
		public bool alive;
		Vector3 newPos;
		Vector3 newPosRay;
		Vector3 prevRayEndPoint;
		bool hasHit;
		Game g;
		float rayUpdateDistance = 40;
		LayerMask layerMask;
		bool forShowOnly;
		Player closestEnemy;
		float prevDist;
		public GameObject fx_splash;
		public GameObject blueFX, redFX;
		[HideInInspector]
		public PlayerEntity enemyTargetForShowOnly;
		public List<GameObject> impactObjects = new List<GameObject>();
	
		void Awake()
		{
			g = Game.s;
			tf = transform;
			rb = GetComponent<Rigidbody>();
			if(blueFX){
				blueFX.SetActive(false);
				redFX.SetActive(false);
			}
		}
		void Start()
		{
			// The inverted mask makes the hit ray pass through the Ignore Raycast, TrackWall and
			// Player layers.
			int ignoreLayerMask = 1 << LayerMask.NameToLayer("Ignore Raycast");
			int ignoreLayerMask2 = 1 << LayerMask.NameToLayer("TrackWall");
			int ignoreLayerMask3 = 1 << LayerMask.NameToLayer("Player");
			layerMask = ~(ignoreLayerMask | ignoreLayerMask2 | ignoreLayerMask3);//inverted mask
		}
		/// <summary>
		/// Hides the team-coloured effects, or, when there are none, the first child object.
		/// </summary>
		void removeFX(){
			if(blueFX){
				blueFX.SetActive(false);
				redFX.SetActive(false);
			}else{
				tf.GetChild(0).gameObject.SetActive(false);
			}
		}
		public void fire(Player _player, bool raycastFromCamera = false)
		{
			// A large starting value, so the first approach that checkArea records is always lower
			// than it.
			prevDist = 999999;
			Destroy(gameObject, life);
			if(_player == null)	return;
			// On slow frames, damage is scaled against a frame of about 60 per second; for
			// example, a 0.0334 s frame gives frameMult 2 and doubles the damage.
			float frameLength = 0.0167f; // in seconds
			if (Time.deltaTime > frameLength) {
				float frameMult = Time.deltaTime / frameLength;
				damage *= frameMult;
			}
			player = _player;
			assignTeamName(player.teamName);
			pentity = player.curEntity;
			if(player.isBot){
				showTeamColorBlastOnHit = true;
				// A bot's shot speed is multiplied by its brain's coefficient and rounded to a
				// whole number.
				speed = Mathf.RoundToInt(speed * pentity.botBrain.bulletVelocityCoef);
			}
			// For the local client, the effect lights are turned off when the average frame rate
			// is below 50.
			if(player.isClient && blueFX){
				if(player.isClient && Game.s.fpsAvg < 50 || !player.isClient && Game.s.fpsAvg < 60){
					blueFX.GetComponent<Light>().enabled = false;
					redFX.GetComponent<Light>().enabled = false;
				}
			}
		
			velocity = speed * tf.forward;
			// The magnitude of the shooter's velocity after ClampY0 is added to the shot speed
			// while the direction is kept; for example, speed 600 plus a magnitude of 20 gives 620
			// along forward.
			if(pentity != null && pentity.rb != null){
				float velMagn = velocity.magnitude + pentity.rb.velocity.ClampY0().magnitude;
				velocity = velocity.normalized * velMagn;
			}
			newPos = tf.position;
			// With raycastFromCamera, the hit ray starts at the camera and moves along its forward
			// direction, separately from the visible shot.
			if(raycastFromCamera){
				newPosRay = g.cam.cam.transform.position;
				rayVelocity = speed * g.cam.cam.transform.forward;
			}else{
				newPosRay = newPos;
				rayVelocity = velocity;
			}
			prevRayEndPoint = newPosRay;
		
			// A physical shot gets an impulse of 40 times its velocity; after that, Update only
			// reads its position back.
			if(rb != null)	rb.AddForce(velocity*40f, ForceMode.Impulse);
			alive = true;
			updateTeamEnemies();
		}
		public void assignTeamName(string teamName)
		{
			if(blueFX == null)	return;
			if(teamName == "blue"){
				blueFX.SetActive(true);
			}else if(teamName == "red"){
				redFX.SetActive(true);
			}
		}
		/// <summary>
		/// Called on entering water: it sets hasHit and clears alive, so Update stops, and it
		/// spawns the splash just above the shot.
		/// </summary>
		public void splash(){
			removeFX();
			hasHit = true;
			alive = false;
			Instantiate(fx_splash, tf.position + Vector3.up*0.05f, Quaternion.Euler(-90, 0, 0));
		}
		List<Player> teamEnemies;
		public void updateTeamEnemies()
		{
			teamEnemies = getTeamEnemies();
		}
		/// <summary>
		/// Returns true once the shot stops getting closer to an enemy within explodeDistThresh.
		/// Distance is divided by the enemy's x scale times scaleDistHitArea and doubled for bots;
		/// for example, 6 units to a bot of scale 1 with scaleDistHitArea 2 gives 6. The loop stops
		/// at the first enemy under the threshold. Once an enemy has been recorded, a frame with no
		/// enemy in range leaves minDist at 999999 and also returns true.
		/// </summary>
		public bool checkArea()
		{
			if(teamEnemies == null){
				updateTeamEnemies();
			}
			float dist;
			float minDist = 999999;
			foreach(Player p in teamEnemies){
				if(p != null && p.tf != null && p.isActive){
					dist = Vector3.Distance(tf.position, p.tf.position);
					dist /= p.tf.localScale.x * scaleDistHitArea;
					if(p.isBot)	dist *= 2f;
					if(dist < explodeDistThresh && dist <= minDist){
						closestEnemy = p;
					minDist = dist;
						break;
					}
				}
			}
			if(closestEnemy != null){
				if(minDist >= prevDist){
					return true;
				}
				prevDist = minDist;
			}
			return false;
		}
	int cFrame;
	/// <summary>
	/// Spawns the impact effect, digs a crater, shakes the camera, then hands over to explode.
	/// </summary>
	public void impact(bool showTeamColorBlast = true)
	{
		// With one prefab, or when team colour is off, the first prefab is used.
		if(showTeamColorBlast && impactPrefabs.Length > 1){
			if(player.teamNameEnum == TeamName.Blue){
				impactPrefab = impactPrefabs[0];
			}else{
				impactPrefab = impactPrefabs[1];
			}
		}else if(impactPrefabs.Length > 0){
			impactPrefab = impactPrefabs[0];
		}
		if(impactPrefab){
			GameObject obj = Instantiate(impactPrefab, tf.position, tf.rotation) as GameObject;
			Destroy(obj, 2f);
		}
		// Crater depth is a tenth of the damage.
		if(Terrax.TerraGen.s != null)
			Terrax.TerraGen.s.digCrater(tf.position, damage * 0.1f, 0.5f);
		// Shake falls off with squared distance; for example, damage 4 seen from 10 units gives 80
		// * 4 / 100 = 3.2.
		if(g.cam != null)	g.cam.shakeCam(80f * damage / Vector3.SqrMagnitude(g.cam.cam.transform.position - tf.position));
		explode();
	}
		void OnCollisionEnter(Collision collision)
		{
			if(!alive)	return;
			GameObject colObj = collision.gameObject;
			impact();
		}
		public void explode()
		{
			// alive stops this from running twice, since impact can be reached from a collision,
			// from checkArea and from the ray hit.
			if(!alive || pentity == null)	return;
			alive = false;
			if(g == null || pentity == null){
				Destroy(gameObject);
				return;
			}
			GameObject HBFX;
			Explosion HBFXScript;
			if(hitBlastFX){
				HBFX = Instantiate(hitBlastFX, tf.position, tf.rotation) as GameObject;
				HBFXScript = HBFX.GetComponent<Explosion>();
				HBFXScript.init(hitBlastForce, hitBlastPlayerForceCoef, hitBlastRadius, hitBlastExtraDmg, velocity);
				Destroy(HBFX, hitBlastFXDur);
			}
			bool anyDamagesDone = false;
			// The area-damage radius is the proximity threshold plus areaDmgDist, in the same
			// scaled distance units that checkArea uses.
			float areaDmg = explodeDistThresh + areaDmgDist;
			if( areaDmg > 0){
				anyDamagesDone = doAreaDamage(areaDmg);
			}
			if(impactForce > 0){
				doImpactForce();
			}
			if(GetComponent<Renderer>()){
				GetComponent<Renderer>().enabled = false;
			}
			// If the first child has a renderer it is hidden; otherwise the object is destroyed at
			// once instead of after the 1.5 s below.
			if(tf.childCount > 0){
				if(tf.GetChild(0).GetComponent<Renderer>() != null)
					tf.GetChild(0).GetComponent<Renderer>().enabled = false;
				else
					Destroy(tf.gameObject);
			}
		
			Destroy(gameObject,1.5f);
		}

		void doImpactForce()
		{
			if(g.client == null)	return;
			// Pushes the root rigidbody of each non-trigger collider in impactArea, skipping the
			// local client's own root; a body with several colliders is pushed once per collider.
			Collider[] cols = Physics.OverlapSphere(tf.position, impactArea);
			foreach(Collider col in cols){
				if(col.transform.root == g.client.tf)	continue;//no local player applyForce here, because hitting to client should already giving it applyForce.
				if(col.isTrigger)	continue;
				Rigidbody addForceRB = col.transform.root.GetComponent<Rigidbody>();
				if(addForceRB){
						addForceRB.AddExplosionForce(impactForce, tf.position, impactArea, 1f);
				}
			}
		}

		bool doAreaDamage(float dmgArea)
		{
			bool anyDamagesDone = false;
			if(teamEnemies != null){
				float dist;
				foreach(Player p in teamEnemies){
					if(p == null || !p.isActive)	continue;
					if(p.drivingCar != null && !p.drivingCar.isActive)	continue;
					// Human players still inside their spawn-protection time are skipped.
					if(p.curEntity.isSpawnProtectable && !p.isBot && p.secsSinceKilled < g.spawnProtectionSecs){
						continue;
					}
					dist = Vector3.Magnitude(tf.position - p.tf.position);
					dist /= p.tf.localScale.x * scaleDistHitArea;
					if(dist <= dmgArea){
						float _dmg = 0;
						// Damage is negative: base damage plus the upgrade, divided by a tenth of
						// the scaled distance. For example, damage 4 with no upgrade at distance 5
						// gives -4 / 0.5 = -8, and at distance 20 gives -2; at distance 0 the full
						// value is kept.
						_dmg = -( damage + pentity.damageUpgrade * g.damageUpgradeInfluence );
						if(dist > 0f)
							_dmg /= dist*0.1f;
						
						// A positive result is set to zero, so no damage call follows for it.
						if(_dmg > 0){
							_dmg = 0;
						}else{
							anyDamagesDone = true;
							p.curEntity.assignRecentHitInfo(tf.position - pentity.tf.position, velocity);
							_dmg *= p.curEntity.armorCoef;
						}
						bool firedFromClient = false,
							 firedFromBot = false;
						if(pentity.player != null && pentity.player.isClient){
							firedFromClient = true;
						}else if(pentity.player.isBot){
							firedFromBot = true;
						}
						if(firedFromClient || firedFromBot){
						if(_dmg < 0 && !forShowOnly && p.curEntity.health > 0){
							Vector3 relativePos = tf.position - p.tf.position;
							causeDamage(player.curEntity, p.curEntity, _dmg, relativePos);
						}
						}
					}
				}
			}
			return anyDamagesDone;
		}

	public void causeDamage(PlayerEntity fromEntity, PlayerEntity damagedEntity, float _dmg, Vector3 relativePos){
		// Any damage weaker than -1 is raised to -1, so each call deals at least one point; for
		// example, -0.3 becomes -1.
		if(_dmg > -1f)	_dmg = -1f;
		if(damagedEntity.isSpawnProtectable && !damagedEntity.player.isBot && damagedEntity.player.secsSinceKilled < g.spawnProtectionSecs){
			g.inform("(Spawn Protected)");
			return;
		}
				if(damageBlast != null || damageBlasts.Length > 0){
					GameObject DBObj;
					// The big blast is used at the victim when this damage would bring health to
					// zero or below.
					if(damageBlastBIG != null && (damagedEntity.health + _dmg) <= 0){
						DBObj = Instantiate(damageBlastBIG, damagedEntity.tf.position , tf.rotation) as GameObject;
					}else{
						if(damageBlasts.Length > 0){//use blue or red blast if provided
							int ri;//rocketIndex based on fromPlayer team
							// A blue shooter uses blast 0 and any other team uses blast 1; these
							// spawn at the shot's position rather than at the victim.
							if(fromEntity.player.teamNameEnum == TeamName.Blue)
								ri = 0;
							else
								ri = 1;
							DBObj = Instantiate(damageBlasts[ri], tf.position , tf.rotation) as GameObject;
						}else
							DBObj = Instantiate(damageBlast, tf.position , tf.rotation) as GameObject;
					}
					Destroy(DBObj, 2f);
				}
				Vector3 pos = damagedEntity.tf.position;
				float damageDone = 0;
				// Damage to a pickup vehicle goes through the car manager; any other victim goes
				// through the shooter's doDamage, whose return value is shown below.
				if(damagedEntity.isPickUp && damagedEntity.isVehicle){//damage to pickup (not the player sitting inside)
					g.carManager.causeDamage(damagedEntity, _dmg);
				}else{
					damageDone = player.doDamage(damagedEntity.player, _dmg, relativePos);
				}
				if(!damagedEntity.player.isClient && damageDone != 0){//damage to other player
					// The damage shown is ten times the amount done, rounded, and only for victims
					// other than the local client.
					g.informDmg(Mathf.RoundToInt(damageDone*10), pos, damagedEntity.rb.velocity);//show damage info to client
				}
	}
		/// <summary>
		/// Builds the list of players on other teams: the local client, only when the shooter is a
		/// bot, then every other player and bot whose team differs. fire computes it once, and
		/// checkArea and doAreaDamage reuse it.
		/// </summary>
		List<Player> getTeamEnemies()
		{
			List<Player> players = new List<Player>();
			if(player.isBot && g.client != null && g.client.teamNameEnum != player.teamNameEnum){
				players.Add(g.client);
			}
			for(int i=0; i<g.otherPlayers.Count; i++){
				if(g.otherPlayers[i].teamNameEnum != player.teamNameEnum)
					players.Add(g.otherPlayers[i]);
			}
			for(int i=0; i<g.botManager.bots.Count; i++){
				if(g.botManager.bots[i].teamNameEnum != player.teamNameEnum)
					players.Add(g.botManager.bots[i]);
			}
			return players;
		}

		void Update()
		{
			if(hasHit || !alive)	return;
			if(pentity == null)	{Destroy(gameObject);return;}
			// A rigidbody shot's position is read back; otherwise the shot and its ray origin are
			// each advanced by their own velocity.
			if(rb){
				newPos = tf.position;
			}else{
				newPos += velocity * Time.deltaTime;
				tf.position = newPos;
				newPosRay += rayVelocity * Time.deltaTime;
			}
			cFrame++;
			// Water is tested against the planet's water radius, or the ocean waves when within 10
			// units of the ocean level, or otherwise the global water height.
			if(g.water){
				bool hasSplashed = false;
				if(g.planet){
					Vector3 newPosFrmPlanetCenter = (newPos - g.planet.tf.position);
					float distFromPlanetCenter = newPosFrmPlanetCenter.magnitude;
					hasSplashed = distFromPlanetCenter < g.planet.waterRadius;
				}else{
					if(Ceto.Ocean.Instance && Mathf.Abs(tf.position.y - Ceto.Ocean.Instance.level) < 10){
						float waterWaveY = Ceto.Ocean.Instance.QueryWaves(tf.position.x, tf.position.z);
						hasSplashed = tf.position.y < waterWaveY;
					}else{
						hasSplashed = newPos.y < Game.waterY;
					}
				}
				if(hasSplashed){
					splash();
					return;
				}
			}
			// A proximity shot explodes as soon as checkArea reports it has passed its closest
			// approach.
			if(explodeDistThresh > 0 && checkArea()){
				removeFX();
				impact(showTeamColorBlastOnHit);
			}
			
			// The ray logic below runs only for shots moved by hand.
			if(rb)	return;
			Vector3 diffVec = newPosRay-prevRayEndPoint;
			float distance = diffVec.magnitude;
			// The ray is cast only every fourth frame and only after at least 1 unit of travel,
			// and it covers the whole path since the last cast, so a fast shot does not skip
			// colliders in between.
			if(cFrame % 4 == 0 && distance >= 1){
				RaycastHit hit;
				// Does the ray intersect any objects excluding the player layer
				if (Physics.Raycast(prevRayEndPoint, diffVec.normalized, out hit, distance, layerMask)) {
					if(hit.collider.tag == "Water"){
						splash();
						return;
					}
					// check decides whether the hit ends the shot: an active player counts, a hit
					// on the shooter never does, and any other hit counts only when its tag
					// matches the name of an impactObjects prefab.
					bool check = false;
					Quaternion rot = Quaternion.FromToRotation(Vector3.up, hit.normal);

					PlayerEntity entityHitObj = hit.transform.root.GetComponent<PlayerEntity>();
					Player hitPlayer = null;
					if(entityHitObj != null)	hitPlayer = entityHitObj.player;

					if(hitPlayer != null){
						if(hitPlayer.isActive){
							check = true;//hit player only if active
						}else{
							check = false;
						}
					}
					if(hitPlayer != null && hitPlayer == player){
						if(Application.isEditor && pentity.gun.debugMode) print("HIT SELF!  "+hit.collider.name);
						check = false;
					}else{
						if(impactHoles){
							for(int i=0; i<impactObjects.Count; i++){
								if(impactObjects[i] == null)	continue;
								if(hit.collider.tag == impactObjects[i].name){
									check = true;
									// The mark is set 0.02 out along the normal, turned to the
									// surface, parented to the hit object and scaled to half size.
									GameObject obj = Instantiate(impactObjects[i], hit.point+hit.normal*0.02f, rot) as GameObject;
									obj.transform.parent = hit.transform;
									obj.transform.localScale *= 0.5f;
									break;
								}
							}
						}
					}
					if(check){
						newPos = hit.point;
						hasHit = true;
						tf.position = newPos;
						Vector3 force;
						if(hit.rigidbody != null){
							force = impactForce * tf.forward;
							if(hit.collider.tag == "Blood" && hitPlayer) {
								hitPlayer.curEntity.bulletForce(force, hit.point - hit.rigidbody.position, hit.collider);
							}
						}
						Collider hitCol = hit.collider;
						if(!hitPlayer){
							Building bld = hit.transform.GetComponentInParent<Building>();
							if(bld)	bld.addHealth(-1);
						}
						if(hitCol.tag == "ExplosiveMine"){
							ExplosiveMine mine = hitCol.transform.root.GetComponent<ExplosiveMine>();
							// A mine younger than 2 s stops processing here; the shot is already
							// marked as hit, so it stops moving and stays until its life runs out.
							if(mine.timeAlive > 2){
								mine.explode();
							}else{
								return;
							}
						}else if(hitCol.tag.Length >= 10 && hitCol.tag.Substring(0, 10) == "ForceField"){
							hitCol.gameObject.GetComponent<FadeShader>().setAlpha(0.5f);
						}
						removeFX();
						if(hitPlayer != null){
							impact(showTeamColorBlastOnHit);
						}else{
							impact(true);
						}
						// Only the shooter's own machine or a bot resolves player damage; a bot
						// hitting a bot falls to the soccer-ball branch.
						if(player.isBot || (g.client != null && player == g.client)){
								if(hitPlayer != null && (!player.isBot || !hitPlayer.isBot)){
										if(hitPlayer.curEntity.isSpawnProtectable && !hitPlayer.isBot && hitPlayer.secsSinceKilled < g.spawnProtectionSecs){
											g.inform("(Spawn Protected)");
										}else if(hitPlayer.teamName == player.teamName){
											if(hitPlayer.drivingCar != null && hitPlayer.drivingCar.isPickUp){
												//allow teamMates to push pickUp
											}else if(hitPlayer.curEntity.showTeammateProtected){
												g.inform("(TeamMate Protected)");
												g.informDmg(-999999, tf.position, Vector3.zero);
											}
										}else if(hit.collider.tag == "Blood" && doDamage){
											// An enemy hit box tagged Blood takes the base damage,
											// but only when the launcher set doDamage.
											hit.collider.GetComponent<HitBox>().applyDamage(damage, this);
										}
								}else{
										if(hit.collider.tag == "SoccerBall"){
											hit.transform.GetComponent<mgNetBall>().hit(this);
										}
								}
						}
						Destroy(gameObject);//ColLisiion can be missed remotely so destroy here
					}
				}
				// The next cast starts where this one ended.
				prevRayEndPoint = newPosRay;
			}
		}
	}
}
