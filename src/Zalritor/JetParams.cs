/*
 * Holds per-jet tuning values and runway state that other components read. At start, the local
 * client's jet is flagged as on the runway unless play mode is the lobby. Its trails also get a
 * 0.3-second lifetime. explode clears every trail, so no streak from before the explosion stays on
 * screen.
 */
using UnityEngine;

namespace Zalritor
{
    public class JetParams : MonoBehaviour
    {
        public bool cockpitEnabled = true;

        [HideInInspector]
        public AircraftCarrier aircraftCarrier;

        public Vector2      mouseSensitivity  = new Vector2(0.2f, 0.2f);

        public Vector2 bankingClamp = new Vector2(70, 50);
        public bool useWorldY = true;

        public float jetRotSpeed = 2.5f;
        public float rotSpeedToVelCoef = 1.0f;

        public float jetBankXCoef = 0.02f;
        public float jetBankZCoef = 0.02f;



        public float jetThrottleRate = 0.5f;
        public float jetLiftCoef = 2.0f;
        public float lift = 0.002f;
        public float groundedLiftCoef = 300.0f;

        public float underwaterFrict = 0.95f;
        public float underwaterSteerFrict = 0.5f;

        public float aerodynamicEffect = 0.02f;


        /// <summary>
        /// AircraftCarrier's trigger callbacks write this flag. Its LateUpdate reads the flag to
        /// hold the jet at the spawn rotation.
        /// </summary>
        public bool isOnRunway;
        [HideInInspector]
        public float timeSinceRunway;
        public bool autoTurboOnRunway = true;

        [HideInInspector]
        public Quaternion exitRunwayRot;

        public TrailRenderer[] trailRenderers;

        public float wheelDmgThresh = 0.5f;
        public float wheelDmgCoef = 0.5f;

        void Start()
        {
            mgCar jet = transform.root.GetComponent<mgCar>();
            // The null check on player comes before isClient, so a jet with no player skips both
            // setups.
            if (jet.player != null && jet.player.isClient &&
                Game.playMode != PlayMode.lobby)
            {
                isOnRunway = true;
            }
            // The array is null-checked before it is iterated, both here and in explode.
            if (jet.player != null  &&  trailRenderers != null  && jet.player.isClient)
            {
                foreach (var r in trailRenderers)
                    r.time = 0.3f;
            }
        }



        public void explode()
        {
            if (trailRenderers != null)
            {
                foreach (var r in trailRenderers)
                    r.Clear();
            }
        }
    }
}
