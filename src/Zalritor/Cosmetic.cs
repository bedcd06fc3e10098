/*
 * In the garage, passes its typeName to the main menu as the car name.
 */
using UnityEngine;

namespace Zalritor {


    public class Cosmetic : MonoBehaviour {

        public string typeName = string.Empty;


        void Start() {
            if (Game.s.isInGarage) {
                (FindObjectOfType(typeof(MainMenu)) as MainMenu).carName = typeName;
            }
        }



    }

}
