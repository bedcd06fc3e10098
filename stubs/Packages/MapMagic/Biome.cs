// Stand-in for MapMagic: a biome (no data here).
namespace MapMagic
{
    public class Biome
    {
    }
}
