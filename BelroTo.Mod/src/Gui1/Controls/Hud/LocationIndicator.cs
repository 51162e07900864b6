/*
 * Draws a map marker whose icon, size and distance label depend on the marker kind and the
 * distance to it. The Type and Distance setters only invalidate when the value really changes, and
 * creation and each update pass call Refresh. Refresh maps the kind to a material, a base size and
 * a label threshold, then passes them to the overload that does the work. That overload scales the
 * size, swaps the single icon part, and either hides the label or fills, colours, sizes and
 * centres it below the icon. _isShowingName carries the label's font mode from one refresh to the
 * next.
 */
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk;

namespace BelroTo.Mod.Gui1.Controls.Hud
{
    /// <summary>
    /// Map marker for bases, waypoints, chests and mode entrances. It resizes to its icon and shows
    /// a distance, or name plus distance, label below it.
    /// </summary>
    class LocationIndicator : Control
    {
        private const float BASE_WIDTH = 40f;
        private const float BASE_HEIGHT = 40f;

        private const float FORTIFICATION_WIDTH = 43.0f;
        private const float FORTIFICATION_HEIGHT = 43.0f;

        private const float WAYPOINT_WIDTH = 44f;
        private const float WAYPOINT_HEIGHT = 44f;

        private const float CHEST_WIDTH = 35f;
        private const float CHEST_HEIGHT = 35f;

        /// <summary>
        /// Default label threshold for the Refresh overload: a distance of 9.9 hides the label,
        /// while 10 shows it.
        /// </summary>
        private const float SHOW_DISTANCE_RADIUS = 10.0f;

        /// <summary>
        /// The materials are static, so each one is loaded once and shared by every indicator.
        /// </summary>
        private static Material _materialFriendlyBase = Assets.Get<Material>("/mod/ui/hud/indicators/bases/main/friendly");
        private static Material _materialEnemyBase = Assets.Get<Material>("/mod/ui/hud/indicators/bases/main/enemy");
        private static Material _materialFriendlyFortification = Assets.Get<Material>("/mod/ui/hud/indicators/bases/fortified/friendly");
        private static Material _materialEnemyFortification = Assets.Get<Material>("/mod/ui/hud/indicators/bases/fortified/enemy");
        private static Material _materialWayPoint = Assets.Get<Material>("/mod/ui/hud/indicators/waypoints/default");
        private static Material _materialWavesEntrance = Assets.Get<Material>("/mod/ui/hud/indicators/modes/Bots");
        private static Material _materialArenaEntrance = Assets.Get<Material>("/mod/ui/hud/indicators/modes/ffa");
        private static Material _materialChest = Assets.Get<Material>("/mod/ui/hud/indicators/modes/chest");
        private static Material _materialTutorialEntrance = Assets.Get<Material>("/mod/ui/hud/indicators/modes/tutorial");

        private Label _labelDistance;

        private IndicatorType _type;
        private float _distance;
        /// <summary>
        /// Starts false, which matches the 13-point font set in the constructor, so the first
        /// refresh in plain mode does not resize the font.
        /// </summary>
        private bool _isShowingName;

        public LocationIndicator()
        {

            // The label is 300 wide, wider than any icon. Refresh sets its position each time it
            // shows it.
            _labelDistance = new Label
            {
                Size = new Size(300f, 20f),
                Anchor = AnchorStyle.None,
                Font = global::BelroTo.Sdk.Gui.DefaultAppearances.FontType.Regular(13f),
                ForeColor = Color.White,
                TextAlign = Alignment.BottomCenter
            };

            Children.Add(_labelDistance);
        }

        public IndicatorType Type
        {
            get { return _type; }
            set
            {
                // Setting the same type again returns early, so there is no redraw.
                if (_type == value)
                    return;

                _type = value;
                OnTypeChanged();
            }
        }

        public float Distance
        {
            get { return _distance; }
            set
            {
                // This is an exact float comparison, so even a tiny change in distance invalidates
                // the control.
                if (_distance == value)
                    return;

                _distance = value;
                OnDistanceChanged();
            }
        }

        protected virtual void OnTypeChanged()
        {
            Invalidate();
        }

        protected virtual void OnDistanceChanged()
        {
            Invalidate();
        }

        protected override void OnCreate()
        {
            base.OnCreate();
            // Builds the icon and label from the current Type and Distance as soon as the control
            // is created.
            Refresh();
        }

        protected override void OnUpdate()
        {
            base.OnUpdate();
            Refresh();
        }

