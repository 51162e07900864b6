/*
 * A top-of-screen score bar for the raid mode. It holds public labels for the time, the troop
 * captions and counts, and a centre message, all hidden at first, over a two-layer background.
 * Attacker labels use a positive horizontal padding from top centre and defender labels the
 * negated one. Draw rebuilds the background on create and on every update: the upper material
 * covers the whole bar, and the lower decoration is added only while CenterLabel is visible, so
 * toggling that label changes the background on the next update.
 */
using BelroTo.Sdk.Gui;
using BelroTo.Sdk;
using BelroTo.Common;
using BelroTo.Sdk.Internals;
using BelroTo.Mod.Gui1;

namespace BelroTo.Mod
{
    public class RaidHUDBar : Control
    {
        /// <summary>
        /// Static fields, so both materials are loaded once per type and shared by every bar.
        /// </summary>
        private static Material _materialUpper = Assets.Get<Material>("/mod/ui/seige_mode/attacker_defender_scorebar_upper");
        private static Material _materialLower = Assets.Get<Material>("/mod/ui/seige_mode/attacker_defender_scorebar_lower");

        public Label TimeLabel;
        public Label AttackersTroopsLabel;
        public Label DefendersTroopsLabel;
        public Label AttackersTroopsValueLabel;
        public Label DefendersTroopsValueLabel;
        public Label CenterLabel;

        public RaidHUDBar(GuiManager _gui)
        {
            // 736 x 124 scaled by 1.25 gives 920 x 155.
            Size = new Size(736, 124) * 1.25f;
            this.Anchor = AnchorStyle.Top;

            TimeLabel = new Label() { Text = "00:00", Size = new Size(150, 70), Anchor = AnchorStyle.Top, ForeColor = RaidGamemode.RaidGold, Visible = false, Font = Appearances.SongStd.Regular(35) };
            AttackersTroopsLabel = new Label() { Text = "Attacker Troops:", Size = new Size(275, 70), Anchor = AnchorStyle.Top | AnchorStyle.Left, TextAlign = Alignment.MiddleRight, ForeColor = RaidGamemode.RaidGold, Visible = false, Font = Appearances.SongStd.Regular(30) };
            DefendersTroopsLabel = new Label() { Text = "Defender Troops:", Size = new Size(275, 70), Anchor = AnchorStyle.Top | AnchorStyle.Right, TextAlign = Alignment.MiddleRight, ForeColor = RaidGamemode.RaidGold, Visible = false, Font = Appearances.SongStd.Regular(30) };
            AttackersTroopsValueLabel = new Label() { Text = "100", Size = new Size(275, 70), Anchor = AnchorStyle.Top | AnchorStyle.Left, TextAlign = Alignment.MiddleLeft, ForeColor = RaidGamemode.RaidGold, Visible = false, Font = Appearances.SongStd.Regular(30) };
            DefendersTroopsValueLabel = new Label() { Text = "100", Size = new Size(275, 70), Anchor = AnchorStyle.Top | AnchorStyle.Right, TextAlign = Alignment.MiddleLeft, ForeColor = RaidGamemode.RaidGold, Visible = false, Font = Appearances.SongStd.Regular(30) };
            CenterLabel = new Label() { Text = "Center label", Size = new Size(600, 80), Anchor = AnchorStyle.Top, ForeColor = RaidGamemode.RaidGold, Visible = false, Font = Appearances.SongStd.Regular(32) };

            Children.Add(TimeLabel, Alignment.TopCenter, new Padding(-2, 38, 0, 0));
            // Caption and value on the same side share one padding and size, so they occupy the
            // same box. The caption is right-aligned and the value left-aligned within it.
            Children.Add(AttackersTroopsLabel, Alignment.TopCenter, new Padding(475, 40, 0, 0));
            Children.Add(DefendersTroopsLabel, Alignment.TopCenter, new Padding(-475, 40, 0, 0));
            Children.Add(AttackersTroopsValueLabel, Alignment.TopCenter, new Padding(475, 40, 0, 0));
            Children.Add(DefendersTroopsValueLabel, Alignment.TopCenter, new Padding(-475, 40, 0, 0));

            Children.Add(CenterLabel, Alignment.TopCenter, new Padding(0, 105, 0, 0));
        }

        protected override void OnCreate()
        {
            base.OnCreate();
            Draw();
        }

        protected override void OnUpdate()
        {
            base.OnUpdate();
            Draw();
        }

        private void Draw()
        {
            // Cleared first because Draw runs on every update; otherwise parts would accumulate.
            ControlContainer.ClearParts();

            float width = this.Size.Width;
            float height = this.Size.Height;

            // 432 x 80 scaled by 1.25 gives 540 x 100 before ScaleFactor.
            Size scoreBarDeco = new Size(432, 80) * 1.25f * ScaleFactor;

            ControlContainer.AddPart(_materialUpper, Color.White, 0, 0, width, height, 0f, 0.9f);

            if (CenterLabel.Visible)
            {
                // Centres the decoration horizontally. With ScaleFactor 1 and the 920 x 155 size,
                // x = (920 - 540) / 2 = 190 and y = (10 + 100 - 155) / 2 = -22.5.
                ControlContainer.AddPart(_materialLower, Color.White, (width - scoreBarDeco.Width) / 2, (10 + scoreBarDeco.Height - height) / 2f, scoreBarDeco.Width, scoreBarDeco.Height, 0f, 0.6f);
            }
        }
    }
}
