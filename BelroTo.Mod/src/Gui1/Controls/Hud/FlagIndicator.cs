/*
 * A HUD marker for a flag: it draws a flag material chosen by status, centred on the control, with
 * a name text, plus labels for a countdown and a distance. Setting Status, TimeLeft or Distance
 * invalidates the control only when the value actually changes. OnCreate and OnUpdate both redraw
 * through Draw. OnFrame drives the flashing, toggling flag visibility on a timer, and when not
 * flashing it keeps the flag shown and invalidates every frame. AddBacking wraps the indicator in
 * a bordered square label under its current parent.
 */
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;


namespace BelroTo.Mod.Gui1.Controls.Hud
{
    class FlagIndicator : Control
    {
        private const float WIDTH = 39f;
        private const float HEIGHT = 51f;
        private const float FLAG_WIDTH = 108f;
        private const float FLAG_HEIGHT = 108f;

        /// <summary>
        /// Loaded once and shared by all instances; Draw_Flag picks one by Status.
        /// </summary>
        private static Material _materialInactive = Assets.Get<Material>("/mod/ui/hud/indicators/flags/inactive");
        private static Material _materialActive = Assets.Get<Material>("/mod/ui/hud/indicators/flags/active");
        private static Material _materialFriendly = Assets.Get<Material>("/mod/ui/hud/indicators/flags/friendly");
        private static Material _materialEnemy = Assets.Get<Material>("/mod/ui/hud/indicators/flags/enemy");

        private Label _labelTime;
        private Label _labelDistance;
        private Label _labelName;
        /// <summary>
        /// Stays null until AddBacking is called.
        /// </summary>
        public Label Backing;

        private IndicatorStatus _status;
        private float _timeLeft;
        private float _distance;
        private bool _flashing;
        public Color BaseColor = Color.White;
        /// <summary>
        /// Distances below this value, in the same units the label shows with "m", hide the
        /// distance label.
        /// </summary>
        public float MinShowDistance = 15.0f;

        public FlagIndicator()
        {
            Size = new Size(WIDTH, HEIGHT);

            _labelTime = new Label
            {
                Position = new Point(0f, 30f),
                Size = new Size(WIDTH, 20f),
                Font = Appearances.SongStd.Regular(19f),
                ForeColor = Color.White,
                TextAlign = Alignment.TopRight,
                Padding = new Padding(0f, 0f, 2f, 0f)
            };

            // At y 57 this label sits below the control's 51-unit height.
            _labelDistance = new Label
            {
                Position = new Point(0f, 57f),
                Size = new Size(WIDTH, 20f),
                Font = Appearances.SongStd.Regular(19f),
                ForeColor = Color.White,
                TextAlign = Alignment.TopRight
            };

            Children.Add(_labelTime, _labelDistance);
        }

        /// <summary>
        /// Parent must already be set. The backing is added to that parent, and this indicator is
        /// then added to the backing's children.
        /// </summary>
        public void AddBacking()
        {
            Backing = new Label()
            {
                Size = new Size(74f, 74f),
                Anchor = AnchorStyle.None,
                ControlStyle = Appearances.WindowThinBorderWithMinShadow,
                ForeColor = Color.White,
            };

            Parent.Children.Add(Backing);
            Backing.Children.Add(this);
        }

        /// <summary>
        /// Text and colour are stored for Draw_Flag, which draws the name. The colour is also
        /// applied to the distance label straight away.
        /// </summary>
        public void AddNameLabel(string text, Color color)
        {
            this.name_text = text;
            this.name_color = color;

            if (_labelDistance != null)
                _labelDistance.ForeColor = color;
        }

        private string name_text;
        private Color name_color;

        public IndicatorStatus Status
        {
            get { return _status; }
            set
            {
                // The early return avoids an invalidation when the same status is set again.
                if (_status == value)
                    return;

                _status = value;
                OnStatusChanged();
            }
        }

        public float TimeLeft
        {
            get { return _timeLeft; }
            set
            {
                if (_timeLeft == value)
                    return;

                _timeLeft = value;
                OnTimeLeftChanged();
            }
        }

        public float Distance
        {
            get { return _distance; }
            set
            {
                if (_distance == value)
                    return;

                _distance = value;
                OnDistanceChanged();
            }
        }

        public bool HideDistance;

