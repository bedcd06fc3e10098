/*
 * Static helpers for UI and networking code: clearing or listing a transform's direct children,
 * formatting numbers with thousands separators, and reading results from web requests.
 * DestroyChildren, GetAllChildren and text return early or empty when their object or handler is
 * missing.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.Networking;

namespace Zalritor
{
	public static class mgExtensions
	{
		// Children are detached before the deferred destroy, so a lookup in the same frame no longer finds them.
		public static void DestroyChildren(Transform tf)
		{
			if (!tf)
			{
				return;
			}
			// Children are copied first because SetParent inside the loop would change the very
			// child list being enumerated.
			List<Transform> children = new List<Transform>();
			foreach (Transform child in tf)
			{
				children.Add(child);
			}
			foreach (Transform child in children)
			{
				child.SetParent(null);
				Object.Destroy(child.gameObject);
			}
		}

		// Direct children only.
		public static List<GameObject> GetAllChildren(GameObject obj)
		{
			List<GameObject> list = new List<GameObject>();
			if (!obj)
			{
				return list;
			}
			foreach (Transform child in obj.transform)
			{
				list.Add(child.gameObject);
			}
			return list;
		}

		public static string commas(int n)
		{
			// Invariant culture keeps the comma whatever the machine locale: 1234567 gives
			// "1,234,567" and -1500 gives "-1,500".
			return n.ToString("N0", CultureInfo.InvariantCulture);
		}

		public static bool hasError(this UnityWebRequest www)
		{
			return !string.IsNullOrEmpty(www.error);
		}

		public static string text(this UnityWebRequest www)
		{
			// A missing handler or missing text gives an empty string.
			if (www.downloadHandler == null || www.downloadHandler.text == null)
			{
				return string.Empty;
			}
			return www.downloadHandler.text;
		}

		public static bool hasError(WWW www)
		{
			return !string.IsNullOrEmpty(www.error);
		}

		public static bool isFinished(WWW www)
		{
			return www.isDone;
		}

		public static Vector3 ClampY0(this Vector3 v)
		{
			// Drops the height: (1, 2, 3) becomes (1, 0, 3).
			return new Vector3(v.x, 0f, v.z);
		}
	}
}
