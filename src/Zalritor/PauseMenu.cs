namespace Zalritor
{
	public class PauseMenu
	{
		/// <summary>
		/// Static, so it is shared by every scene and caller.
		/// </summary>
		public static bool isVisible;
	}
}
