using UnityEngine;

namespace Zalritor
{
	public class TestInfo : MonoBehaviour {
		HitInfo recentHitInfo;

		// Use this for initialization
		void Start () {
			// Fills the hit info once at start so Update can print it every frame.
			assignRecentHitInfo(new Vector3(1,1,1), new Vector3(2,2,2));
		}
		
		public void assignRecentHitInfo(Vector3 pos, Vector3 vel){
			recentHitInfo = new HitInfo(pos, vel);
			print("assignRecentHitInfo: recentHitInfo="+recentHitInfo);
		}

		// Update is called once per frame
		void Update () {
			print(recentHitInfo);
		}
	}
}
