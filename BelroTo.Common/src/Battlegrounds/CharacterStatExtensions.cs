/*
 * Maps each CharacterStat value to a display label through a switch. Any value without a case
 * throws ArgumentOutOfRangeException, so new stats need a case here.
 */
using System;

namespace BelroTo.Common.Battlegrounds
{
    public static class CharacterStatExtensions
    {
        public static string GetName(this CharacterStat stat)
        {
            switch (stat)
            {
                // The two speed stats get a space in their label ("Attack speed", "Movement
                // speed"), so the label is not the enum member name.
                case CharacterStat.AttackSpeed:
                    return "Attack speed";
                case CharacterStat.Damage:
                    return "Damage";
                case CharacterStat.Health:
                    return "Health";
                case CharacterStat.MovementSpeed:
                    return "Movement speed";
                default:
                    throw new ArgumentOutOfRangeException($"Unknown character stat {stat}.");
            }
        }
    }
}
