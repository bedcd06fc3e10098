namespace MapMagicExternalGenerators
{
    /// <summary>
    /// 3x3 convolution over a MapMagic matrix; kernels are [z, x], cells past the rect edge
    /// repeat the edge.
    /// </summary>
    public static class ImageEdgeDetection
    {
        public static float[,] SobelFilterHorizontal = { { -1, 0, 1 }, { -2, 0, 2 }, { -1, 0, 1 } };
        public static float[,] SobelFilterVertical = { { -1, -2, -1 }, { 0, 0, 0 }, { 1, 2, 1 } };

        public static float convolution(MapMagic.Matrix matrix, int x, int z, float[,] filter)
        {
            MapMagic.Coord min = matrix.rect.Min;
            MapMagic.Coord max = matrix.rect.Max;
            float sum = 0;
            for (int j = -1; j <= 1; j++)
            {
                for (int i = -1; i <= 1; i++)
                {
                    int px = System.Math.Clamp(x + i, min.x, max.x - 1);
                    int pz = System.Math.Clamp(z + j, min.z, max.z - 1);
                    sum += filter[j + 1, i + 1] * matrix[px, pz];
                }
            }
            return sum;
        }
    }
}
