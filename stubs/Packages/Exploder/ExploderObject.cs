// Stand-in for Exploder: "exploding" an object only hides it.
using UnityEngine;

namespace Exploder
{
    public class ExploderObject : MonoBehaviour
    {
        public float Force = 30;

        public void ExplodeObject(GameObject obj) { obj.SetActive(false); }
    }
}
