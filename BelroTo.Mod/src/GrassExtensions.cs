using System;
using System.Collections.Generic;

namespace BelroTo.Mod
{
	static class GrassExtensions
	{
		/// <summary>
		/// This is a Fisher-Yates shuffle done in place. The same rng state always gives the same
		/// order.
		/// </summary>
		public static void Shuffle<T>(this IList<T> list, Random2 rng)
		{
			int n = list.Count;
			while (n > 1)
			{
				n--;
				int k = rng.Next(n + 1);
				T value = list[k];
				list[k] = list[n];
				list[n] = value;
			}
		}

		/// <summary>
		/// Generates a random float between 0 and 1.
		/// </summary>
		public static float NextFloat(this Random rng) => (float)rng.NextDouble();

		/// <summary>
		/// Generates a random float between 0 and max.
		/// </summary>
		public static float NextFloat(this Random rng, float max) => (float)rng.NextDouble() * max;

		/// <summary>
		/// Generates a random float between min and max.
		/// </summary>
		public static float NextFloat(this Random rng, float min, float max) => min + (float)rng.NextDouble() * (max - min);

		/// <summary>
		/// Maps a value linearly from one range to another. For example, 5 in 0..10 maps to 50 in
		/// 0..100. Equal minBefore and maxBefore divides by zero.
		/// </summary>
		public static float Rescale(float value, float minBefore, float maxBefore, float minAfter, float maxAfter)
			=> (value - minBefore) * (maxAfter - minAfter) / (maxBefore - minBefore) + minAfter;

		public static float Sqr(float value) => value * value;
	}
}
