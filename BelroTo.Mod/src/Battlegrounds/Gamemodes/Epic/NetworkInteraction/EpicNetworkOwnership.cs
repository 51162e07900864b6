/*
 * Mirrors the server's land ownership areas on the client for the Epic gamemode. Each area is an
 * EpicOwnership stored under an int id in EpicClientController.Self.Ownerships. It is also added
 * to every OwnershipGridTile it covers and drawn as a land marker kept in
 * OwnershipGrid.Grid.Entities. SyncOwnership creates all three links, ChangeOwnershipOwner swaps
 * the owner and redraws the marker, and RemoveOwnership undoes the links, so an id must be synced
 * before either of the other messages names it. These handlers set an area's Player only to the
 * local player or to null.
 */
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Client;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.NetworkInteraction
{
  class EpicNetworkOwnership
  {
    public static AbstractNetmsgAction SyncOwnership {get; private set;}
    public static AbstractNetmsgAction RemoveOwnership {get; private set;}
    public static AbstractNetmsgAction ChangeOwnershipOwner {get; private set;}

    public EpicNetworkOwnership()
    {
      SyncOwnership = new SyncOwnershipNetworkAction();
      RemoveOwnership = new RemoveOwnershipNetworkAction();
      ChangeOwnershipOwner = new ChangeOwnershipOwnerNetworkAction();
    }

    private class SyncOwnershipNetworkAction : AbstractNetmsgAction
    {
      private BoolNetworkElement _isOwner;
      private IntNetworkElementBits _id;
      private Polygon2DNetworkElement _polygon;

      public SyncOwnershipNetworkAction()
      {
        _isOwner = new BoolNetworkElement(this);
        _id = new IntNetworkElementBits(this);
        _polygon = new Polygon2DNetworkElement(this);
      }

      public override string Name => "SyncOwnership";

      public override void OnMessageReceived(Player sender, NetmsgConnection connection)
      {
        Game.Message("SyncOwnership _isOwner " + _isOwner.Value.ToString());
        // Source stays null on the client. The message carries only whether the local player owns
        // the area, not who else might.
        EpicOwnership ownership = new EpicOwnership
          {LocalId = _id.Value, Player = _isOwner.Value ? EpicClientController.Self.MyPlayer : null, Polygon = _polygon.Value, Source = null};
        
        EpicClientController.Self.Ownerships[_id.Value] = ownership;
        
        foreach (OwnershipGridTile tile in ownership.AffectedTiles())
        {
          tile.Ownerships.Add(ownership);
        }
        
        // Green marks areas the local player owns and red marks any other. The marker entity is
        // stored against the ownership so later messages can find and remove it.
        OwnershipGrid.Grid.Entities.Add(ownership,  MarkersHelper.CreateLandMarker(ownership.Polygon, _isOwner.Value ? GuiColor.Green.Value : GuiColor.Red.Value, 0.1f, 0f));
      }
    }
    
    private class RemoveOwnershipNetworkAction : AbstractNetmsgAction
    {
      private IntNetworkElementBits _id;
      public RemoveOwnershipNetworkAction()
      {
        _id = new IntNetworkElementBits(this);
      }

      public override string Name => "RemoveOwnership";

      public override void OnMessageReceived(Player sender, NetmsgConnection connection)
      {
        EpicOwnership ownership = EpicClientController.Self.Ownerships[_id.Value];
        
        // Teardown mirrors SyncOwnership. The marker entity is removed from the scene before its
        // grid entry is dropped, because that entry is how the marker is found.
        SuperKludge.RemoveEntity(OwnershipGrid.Grid.Entities[ownership]);
        OwnershipGrid.Grid.Entities.Remove(ownership);
        
        foreach (OwnershipGridTile tile in ownership.AffectedTiles())
        {
          tile.Ownerships.Remove(ownership);
        }
        
        EpicClientController.Self.Ownerships.Remove(_id.Value);
      }
    }
    
    private class ChangeOwnershipOwnerNetworkAction : AbstractNetmsgAction
    {
      private IntNetworkElementBits _id;
      private BoolNetworkElement _isOwner;
      public ChangeOwnershipOwnerNetworkAction()
      {
        _id = new IntNetworkElementBits(this);
        _isOwner = new BoolNetworkElement(this);
      }

      public override string Name =>"ChangeOwnershipOwner";

      public override void OnMessageReceived(Player sender, NetmsgConnection connection)
      {
        Game.Message("ChangeOwnershipOwner " + _isOwner.Value.ToString());
        EpicOwnership ownership = EpicClientController.Self.Ownerships[_id.Value];
        // Nothing changes when the local player's ownership already matches the flag, for example
        // an area already held by MyPlayer with _isOwner true. Only a real change reaches the
        // redraw.
        if ((ownership.Player == EpicClientController.Self.MyPlayer) == _isOwner.Value)
        {
          return;
        }
        Game.Message("ChangeOwnershipOwner 2");
        
        ownership.Player = _isOwner.Value ? EpicClientController.Self.MyPlayer : null;
        
        // The old marker is removed before the new one, in the colour for the new owner, takes its
        // dictionary slot.
        SuperKludge.RemoveEntity(OwnershipGrid.Grid.Entities[ownership]);
        OwnershipGrid.Grid.Entities[ownership] = MarkersHelper.CreateLandMarker(ownership.Polygon, _isOwner.Value ? GuiColor.Green.Value : GuiColor.Red.Value, 0.1f, 0f);
      }
    }
  }
}
