/*
 * Team names; none is the first value, so it is the default.
 */
namespace Zalritor
{
	public enum TeamName { none, Blue, Red }
}
