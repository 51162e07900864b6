/*
 * Static numeric helpers for the mod: random floats, rounding and clamping, integer powers,
 * packing floats into a fixed number of bits and back, grid ray traversal, curve interpolation and
 * angle arithmetic in degrees and radians. Most methods stand alone, but some chain: RadianLerp
 * relies on NormalizeRadians, FlipDegree on DegreeClean, both GetTransformAngle and the two-point
 * GetAngle end in GetAngle(Vector2), and the Vector2Int Clamp reuses the int Clamp. The static
 * GetRandomNumber overloads share one private Random instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Sdk;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    public static class MathHelper
    {
		public static float Rad30Degrees = Mathf.Radians(30);
		public static float Rad45Degrees = Mathf.Radians(45);
		public static float Rad60Degrees = Mathf.Radians(60);
		public static float Rad90Degrees = Mathf.Radians(90);
		public static float Rad180Degrees = Mathf.Radians(180);

		/// <summary>
		/// 57.2958 approximates 180/π and 0.017453287 approximates π/180, so multiplying by these
		/// converts between degrees and radians.
		/// </summary>
		public static float RadToDeg = 57.2958f;
		public static float DegToRad = 0.017453287f;

		/// <summary>
		/// Shared by the static GetRandomNumber overloads; the extension overload uses the caller's
		/// own Random instead.
		/// </summary>
		static readonly Random _random = new Random();
		/// <summary>
		/// Maps NextDouble's [0, 1) onto [minimum, maximum), e.g. 0.25 with 2 and 6 gives 0.25 * 4
		/// + 2 = 3.
		/// </summary>
		public static float GetRandomNumber(this Random random, float minimum, float maximum)
		{
			return (float)random.NextDouble() * (maximum - minimum) + minimum;
		}
		public static float GetRandomNumber(float maximum)
		{
			return (float)_random.NextDouble() * maximum;
		}
		public static float GetRandomNumber(float minimum, float maximum)
		{
			return (float)_random.NextDouble() * (maximum - minimum) + minimum;
		}
		public static int GetRandomNumber(int maximum)
		{
			// Random.Next excludes its bound, so the result runs from 0 to maximum - 1.
			return _random.Next(maximum);
		}
		public static int Round(this float num)
		{
			// Rounds half away from zero: 2.5 gives 3 and -2.5 gives -3, while 0 takes the second
			// branch and truncates -0.5 to 0.
			return (num > 0) ? (int)(num + 0.5) : (int)(num - 0.5);
		}
		public static float SafeAcos(float val)
	    {
	        // Inputs just outside [-1, 1] from float error would make Math.Acos return NaN, so
	        // they are pinned to the angles for -1 and 1.
	        if (val < -1f)
	        {
	            return Mathf.PI;
	        }
	        if (val >= 1f)
	        {
	            return 0f;
	        }
	        return (float)Math.Acos(val);
	    }
	    /* A Fast Voxel Traversal Algorithm for Ray Tracing
	     */
	    public static IEnumerable<Vector2Int> Raytrace(Vector2 start, Vector2 end)
	    {
			// Lazily yields every integer cell the segment crosses, in order from the start cell
			// to the end cell.
			float x1 = start.X;
			float x2 = end.X;
			float y1 = start.Y;
			float y2 = end.Y;
			double dx = Math.Abs(x2 - x1);
			double dy = Math.Abs(y2 - y1);

			int x = (int)Math.Floor(x1);
			int y = (int)Math.Floor(y1);

			// t is the parameter along the segment from 0 to 1; these are the t steps per whole
			// cell on each axis, and a zero delta gives positive infinity so that axis never wins
			// the comparison below.
			double dt_dx = 1.0 / dx;
			double dt_dy = 1.0 / dy;

			// One for the start cell plus each grid line crossed on either axis, e.g. (0.5, 0.5)
			// to (2.5, 1.5) gives 1 + 2 + 1 = 4 cells.
			int n = 1;

			double t_next_horizontal;
			int x_inc;

			if (dx == 0) {
				x_inc = 0;
				t_next_horizontal = dt_dx; // infinity
			}
			else if (x2 > x1) {
				x_inc = 1;
				n += (int)Math.Floor(x2) - x;
				// t at which the first vertical grid line is reached, e.g. x1 = 0.5 and dx = 2
				// give (1 - 0.5) * 0.5 = 0.25.
				t_next_horizontal = (Math.Floor(x1) + 1 - x1) * dt_dx;
			} else {
				x_inc = -1;
				n += x - (int)Math.Floor(x2);
				t_next_horizontal = (x1 - Math.Floor(x1)) * dt_dx;
			}

			double t_next_vertical;
			int y_inc;

			if (dy == 0) {
				y_inc = 0;
				t_next_vertical = dt_dy; // infinity
			}
			else if (y2 > y1) {
				y_inc = 1;
				n += (int)Math.Floor(y2) - y;
				t_next_vertical = (Math.Floor(y1) + 1 - y1) * dt_dy;
			} else {
				y_inc = -1;
				n += y - (int)Math.Floor(y2);
				t_next_vertical = (y1 - Math.Floor(y1)) * dt_dy;
			}

			for (; n > 0; --n)
			{
				yield return new Vector2Int(x, y);

				// The axis whose next line comes first is stepped; ties step x. Tracing the
				// example above yields (0,0), (1,0), (1,1), (2,1).
				if (t_next_vertical < t_next_horizontal) {
					y += y_inc;
					t_next_vertical += dt_dy;
				} else {
					x += x_inc;
					t_next_horizontal += dt_dx;
				}
			}
		}
    	public static float CalcLinearPercentage(float startPoint, float endPoint, float progress,
	                                            float minValue, float maxValue)
	    {
	        // Maps progress from [startPoint, endPoint] onto [minValue, maxValue], e.g. 5 in 0..10
	        // with 100..200 gives 150; progress outside the range extrapolates, and equal start
	        // and end points divide by zero.
	        float interPercentage = (progress - startPoint) / (endPoint - startPoint);
	        var ptMin = new Vector2(startPoint, minValue);
	        var ptMax = new Vector2(endPoint, maxValue);

	        Vector2 ptMid = ptMin * (1 - interPercentage) + ptMax * interPercentage;
	        return ptMid.Y;
	    }
	    public static float CalcQuadraticBezier(float startPoint, float endPoint, float progress,
	                                float minValue, float maxValue, float controlPointX, float controlPointY)
	    {
	        // Evaluates (1-t)²·P0 + 2t(1-t)·C + t²·P2 and keeps Y, so controlPointX has no effect
	        // on the result, e.g. t = 0.5, both ends 0 and controlPointY 10 give 5.
	        float interPercentage = (progress - startPoint) / (endPoint - startPoint);
	        var ptMin = new Vector2(startPoint, minValue);
	        var ptMax = new Vector2(endPoint, maxValue);
	        var ptControl = new Vector2(controlPointX, controlPointY);

	        return (ptMin * Mathf.Pow(1 - interPercentage, 2)
	                    + ptControl * interPercentage * (2f * (1 - interPercentage))
	                    + ptMax * Mathf.Pow(interPercentage, 2)).Y;
	    }

		internal static double Clamp(this double r, double min, double max)
		{
			// Max is applied before Min, so if min exceeds max the result is max.
			return Math.Min(Math.Max(r, min), max);
		}
		internal static float Clamp(this float r, float min, float max)
		{
			return Math.Min(Math.Max(r, min), max);
		}
		internal static int Clamp(this int r, int min, int max)
		{
			return Math.Min(Math.Max(r, min), max);
		}
		internal static Vector2Int Clamp(this Vector2Int r, Vector2Int min, Vector2Int max)
		{
			return new Vector2Int(Clamp(r.X, min.X, max.X), Clamp(r.Y, min.Y, max.Y));
		}
		/// <summary>
		/// Returns a new array and leaves the input unchanged.
		/// </summary>
		internal static float[] Clamp(this float[] r, float min, float max)
		{
			var ret = new float[r.Length];
			for (var i = 0; i < r.Length; i++)
			{
				ret[i] = Mathf.Clamp(r[i], min, max);
			}
			return ret;
		}

		public static bool IsPowerOfTwo(this int x)
		{
			// Also returns true for 0, since 0 & -1 is 0.
			return (x & (x - 1)) == 0;
		}
		public static int Pow(this int x, uint pow)
		{
			// Exponentiation by squaring over the bits of pow, e.g. 3^5 with pow 101b: ret 3, x 9,
			// then x 81, then ret 243. Overflow wraps unless checked arithmetic is enabled.
			int ret = 1;
			while (pow != 0)
			{
				if ((pow & 1) == 1)
					ret *= x;
				x *= x;
				pow >>= 1;
			}
			return ret;
		}
		internal static uint FloatToBitsPercentage(float value, int bits, float min, float max)
		{
			float r = max - min;
			// Scales value from [min, max] to an integer in 0..2^bits - 1, e.g. 0.5 in 0..1 with 8
			// bits gives 127.5, which Math.Round's default to-even rule turns into 128.
			return (uint)Math.Round(((value - min) / r) * ((1 << bits) - 1), 0);
		}
		internal static float FloatFromBitsPercentage(uint value, int bits, float min, float max)
		{
			// Inverse of FloatToBitsPercentage up to quantization: 128 with 8 bits over 0..1 gives
			// 128 / 255 ≈ 0.502.
			float percentage = (float)value / ((1 << bits) - 1);
			float r = max - min;
			return (r * percentage) + min;
		}
		internal static long MaxByteValue(int p)
		{
			// The largest value p bits hold, e.g. p = 4 gives 0xF.
			return (1L << p) - 1;
		}
		/// <summary>
		/// Takes up to curAmount from the budget held in maxAmount, lowers the budget by what was
		/// taken and returns it, e.g. 5 from 3 returns 3 and leaves 0, while 2 from 3 returns 2 and
		/// leaves 1.
		/// </summary>
		internal static int IterativeSubtraction(int curAmount, ref int maxAmount)
		{
			if (maxAmount <= 0)
				return 0;

			if (curAmount > maxAmount)
			{
                curAmount = maxAmount;
                maxAmount = 0;
				return curAmount;
			}
			maxAmount = maxAmount - curAmount;
			return curAmount;
		}
		internal static IEnumerable<int> SplitNumber(int quantity, int p)
		{
			if (quantity <= 0)
				yield break;
			// Yields full chunks of p and then the remainder, e.g. 10 with p 4 gives 4, 4, 2; a
			// zero remainder is skipped, and p = 0 throws DivideByZeroException.
			for (int i = quantity / p; i >= 0; i--)
			{
				int k = i == 0 ? quantity % p : p;
				if (k != 0)
					yield return k;
			}
		}
		internal static bool QuaternionsEqual(Quaternion x, Quaternion y, float e = 0.0001f)
		{
			// Compares components directly within e, so q and -q, which describe the same
			// rotation, compare unequal.
			return Math.Abs(x.X - y.X) < e && Math.Abs(x.W - y.W) < e && Math.Abs(x.Y - y.Y) < e && Math.Abs(x.Z - y.Z) < e;
		}
		internal static bool VectorsEqual(Vector3 x, Vector3 y, float e = 0.0001f)
		{
			return Math.Abs(x.X - y.X) < e && Math.Abs(x.Y - y.Y) < e && Math.Abs(x.Z - y.Z) < e;
		}
		/// <summary>
		/// Gets the angle between the position and the point respecting it's rotation.
		/// </summary>
		/// <param name="position">transform</param>
		/// <param name="point">Point.</param>
		/// <returns></returns>
		public static float GetTransformAngle(Transform position, Vector3 point)
        {
			// Z of the local position is dropped, so only the X/Y plane contributes to the angle.
			Vector3 a = position.LocalPos(point);
            return GetAngle(new Vector2(a.X, a.Y));
		}
		/// <summary>
		/// Gets the angle between two points.
		/// </summary>
		/// <returns>Gets the angle between the positions using the standard formula.</returns>
		/// <param name="direction">Position 1.</param>
		/// <param name="direction2">Position 2.</param>
		public static float GetAngle(Vector2 direction, Vector2 direction2)
        {
            // The Y difference goes in the X slot and the X difference in the Y slot of the vector
            // handed on.
            return GetAngle(new Vector2(direction2.Y - direction.Y, direction2.X - direction.X));
        }
        
        public static float GetAngle(Vector2 point)
        {
            // Atan2 is moved into [0, 2π) and then turned a quarter circle, e.g. (1, 0) gives 0 +
            // π/2 = π/2 and (-1, 0) gives 3π/2.
            float angle = Mathf.Atan2(point.Y, point.X);
            if (angle < 0)
            {
                angle += Mathf.PI * 2;
            }

            angle += Mathf.PI / 2;
            if (angle > Mathf.PI * 2)
            {
                angle -= Mathf.PI * 2;
            }
            
            return angle;
        }
        public static Vector2 RadialPosition(float degrees, float x_distance, float y_distance)
		{
			return Vector2.FromPolar(Mathf.Radians(degrees), new Vector2(x_distance, y_distance));
		}

		public static Vector3 RadialPosition(Vector3 center, float degrees, float distance)
		{
			// The planar offset gets Z = 0, so the result keeps center's Z.
			return center + new Vector3(RadialPosition(degrees, distance, distance), 0);
		}
        // This method cleans up the degrees, by making sure it's in a 0-360 degree range
        public static float DegreeClean(float degrees)
        {
            // Only one 360 is added or removed, so 725 gives 365 and -400 gives -40.
            if (degrees >= 360)
            {
                degrees -= 360;
            }
            else if (degrees < 0)
            {
                degrees += 360;
            }

            return degrees;
        }

        // This method flips the degree over a given internal
        public static float FlipDegree(float degrees, float mirrorDegree)
        {
            // Reflects across mirrorDegree as 2m - d, e.g. 30 across 90 gives 150.
            return DegreeClean(mirrorDegree - degrees + mirrorDegree);
        }

        /// <summary>
        /// This method averages 2 degrees (EXPERIMENTAL)
        /// Source: http://stackoverflow.com/questions/491738/how-do-you-calculate-the-average-of-a-set-of-circular-data
        /// </summary>
        public static float DegreeAverage(float a, float b) // in degrees
        {
           // For 350 and 10 the difference is 340, so the result is 180 + 180 = 360, which is not
           // brought back into 0..360; exact opposites return 0.
           var diff = Math.Abs(a - b);
           if (diff < 180f)
              return ((a + b) / 2);
           else if (diff == 180f)
              return 0;
           else
              return (((a + b) / 2) + 180);
		}
		/// <summary>
		/// This method averages 2 radians(EXPERIMENTAL)
		/// Source: http://stackoverflow.com/questions/491738/how-do-you-calculate-the-average-of-a-set-of-circular-data
		/// </summary>
		public static float RadianAverage(float a, float b)
		{
			// Same scheme as DegreeAverage in radians, with π as the split point; results can
			// likewise exceed 2π.
			var diff = Math.Abs(a - b);
			if (diff < Math.PI)
				return ((a + b) / 2);
			else if (diff == Math.PI)
				return 0;
			else
				return (((a + b) / 2) + Mathf.PI);
		}

		public static float RadianLerp(float a, float b, float percentage)
        {
			// Interpolates along the shorter arc, e.g. a = 0.1 and b = 2π - 0.1 give a difference
			// of -0.2 and a midpoint of 0; the result itself is not wrapped.
			return a + percentage * NormalizeRadians(b - a);
		}

        static float NormalizeRadians(float angle)
        {
			float fullCircle = Mathf.PI * 2;
			// C# % keeps the dividend's sign, so the second step moves the value into [0, 2π)
			// before the result is shifted into (-π, π].
			angle = angle % fullCircle;
			angle = (angle + fullCircle) % fullCircle;
			if (angle > Math.PI)
				angle -= fullCircle;
			return angle;
		}

        /// <summary>
        /// Degree version of NormalizeRadians, e.g. 270 gives -90.
        /// </summary>
        static float NormalizeDegrees(float angle)
        {
            angle = angle % 360;
			angle = (angle + 360) % 360;
			if (angle > 180)
				angle -= 360;
            return angle;
		}
        
		/// <summary>
		///Find the difference between two angles in a range of 0 to 180
		/// </summary>
		/// <param name="angle">angle 1</param>
		/// <param name="targetAngle">angle 2</param>
		public static float DifferenceBetweenDegrees(double angle, double targetAngle)
		{
			// The absolute difference is folded past 180, e.g. 350 and 10 give 340 and then 20.
			var difference = (float)System.Math.Abs(angle - targetAngle) % 360;
			if (difference > 180)
				difference = 360 - difference;
			return difference;
		}

		public static float SigmoidPercentage(float percentage, int sigmoid)
		{
			// Logistic curve over percentage scaled to [-sigmoid, sigmoid], rescaled so 0 maps to
			// 0, 0.5 to 0.5 and 1 to 1; a larger sigmoid steepens the middle, and sigmoid 0 makes
			// a equal b so the division yields NaN.
			percentage = (float)(1 / (1 + Math.Pow(Math.E, -((percentage * 2 * sigmoid - sigmoid)))));
			float a = (float)(1 / (1 + Math.Pow(Math.E, -((2 * sigmoid - sigmoid)))));
			float b = 1 - a;
			percentage = (percentage - b) / (a - b);
			return percentage;
		}
        
        public static Vector2 LerpDegrees(float start, float end)
        {
            // Returns the tangent of each angle as X and Y; no interpolation takes place.
            return new Vector2(
                Mathf.Tan(Mathf.Radians(start)),
                Mathf.Tan(Mathf.Radians(end))
            );
        }
		/// <summary>
		/// Interpolate from <param name="start"/> to <param name="end"/> by <param name="percentage"/>.
		/// </summary>
		public static float Lerp(this float start, float end, float percentage)
		{
			// Percentages outside 0..1 extrapolate past start or end.
			return (end - start) * percentage + start;
		}
		public static void NormalizeToSum(this List<int> list, int max)
		{
			// The division by max cancels, so each entry becomes x * max / Σx; truncation can
			// leave the sum short, e.g. [1, 1, 1] with max 10 becomes [3, 3, 3].
			List<float> ratios = list.Select(x => (float)x / max).ToList();
			float sum = ratios.Sum();
			for (int i = 0; i < list.Count; i++)
			{
				list[i] = (int)(ratios[i] * max / sum);
			}
		}
		public static bool AlmostEquals(this float f1, float f2, float precision = 0.00001f)
        {
            // The tolerance is inclusive, so a difference equal to precision counts as equal.
            return Math.Abs(f1 - f2) <= precision;
        }
    }
}
