using System.Text.RegularExpressions;

namespace Zalritor
{
	public static class Badwords
	{
		public static string Clean(string text, string replacement)
		{
			return Regex.Replace(text, Game.badWords, replacement, RegexOptions.IgnoreCase);
		}

		// Removes the bad portions; a nickname that still holds a bad word, or nothing, is rejected ("").
		public static string CleanNickname(string nickname)
		{
			string cleaned = Regex.Replace(nickname, Game.badWordsRemovePortion, string.Empty, RegexOptions.IgnoreCase);
			if (string.IsNullOrWhiteSpace(cleaned) || Regex.IsMatch(cleaned, Game.badWords, RegexOptions.IgnoreCase))
			{
				return string.Empty;
			}
			return cleaned;
		}
	}
}
