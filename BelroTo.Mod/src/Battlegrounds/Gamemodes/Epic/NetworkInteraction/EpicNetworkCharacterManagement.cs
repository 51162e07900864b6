/*
 * Routes per-character data between a player's client and the server for the Epic gamemode. The
 * client asks for one family member's items, resources and AI settings, the server answers with
 * them, and the client sends edited AI settings back. Each handler finds the character by matching
 * the received long id against a Family: on the server it uses GetEpicPlayer(sender), and on the
 * client it uses MyPlayer. Constructing EpicNetworkCharacterManagement fills the four static
 * action properties, so it must run before any of them is used to send.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Ai;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Client;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Client.GUI.Panels;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Ai.Orders;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.NetworkInteraction
{
  internal class EpicNetworkCharacterManagement
  {
    public EpicNetworkCharacterManagement()
    {
      RequestCharacterInformation = new RequestCharacterInformationNetworkAction();
      ResponseCharacterInformation = new ResponseCharacterInformationNetworkAction();
      UpdateCharacterAiSettings = new UpdateCharacterAiSettingsNetworkAction();
      UpdateCharacterState = new UpdateCharacterStateNetworkAction();
    }


    /// <summary>
    /// These are static and only the constructor sets them, so a second construction replaces all
    /// four instances.
    /// </summary>
    public static AbstractNetmsgAction RequestCharacterInformation { get; private set; }
    public static AbstractNetmsgAction ResponseCharacterInformation { get; private set; }
    public static AbstractNetmsgAction UpdateCharacterAiSettings { get; private set; }
    public static AbstractNetmsgAction UpdateCharacterState { get; private set; }


    private class RequestCharacterInformationNetworkAction : AbstractNetmsgAction
    {
      public override string Name
      {
        get { return "RequestCharacterInformation"; }
      }

      public RequestCharacterInformationNetworkAction()
      {
        _id = new LongNetworkElement(this);
      }

      private readonly LongNetworkElement _id;

      public override void OnMessageReceived(Player sender, NetmsgConnection connection)
      {
        // This runs on the server. First throws if the sender's family has no character with this
        // id, so such a request ends in an exception and no reply is sent.
        EpicCharacter character = BelroTo.EpicMode.Server.GetEpicPlayer(sender).Family
          .First(epicCharacter => epicCharacter.Id == _id.Value);
        
        // The arguments follow the order in which ResponseCharacterInformationNetworkAction
        // creates its elements: id, items, resources, then AI settings.
        ResponseCharacterInformation.SendToClient(sender, _id.Value,
          character.ContainedItems.ToList(), character.ContainedResources.ToList(), character.AiSettings);
      }
    }


    private class ResponseCharacterInformationNetworkAction : AbstractNetmsgAction
    {
      public override string Name
      {
        get { return "ResponseCharacterInformation"; }
      }

      public ResponseCharacterInformationNetworkAction()
      {
        _id = new LongNetworkElement(this);

        _items = new ListNetworkElement<EpicItem>(
          this, 8, new GenericTransmissionTypeNetworkElement<EpicItem>(null));

        _epicResources = new ListNetworkElement<EpicResource>(
          this, 8, new EpicResourceNetworkElement(null, 16));

        _aiSettings =
          new GenericTransmissionTypeNetworkElement<EpicCharacterAiSettings>(
            this);
      }

      private readonly LongNetworkElement _id;
      private readonly ListNetworkElement<EpicItem> _items;
      private readonly ListNetworkElement<EpicResource> _epicResources;
      private readonly GenericTransmissionTypeNetworkElement<EpicCharacterAiSettings> _aiSettings;

      public override
        void OnMessageReceived(Player sender, NetmsgConnection connection)
      {
        // This runs on the client. The character is looked up in the local player's own family,
        // which must already hold the id the server echoed back, or First throws.
        var character = EpicClientController.Self.MyPlayer.Family
          .First(epicCharacter => epicCharacter.Id == _id.Value);

        character.SetItems(_items.Value);
        character.SetResources(_epicResources.Value);
        character.AiSettings = _aiSettings.Value;
        // The panel is refreshed only after items, resources and AI settings are stored on the
        // character. SaveOrdersOrder is called after that refresh.
        var characterManagementPanel = BelroTo.Game.GuiManager.GetControl<EpicCharacterManagementPanel>("CharacterManagement");
        characterManagementPanel.Update();
        characterManagementPanel.SaveOrdersOrder();
      }
    }

    private class UpdateCharacterStateNetworkAction : AbstractNetmsgAction
    {
      public override string Name
      {
        get { return "UpdateCharacterState"; }
      }

      public UpdateCharacterStateNetworkAction()
      {
        _id = new LongNetworkElement(this);
        _state = new ByteNetworkElement(this, 8);
        _inProp = new GridTileIdNetworkElement(this);
      }

      private readonly LongNetworkElement _id;
      private readonly ByteNetworkElement _state;
      private readonly GridTileIdNetworkElement _inProp;

      public override void OnMessageReceived(Player sender,
        NetmsgConnection connection)
      {
        var character =BelroTo.EpicMode.Server.GetEpicPlayer(sender).Family
          .First(epicCharacter => epicCharacter.Id == _id.Value);
      }
    }

    private class UpdateCharacterAiSettingsNetworkAction : AbstractNetmsgAction
    {
      public override string Name
      {
        get { return "UpdateCharacterAiSettings"; }
      }

      public UpdateCharacterAiSettingsNetworkAction()
      {
        _id = new LongNetworkElement(this);

        _aiSettings =
          new GenericTransmissionTypeNetworkElement<EpicCharacterAiSettings>(
            this);

        _ordersOrder = new ListNetworkElement<int>(this, 8, new IntNetworkElementBits(null, 8, -1));
        _restart = new BoolNetworkElement(this);
      }


      private readonly LongNetworkElement _id;
      private readonly GenericTransmissionTypeNetworkElement<EpicCharacterAiSettings> _aiSettings;
      private readonly BoolNetworkElement _restart;
      private readonly ListNetworkElement<int> _ordersOrder;
      public override void OnMessageReceived(Player sender,
        NetmsgConnection connection)
      {
        // First throws when the id is not in the sender's family, before any settings change.
        var character = BelroTo.EpicMode.Server.GetEpicPlayer(sender).Family
          .First(epicCharacter => epicCharacter.Id == _id.Value);


        // There are three cases. If the restart flag is set and the character is under AI control,
        // the new settings replace the old ones and run from their first order. If the flag is set
        // but the character is not AI-controlled, neither this branch nor the next matches, and
        // the final else only stores the settings without starting them.
        if (_restart.Value && character.ControlledState == ControlledState.Ai)
        {
          character.AiSettings = _aiSettings.Value;
          character.AiSettings.StartFromFirstOrder(character);
        }
        else if(!_restart.Value && character.AiSettings.CurrentOrder != null)
        {
          // Without the restart flag and with an order running, the running order is carried into
          // the new list when its position can be found.
          bool restarted = false;
          var oldOrders = _aiSettings.Value.Orders;

          // The code treats _ordersOrder as the previous index of each entry in the new list, so
          // finding the current index gives the order's new position. For example, _ordersOrder
          // [2, 0, 1] with CurrentOrderIndex 0 gives newOrderIndex 1.
          var newOrderIndex =
            _ordersOrder.Value.IndexOf(character.AiSettings.CurrentOrderIndex);

          // The incoming settings are taken whole and nothing is resumed in three cases: the
          // current index is not in _ordersOrder (-1), no orders arrived, or the position lies
          // past the end of the new list.
          if (newOrderIndex < 0 || oldOrders == null || newOrderIndex >= oldOrders.Count())
          {
            character.AiSettings = _aiSettings.Value;
          }

          else
          {
            // If the order at the new position matches the running one, the live instance is put
            // in its place so it keeps its progress. Otherwise the order at that position is
            // restarted once the list is installed.
            if (oldOrders[newOrderIndex].IsSame(
              character.AiSettings.CurrentOrder))
            {
              oldOrders[newOrderIndex] = character.AiSettings.CurrentOrder;
            }
            else
            {
              restarted = true;
            }

            // In this branch only Orders and CurrentOrderIndex are copied into the character's
            // existing settings object, and the other fields of the incoming settings are not
            // applied.
            character.AiSettings.Orders = oldOrders;
            character.AiSettings.CurrentOrderIndex = newOrderIndex;

            if (restarted)
            {
              character.AiSettings.RestartCurrentOrder(character);
            }
          }
        }
        else
        {
          character.AiSettings = _aiSettings.Value;
        }

        // This runs after every branch. The character's resulting orders are each mapped and
        // posted to the master server under the character id.
        My.Gamemode.MasterServer.SerializeAndPost("api/AiOrders/UpdateOrders/" + character.Id, character.AiSettings.Orders.Select((order) => order.Map()));
      }
    }
  }
}
