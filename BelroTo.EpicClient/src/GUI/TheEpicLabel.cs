/*
 * A styled label used across the Epic GUI, with extra constructors that format a timestamp or
 * summarize a unit. For a unit it builds one line of count and name, action points and current
 * order. In big mode it replaces that text with two rows of child labels: owner and action points,
 * then unit text and order. Setting TooltipContent hooks the label to the EpicTooltip enter and
 * leave handlers.
 */
using BelroTo.Common.Master.Dto.EpicNew;
using BelroTo.EpicClient.TheEpic.GUI.Elements;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using System;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.Gui
{
    class TheEpicLabel : Label, IEpicTooltipControl
    {
        private string _tooltipContent;
        public string TooltipContent
        {
            get => _tooltipContent;
            set
            {
                _tooltipContent = value;
                SetupTooltip();
            }
        }

        private void SetupTooltip()
        {
            MouseEnter += EpicTooltip.EnterTooltip;
            MouseLeave += EpicTooltip.LeaveTooltip;
        }

        public TheEpicLabel(string text, bool bold = false)
        {
            // Uses regular size 20 text by default and bold italic size 20 when bold is set.
            if (!bold) Font = Gui1.Appearances.SongStd.Regular(20);
            else Font = Gui1.Appearances.SongStd.BoldItalic(20);
            ForeColor = Gui1.Colors.White;
            TextAlign = Alignment.MiddleLeft;
            TextSizing = TextSizing.FitWidth;
            Dock = DockStyle.Fill;

            // A null text leaves Text as the base Label sets it, which the other constructors rely
            // on by chaining with null.
            if (text != null) Text = text;

        }

        public TheEpicLabel(DateTime time) : this(null)
        {
            var timeText=time.ToString("HH:mm:ss");
            // TimeSpan.Days counts whole days only, so a time less than 24 hours from the current
            // UTC time shows just HH:mm:ss with no day count.
            var days=(time-DateTime.UtcNow).Days;
            if (days != 0) timeText = days.ToString("+0;-#d ") + "d " + timeText;
            Text = timeText;
        }

        public TheEpicLabel(IUnitEntity unit,bool big):this(null)
        {
            var army = unit as ArmyDto;
            var peasant = unit as PeasantDto;



            // The owner's name appears only in the big layout.
            var owner=TheEpic.Entity<EpicPlayerDto>(unit.OwnerId).Name;

            // SpeedPoints 2 and SpeedPointsPerTurn 3 give 2/3.
            var actionPoint = $"{unit.SpeedPoints}/{unit.SpeedPointsPerTurn}";

            string unitText;
            string unitOrder;
            // Anything that is not an ArmyDto is treated as a peasant. For an army, a Charge order
            // outranks a movement order.
            if(army!=null)
            {
                var loadout = TheEpic.Entity<TroopLoadoutDto>(army.LoadoutId);
                unitText = army.Amount + " " + loadout.Name;
                if (army.ArmyOrder == ArmyOrder.Charge)
                    unitOrder = "Charge";
                else if (army.MovementOrder != null)
                    unitOrder = "Move";
                else
                    unitOrder = "Idle";
            }
            else
            {
                unitText=((PeasantDto)unit).Amount + " Peasants";
                // Peasant orders are checked in priority order: Capitalize, Claim, a recruitment
                // order, a movement order, otherwise Idle.
                if (peasant.PeasantOrder == PeasantOrder.Capitalize)
                    unitOrder = "Castle";
                else if (peasant.PeasantOrder == PeasantOrder.Claim)
                    unitOrder = "Claim";
                else if (peasant.RecruitmentOrder != null)
                    unitOrder = "Recruit";
                else if(peasant.MovementOrder != null)
                    unitOrder = "Move";
                else
                    unitOrder = "Idle";
            }


            // The plain text joins the parts with no spaces, so an army of 12 with loadout
            // Archers, 2/3 points and a charge order reads 12 Archers[2/3]Charge.
            Text = unitText;
            Text += "[" + actionPoint + "]";
            Text += unitOrder;

            // Locked units are shown in gray and all others in white.
            ForeColor = unit.IsLocked ? Sdk.Color.Gray : Sdk.Color.White;

            if(big)
            {
                // Big mode clears the one-line text and draws the same parts in child labels
                // instead.
                Text = "";
                Margin = new Sdk.Gui.Padding();
                Padding = new Sdk.Gui.Padding();

                // The kingdom color is looked up in TheEpicVariables.KingdomColors by kingdom id
                // and passed through Helper.MergeColorWithAlpha before it tints the owner's name.
                uint kingColor = uint.MaxValue;
                TheEpicVariables.KingdomColors.TryGetValue((int)unit.KingdomId, out kingColor);
                kingColor = Helper.MergeColorWithAlpha(kingColor, 0xFFFFFFFF);

                FlowLayoutPanel left = new FlowLayoutPanel()
                {
                    Size= new Sdk.Gui.Size(0.1f, TheEpicGui.ElementsSize.Height * 0.6f),
                    Dock = DockStyle.Top,
                    FlowDirection = FlowDirection.LeftToRight,
                    WidthTransform= Sdk.Gui.DimensionTransform.VerticalOnly,
                    BackColor= Sdk.Color.Transparent
                };
                left.Children.Add(new TheEpicLabel(owner, true)
                {
                    ForeColor = new Sdk.Color(kingColor),
                    BackColor = Sdk.Color.Transparent,
                    Dock = DockStyle.None,
                    Size = new Sdk.Gui.Size(TheEpicGui.ElementsSize.Width * 0.6f, TheEpicGui.ElementsSize.Height * 0.6f),
                    TextAlign = Alignment.MiddleCenter,
                    Font = Gui1.Appearances.SongStd.Regular(16)
                }, new TheEpicLabel(actionPoint, true)
                {
                    BackColor = Sdk.Color.Transparent,
                    Dock = DockStyle.None,
                    Size = new Sdk.Gui.Size(TheEpicGui.ElementsSize.Width * 0.2f, TheEpicGui.ElementsSize.Height * 0.6f),
                    TextAlign = Alignment.MiddleRight,
                    Font = Gui1.Appearances.SongStd.Regular(16)
                });

                FlowLayoutPanel right = new FlowLayoutPanel()
                {
                    Size = new Sdk.Gui.Size(0.1f, TheEpicGui.ElementsSize.Height * 0.6f),
                    Dock = DockStyle.Top,
                    FlowDirection = FlowDirection.LeftToRight,
                    WidthTransform = Sdk.Gui.DimensionTransform.VerticalOnly,
                    BackColor=Sdk.Color.Transparent
                };
                right.Children.Add(new TheEpicLabel(unitText, true)
                {
                    ForeColor = unit.IsLocked ? Sdk.Color.Gray : Sdk.Color.White,
                    BackColor = Sdk.Color.Transparent,
                    Dock = DockStyle.None,
                    Size = new Sdk.Gui.Size(TheEpicGui.ElementsSize.Width * 0.6f, TheEpicGui.ElementsSize.Height * 0.6f),
                    TextAlign = Alignment.MiddleCenter,
                    Font = Gui1.Appearances.SongStd.Regular(19)
                }, new TheEpicLabel(unitOrder, true)
                {
                    BackColor = Sdk.Color.Transparent,
                    Dock = DockStyle.None,
                    Size = new Sdk.Gui.Size(TheEpicGui.ElementsSize.Width * 0.2f, TheEpicGui.ElementsSize.Height * 0.6f),
                    TextAlign = Alignment.MiddleRight,
                    Font = Gui1.Appearances.SongStd.Regular(19)
                });


                Children.Add(left, right);


            }
        }
    }
}
