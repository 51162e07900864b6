/*
 * Wraps the double-based System.Math functions so callers stay in float, casting each result back.
 */
using System;

namespace BelroTo.Sdk.Internals
{
	/// <summary>
	/// Float versions of the System.Math functions, plus angle conversion and clamping.
	/// </summary>
	public static class Mathf
	{
		public const float PI = (float)Math.PI;
		public const float Pi = PI;
		public const float TwoPi = PI * 2f;

		/// <summary>
		/// Radians(180) gives 180 * (PI / 180) = PI. Degrees applies the inverse factor.
		/// </summary>
		public static float Radians(float degrees) { return degrees * (PI / 180f); }
		public static float Degrees(float radians) { return radians * (180f / PI); }

		/// <summary>
		/// The lower bound is tested first, so when min is above max the result is min: Clamp(5,
		/// 10, 0) returns 10.
		/// </summary>
		public static float Clamp(float value, float min, float max) { return value < min ? min : value > max ? max : value; }
		public static int Clamp(int value, int min, int max) { return value < min ? min : value > max ? max : value; }
		public static float Saturate(float value) { return Clamp(value, 0f, 1f); }

		/// <summary>
		/// With a NaN argument the comparison is false and b is returned, so Max(NaN, 1) is 1 but
		/// Max(1, NaN) is NaN. Min behaves the same way.
		/// </summary>
		public static float Max(float a, float b) { return a > b ? a : b; }
		public static int Max(int a, int b) { return a > b ? a : b; }
		public static float Min(float a, float b) { return a < b ? a : b; }
		public static int Min(int a, int b) { return a < b ? a : b; }

		/// <summary>
		/// Math.Round sends halves to the even neighbour, so Round(2.5f) is 2 and Round(3.5f) is 4.
		/// </summary>
		public static float Round(float value) { return (float)Math.Round(value); }
		public static float Floor(float value) { return (float)Math.Floor(value); }
		public static float Ceiling(float value) { return (float)Math.Ceiling(value); }

		public static float Sqrt(float value) { return (float)Math.Sqrt(value); }
		public static float Pow(float value, float power) { return (float)Math.Pow(value, power); }
		public static float Log(float value) { return (float)Math.Log(value); }
		public static float Log(float value, float newBase) { return (float)Math.Log(value, newBase); }

		public static float Sin(float value) { return (float)Math.Sin(value); }
		public static float Cos(float value) { return (float)Math.Cos(value); }
		public static float Tan(float value) { return (float)Math.Tan(value); }
		public static float Acos(float value) { return (float)Math.Acos(value); }
		public static float Atan2(float y, float x) { return (float)Math.Atan2(y, x); }
	}
}
