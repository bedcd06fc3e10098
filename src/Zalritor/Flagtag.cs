/*
 * Draws an icon over this object's screen position while a game is active, but only when the
 * object is at least 300 units from the main camera and in front of it.
 */
using UnityEngine;

namespace Zalritor
{
    class Flagtag : MonoBehaviour
	{
		Transform tf;
		Vector2 screenPos;

		public Texture icon;
		Camera cam;
		float yOffset = 0.04f;
		// Use this for initialization
		void Awake()
		{
			tf = this.transform;
			cam = Camera.main;

		}
		void OnGUI()
		{

			if (!Game.s.gameActive)
				return;
			float d = Vector3.Distance(tf.position, cam.transform.position);
			if (d < 300)
				return;
			if (cam.transform.InverseTransformPoint(tf.position).z > 0)
			{				
				// The raise grows with distance, so at d = 500 the icon is placed 20 units above
				// the object.
				screenPos = cam.WorldToScreenPoint(tf.position + Vector3.up * yOffset * d);
				// GUI coordinates run down from the top, so the screen y is flipped.
				GUI.DrawTexture(new Rect(screenPos.x, Screen.height - screenPos.y, 22, 22), icon);
			}
		}



	}
}