        private void Refresh()
        {
            // A value missing from this switch leaves the size, parts and label unchanged. Red and
            // Blue reach the base cases because they share those values.
            switch (Type)
            {
                // The isFriendly argument only sets the label colour in plain distance mode.
                case IndicatorType.FriendlyBase:
                    Refresh(true, _materialFriendlyBase, BASE_WIDTH, BASE_HEIGHT);
                    break;
                case IndicatorType.EnemyBase:
                    Refresh(false, _materialEnemyBase, BASE_WIDTH, BASE_HEIGHT);
                    break;
                case IndicatorType.FriendlyFortification:
                    Refresh(true, _materialFriendlyFortification, FORTIFICATION_WIDTH, FORTIFICATION_HEIGHT);
                    break;
                case IndicatorType.EnemyFortification:
                    Refresh(false, _materialEnemyFortification, FORTIFICATION_WIDTH, FORTIFICATION_HEIGHT);
                    break;
                case IndicatorType.WayPoint:
                    Refresh(true, _materialWayPoint, WAYPOINT_WIDTH, WAYPOINT_HEIGHT);
                    break;
                case IndicatorType.WavesEntrance:
                    // Entrances show their label from 5 m away instead of the default 10.
                    Refresh(false, _materialWavesEntrance, FORTIFICATION_WIDTH, FORTIFICATION_HEIGHT, 5.0f);
                    break;
                case IndicatorType.ArenaEntrance:
                    Refresh(false, _materialArenaEntrance, FORTIFICATION_WIDTH, FORTIFICATION_HEIGHT, 5.0f);
                    break;
                case IndicatorType.Chest:
                    // Chests use the default 10-unit threshold and the enemy colour.
                    Refresh(false, _materialChest, CHEST_WIDTH, CHEST_HEIGHT);
                    break;
                case IndicatorType.TutorialEntrance:
                    Refresh(false, _materialTutorialEntrance, FORTIFICATION_WIDTH, FORTIFICATION_HEIGHT, 5.0f);
                    break;
            }
        }

        private void Refresh(bool isFriendly, Material material, float width, float height, float minDistance = SHOW_DISTANCE_RADIUS)
        {
            // Sizes are given in unscaled units and scaled here, so the control size follows
            // ScaleFactor.
            width = width * ScaleFactor;
            height = height * ScaleFactor;
            Size = new Size(width, height);

            // Parts are cleared before adding the icon so repeated refreshes don't stack up icons.
            ControlContainer.ClearParts();
            ControlContainer.AddPart(material, Color.White, 0f, 0f, width, height, 0f, 0f, false, false, 1f);

            // The {0:0} format rounds, so a waypoint 12.6 away shows "13m" in the friendly colour.
            if (Distance >= minDistance)
            {
                // The name is shown only for entrances within the middle half of the screen
                // horizontally and the top 90% vertically, to keep wide labels near the centre.
                var shouldShowName = (Type == IndicatorType.ArenaEntrance || Type == IndicatorType.TutorialEntrance || Type == IndicatorType.WavesEntrance) && Position.X > UI.Size.X / 4 && Position.X < (UI.Size.X) * 3 / 4 && Position.Y > 0 && Position.Y < (UI.Size.Y * 9 / 10);
                if (shouldShowName)
                {
                    // The label is built from the enum name. "ArenaEntrance" becomes "Arena", and
                    // "WavesEntrance" becomes "Hold Your Ground". Renaming the enum members
                    // changes this text.
                    _labelDistance.Text = string.Format("{0} {1:0}m", Type.ToString().Replace("Entrance", "").Replace("Waves", "Hold Your Ground"), Distance);
                    // Labels that show the name always use the friendly colour, whatever
                    // isFriendly is.
                    _labelDistance.ForeColor = Colors.Friendly;;
                }
                else
                {
                    _labelDistance.Text = string.Format("{0:0}m", Distance);
                    _labelDistance.ForeColor = isFriendly ? Colors.Friendly : Colors.Enemy;
                }

                
                // The font is only resized when the mode switches, which avoids recreating it on
                // every refresh.
                if (shouldShowName != _isShowingName)
                {
                    _isShowingName = shouldShowName;

                    // Resized uses ScaleFactor at the moment the mode switches, so a later
                    // ScaleFactor change does not reach the font until the mode switches again.
                    if(_isShowingName)
                        _labelDistance.Font = _labelDistance.Font.Resized(20f * ScaleFactor);
                    else
                        _labelDistance.Font = _labelDistance.Font.Resized(13f * ScaleFactor);
                }


                // Centres the 300-wide label under the icon with a scaled 3-unit gap.
                _labelDistance.Position = new Point((width - _labelDistance.Size.Width) / 2f, height + 3f * ScaleFactor);
                _labelDistance.Visible = true;
            }
            else
            {
                // Hiding the label keeps its text, font and _isShowingName, so the next visible
                // refresh compares against the old mode.
                _labelDistance.Visible = false;
            }
        }

        /// <summary>
        /// Red and Blue share their values with EnemyBase and FriendlyBase, so the code handles
        /// them the same way as those members.
        /// </summary>
        public enum IndicatorType
        {
            FriendlyBase,
            EnemyBase,
            FriendlyFortification,
            EnemyFortification,
            WayPoint,
            WavesEntrance,
            ArenaEntrance,
            Chest,
            TutorialEntrance,
            Red = EnemyBase,
            Blue = FriendlyBase
        }
    }
}
