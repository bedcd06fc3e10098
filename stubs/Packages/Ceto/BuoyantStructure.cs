// Stand-in for Ceto: a floating body's in-water flag.
using UnityEngine;

namespace Ceto
{
    public class BuoyantStructure : MonoBehaviour
    {
        public bool isInWater;
    }
}
