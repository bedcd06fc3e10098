/*
 * Keeps a flag's starting pose and parent. While a carrier is set, it places the flag above the
 * carrier every frame and sends it home once the carrier is destroyed.
 */
using UnityEngine;

namespace Zalritor
{
	// Capture-the-flag flag ("flag-blue"/"flag-red"): rides above its carrier, drop() sends it home.
	public class Flag : MonoBehaviour
	{
		public string teamNameTxt;
		public float carryHeight = 3;
		[HideInInspector] public PlayerEntity ownerCar;
		Vector3 homePos;
		Quaternion homeRot;
		Transform homeParent;

		void Awake()
		{
			homePos = transform.position;
			homeRot = transform.rotation;
			homeParent = transform.parent;
			if (string.IsNullOrEmpty(teamNameTxt) && name.StartsWith("flag-"))
				teamNameTxt = name.Substring(5);
		}

		public void attachTo(mgCar car)
		{
			// A previous carrier loses its flagAttached reference only if that reference still
			// points at this flag.
			if (ownerCar && ownerCar != car && ownerCar.flagAttached == this)
				ownerCar.flagAttached = null;
			ownerCar = car;
			// Unparenting lets follow place the flag in world space.
			transform.parent = null;
			follow();
		}

		public void drop()
		{
			if (ownerCar && ownerCar.flagAttached == this)
				ownerCar.flagAttached = null;
			ownerCar = null;
			transform.parent = homeParent;
			transform.position = homePos;
			transform.rotation = homeRot;
		}

		void LateUpdate()
		{
			// ReferenceEquals catches a carrier that was never set. Unity's boolean test below
			// then catches one that was destroyed, which drops the flag home.
			if (ReferenceEquals(ownerCar, null))
				return;
			if (!ownerCar)
				drop();
			else
				follow();
		}

		void follow()
		{
			Transform carTF = ownerCar.transform;
			transform.position = carTF.position + carTF.up * carryHeight;
			transform.rotation = carTF.rotation;
		}
	}
}
