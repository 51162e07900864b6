/*
 * Carries chat between players over the network and shows it in the chat panel. The constructor
 * creates both network actions in static fields, builds the panel unless running as a dedicated
 * server, and loads stop words from stopWords.json when that file exists.
 * ChatMessageNetworkAction, on the server, records activity, rejects muted senders, validates the
 * chat type, and mutes and reports senders whose text contains a stop word; otherwise it forwards
 * the message to the other clients. On clients it validates the type and hands the message to
 * ReceiveMessageFromPlayer. VoiceCommandNetworkAction is client-only and shows a command only when
 * both players share a nonzero squad.
 */
using System;
using System.Linq;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.IO;
using BelroTo.Mod.Gui1.Controls.Hud;
using Color = BelroTo.Sdk.Color;

namespace BelroTo.Mod
{
  class IngameChat
  {
    /// <summary>
    /// The list stays empty, and so filters nothing, unless the data file exists.
    /// </summary>
    private static List<String> StopWords = new List<string>();

    public static AbstractNetmsgAction ChatMessage;
    public static AbstractNetmsgAction ChatVoiceCommand;

    public ChatPanel Panel { get; }

    /// <summary>
    /// Each new instance replaces the static actions, rebinding them to itself.
    /// </summary>
    public IngameChat()
    {
      ChatMessage = new ChatMessageNetworkAction(this);
      ChatVoiceCommand = new VoiceCommandNetworkAction(this);
      if (!global::BelroTo.Sdk.Internals.Game.IsDedicatedServer)
        Panel = new ChatPanel(); 

      var stopWordsDatafile = BelroTo.GetDataPath("stopWords.json");
      if (File.Exists(stopWordsDatafile))
        StopWords = JsonConvert.DeserializeObject<List<string>>(File.ReadAllText(stopWordsDatafile));
    }

    void ReceiveMessageFromPlayer(Player player, String message, IngameChatModular.ChatType type)
    {
      if (player == null)
      {
        global::BelroTo.Sdk.Internals.Game.Message("ReceiveMessageFromPlayer with null player");
        return;
      }
      var playerData = player.Get<PlayerData>();
      if (playerData == null)
      {
        global::BelroTo.Sdk.Internals.Game.Message("ReceiveMessageFromPlayer with null PlayerData");
        if (player.UserData != null)
        {
          global::BelroTo.Sdk.Internals.Game.Message("... but is of type " + player.UserData.GetType().ToString());
        }
        global::BelroTo.Sdk.Internals.Game.Message("... and has name " + player.Name + " and player.id " + player.Id);
        return;
      }

      global::BelroTo.Sdk.Internals.Game.Message("ReceiveMessageFromPlayer");
      // Automuted players are filtered on the receiving side: their messages are dropped before
      // anything is shown.
      if (BelroTo.Game.ChatAutomute != null)
      {
        if (BelroTo.Game.ChatAutomute.MutedPlayers.Contains(player.Id))
        {
          return;
        }
      }
      PlayerData data = player.Get<PlayerData>();

      // Global uses the sender's team color if the team exists and is active, otherwise AliceBlue.
      // Team is shown only when the local player's team equals the sender's team. System has no
      // name and is shown in red.
      switch (type)
      {
        case IngameChatModular.ChatType.Global:
          Color teamColor = Color.AliceBlue;
          if (data.Team != null && data.Team.Active)
            teamColor = data.Team.GuiColor;
          Panel.Add(data.GetName(teamColor), message, teamColor);
          break;

        case IngameChatModular.ChatType.Team:
          Team playerTeam = Network.MyPlayer.Get<PlayerData>().Team;
          Team chatTeam = data.Team;
          if (playerTeam != null && chatTeam != null && playerTeam == chatTeam)
          {
            Color squadColor = new Color(60/* = #3C*/, 131/* = #83*/, 21/* = #15*/);
            Panel.Add(data.GetName(squadColor), message, squadColor);
          }
          break;
        case IngameChatModular.ChatType.System:
          Panel.Add("", message, Color.Red);
          break;

        default: break;
      }
    }

    class VoiceCommandNetworkAction : AbstractNetmsgAction
    {
      public VoiceCommandNetworkAction(IngameChat ingameChat)
      {
        _ingameChat = ingameChat;
        _id = new IntNetworkElementBits(this, 32);
        _message = new StringNetworkElement(this);
      }

      public override string Name
      {
        get
        {
          return "ChatVoiceCommand";
        }
      }

      private IntNetworkElementBits _id;
      private StringNetworkElement _message;
      private IngameChat _ingameChat;

