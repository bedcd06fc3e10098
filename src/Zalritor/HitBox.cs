/*
 * Passes a projectile's hit on to the entity owning this collider, scaled by damageCoef.
 */
using UnityEngine;

namespace Zalritor
{
	// Body-part collider ("Blood"): a shot's damage goes to the entity it belongs to.
	public class HitBox : MonoBehaviour
	{
		public float damageCoef = 1;
		[HideInInspector] public PlayerEntity entity;

		public void applyDamage(float damage, mgProjectile projectile)
		{
			// The owning entity is looked up in the parents on first use and kept.
			if (!entity)
				entity = GetComponentInParent<PlayerEntity>();
			if (!entity || !entity.player || projectile == null || !projectile.player || !projectile.pentity)
				return;
			if (!entity.player.isActive || entity.health <= 0)
				return;
			Vector3 relativePos = projectile.transform.position - entity.transform.position;
			// Damage is negated into a health change. For example, damage 20 with damageCoef 2
			// becomes −40.
			projectile.causeDamage(projectile.pentity, entity, -damage * damageCoef, relativePos);
		}
	}
}
