/*
 * Defines the network actions for chest traffic between server and clients, and exposes one shared
 * instance of each through static properties. Constructing ChestNetworkMessages creates every
 * action and overwrites those properties, so it has to run before any handler or sender uses them.
 * A client's use request goes to the server. The server either opens the chest and replies to that
 * one client with ChestInteraction, or calls AssaultChest. The other actions are accepted only on
 * clients, and each throws on any other connection. They add or remove chests in the game's
 * ChestManager, stop an interaction, or post chat lines about spawns and openings.
 */
using System;
using System.Linq;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using BelroTo.Common;

namespace BelroTo.Mod
{
    /// <summary>
    /// Handles and defines all of the network messages related to clients opening chests
    /// </summary>
    public class ChestNetworkMessages
    {
        /// <summary>
        /// Used to request to open a chest when a player 'uses' one
        /// </summary>
        public static AbstractNetmsgAction RequestOpenChest { get; private set; }

        /// <summary>
        /// Response to a chests open request. If the chest could not be opened, or the request was invalid/de-synced no response is sent
        /// </summary>
        public static AbstractNetmsgAction ChestInteraction { get; private set; }

        /// <summary>
        /// Used to tell clients to stop showing the cutscene for a chest opening when the chest can no longer be opened
        /// </summary>
        public static AbstractNetmsgAction StopChestInteraction { get; private set; }

        /// <summary>
        /// Creates a new chest on clients
        /// </summary>
        public static AbstractNetmsgAction AddChest { get; private set; }

        /// <summary>
        /// Removes a chest from clients
        /// </summary>
        public static AbstractNetmsgAction RemoveChest { get; private set; }

        /// <summary>
        /// Used to tell clients that a chest has been openned and by whom
        /// </summary>
        public static AbstractNetmsgAction ChestOpenedMessage { get; private set; }

        /// <summary>
        /// Used to show a console message specifically for opening a world chest
        /// </summary>
        public static AbstractNetmsgAction WorldChestOpenedMessage { get; private set; }

        /// <summary>
        /// The properties are static but set from an instance constructor, so each new
        /// ChestNetworkMessages replaces the actions that every caller reaches through them.
        /// </summary>
        public ChestNetworkMessages()
        {
            RequestOpenChest = new RequestOpenChestNetworkAction();
            ChestInteraction = new ChestInteractionResponseNetworkAction();
            StopChestInteraction = new StopChestInteractionNetworkAction();
            AddChest = new AddChestNetworkAction();
            RemoveChest = new RemoveChestNetworkAction();
            ChestOpenedMessage = new ChestOpenedMessageNetworkAction();
            WorldChestOpenedMessage = new WorldChestOpenedMessageNetworkAction();
        }

        /// <summary>
        /// Using a chest 
        /// </summary>
        private class RequestOpenChestNetworkAction : AbstractNetmsgAction
        {
            /// <summary>
            /// Chest id read from the incoming request; the server echoes this same value back in
            /// ChestInteraction when the open succeeds.
            /// </summary>
            private readonly IntNetworkElementBits _chestId;

            public override string Name { get { return "RequestOpenChestNetworkAction"; } }

            public RequestOpenChestNetworkAction()
            {
                _chestId = new IntNetworkElementBits(this, 32);
            }

            /// <summary>
            /// Only the server handles this request; a client-side receipt throws.
            /// </summary>
            public override void OnMessageReceived(Sdk.Internals.Network.Player sender, NetmsgConnection connection)
            {
                if (connection != NetmsgConnection.Server)
                    throw new SystemException("Must be server!");

                // Requests from a player with no agent, a dead agent or an agent whose Id is -1
                // are dropped without touching the chest.
                if (sender.Agent != null && sender.Agent.IsAlive && sender.Agent.Id != -1)
                {
                    // When the chest manager allows this sender to open the chest, the chest is
                    // opened first and then only the requesting client is told to start its
                    // interaction. Otherwise AssaultChest is called with the same id and sender,
                    // and no message goes back.
                    if (BelroTo.Game.ChestManager.ChestCanBeOpened(_chestId.Value, sender))
                    {
                        BelroTo.Game.ChestManager.OpenChest(_chestId.Value, sender);
                        // send to client
                        ChestInteraction.SendToClient(sender, _chestId.Value);
                    }
                    else
                    {
                        BelroTo.Game.ChestManager.AssaultChest(_chestId.Value, sender);
                    }
                }
            }
        }
        