      public override void OnMessageReceived(Player sender, NetmsgConnection connection)
      {
        // Voice commands are handled only on clients; receiving one in the server connection
        // context throws.
        if (connection == NetmsgConnection.Server)
          throw new SystemException("Must be client!");

        string message = _message.Value;
        int playerId = _id.Value;

        global::BelroTo.Sdk.Internals.Game.Message("ChatVoiceCommand");
        // The displayed player comes from the id carried in the message, not from sender; sender
        // is used only as a null gate.
        Player sourcePlayer = Network.Players.FirstOrDefault(candidate => candidate.Id == playerId);

        if (sender == null)
          return;

        if (ManualConfig.MyConfig.DisableChatVoiceCommands) 
          return;

        // Voice commands only works in the same squad
        if (Network.MyPlayer.Agent != null && Network.MyPlayer.Agent.GetPlayerData<BattlegroundsPlayerData>() != null && 
          Network.MyPlayer.Agent.GetPlayerData<BattlegroundsPlayerData>().Squad != 0 &&
          (
          sourcePlayer == null
          || sourcePlayer.Agent?.GetPlayerData<BattlegroundsPlayerData>()?.Squad != 0
          )
          && Network.MyPlayer.Agent.GetPlayerData<BattlegroundsPlayerData>().Squad == sourcePlayer?.Agent?.GetPlayerData<BattlegroundsPlayerData>()?.Squad
          )
          _ingameChat.ReceiveMessageFromPlayer(sourcePlayer, message, IngameChatModular.ChatType.Team);
      }
    }

    class ChatMessageNetworkAction : AbstractNetmsgAction
    {
      public ChatMessageNetworkAction(IngameChat ingameChat)
      {
        _ingameChat = ingameChat;
        _id = new IntNetworkElementBits(this, 32);
        _message = new StringNetworkElement(this);
        _type = new StringNetworkElement(this);
      }

      public override string Name
      {
        get
        {
          return "ChatMessage";
        }
      }

      private IntNetworkElementBits _id;
      private StringNetworkElement _message;
      private IngameChat _ingameChat;
      private StringNetworkElement _type;

      public override void OnMessageReceived(Player sender, NetmsgConnection connection)
      {
        if (ManualConfig.MyConfig.DisableChat) 
          return;

        string message = _message.Value;

        if (Network.IsServer)
        {
          var playerData = sender.Get<PlayerData>();
          // The match is case-insensitive and exact, and it only records the time it happened.
          if (playerData != null && message.ToLower() == "for glory and honour!")
          {
            playerData.LastForGloryAndHonourMessage = World.Time;
          }
          if (playerData != null)
          {
            // LastActive is updated before the mute check, so muted senders still count as active.
            sender.Get<PlayerData>().LastActive = global::BelroTo.Sdk.Internals.Engine.Time;
            if (playerData.MutedUntil > DateTime.UtcNow)
            {
              // A muted sender gets a System notice sent back to them alone, and the message goes
              // no further.
              ChatMessage.SendToClient(sender, sender.Id, $"You are currently muted.", IngameChatModular.ChatType.System.ToString());
              return;
            }
          }

          IngameChatModular.ChatType chatType;
          // The type must parse and be a defined value (TryParse accepts numeric strings that
          // IsDefined may reject). It must also not be System, so clients cannot send
          // system-styled messages.
          if (!Enum.TryParse(_type.Value, out chatType)
              || !Enum.IsDefined(typeof(IngameChatModular.ChatType), chatType)
              || chatType == IngameChatModular.ChatType.System)
          {
            return;
          }

          // Spaces are removed before matching, so a stop word split by spaces still matches.
          // Contains is case-sensitive.
          string sanityCheck = message.Replace(" ", string.Empty);

          if (StopWords.Any(a => sanityCheck.Contains(a)))
          {
            if (playerData != null)
            {
              // The two-hour mute is applied locally and also posted to the master server, and the
              // message is dropped.
              playerData.MutedUntil = DateTime.UtcNow.AddHours(2);
            }

            // Note: There is currently no communication back from the MasterServer :( To communicate it back, we could possibly use Steam group chat event, or some other semaphore method. Keeping things simple for now.
            My.MasterServer.Post("api/KickBan/MutePlayer?steamId=" + sender.SteamId.ProcessSteamId(), "");
            return;
          }

          // The message goes to every initialized client except the server and the sender,
          // carrying the sender's id so receivers can look up the name.
          ChatMessage.SendToInitializedClientsExcludeServerAndPlayer(sender, sender.Id, message, chatType.ToString());
        }
        else
        {
          int playerId = _id.Value;
          Player player = Network.Players.FirstOrDefault(candidate => candidate.Id == playerId);
          if (sender != null)
          {
            IngameChatModular.ChatType type;
            // System is allowed here because the server delivers its mute notice as a System
            // message.
            if (!Enum.TryParse(_type.Value, out type)
                || !Enum.IsDefined(typeof(IngameChatModular.ChatType), type))
            {
              return;
            }
            // A player id that matches nobody gives a null player, which ReceiveMessageFromPlayer
            // logs and ignores.
            _ingameChat.ReceiveMessageFromPlayer(player, message, type);
          }
        }
      }
    }
  }
}
