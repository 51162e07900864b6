/*
 * Drives a client voice-command menu and the server-side handling of voice-command messages.
 * InitializeSoundEvents reads voiceCommands.json into a fast list (VC1) and a category-to-commands
 * map (VC2), each command resolved to a SoundEvent. ClientInput then moves MenuState between
 * Closed, FastMenu, FirstLevel and SecondLevel from key clicks, and redraws the panel through
 * UpdateMenu. A chosen command is sent by sound id and name through the static VoiceCommand
 * action. On the server, the nested network actions check the connection, the sender's agent and a
 * send-rate limit, then play the sound on agents and relay chat.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using BelroTo.Mod.Gui1;
using BelroTo.Mod.Logic;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod.Battlegrounds.Logic.Commands
{

    public class VoiceCommands
    {
        /// <summary>
        /// These are static and reassigned by each constructor call, so the last VoiceCommands
        /// instance built owns the registered actions.
        /// </summary>
        public static AbstractNetmsgAction VoiceCommand;
        public static AbstractNetmsgAction MultipleRandomVoiceCommand;
        public static AbstractNetmsgAction RandomVoiceCommand;
        private const KeyCode Key0 = KeyCode.Key0;

        /// <summary>
        /// Starts as Closed, the enum's first value, so Open is false until a menu is opened.
        /// </summary>
        VoiceMenuState MenuState;
        private Dictionary<FirstLevelVoiceCommandInfo, List<SecondLevelVoiceCommandInfo>> _2levelMenuCommands = new Dictionary<FirstLevelVoiceCommandInfo, List<SecondLevelVoiceCommandInfo>>();
        /// <summary>
        /// The outer key is a category, the inner key a command within it. SendCommandToServer
        /// resolves a clicked command through both keys.
        /// </summary>
        private Dictionary<VoiceCommandsAction, Dictionary<VoiceCommandsAction, SoundEvent>> _2levelMenuSounds = new Dictionary<VoiceCommandsAction, Dictionary<VoiceCommandsAction, SoundEvent>>();
        private List<SecondLevelVoiceCommandInfo> _1levelMenuCommands = new List<SecondLevelVoiceCommandInfo>();
        /// <summary>
        /// Display names by command key. A VC1 key already named by VC2 keeps the VC2 name.
        /// </summary>
        private Dictionary<VoiceCommandsAction, string> _commandNames = new Dictionary<VoiceCommandsAction, string>();
        private static string SoundPath = BelroTo.GetDataPath("Sounds\\");
        /// <summary>
        /// This is static so the nested server actions can reach it without an instance. They pick
        /// random sounds from it.
        /// </summary>
        private static Dictionary<VoiceCommandsAction, SoundEvent> _1levelMenuSounds = new Dictionary<VoiceCommandsAction, SoundEvent>();
        private FlowLayoutPanel _panel;
        /// <summary>
        /// CloseMenu resets this to Shortcut_Key, which the SecondLevel branch treats as no
        /// category chosen.
        /// </summary>
        private VoiceCommandsAction FirstLevelSelection = VoiceCommandsAction.Aim;

        /// <summary>
        /// Sounds are loaded on every side. The GUI panel and input hook are built only off a
        /// dedicated server, so _panel exists only there.
        /// </summary>
        public VoiceCommands()
        {
            RegisterNetMessages();
            InitializeSoundEvents();
            if (!Game.IsDedicatedServer)
            {
                InitGui();
                // Gives ClientInput to BattleEvent.BattleFrameStarted, so menu keys are handled
                // from that event and not from a direct caller.
                BattleEvent.BattleFrameStarted(ClientInput, true);
            }
        }

        public SoundEvent GetL1SoundEvent(VoiceCommandsAction action)
        {
            return _1levelMenuSounds[action];
        }

        private void RegisterNetMessages()
        {
            VoiceCommand = new VoiceCommandNetworkAction();
            MultipleRandomVoiceCommand = new MultipleRandomVoiceCommandNetworkAction();
            RandomVoiceCommand = new RandomVoiceCommandNetworkAction();
        }

        public bool Open => MenuState != VoiceMenuState.Closed;

        private void InitGui()
        {
            _panel = new FlowLayoutPanel
            {
                Size = new Sdk.Gui.Size(200, 600),
                Margin = new Padding(25, 20, 25, 25),
                FlowDirection = FlowDirection.BottomUp,
                WidthTransform = DimensionTransform.Auto,
                Visible = false,
                Anchor = AnchorStyle.None
            };
            BelroTo.Game.NewGui.Add(_panel, Alignment.BottomRight);
        }

        /// <summary>
        /// Reads VC2 as a map from "Name,Key" strings (parsed by
        /// FirstLevelVoiceCommandInfoConverter) to command lists, and reads VC1 as a flat list. A
        /// duplicate command key within VC2 makes Add throw, while VC1 duplicates keep the first
        /// sound and name.
        /// </summary>
        public void InitializeSoundEvents()
        {
            _commandNames = new Dictionary<VoiceCommandsAction, string>();
            JObject VoiceCommandConfig = JObject.Parse(File.ReadAllText(SoundPath + "voiceCommands.json"));

            _2levelMenuCommands = VoiceCommandConfig["VC2"].ToObject<Dictionary<FirstLevelVoiceCommandInfo, List<SecondLevelVoiceCommandInfo>>>();
            foreach (KeyValuePair<FirstLevelVoiceCommandInfo, List<SecondLevelVoiceCommandInfo>> pair in _2levelMenuCommands)
            {
                _2levelMenuSounds.Add(pair.Key.Key, new Dictionary<VoiceCommandsAction, SoundEvent>());
                foreach (SecondLevelVoiceCommandInfo voiceCommand in pair.Value)
                {
                    // The lookup key is the configured VoicePreset string followed by the entry's
                    // Sound name, so switching presets picks a different sound set with the same
                    // names.
                    SoundEvent sound = SoundSystem._soundsDictionary[ManualConfig.MyConfig.VoicePreset + voiceCommand.Sound];
                    _2levelMenuSounds[pair.Key.Key].Add(voiceCommand.Key, sound);
                    _commandNames.Add(voiceCommand.Key, voiceCommand.ActionName);
                }
            }

            _1levelMenuCommands = VoiceCommandConfig["VC1"].ToObject<List<SecondLevelVoiceCommandInfo>>();
            foreach (var voiceCommand in _1levelMenuCommands)
            {
                SoundEvent sound = SoundSystem._soundsDictionary[ManualConfig.MyConfig.VoicePreset + voiceCommand.Sound];
                if (!_1levelMenuSounds.ContainsKey(voiceCommand.Key))
                    _1levelMenuSounds.Add(voiceCommand.Key, sound);
                if (!_commandNames.ContainsKey(voiceCommand.Key))
                    _commandNames.Add(voiceCommand.Key, voiceCommand.ActionName);
            }

        }

        /// <summary>
        /// Escape or the emote-menu key closes the menu before the switch, so the Closed branch
        /// still runs in that same frame. In Closed, holding Shortcut_Key and clicking a fast
        /// command sends it without opening any menu.
        /// </summary>
        private void ClientInput(float time)
        {
            if (InputHandler.KeyClicked(KeyCode.Escape) || EmoteCommandInputHandler.KeyClicked(EmoteCommandsAction.Open_Emotes_Menu))
            {
                CloseMenu();
            }

            switch (MenuState)
            {
                case VoiceMenuState.Closed:
                    if (VoiceCommandsInputHandler.KeyClicked(VoiceCommandsAction.Open_Fast_Commands))
                    {
                        OpenVC1Menu();
                    }

                    if (VoiceCommandsInputHandler.KeyClicked(VoiceCommandsAction.Open_Command_Catagories))
                    {
                        OpenVC2Menu();
                    }
                    if (VoiceCommandsInputHandler.KeyDown(VoiceCommandsAction.Shortcut_Key))
                    {
                        // Sends each fast command clicked in this frame, so two keys clicked
                        // together send two commands.
                        foreach (var vcAction in VoiceCommandsInputConfig.FastCommands)
                        {
                            if (VoiceCommandsInputHandler.KeyClicked(vcAction))
                            {
                                VoiceCommand.SendToServer(_1levelMenuSounds[vcAction].Id, _commandNames[vcAction]);
                            }
                        }
                    }
                    break;

                case VoiceMenuState.FastMenu:
                    if (VoiceCommandsInputHandler.KeyClicked(VoiceCommandsAction.Open_Fast_Commands))
                    {
                        CloseMenu();
                    }

                    // The fast menu is checked for closing first, then replaced by the category
                    // menu if that key was also clicked.
                    if (VoiceCommandsInputHandler.KeyClicked(VoiceCommandsAction.Open_Command_Catagories))
                    {
                        CloseMenu();
                        OpenVC2Menu();
                    }
                    foreach (var vcAction in VoiceCommandsInputConfig.FastCommands)
                    {
                        if (VoiceCommandsInputHandler.KeyClicked(vcAction))
                        {
                            VoiceCommand.SendToServer(_1levelMenuSounds[vcAction].Id, _commandNames[vcAction]);
                            CloseMenu();
                        }
                    }
                    break;

                case VoiceMenuState.FirstLevel:
                    if (VoiceCommandsInputHandler.KeyClicked(VoiceCommandsAction.Open_Command_Catagories))
                    {
                        CloseMenu();
                        return;
                    }
                    if (VoiceCommandsInputHandler.KeyClicked(VoiceCommandsAction.Open_Fast_Commands))
                    {
                        CloseMenu();
                        OpenVC1Menu();
                        return;
                    }
                    // Each clicked category calls SwitchToSecondLevel, so if several are clicked
                    // the last one in CommandsCategories wins.
                    foreach (var vcAction in VoiceCommandsInputConfig.CommandsCategories)
                    {
                        if (VoiceCommandsInputHandler.KeyClicked(vcAction))
                        {
                            SwitchToSecondLevel(vcAction);
                        }
                    }
                    break;

                case VoiceMenuState.SecondLevel:
                    // This branch does not return. CloseMenu sets FirstLevelSelection to
                    // Shortcut_Key, so the check below closes again and returns before any command
                    // is read.
                    if (VoiceCommandsInputHandler.KeyClicked(VoiceCommandsAction.Open_Command_Catagories))
                    {
                        CloseMenu();
                    }

                    if (VoiceCommandsInputHandler.KeyClicked(VoiceCommandsAction.Open_Fast_Commands))
                    {
                        CloseMenu();
                        OpenVC1Menu();
                        return;
                    }
                    if (FirstLevelSelection == VoiceCommandsAction.Shortcut_Key)
                    {
                        CloseMenu();
                        return;
                    }
                    // CommandsByCategory must have an entry for every category that can be
                    // selected, because it is indexed directly.
                    foreach (var vcAction in VoiceCommandsInputConfig.CommandsByCategory[FirstLevelSelection])
                    {
                        if (VoiceCommandsInputHandler.KeyClicked(vcAction))
                        {
                            SendCommandToServer(vcAction);
                            CloseMenu();
                        }
                    }
                    break;
            }
        }

        public void CloseMenu()
        {
            FirstLevelSelection = VoiceCommandsAction.Shortcut_Key;
            MenuState = VoiceMenuState.Closed;
            _panel.Visible = false;
        }

        /// <summary>
        /// A command that is not under the current category in the loaded config is dropped without
        /// sending anything.
        /// </summary>
        private void SendCommandToServer(VoiceCommandsAction selected)
        {
            if (_2levelMenuSounds==null || !_2levelMenuSounds.ContainsKey(FirstLevelSelection) || !_2levelMenuSounds[FirstLevelSelection].ContainsKey(selected))
            {
                return;
            }
            var sound = _2levelMenuSounds[FirstLevelSelection][selected];
            VoiceCommand.SendToServer(sound.Id, _commandNames[selected]);
        }

        /// <summary>
        /// Opens only when the local player has an agent. An expanded quest log is toggled so the
        /// two panels do not overlap.
        /// </summary>
        private void OpenVC1Menu()
        {
            if (Network.MyPlayer.Agent == null)
            {
                return;
            }
            MenuState = VoiceMenuState.FastMenu;
            UpdateMenu(_1levelMenuCommands.Select(CommandLabel).ToList());
            _panel.Visible = true;
            if (BelroTo.Game.QuestLog?.ExpandedView == true)
            {
                BelroTo.Game.QuestLog.ToggleView();
            }
        }

        private void OpenVC2Menu()
        {
            if (Network.MyPlayer.Agent == null)
            {
                return;
            }
            MenuState = VoiceMenuState.FirstLevel;
            UpdateMenu(_2levelMenuCommands.Keys.Select(CommandLabel).ToList());
            _panel.Visible = true;
            if (BelroTo.Game.QuestLog?.ExpandedView == true)
            {
                BelroTo.Game.QuestLog.ToggleView();
            }
        }

        /// <summary>
        /// Produces the action name followed by the bound key's PrettyName in parentheses. Every
        /// command key needs an entry in Bindings.
        /// </summary>
        private static string CommandLabel(SecondLevelVoiceCommandInfo info)
        {
            return info.ActionName + " (" + VoiceCommandsInputConfig.Bindings[info.Key].PrettyName() + ")";
        }

        private static string CommandLabel(FirstLevelVoiceCommandInfo info)
        {
            return info.ActionName + " (" + VoiceCommandsInputConfig.Bindings[info.Key].PrettyName() + ")";
        }

        /// <summary>
        /// Rebuilds the panel from nothing each time. The buttons are only labels: selection comes
        /// from key clicks in ClientInput, not from button events.
        /// </summary>
        private void UpdateMenu(List<string> labels)
        {
            _panel.Children.Clear();
            foreach (var label in labels)
            {
                var button = new Button(Appearances.HudButtonSmall)
                {
                    Text = label,
                    Anchor = default(AnchorStyle)
                };
                _panel.Children.Add(button);
            }
        }

        /// <summary>
        /// The state becomes SecondLevel even when no VC2 category matches. In that case
        /// FirstOrDefault returns a pair with a null Key, and the panel keeps showing the category
        /// labels.
        /// </summary>
        private void SwitchToSecondLevel(VoiceCommandsAction selected)
        {
            Game.Message("SwitchToSecondLevel selected " + selected);
            FirstLevelSelection = selected;
            MenuState = VoiceMenuState.SecondLevel;
            var category = _2levelMenuCommands.FirstOrDefault(pair => pair.Key.Key == selected);
            if (category.Key != null)
            {
                UpdateMenu(category.Value.Select(CommandLabel).ToList());
            }
        }

        /// <summary>
        /// The TypeConverter lets Json.NET turn each VC2 property name into this key type.
        /// </summary>
        [TypeConverter(typeof(FirstLevelVoiceCommandInfoConverter))]
        public class FirstLevelVoiceCommandInfo
        {
            public string ActionName
            {
                get;
                set;
            }
            public VoiceCommandsAction Key
            {
                get;
                set;
            }

            public FirstLevelVoiceCommandInfo()
            {
            }
        }

        public class FirstLevelVoiceCommandInfoConverter : TypeConverter
        {
            public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
            {
                if (sourceType == typeof(string))
                    return true;

                return base.CanConvertFrom(context, sourceType);
            }

            /// <summary>
            /// Splits on commas: "Orders,Aim" gives ActionName "Orders" and Key Aim. A name
            /// containing a comma breaks this, because the second piece must then parse as an enum
            /// name.
            /// </summary>
            public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
            {
                if (value is string)
                {
                    var splitvalues = ((string)value).Split(',');
                    return new FirstLevelVoiceCommandInfo { ActionName = splitvalues[0], Key = (VoiceCommandsAction)Enum.Parse(typeof(VoiceCommandsAction), splitvalues[1]) };
                }

                return base.ConvertFrom(context, culture, value);
            }

            /// <summary>
            /// Writes the same "Name,Key" form that ConvertFrom reads, so the two round-trip.
            /// </summary>
            public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
            {
                if (destinationType == typeof(string))
                {
                    return ((FirstLevelVoiceCommandInfo)value).ActionName + ',' + ((FirstLevelVoiceCommandInfo)value).Key;
                }
                return base.ConvertTo(context, culture, value, destinationType);
            }
        }

        public class SecondLevelVoiceCommandInfo
        {
            public string Sound
            {
                get;
                set;
            }

            public string ActionName
            {
                get;
                set;
            }

            /// <summary>
            /// Lets the JSON give the key as the enum name and not as a number.
            /// </summary>
            [JsonConverter(typeof(StringEnumConverter))]
            public VoiceCommandsAction Key
            {
                get;
                set;
            }

            public SecondLevelVoiceCommandInfo()
            {

            }
        }

        /// <summary>
        /// Plays one random fast-menu sound on the sender's agent. The message carries no fields.
        /// </summary>
        private class RandomVoiceCommandNetworkAction : AbstractNetmsgAction
        {
            public override string Name => "RandomVoiceCommandNetworkAction";

            /// <summary>
            /// Only a message arriving on the Server connection is handled. Any other connection
            /// throws, and a dead or missing sender agent is ignored.
            /// </summary>
            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                if (connection != NetmsgConnection.Server)
                {
                    throw new Exception("Should be server!");
                }
                if (sender.Agent == null || !sender.Agent.IsAlive)
                {
                    Game.Message("RandomVoiceCommandNetworkAction null sender");
                    return;
                }
                var times = sender.Agent.Get<HumanAgentData>().VoiceCommandTime;

                // Rejects a message once more than three sends are recorded and the second-to-last
                // was under 10 time units ago. For times [100, 105, 110, 112], at time 115, 110 +
                // 10 > 115, so the message is rejected; at time 121 it is allowed. This action
                // checks the list but does not add to it.
                if (times.Count > 3 && times[times.Count - 2] + 10 > World.Time)
                {
                    Game.Message(" too much VoiceCommands !! ");
                    return;
                }

                var randomSound = VoiceCommands._1levelMenuSounds.GetRandom();
                var soundEvent = SoundSystem._soundEvents[randomSound.Id];

                SoundTrigger.PlayAgentSoundSynced(new List<SoundEvent> { soundEvent }, sender.Agent, true);
            }


        }

        /// <summary>
        /// Plays a random fast-menu sound on nearby agents, up to the count carried in the message.
        /// </summary>
        private class MultipleRandomVoiceCommandNetworkAction : AbstractNetmsgAction
        {
            private IntNetworkElementBits _numberOfSounds;

            public override string Name => "MultipleRandomVoiceCommand";

            public MultipleRandomVoiceCommandNetworkAction()
            {
                _numberOfSounds = new IntNetworkElementBits(this, 32, 0);
            }

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                if (connection != NetmsgConnection.Server)
                {
                    throw new Exception("Should be server!");
                }
                if (sender.Agent == null || !sender.Agent.IsAlive)
                {
                    return;
                }
                var rand = new Random();
                // Takes agents within range 30 of the sender's control position. A count of zero
                // or a negative count leaves none through Take.
                var agentList = sender.ControlPosition.GetAgentInRange(30).ToList();

                if (agentList.Count > _numberOfSounds.Value)
                {
                    agentList = agentList.Take(_numberOfSounds.Value).ToList();
                }


                foreach (var receiverAgent in agentList)
                {
                    if (receiverAgent == null)
                        continue;

                    // Each receiver gets its own independent pick, so agents may hear different
                    // sounds.
                    var listenedSound = VoiceCommands._1levelMenuSounds.ElementAt(rand.Next(VoiceCommands._1levelMenuSounds.Count)).Value;
                    var soundEvent = SoundSystem._soundEvents[listenedSound.Id];

                    if (soundEvent == null)
                        continue;


                    SoundTrigger.PlayAgentSoundSynced(new List<SoundEvent> { soundEvent }, receiverAgent, true);
                }
            }
        }

        /// <summary>
        /// Carries a sound id and a chat text from a client's chosen command. The server plays the
        /// sound on the sender and relays the text.
        /// </summary>
        private class VoiceCommandNetworkAction : AbstractNetmsgAction
        {
            private IntNetworkElementBits _soundId;
            private StringNetworkElement _message;

            public override string Name => "VoiceCommand";

            public VoiceCommandNetworkAction()
            {
                // 32 bits holds any int id. The range check in OnMessageReceived keeps out ids
                // that are not valid.
                _soundId = new IntNetworkElementBits(this, 32, 0);
                _message = new StringNetworkElement(this);
            }

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                if (connection != NetmsgConnection.Server)
                {
                    throw new Exception("Should be server!");
                }
                if (sender.Agent == null || !sender.Agent.IsAlive)
                {
                    return;
                }
                var times = sender.Agent.Get<HumanAgentData>().VoiceCommandTime;

                if (times.Count > 3 && times[times.Count - 2] + 10 > World.Time)
                {
                    Game.Message(" too much VoiceCommands !! ");
                    return;
                }
                var soundId = _soundId.Value;
                // Ids outside 0 to Count - 1 are ignored, because the received value is used as an
                // index.
                if (soundId < 0 || soundId >= SoundSystem._soundEvents.Count())
                {
                    return;
                }
                var soundEvent = SoundSystem._soundEvents[soundId];
                if (soundEvent == null)
                {
                    return;
                }

                SoundTrigger.PlayAgentSoundSynced(new List<SoundEvent> { soundEvent }, sender.Agent, true);


                // Records the send time only after the sound plays, so rejected or invalid
                // messages do not count toward the rate limit above.
                sender.Agent.Get<HumanAgentData>().VoiceCommandTime.Add((float)World.Time);
                // Relays the client-supplied text with the sender's id to initialized clients
                // through the chat voice-command action.
                IngameChat.ChatVoiceCommand.SendToInitializedClients(sender.Id, _message.Value);
            }
        }

        private enum VoiceMenuState
        {
            Closed,
            FastMenu,
            FirstLevel,
            SecondLevel
        }
    }
}