        /// <summary>
        /// Carries no fields; its arrival alone tells the client to end the current chest
        /// interaction.
        /// </summary>
        private class StopChestInteractionNetworkAction : AbstractNetmsgAction
        {
            public override string Name { get { return "StopChestInteractionNetworkAction"; } }

            public override void OnMessageReceived(Sdk.Internals.Network.Player sender, NetmsgConnection connection)
            {
                // only received on client
                if (connection != NetmsgConnection.Client)
                    throw new SystemException("Must be client");
                
                BelroTo.Game.ChestManager.StopChestInteractionClient();
            }
        }

        /// <summary>
        /// Sent by the server only to the player whose open request passed ChestCanBeOpened; the id
        /// it carries is the one from that request.
        /// </summary>
        private class ChestInteractionResponseNetworkAction : AbstractNetmsgAction
        {
            private readonly IntNetworkElementBits _chestId;

            public ChestInteractionResponseNetworkAction()
            {
                _chestId = new IntNetworkElementBits(this, 32);
            }

            public override string Name { get { return "ChestInteractionResponseNetworkAction"; } }

            public override void OnMessageReceived(Sdk.Internals.Network.Player sender, NetmsgConnection connection)
            {
                if (connection != NetmsgConnection.Client)
                    throw new SystemException("Must be Client!");

                // Starts the local interaction for the received chest id; this client only gets
                // here after the server has already called OpenChest for it.
                BelroTo.Game.ChestManager.StartInteractionWithChest(_chestId.Value);
            }
        }

        private class ChestOpenedMessageNetworkAction : AbstractNetmsgAction
        {
            /// <summary>
            /// Fields are created in the order rarity, opener name, arena flag;
            /// DuelChestManager.OnChestOpened passes its values in that same order.
            /// </summary>
            private readonly EnumNetworkElement<Rarity> _rarity;
            private readonly StringNetworkElement _openerName;
            private readonly BoolNetworkElement _arenaChest;

            public ChestOpenedMessageNetworkAction()
            {
                _rarity = new EnumNetworkElement<Rarity>(this);
                _openerName = new StringNetworkElement(this);
                _arenaChest = new BoolNetworkElement(this);
            }

            public override string Name { get { return "ChestOpenedMessageNetworkAction"; } }

            public override void OnMessageReceived(Sdk.Internals.Network.Player sender, NetmsgConnection connection)
            {
                if (connection != NetmsgConnection.Client)
                    throw new SystemException("Must be Client!");

                // The rarity word is wrapped in colour codes. It takes the colour from
                // RarityColours at the enum's numeric value, then switches back to the arena
                // colour for the rest of the line, so that table must be ordered like Rarity.
                string rarityText = TextHelper.GetColor(RewardsManager.RarityColours[(int)_rarity.Value]) + _rarity.Value + TextHelper.GetColor(DuelArenaNetworkMessages.ARENA_COLOR);
                // Only uncommon takes "an"; for example uncommon reads "an uncommon", legendary
                // reads "a legendary".
                string article = (_rarity.Value == Rarity.uncommon) ? "an" : "a";

                // Arena openings are shown in every mode, with the opener's name, the coloured
                // rarity and the arena wording.
                if (_arenaChest.Value)
                {
                    GeneralClientMessages.AddMessage(_openerName.Value + TextHelper.GetColor(DuelArenaNetworkMessages.ARENA_COLOR) + " just collected " + article + " " + rarityText + " chest in The Arena!", DuelArenaNetworkMessages.ARENA_COLOR);
                }
                else
                {
                    // World openings are shown only in lobby modes or when the local player is in
                    // no mini game. Because of the short-circuit, the DuelPlayerData cast is
                    // evaluated only outside lobby modes. This line names the opener but not the
                    // rarity.
                    if (Gamemode.ModeIsPartOfLobby() || ((DuelPlayerData)Network.MyPlayer.Get<PlayerData>()).CurrentMiniGame == DuelPlayerData.MiniGameType.None)
                    {
                        GeneralClientMessages.AddMessage(_openerName.Value + TextHelper.GetColor(GuiColor.White) + " just collected a world chest!", GuiColor.White);
                    }
                }
            }
        }

