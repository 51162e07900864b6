/*
 * Carries ranged-hit details on top of the shared hit info: arrow type, height bonus, height
 * difference and distance travelled. It writes these fields to network messages after the base
 * fields and reads them back in the same order. It also formats a debug text and copies everything
 * into a statistics DTO.
 */
using BelroTo.Common.Master.Dto.Shared;
using BelroTo.Common.Master.Dto.Statistics;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
    public class RangedHitInfo : HitInfo
    {
        public string ArrowType { get; set; }
        public float HeightBonus { get; set; }
        public float HeightDifference { get; set; }
        public float DistanceTraveled { get; set; }

        public override string ToString()
        {
            // Interleaves fixed formatting segments with labels and values. Floats use "0.00", so
            // a raw damage of 12.3456 shows as 12.35. ArrowType and HeightDifference are not
            // included.
            return "\uE0000xFFFFFFFF\uE000WeaponDamage\uE0000xFF00FF00\uE000" + this.WeaponDamage + 
                "\uE0000xFFFFFFFF\uE000 RawDamage\uE0000xFF00FF00\uE000" + this.RawDamage.ToString("0.00") + 
                "\uE0000xFFFFFFFF\uE000 FinalDamage \uE0000xFF00FF00\uE000" + this.FinalDamage.ToString("0.00") +
                "\uE0000xFFFFFFFF\uE000 Bone \uE0000xFF00FF00\uE000" + this.Bone + 
                "\uE0000xFFFFFFFF\uE000 DamageModifier \uE0000xFF00FF00\uE000" + this.DamageModifier.ToString("0.00") +
                "\uE0000xFFFFFFFF\uE000 DistanceTraveled \uE0000xFF00FF00\uE000" + this.DistanceTraveled.ToString("0.00") +
                "\uE0000xFFFFFFFF\uE000 HeightBonus \uE0000xFF00FF00\uE000" + this.HeightBonus.ToString("0.00");
        }

        public override void NetmsgPut(Message message)
        {
            // Base fields go first, and FromNetmsg reads in the same order, so any field added
            // here must be taken at the same position there.
            base.NetmsgPut(message);
            message.PutString(ArrowType);
            // The three floats use identical extra arguments on write and read, and these must
            // stay matched.
            message.PutFloat(HeightBonus, 16, 0f, 0.01f);
            message.PutFloat(HeightDifference, 16, 0f, 0.01f);
            message.PutFloat(DistanceTraveled, 16, 0f, 0.01f);
        }

        public override void FromNetmsg(Message message, Player sender)
        {
            base.FromNetmsg(message, sender);
            ArrowType = message.TakeString();
            HeightBonus = message.TakeFloat(16, 0f, 0.01f);
            HeightDifference = message.TakeFloat(16, 0f, 0.01f);
            DistanceTraveled = message.TakeFloat(16, 0f, 0.01f);
        }

        public RangedHitInfoDto Map()
        {
            var dto = new RangedHitInfoDto();
            // The weapon damage is copied component by component into a new DTO.
            dto.WeaponDamage = new WeaponDamageDto {Blunt = WeaponDamage.Blunt, Pierce = WeaponDamage.Pierce, Cut = WeaponDamage.Cut};
            dto.FinalDamage = FinalDamage;
            dto.Bone = Bone;
            dto.WeaponName = WeaponName;
            dto.RawDamage = RawDamage;
            dto.SpeedBonus = SpeedBonus;
            dto.Death = Death;
            dto.DamageModifier = DamageModifier;
            // Both player ids pass through SuperKludge.ProcessSteamId rather than being copied as
            // they are.
            dto.VictimPlayerSteamId = SuperKludge.ProcessSteamId(VictimPlayerSteamId);
            dto.AttackerPlayerSteamId = SuperKludge.ProcessSteamId(AttackerPlayerSteamId);
            dto.DistanceTraveled = DistanceTraveled;
            dto.HeightBonus = HeightBonus;
            dto.HeightDifference = HeightDifference;
            dto.ArrowType = ArrowType;
            dto.VictimLoadout = VictimLoadout;
            dto.AttackerLoadout = AttackerLoadout;
            dto.Timestamp = Timestamp;
            dto.VictimMounted = VictimMounted;
            dto.AttackerMounted = AttackerMounted;
            return dto;
        }
        
    }
}
