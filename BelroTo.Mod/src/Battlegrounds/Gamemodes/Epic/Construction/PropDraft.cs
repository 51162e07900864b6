/*
 * Carries a prop about to be placed (type, model id and transform): it can draw a preview entity
 * and travels in network messages. NetmsgPut and FromNetmsg must write and read the same fields in
 * the same order and widths: a 16-bit type id, a model-id byte, then the transform. PropObject is
 * not part of the message.
 */
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.SettingUp;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Construction
{
    internal class PropDraft : INetmsgTransmissionType
    {
        public PropType Type;
        public byte ModelId;
        public Transform Position;
        public PropGridCellObject PropObject;
       
        public static PropDraft Create(Transform position, PropType type, byte modelId = 0)
        {
            return new PropDraft()
            {
                Position = position,
                Type = type,
                ModelId = modelId
            };
        }

        public Entity CreateVisualEntity()
        {
            return SuperKludge.CreateVisualEntityFromBlueprint(Type.ModelById(ModelId), Position);
        }

        public void NetmsgPut(Message message)
        {
            // The 16-bit width must match TakeInt(16) in FromNetmsg.
            message.PutInt(Type.Id, 16);
            message.PutByte(ModelId);
            _positionElement.MessagePut(message, Position);
        }

        public void FromNetmsg(Message message, global::BelroTo.Sdk.Internals.Network.Player sender)
        {
            Type = EpicTypesClasses.TypeById<PropType>(message.TakeInt(16));
            ModelId = message.TakeByte();
            _positionElement.MessageGet(message, sender);
            Position = _positionElement.Value;
        }

        /// <summary>
        /// One static element serves every draft for both writing and reading; FromNetmsg copies
        /// its Value out right after reading.
        /// </summary>
        private static readonly TransformNetworkElement _positionElement = new TransformNetworkElement();
    }
}