        private class WorldChestOpenedMessageNetworkAction : AbstractNetmsgAction
        {
            /// <summary>
            /// The sender supplies rarity, the opener's player id and that player's running count
            /// of world chests.
            /// </summary>
            private readonly EnumNetworkElement<Rarity> _rarity;
            private readonly IntNetworkElementBits _playerId;
            private readonly IntNetworkElementBits _worldChestsOpenned;

            public WorldChestOpenedMessageNetworkAction()
            {
                _rarity = new EnumNetworkElement<Rarity>(this);
                _playerId = new IntNetworkElementBits(this, 32);
                _worldChestsOpenned = new IntNetworkElementBits(this, 32);
            }

            public override string Name { get { return "WorldChestOpenedMessageNetworkAction"; } }

            public override void OnMessageReceived(Sdk.Internals.Network.Player sender, NetmsgConnection connection)
            {
                if (connection != NetmsgConnection.Client)
                    throw new SystemException("Must be Client!");

                // The id is resolved to a player on this client, and the branches below compare
                // that player with the local one.
                var player = Network.GetPlayerById(_playerId.Value);

                // The opener sees a personal line with rarity and total, e.g. uncommon with count
                // 3 reads "You just collected an uncommon world chest! You've collected 3 so
                // far."; everyone else sees only the opener's name.
                if (player == Network.MyPlayer)
                {
                    string rarityText = TextHelper.GetColor(RewardsManager.RarityColours[(int)_rarity.Value]) + _rarity.Value + TextHelper.GetColor(GuiColor.White);
                    var article = (_rarity.Value == Rarity.uncommon) ? "an" : "a";

                    GeneralClientMessages.AddMessage("You just collected " + article + " " + rarityText + " world chest! You've collected " + _worldChestsOpenned.Value + " so far.", GuiColor.White);
                }
                else
                {
                    GeneralClientMessages.AddMessage(player.Get<PlayerData>().GetName(Sdk.Color.White) + TextHelper.GetColor(GuiColor.White) + " just collected a world chest!", GuiColor.White);
                }
            }
        }

        private class AddChestNetworkAction : AbstractNetmsgAction
        {
            /// <summary>
            /// Fields are created in the order id, opening time, prop id, status, rarity, arena
            /// flag; the prop id element is built with 16 where the other int elements use 32.
            /// </summary>
            private readonly IntNetworkElementBits _id;
            private readonly IntNetworkElementBits _openingTime;
            private readonly IntNetworkElementBits _propId;
            private readonly EnumNetworkElement<Chest.Status> _status;
            private readonly EnumNetworkElement<Rarity> _rarity;
            private readonly BoolNetworkElement _arenaChest;

            public AddChestNetworkAction()
            {
                _id = new IntNetworkElementBits(this, 32);
                _openingTime = new IntNetworkElementBits(this, 32);
                _propId = new IntNetworkElementBits(this, 16);
                _status = new EnumNetworkElement<Chest.Status>(this);
                _rarity = new EnumNetworkElement<Rarity>(this);
                _arenaChest = new BoolNetworkElement(this);
            }

            public override string Name
            {
                get { return "AddChestNetworkMessage"; }
            }

