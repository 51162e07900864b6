/*
 * Shows a fixed panel of caption and value label pairs describing one stronghold objective on the
 * strategic map, and refills it each time SetDetails receives the objective, the data model and
 * whether fog is revealed. The constructor lays out every label once with initial text. SetDetails
 * then overwrites the texts, toggles which rows are visible and shrinks the panel height to match.
 * The panel size and scale are captured on the first SetDetails call, and every later resize is
 * computed from that capture, so reductions never compound across calls. UpdateChest refreshes
 * only the treasury value from the model, and SetDetails reuses it.
 */
using BelroTo.Common.Battlegrounds.Dto;
using BelroTo.Mod.Systems.StrategicMap;
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using System.Linq;
using BelroTo.Mod.Gui1;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    /// <summary>
    /// Each label is kept in a field so SetDetails can rewrite its text and visibility. Title,
    /// Occupier, Members and Fiefs stay visible in every state, while the output, upkeep, treasury
    /// and armies rows are toggled.
    /// </summary>
    public class StrategicMapStrongholdInfoView : AbstractObjectiveInfoView
    {
        private Label Title;
        private Label OccupierLabel;
        private Label Occupier;
        private Label MembersLabel;
        private Label Members;
        private Label OutputLabel;
        private Label FiefsLabel;
        private Label Fiefs;
        private Label FiefsOutputLabel;
        private Label FiefsOutput;
        private Label StrongholdOutputLabel;
        private Label StrongholdOutput;
        private Label UpkeepLabel;
        private Label Upkeep;
        private Label ChestLabel;
        private Label Chest;
        private Label ArmiesLabel;
        private Label Armies;

        /// <summary>
        /// Builds the panel at its full height with every row present. The rows sit at fixed Y
        /// positions stepping by about 30 to 32 units, from Title at 334.768 down to ARMIES at
        /// 18.768. Inserting a row means shifting the others and revisiting the height reductions
        /// in SetDetails.
        /// </summary>
        public StrategicMapStrongholdInfoView()
        {
            ControlStyle = Appearances.WindowThinBorderWithBar;
            Size = new Size(383.965f, 372.268f);
            ContentMargin = new Padding(0);
            Anchor = AnchorStyle.None;

            // The text given here is only an initial value; SetDetails replaces it with the
            // objective name on every call.
            Title = new Label()
            {
                Size = new Size(320, 23),
                Position = new Point(35.2325f, 334.768f),
                Anchor = AnchorStyle.Center | AnchorStyle.Bottom,
                Text = "Objective Name",
                Font = Appearances.SongStd.Regular(20.0f),
                ForeColor = new Color(255, 255, 255, 255),
                BackColor = new Color(0, 255, 255, 255),
                TextSizing = TextSizing.Dynamic,
                TextAlign = Alignment.Center
            };
            this.Children.Add(Title);

            // Only the occupier row uses this step: it sits one step above MEMBERS, at 240.768 +
            // 32 = 272.768.
            float spacing = 32.0f;
            OccupierLabel = new Label()
            {
                Size = new Size(159, 27),
                Position = new Point(35.5f, 240.768f + 1*spacing),
                Anchor = AnchorStyle.Left | AnchorStyle.Top,
                Text = "OCCUPIER",
                Font = Appearances.SongStd.Regular(20.0f),
                ForeColor = new Color(255, 255, 255, 255),
                BackColor = new Color(0, 255, 255, 255),
                TextSizing = TextSizing.Dynamic,
                TextAlign = Alignment.MiddleLeft
            };
            this.Children.Add(OccupierLabel);
            // Value labels use a right anchor while their captions use a left one. Each value
            // column starts at X 199.5 (163.5 + 36), except the MEMBERS value, which starts at
            // 202.5.
            Occupier = new Label()
            {
                Size = new Size(132.465f, 27),
                Position = new Point(163.5f+36, 240.768f+spacing),
                Anchor = AnchorStyle.Right | AnchorStyle.Top,
                Text = "Neutral",
                Font = Appearances.SongStd.Regular(20.0f),
                ForeColor = new Color(255, 255, 255, 255),
                BackColor = new Color(0, 0, 0, 0),
                TextSizing = TextSizing.Dynamic,
                TextAlign = Alignment.MiddleLeft
            };
            this.Children.Add(Occupier);

            MembersLabel = new Label()
            {
                Size = new Size(134, 27),
                Position = new Point(35.5f, 240.768f),
                Anchor = AnchorStyle.Left | AnchorStyle.Top,
                Text = "MEMBERS",
                Font = Appearances.SongStd.Regular(20.0f),
                ForeColor = new Color(255, 255, 255, 255),
                BackColor = new Color(0, 255, 255, 255),
                TextSizing = TextSizing.Dynamic,
                TextAlign = Alignment.MiddleLeft
            };
            this.Children.Add(MembersLabel);
            Members = new Label()
            {
                Size = new Size(132.465f, 27),
                Position = new Point(163.5f + 39, 240.768f),
                Anchor = AnchorStyle.Right | AnchorStyle.Top,
                Text = "0",
                Font = Appearances.SongStd.Regular(20.0f),
                ForeColor = new Color(255, 255, 255, 255),
                BackColor = new Color(0, 0, 0, 0),
                TextSizing = TextSizing.Dynamic,
                TextAlign = Alignment.MiddleLeft
            };
            this.Children.Add(Members);

            // This heading has no value label of its own. The FIEFS and STRONGHOLD sub-rows below
            // it carry the numbers, and SetDetails shows or hides all three together.
            OutputLabel = new Label()
            {
                Size = new Size(149, 27),
                Position = new Point(35.5f, 178.768f),
                Anchor = AnchorStyle.Left | AnchorStyle.Top,
                Text = "DAILY OUTPUT:",
                Font = Appearances.SongStd.Regular(20.0f),
                ForeColor = new Color(255, 255, 255, 255),
                BackColor = new Color(0, 255, 255, 255),
                TextSizing = TextSizing.Dynamic,
                TextAlign = Alignment.MiddleLeft
            };
            this.Children.Add(OutputLabel);

            FiefsLabel = new Label()
            {
                Size = new Size(134, 27),
                Position = new Point(35.5f, 208.768f),
                Anchor = AnchorStyle.Left | AnchorStyle.Top,
                Text = "FIEFS",
                Font = Appearances.SongStd.Regular(20.0f),
                ForeColor = new Color(255, 255, 255, 255),
                BackColor = new Color(0, 255, 255, 255),
                TextSizing = TextSizing.Dynamic,
                TextAlign = Alignment.MiddleLeft
            };
            this.Children.Add(FiefsLabel);
            Fiefs = new Label()
            {
                Size = new Size(132.465f, 27),
                Position = new Point(163.5f+36, 208.768f),
                Anchor = AnchorStyle.Right | AnchorStyle.Top,
                Text = "0",
                Font = Appearances.SongStd.Regular(20.0f),
                ForeColor = new Color(255, 255, 255, 255),
                BackColor = new Color(0, 0, 0, 0),
                TextSizing = TextSizing.Dynamic,
                TextAlign = Alignment.MiddleLeft
            };
            this.Children.Add(Fiefs);

            FiefsOutputLabel = new Label()
            {
                Size = new Size(159, 27),
                Position = new Point(35.5f, 147.768f),
                Anchor = AnchorStyle.Left | AnchorStyle.Top,
                Text = "   - FIEFS",
                Font = Appearances.SongStd.Regular(20.0f),
                ForeColor = new Color(255, 255, 255, 255),
                BackColor = new Color(0, 255, 255, 255),
                TextSizing = TextSizing.Dynamic,
                TextAlign = Alignment.MiddleLeft
            };
            this.Children.Add(FiefsOutputLabel);
            // The "300 Troops" and "30 Troops" texts only last until a fog-revealed SetDetails
            // call writes the computed counts. While fog hides the objective, these labels stay
            // invisible.
            FiefsOutput = new Label()
            {
                Size = new Size(152.465f, 27),
                Position = new Point(163.5f + 36, 147.768f),
                Anchor = AnchorStyle.Right | AnchorStyle.Top,
                Text = "300 Troops",
                Font = Appearances.SongStd.Regular(20.0f),
                ForeColor = new Color(255, 255, 255, 255),
                BackColor = new Color(0, 0, 0, 0),
                TextSizing = TextSizing.Dynamic,
                TextAlign = Alignment.MiddleLeft
            };
            this.Children.Add(FiefsOutput);

            StrongholdOutputLabel = new Label()
            {
                Size = new Size(159, 27),
                Position = new Point(35.5f, 115.768f),
                Anchor = AnchorStyle.Left | AnchorStyle.Top,
                Text = "   - STRONGHOLD",
                Font = Appearances.SongStd.Regular(20.0f),
                ForeColor = new Color(255, 255, 255, 255),
                BackColor = new Color(0, 255, 255, 255),
                TextSizing = TextSizing.Dynamic,
                TextAlign = Alignment.MiddleLeft
            };
            this.Children.Add(StrongholdOutputLabel);
            StrongholdOutput = new Label()
            {
                Size = new Size(171.465f, 27),
                Position = new Point(163.5f + 36, 115.768f),
                Anchor = AnchorStyle.Right | AnchorStyle.Top,
                Text = "30 Troops",
                Font = Appearances.SongStd.Regular(20.0f),
                ForeColor = new Color(255, 255, 255, 255),
                BackColor = new Color(0, 0, 0, 0),
                TextSizing = TextSizing.Dynamic,
                TextAlign = Alignment.MiddleLeft
            };
            this.Children.Add(StrongholdOutput);

            UpkeepLabel = new Label()
            {
                Size = new Size(159, 27),
                Position = new Point(35.5f, 82.768f),
                Anchor = AnchorStyle.Left | AnchorStyle.Top,
                Text = "UPKEEP",
                Font = Appearances.SongStd.Regular(20.0f),
                ForeColor = new Color(255, 255, 255, 255),
                BackColor = new Color(0, 255, 255, 255),
                TextSizing = TextSizing.Dynamic,
                TextAlign = Alignment.MiddleLeft
            };
            this.Children.Add(UpkeepLabel);
            Upkeep = new Label()
            {
                Size = new Size(132.465f, 27),
                Position = new Point(163.5f+36, 82.768f),
                Anchor = AnchorStyle.Right | AnchorStyle.Top,
                Text = "3c",
                Font = Appearances.SongStd.Regular(20.0f),
                ForeColor = new Color(255, 255, 255, 255),
                BackColor = new Color(0, 0, 0, 0),
                TextSizing = TextSizing.Dynamic,
                TextAlign = Alignment.MiddleLeft
            };
            this.Children.Add(Upkeep);

            ChestLabel = new Label()
            {
                Size = new Size(159, 27),
                Position = new Point(35.5f, 50.768f),
                Anchor = AnchorStyle.Left | AnchorStyle.Top,
                Text = "TREASURY",
                Font = Appearances.SongStd.Regular(20.0f),
                ForeColor = new Color(255, 255, 255, 255),
                BackColor = new Color(0, 255, 255, 255),
                TextSizing = TextSizing.Dynamic,
                TextAlign = Alignment.MiddleLeft
            };
            this.Children.Add(ChestLabel);
            // The treasury value is written by UpdateChest rather than directly by SetDetails, so
            // it can be refreshed on its own.
            Chest = new Label()
            {
                Size = new Size(43.465f, 27),
                Position = new Point(163.5f+36, 50.768f),
                Anchor = AnchorStyle.Right | AnchorStyle.Top,
                Text = "30c",
                Font = Appearances.SongStd.Regular(20.0f),
                ForeColor = new Color(255, 255, 255, 255),
                BackColor = new Color(0, 0, 0, 0),
                TextSizing = TextSizing.Dynamic,
                TextAlign = Alignment.MiddleLeft
            };
            this.Children.Add(Chest);

            ArmiesLabel = new Label()
            {
                Size = new Size(159, 27),
                Position = new Point(35.5f, 18.768f),
                Anchor = AnchorStyle.Left | AnchorStyle.Top,
                Text = "ARMIES",
                Font = Appearances.SongStd.Regular(20.0f),
                ForeColor = new Color(255, 255, 255, 255),
                BackColor = new Color(0, 255, 255, 255),
                TextSizing = TextSizing.Dynamic,
                TextAlign = Alignment.MiddleLeft
            };
            this.Children.Add(ArmiesLabel);
            // The armies count is recomputed only when fog is revealed and the viewer's clan
            // occupies the objective; otherwise the row is hidden.
            Armies = new Label()
            {
                Size = new Size(38.465f, 27),
                Position = new Point(163.5f + 36, 18.768f),
                Anchor = AnchorStyle.Right | AnchorStyle.Top,
                Text = "1",
                Font = Appearances.SongStd.Regular(20.0f),
                ForeColor = new Color(255, 255, 255, 255),
                BackColor = new Color(0, 0, 0, 0),
                TextSizing = TextSizing.Dynamic,
                TextAlign = Alignment.MiddleLeft
            };
            this.Children.Add(Armies);

        }

        /// <summary>
        /// Produces one of three layouts. With fog hidden, only the name, occupier, members and
        /// fiefs show, and the height drops by 180 scaled units. With fog revealed and another or
        /// no clan occupying, the output rows are added and the height drops by 80. With the
        /// viewer's own clan occupying, every row shows at full height. Every path sets the
        /// visibility of all eleven toggled labels, so a view reused for another objective keeps
        /// nothing from the previous call.
        /// </summary>
        public override void SetDetails(MapObjectiveDto objective, int travelTime, StrategicMapDataModel model, bool fogRevealed)
        {
            Title.Text = objective.Name;
            // A neutral objective has no occupying clan, so the null-conditional falls back to
            // "Neutral" here and to a member count of 0 on the next line.
            Occupier.Text = objective.Status.OccupyingClan?.Name ?? "Neutral";
            Members.Text = (objective.Status.OccupyingClan?.MemberCount ?? 0).ToString();

            // The zero initializers are overwritten by the out parameters. fiefs is shown whatever
            // the fog state, while fiefTroops is only used in the revealed branch.
            int fiefs = 0;
            int fiefTroops = 0;
            // The occupying clan is passed as is, so it is null for a neutral objective.
            model.GetClanFiefStats(objective.Status.OccupyingClan, out fiefs, out fiefTroops);
            Fiefs.Text = fiefs.ToString();

            // The size and scale are captured once, before this method has shrunk the panel. Later
            // calls reduce Size, so reading it again would stack one reduction on another.
            if (!gotOriginalSize)
            {
                this.originalSize = this.Size;
                this.originalScale = this.ScaleFactor;
                gotOriginalSize = true;
            }

            if (fogRevealed)
            {
                // Rescales the captured size by how much ScaleFactor has changed since capture.
                // For example, with originalScale 1, ScaleFactor 1.5 and the constructor's height
                // captured, the height becomes 372.268 × 1.5 = 558.402.
                Size revealedSize = originalSize * (ScaleFactor / originalScale);
                // The viewer's clan comes from model.GetStatus().ClanID. A neutral objective gives
                // a null Id here, which differs from any non-null ClanID, so it is treated like a
                // foreign clan.
                if (objective.Status.OccupyingClan?.Id != model.GetStatus().ClanID)
                {
                    // The trim is multiplied by ScaleFactor to stay in step with the rescaled
                    // panel: continuing the example, 80 × 1.5 = 120 leaves a height of 438.402.
                    revealedSize.Height -= 80 * ScaleFactor;
                }
                Size = revealedSize;

                // Stronghold output is five troops per member of the occupying clan, so 3 members
                // give 15 and a neutral stronghold gives 0.
                int troops = 5 * (objective.Status.OccupyingClan?.MemberCount ?? 0);
                // Pluralization adds "s" for every count but 1: fiefTroops of 1 reads "1 troop",
                // and 0 reads "0 troops".
                StrongholdOutput.Text = troops + " troop" + (troops == 1 ? "" : "s");
                FiefsOutput.Text = fiefTroops + " troop" + (fiefTroops == 1 ? "" : "s");

                OutputLabel.Visible = true;
                StrongholdOutputLabel.Visible = true;
                StrongholdOutput.Visible = true;
                FiefsOutputLabel.Visible = true;
                FiefsOutput.Visible = true;

                // This repeats the ownership test above. For a foreign or neutral occupier, the
                // method stops here with the owner-only upkeep, treasury and armies rows hidden,
                // after the output rows were made visible.
                if (objective.Status.OccupyingClan?.Id != model.GetStatus().ClanID)
                {
                    UpkeepLabel.Visible = false;
                    Upkeep.Visible = false;
                    ChestLabel.Visible = false;
                    Chest.Visible = false;
                    ArmiesLabel.Visible = false;
                    Armies.Visible = false;
                    return;
                }

                // The upkeep, treasury and armies figures all come from the viewer's own clan
                // status, not from the objective DTO.
                Upkeep.Text = model.GetStatus().ClanUpkeep + "c per week";
                UpkeepLabel.Visible = true;
                Upkeep.Visible = true;
                ChestLabel.Visible = true;
                Chest.Visible = true;
                UpdateChest(model);

                ArmiesLabel.Visible = true;
                Armies.Visible = true;
                // Counts only armies whose order is InObjective and starts at this objective's Id.
                // For an army with no order, ?. yields null, which is unequal to InObjective, so
                // && never reaches a.Order.StartLocation for it.
                Armies.Text = model.GetStatus().Armies.Count(a => a.Order?.Type == ArmyOrderState.InObjective && a.Order.StartLocation.ObjectiveID == objective.Id).ToString();

                return;
            }

            // With fog hidden, the height drops by 180 scaled units. At an unchanged scale and the
            // constructor's height, that is 372.268 − 180 = 192.268.
            Size hiddenSize = originalSize * (ScaleFactor / originalScale);
            hiddenSize.Height -= 180 * ScaleFactor;
            Size = hiddenSize;

            // All eleven toggled labels are hidden. Members and Fiefs keep the values written
            // above, because those are set before the fog check.
            OutputLabel.Visible = false;
            StrongholdOutputLabel.Visible = false;
            StrongholdOutput.Visible = false;
            FiefsOutputLabel.Visible = false;
            FiefsOutput.Visible = false;
            UpkeepLabel.Visible = false;
            Upkeep.Visible = false;
            ChestLabel.Visible = false;
            Chest.Visible = false;
            Armies.Visible = false;
            ArmiesLabel.Visible = false;
        }

        /// <summary>
        /// Public so the treasury value can be refreshed alone from the model's current status
        /// without redoing the layout. It writes the text even while the row is hidden.
        /// </summary>
        public void UpdateChest(StrategicMapDataModel model)
        {
            // The currency is printed as a bare number, without the "c" suffix that the upkeep
            // text uses.
            Chest.Text = model.GetStatus().ClanChestCurrency.ToString();
        }
    }
}
