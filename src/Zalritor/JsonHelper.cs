using System;
using UnityEngine;

namespace Zalritor
{
	public static class JsonHelper
	{
		[Serializable]
		public class Wrapper<T>
		{
			public T[] Items;
		}

		// JsonUtility cannot read a top-level array, so it is wrapped as {"Items": [...]}.
		public static T[] FromJson<T>(string json)
		{
			Wrapper<T> wrapper = JsonUtility.FromJson<Wrapper<T>>("{\"Items\":" + json + "}");
			return wrapper.Items;
		}
	}
}
