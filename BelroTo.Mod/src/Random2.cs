/*
 * Produces repeatable pseudo-random ints, floats, bools and vectors from a linear congruential
 * generator whose state is seedHash; each Next overload advances it once by state*a+c mod 2^31.
 */
using System;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    public class Random2
    {
        public int seedHash;
        const long a = 1664525;
        const long c = 1013904223;
        const long m = 2147483648;
        public Random2(int seed)
        {
            // Math.Abs keeps the state non-negative, so later steps stay in [0, 2^31).
            seedHash = Math.Abs(192837463 ^ seed);
        }

        /// <summary>
        /// Steps each XORed coordinate once and combines the results, so equal (x, y) pairs give
        /// equal streams; Seed(x, y) yields the same state.
        /// </summary>
        public Random2(int x, int y)
        {
            seedHash = 192837463 ^ x;
            int a = Next();
            seedHash = 192837463 ^ y;
            int b = Next();
            seedHash = Math.Abs(192837463 ^ (a ^ b));
        }

        public int Next()
        {
            // Because a is long, the multiply runs in 64 bits and cannot overflow before the
            // modulo.
            seedHash = ((int)((seedHash * a + c) % m));
            return seedHash;
        }

        public int Next(int max)
        {
            seedHash = ((int)((seedHash * a + c) % m));
            return seedHash % max;
            
        }

        public int Next(int min, int max)
        {
            seedHash = ((int)((seedHash * a + c) % m));
            // For min 5 and max 10, this is state % 5 + 5, giving 5 to 9.
            return seedHash % (max - min) + min;
        }

        public float NextFloat()
        {
            seedHash = ((int)((seedHash * a + c) % m));
            // Dividing by 2^31 maps a non-negative state into [0, 1).
            return seedHash / (int.MaxValue + 1.0f);
        }

        internal float NextFloat(float min, float max)
        {
            return NextFloat() * (max - min) + min;
        }

        public void Seed(int s)
        {
            seedHash = Math.Abs(192837463 ^ s);
        }

        public void Seed(int x, int y)
        {
            seedHash = Math.Abs((int)(192837463 ^ ((((192837463 ^ x) * a + c) % m) ^ ((((192837463 ^ y) * a + c)) % m))));
        }

        public bool NextBool()
        {
            return Next(2) == 0;
        }

        public Vector2 NextVector2(Vector2 min, Vector2 max)
        {
            return new Vector2(NextFloat(min.X, max.X), NextFloat(min.Y, max.Y));
        }
    }
}
