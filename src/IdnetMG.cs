/*
 * Declares an empty MonoBehaviour component with no fields or behaviour.
 */
using UnityEngine;

using Zalritor;

public class IdnetMG : MonoBehaviour {

}
