using System.Globalization;
using UnityEngine;

namespace Zalritor
{
	public class CountryDetection : MonoBehaviour
	{
		// Stores the machine's region as "CountryCode" (read by phpLogin after login) when none is saved yet.
		private void Awake()
		{
			if (PlayerPrefs.GetString("CountryCode").Trim().Length == 2)
			{
				return;
			}
			string code = RegionInfo.CurrentRegion.TwoLetterISORegionName.ToUpperInvariant();
			if (code.Length == 2 && code != "IV")
			{
				PlayerPrefs.SetString("CountryCode", code);
			}
		}

		// Flag sprite for a two-letter country code; null when there is none.
		public Sprite LoadFlagSprite(string countryCode)
		{
			if (string.IsNullOrEmpty(countryCode))
			{
				return null;
			}
			return Resources.Load("Flags/" + countryCode.Trim().ToUpperInvariant()) as Sprite;
		}
	}
}
