/*
 * Keeps a player's car from sinking too deep in a lake trigger volume and keeps the camera above
 * the water while the car is in it. Trigger events set the car's in-lake flag; bullets entering
 * the volume splash instead. The car is fetched from the local client on the first trigger entry
 * and is kept after that. Each physics step then lifts the camera to minCamHeight above the
 * surface, clamps the car to maxDepth below it, and records the car's depth.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Zalritor{
	public class Lake : MonoBehaviour{
		public static List<Lake> lakes;

		public float	minCamHeight = 4;
		public float	maxDepth = 3;
		public float	underwaterFogDist = 200;
		public Transform waterSurfaceTF;
		public Color	underwaterFogColor;

		float waterY;
		mgCar car;
		bool playerIsInWater;
		bool fogEnabledAboveWater;
		BoxCollider boxCol;
		void Start(){
			if(lakes == null)	lakes = new List<Lake>();
			lakes.Add(this);
			boxCol = GetComponent<BoxCollider>();
			fogEnabledAboveWater = RenderSettings.fog;
			waterY = waterSurfaceTF.position.y;
		}
		void OnDestroy(){
			lakes = null;
		}
		void OnDisable(){
			lakes = null;
		}
		void OnTriggerEnter(Collider col){
			if(col.transform.root.tag == "Bullet"){
				col.transform.root.GetComponent<mgProjectile>().splash();
				return;
			}
			if(car == null){
				if(Game.s.client != null){
					car = Game.s.client.drivingCar;
				}else{
					return;
				}
			}
			if(col.transform.root.tag != "Player")	return;
			if(col.transform.name != "NetSphere")	return;
			if(!car)	return;
			car.isInLake = true;
		}
		void OnTriggerExit(Collider col){
			if(col.transform.root.tag != "Player")	return;
			if(col.transform.name != "NetSphere")	return;
			if(!car)	return;
			car.isInLake = false;
		}
		void FixedUpdate(){
			if(car == null)	return;
			if(!car.isInLake)	return;
			// Nothing happens while the car is above the surface height cached in Start.
			if(car.tf.position.y > waterY)	return;
			if(minCamHeight > 0){
				float ccy;
				ccy = Game.s.cam.cam.transform.position.y;
				if(ccy < waterY + minCamHeight){
					Game.s.cam.cam.transform.position = new Vector3(Game.s.cam.cam.transform.position.x, waterY + minCamHeight, Game.s.cam.cam.transform.position.z);
				}
			}
			// For example, with waterY 10 and maxDepth 3, a car at y 5 is moved to y 7, and
			// underwaterDepth becomes 3.
			if(car.tf.position.y < waterY - maxDepth){
				car.tf.position = new Vector3(car.tf.position.x, waterY - maxDepth, car.tf.position.z);
			}
			car.underwaterDepth = waterY - car.tf.position.y;
		}
	}
}
