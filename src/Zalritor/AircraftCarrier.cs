/*
 * Places a jet at the carrier's "spawnPos" child and holds it at that rotation while it is flagged
 * as on the runway. init places the jet and arms the component. For the local client's jet,
 * touching the trigger with its netSphereCol sets isOnRunway. Leaving the trigger clears the flag
 * and disarms the carrier, so re-entering does nothing until init is called again.
 */
using UnityEngine;

namespace Zalritor
{
    public class AircraftCarrier : MonoBehaviour
    {
        public TeamName teamName;

        mgCar           playerCar;
        Rigidbody       rb;
        Rigidbody       playerRB;
        Transform       playerTF;
        Transform       spawnPosTF;

        bool            inited;
        bool            isPlayer;

        void Awake()
        {
            if (teamName == TeamName.none)
                Debug.LogError("Aircraft Carrier requires a TeamName!");
            
            rb          = transform.root.GetComponent<Rigidbody>();
            spawnPosTF  = transform.root.Find("spawnPos");
        }

        public void init(mgCar jet)
        {
            // isPlayer gates only the trigger callbacks. LateUpdate does not check it.
            isPlayer    = jet.player.isClient;
            playerCar   = jet;
            playerRB    = playerCar.rb;
            playerTF    = playerCar.tf;

            playerTF.position = spawnPosTF.position;
            playerTF.rotation = spawnPosTF.rotation;

            inited = true;
        }

        /// <summary>
        /// LateUpdate runs after every Update, so this rotation wins over any rotation set in
        /// Update during the same frame.
        /// </summary>
        void LateUpdate()
        {
            if (!inited)
                return;
            
            if (playerCar.jetParams.isOnRunway)
            {
                playerTF.rotation = spawnPosTF.rotation;
            }
        }

        void OnTriggerStay(Collider col)
        {
            if (!inited || !isPlayer)
                return;

            if (col != playerCar.netSphereCol)
                return;

            playerCar.jetParams.isOnRunway = true;
        }
        void OnTriggerExit(Collider col)
        {
            if (!inited || !isPlayer)
                return;

            if (col != playerCar.netSphereCol)
                return;

            playerCar.jetParams.isOnRunway = false;
            // Clearing inited also stops LateUpdate from touching this jet.
            inited = false;
        }
    }
}
