/*
 * Shows one centered status label whose text is chosen every battle frame from the battle state
 * and the local player's spawn status. Nothing updates until EpicBattleClientController.Instance
 * reports Initialized. That Instance is assigned before this GUI is constructed, so it is non-null
 * here. During play, the text depends on whether the local agent is alive, whether the company has
 * tickets left and whether a respawn request is pending. With a live agent the label is hidden.
 */
using BelroTo.Mod.Gui1;
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
    class EpicBattleGui
    {
        private static Vector2Int Size => UI.Size;
        Label _centerLabel;
        Label _debugLabel;

        public EpicBattleGui()
        {
            _centerLabel = new Label()
            {
                Text = "Center label",
                Size = new Sdk.Gui.Size(550, 100),
                Anchor = AnchorStyle.Unspecified,
                ControlStyle = Appearances.WindowThinBorderWithMinShadow,
                ForeColor = Color.White,
                Visible = false,
                Font = Appearances.SongStd.Regular(40f)
            };
          
            // The label is centered horizontally and sits 120 above the bottom edge. Example: with
            // a UI of 1920 by 1080, x = (1920 - 550) / 2 = 685 and y = 1080 - 100 - 120 = 860. The
            // position is computed once, so a later change of UI size does not move it.
            _centerLabel.Position = new Sdk.Gui.Point((Size.X - _centerLabel.Size.Width) / 2f, (Size.Y - _centerLabel.Size.Height - 120f));
            My.Gamemode.NewGui.Add(_centerLabel);
            
            BattleEvent.BattleFrameStarted(Update);
        }

        void Update(float time)
        {
            var battle = BelroTo.EpicBattle;
            
            if(!EpicBattleClientController.Instance.Initialized) return;
            
            if (battle.State == EpicBattleState.NotInitialized)
            {
                SetCenterLabel("Initializing...");
            }
            else if (battle.State == EpicBattleState.Warmup)
            {
                SetCenterLabel("Warmup phase. Battle will start soon");
            }
            else
            {
                if (Network.MyPlayer.Agent == null || Network.MyPlayer.Agent.IsDead)
                {
                    // With no company, the null-conditional yields null and null > 0 is false, so
                    // a player without a company gets the can't-respawn text.
                    if (Network.MyPlayer.Get<EpicBattlePlayerData>().Company?.Tickets > 0)
                    {
                        if (Network.MyPlayer.Get<EpicBattlePlayerData>().AwaitingSpawn)
                        {
                            SetCenterLabel("Respawn soon");
                        }
                        else
                        {
                            SetCenterLabel("Press Space to respawn");
                        }
                    }
                    else
                    {
                        SetCenterLabel("Your company is dead. Can't respawn anymore");
                    }
                }
                else
                {
                    SetCenterLabel("", false);
                }
            }
        }


        public void OnStateChange(EpicBattleState state)
        {
            
        }

        /// <summary>
        /// Called every frame, so the label always reflects the latest state, and only one label is
        /// ever shown.
        /// </summary>
        private void SetCenterLabel(string text, bool visible = true)
        {
            _centerLabel.Visible = visible;
            _centerLabel.Text = text;
        }
        private Label CreateCenterLabel(string text)
        {
            var label = new Label()
            {
                Text = text,
                Size = new Sdk.Gui.Size(550, 100),
                Dock = DockStyle.None,
                ControlStyle = new Style()
                {
                    Skin = Skin.CreateSlicedSimple(40, 40, "/mod/ui/windows/paperstack/")
                },
                ForeColor = Color.Black,
                Visible = false,
                Font = DefaultAppearances.FontType.Regular(40f)
            };
            
            // Uses the same centering arithmetic as the center label in the constructor.
            label.Position = new Sdk.Gui.Point((Size.X - label.Size.Width) / 2f, (Size.Y - label.Size.Height - 120f));
            return label;
        }
    }
}
