using System;
using System.Linq;

namespace BelroTo.Mod.Battlegrounds.Helpers
{
    /// <summary>
    /// Random choices for the AI.
    /// </summary>
    internal static class RandomHelper
    {
        private static readonly Random _random = new Random();

        /// <summary>
        /// Picks an index with a chance proportional to its weight, e.g. weights 1, 0, 3 give
        /// index 0 a quarter of the time and index 2 otherwise. Returns -1 when no weight is
        /// positive.
        /// </summary>
        public static int GetByWeights(params float[] weights)
        {
            var total = weights.Where(w => w > 0).Sum();
            if (total <= 0)
                return -1;

            var roll = _random.NextDouble() * total;
            for (var i = 0; i < weights.Length; i++)
            {
                if (weights[i] <= 0)
                    continue;
                roll -= weights[i];
                if (roll < 0)
                    return i;
            }
            return Array.FindLastIndex(weights, w => w > 0);
        }
    }
}
