/*
 * Melee hit record that adds SweetSpot, which travels after the base damage fields, and
 * AttackerAnimation, which never goes over the network. ToString assembles one formatted line from
 * the sent values. Map puts every stored value, the animation included, into a new
 * MeleeHitInfoDto.
 */
using BelroTo.Common.Master.Dto.Shared;
using BelroTo.Common.Master.Dto.Statistics;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
    public class MeleeHitInfo : HitInfo
    {
        public float SweetSpot { get; set; }
        public string AttackerAnimation { get; set; }

        public override string ToString()
        {
            return "\uE0000xFFFFFFFF\uE000WeaponDamage\uE0000xFF00FF00\uE000" + this.WeaponDamage +
                "\uE0000xFFFFFFFF\uE000 RawDamage\uE0000xFF00FF00\uE000" + this.RawDamage.ToString("0.00") +
                "\uE0000xFFFFFFFF\uE000 FinalDamage \uE0000xFF00FF00\uE000" + this.FinalDamage.ToString("0.00") +
                "\uE0000xFFFFFFFF\uE000 Bone \uE0000xFF00FF00\uE000" + this.Bone +
                "\uE0000xFFFFFFFF\uE000 DamageModifier \uE0000xFF00FF00\uE000" + this.DamageModifier.ToString("0.00") +
                "\uE0000xFFFFFFFF\uE000 SweetSpot \uE0000xFF00FF00\uE000" + this.SweetSpot.ToString("0.00");
        }

        public override void NetmsgPut(Message message)
        {
            // Read back in the same order by FromNetmsg.
            base.NetmsgPut(message);
            message.PutFloat(SweetSpot);
        }

        /// <summary>
        /// The base reads its seven values first, which leaves the message positioned at SweetSpot.
        /// </summary>
        public override void FromNetmsg(Message message, Player sender)
        {
            base.FromNetmsg(message, sender);
            SweetSpot = message.TakeFloat();
        }

        /// <summary>
        /// Statistics record sent to the master server, like RangedHitInfo.Map.
        /// </summary>
        public MeleeHitInfoDto Map()
        {
            var dto = new MeleeHitInfoDto();
            dto.WeaponDamage = new WeaponDamageDto {Blunt = WeaponDamage.Blunt, Pierce = WeaponDamage.Pierce, Cut = WeaponDamage.Cut};
            dto.FinalDamage = FinalDamage;
            dto.Bone = Bone;
            dto.WeaponName = WeaponName;
            dto.RawDamage = RawDamage;
            dto.SpeedBonus = SpeedBonus;
            dto.Death = Death;
            dto.DamageModifier = DamageModifier;
            // Both ids pass through SuperKludge.ProcessSteamId before they reach the record; the
            // ids held by this object are left as they are.
            dto.VictimPlayerSteamId = SuperKludge.ProcessSteamId(VictimPlayerSteamId);
            dto.AttackerPlayerSteamId = SuperKludge.ProcessSteamId(AttackerPlayerSteamId);
            dto.SweetSpot = SweetSpot;
            // On a receiving side, AttackerAnimation and the other unsent fields hold only what
            // was set locally after FromNetmsg.
            dto.AttackerAnimation = AttackerAnimation;
            dto.VictimLoadout = VictimLoadout;
            dto.AttackerLoadout = AttackerLoadout;
            dto.Timestamp = Timestamp;
            dto.VictimMounted = VictimMounted;
            dto.AttackerMounted = AttackerMounted;
            return dto;
        }
    }
}
