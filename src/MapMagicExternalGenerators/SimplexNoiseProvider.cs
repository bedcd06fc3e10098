using System;
using System.Linq;
using UnityEngine;

namespace MapMagicExternalGenerators
{
    /// <summary>
    /// Each lattice corner adds t^4 times a gradient term, where t falls with squared distance, and
    /// corners out of range add nothing.
    /// </summary>
    public class SimplexNoiseProvider : GradientNoiseProvider
    {
        // Simplex noise is a method for constructing an *n*-dimensional noise function 
        // comparable to Perlin noise ("classic" noise) but with fewer directional artifacts
        // and, in higher dimensions, a lower computational overhead.

        // Ken Perlin designed the simplex noise algorithm to address the limitations of 
        // his classic noise function, especially in higher dimensions.

        private static int[][] grad3 = new int[][]
        {
            new int[] {1, 1, 0}, new int[] {-1, 1, 0}, new int[] {1, -1, 0}, new int[] {-1, -1, 0},
            new int[] {1, 0, 1}, new int[] {-1, 0, 1}, new int[] {1, 0, -1}, new int[] {-1, 0, -1},
            new int[] {0, 1, 1}, new int[] {0, -1, 1}, new int[] {0, 1, -1}, new int[] {0, -1, -1}
        };

        public SimplexNoiseProvider(int seed = 0) :
            base(seed)
        {
        }

        /// <summary>
        /// Each of the two neighbouring lattice points adds (1 - d²)^4 times its gradient, so its
        /// pull fades to zero at distance 1.
        /// </summary>
        public override float Generate(float x, float frequency)
        {
            x *= frequency;
            int i0 = Mathf.FloorToInt(x);
            int i1 = i0 + 1;
            float x0 = x - i0;
            float x1 = x0 - 1.0f;

            float t0 = 1.0f - x0 * x0;
            t0 *= t0;
            // The & 0xff mask wraps the lattice index into 0..255, so negative cells and cells
            // past 255 reuse table entries; for example, -1 & 0xff is 255.
            float n0 = t0 * t0 * grad(permutation[i0 & 0xff], x0);

            float t1 = 1.0f - x1 * x1;
            t1 *= t1;
            float n1 = t1 * t1 * grad(permutation[i1 & 0xff], x1);

            // The maximum value of this noise is 8*(3/4)^4 = 2.53125
            // A factor of 0.395 scales to fit exactly within [-1,1]
            return 0.395f * (n0 + n1);
        }

        public override float Generate(float x, float y, float frequency)
        {
            // The input is scaled by frequency first, so frequency 2 fits twice as many cells into
            // each unit.
            x *= frequency;
            y *= frequency;

            float n0, n1, n2; // Noise contributions from the three corners

            // Skew the input space to determine which simplex cell we're in
            float F2 = 0.5f * (Mathf.Sqrt(3.0f) - 1.0f);
            // F2 ≈ 0.366 skews (x,y) onto the triangle lattice and G2 ≈ 0.211 undoes that skew.
            float G2 = (3.0f - Mathf.Sqrt(3.0f)) / 6.0f;

            // Hairy factor for 2D
            var s = (x + y) * F2;

            var i = Mathf.FloorToInt(x + s);
            var j = Mathf.FloorToInt(y + s);
            var t = (i + j) * G2;

            var x0 = i - t;
            var y0 = j - t;

            var dx0 = x - x0;
            var dy0 = y - y0;

            // For the 2D case, the simplex shape is an equilateral triangle.
            // Determine which simplex we are in.
            int i1, j1; // Offsets for second (middle) corner of simplex in (i,j) coords
            // Comparing the two offsets picks which triangle of the skewed square holds the point;
            // equal offsets fall into the upper one.
            if (dx0 > dy0)
            {
                i1 = 1;
                j1 = 0;
            } // lower triangle, XY order: (0,0)->(1,0)->(1,1)
            else
            {
                i1 = 0;
                j1 = 1;
            } // upper triangle, YX order: (0,0)->(0,1)->(1,1)

            // A step of (1,0) or (0,1) in (i,j) means a step of (1-G2, -G2) or (-G2, 1-G2) in (x,y). 
            // a step of (0,1) in (i,j) means a step of (-G2, 1-G2) in (x,y), and 
            // a step of (1,1) in (i,j) means a step of (1-2*G2, 1-2*G2) in (x,y).

            var dx1 = dx0 - i1 + G2; // Offsets for middle corner in (x,y) unskewed coords
            var dy1 = dy0 - j1 + G2;
            var dx2 = dx0 - 1.0f + 2.0f * G2; // Offsets for last corner in (x,y) unskewed coords
            var dy2 = dy0 - 1.0f + 2.0f * G2;

            // Work out the hashed gradient indices of the three simplex corners
            var ii = i & 255;
            var jj = j & 255;
            var gi0 = permutation[ii + permutation[jj]] % 12; // 12 gradient directions.
            int gi1 = permutation[ii + i1 + permutation[jj + j1]] % 12;
            // jj + 1 can reach 256, so permutation must hold more than 256 entries. The % 12 maps
            // each hash onto one of the 12 rows of grad3.
            int gi2 = permutation[ii + 1 + permutation[jj + 1]] % 12;

            // Calculate the contribution from the three corners
            var t0 = 0.5f - dx0 * dx0 - dy0 * dy0;
            // A corner whose squared distance is 0.5 or more adds nothing, which keeps the sum
            // continuous across cell borders.
            if (t0 < 0)
            {
                n0 = 0.0f;
            }
            else
            {
                t0 *= t0;
                n0 = t0 * t0 * dot(grad3[gi0], dx0, dy0);
            }

            var t1 = 0.5f - dx1 * dx1 - dy1 * dy1;
            if (t1 < 0)
            {
                n1 = 0;
            }
            else
            {
                t1 *= t1;
                n1 = t1 * t1 * dot(grad3[gi1], dx1, dy1);
            }

            var t2 = 0.5f - dx2 * dx2 - dy2 * dy2;
            if (t2 < 0)
            {
                n2 = 0;
            }
            else
            {
                t2 *= t2;
                n2 = t2 * t2 * dot(grad3[gi2], dx2, dy2);
            }

            // Add contributions from each corner to get the final noise value.
            // The result is scaled to return values in the interval [-1,1].
            return 60.0f * (n0 + n1 + n2);
        }

