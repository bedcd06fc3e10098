namespace Zalritor
{
	public class MTAvatar
	{
		// PlayerPrefs key of the avatar config string.
		public static string prefName = "MTAvatarConfig";
	}
}
