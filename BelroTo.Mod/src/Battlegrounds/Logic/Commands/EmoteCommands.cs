/*
 * Loads emote definitions from a JSON file, keeps the ones whose animation asset exists, and lets
 * a client pick one from a side menu or with a held shortcut key. A pick is sent over the network
 * as an animation name plus a display name. On receipt, the nested network action checks the
 * animation path, looks up the agent action and starts it on the sender's agent as a looping
 * special action. The constructor registers the network message on every instance, but builds the
 * GUI, loads emotes and hooks per-frame input only on instances that are not a dedicated server.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BelroTo.Mod.Gui1;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using System.IO;
using System.Collections.Generic;
using System.Linq;

namespace BelroTo.Mod.Battlegrounds.Logic.Commands
{
    internal class EmoteCommands
    {
        /// <summary>
        /// Ends in a backslash, so the JSON file name is appended to it directly.
        /// </summary>
        private static string EmotesPath = BelroTo.GetDataPath("Emotes\\");
        /// <summary>
        /// Both the client asset check and the received-message lookup put this prefix in front of
        /// the JSON "Emote" value, so JSON entries hold only names relative to the emotes folder.
        /// </summary>
        public static string ActionPath = "/mod/characters/newmale/Animations/emotes/";
        private bool menuOpen = false;
        public bool Open => menuOpen;

        /// <summary>
        /// Filled in step with _emoteNames, so both dictionaries share the same keys and one
        /// ContainsKey check covers both lookups.
        /// </summary>
        private Dictionary<EmoteCommandsAction, string> _emoteActions = new Dictionary<EmoteCommandsAction, string>();
        private Dictionary<EmoteCommandsAction, string> _emoteNames = new Dictionary<EmoteCommandsAction, string>();


        /// <summary>
        /// Static, so it is shared by every EmoteCommands instance; RegisterNetMessages sets it and
        /// the client input paths send through it.
        /// </summary>
        private static AbstractNetmsgAction EmoteCommand;

        public EmoteCommands()
        {
            RegisterNetMessages();

            if (Game.IsDedicatedServer) return; // do not do anything below, because it creates client stuff on a server, that is why we need this

            InitGui();
            InitializeEmoteEvents();
            // ClientInput then runs on each battle frame.
            BattleEvent.BattleFrameStarted(ClientInput);
        }
        private void RegisterNetMessages()
        {
            EmoteCommand = new EmoteCommandNetworkAction();

        }

        #region GUI

        private FlowLayoutPanel _panel;

        private void InitGui()
        {
            _panel = new FlowLayoutPanel();
            _panel.Size = new Size(200, 600);
            _panel.Margin = new Padding(25, 20, 25, 25);
            _panel.FlowDirection = FlowDirection.TopToBottom;
            _panel.WidthTransform = DimensionTransform.ShrinkWrap;
            _panel.Visible = false;
            _panel.Anchor = AnchorStyle.TopLeft;
            BelroTo.Game.NewGui.Add(_panel, Alignment.MiddleLeft);
        }


        #endregion


        public void InitializeEmoteEvents()
        {
            _emoteNames = new Dictionary<EmoteCommandsAction, string>
            {
            };
            // Expects an object with an "emotes" array whose elements carry "Emote", "Key" and
            // "ActionName". A missing file or a missing "emotes" entry throws, and the throw
            // leaves the constructor.
            JToken[] emotes = JObject.Parse(File.ReadAllText(EmotesPath + "emoteCommands.json"))["emotes"].ToArray();

            for (int i = 0; i < emotes.Length; i++)
            {
                string animation = emotes[i]["Emote"].ToString(); //the animation

                // An entry whose animation asset is not found is skipped without a message.
                if (Assets.TryGet<AgentAction>(ActionPath + animation) != null)
                {
                    // "Key" must name an EmoteCommandsAction member, or Enum.Parse throws. A Key
                    // that repeats within the JSON makes the Add calls below throw.
                    EmoteCommandsAction emoteCommand = (EmoteCommandsAction)System.Enum.Parse(typeof(EmoteCommandsAction), emotes[i]["Key"].ToString());
                    string name = emotes[i]["ActionName"].ToString();
                    _emoteNames.Add(emoteCommand, name);
                    _emoteActions.Add(emoteCommand, animation);
                }
            }

        }


        private void ClientInput(float time)
        {
            // The close check runs first, so Escape or a voice-command menu key hides the emote
            // menu in the same frame.
            if (
                InputHandler.KeyClicked(KeyCode.Escape) ||
                VoiceCommandsInputHandler.KeyClicked(VoiceCommandsAction.Open_Fast_Commands) ||
                VoiceCommandsInputHandler.KeyClicked(VoiceCommandsAction.Open_Command_Catagories)
            )
            {
                CloseMenu();
            }

            // Toggles the menu. OpenMenu may leave it closed when the local player has no agent.
            if (EmoteCommandInputHandler.KeyClicked(EmoteCommandsAction.Open_Emotes_Menu))
            {
                if (menuOpen)
                    CloseMenu();
                else OpenMenu();
            }

            if (menuOpen)
            {
                // FastCommands that were not loaded from JSON are missing from _emoteActions, and
                // pressing one does nothing.
                foreach (var emoteCommand in EmoteCommandInputConfig.FastCommands)
                {
                    if (EmoteCommandInputHandler.KeyClicked(emoteCommand) && _emoteActions.ContainsKey(emoteCommand))
                    {
                        EmoteCommand.SendToServer(_emoteActions[emoteCommand], _emoteNames[emoteCommand]);

                        // Movement is reset as the emote is sent, and the menu closes after any
                        // sent emote.
                        PlayerControl.ResetMovement();
                        CloseMenu();
                    }
                }
            }
            else if (EmoteCommandInputHandler.KeyDown(EmoteCommandsAction.Shortcut_Key))
            {
                // Menu closed: holding Shortcut_Key and clicking a fast-command key sends that
                // emote directly, with the same lookups as the open-menu path.
                foreach (var emoteCommand in EmoteCommandInputConfig.FastCommands)
                {
                    if (EmoteCommandInputHandler.KeyClicked(emoteCommand) && _emoteActions.ContainsKey(emoteCommand))
                    {
                        EmoteCommand.SendToServer(_emoteActions[emoteCommand], _emoteNames[emoteCommand]);
                        PlayerControl.ResetMovement();

                        CloseMenu();
                    }
                }
            }
        }



        private void UpdateMenu(List<string> labels)
        {
            // The buttons are rebuilt from scratch on every open, so label or binding changes show
            // up the next time the menu opens.
            _panel.Children.Clear();

            foreach (var label in labels)
            {
                var btn = new Button(Appearances.HudButtonSmall)
                {
                    Text = label,
                    Anchor = AnchorStyle.None

                };

                _panel.Children.Add(btn);

            }
        }

        public void CloseMenu()
        {
            _panel.Visible = false;
            menuOpen = false;
        }

        /// <summary>
        /// Builds a label from the display name and the bound key, e.g. name "Wave" with a binding
        /// whose PrettyName is "F1" gives "Wave (F1)".
        /// </summary>
        private static string CommandLabel(KeyValuePair<EmoteCommandsAction, string> info) =>
            info.Value + " (" + EmoteCommandInputConfig.Bindings[info.Key].PrettyName() + ")";

        private void OpenMenu()
        {
            // Without a local agent the menu stays hidden and menuOpen stays false.
            if (Network.MyPlayer.Agent == null) return;
            _panel.Visible = true;
            menuOpen = true;
            var labels = new List<string>();
            foreach (var emote in _emoteNames)
            {
                labels.Add(CommandLabel(emote));

            }
            UpdateMenu(labels);
            // If the quest log is in its expanded view, it is toggled out of it when this menu
            // opens.
            if (BelroTo.Game.QuestLog?.ExpandedView ?? false)
            {
                BelroTo.Game.QuestLog.ToggleView();
            }
        }

        //NetMessage action
        private class EmoteCommandNetworkAction : AbstractNetmsgAction
        {
            /// <summary>
            /// Both elements register with this action in the constructor, in this order: the
            /// animation name first, then the display name.
            /// </summary>
            private StringNetworkElement _action;
            private StringNetworkElement _name;

            public override string Name => "EmoteCommand";

            public EmoteCommandNetworkAction()
            {
                _action = new StringNetworkElement(this);
                _name = new StringNetworkElement(this);
            }

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                // The message is ignored unless it comes over the Server connection from a sender
                // whose agent exists and is alive.
                if (connection == NetmsgConnection.Server && sender.Agent != null && sender.Agent.IsAlive)
                {
                    if (!IsWithinActionPath(_action.Value))
                    {
                        Game.Message("Missing Emote???");
                        return;
                    }

                    var emoteAction = WeaponData.GetAgentAction(ActionPath + _action.Value);
                    if (emoteAction == null)
                    {
                        Game.Message("Missing Emote???");
                        return;
                    }

                    // The action is set to repeat without end, so the emote loops rather than
                    // playing once.
                    emoteAction.WrapMode = AnimatorWrapMode.RepeatInfinite;
                    if (sender.Agent == null)
                    {
                        Game.Message("Missing Player for Emote???");
                    }

                    sender.Agent.Get<HumanAgentData>().Combat.SpecificCombat.StartSpecialAction(emoteAction, true);
                }
            }

            private static bool IsWithinActionPath(string action)
            {
                if (string.IsNullOrEmpty(action)) return false;
                // Splits on both slash kinds and rejects any empty, "." or ".." segment. For
                // example, "wave" passes, while "../x", "a//b" and "/wave" all fail.
                return action.Split('/', '\\').All(s => s.Length > 0 && s != "." && s != "..");
            }
        }
    }
}
