using UnityEngine;

namespace Zalritor
{
	// Fireworks: the effects (the children unless set) are shown by activate() and hidden by reset().
	public class FinishBox : MonoBehaviour
	{
		public GameObject[] fx;
		[HideInInspector] public bool isActive;

		void Awake()
		{
			if (fx == null || fx.Length == 0)
			{
				fx = new GameObject[transform.childCount];
				for (int i = 0; i < fx.Length; i++)
					fx[i] = transform.GetChild(i).gameObject;
			}
			show(false);
		}

		public void activate()
		{
			show(true);
		}

		public void reset()
		{
			show(false);
		}

		void show(bool b)
		{
			isActive = b;
			foreach (GameObject obj in fx)
				if (obj)
					obj.SetActive(b);
		}
	}
}