            public override void OnMessageReceived(Sdk.Internals.Network.Player sender, NetmsgConnection connection)
            {
                if (connection != NetmsgConnection.Client)
                    throw new Exception("Should only be called on client");

                // Posts a fixed game message on every chest add, before the chest is built.
                Sdk.Internals.Game.Message("AddActivatablePoint");

                // Chest class depends on mode and flag. Lobby mode with an ArenaGamemode builds an
                // ArenaChest with its indicator forced on. An arena chest outside the lobby builds
                // a DuelArenaChest. Every other case builds a plain Chest. Apart from the
                // ArenaChest case, ShowIndicator follows the arena flag.
                Chest chest = null;
                if (_arenaChest.Value || Gamemode.ModeIsPartOfLobby())
                {
                    if (Gamemode.ModeIsPartOfLobby())
                    {
                        if (BelroTo.Game is ArenaGamemode)
                        {
                            chest = new ArenaChest()
                            {
                                Id = _id.Value,
                                Prop = World.GetPropById(_propId.Value),
                                OpeningTime = _openingTime.Value,
                                CurrentStatus = _status.Value,
                                ShowIndicator = true
                            };
                        }
                        else
                        {
                            // The plain chest is constructed with Rarity.epic, but SelectedReward
                            // is set from the message below regardless.
                            chest = new Chest(Rarity.epic)
                            {
                                Id = _id.Value,
                                Prop = World.GetPropById(_propId.Value),
                                OpeningTime = _openingTime.Value,
                                CurrentStatus = _status.Value,
                                ShowIndicator = _arenaChest.Value
                            };
                        }
                    }
                    else
                    {
                        chest = new DuelArenaChest()
                        {
                            Id = _id.Value,
                            Prop = World.GetPropById(_propId.Value),
                            OpeningTime = _openingTime.Value,
                            CurrentStatus = _status.Value,
                            ShowIndicator = _arenaChest.Value
                        };
                    }
                }
                else
                {
                    chest = new Chest(Rarity.epic)
                    {
                        Id = _id.Value,
                        Prop = World.GetPropById(_propId.Value),
                        OpeningTime = _openingTime.Value,
                        CurrentStatus = _status.Value,
                        ShowIndicator = _arenaChest.Value
                    };
                }

                // The reward rarity comes from the message whichever chest class was chosen above.
                chest.SelectedReward = _rarity.Value;

                // Outside lobby modes, announcements depend on what the local player is doing.
                // Arena chests are announced to players in the Arena mini game, world chests to
                // players in no mini game, and legendary chests of either kind to everyone.
                if (!Gamemode.ModeIsPartOfLobby())
                {
                    if (_arenaChest.Value)
                    {
                        if (((DuelPlayerData)Network.MyPlayer.Get<PlayerData>()).CurrentMiniGame == DuelPlayerData.MiniGameType.Arena || _rarity.Value == Rarity.legendary)
                        {
                            string rarityText = TextHelper.GetColor(RewardsManager.RarityColours[(int)_rarity.Value]) + _rarity.Value + TextHelper.GetColor(DuelArenaNetworkMessages.ARENA_COLOR);
                            GeneralClientMessages.AddMessage("A new " + rarityText + " chest has spawned in The Arena!", DuelArenaNetworkMessages.ARENA_COLOR);
                        }
                    }
                    else
                    {
                        if (((DuelPlayerData)Network.MyPlayer.Get<PlayerData>()).CurrentMiniGame == DuelPlayerData.MiniGameType.None || _rarity.Value == Rarity.legendary)
                        {
                            GeneralClientMessages.AddMessage("A new world chest has spawned!", GuiColor.White);
                        }
                    }
                }
                else
                {
                    // In lobby modes every add is announced, and only arena chests name their
                    // rarity.
                    string rarityText = TextHelper.GetColor(RewardsManager.RarityColours[(int)_rarity.Value]) + _rarity.Value + TextHelper.GetColor(GuiColor.White);

                    if (_arenaChest.Value)
                    {
                        GeneralClientMessages.AddMessage("A new " + rarityText + " chest has spawned!", GuiColor.White);
                    }
                    else
                    {
                        GeneralClientMessages.AddMessage("A new world chest has spawned!", GuiColor.White);
                    }
                }

                // The chest is registered with the manager after the announcement, its prop
                // already looked up from the received prop id.
                BelroTo.Game.ChestManager.AddChestClient(chest);
            }
        }

        private class RemoveChestNetworkAction : AbstractNetmsgAction
        {
            private IntNetworkElementBits _id;

            public RemoveChestNetworkAction()
            {
                _id = new IntNetworkElementBits(this, 32);
            }

            public override string Name
            {
                get { return "RemoveChestNetworkMessage"; }
            }

            public override void OnMessageReceived(Sdk.Internals.Network.Player sender, NetmsgConnection connection)
            {
                if (connection != NetmsgConnection.Client)
                    throw new Exception("Should only be called on client");
                
                // Finds the chest by id in the manager's list; an id with no matching chest throws
                // rather than being ignored.
                Chest chestThatWasNeverAdded = BelroTo.Game.ChestManager.Chests.FirstOrDefault(c => c.Id == _id.Value);
                if (chestThatWasNeverAdded == null)
                    throw new Exception("Tried to remove non-existing point");

                // Removal itself is delegated to the chest.
                chestThatWasNeverAdded.Remove();
            }
        }
    }
}
