/*
 * Exposes the world root transform through a static, defaulting to its own.
 */
using UnityEngine;

namespace Zalritor
{
	public class MapManager : MonoBehaviour
	{
		public static MapManager s;
		public Transform worldTF;

		void Awake()
		{
			s = this;
			if (!worldTF)
				worldTF = transform;
		}
	}
}
