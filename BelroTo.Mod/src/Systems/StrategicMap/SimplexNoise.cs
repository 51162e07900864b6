/*
 * Produces repeatable 2-D simplex noise from one shared permutation table that the Seed setter
 * fills. Generate finds the skewed triangle cell around a point, hashes its three corners through
 * that table and adds up each corner's gradient falloff. The static constructor sets seed 0, so
 * Generate works before any seed is chosen. Changing Seed rewrites the table that every later call
 * reads.
 */
namespace Simplex
{
    /// <summary>
    /// 2-D simplex noise. Generate returns a smooth value in [-1, 1]; setting Seed rebuilds the
    /// permutation table, so the same seed always gives the same field.
    /// </summary>
    public static class SimplexNoise
    {
        private static readonly int[][] Gradients =
        {
            new[] { 1, 1 }, new[] { -1, 1 }, new[] { 1, -1 }, new[] { -1, -1 },
            new[] { 1, 0 }, new[] { -1, 0 }, new[] { 0, 1 }, new[] { 0, -1 }
        };

        /// <summary>
        /// Holds two copies of one 256-entry shuffle, so sums like ii + 1 + Perm[jj + 1] (at most
        /// 255 + 1 + 255 = 511) stay in range without masking again.
        /// </summary>
        private static readonly int[] Perm = new int[512];
        private static int _seed;

        static SimplexNoise()
        {
            Seed = 0;
        }

        public static int Seed
        {
            get { return _seed; }
            set
            {
                _seed = value;
                var p = new int[256];
                for (int i = 0; i < 256; i++)
                    p[i] = i;
                var random = new System.Random(value);
                // A Fisher-Yates shuffle driven by System.Random seeded with the value, so equal
                // seeds build equal tables.
                for (int i = 255; i > 0; i--)
                {
                    int j = random.Next(i + 1);
                    int t = p[i];
                    p[i] = p[j];
                    p[j] = t;
                }
                for (int i = 0; i < 512; i++)
                    Perm[i] = p[i & 255];
            }
        }

        public static float Generate(float x, float y)
        {
            const double F2 = 0.36602540378443865; // (sqrt(3) - 1) / 2
            const double G2 = 0.21132486540518713; // (3 - sqrt(3)) / 6

            double s = (x + y) * F2;
            // Skewing by F2 turns the triangle grid into squares, and flooring names the cell. t
            // then unskews the cell origin, so x0, y0 is the offset from the first corner.
            int i = FastFloor(x + s);
            int j = FastFloor(y + s);
            double t = (i + j) * G2;
            double x0 = x - (i - t);
            double y0 = y - (j - t);

            // The cell holds two triangles. With x0 > y0 the middle corner is (1,0), otherwise it
            // is (0,1); for example, x0 = 0.4 and y0 = 0.1 give i1 = 1 and j1 = 0.
            int i1 = x0 > y0 ? 1 : 0;
            int j1 = 1 - i1;

            double x1 = x0 - i1 + G2;
            double y1 = y0 - j1 + G2;
            double x2 = x0 - 1.0 + 2.0 * G2;
            double y2 = y0 - 1.0 + 2.0 * G2;

            int ii = i & 255;
            int jj = j & 255;

            double n = Corner(Perm[ii + Perm[jj]], x0, y0)
                + Corner(Perm[ii + i1 + Perm[jj + j1]], x1, y1)
                + Corner(Perm[ii + 1 + Perm[jj + 1]], x2, y2);

            // 70 scales the sum of the three corners to about [-1, 1]; clamp the rare overshoot.
            double result = 70.0 * n;
            return (float)(result > 1 ? 1 : result < -1 ? -1 : result);
        }

        /// <summary>
        /// Beyond radius sqrt(0.5), t = 0.5 - r² drops below zero and the corner adds nothing.
        /// Inside it, the result is t⁴ times the dot product of the offset with one of the eight
        /// gradients, chosen by the low three hash bits.
        /// </summary>
        private static double Corner(int hash, double x, double y)
        {
            double t = 0.5 - x * x - y * y;
            if (t < 0)
                return 0;
            int[] g = Gradients[hash & 7];
            t *= t;
            return t * t * (g[0] * x + g[1] * y);
        }

        /// <summary>
        /// The cast truncates toward zero, so negative non-integers step down by one: -1.5 casts to
        /// -1 and returns -2.
        /// </summary>
        private static int FastFloor(double v)
        {
            int i = (int)v;
            return v < i ? i - 1 : i;
        }
    }
}
