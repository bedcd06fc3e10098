/*
 * Fires one shot from a gun. shoot first checks that the aim point is not behind the barrel, then
 * spends ammo. It spawns a team-coloured muzzle flash, a projectile aimed at the gun's aim point,
 * an ejected shell when the camera is near, and a random firing sound. Awake prepares the 3D audio
 * source that shoot plays through. shoot reads the shared Game instance on each call and does
 * nothing when there is no camera.
 */
using UnityEngine;

namespace Zalritor
{
	[RequireComponent (typeof (AudioSource))]
	public class WeaponLauncher : MonoBehaviour
	{
	
		public GameObject projectileObj;
		public bool raycastFromCamera;
		public int cAmmo = 10;
		public int AmmoMax = 10;
		public bool InfinityAmmo = false;
		public GameObject shellObj;
		public float ShellLifeTime = 4;
		public float shellScale = 1.5f;
		public int ShellOutForce = 300;
		public GameObject Muzzle;
		public GameObject[] MuzzleColors;
		public float MuzzleLifeTime = 2;
		public AudioClip[] gunSounds;
		public float gunSoundsVol = 0.5f;
		float nextFireTime = 0;
		GameObject target;
		AudioSource asrc;
		Transform tf;
		Game g;
		Collider[] entityColliders;
		void Awake(){
			tf = transform;
			if(!asrc){
				asrc = GetComponent<AudioSource>();
				if(!asrc){
					asrc = gameObject.AddComponent<AudioSource>();
				}
				asrc.dopplerLevel = 0.0f;
				asrc.spatialBlend = 1;
			}
		}
		public void shoot(mgGun gun)
		{
			if(gun == null)	return;
			g = Game.s;
			if(g.cam == null)	return;
			// The aim point is turned into fire-point local space, and a point more than 1 unit
			// behind and within 0.8 vertically is refused; for example, local (0, 0.5, -2) fires
			// nothing.
			Vector3 aimPos_frmGun = gun.firePoint.InverseTransformPoint(gun.aimPos);
			if(aimPos_frmGun.z < -1 && Mathf.Abs(aimPos_frmGun.y) < 0.8f)	return;//no firebackFirst
			// With infinite ammo the count is reset to one before each shot, so the decrement
			// below leaves it at zero without ever blocking a shot.
			if(InfinityAmmo)	cAmmo = 1;
			if(cAmmo > 0){
				float distFromClient = Vector3.Distance(tf.position, g.cam.cam.transform.position);
				nextFireTime = Time.time;
				cAmmo--;
				if(MuzzleColors.Length > 0){
					// Index 0 is used for the blue team or when there is only one colour; any
					// other team takes index 1.
					if(gun.player.teamName == "blue" || MuzzleColors.Length == 1){
						Muzzle = MuzzleColors[0];
					}else{
						Muzzle = MuzzleColors[1];
					}
				}
				if(Muzzle){
					GameObject obj;
					obj = Instantiate(Muzzle, gun.firePoint.position, transform.rotation) as GameObject;
					obj.transform.parent = gun.firePoint;
					obj.transform.LookAt(gun.aimPos);
					Destroy(obj, MuzzleLifeTime);
				}
				if(projectileObj){
					Vector3 pos = gun.firePoint.position;
						// When the aim point is less than 0.4 ahead of the fire point, the
						// projectile spawns 0.4 back along the barrel.
						if(aimPos_frmGun.z < 0.4f)	pos -= (gun.firePoint.forward*0.4f);
					GameObject obj = Instantiate(projectileObj, pos, Quaternion.identity) as GameObject;
					mgProjectile projectile = obj.GetComponent<mgProjectile>();
					if(gun.player == g.client || gun.player.isBot){
						projectile.doDamage = true;
					}
					obj.transform.LookAt(gun.aimPos, Vector3.up);
					projectile.fire(gun.player, raycastFromCamera && gun.player.isClient);
					if(projectile.rb != null){
						Collider projectileCollider = projectile.rb.GetComponent<Collider>();
						// The projectile's collider ignores every enabled collider of the
						// shooter's current entity, so it cannot hit its own vehicle.
						foreach(Collider col in projectile.player.curEntity.colliders){
							if(col.enabled)
								Physics.IgnoreCollision(projectileCollider, col);
						}
					}
				}

				// Shells spawn only within 60 units of the camera; they take the gun's velocity
				// and are pushed up and to the right with random jitter.
				if(shellObj && distFromClient < 60){//shell tap
					Vector3 dir013 = tf.up + tf.right;
					Vector3 pos = tf.position + dir013 * 0.3f;
					GameObject obj = Instantiate(shellObj, pos, Random.rotation) as GameObject;
					obj.transform.localScale = new Vector3(shellScale, shellScale, shellScale);
					Rigidbody rbx = obj.GetComponent<Rigidbody>();
					rbx.velocity = gun.rb.velocity;
					rbx.AddForce((dir013*2 + Game.getRndVector(1f))*ShellOutForce);
					Destroy(obj.gameObject, ShellLifeTime);
				}
				if(gunSounds.Length>0 && asrc){
					asrc.PlayOneShot(gunSounds[Random.Range(0,gunSounds.Length)], g.sfxVol * gunSoundsVol);
				}
			}
		}
	}
}
