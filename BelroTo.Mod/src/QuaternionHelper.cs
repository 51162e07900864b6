/*
 * Adds spherical linear interpolation between two quaternions as an extension method. It weights
 * both ends by the angle between them and falls back to linear weights when that angle is too
 * small.
 */
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    public static class QuaternionHelper
    {
        public static Quaternion Slerp(this Quaternion start,Quaternion end,float percent, bool bReduceTo360 = true)
        {
            float scale0;
            float scale1;

            // Calc cosine
            bool bSpinLong = false;
            float cosomega = start.Dot(end);

            // A negative dot product is made positive, and the end weight is negated later. The
            // blend then heads toward the negated end, which is the same rotation reached along
            // the shorter arc.
            if (bReduceTo360 && cosomega < 0.0f)
            {
                cosomega = -cosomega;
                bSpinLong = true;
            }

            float omega = MathHelper.SafeAcos(cosomega);

            // Do linear interpolation if angle too close
            float sinomega = Mathf.Sin(omega);
            // Near a zero angle the sine divisor is tiny, so linear weights replace the division.
            // With omega at 90 degrees and percent 0.5, both weights are sin 45°, about 0.707.
            if (sinomega > 0.005f)
            {
                scale0 = Mathf.Sin((1.0f - percent) * omega) / sinomega;
                scale1 = Mathf.Sin(percent * omega) / sinomega;
            }
            else
            {
                scale0 = 1f - percent;
                scale1 = percent;
            }

            if (bSpinLong)
            {
                scale1 = -scale1;
            }

            return start * scale0 + end * scale1;
        }
    }
}
