/*
 * Defines the network messages for construction in the Epic game mode. Each nested action declares
 * its payload elements in its constructor, and its OnMessageReceived reads those values and passes
 * them to EpicControllers.Constructing, the prop grid or the client GUI. The outer constructor
 * creates one instance of each action and publishes it through a static property, so it must run
 * before any of those properties is used to send. Several handlers branch on the connection: the
 * Server branch acts for the sending player's agent, and the Client branch updates local state.
 * The site-interaction round trip runs as request, then a response or a finish message, then a
 * finish message when the interaction ends.
 */
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Controllers;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities.Props;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.Actions;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.SettingUp;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.NetworkInteraction
{
    /// <summary>
    /// Holds the shared construction message actions; the nested classes are private, so other code
    /// reaches them only through the static properties below.
    /// </summary>
    internal class EpicNetworkConstructing
    {
        /// <summary>
        /// Each property is set by the instance constructor and stays null until an
        /// EpicNetworkConstructing has been created.
        /// </summary>
        public static AbstractNetmsgAction StartPlacingConstructionSite { get; private set; }
        public static AbstractNetmsgAction StopPlacingConstructionSite { get; private set; }
        public static AbstractNetmsgAction StartConstruction { get; private set; }
        public static AbstractNetmsgAction UpdateConstructionState { get; private set; }
        public static AbstractNetmsgAction StopConstruction { get; private set; }
        public static AbstractNetmsgAction FinishConstruction { get; private set; }
        public static AbstractNetmsgAction ConstructionSiteInteractionRequest { get; private set; }
        public static AbstractNetmsgAction ConstructionSiteInteractionResponse { get; private set; }
        public static AbstractNetmsgAction FinishConstructionSiteInteraction { get; private set; }
        public static AbstractNetmsgAction SetPlayerHome { get; private set; }
        public static AbstractNetmsgAction DeconstructProp { get; private set; }

        /// <summary>
        /// Every call replaces all eleven static actions with new instances, so earlier references
        /// to the old instances are no longer the published ones.
        /// </summary>
        public EpicNetworkConstructing()
        {
            ConstructionSiteInteractionRequest = new ConstructionSiteInteractionRequestNetworkAction();
            ConstructionSiteInteractionResponse = new ConstructionSiteInteractionResponseNetworkAction();
            FinishConstruction = new FinishConstructionNetworkAction();
            FinishConstructionSiteInteraction = new FinishConstructionSiteInteractionNetworkAction();
            SetPlayerHome = new SetPlayerHomeNetworkAction();
            StartConstruction = new StartConstructionNetworkAction();
            UpdateConstructionState = new UpdateConstructionStateNetworkAction();
            StartPlacingConstructionSite = new StartPlacingSiteNetworkAction();
            StopConstruction = new StopConstructionNetworkAction();
            StopPlacingConstructionSite = new StopPlacingSiteNetworkAction();
            DeconstructProp = new DeconstructPropNetworkAction();
        }

        /// <summary>
        /// Asks for placement of a construction site, carrying the building action id and a grid
        /// transform.
        /// </summary>
        private class StartPlacingSiteNetworkAction : AbstractNetmsgAction
        {
            private IntNetworkElementBits _actionId;
            private GridTransformNetworkElement _position;

            public StartPlacingSiteNetworkAction()
            {
                // Each element is created with this action as its owner, which ties it to this
                // message's payload.
                _actionId = new IntNetworkElementBits(this, 8);
                _position = new GridTransformNetworkElement(this);
            }

            public override string Name => "StartPlacingSite";

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                // The id is resolved as a BuildingAction type through EpicTypesClasses before it
                // is passed on with the position.
                var buildingAction = EpicTypesClasses.TypeById<BuildingAction>(_actionId.Value);
                var epicCharacter = EpicHelper.GetEpicAgent(sender);
                EpicControllers.Constructing.StartPlacingConstructionSite(epicCharacter, buildingAction, _position.Value);
            }
        }
        /// <summary>
        /// Has no payload; the message only tells the receiving side to end placement.
        /// </summary>
        private class StopPlacingSiteNetworkAction : AbstractNetmsgAction
        {
            public override string Name => "StopPlacingSite";

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                // On the server the sender's agent stops placing; on a client only the local
                // placement process is torn down.
                if(connection == NetmsgConnection.Server)
                {
                    var epicAgent = EpicHelper.GetEpicAgent(sender);
                    EpicControllers.Constructing.StopPlacingSiteByAgent(epicAgent);
                }
                else
                {
                    EpicControllers.Constructing.StopPlacingSiteProcessClient();
                }
            }
        }

        /// <summary>
        /// Addresses the prop by grid id, tile id and prop id instead of the
        /// GridTileIdNetworkElement used by other actions here.
        /// </summary>
        private class StartConstructionNetworkAction : AbstractNetmsgAction
        {
            private SByteNetworkElement _gridId;
            private ShortNetworkElement _tileId;
            private IntNetworkElementBits _propId;
            public StartConstructionNetworkAction()
            {
                // The request action declares the same three elements with the same arguments, so
                // both encode a prop address the same way.
                _gridId = new SByteNetworkElement(this, 3);
                _tileId = new ShortNetworkElement(this, 16);
                _propId = new IntNetworkElementBits(this, 8);
            }

            public override string Name => "startConstruction";

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                // No connection check is made, so whichever side receives this starts the process
                // for the sender's agent.
                var prop = PropGrid.GetProp(_gridId.Value, _tileId.Value, _propId.Value);
                var epicAgent = EpicHelper.GetEpicAgent(sender);
                EpicControllers.Constructing.StartConstructionProcess(epicAgent,prop);
            }
        }
        /// <summary>
        /// Carries a prop id, a progress value and a finished flag for the site's animation.
        /// </summary>
        private class UpdateConstructionStateNetworkAction : AbstractNetmsgAction
        {
            private GridTileIdNetworkElement _propIdNetworkElement;
            private FloatNetworkElement _progress;
            private BoolNetworkElement _finished;

            public UpdateConstructionStateNetworkAction()
            {
                _propIdNetworkElement = new GridTileIdNetworkElement(this);
                _progress = new FloatNetworkElement(this);
                _finished = new BoolNetworkElement(this);
            }

            public override string Name => "updateConstructionState";

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                // Logs every update through Game.Message before applying it.
                var prop = GridHelper.GetProp(_propIdNetworkElement.Value);
                Game.Message("updateConstructionState _progress "+ _progress.Value+ " _finished " + _finished.Value);
                // Props that are not a ConstructionSiteProp are ignored, so an update for a site
                // that has already been replaced changes nothing.
                if (prop.Prop is ConstructionSiteProp constructionSite)
                {
                    constructionSite.UpdateConstructionAnimation(_progress.Value, _finished.Value);
                }
            }
        }

        /// <summary>
        /// The success flag is only read on the client side; the server branch ignores it.
        /// </summary>
        private class StopConstructionNetworkAction : AbstractNetmsgAction
        {
            private BoolNetworkElement _success;
            public StopConstructionNetworkAction()
            {
                _success = new BoolNetworkElement(this);
            }
            public override string Name => "StopConstruction";

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                if (connection == NetmsgConnection.Server)
                {
                    var epicAgent = EpicHelper.GetEpicAgent(sender);
                    EpicControllers.Constructing.StopConstructionProcessByAgent(epicAgent);
                }
                else
                {
                    // The client shows a green or red message based on the flag and then clears
                    // its local construction state.
                    if(_success.Value)
                        GeneralClientMessages.AddMessage("Construction successful", GuiColor.Green);
                    else
                        GeneralClientMessages.AddMessage("Construction failed", GuiColor.Red);
                    EpicControllers.Constructing.StopConstructionProcessClient();
                }
            }
        }
        /// <summary>
        /// Has no payload and no connection check; receiving it always shows the success message
        /// and ends the local construction process.
        /// </summary>
        private class FinishConstructionNetworkAction : AbstractNetmsgAction
        {
            public override string Name => "FinishConstruction";

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                GeneralClientMessages.AddMessage("Construction finished successfully", GuiColor.Green);
                EpicControllers.Constructing.StopConstructionProcessClient();
            }
        }

        /// <summary>
        /// Sent when a player opens a construction site; the server answers with either the site's
        /// state or a finish message.
        /// </summary>
        private class ConstructionSiteInteractionRequestNetworkAction : AbstractNetmsgAction
        {
            private SByteNetworkElement _gridId;
            private ShortNetworkElement _tileId;
            private IntNetworkElementBits _propId;
            public ConstructionSiteInteractionRequestNetworkAction()
            {
                _gridId = new SByteNetworkElement(this, 3);
                _tileId = new ShortNetworkElement(this, 16);
                _propId = new IntNetworkElementBits(this, 8);
            }

            public override string Name => "ConstructionSiteinteractionRequest";

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                sbyte gridId = _gridId.Value;
                short tileId = _tileId.Value;
                int propId = _propId.Value;
                var cell = PropGrid.GetProp(gridId, tileId, propId);
                // The site is accepted only if the cell's type is ConstructionSite and it does not
                // belong to another player; either failure sends FinishConstructionSiteInteraction
                // so the client closes its panel.
                if (cell.PropType == PropType.ConstructionSite && !OwnershipGrid.BelongsToSomeoneElse(cell, EpicHelper.GetEpicAgent(sender).Player))
                {
                    // If the type check passes but the prop object is not a ConstructionSiteProp,
                    // neither reply is sent.
                    if (cell.Prop is ConstructionSiteProp constructionSiteProp)
                    {
                        // Registering here pairs with FinishPlayerInteraction in
                        // FinishConstructionSiteInteractionNetworkAction, which ends the
                        // interaction for the sender.
                        EpicControllers.Constructing.RegisterPlayerInteraction(gridId, tileId, propId, sender);
                        // The arguments follow the order in which the response action creates its
                        // elements: action id, stage, resources, in-progress flag, progress.
                        ConstructionSiteInteractionResponse.SendToClient(
                            sender,
                            constructionSiteProp.BuildingAction.LocalId,
                            constructionSiteProp.Stage,
                            constructionSiteProp.Container.Resources,
                            constructionSiteProp.Status == ConstructionSitePropStatus.ConstructionInProgress,
                            constructionSiteProp.ConstructionProgress);
                        return;
                    }
                }
                else
                {
                    FinishConstructionSiteInteraction.SendToClient(sender);
                }
            }
        }
        /// <summary>
        /// Carries the site's state to the client so it can fill the construction panel.
        /// </summary>
        private class ConstructionSiteInteractionResponseNetworkAction : AbstractNetmsgAction
        {
            private IntNetworkElementBits _actionId;
            private ByteNetworkElement _stage;
            private ListNetworkElement<EpicResource> _resources;
            private BoolNetworkElement _constructionInProgress;
            private FloatNetworkElement _progress;
            public ConstructionSiteInteractionResponseNetworkAction()
            {
                _actionId = new IntNetworkElementBits(this,16);
                _stage = new ByteNetworkElement(this, 8);
                // The list holds EpicResource items; the item element is created with a null
                // owner, so only the list element is attached to this action.
                _resources = new ListNetworkElement<EpicResource>(this, 8, new EpicResourceNetworkElement(null, 8));
                _constructionInProgress = new BoolNetworkElement(this);
                _progress = new FloatNetworkElement(this);
            }

            public override string Name => "ConstructionSiteInteractionResponse";

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                // Only a client acts on this; a copy received on the server is ignored.
                if (connection == NetmsgConnection.Client)
                {
                    int actionId = _actionId.Value;
                    byte stage = _stage.Value;
                    var resources = _resources.Value;
                    bool constructionInProgress = _constructionInProgress.Value;
                    // The action id is the LocalId the server sent and is used directly as an
                    // index into BuildingActions.
                    EpicControllers.Constructing.UpdateEpicGuiConstructionProcessPanel(EpicTypesClasses.Self.BuildingActions[actionId], stage, resources, constructionInProgress, _progress.Value);
                }
            }
        }

        /// <summary>
        /// On the server this ends the sender's registered interaction; on a client it closes the
        /// construction panel.
        /// </summary>
        private class FinishConstructionSiteInteractionNetworkAction : AbstractNetmsgAction
        {
            public override string Name => "FinishConstructionSiteInteraction";

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                if(connection == NetmsgConnection.Server)
                    EpicControllers.Constructing.FinishPlayerInteraction(sender);
                if (connection == NetmsgConnection.Client)
                    EpicControllers.Constructing.CloseGuiConstructionProcessPanel();
            }
        }

        /// <summary>
        /// Lets a player choose a home prop; the server checks it and the client stores the
        /// selection.
        /// </summary>
        private class SetPlayerHomeNetworkAction : AbstractNetmsgAction
        {
            private GridTileIdNetworkElement _propId;

            public SetPlayerHomeNetworkAction()
            {
                _propId = new GridTileIdNetworkElement(this);
            }

            public override string Name => "SetPlayerHome";

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                if (connection == NetmsgConnection.Server)
                {
                    var prop = GridHelper.GetProp(_propId.Value);
                    // The prop must belong to GroupHome and must not be owned by another player,
                    // or the request is ignored with no reply.
                    if (prop.PropType.HasGroup(GroupType.GroupHome) && !OwnershipGrid.BelongsToSomeoneElse(prop, EpicHelper.GetEpicAgent(sender).Player))
                    {
                        EpicConstructingController.SetPlayerHome(EpicHelper.GetEpicPlayer(sender), prop);
                    }
                }
                else if (connection == NetmsgConnection.Client)
                {
                    // The client logs the prop and its id before storing the id as the selected
                    // home.
                    DebugMessage.Add(GridHelper.GetProp(_propId.Value) + " sethome" + _propId.Value);
                    BelroTo.EpicMode.ClientController.MyPlayer.SelectedHome = _propId.Value;
                }
            }
        }
        /// <summary>
        /// Removes a prop for the sender if it is theirs or unowned and is near them.
        /// </summary>
        private class DeconstructPropNetworkAction : AbstractNetmsgAction
        {
            private GridTileIdNetworkElement _propId;

            public DeconstructPropNetworkAction()
            {
                _propId = new GridTileIdNetworkElement(this);
            }

            public override string Name => "DeconstructProp";

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                var prop = GridHelper.GetProp(_propId.Value);
                var epicCharacter = EpicHelper.GetEpicAgent(sender);
                // The distance is measured from the agent's PositionOrigin to the prop's
                // translation and must be under 30.
                if (!OwnershipGrid.BelongsToSomeoneElse(prop, epicCharacter.Player) && GeomHelper.GetDistance2D(epicCharacter.PositionOrigin, prop.Transform.Translation) < 30)
                {
                    // The prop is removed from the grid first, then its id is appended to the
                    // master server path.
                    prop.RemoveProp();
                    My.Gamemode.MasterServer.Post("api/Construction/DeconstructProp/" + prop.Id, "", null, null, false, false);
                }
            }
        }
    }
}
