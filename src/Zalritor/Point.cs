/*
 * Wraps a single Vector3 position in a reference type.
 */
using UnityEngine;

namespace Zalritor
{
	public class Point
	{
		public Vector3 position;

		public Point(Vector3 pos)
		{
			position = pos;
		}
	}
}
