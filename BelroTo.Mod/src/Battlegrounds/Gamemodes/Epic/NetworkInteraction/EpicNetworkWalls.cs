/*
 * Lets a player draw walls for a settlement they own in the Epic gamemode. The client sends
 * RequestWallDraftEditing, and the server checks that the ownership area under the player's agent
 * belongs to them. The server then replies through ResponseWallDraftEditing with a yes or no, the
 * settlement id and its current wall draft. On a yes the client opens the wall tool, and the
 * finished draft comes back in CreateWall, where the server checks it again before storing and
 * building it. Constructing EpicNetworkWalls fills the three static actions.
 */
using System;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Construction.WallTool;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Controllers;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities.Props;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.NetworkInteraction
{
  internal class EpicNetworkWalls
  {
    public EpicNetworkWalls()
    {
      RequestWallDraftEditing = new RequestWallDraftEditingNetworkAction();
      ResponseWallDraftEditing = new ResponseWallDraftEditingNetworkAction();
      CreateWall = new CreateWallNetworkAction();
    }


    public static AbstractNetmsgAction RequestWallDraftEditing { get; private set; }
    public static AbstractNetmsgAction ResponseWallDraftEditing { get; private set; }
    public static AbstractNetmsgAction CreateWall { get; private set; }


    private class RequestWallDraftEditingNetworkAction : AbstractNetmsgAction
    {
      public override string Name => "RequestWallDraftEditing";

      public override void OnMessageReceived(Player sender, NetmsgConnection connection)
      {
        // Ownership is taken at the sender's agent position, so the player must be standing inside
        // their own area when asking.
        var ownership = OwnershipGrid.GetOwnership(
          EpicHelper.GetEpicAgent(sender).Position.Translation);

        var player = BelroTo.EpicMode.Server.GetEpicPlayer(sender);

        // The request is refused if there is no area at that spot or the area is owned by another
        // player.
        if (ownership == null || ownership.Player != player)
        {
          // The arguments follow the response's element order: can-edit flag, settlement id, then
          // draft. On refusal the id is -1 and the draft is null.
          ResponseWallDraftEditing.SendToClient(sender, false, -1L /* error */, null);
        }
        else
        {
          // The cast assumes the area's source prop is a SettlementBaseProp; any other prop type
          // throws InvalidCastException.
          var settlement =
            ((SettlementBaseProp) ownership.Source.Prop).Settlement;

          ResponseWallDraftEditing.SendToClient(
            sender, true, settlement.Id, settlement.WallDraft);
        }
      }
    }


    private class ResponseWallDraftEditingNetworkAction : AbstractNetmsgAction
    {
      public override string Name => "ResponseWallDraftEditing";

      public ResponseWallDraftEditingNetworkAction()
      {
        _canEdit = new BoolNetworkElement(this);
        _settlementId = new LongNetworkElement(this, 48, -1L);
        _wallDraft = new NullableNetworkElement<WallDraft>(this,
          new GenericTransmissionTypeNetworkElement<WallDraft>(null));
      }


      private readonly BoolNetworkElement _canEdit;
      private readonly LongNetworkElement _settlementId;
      private readonly NullableNetworkElement<WallDraft> _wallDraft;


      public override void OnMessageReceived(Player sender,
        NetmsgConnection connection)
      {
        // A refusal shows a red message and returns here, so the wall tool does not open.
        if (!_canEdit.Value)
        {
          GeneralClientMessages.AddMessage(
            "You can't edit walls in this area. Own settlement is required", GuiColor.Red);
          return;
        }

        // An existing draft only adds a message. The flow continues and the draft is still passed
        // to the wall tool.
        if (_wallDraft.Value != null)
        {
          GeneralClientMessages.AddMessage(
            "Editing walls is not implemented yet", GuiColor.Red);
        }

        // The tool opens only from the Spawned or InQuickMenu states. In any other state a game
        // message is printed instead.
        if (Client.EpicClientController.Self.CurrentState ==
            Client.EpicClientController.EpicClientState.Spawned ||
            Client.EpicClientController.Self.CurrentState ==
            Client.EpicClientController.EpicClientState.InQuickMenu)
        {
          // SettlementId is set before Start, which receives the draft or null.
          Construction.WallTool.WallTool.Self.SettlementId =
            _settlementId.Value;
          Construction.WallTool.WallTool.Self.Start(_wallDraft.Value);
        }
        else
        {
          Game.Message("State is not 'Spawned', can't open wall tool");
        }
      }
    }


    private class CreateWallNetworkAction : AbstractNetmsgAction
    {
      public override string Name => "CreateWall";

      public CreateWallNetworkAction()
      {
        _settlementId = new LongNetworkElement(this, 48);
        _wall = new GenericTransmissionTypeNetworkElement<WallDraft>(this);
      }


      private readonly LongNetworkElement _settlementId;
      private readonly GenericTransmissionTypeNetworkElement<WallDraft> _wall;


      public override void OnMessageReceived(Player sender,
        NetmsgConnection connection)
      {
        // This runs on the server, and each failed check throws. Nothing is stored or built if the
        // sender is not the owner, the settlement already has a draft, or ValidateWallDraft
        // rejects the draft.
        var settlement = Server.EpicServerController.Self.Settlements[_settlementId.Value];

        if (settlement.Owner != BelroTo.EpicMode.Server.GetEpicPlayer(sender))
        {
          throw new Exception("Settlement doesnt belong to this player");
        }

        if (settlement.WallDraft != null)
        {
          throw new Exception("Settlement already has walls");
        }

        if (!EpicControllers.Walls.ValidateWallDraft(settlement, _wall.Value))
        {
          throw new Exception("Invalid wall draft");
        }

        // The draft is stored on the settlement before construction, so any later CreateWall for
        // this settlement fails the non-null check above.
        settlement.WallDraft = _wall.Value;

        EpicControllers.Walls.ConstructWallDraft(settlement, _wall.Value);
      }
    }
  }
}
