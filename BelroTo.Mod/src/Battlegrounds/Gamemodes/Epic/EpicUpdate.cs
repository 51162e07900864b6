/*
 * Packs one update into a fixed-width bit message: 14-bit player id, 15-bit tile id, a
 * range-quantised transform, 2-bit type and 10-bit interval. ToByteMessage writes one entry
 * without a count. ReadBytes first reads an 8-bit count and then that many entries in the same
 * field order, so a batch must be a count followed by concatenated entries.
 */
namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic
{
    using global::BelroTo.Sdk.Internals;
    using global::BelroTo.Sdk.Logging;

    using System;

    struct EpicUpdate
    {
        public uint PlayerId; // (2^14 = 16,384 Players)
        public uint TileId; // (2^15 = 32,768  Tiles)
        public Transform Position;
        public uint Type; // (2^2 = 4 Types)
        public float Interval; // float representation up to 35 seconds with 10 bits
        
        public byte[] ToByteMessage()
        {
            var message = new BitData();

            message.WriteUInt(this.PlayerId, 14);
            message.WriteUInt(this.TileId, 15);
            message.WriteTransform(this.Position, 10, new Vector3(-50, -50, -100), new Vector3(50, 50, 100), 10);
            message.WriteUInt(this.Type, 2);
            // The interval is quantised over 0 to 35 with 10 bits, so steps are about 0.034 s.
            message.WriteFloat(this.Interval, 10, 0.0f, 35.0f);

            return message.ToBytes();
        }

        public static EpicUpdate[] ReadBytes(BitData bc)
        {
            // With 8 bits for the count, one batch holds at most 255 updates.
            uint amount = bc.ReadUInt(8);

            var updates = new EpicUpdate[amount];

            for (int i = 0; i < amount; i++)
            {
                EpicUpdate epicUpdate;
                epicUpdate.PlayerId = bc.ReadUInt(14);
                epicUpdate.TileId = bc.ReadUInt(15);
                epicUpdate.Position = bc.ReadTransform(10, new Vector3(-50, -50, -100), new Vector3(50, 50, 100), 10);
                epicUpdate.Type = bc.ReadUInt(2);
                epicUpdate.Interval = bc.ReadFloat(10, 0.0f, 35.0f);

                updates[i] = epicUpdate;
            }

            return updates;
        }
    }
}
