// Stand-in for MapMagic: a float map over a rect, indexed by absolute coordinates.
namespace MapMagic
{
    public class Matrix
    {
        public CoordRect rect;
        public float[] array;

        public Matrix(CoordRect rect)
        {
            this.rect = rect;
            array = new float[rect.size.x * rect.size.z];
        }

        public float this[int x, int z]
        {
            get { return array[(z - rect.offset.z) * rect.size.x + x - rect.offset.x]; }
            set { array[(z - rect.offset.z) * rect.size.x + x - rect.offset.x] = value; }
        }
    }
}
