// Stand-in for MapMagic: the terrain object's settings the generators read.
namespace MapMagic
{
    public class MapMagic
    {
        public static MapMagic instance;
        public float terrainHeight = 200;
    }
}
