/*
 * Implements the settlement message exchange between client and server.
 * RequestSettlementManagementProp carries a tile id to the server. The server answers with
 * ResponseSettlementManagement, which opens either the create panel or the management panel; the
 * management panel then triggers a SettlementConfig round trip that fills it. CreateSettlement
 * builds a settlement on the server and posts it to the master server; once an id comes back, the
 * settlement is registered and appended to the client's list through
 * ResponseSettlementNamesClient. RequestSettlementNamesClient asks the server for the sender's own
 * settlements and gets back a full replacement list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Common;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Client;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Client.GUI.Panels;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Controllers;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities.Props;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Server;
using static BelroTo.Mod.Utils.MasterServer;
using BelroTo.Sdk.Internals.Network;
using Message = BelroTo.Sdk.Internals.Network.Message;
using Player = BelroTo.Sdk.Internals.Network.Player;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.NetworkInteraction
{
    internal class EpicNetworkSettlement
    {
        /// <summary>
        /// Resolved on every access rather than cached, so it reflects the game's current
        /// GuiManager.
        /// </summary>
        private static global::BelroTo.Mod.GuiControls.GuiManager GuiManager => global::BelroTo.Mod.BelroTo.Game.GuiManager;
        /// <summary>
        /// Constructing this class assigns the static action properties, which are null before
        /// that.
        /// </summary>
        public EpicNetworkSettlement()
        {
            RequestSettlementManagementProp = new RequstSettlementManagementPropNetworkAction();
            ResponseSettlementManagement = new ResponseSettlementManagementNetworkAction();
            CreateSettlement = new CreateSettlementNetworkAction();
            ResponseSettlementNamesClient = new ResponseSettlementsClientNetworkAction();
            RequestSettlementNamesClient = new RequestSettlementsClientNetworkAction();
            SettlementConfig = new SettlementConfigNetworkAction();
        }

        public static AbstractNetmsgAction RequestSettlementManagementProp { get; private set; }
        public static AbstractNetmsgAction ResponseSettlementManagement { get; private set; }
        public static AbstractNetmsgAction CreateSettlement { get; private set; }
        public static AbstractNetmsgAction ResponseSettlementNamesClient { get; private set; }
        public static AbstractNetmsgAction RequestSettlementNamesClient { get; private set; }
        public static AbstractNetmsgAction SettlementConfig { get; private set; }

        private class RequstSettlementManagementPropNetworkAction : AbstractNetmsgAction
        {
            private readonly GridTileIdNetworkElement _id;

            public RequstSettlementManagementPropNetworkAction()
            {
                _id = new GridTileIdNetworkElement(this);
            }

            public override string Name => "RequestSettlementManagementProp";

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                // The tile must hold a SettlementBaseProp; any other prop type throws, so no
                // response is sent.
                var prop = GridHelper.GetProp(_id.Value).Prop as SettlementBaseProp;

                if (prop == null)
                {
                    throw new Exception("Prop type is wrong!!!");
                }

                // Owners get true only if a settlement already exists, and false sends the client
                // to the create panel. Non-owners always get true, so they see the management
                // panel and are never offered creation.
                if (prop.Owner == BelroTo.EpicMode.Server.GetEpicPlayer(sender))
                {
                    ResponseSettlementManagement.SendToClient(sender, prop.Settlement != null);
                }
                else
                {
                    ResponseSettlementManagement.SendToClient(sender, true);
                }
            }
        }

        private class ResponseSettlementManagementNetworkAction : AbstractNetmsgAction
        {
            private readonly BoolNetworkElement _created;

            public ResponseSettlementManagementNetworkAction()
            {
                _created = new BoolNetworkElement(this);
            }

            public override string Name => "ResponseSettlementManagement";

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                EpicClientController.Self.CurrentState = EpicClientController.EpicClientState.GuiPanelOpened;

                // False means no settlement exists yet, so the create panel is refreshed before it
                // is shown.
                if (!_created.Value)
                {
                    GuiManager.GetControl<EpicGuiSettlementCreatePanel>("SettlementCreate").Update();
                    GuiManager.ShowControl("SettlementCreate", true);
                }
                else
                {
                    GuiManager.ShowControl("SettlementManagement", true);
                    // The tile id is taken from whatever SettlementBase the management panel
                    // currently holds. The id 0 and false sent with it are not read by the server
                    // branch of SettlementConfig, which uses only the tile id.
                    var tileId = PropObjectMapper.GridTileId(GuiManager.GetControl<EpicGuiSettlementManagementPanel>("SettlementManagement").SettlementBase);
                    SettlementConfig.SendToServer((long)0, tileId, false);
                }
            }
        }

        private class SettlementConfigNetworkAction : AbstractNetmsgAction
        {
            private readonly BoolNetworkElement _factionProperty;
            private readonly LongNetworkElement _id;
            private readonly GridTileIdNetworkElement _prop;

            public SettlementConfigNetworkAction()
            {
                // Elements are created in the same order in which the SendToServer and
                // SendToClient calls in this file pass their values: id, tile, faction flag.
                _id = new LongNetworkElement(this, 64);
                _prop = new GridTileIdNetworkElement(this);
                _factionProperty = new BoolNetworkElement(this);
            }

            public override string Name => "SettlementConfig";

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                // One action serves both directions: the client fills the management panel, and
                // the server answers a request.
                if (connection == NetmsgConnection.Client)
                {
                    GuiManager.GetControl<EpicGuiSettlementManagementPanel>("SettlementManagement")
                        .Update(_factionProperty.Value, _id.Value);
                }
                else if (connection == NetmsgConnection.Server)
                {
                    var prop = GridHelper.GetProp(_prop.Value).Prop as SettlementBaseProp;
                    // A tile with no settlement, or with a prop that is not a settlement base,
                    // only logs a message. The client gets no reply and its panel is not updated.
                    if (prop?.Settlement == null)
                    {
                        global::BelroTo.Sdk.Internals.Game.Message("UpdateSettlementConfig  settlement null!!");
                        return;
                    }

                    // The reply echoes the requested tile id and carries the actual settlement id
                    // and faction flag.
                    SettlementConfig.SendToClient(sender, prop.Settlement.Id, _prop.Value, prop.Settlement.InFaction);
                }
            }
        }

        private class CreateSettlementNetworkAction : AbstractNetmsgAction
        {
            private readonly GridTileIdNetworkElement _id;
            private readonly StringNetworkElement _name;

            public CreateSettlementNetworkAction()
            {
                _id = new GridTileIdNetworkElement(this);
                _name = new StringNetworkElement(this);
            }

            public override string Name => "CreateSettlement";

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                var gridObj = GridHelper.GetProp(_id.Value);

                var propLogic = gridObj?.Prop as SettlementBaseProp;
                // Every rejection path (wrong prop, no agent for the sender, too far, already
                // owned) returns silently without telling the client.
                if (propLogic == null)
                {
                    return;
                }

                var epicAgent = EpicHelper.GetEpicAgent(sender);
                if (epicAgent == null)
                {
                    return;
                }

                var distance = GeomHelper.GetDistance(gridObj.Position.GlobalOrigin, epicAgent.PositionOrigin);
                // Creation needs the sender's agent to be less than 30 distance units from the
                // prop's origin and the prop to have no ownership yet. For example, a distance of
                // 29.9 passes and 30 does not.
                if (distance < 30 && OwnershipGrid.GetOwnership(gridObj) == null)
                {
                    var epicPlayer = BelroTo.EpicMode.Server.GetEpicPlayer(sender);
                    propLogic.Settlement = new EpicSettlement
                    {
                        Name = _name.Value,
                        Owner = epicPlayer,
                        Ownership = EpicOwnership.CreateDefault(gridObj, epicPlayer)
                    };
                    // BaseProp is set after construction, and the default ownership is registered
                    // with the ownership controller immediately, before the master server has
                    // replied.
                    propLogic.Settlement.BaseProp = gridObj;
                    EpicControllers.Ownership.AddOwnership(propLogic.Settlement.Ownership);

                    DebugMessage.List(_id.Value, propLogic.Settlement, gridObj.Position.GlobalOrigin);

                    // From here on the settlement exists locally. The master server's reply, read
                    // as a long, supplies its id in the callback.
                    My.Gamemode.MasterServer.SerializeAndPost("api/Settlement/CreateSettlement", new CreateSettlementDto
                    {
                        Id = _id.Value,
                        Settlement = SettlementMapper.Map(propLogic.Settlement),
                        SettlementOrigin = new PointDto
                        {
                            X = gridObj.Position.GlobalOrigin.X,
                            Y = gridObj.Position.GlobalOrigin.Y
                        }
                    }, task =>
                    {
                        // On a null result the settlement stays attached to the prop with its id
                        // unchanged, but it is not added to the server's settlement table and the
                        // client is not told.
                        if (task?.Data == null)
                        {
                            return;
                        }

                        DebugMessage.Add(propLogic);
                        DebugMessage.Add(propLogic.Settlement);
                        DebugMessage.Add(propLogic.Settlement.Id);
                        // The id is replaced only after the debug output, so the logged id is the
                        // one held before the master server replied.
                        propLogic.Settlement.Id = (long)task.Data;
                        EpicServerController.Self.Settlements.Add(propLogic.Settlement.Id, propLogic.Settlement);
                        var list = new List<SettlementClientInfo> {
                                new SettlementClientInfo{ SettlementId = propLogic.Settlement.Id, SettlementName = propLogic.Settlement.Name}
                            };
                        // Passing true makes the client append this single entry instead of
                        // replacing its list.
                        ResponseSettlementNamesClient.SendToClient(sender, true, list);
                    }, typeof(long));

                }
            }
        }

        public class SettlementClientInfo : INetmsgTransmissionType
        {
            public long SettlementId { get; set; }
            public string SettlementName { get; set; }

            /// <summary>
            /// FromNetmsg must read the fields in the same order NetmsgPut writes them: a long id,
            /// then the name.
            /// </summary>
            public void NetmsgPut(Message message)
            {
                message.PutLong(SettlementId);
                message.PutString(SettlementName);
            }

            public void FromNetmsg(Message message, Player sender)
            {
                SettlementId = message.TakeLong();
                SettlementName = message.TakeString();
            }
        }

        private class ResponseSettlementsClientNetworkAction : AbstractNetmsgAction
        {
            private readonly BoolNetworkElement _addNew;
            private readonly ListNetworkElement<SettlementClientInfo> _settlements;

            public ResponseSettlementsClientNetworkAction()
            {
                _addNew = new BoolNetworkElement(this);
                _settlements = new ListNetworkElement<SettlementClientInfo>(this, 8,
                    new GenericTransmissionTypeNetworkElement<SettlementClientInfo>());
            }

            public override string Name => "ResponseSettlementNamesClient";

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                // This handler runs only on the receiving client; any other connection throws.
                if (connection != NetmsgConnection.Client)
                {
                    throw new Exception("Should be client");
                }

                if (!_addNew.Value)
                {
                    // False replaces the whole client dictionary. ToDictionary throws if the list
                    // holds the same id twice.
                    EpicClientController.Self.Settlements =
                        _settlements.Value.ToDictionary(item => item.SettlementId, item => item.SettlementName);
                }
                else
                {
                    // True adds the entries to the existing dictionary; creation sends this form
                    // after a settlement gets its id.
                    foreach (var item in _settlements.Value)
                    {
                        EpicClientController.Self.Settlements.Add(item.SettlementId, item.SettlementName);
                    }
                }
            }
        }

        private class RequestSettlementsClientNetworkAction : AbstractNetmsgAction
        {
            public override string Name => "RequestSettlementNamesClient";

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                if (connection != NetmsgConnection.Server)
                {
                    throw new Exception("Should be server");
                }

                var epicAgent = EpicHelper.GetEpicAgent(sender);
                if (epicAgent == null)
                {
                    return;
                }

                // The filter matches each owner's Id against the sender agent's player Id, so only
                // the sender's own settlements are sent.
                var list = EpicServerController.Self.Settlements.Where(entry => entry.Value.Owner.Id == epicAgent.Player.Id)
                    .Select(settlement => new SettlementClientInfo
                    {
                        SettlementId = settlement.Value.Id,
                        SettlementName = settlement.Value.Name
                    }).ToList();


                // False tells the client to replace its settlement dictionary with this list.
                ResponseSettlementNamesClient.SendToClient(sender, false, list);
            }
        }
    }
}
