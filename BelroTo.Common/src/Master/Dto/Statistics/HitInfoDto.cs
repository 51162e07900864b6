/*
 * Base record for one hit in statistics: weapon, timestamp, damage values, struck bone, bonuses,
 * mounted flags, loadouts and both players' Steam ids.
 */
using System;
using BelroTo.Common.Common;
using BelroTo.Common.Master.Dto.Shared;

namespace BelroTo.Common.Master.Dto.Statistics
{
    public class HitInfoDto
    {
        public string WeaponName { get; set; }
        public DateTime Timestamp { get; set; }
        public WeaponDamageDto WeaponDamage { get; set; }
        /// <summary>
        /// Raw damage is a float and final damage is an int; neither value is computed in this
        /// class.
        /// </summary>
        public float RawDamage { get; set; }
        public int FinalDamage { get; set; }
        public Bones Bone { get; set; }
        public float SpeedBonus { get; set; }
        public float DamageModifier { get; set; }
        public bool Death { get; set; }
        public bool AttackerMounted { get; set; }
        public bool VictimMounted { get; set; }
        public string AttackerLoadout { get; set; }
        public string VictimLoadout { get; set; }
        public long AttackerPlayerSteamId { get; set; }
        public long VictimPlayerSteamId { get; set; }
    }
}
