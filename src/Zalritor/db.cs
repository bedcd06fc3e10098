using UnityEngine;

namespace Zalritor
{
	// Debug drawing helpers: nothing is drawn outside the editor.
	public static class db
	{
		public static void cube(Vector3 pos, float size, string label = "")
		{
		}

		public static void lineFollow(int id, Vector3 from, Vector3 to)
		{
		}
	}
}
