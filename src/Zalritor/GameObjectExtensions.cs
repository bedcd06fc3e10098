/*
 * Adds GetActive to GameObject, returning that object's own activeSelf flag.
 */
using UnityEngine;

namespace Zalritor
{
	public static class GameObjectExtensions
	{
		public static bool GetActive(this GameObject obj)
		{
			return obj.activeSelf;
		}
	}
}
