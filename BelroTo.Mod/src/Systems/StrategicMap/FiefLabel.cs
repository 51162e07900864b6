/*
 * Draws a screen-space marker for one map objective. The marker can have a name banner, a circular
 * emblem backing, or both, and shows an attack overlay inside the emblem. The constructor stores
 * the world anchor and registers Update to run every battle frame. UpdateStatus creates labels on
 * first need, hides them when they are not wanted, and attaches them to the parent; when both
 * exist, the backing is nested inside the banner. Update then projects the anchor to screen pixels
 * each frame and positions or hides the labels. Remove detaches the top-level label and ends the
 * frame registration.
 */
using BelroTo.Common.Battlegrounds.Dto;
using static BelroTo.Mod.Gui1.Appearances;
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using System;

namespace BelroTo.Mod.Systems.StrategicMap
{
    public class FiefLabel
    {
        /// <summary>
        /// Decides, from an objective ID, whether an emblem shown without a banner is visible; it
        /// receives -1 when there is no objective.
        /// </summary>
        public delegate bool CheckVisibilityFunction(long objectiveID);

        Label banner;
        Label backing;
        Label emblem;
        Label attack;
        MapObjectiveDto objective;
        MapObjectiveStatusDto status;
        Vector3 worldPos;
        CheckVisibilityFunction checkVisibility;
        Control parent;
        StrategicMapUIStyles uiStyles;
        bool includeCircle;
        bool includeBanner;
        /// <summary>
        /// The constructor creates no labels, so Update returns early until UpdateStatus has run at
        /// least once.
        /// </summary>
        public FiefLabel(MapObjectiveDto o, Vector3 positionInWorld, Control guiParent, StrategicMapUIStyles styles, CheckVisibilityFunction visCheck)
        {
            parent = guiParent;
            checkVisibility = visCheck;
            objective = o;
            uiStyles = styles;
            UpdatePosition(positionInWorld);
            BattleEvent.BattleFrameStarted(Update);
        }

        public void UpdatePosition(Vector3 positionInWorld)
        {
            // This default applies to any objective type not listed below; for example, a
            // Stronghold at (10,0,20) is anchored at (10,0,26).
            Vector3 labelOffset = new Vector3(0, 5, 8);

            if (objective == null)
            {
                labelOffset = new Vector3(0, 0, 10);
            }
            else
            switch (objective.Type)
            {
                case MapObjectiveType.Stronghold:
                    labelOffset = new Vector3(0, 0, 6);
                    break;
                case MapObjectiveType.AbandonedVillage:
                case MapObjectiveType.Castle:
                    labelOffset = new Vector3(0, 1, 0);
                    break;
            }

            worldPos = positionInWorld + labelOffset;
        }

