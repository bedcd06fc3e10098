using UnityEngine;

namespace Zalritor
{
	// Vehicle manager on the Game object: damage to unoccupied pick-up vehicles.
	public class CarManager : MonoBehaviour
	{
		public void causeDamage(PlayerEntity entity, float dmg)
		{
			if (entity)
				entity.addHealth(dmg, InjuryCause.Projectile);
		}
	}
}
