/*
 * Why health was lost: self-destruction or a projectile hit.
 */
namespace Zalritor
{
	public enum InjuryCause { Suicide, Projectile }
}
