/*
 * Declares the contract an AI order fulfils: it writes itself to and reads itself from a network
 * message, compares itself with another order, and is started, advanced and checked for completion
 * against a single character.
 */
namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Ai.Orders
{
    using global::BelroTo.Common;
    using global::BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;
    using global::BelroTo.Sdk.Internals.Network;

    internal abstract class AbstractEpicAiOrder : AbstractGenericEntity<EpicAiOrderType, AbstractOrderDto, BotOrderDto>, INetmsgTransmissionType
    {
        public abstract void NetmsgPut(Message message);

        public abstract void FromNetmsg(Message message, Player sender);

        public abstract bool IsSame(AbstractEpicAiOrder order);

        public abstract void StartWorkingOn(EpicCharacter character);

        public abstract void Update(EpicCharacter character);

        public abstract bool IsFinished(EpicCharacter character);
    }
}
