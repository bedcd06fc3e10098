// Stand-in for MapMagic: an integer map coordinate.
namespace MapMagic
{
    public struct Coord
    {
        public int x;
        public int z;

        public Coord(int x, int z) { this.x = x; this.z = z; }
    }
}