        public override float Generate(float x, float y, float z, float frequency)
        {
            // The 3D skew is (sqrt(4) - 1) / 3 = 1/3 and the unskew is (1 - 1/sqrt(4)) / 3 = 1/6.
            const float F3 = 1.0f / 3.0f;
            const float G3 = 1.0f / 6.0f; // Very nice and simple unskew factor, too

            x *= frequency;
            y *= frequency;
            z *= frequency;

            float n0, n1, n2, n3; // Noise contributions from the four corners

            // Skew the input space to determine which simplex cell we're in
            var s = (x + y + z) * F3; // Very nice and simple skew factor for 3D

            var xs = x + s;
            var ys = y + s;
            var zs = z + s;

            var i = Mathf.FloorToInt(xs);
            var j = Mathf.FloorToInt(ys);
            var k = Mathf.FloorToInt(zs);

            var t = (float) (i + j + k) * G3; // Very nice and simple unskew factor, too

            var x0 = i - t; // The x,y,z distances from the cell origin, unskewed.
            var y0 = j - t;
            var z0 = k - t;

            var dx0 = x - x0;
            var dy0 = y - y0;
            var dz0 = z - z0;

            // For the 3D case, the simplex shape is a slightly irregular tetrahedron.
            int i1, j1, k1; // Offsets for second corner of simplex in (i,j,k) coords
            int i2, j2, k2; // Offsets for third corner of simplex in (i,j,k) coords

            // Determine which simplex we are in.
            if (dx0 >= dy0)
            {
                if (dy0 >= dz0)
                {
                    i1 = 1;
                    j1 = 0;
                    k1 = 0;
                    i2 = 1;
                    j2 = 1;
                    k2 = 0;
                } // X Y Z order
                else if (dx0 >= dz0)
                {
                    i1 = 1;
                    j1 = 0;
                    k1 = 0;
                    i2 = 1;
                    j2 = 0;
                    k2 = 1;
                } // X Z Y order
                else
                {
                    i1 = 0;
                    j1 = 0;
                    k1 = 1;
                    i2 = 1;
                    j2 = 0;
                    k2 = 1;
                } // Z X Y order
            }
            else // x0<y0
            {
                if (dy0 < dz0)
                {
                    i1 = 0;
                    j1 = 0;
                    k1 = 1;
                    i2 = 0;
                    j2 = 1;
                    k2 = 1;
                } // Z Y X order
                else if (dx0 < dz0)
                {
                    i1 = 0;
                    j1 = 1;
                    k1 = 0;
                    i2 = 0;
                    j2 = 1;
                    k2 = 1;
                } // Y Z X order
                else
                {
                    i1 = 0;
                    j1 = 1;
                    k1 = 0;
                    i2 = 1;
                    j2 = 1;
                    k2 = 0;
                } // Y X Z order
            }

            // A step of (1,0,0) in (i,j,k) means a step of (1-G3,-G3,-G3) in (x,y,z),
            // a step of (0,1,0) in (i,j,k) means a step of (-G3,1-G3,-G3) in (x,y,z), and
            // a step of (0,0,1) in (i,j,k) means a step of (-G3,-G3,1-G3) in (x,y,z), where
            // G3 = 1/6.

            var dx1 = dx0 - i1 + G3; // Offsets for second corner
            var dy1 = dy0 - j1 + G3;
            var dz1 = dz0 - k1 + G3;

            var dx2 = dx0 - i2 + 2.0f * G3; // Offsets for third corner
            var dy2 = dy0 - j2 + 2.0f * G3;
            var dz2 = dz0 - k2 + 2.0f * G3;

            var dx3 = dx0 - 1.0f + 3.0f * G3; // Offsets for last corner
            var dy3 = dy0 - 1.0f + 3.0f * G3;
            var dz3 = dz0 - 1.0f + 3.0f * G3;

            // Work out the hashed gradient indices of the four simplex corners
            var ii = i & 255;
            var jj = j & 255;
            // kk + 1 can reach 256, so the nested lookups below need a permutation table longer
            // than 256 entries.
            var kk = k & 255;

            // Calculate the contribution from the four corners
            var t0 = 0.60f - dx0 * dx0 - dy0 * dy0 - dz0 * dz0;
            // In 3D the squared influence radius is 0.6, so a corner at squared distance 0.6 or
            // more adds nothing.
            if (t0 < 0)
            {
                n0 = 0.0f;
            }
            else
            {
                t0 *= t0;
                n0 = t0 * t0 * grad(permutation[ii + permutation[jj + permutation[kk]]], dx0, dy0, dz0);
            }

            var t1 = 0.60f - dx1 * dx1 - dy1 * dy1 - dz1 * dz1;
            if (t1 < 0)
            {
                n1 = 0.0f;
            }
            else
            {
                t1 *= t1;
                n1 = t1 * t1 * grad(permutation[ii + i1 + permutation[jj + j1 + permutation[kk + k1]]], dx1, dy1, dz1);
            }

            var t2 = 0.60f - dx2 * dx2 - dy2 * dy2 - dz2 * dz2;
            if (t2 < 0)
            {
                n2 = 0.0f;
            }
            else
            {
                t2 *= t2;
                n2 = t2 * t2 * grad(permutation[ii + i2 + permutation[jj + j2 + permutation[kk + k2]]], dx2, dy2, dz2);
            }

            var t3 = 0.60f - dx3 * dx3 - dy3 * dy3 - dz3 * dz3;
            if (t3 < 0)
            {
                n3 = 0.0f;
            }
            else
            {
                t3 *= t3;
                n3 = t3 * t3 * grad(permutation[ii + 1 + permutation[jj + 1 + permutation[kk + 1]]], dx3, dy3, dz3);
            }

            // Add contributions from each corner to get the final noise value.
            // The result is scaled to return values in the interval [-1,1].
            return 32.0f * (n0 + n1 + n2 + n3);
        }

