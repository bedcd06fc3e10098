/*
 * Pairs a hit position with a velocity; ToString prints both.
 */
using UnityEngine;

namespace Zalritor
{
	public class HitInfo
	{
		public Vector3 position;
		public Vector3 velocity;

		public HitInfo(Vector3 pos, Vector3 vel)
		{
			position = pos;
			velocity = vel;
		}

		public override string ToString()
		{
			return "HitInfo(pos:" + position + " vel:" + velocity + ")";
		}
	}
}
