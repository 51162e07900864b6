/*
 * Draws a tug-of-war score bar: friendly points fill from the left, enemy points from the right,
 * and a timer label sits above the middle. TotalPoints must be odd and positive. It sets the bar
 * width, which OnTotalPointsChanged recomputes together with the control size and timer position,
 * also whenever the scale factor changes. The point setters only invalidate. Draw runs on create
 * and on every update, adding border, fill and separator parts to ControlContainer in that order.
 */
using System;

using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;

// ReSharper disable CompareOfFloatsByEqualityOperator

namespace BelroTo.Mod.Gui1.Controls.Hud
{
    internal class PointScoreBar : Control
    {
        #region Constants

        /// <summary>
        /// Dimensions are in unscaled units. Drawing either multiplies them by ScaleFactor or
        /// passes ScaleFactor to AddPart.
        /// </summary>
        private const float BAR_HEIGHT = 45f;
        private const float BAR_SIDE_WIDTH = 20f;
        private const float SEPARATOR_WIDTH = 3f;
        private const float SEPARATOR_HEIGHT = 5f;
        private const float SEGMENT_WIDTH = 88f;
        private const float CENTER_WIDTH = 185f;
        private const float POINTS_HEIGHT = 1f;
        private const float TIMER_OFFSET_Y = 63f;

        #endregion

        private const string _materialPath = "/mod/ui/hud/scores/pointbar/";
        
        private static Material _materialLeft = Assets.Get<Material>(_materialPath + "l");
        private static Material _materialInner = Assets.Get<Material>(_materialPath + "i");
        private static Material _materialRight = Assets.Get<Material>(_materialPath + "r");
        private static Material _materialSeparator = Assets.Get<Material>(_materialPath + "separator");
        /// <summary>
        /// The fill uses a default material tinted with team colours when drawn.
        /// </summary>
        private static Material _materialPoints = Assets.Get<Material>("core/default");
        
        private Label _labelTime;

        public PointScoreBar()
        {
            _labelTime = new Label
            {
                BackColor = Color.Black.Alpha(75),
                Size = new Size(75, 35),
                Position = new Point(32.5f, 0),
                Anchor = AnchorStyle.None,
                Font = Appearances.SongStd.Regular(42),
                ForeColor = Color.White,
                TextAlign = Alignment.Center,
                Text = "00:00"
            };

            Children.Add(_labelTime);
            
            // _totalPoints starts at 0, so this assignment passes the equality check and runs the
            // first layout. Without it, _barWidth would stay 0.
            TotalPoints = 3;
        }
        
        private float _timeLeft;
        private int _totalPoints;
        private int _friendlyPoints;
        private int _enemyPoints;
        private float _barWidth;

        public float TimeLeft
        {
            get { return _timeLeft; }
            set
            {
                if (_timeLeft == value) return;
                _timeLeft = value;
                OnTimeLeftChanged();
            }
        }
        public int TotalPoints
        {
            get { return _totalPoints; }
            set
            {
                if (_totalPoints == value) return;
                // An odd total leaves one centre segment and an equal number of segments per side.
                // For example, 5 gives 2 per side.
                if (value <= 0 || value % 2 == 0) throw new ArgumentException("Total points must be greater than 0 and an odd number.");
                _totalPoints = value;
                OnTotalPointsChanged();
            }
        }
        public int FriendlyPoints
        {
            get { return _friendlyPoints; }
            set
            {
                if (_friendlyPoints == value) return;
                if (value < 0) throw new ArgumentException("Friendly points must be greater than or equal to 0.");
                _friendlyPoints = value;
                OnFriendlyPointsChanged();
            }
        }
        public int EnemyPoints
        {
            get { return _enemyPoints; }
            set
            {
                if (_enemyPoints == value) return;
                if (value < 0) throw new ArgumentException("Enemy points must be greater than or equal to 0.");
                _enemyPoints = value;
                OnEnemyPointsChanged();
            }
        }

        protected virtual void OnTimeLeftChanged()
        {
            // 125 seconds shows as "02:05". Minutes are not wrapped into hours, so 3600 shows as
            // "60:00".
            _labelTime.Text = string.Format("{0:00}:{1:00}", Math.Floor(TimeLeft / 60), Math.Floor(TimeLeft % 60));
        }
        protected virtual void OnTotalPointsChanged()
        {
            // Width depending on segments
            _barWidth = (TotalPoints - 1) * (SEGMENT_WIDTH + SEPARATOR_WIDTH) + CENTER_WIDTH + BAR_SIDE_WIDTH * 2;
            _barWidth *= ScaleFactor;

            Size = new Size(_barWidth, BAR_HEIGHT * ScaleFactor);

            // Places the 75-wide timer centred over the centre segment. At scale 1 and width 407:
            // x = (407 − 185) / 2 + (185 − 75) / 2 = 166. The y of 45 − 63 = −18 lifts it above
            // the bar's top edge. The label's own size is not scaled.
            _labelTime.Position = new Point((_barWidth - CENTER_WIDTH * ScaleFactor) / 2 + (CENTER_WIDTH - 75f) / 2 * ScaleFactor, BAR_HEIGHT * ScaleFactor - TIMER_OFFSET_Y * ScaleFactor);

            Invalidate();
        }

