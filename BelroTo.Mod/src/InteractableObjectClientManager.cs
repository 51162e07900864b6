/*
 * Shows a floating interaction prompt for an interactable object in front of the local agent and
 * sends interact requests to the server. Each game frame, Update hides the label if the agent is
 * missing or dead, the list is empty, popups are suppressed, or the 2-second internal cooldown
 * since the last interaction is still running. Otherwise it takes the first listed object within 3
 * units and requires the agent to face it. It then sets the text from team ownership and cooldown
 * and places the label under the object's projected screen position. An interact key click is
 * acted on only after all these checks pass.
 */
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using System.Collections.Generic;
using System.Linq;

namespace BelroTo.Mod
{
    public class InteractableObjectClientManager
    {
        public List<InteractableObjectClient> Objects = new List<InteractableObjectClient>();

        private InteractableObjectNetworkMessages _netMessages;

        public bool SupressPopups = false;

        public Label OpeningLabel;
        /// <summary>
        /// Upper bound on one minus the dot product of facing and direction to the object, so the
        /// dot product must be at least 0.75.
        /// </summary>
        private const float MAX_DOT = .25f;

        private const float INTERNAL_COOLDOWN = 2f;

        /// <summary>
        /// World time of the last interact request sent; it starts at 0.
        /// </summary>
        private float last_interaction;

        public InteractableObjectClientManager()
        {
            _netMessages = new InteractableObjectNetworkMessages();
            OpeningLabel = new Label()
            {
                Text = "Press " + Helper.GetMappingName(MappedInputKey.Interact) + " to Open.",
                Size = new Size(500, 75),
                Position = new Point(200, 200),
                ControlStyle = Gui1.Appearances.WindowThinBorderWithMinShadow,
                ForeColor = Color.White,
                Font = Gui1.Appearances.SongStd.Regular(40),
                Padding = new Padding(25, 0, 25, 0),
                Dock = DockStyle.None,
                Visible = false
            };
            BelroTo.Game.NewGui.Add(OpeningLabel);
            BattleEvent.GameFrameStarted(Update);
        }

        private void Update(float time)
        {
            if (Network.MyPlayer.Agent == null || !Network.MyPlayer.Agent.IsAlive || !Objects.Any() || SupressPopups)
            {
                OpeningLabel.Visible = false;
                return;
            }
            
            // Example: an interaction at 10.0 keeps the prompt hidden and the key ignored until
            // World.Time reaches 12.0.
            if(last_interaction + INTERNAL_COOLDOWN > World.Time)
            {
                OpeningLabel.Visible = false;
                return;
            }

            PlayerData my_player_data = Network.MyPlayer.Get<PlayerData>();

            // Picks the first object in list order whose horizontal distance is under 3, which
            // need not be the closest one.
            InteractableObjectClient probe = Objects.FirstOrDefault(p => GeomHelper.GetDistance2D(p.Prop.Position.Translation, Network.MyPlayer.Agent.Position.Translation) < 3);

            if (probe != null)
            {
               
                Vector3 you_to_probe = probe.Prop.Position.Translation - Network.MyPlayer.Agent.Position.Translation;
                float dot2d = Network.MyPlayer.Agent.Position.Forward.Dot(you_to_probe.Normalize());

                // Example: a dot of 0.8 gives 0.2, so the label is shown. A dot of 0.7 gives 0.3,
                // so the label is hidden, and the early return also skips the key check below.
                if (1f - dot2d > MAX_DOT)
                {
                    OpeningLabel.Visible = false;
                    return;
                }
                else
                {
                    OpeningLabel.Visible = true;
                    if (probe.OwningTeamId < 0  || probe.OwningTeamId == my_player_data.Team.Id)
                    {
                        if (probe.CooldownTime > World.Time)
                        {
                            // Example: 3.7 seconds left floors to 3 and shows "(3s remaining)".
                            // Under one second floors to 0, so only the cooldown message appears.
                            int seconds = (int)Mathf.Floor(probe.CooldownTime - (float)World.Time);

                            if (seconds < 1)
                            {
                                OpeningLabel.Text = probe.CooldownMessage;
                            }
                            else
                            {
                                OpeningLabel.Text = probe.CooldownMessage + " (" + seconds + "s remaining)";
                            }
                        }
                        else
                        {
                            OpeningLabel.Text = "Press " + Helper.GetMappingName(MappedInputKey.Interact) + " to " + probe.InteractMessage;
                        }
                    }
                    else
                    {
                        OpeningLabel.Text = "This doesn't belong to your team";
                    }

                    Vector3 worldPos = probe.Prop.Position.Translation;
                    Point screenPos = new Point(World.View.Project(worldPos).XY);

                    // The projected XY is treated as a fraction of the UI size and scaled by it,
                    // then moved 80 down so the label sits below the object.
                    OpeningLabel.Position = new Point(screenPos.X * UI.Size.X, screenPos.Y * UI.Size.Y  + 80);
                }
            }
            else
            {
                OpeningLabel.Visible = false;
            }
            
            // The strict less-than refuses an object whose cooldown ends exactly now. The team
            // check repeats the one above so that an object owned by another team never sends a
            // request.
            if (MappedInputHandler.KeyClicked(MappedInputKey.Interact) && probe != null && probe.CooldownTime < World.Time)
            {
                if (probe.OwningTeamId < 0  || probe.OwningTeamId == my_player_data.Team.Id)
                {
                    last_interaction = (float)World.Time;
                    InteractableObjectNetworkMessages.InteractOnServer.SendToServer(probe.Id);
                }
            }
        }
    }
}
