using UnityEngine;
using Zalritor;

public class Healthbar : MonoBehaviour {

	Transform view;
	Transform myTransform;
	public float scaleCoef = 0.15f;
	// Use this for initialization
	void Start () {
		myTransform = transform;
		if(Camera.main)		view = Camera.main.transform;
	}
	
	// Update is called once per frame
	void Update () {
		if(!view)	return;
		myTransform.LookAt(view.position, view.up);
		// LookAt points the z axis at the camera; the -90 degree turn shows the bar's face
		// instead.
		myTransform.Rotate(new Vector3 (0, -90, 0));
	}
}
