namespace Zalritor
{
	// One slot of the Infotags team list.
	public class Infotag
	{
		public string infoString = string.Empty;
		public bool showFlag;
		public string teamName = string.Empty;
	}
}
