/*
 * Stores armor values per armor type and maps between armor areas and skeleton bones. ArmorStats
 * exposes its three values both as properties and through an indexer keyed by ArmorType. It can
 * sum two sets into a new one and prints only the positive values. BonesExtension turns an area
 * into one representative bone and turns a bone back into its area, throwing for anything it does
 * not list.
 */
using System.Collections.Generic;

namespace BelroTo.Mod
{
    public class ArmorStats
    {
        /// <summary>
        /// An unlisted ArmorType reads as 0, and writes to it are silently ignored.
        /// </summary>
        public int this[ArmorType index]
        {
            get
            {
                switch (index)
                {
                    case ArmorType.Padded:
                        return Padded;
                    case ArmorType.Mail:
                        return Mail;
                    case ArmorType.Plate:
                        return Plate;
                    default:
                        return 0;
                }
            }
            set
            {
                if (index == ArmorType.Padded)
                    Padded = value;
                else if (index == ArmorType.Mail)
                    Mail = value;
                else if (index == ArmorType.Plate)
                    Plate = value;
            }
        }

        public int Padded { get; set; }

        public int Mail { get; set; }

        public int Plate { get; set; }

        /// <summary>
        /// Returns a new instance and leaves both operands unchanged. For example, {Padded 2, Mail
        /// 1} plus {Mail 3, Plate 4} gives {Padded 2, Mail 4, Plate 4}.
        /// </summary>
        public ArmorStats Add(ArmorStats addition)
        {
            return new ArmorStats
            {
                Padded = Padded + addition.Padded,
                Mail = Mail + addition.Mail,
                Plate = Plate + addition.Plate
            };
        }

        /// <summary>
        /// Values of zero or below are left out: Padded 3, Mail 0, Plate 5 prints "3 Padded + 5
        /// Plate", and all zeros print an empty string.
        /// </summary>
        public override string ToString()
        {
            var parts = new List<string>();
            if (Padded > 0) parts.Add(Padded + " Padded");
            if (Mail > 0) parts.Add(Mail + " Mail");
            if (Plate > 0) parts.Add(Plate + " Plate");
            return string.Join(" + ", parts);
        }
    }

    internal static class BonesExtension
    {
        /// <summary>
        /// Each area maps to a single bone, and Weapon maps to Bones.None.
        /// </summary>
        public static Common.Common.Bones ToAreaBone(this ArmorArea area)
        {
            switch (area)
            {
                case ArmorArea.Torso:
                    return Common.Common.Bones.SpineDown;
                case ArmorArea.Legs:
                    return Common.Common.Bones.Hip;
                case ArmorArea.Head:
                    return Common.Common.Bones.Neck01;
                case ArmorArea.Weapon:
                    return Common.Common.Bones.None;
                case ArmorArea.Arms:
                    return Common.Common.Bones.Shoulder;
            }
            throw new System.ArgumentException("Wrong area: " + area);
        }
        /// <summary>
        /// This groups bones into areas. Every bone returned by ToAreaBone maps back to its own
        /// area, so the round trip keeps the area. Both hands count as Arms, and any bone not
        /// listed here throws.
        /// </summary>
        public static ArmorArea ToArmorArea(this Common.Common.Bones bone)
        {
            switch (bone)
            {
                case Common.Common.Bones.None:
                    return ArmorArea.Weapon;
                case Common.Common.Bones.Spine:
                case Common.Common.Bones.Spine01:
                case Common.Common.Bones.Spine02:
                case Common.Common.Bones.SpineDown:
                    return ArmorArea.Torso;
                case Common.Common.Bones.Shoulder:
                case Common.Common.Bones.RightArm01:
                case Common.Common.Bones.RightArm02:
                case Common.Common.Bones.RightArm03:
                case Common.Common.Bones.Shoulder1:
                case Common.Common.Bones.LeftArm01:
                case Common.Common.Bones.LeftArm02:
                case Common.Common.Bones.LeftArm03:
                case Common.Common.Bones.Hand03R:
                case Common.Common.Bones.Hand03L:
                    return ArmorArea.Arms;
                case Common.Common.Bones.Neck01:
                case Common.Common.Bones.Head:
                    return ArmorArea.Head;
                case Common.Common.Bones.Hip:
                case Common.Common.Bones.RightLeg01:
                case Common.Common.Bones.RightLeg02:
                case Common.Common.Bones.RightLeg03:
                case Common.Common.Bones.RightLeg04:
                case Common.Common.Bones.LeftLeg01:
                case Common.Common.Bones.LeftLeg02:
                case Common.Common.Bones.LeftLeg03:
                case Common.Common.Bones.LeftLeg04:
                    return ArmorArea.Legs;
            }
            throw new System.ArgumentException("Wrong bone: " + bone);
        }
    }
}
