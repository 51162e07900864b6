/*
 * Holds four float splat channel weights plus an index and rescales the weights so they total 255.
 * Normalise keeps one chosen channel (its parameter, not the Index field) fixed and scales the
 * other three into the remaining share. Any rounding remainder then goes into that channel or,
 * with no channel chosen, into the largest one.
 */
using BelroTo.Sdk.Internals;
using System;
using System.Linq;

namespace BelroTo.Mod
{
    public struct SplatPixel
    {
        public SplatPixel(float r = 0, float g = 0, float b = 0, float a = 0, int index = 0)
        {
            this.R = r;
            this.G = g;
            this.B = b;
            this.A = a;
            this.Index = index;
        }

        public override string ToString()
        {
            return R + " " + G + " " + B + " " + A + " => " + (R + G + B + A);
        }

        /// <summary>
        /// With index -1 no channel is held, so self stays 0 and all four scale by 255 / sum.
        /// Example R=1, G=1, B=1, A=4: ratio 255/7, rounding gives 36, 36, 36, 146 = 254, and the
        /// remainder step raises the largest, A, to 147.
        /// </summary>
        internal void Normalise(int index = -1)
        {
            float[] array = new float[4];

            array[0] = this.R;
            array[1] = this.G;
            array[2] = this.B;
            array[3] = this.A;

            // A sum of 0 is left unchanged because there is nothing to scale.
            if (array.Sum() == 255 || array.Sum() == 0)
            {
                return;
            }

            float other = 0;
            float self = 0;
            for (int i = 0; i < 4; i++)
            {
                if (i == index)
                {
                    self += array[i];
                    continue;
                }
                other += array[i];
            }

            float ratio;
            // When only the held channel is nonzero, the others stay 0 and the remainder step
            // below sets the held channel to 255.
            if (other == 0)
            {
                ratio = 0;
            }
            else
            {
                ratio = (255 - self) / other;
            }


            for (int i = 0; i < 4; i++)
            {
                if (i == index)
                {
                    array[i] = Mathf.Round(array[i]);
                    continue;
                }
                array[i] = Mathf.Round(array[i] * ratio);
            }

            if (array.Sum() != 255 && array.Sum() != 0)
            {
                if (index == -1)
                {
                    var max = array.Max();
                    index = array.ToList().IndexOf(max);
                }

                array[index] -= (array.Sum() - 255);
            }

            this.R = array[0];
            this.G = array[1];
            this.B = array[2];
            this.A = array[3];
        }

        public float R;
        public float G;
        public float B;
        public float A;
        public int Index;
    }
}