        /// <summary>
        /// Scale changes require the same width, size and timer layout as a new point total.
        /// </summary>
        protected override void OnScaleFactorChanged()
        {
            base.OnScaleFactorChanged();
            OnTotalPointsChanged();
        }
        protected virtual void OnFriendlyPointsChanged()
        {
            Invalidate();
        }
        protected virtual void OnEnemyPointsChanged()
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
        
        private void Draw()
        {
            Draw_Borders();
            Draw_Points();
            Draw_Separators();
        }
        private void Draw_Borders()
        {
            // Left cap, right cap, and the inner part stretched between them.
            ControlContainer.AddPart(_materialLeft, Color.White, 0, 0, BAR_SIDE_WIDTH * ScaleFactor, BAR_HEIGHT * ScaleFactor);
            ControlContainer.AddPart(_materialRight, Color.White, _barWidth - BAR_SIDE_WIDTH * ScaleFactor, 0, BAR_SIDE_WIDTH * ScaleFactor, BAR_HEIGHT * ScaleFactor);
            ControlContainer.AddPart(_materialInner, Color.White, BAR_SIDE_WIDTH * ScaleFactor, 0, _barWidth - BAR_SIDE_WIDTH * ScaleFactor * 2, BAR_HEIGHT * ScaleFactor);
        }
        private void Draw_Points()
        {
            // Number of segments on each side of the centre.
            int totalPoints = (TotalPoints - 1) / 2;

            // Friendly
            if (FriendlyPoints > 0)
            {
                // Each point covers one segment plus its separator, minus the trailing separator.
                // Going past the side count also spans the centre. For example, with a total of 5
                // and 3 friendly points: 2 × 91 − 3 = 179, plus 182 = 361.
                float width = Math.Min(FriendlyPoints, totalPoints) * (SEGMENT_WIDTH + SEPARATOR_WIDTH) - SEPARATOR_WIDTH;
                if (FriendlyPoints > totalPoints) width += (CENTER_WIDTH - SEPARATOR_WIDTH);

                // The position is given unscaled, with scaleFactor passed along. The fill starts
                // one separator width inside the left cap and is vertically centred at (45 − 1) /
                // 2 = 22.
                ControlContainer.AddPart(_materialPoints, Colors.NEW_Friendly, BAR_SIDE_WIDTH + SEPARATOR_WIDTH, (BAR_HEIGHT - POINTS_HEIGHT) / 2, width, POINTS_HEIGHT, 0, 0.3f, scaleFactor: ScaleFactor);
            }

            // Enemy
            if (EnemyPoints > 0)
            {
                float width = Math.Min(EnemyPoints, totalPoints) * (SEGMENT_WIDTH + SEPARATOR_WIDTH) - SEPARATOR_WIDTH;
                if (EnemyPoints > totalPoints) width += (CENTER_WIDTH - SEPARATOR_WIDTH);

                // Here the coordinates are scaled by hand. The fill's right end stops one
                // separator width inside the right cap, and it grows leftward by its width.
                ControlContainer.AddPart(_materialPoints, Colors.NEW_Enemy, _barWidth - BAR_SIDE_WIDTH * ScaleFactor - SEPARATOR_WIDTH * ScaleFactor - width * ScaleFactor, (BAR_HEIGHT * ScaleFactor - POINTS_HEIGHT * ScaleFactor) / 2, width * ScaleFactor, POINTS_HEIGHT * ScaleFactor, 0, 0.3f);
            }
        }
        private void Draw_Separators()
        {
            // A total of 1 has no side segments and so no separators.
            if (TotalPoints <= 1)
            {
                return;
            }

            int totalPoints = (TotalPoints - 1) / 2;
            // Centres the 5-high separator in the 45-high bar: 22.5 − 2.5 = 20.
            float height = BAR_HEIGHT / 2 - SEPARATOR_HEIGHT / 2;

            // Separators mirror around the centre. On the left, x = 20 + t × 88 + (t − 1) × 3,
            // giving 108 for t = 1 and 199 for t = 2. The right side is measured the same way from
            // the right cap, using scaled values.
            for (int t = 1; t <= totalPoints; t++)
            {
                // Left
                ControlContainer.AddPart(_materialSeparator, Color.White, BAR_SIDE_WIDTH + t * SEGMENT_WIDTH + (t - 1) * SEPARATOR_WIDTH, height, SEPARATOR_WIDTH, SEPARATOR_HEIGHT, 0, 0.6f, scaleFactor: ScaleFactor);

                // Right
                ControlContainer.AddPart(_materialSeparator, Color.White, _barWidth - BAR_SIDE_WIDTH * ScaleFactor - t * SEGMENT_WIDTH * ScaleFactor - (t - 1) * SEPARATOR_WIDTH * ScaleFactor - SEPARATOR_WIDTH * ScaleFactor, height * ScaleFactor, SEPARATOR_WIDTH * ScaleFactor, SEPARATOR_HEIGHT * ScaleFactor, 0, 0.6f);
            }
        }
    }
}
