namespace MapMagicExternalGenerators
{
    /// <summary>
    /// Base of gradient noises: a seeded permutation of 0..255, stored twice so that sums of two
    /// lookups can index it without wrapping.
    /// </summary>
    public abstract class GradientNoiseProvider
    {
        protected int[] permutation;

        protected GradientNoiseProvider(int seed)
        {
            System.Random random = new System.Random(seed);
            int[] p = new int[256];
            for (int i = 0; i < 256; i++) p[i] = i;
            for (int i = 255; i > 0; i--)
            {
                int j = random.Next(i + 1);
                int t = p[i]; p[i] = p[j]; p[j] = t;
            }

            permutation = new int[512];
            for (int i = 0; i < 512; i++) permutation[i] = p[i & 255];
        }

        public abstract float Generate(float x, float frequency);

        public abstract float Generate(float x, float y, float frequency);

        public abstract float Generate(float x, float y, float z, float frequency);
    }
}
