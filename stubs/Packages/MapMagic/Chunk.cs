// Stand-in for MapMagic: a terrain tile being generated.
namespace MapMagic
{
    public class Chunk
    {
        public bool stop;
    }
}
