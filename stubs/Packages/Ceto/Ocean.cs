// Stand-in for Ceto: a flat ocean at a fixed level.
using UnityEngine;

namespace Ceto
{
    public class Ocean : MonoBehaviour
    {
        public static Ocean Instance;
        public float level;

        void Awake() { Instance = this; }

        public float QueryWaves(float x, float z) { return level; }
    }
}
