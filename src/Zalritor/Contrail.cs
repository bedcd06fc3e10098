/*
 * On each physics step, the trail width multiplier is set to a tenth of the root PlayerEntity's
 * current speed. A speed of 30 gives 3, and a stationary jet gets a zero-width trail.
 */
using UnityEngine;

namespace Zalritor
{
    public class Contrail : MonoBehaviour
    {
        PlayerEntity pentity;
        TrailRenderer trailRenderer;
        // Use this for initialization
        void Start()
        {
            pentity = transform.root.GetComponent<PlayerEntity>();
            trailRenderer = GetComponent<TrailRenderer>();
        }

        void FixedUpdate()
        {
            trailRenderer.widthMultiplier = pentity.curVelocityMag * 0.1f;
        }
    }
}
