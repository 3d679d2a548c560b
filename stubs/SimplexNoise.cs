// Stand-in for the outside SimplexNoise library (namespace SimplexNoise, static class Noise): a small
// 3D simplex noise of its own, written from the algorithm's description. Only what the game calls.
using System;

namespace SimplexNoise
{
    public static class Noise
    {
        const float F3 = 1f / 3f;   // skews (x, y, z) onto the grid of simplices
        const float G3 = 1f / 6f;   // and back

        // The 12 directions to the midpoints of a cube's edges.
        static readonly int[,] sGradients =
        {
            { 1, 1, 0 }, { -1, 1, 0 }, { 1, -1, 0 }, { -1, -1, 0 },
            { 1, 0, 1 }, { -1, 0, 1 }, { 1, 0, -1 }, { -1, 0, -1 },
            { 0, 1, 1 }, { 0, -1, 1 }, { 0, 1, -1 }, { 0, -1, -1 },
        };

        // A fixed shuffle of 0..255, repeated once so lookups of index + 255 need no wrap.
        static readonly byte[] sPerm = BuildPermutation();

        static byte[] BuildPermutation()
        {
            byte[] perm = new byte[512];
            for (int i = 0; i < 256; i++)
                perm[i] = (byte)i;

            uint state = 0x2545F491u;
            for (int i = 255; i > 0; i--)
            {
                state = state * 1664525u + 1013904223u;
                int j = (int)((state >> 8) % (uint)(i + 1));
                byte swap = perm[i];
                perm[i] = perm[j];
                perm[j] = swap;
            }
            Array.Copy(perm, 0, perm, 256, 256);
            return perm;
        }

        /// <summary>
        /// Smooth noise at (x, y, z), roughly in -1..1; nearby points give nearby values.
        /// </summary>
        public static float Generate(float x, float y, float z)
        {
            // Which skewed cell holds the point, and the point's offset from the cell's first corner.
            float s = (x + y + z) * F3;
            int i = FastFloor(x + s);
            int j = FastFloor(y + s);
            int k = FastFloor(z + s);
            float t = (i + j + k) * G3;
            float x0 = x - (i - t);
            float y0 = y - (j - t);
            float z0 = z - (k - t);

            // The cell splits into six tetrahedra; the order of the offsets picks the one holding
            // the point, given as the steps to its second and third corners.
            int i1, j1, k1, i2, j2, k2;
            if (x0 >= y0)
            {
                if (y0 >= z0)      { i1 = 1; j1 = 0; k1 = 0; i2 = 1; j2 = 1; k2 = 0; }
                else if (x0 >= z0) { i1 = 1; j1 = 0; k1 = 0; i2 = 1; j2 = 0; k2 = 1; }
                else               { i1 = 0; j1 = 0; k1 = 1; i2 = 1; j2 = 0; k2 = 1; }
            }
            else
            {
                if (y0 < z0)       { i1 = 0; j1 = 0; k1 = 1; i2 = 0; j2 = 1; k2 = 1; }
                else if (x0 < z0)  { i1 = 0; j1 = 1; k1 = 0; i2 = 0; j2 = 1; k2 = 1; }
                else               { i1 = 0; j1 = 1; k1 = 0; i2 = 1; j2 = 1; k2 = 0; }
            }

            int ii = i & 255;
            int jj = j & 255;
            int kk = k & 255;

            float n = Corner(ii, jj, kk, x0, y0, z0)
                + Corner(ii + i1, jj + j1, kk + k1, x0 - i1 + G3, y0 - j1 + G3, z0 - k1 + G3)
                + Corner(ii + i2, jj + j2, kk + k2, x0 - i2 + 2f * G3, y0 - j2 + 2f * G3, z0 - k2 + 2f * G3)
                + Corner(ii + 1, jj + 1, kk + 1, x0 - 1f + 3f * G3, y0 - 1f + 3f * G3, z0 - 1f + 3f * G3);

            // The summed corners peak a little above 1/32; scaling brings them to about -1..1.
            return 32f * n;
        }

        // One corner's share: its hashed gradient dotted with the offset, faded out by distance.
        static float Corner(int i, int j, int k, float x, float y, float z)
        {
            float t = 0.6f - x * x - y * y - z * z;
            if (t < 0f)
                return 0f;

            int g = sPerm[i + sPerm[j + sPerm[k]]] % 12;
            t *= t;
            return t * t * (sGradients[g, 0] * x + sGradients[g, 1] * y + sGradients[g, 2] * z);
        }

        static int FastFloor(float v)
        {
            int i = (int)v;
            return v < i ? i - 1 : i;
        }
    }
}
