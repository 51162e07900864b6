/*
 * Sends a resource as its type id in 16 bits, its quality in 7 bits and its quantity in a
 * configurable width. On read, the type is looked up again by id and a new EpicResource is built
 * from the three fields.
 */
using System;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.SettingUp;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
    internal class EpicResourceNetworkElement : AbstractNetworkElement<EpicResource>
    {
        private byte _quantityBits;

        /// <summary>
        /// Both ends must use the same quantityBits, because the quantity is the last field and its
        /// width is not sent.
        /// </summary>
        public EpicResourceNetworkElement(AbstractNetmsgAction action, byte quantityBits = 16)
            : base(action)
        {
            _quantityBits = quantityBits;
        }

        public override void MessageGet(Message message, Player sender)
        {
            // The type is resolved from its id through EpicTypesClasses, so both sides need the
            // same mapping from ids to types.
            var type = EpicTypesClasses.TypeById<EpicResourceType>(message.TakeInt(16));
            Value = new EpicResource(type,
                (byte)message.TakeInt(7),
                message.TakeInt(_quantityBits));
        }

        public override void MessagePut(Message message, EpicResource value)
        {
            message.PutInt(value.Type.Id,16);
            // Quality is widened to int for writing and narrowed back to byte on read, so its
            // value must fit in the 7 bits.
            message.PutInt((int)value.Quality,7);
            message.PutInt(value.Quantity,_quantityBits);
        }
    }
}
