/*
 * Holds one named set of combat AI tuning values, read from JSON and shared by reference with the
 * bots that use it.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace BelroTo.Mod
{
    public class CombatAiSettings
    {
        public float MinDelayAfterBlock { get; set; }
        
        public float MaxDelayAfterBlock { get; set; }
        
        public float MinDelayAfterAttack { get; set; }

        public float MaxDelayAfterAttack { get; set; }
        
        public float MinTimeToBlock { get; set; }
        
        public float MaxTimeToBlock { get; set; }

        public bool FootworkEnabled { get; set; }

        public bool FastMovementsEnabled { get; set; }

        public int BlockMaxDeviation { get; set; }

        public float FeintsExpected { get; set; }

        public float FixBlockExpected { get; set; }

        public float CancelDangerousAttackExpected { get; set; }

        /// <summary>
        /// Mentality is read and written as the enum name, for example "Pacifist", rather than as
        /// its number.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public CombatAiMentality Mentality { get; set; }

        public bool Jumping { get; set; }

        public bool VoiceCommandsEnabled { get; set; }

        public enum CombatAiMentality
        {
            Pacifist,
            Defensive,
            Normal,
            Attacking,
            Berserk,
            Useless
        }

        /// <summary>
        /// Used when the configured name is not found: all delays and the block deviation are zero,
        /// every toggle is on, FeintsExpected is 1 and mentality is Normal. This is one shared
        /// mutable instance, so changes made to it reach every holder.
        /// </summary>
        public static readonly CombatAiSettings Default = new CombatAiSettings()
        {
            MinDelayAfterBlock = 0,
            MaxDelayAfterBlock = 0,
            MinDelayAfterAttack = 0,
            MaxDelayAfterAttack = 0,
            MinTimeToBlock = 0,
            MaxTimeToBlock = 0,
            FootworkEnabled = true,
            FastMovementsEnabled = true,
            BlockMaxDeviation = 0,
            FeintsExpected = 1,
            FixBlockExpected = 0,
            CancelDangerousAttackExpected = 0,
            Mentality = CombatAiMentality.Normal,
            Jumping = true,
            VoiceCommandsEnabled = true,
        };
    }
}
