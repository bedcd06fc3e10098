/*
 * Sound kinds; HitBlast is the only value.
 */
namespace Zalritor
{
	public enum SoundType { HitBlast }
}
