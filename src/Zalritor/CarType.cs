/*
 * Vehicle kinds; Jet changes how BotBrain and the camera drive it.
 */
namespace Zalritor
{
	public enum CarType { Car, Jet }
}
