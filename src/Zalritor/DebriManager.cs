/*
 * Pools skid-chunk rigidbodies: Start builds the whole pool once, and createSkidChunk reuses
 * entries in a ring, overwriting the oldest. Both methods do nothing when skid chunks are
 * disabled.
 */
using UnityEngine;

namespace Zalritor {

	public class DebriManager : MonoBehaviour {
		
		public bool skidChunksEnabled = true;
		public GameObject skidChunkPrefab;
		public int totalSkidChunks = 64;

		private mgPlanet planet;
		private GameObject[] skidChunks;
		private Rigidbody[] rbs;
		private int cSkidChunk;
	
		private Vector3 gravityDir = Vector3.down;
		private Transform worldTF;

		void Start() {
			if (!skidChunksEnabled) {
				return;
			}
			planet = FindObjectOfType<mgPlanet>();
			Transform skidBin = new GameObject("SkidChunks").transform;
			if (MapManager.s && MapManager.s.worldTF) {
				skidBin.transform.parent = MapManager.s.worldTF;
			}
			skidChunks = new GameObject[totalSkidChunks];
			rbs = new Rigidbody[totalSkidChunks];
			for (int i = 0; i < skidChunks.Length; i++) {
				skidChunks[i] = Instantiate(skidChunkPrefab);
				skidChunks[i].transform.parent = skidBin;
				// Each chunk is parked at a distinct depth far below the world, 9999 + i units
				// down.
				skidChunks[i].transform.position = Vector3.down * (i + 9999);
				Rigidbody rb = skidChunks[i].GetComponent<Rigidbody>();
			    rbs[i] = rb;
				rb.Sleep();
				if (planet) {
					planet.addRigidbody(rb);
				}
			}
		}

		public void createSkidChunk(Vector3 pos, float sc, Vector3 vel) {
			if (!skidChunksEnabled) {
				return;
			}
			// Randomises the size between half and all of sc; for example, sc 2 gives 1 to 2.
			sc = (sc+(Random.value * sc))/2;
			
			if ( cSkidChunk >= skidChunks.Length ) {
				cSkidChunk = 0;
			}
			skidChunks[cSkidChunk].transform.position = pos;
			skidChunks[cSkidChunk].transform.localScale = new Vector3(sc, sc, sc);
			Rigidbody rb = skidChunks[cSkidChunk].GetComponent<Rigidbody>();
			// Velocity and mass both scale with the chunk's size.
			rb.velocity = vel * sc;
			rb.mass = sc;
			// Below 50 average fps, new chunks skip collisions.
			if (Game.s.fpsAvg < 50) {
				rb.detectCollisions = false;
			} else {
				rb.detectCollisions = true;
			}
			cSkidChunk++;
		}

	}

}