        private float grad(int hash, float x)
        {
            // The magnitude 1..8 comes from the low three bits and the sign from bit 3. For
            // example, hash 10 gives magnitude 3 with the sign set, so the result is -3 * x.
            var h = hash & 15;
            var grad = 1.0f + (h & 7); // Gradient value 1.0, 2.0, ..., 8.0
            if ((h & 8) != 0)
            {
                grad = -grad; // Set a random sign for the gradient
            }

            return (grad * x); // Multiply the gradient with the distance
        }

        /// <summary>
        /// Returns ±u ± 2v, where u and v are x and y or swapped; for example, h = 5 gives 2x - y.
        /// </summary>
        private float grad(int hash, float x, float y)
        {
            // Convert low 3 bits of hash code
            var h = hash & 7;

            // Into 8 simple gradient directions,
            var u = h < 4 ? x : y;
            var v = h < 4 ? y : x;

            // And compute the dot product with (x,y).
            return ((((h & 1) == 0) ? u : -u) + (((h & 2) == 0) ? 2.0f * v : -2.0f * v));
        }

        /// <summary>
        /// The 16 hash values map to cube-edge directions, and 12 to 15 repeat earlier ones: for
        /// example, h = 12 gives x + y and h = 13 gives z - y.
        /// </summary>
        private float grad(int hash, float x, float y, float z)
        {
            // Convert low 4 bits of hash code into 32 simple
            var h = hash & 15; // gradient directions

            // Gradient directions, and compute dot product.
            var u = h < 8 ? x : y;
            var v = h < 4 ? y : (h == 12 || h == 14 ? x : z);

            return ((((h & 1) == 0) ? u : -u) + (((h & 2) == 0) ? v : -v));
        }

        private float dot(int[] g, float x, float y)
        {
            // Only the first two components of a grad3 row are used here.
            return g[0] * x + g[1] * y;
        }

        private int fastfloor(float x)
        {
            return x > 0 ? (int) x : (int) x - 1;
        }
    }
}