        public void UpdateStatus(bool showCircle, bool includeLabel, ClanMapStatusDto clan = null)
        {
            // With no clan passed in, the emblem uses the objective's current occupier; if that is
            // also null, GetEmblemStyle receives a null emblem and colour 0.
            if (clan == null)
                clan = objective?.Status?.OccupyingClan;

            includeCircle = showCircle;
            includeBanner = includeLabel;
            bool panelChanged = false;
            bool backingChanged = false;
            if (includeLabel)
            {
                if (banner == null)
                {
                    banner = new Label()
                    {
                        ControlStyle = uiStyles.BannerStyle[objective?.Type == MapObjectiveType.Stronghold ? 2 : 0],
                        Size = new Size(500, 250),
                        Anchor = AnchorStyle.None,
                        Text = objective?.Name,
                        Font = SongStd.Regular(30),
                        ForeColor = Color.Black,
                        TextSizing = TextSizing.AutoFitHorizontalVertical,
                        TextAlign = Alignment.Bottom | Alignment.Left | Alignment.Right,
                        SuppressedInput = true,
                    };
                    panelChanged = true;

                    // A backing created earlier sits directly under the parent, so it is detached
                    // here and re-added below as a child of the new banner.
                    if (backing != null)
                    {
                        parent.Children.Remove(backing);
                        backingChanged = true;
                    }
                }
            }
            else
            {
                // The banner is hidden rather than removed, so a later call with includeLabel true
                // reuses it.
                if (banner != null)
                    banner.Visible = false;
            }

            if (includeCircle)
            {
                if (backing == null)
                {
                    // The backing is 120x120 when a banner is requested and 80x80 otherwise; its
                    // size is fixed when it is created, so toggling includeLabel later does not
                    // resize it.
                    backing = new Label()
                    {
                        ControlStyle = objective?.Type == MapObjectiveType.Stronghold ? uiStyles.EmblemBackingStronghold : uiStyles.EmblemBacking,
                        Size = new Size(includeLabel ? 120 : 80, includeLabel ? 120 : 80),
                        Anchor = AnchorStyle.None,
                    };

                    // The emblem fills the middle 80% of the backing, inset 10% on each side; for
                    // a 120 backing it is 96x96 at (12,12).
                    emblem = new Label()
                    {
                        Size = new Size(backing.Size.Width * 0.8f, backing.Size.Height * 0.8f),
                        Position = new Point(backing.Size.Width * 0.1f, backing.Size.Height * 0.1f),
                        Anchor = AnchorStyle.None,
                    };
                    backingChanged = true;

                    backing.Children.Add(emblem);
                }

                // The emblem style is reassigned on every call, so a change of occupier is shown
                // without rebuilding the labels.
                emblem.ControlStyle = uiStyles.GetEmblemStyle(clan?.Emblem, clan?.BackgroundColour ?? 0);

                if (objective?.Status.AttackEvent > 0)
                {
                    if (attack == null)
                    {
                        // The attack overlay uses the same 80% inset inside the emblem; for a 96
                        // emblem it is 76.8 wide at 9.6.
                        attack = new Label()
                        {
                            ControlStyle = uiStyles.AttackStyle,
                            Size = new Size(emblem.Size.Width * 0.8f, emblem.Size.Height * 0.8f),
                            Position = new Point(emblem.Size.Width * 0.1f, emblem.Size.Height * 0.1f),
                            Anchor = AnchorStyle.None
                        };
                        emblem.Children.Add(attack);
                    }
                    else
                    {
                        attack.Visible = true;
                    }
                }
                else if (attack != null)
                {
                    attack.Visible = false;
                }
            }
            else
            {
                if (backing != null)
                    backing.Visible = false;
            }

            // The banner is added to the parent only in the call that creates it.
            if (panelChanged)
                parent.Children.Add(banner);
			
            if (backingChanged)
            {
                // The backing attaches to the banner when one exists; otherwise it attaches
                // directly to the parent.
                if (banner == null)
                    parent.Children.Add(backing);
                else
                    banner.Children.Add(backing);
            }

            // Positions the labels at once instead of waiting for the next frame.
            Update(0);
        }

        public void Remove()
        {
            // Only the top-level label is detached; a backing nested in the banner leaves with it.
            if (banner != null)
                parent.Children.Remove(banner);
            else
                parent.Children.Remove(backing);
            // Passes false to end the per-frame Update registration made in the constructor.
            BattleEvent.BattleFrameStarted(Update, false);
        }

        void Update(float time)
        {
            if (backing == null && banner == null)
                return;
			
            // Project's X and Y are scaled by the UI size to get pixel coordinates.
            Vector3 position = World.View.Project(worldPos);
            position.X *= UI.Size.X;
            position.Y *= UI.Size.Y;

            // The size comes from the banner when present, otherwise from the backing, so the
            // offsets below centre whichever label is top-level.
            float width = banner?.Size.Width ?? backing?.Size.Width ?? 0;
            float height = banner?.Size.Height ?? backing?.Size.Height ?? 0;
            position.X += -width * 0.5f;
            // The label moves left by half its width, up by a type-dependent fraction of its
            // height, and down by 50 scaled units. For example, a 500x250 non-Stronghold banner at
            // scale 1 shifts by (-250, -162.5+50 = -112.5).
            float ratioBacking = objective?.Type == MapObjectiveType.Stronghold ? 0.4f : 0.65f;
            position.Y += -ratioBacking * height + 50 * (backing?.ScaleFactor ?? banner.ScaleFactor);

            // All labels are hidden when the label would lie entirely outside the UI area or the
            // projected Z is negative.
            if (position.X < -width || position.X >= UI.Size.X || position.Y < -height || position.Y >= UI.Size.Y || position.Z < 0)
            {
                if (banner != null)
                    banner.Visible = false;
                if (backing != null)
                    backing.Visible = false;
            }
            else if (banner != null)
            {
                // Inside a banner, the backing is centred horizontally with its top at
                // ratioBacking times the banner height; a 120 backing in a 500x250 banner sits at
                // (190, 162.5).
                banner.Visible = includeBanner;
                banner.Position = new Point(position.X, position.Y);
                if (backing != null && includeCircle)
                {
                    backing.Position = new Point(width * 0.5f - backing.Size.Width * 0.5f, ratioBacking * height);
                    backing.Visible = true;
                }
            }
            else if (backing != null && includeCircle)
            {
                backing.Position = new Point(position.X, position.Y);
                // A standalone emblem's visibility is left to the checkVisibility callback.
                backing.Visible = checkVisibility(objective?.Id ?? -1);
            }
        }
    }
}
