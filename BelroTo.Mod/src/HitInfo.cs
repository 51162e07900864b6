/*
 * Holds one hit's data but serializes only its damage part. NetmsgPut writes the three
 * WeaponDamage components, raw and final damage, the bone and the modifier, and FromNetmsg reads
 * them back in exactly that order. A subclass that appends values must call the base first on both
 * sides so both cursors agree. Weapon name, timestamp, speed bonus, death, mounting, loadouts and
 * player ids are only set locally and are never written here.
 */
using System;
using BelroTo.Common.Common;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
    /// <summary>
    /// One hit between two agents, kept for the hit statistics (Combat.SendHitStatistics) and sent
    /// to a player who shows stats. Only the values shown by ToString go over the network.
    /// </summary>
    public abstract class HitInfo : INetmsgTransmissionType
    {
        public string WeaponName { get; set; }
        public DateTime Timestamp { get; set; }
        public WeaponDamage WeaponDamage { get; set; }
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
        public ulong AttackerPlayerSteamId { get; set; }
        public ulong VictimPlayerSteamId { get; set; }

        public virtual void NetmsgPut(Message message)
        {
            message.PutInt(WeaponDamage.Cut);
            message.PutInt(WeaponDamage.Pierce);
            message.PutInt(WeaponDamage.Blunt);
            message.PutFloat(RawDamage);
            message.PutInt(FinalDamage);
            // The bone goes out as its int value, and reading casts it back, which accepts any
            // int.
            message.PutInt((int) Bone);
            message.PutFloat(DamageModifier);
        }

        public virtual void FromNetmsg(Message message, Player sender)
        {
            // Object initializers run in written order, so the three reads fill Cut, Pierce and
            // Blunt in the order NetmsgPut wrote them.
            WeaponDamage = new WeaponDamage
            {
                Cut = message.TakeInt(),
                Pierce = message.TakeInt(),
                Blunt = message.TakeInt()
            };
            RawDamage = message.TakeFloat();
            FinalDamage = message.TakeInt();
            Bone = (Bones) message.TakeInt();
            DamageModifier = message.TakeFloat();
        }
    }
}
