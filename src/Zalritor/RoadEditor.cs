/*
 * Holds one static flag, isActive, that is read without any instance.
 */
namespace Zalritor
{
	public class RoadEditor
	{
		public static bool isActive;
	}
}
