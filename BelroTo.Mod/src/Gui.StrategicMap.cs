/*
 * Builds a fixed-layout panel of caption and value label pairs describing one strategic-map
 * objective, and fills the values from an objective record. The constructor places every label at
 * hard-coded coordinates with placeholder text. SetDetails overwrites that text. On its first
 * call, SetDetails also records the panel's size and scale factor so that later calls resize from
 * that baseline. When the objective's attack status equals the clan-cooldown ID, the loot and
 * travel-time rows are hidden and the panel is made shorter.
 */
using BelroTo.Common;
using BelroTo.Common.Battlegrounds.Dto;
using BelroTo.Common.Dto;
using BelroTo.Mod.Gui1;
using BelroTo.Mod.Systems.StrategicMap;
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    /// <summary>
    /// The view to show details about an objective to the player
    /// </summary>
    public class StrategicMapObjectiveInfoView : AbstractObjectiveInfoView
    {
        private Label Title;
        /// <summary>
        /// Each field ending in Label holds a fixed caption; its partner without the suffix holds
        /// the value that SetDetails writes.
        /// </summary>
        private Label LootLabel;
        private Label Loot;
        private Label ProducesLabel;
        private Label Produces;
        private Label MaxPlayersLabel;
        private Label MaxPlayers;
        private Label TroopsRangeLabel;
        private Label TroopsRange;
        private Label TravelTimeLabel;
        private Label TravelTime;
        private Label OccupierLabel;
        private Label Occupier;


        /// <summary>
        /// All children use absolute positions inside a 383.965 by 277.607 panel. Captions sit at x
        /// 38.5 and values at x 237.5. Rows are ordered by y: travel time 17, loot 49, troops 81,
        /// max players 113, produces 146, occupier 178, and the title at 240.
        /// </summary>
        public StrategicMapObjectiveInfoView()
        {
            ControlStyle = Appearances.WindowThinBorderWithBar;
            Size = new Size(383.965f, 277.607f);
            ContentMargin = new Padding(0f);
            Anchor = AnchorStyle.None;

            Title = new Label();
            Title.Size = new Size(320f, 23f);
            Title.Position = new Point(35.2325f, 240.107f);
            Title.Anchor = AnchorStyle.UpperMiddle;
            // Placeholder text only; SetDetails replaces it with the objective name on every call.
            Title.Text = "Objective Name";
            Title.Font = Appearances.SongStd.Regular(20f);
            Title.ForeColor = new Color(255, 255, 255, 255);
            // Every caption label uses this same background value, while every value label uses
            // Color(0, 0, 0, 0).
            Title.BackColor = new Color(0, 255, 255, 255);
            Title.TextSizing = TextSizing.Font;
            Title.TextAlign = Alignment.Center;
            Children.Add(Title);

            LootLabel = new Label();
            LootLabel.Size = new Size(159f, 27f);
            LootLabel.Position = new Point(38.5f, 49.107f);
            LootLabel.Anchor = AnchorStyle.UpperLeft;
            LootLabel.Text = "LOOT";
            LootLabel.Font = Appearances.SongStd.Regular(20f);
            LootLabel.ForeColor = new Color(255, 255, 255, 255);
            LootLabel.BackColor = new Color(0, 255, 255, 255);
            LootLabel.TextSizing = TextSizing.Font;
            LootLabel.TextAlign = Alignment.MiddleLeft;
            Children.Add(LootLabel);

            Loot = new Label();
            Loot.Size = new Size(132.465f, 27f);
            Loot.Position = new Point(237.5f, 49.107f);
            Loot.Anchor = AnchorStyle.UpperRight;
            // Replaced by SetDetails only when the objective can be interacted with; otherwise
            // this label keeps its previous text but is hidden.
            Loot.Text = "1/5";
            Loot.Font = Appearances.SongStd.Regular(20f);
            Loot.ForeColor = new Color(255, 255, 255, 255);
            Loot.BackColor = new Color(0, 0, 0, 0);
            Loot.TextSizing = TextSizing.Font;
            Loot.TextAlign = Alignment.MiddleLeft;
            Children.Add(Loot);

            ProducesLabel = new Label();
            ProducesLabel.Size = new Size(134f, 27f);
            ProducesLabel.Position = new Point(38.5f, 146.107f);
            ProducesLabel.Anchor = AnchorStyle.UpperLeft;
            ProducesLabel.Text = "PRODUCES";
            ProducesLabel.Font = Appearances.SongStd.Regular(20f);
            ProducesLabel.ForeColor = new Color(255, 255, 255, 255);
            ProducesLabel.BackColor = new Color(0, 255, 255, 255);
            ProducesLabel.TextSizing = TextSizing.Font;
            ProducesLabel.TextAlign = Alignment.MiddleLeft;
            Children.Add(ProducesLabel);

            Produces = new Label();
            Produces.Size = new Size(132.465f, 27f);
            Produces.Position = new Point(237.5f, 146.107f);
            Produces.Anchor = AnchorStyle.UpperRight;
            Produces.Text = "1 Troop per day";
            Produces.Font = Appearances.SongStd.Regular(20f);
            Produces.ForeColor = new Color(255, 255, 255, 255);
            Produces.BackColor = new Color(0, 0, 0, 0);
            Produces.TextSizing = TextSizing.Font;
            Produces.TextAlign = Alignment.MiddleLeft;
            Children.Add(Produces);

            MaxPlayersLabel = new Label();
            MaxPlayersLabel.Size = new Size(159f, 27f);
            MaxPlayersLabel.Position = new Point(38.5f, 113.107f);
            MaxPlayersLabel.Anchor = AnchorStyle.UpperLeft;
            MaxPlayersLabel.Text = "MAX PLAYERS";
            MaxPlayersLabel.Font = Appearances.SongStd.Regular(20f);
            MaxPlayersLabel.ForeColor = new Color(255, 255, 255, 255);
            MaxPlayersLabel.BackColor = new Color(0, 255, 255, 255);
            MaxPlayersLabel.TextSizing = TextSizing.Font;
            MaxPlayersLabel.TextAlign = Alignment.MiddleLeft;
            Children.Add(MaxPlayersLabel);

            MaxPlayers = new Label();
            MaxPlayers.Size = new Size(76f, 27f);
            MaxPlayers.Position = new Point(237.5f, 113.107f);
            MaxPlayers.Anchor = AnchorStyle.UpperLeft;
            // Overwritten on every SetDetails call from the objective's MaxTeamSize.
            MaxPlayers.Text = "24v24";
            MaxPlayers.Font = Appearances.SongStd.Regular(20f);
            MaxPlayers.ForeColor = new Color(255, 255, 255, 255);
            MaxPlayers.BackColor = new Color(0, 0, 0, 0);
            MaxPlayers.TextSizing = TextSizing.Font;
            MaxPlayers.TextAlign = Alignment.MiddleLeft;
            Children.Add(MaxPlayers);

            TroopsRangeLabel = new Label();
            TroopsRangeLabel.Size = new Size(159f, 27f);
            TroopsRangeLabel.Position = new Point(38.5f, 81.107f);
            TroopsRangeLabel.Anchor = AnchorStyle.UpperLeft;
            TroopsRangeLabel.Text = "TROOPS NEEDED";
            TroopsRangeLabel.Font = Appearances.SongStd.Regular(20f);
            TroopsRangeLabel.ForeColor = new Color(255, 255, 255, 255);
            TroopsRangeLabel.BackColor = new Color(0, 255, 255, 255);
            TroopsRangeLabel.TextSizing = TextSizing.Font;
            TroopsRangeLabel.TextAlign = Alignment.MiddleLeft;
            Children.Add(TroopsRangeLabel);

            TroopsRange = new Label();
            TroopsRange.Size = new Size(131f, 27f);
            TroopsRange.Position = new Point(237.5f, 81.107f);
            TroopsRange.Anchor = AnchorStyle.UpperLeft;
            // Overwritten on every SetDetails call, in both the cooldown and normal cases.
            TroopsRange.Text = "100-400";
            TroopsRange.Font = Appearances.SongStd.Regular(20f);
            TroopsRange.ForeColor = new Color(255, 255, 255, 255);
            TroopsRange.BackColor = new Color(0, 0, 0, 0);
            TroopsRange.TextSizing = TextSizing.Font;
            TroopsRange.TextAlign = Alignment.MiddleLeft;
            Children.Add(TroopsRange);

            TravelTimeLabel = new Label();
            TravelTimeLabel.Size = new Size(134f, 27f);
            TravelTimeLabel.Position = new Point(38.5f, 17.107f);
            TravelTimeLabel.Anchor = AnchorStyle.UpperLeft;
            // This row and the loot row are the two rows SetDetails hides while the objective is
            // on clan cooldown.
            TravelTimeLabel.Text = "TRAVEL TIME";
            TravelTimeLabel.Font = Appearances.SongStd.Regular(20f);
            TravelTimeLabel.ForeColor = new Color(255, 255, 255, 255);
            TravelTimeLabel.BackColor = new Color(0, 255, 255, 255);
            TravelTimeLabel.TextSizing = TextSizing.Font;
            TravelTimeLabel.TextAlign = Alignment.MiddleLeft;
            Children.Add(TravelTimeLabel);

            TravelTime = new Label();
            TravelTime.Size = new Size(95f, 27f);
            TravelTime.Position = new Point(237.5f, 17.107f);
            TravelTime.Anchor = AnchorStyle.UpperLeft;
            // Like Loot, this is only replaced in the normal case and is hidden during cooldown.
            TravelTime.Text = "9 hours";
            TravelTime.Font = Appearances.SongStd.Regular(20f);
            TravelTime.ForeColor = new Color(255, 255, 255, 255);
            TravelTime.BackColor = new Color(0, 0, 0, 0);
            TravelTime.TextSizing = TextSizing.Font;
            TravelTime.TextAlign = Alignment.MiddleLeft;
            Children.Add(TravelTime);

            OccupierLabel = new Label();
            OccupierLabel.Size = new Size(159f, 27f);
            OccupierLabel.Position = new Point(38.5f, 178.107f);
            OccupierLabel.Anchor = AnchorStyle.UpperLeft;
            OccupierLabel.Text = "OCCUPIER";
            OccupierLabel.Font = Appearances.SongStd.Regular(20f);
            OccupierLabel.ForeColor = new Color(255, 255, 255, 255);
            OccupierLabel.BackColor = new Color(0, 255, 255, 255);
            OccupierLabel.TextSizing = TextSizing.Font;
            OccupierLabel.TextAlign = Alignment.MiddleLeft;
            Children.Add(OccupierLabel);

            Occupier = new Label();
            Occupier.Size = new Size(132.465f, 27f);
            Occupier.Position = new Point(237.5f, 178.107f);
            Occupier.Anchor = AnchorStyle.UpperRight;
            Occupier.Text = "Neutral";
            Occupier.Font = Appearances.SongStd.Regular(20f);
            Occupier.ForeColor = new Color(255, 255, 255, 255);
            Occupier.BackColor = new Color(0, 0, 0, 0);
            Occupier.TextSizing = TextSizing.Font;
            Occupier.TextAlign = Alignment.MiddleLeft;
            Children.Add(Occupier);
        }

        public override void SetDetails(MapObjectiveDto objective, int travelTime, StrategicMapDataModel model, bool fogRevealed)
        {
            Title.Text = objective.Name;
            // If there is no occupying clan, the null-conditional yields null and the text falls
            // back to "Neutral".
            Occupier.Text = objective.Status.OccupyingClan?.Name ?? "Neutral";
            // Singular only for exactly one troop: 1 gives "1 troop per day", while 0 or 3 give "0
            // troops per day" and "3 troops per day".
            Produces.Text = objective.TroopsGeneratedPerDay + " troop" + (objective.TroopsGeneratedPerDay == 1 ? "" : "s") + " per day";
            MaxPlayers.Text = objective.MaxTeamSize + "v" + objective.MaxTeamSize;

            // The baseline is captured once, from whatever size and scale the panel has on the
            // first call. Every later resize is computed from that baseline instead of from the
            // current Size, so repeated calls do not drift.
            if (!gotOriginalSize)
            {
                originalSize = Size;
                originalScale = ScaleFactor;
                gotOriginalSize = true;
            }

            // Only the clan-cooldown status blocks interaction here; any other value of
            // CanInitiateAttack counts as interactable.
            var canInteractWithObjective = objective.Status.CanInitiateAttack != StringID.ClanCooldown;
            if (!canInteractWithObjective)
            {
                var newSize = originalSize * (ScaleFactor / originalScale);
                newSize.Height -= 70f * ScaleFactor;
                Size = newSize;
                LootLabel.Visible = false;
                Loot.Visible = false;
                TravelTime.Visible = false;
                TravelTimeLabel.Visible = false;
            }
            else
            {
                // Recomputing from the baseline here restores the full height after an earlier
                // cooldown objective had shrunk the panel.
                Size = originalSize * (ScaleFactor / originalScale);
                LootLabel.Visible = true;
                Loot.Visible = true;
                TravelTime.Visible = true;
                TravelTimeLabel.Visible = true;

                // For example, a LootLevel of 3 shows as "3/5".
                Loot.Text = objective.LootLevel + "/5";

                // For example, a travelTime of 9 shows as "9+ hours".
                TravelTime.Text = travelTime + "+ hours";
            }
            // Set outside the branch, so it updates in both cases. For example, a minimum of 100
            // and a maximum of 400, both including occupancy, show as "100-400".
            TroopsRange.Text = objective.CalcMinimumTroopsIncludingOccupancy() + "-" + objective.CalcMaximumTroopsIncludingOccupancy();
        }
    }
}
