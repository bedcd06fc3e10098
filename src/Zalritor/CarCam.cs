/*
 * Each LateUpdate re-targets onto the client's car, or onto the client when they are on foot. The
 * camera then follows behind and above relative to the planet's up direction, or takes the cockpit
 * pose. A decaying random shake is added on top, and an optional arrow is aimed at the
 * capture-the-flag goal.
 */
using UnityEngine;

namespace Zalritor
{
	// Follow camera: stays behind and above the client's vehicle (or the client's body), shakes.
	public class CarCam : MonoBehaviour
	{
		public Camera cam;
		public Transform carTF;
		public GameObject healthBar;
		public GameObject arrowPointer;
		public float distance = 12;
		public float height = 4;
		public float lookHeight = 4;
		public float followSpeed = 8;
		public float maxShake = 2;
		public float shakeDecay = 0.9f;
		public static bool insideUnderwaterTunnel;
		public static bool viewModeCockpit;
		float shake;
		Vector3 basePos;
		Transform prevTarget;
		Transform camTF;

		void Awake()
		{
			if (!cam)
				cam = GetComponentInChildren<Camera>();
			if (!cam)
				cam = Camera.main;
			camTF = transform;
			// The camera's own transform is moved only when the camera is not a child of this
			// object. Otherwise this object is moved and carries the camera along.
			if (cam && !isInside(cam.transform))
				camTF = cam.transform;
			if (!carTF)
				carTF = transform;
			basePos = camTF.position;
		}

		bool isInside(Transform t)
		{
			for (; t; t = t.parent)
				if (t == transform)
					return true;
			return false;
		}

		public void shakeCam(float amount)
		{
			// Shake never lowers an ongoing shake and is capped at maxShake. For example, with
			// shake 0.5, a request of 3 and maxShake 2, the result is 2.
			shake = Mathf.Min(maxShake, Mathf.Max(shake, amount));
		}

		void LateUpdate()
		{
			Game g = Game.s;
			Player client = g ? g.client : null;
			if (!client)
				return;
			mgCar car = client.drivingCar;
			Transform target = car ? car.transform : client.transform;
			carTF = target;
			Vector3 up = g.planet ? g.planet.getUpDir(target.position) : Vector3.up;
			if (viewModeCockpit && car && car.cockpitCamPos)
			{
				basePos = car.cockpitCamPos.position;
				camTF.rotation = car.cockpitCamPos.rotation;
			}
			else
			{
				// The target's forward is flattened onto the plane perpendicular to up. When it
				// points almost straight along up, the target's up vector is flattened instead, so
				// normalizing never works on a zero vector.
				Vector3 fwd = target.forward - up * Vector3.Dot(target.forward, up);
				if (fwd.sqrMagnitude < 0.0001f)
					fwd = target.up - up * Vector3.Dot(target.up, up);
				Vector3 want = target.position - fwd.normalized * distance + up * height;
				// On a new target the camera jumps straight to the wanted spot instead of lerping
				// from the old one.
				basePos = target == prevTarget ? Vector3.Lerp(basePos, want, Mathf.Clamp01(followSpeed * Time.deltaTime)) : want;
				camTF.position = basePos;
				camTF.LookAt(target.position + up * lookHeight, up);
			}
			prevTarget = target;
			// The position is written last so the shake applies in both view modes. The cockpit
			// branch gets its position only from this write.
			camTF.position = basePos + Random.insideUnitSphere * shake;
			shake *= shakeDecay;
			if (shake < 0.01f)
				shake = 0;
			pointArrow(g, car);
		}

		void pointArrow(Game g, mgCar car)
		{
			if (!arrowPointer || !arrowPointer.activeSelf || !car || !car.player || !g.flagBlue || !g.flagRed)
				return;
			Player p = car.player;
			// A carrier is pointed at its own team's base and anyone else at the enemy flag. Any
			// team name other than "blue" is treated as red.
			GameObject goal = car.flagAttached ? (p.teamName == "blue" ? g.baseBlue : g.baseRed) : (p.teamName == "blue" ? g.flagRed.gameObject : g.flagBlue.gameObject);
			if (goal)
				arrowPointer.transform.LookAt(goal.transform.position);
		}
	}
}
