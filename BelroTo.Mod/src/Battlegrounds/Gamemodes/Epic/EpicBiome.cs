/*
 * Describes a biome by name, machine name and a base strength, and holds a weighted list of props.
 * RandomPropName picks a prop machine name at random, with each entry's chance proportional to its
 * weight.
 */
using System;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid;
using System.Collections.Generic;
using System.Linq;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic
{
    class EpicBiome
    {
        public string Name { get; set; }
        public string MachineName { get; set; }

        /// <summary>
        /// Базовая сила объектов относительно цивилизации (в диапазоне [0;1])
        /// </summary>
        public float Strength { get; set; }

        public List<BiomePropEntrance> Props { get; set; }

        public string RandomPropName
        {
            get
            {
                // The score is drawn from [0, total weight), and entries are skipped while the
                // running sum stays at or below it. With weights 3 and 1, a score of 0 to 2 picks
                // the first entry and 3 picks the second. An empty Props makes First throw.
                var score = _rnd.Next(Props.Sum((entrance => entrance.Weight)));
                var sum = 0;
                return Props.SkipWhile((entrance, i) => (sum += entrance.Weight) <= score).First().PropMachineName;
            }
        }

        public class BiomePropEntrance
        {
            public int Weight { get; set; }
            public string PropMachineName { get; set; }
        }

        private static Random _rnd = new Random();
    }
}