        private const float FLASHING_TIME_ON = 0.8f;
        private const float FLASHING_TIME_OFF = 0.4f;
        public bool Flashing
        {
            get { return _flashing; }
            set
            {
                if (_flashing == value)
                    return;

                _flashing = value;
                // Toggling restarts the timer but keeps the current visibility, so a new cycle
                // starts from whatever state the flag was in.
                timeSinceFlash = 0;
            }
        }
        private float timeSinceFlash = 0.0f;
        private bool _visableFromFlashing = false;

        protected virtual void OnStatusChanged()
        {
            Invalidate();
        }

        protected virtual void OnProgressChanged()
        {
            Invalidate();
        }

        protected virtual void OnTimeLeftChanged()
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
            Draw();
        }

        protected override void OnUpdate()
        {
            base.OnUpdate();
            Draw();
        }

        protected override void OnFrame(float time)
        {
            base.OnFrame(time);

            if (Flashing)
            {
                // While visible the threshold is 0.4 seconds and while hidden it is 0.8. With
                // 0.1-second frames, the flag therefore shows for about 0.4 s and hides for about
                // 0.8 s. The timer is reset before this frame's time is added.
                if (timeSinceFlash >= (_visableFromFlashing ? FLASHING_TIME_OFF : FLASHING_TIME_ON))
                {
                    timeSinceFlash = 0.0f;
                    _visableFromFlashing = !_visableFromFlashing;
                    Invalidate();
                }
                timeSinceFlash += time;
            }
            else
            {
                // When not flashing, the flag is forced visible and redrawn each frame.
                _visableFromFlashing = true;
                Invalidate();
            }
        }

        private void Draw()
        {
            // The flag and name are drawn only when visible and when the invalidation is Absolute.
            // The labels below are updated in every case.
            if (_visableFromFlashing && InvalidationState == ControlInvalidationState.Absolute)
            {
                Draw_Flag();
            }
            if (TimeLeft > 0.0f)
            {
                _labelTime.Visible = true;
                // The "0" format rounds to whole seconds, so 4.6 shows as "5". Active uses black
                // text, and every other status uses white.
                _labelTime.Text = TimeLeft.ToString("0");
                _labelTime.ForeColor = Status == IndicatorStatus.Active ? Color.Black : Color.White;
            }
            else
            {
                _labelTime.Visible = false;
            }
            if (Distance >= MinShowDistance && !HideDistance)
            {
                _labelDistance.Visible = true;
                // For example, a distance of 123.4 shows as "123m".
                _labelDistance.Text = string.Format("{0:0}m", Distance);
            }
            else
            {
                _labelDistance.Visible = false;
            }
        }

        private void Draw_Flag()
        {
            // A status outside the four cases leaves material null.
            Material material = null;
            switch (Status)
            {
                case IndicatorStatus.Inactive:
                    material = _materialInactive;
                    break;

                case IndicatorStatus.Active:
                    material = _materialActive;
                    break;

                case IndicatorStatus.Friendly:
                    material = _materialFriendly;
                    break;

                case IndicatorStatus.Enemy:
                    material = _materialEnemy;
                    break;
            }
            // The name is placed at offset (19, -15); 19 is about half of the 39-unit width.
            ControlContainer.AddText(Appearances.SongStd.Regular(20f), name_color, name_text, Alignment.Center, TextSizing.ScaleToFitWithoutMovingIfNeeded, new[] { new FontCharacterDrawInfo() { OutPosition = new Vector2(19.0f, -15.0f) } });
            // With a 39 by 51 size and a ScaleFactor of 1, x = (39 - 108) / 2 = -34.5 and y = (51
            // - 108) / 2 = -28.5. The 108-unit flag therefore overhangs the control on every side.
            ControlContainer.AddPart(material, BaseColor, (Size.Width - FLAG_WIDTH * ScaleFactor) / 2.0f, (Size.Height - FLAG_HEIGHT * ScaleFactor) / 2.0f, FLAG_WIDTH * ScaleFactor, FLAG_HEIGHT * ScaleFactor, 0f, 0f, false, false, 1f);
        }

        public enum IndicatorStatus
        {
            Inactive,
            Active,
            Friendly,
            Enemy,
            /// <summary>
            /// The aliases share the values of Friendly and Enemy, so they compare equal to them
            /// and select the same material.
            /// </summary>
            FriendlyControl = Friendly,
            EnemyControl = Enemy
        }
    }
}
