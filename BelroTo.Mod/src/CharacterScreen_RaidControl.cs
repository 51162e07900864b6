/*
 * Builds a strip of three stat panels for troops, attack wins and defense wins, each with a
 * caption above a large number. The number label's background is the stat's icon, scaled to fit.
 * CreateNewStat builds each panel and returns its number label, so SetTroops, SetAttacks and
 * SetDefends can rewrite the text later. A "?" button on the troops panel shows a tooltip while
 * hovered, and brightens and enlarges itself at the same time. The tooltip panel is attached to
 * the parent control passed in, not to this strip.
 */
using BelroTo.Common;
using BelroTo.Mod.Gui1;
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using System;
using System.Text;

namespace BelroTo.Mod
{
    public class CharacterScreen_RaidControl : FlowLayoutPanel
    {
        private Label _troops;
        private Label _attack;
        private Label _defense;

        private Button _infoButton;
        private Label _tooltip;
        private Panel _tooltipParent;

        public CharacterScreen_RaidControl(Control parentControl)
        {
            FlowDirection = FlowDirection.RightToLeft;
            WidthTransform = DimensionTransform.Clamp;
            HeightTransform = DimensionTransform.Static;
            Size = new Size(100, 100);

            _troops = CreateNewStat("TROOPS", 0, "mod/ui/icons/rewards/troops_m", PointsSizeChanged);
            _infoButton = new Button();
            _infoButton.Position = new Point(120, 20);
            _infoButton.ForeColor = Sdk.Color.Yellow;
            _infoButton.Text = "?";
            _infoButton.Font = Appearances.SongStd.Bold(30);
            _infoButton.Size = new Size(38, 38);
            _infoButton.TextAlign = Alignment.Center;
            _infoButton.MouseEnter += ShowToolTip;
            _infoButton.MouseLeave += HideToolTip;
            // Hiding the button while the pointer is over it would fire no MouseLeave, so the
            // tooltip is closed here instead.
            _infoButton.VisibleChanged += delegate (Control sender) { if (!_infoButton.Visible) { HideToolTip(sender); } };
            _troops.Children.Add(_infoButton);

            // An empty panel the same size as a stat panel, which puts a gap between the troops
            // stat and the two win counters.
            Panel spacer = new Panel();
            spacer.Size = new Size(75, 75);
            // Size is still 100x100 at this point, so the offset is -50.
            spacer.Position = new Point(0, -Size.Height / 2);
            Children.Add(spacer);
            _attack = CreateNewStat("ATTACK WINS", 0, "mod/ui/icons/rewards/attack_m", PointsSizeChanged);
            _defense = CreateNewStat("DEFENSE WINS", 0, "mod/ui/icons/rewards/defense_m", PointsSizeChanged);

            _tooltipParent = new Panel();
            _tooltipParent.Size = new Size(600, 200);
            _tooltipParent.Position = new Point(190, -120);

            // The tooltip panel goes into parentControl, and its position of (190, -120) is
            // measured in that control.
            parentControl.Children.Add(_tooltipParent);

            Panel parent = _tooltipParent;
            // Nests four fill-docked wrapper panels, and parent ends on the innermost one, which
            // receives the label.
            for (int i = 0; i < 4; i++)
            {
                Panel wrapper = new Panel();
                wrapper.Dock = DockStyle.Fill;

                parent.Children.Add(wrapper);
                parent = wrapper;
            }

            _tooltip = new Label(Appearances.HudButtonSmall);
            _tooltip.Text = StringLookup.GetString(StringID.LS_Raid_Tutorial_83_Secondary);
            _tooltip.Font = Appearances.SongStd.Regular(30);
            _tooltip.Size = new Size(600, 200);
            _tooltip.TextSizing = Sdk.Internals.TextSizing.Fit;

            // Starts hidden; ShowToolTip is the only method here that makes it visible.
            _tooltipParent.Visible = false;
            parent.Children.Add(_tooltip);
        }

        void ShowToolTip(Control sender)
        {
            // While matchmaking is visible, hovering does nothing, so both the tooltip and the
            // button keep their normal look.
            if (!My.Barracks.IsMatchmakingVisible())
            {
                _tooltipParent.Visible = true;
                _infoButton.ForeColor = Sdk.Color.LightYellow;
                // Hover enlarges the font from 30 to 36, and both sizes are multiplied by the
                // button's ScaleFactor.
                _infoButton.Font = Appearances.SongStd.Bold(_infoButton.ScaleFactor * 36);
            }
        }

        public void HideToolTip(Control sender)
        {
            _tooltipParent.Visible = false;
            _infoButton.ForeColor = Sdk.Color.Yellow;
            _infoButton.Font = Appearances.SongStd.Bold(_infoButton.ScaleFactor * 30);
        }

        public void SetTroops(int points)
        {
            _troops.Text = points.ToString();
        }

        public void SetAttacks(int points)
        {
            _attack.Text = points.ToString();
        }

        public void SetDefends(int points)
        {
            _defense.Text = points.ToString();
        }

        /// <summary>
        /// Adds a 75x75 panel to this strip holding a caption and a number label, and returns the
        /// number label. icon_path is stored in the label's Tag, where PointsSizeChanged reads it
        /// back each time the label is resized.
        /// </summary>
        public Label CreateNewStat(string name, int default_value, string icon_path, ControlEventHandler onSizeChanged)
        {
            Panel statPanel = new Panel();
            statPanel.Size = new Size(75, 75);
            statPanel.Position = new Point(0, -Size.Height / 2);
            Label nameLabel = new Label();
            nameLabel.Dock = DockStyle.Custom;
            nameLabel.Text = name;
            nameLabel.Font = Appearances.SongStd.Regular(18);
            nameLabel.ForeColor = new Color(189, 189, 190);
            nameLabel.Size = new Size(0, 20);

            Label points = new Label();
            points.Dock = DockStyle.Fill;
            points.Text = default_value.ToString();
            points.TextAlign = Alignment.MiddleRight;
            points.Padding = new Padding(0, 0, 0, 4);
            points.Margin = new Padding(0, 0, 0, -12);
            points.Font = Appearances.SongStd.Bold(35);
            points.ForeColor = Color.White.Alpha(224);
            points.SizeChanged += onSizeChanged;
            points.Tag = icon_path;

            statPanel.Children.Add(nameLabel, points);
            Children.Add(statPanel);

            return points;
        }

        /// <summary>
        /// Rebuilds the label's Scalebox skin with its icon each time its size changes, fitting the
        /// icon to a square of side d. Example: a 90x60 label gives d = 60, and the four margins
        /// come out as -15 + 15 = 0, -20 + 0 = -20, 0 and -20.
        /// </summary>
        void PointsSizeChanged(Control sender)
        {
            var size = sender.Size;

            // d is the side of the largest square that fits inside the label.
            float d = Math.Min(size.Width, size.Height);

            sender.ControlStyle = new Style
            {
                Skin = new Skin
                {
                    Type = Sdk.Gui.SkinType.Scalebox,
                    Inner = new SkinPart(Color.White, sender.Tag.ToString()),

                    InnerMargin = new Padding(-size.Width / 6 + (size.Width - d) / 2, -size.Height / 3 + (size.Height - d), -size.Width / 6 + (size.Width - d) / 2, -size.Height / 3)
                }
            };
        }
    }
}
