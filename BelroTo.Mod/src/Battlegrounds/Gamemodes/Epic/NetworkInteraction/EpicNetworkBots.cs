/*
 * Declares the wire formats and receive handlers for three bot messages: an initial sync that
 * spawns a client-side agent, a removal, and a position and task update. Constructing
 * EpicNetworkBots creates one instance of each message action and publishes it through the static
 * properties, which stay null until then. Each handler only reads its decoded elements and passes
 * them to EpicControllers.Ai.
 */
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Ai.Tasks;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Controllers;
using BelroTo.Sdk.Internals.Network;
using Player = BelroTo.Sdk.Internals.Network.Player;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.NetworkInteraction
{
    internal class EpicNetworkBots
    {
        /// <summary>
        /// The shared static properties are assigned from an instance constructor, so a second
        /// construction replaces the published actions with new ones.
        /// </summary>
        public EpicNetworkBots()
        {
            InitialBotSync = new InitialBotSyncNetworkAction();
            BotRemove = new BotRemoveNetworkAction();
            BotUpdate = new BotUpdateNetworkAction();
        }

        public static AbstractNetmsgAction InitialBotSync { get; private set; }
        public static AbstractNetmsgAction BotRemove { get; private set; }
        public static AbstractNetmsgAction BotUpdate { get; private set; }

        private class InitialBotSyncNetworkAction : AbstractNetmsgAction
        {
            private readonly LongNetworkElement _id;
            private readonly ListNetworkElement<int> _items;
            private readonly IntNetworkElementBits _modelId;
            private readonly GridTransformNetworkElement _pos;
            private readonly NullableNetworkElement<AbstractEpicAiTask> _task;

            public InitialBotSyncNetworkAction()
            {
                _id = new LongNetworkElement(this, 64);
                _modelId = new IntNetworkElementBits(this, 14);
                // Items are 14-bit ints. The element built with a null owner is not registered on
                // this action; it describes each list entry.
                _items = new ListNetworkElement<int>(this, 4, new IntNetworkElementBits(null, 14));
                _pos = new GridTransformNetworkElement(this);

                // A null task is allowed on the wire, and the handler below substitutes an idle
                // task in that case.
                _task = new NullableNetworkElement<AbstractEpicAiTask>(this, new EpicAiTaskNetworkElement(null));
            }

            public override string Name => "InitialBotSync";

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                EpicControllers.Ai.SpawnClientSideAgent(_id.Value, _modelId.Value, _items.Value, _pos.Value,
                    _task.Value ?? new EpicIdleAiTask());
            }
        }

        private class BotRemoveNetworkAction : AbstractNetmsgAction
        {
            private readonly LongNetworkElement _id;
            private readonly ShortNetworkElement _tileId;

            public BotRemoveNetworkAction()
            {
                _id = new LongNetworkElement(this, 64);
                _tileId = new ShortNetworkElement(this);
            }

            public override string Name => "BotRemove";

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                // The agent id travels as 64 bits and the tile id as a short, and both are passed
                // to RemoveClientSideAgent unchanged.
                EpicControllers.Ai.RemoveClientSideAgent(_id.Value, _tileId.Value);
            }
        }

        private class BotUpdateNetworkAction : AbstractNetmsgAction
        {
            private readonly LongNetworkElement _id;
            private readonly GridTransformNetworkElement _pos;
            private readonly NullableNetworkElement<AbstractEpicAiTask> _task;

            public BotUpdateNetworkAction()
            {
                _id = new LongNetworkElement(this, 64);
                _task = new NullableNetworkElement<global::BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Ai.Tasks.AbstractEpicAiTask>(this, new EpicAiTaskNetworkElement(null));
                _pos = new GridTransformNetworkElement(this);
            }

            public override string Name => "BotUpdate";

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                // Unlike the initial sync, a null task is passed through as is, so its handling is
                // left to UpdateClientSideAgent.
                EpicControllers.Ai.UpdateClientSideAgent(_id.Value, _task.Value, _pos.Value);
            }
        }
    }
}
