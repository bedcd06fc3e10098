// Stand-in for Terrax: the terrain generator; digging a crater only records it.
using System.Collections.Generic;
using UnityEngine;

namespace Terrax
{
    public class TerraGen : MonoBehaviour
    {
        public static TerraGen s;
        public List<Vector3> craters = new List<Vector3>();

        void Awake() { s = this; }

        public void digCrater(Vector3 pos, float size, float depth) { craters.Add(pos); }
    }
}
