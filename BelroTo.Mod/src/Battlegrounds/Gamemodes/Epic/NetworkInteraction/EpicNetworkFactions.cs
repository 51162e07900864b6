/*
 * Keeps the local player's faction in step with the server for the Epic gamemode. Constructing
 * EpicNetworkFactions fills two static actions: one sets MyPlayer.Faction to the received faction
 * info, and the other clears it to null. Both handlers run only on the client and throw if the
 * message arrived over any other connection.
 */
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Client;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.NetworkInteraction
{
  internal class EpicNetworkFactions
  {
    public EpicNetworkFactions()
    {
      PlayerChangedFaction = new PlayerChangedFactionNetworkAction();
      PlayerLeftFaction = new PlayerLeftFactionNetworkAction();
    }
    
    public static AbstractNetmsgAction PlayerChangedFaction { get; private set; }
    public static AbstractNetmsgAction PlayerLeftFaction { get; private set; }
    
    
    private class PlayerChangedFactionNetworkAction : AbstractNetmsgAction
    {
      public override string Name => "playerChangedFaction";

      public PlayerChangedFactionNetworkAction()
      {
        _faction = new GenericTransmissionTypeNetworkElement<EpicFactionInfo>(this);
      }
      
      private readonly GenericTransmissionTypeNetworkElement<EpicFactionInfo> _faction;

      public override void OnMessageReceived(Player sender, NetmsgConnection connection)
      {
        // Both handlers share this guard, so a receipt on the server raises an exception before
        // any client state is touched.
        if (connection != NetmsgConnection.Client)
        {
          throw new System.Exception("Should be client");
        }
		
        EpicFactionInfo faction = _faction.Value;
        Game.Message("playerChangedFaction " + faction);
        EpicClientController.Self.MyPlayer.Faction = faction;
      }
    }

    private class PlayerLeftFactionNetworkAction: AbstractNetmsgAction
    {
      public override string Name => "playerLeftFaction";

      public override void OnMessageReceived(Player sender, NetmsgConnection connection)
      {
        if (connection != NetmsgConnection.Client)
        {
          throw new System.Exception("Should be client");
        }

        Game.Message("playerLeftFaction ");
        // Null means the player belongs to no faction. This action has no network elements, so the
        // message carries only its name.
        EpicClientController.Self.MyPlayer.Faction = null;
      }
    }
  }
}
