/*
 * Names the two arena match kinds: capture the flag and team deathmatch.
 */
namespace Zalritor
{
	public enum ArenaMode { CaptureTheFlag, TeamDeathMatch }
}
