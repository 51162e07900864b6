/*
 * Shows a spectator camera that follows one agent. Outside a dedicated server, the constructor
 * creates a hidden name label docked at the bottom centre, defaults SpectatableAgents to return
 * its input list unchanged, and registers CheckInput to run when each battle frame starts.
 * SetAgentToFollow points the logic camera at the agent and shows the label. On a dedicated server
 * none of this is set up, and the label stays null.
 */
using BelroTo.Common;
using static BelroTo.Mod.Gui1.Appearances;
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    internal partial class FollowCamera
    {
        /// <summary>
        /// Index of the followed agent among SpectatableAgents (CheckInput, FollowCamera.CheckInput.cs).
        /// </summary>
        private int _followingAgentNumber;

        public System.Func<System.Collections.Generic.List<Agent>, System.Collections.Generic.List<Agent>>
            SpectatableAgents;

        private readonly Label _followingAgentName;


        public bool Supress;

        public FollowCamera()
        {
            if (!Game.IsDedicatedServer)
            {
                _followingAgentName = new Label
                {
                    Font = SongStd.Regular(45f),
                    ForeColor = Color.White,
                    Size = new Size(0.0f, 40f),
                    Dock = DockStyle.Bottom,
                    Visible = false
                };

                SpectatableAgents = (agents) => { return agents; };

                BelroTo.Game.NewGui.Add(_followingAgentName, Alignment.BottomCenter);
                BattleEvent.BattleFrameStarted(CheckInput);
            }
        }


        private void SetAgentToFollow(Agent agent)
        {
            BelroTo.Game.LogicCamera.ObserveredAgent = agent;
            // An agent without PlayerData, or a GetName call that returns null, both fall back to
            // " someone".
            _followingAgentName.Text =
                $"Following {agent.GetPlayerData<PlayerData>()?.GetName(Color.White) ?? " someone"}";
            _followingAgentName.Visible = true;
        }
    }
}
