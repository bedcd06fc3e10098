// Stand-in for MapMagic: an integer rect; Max is one past the last cell.
namespace MapMagic
{
    public struct CoordRect
    {
        public Coord offset;
        public Coord size;

        public CoordRect(int x, int z, int sizeX, int sizeZ) { offset = new Coord(x, z); size = new Coord(sizeX, sizeZ); }

        public Coord Min { get { return offset; } }
        public Coord Max { get { return new Coord(offset.x + size.x, offset.z + size.z); } }
    }
}
