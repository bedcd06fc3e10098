// Stand-in for MapMagic: the editor layout; nothing is drawn.
using UnityEngine;

namespace MapMagic
{
    public class Layout
    {
        public void Par(int height) { }
        public void Field<T>(ref T val, string label, Rect rect, float min, float max) { }
    }
}
