using System.Collections;
using UnityEngine;

namespace Zalritor
{
	// Race path of a level: its children, in order, are the path points.
	public class Paths : MonoBehaviour
	{
		public ArrayList points = new ArrayList();

		void Awake()
		{
			points = new ArrayList();
			foreach (Transform child in transform)
				points.Add(new Point(child.position));
			Game.paths = this;
		}

		void OnDestroy()
		{
			if (ReferenceEquals(Game.paths, this))
				Game.paths = null;
		}
	}
}
