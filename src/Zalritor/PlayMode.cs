namespace Zalritor
{
	/// <summary>
	/// Compare names exactly as written: the lobby member is lowercase.
	/// </summary>
	public enum PlayMode { None, Arena, Race, Defend, lobby }
}
