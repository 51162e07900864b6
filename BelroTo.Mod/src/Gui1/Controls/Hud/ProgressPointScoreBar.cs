/*
 * Draws a horizontal HUD score bar made of several parts: two thin progress strips growing from
 * the edges toward the middle, rows of base and point blocks at each end, a center emblem rotated
 * toward the indicated team, and status icons just outside each end. Property setters act only
 * when a value changes. They either rewrite a label or call Invalidate(false), and OnCreate and
 * OnUpdate then rebuild every part through Draw. The score setters compute score divided by
 * ScoreToWin and store it through the progress setters, which range-check the ratio. OnFrame runs
 * two timers: one flashes contested point blocks gray, and the other blinks a status icon while
 * that side is Capturing. In SequentialBattle the constructor adds score and troop labels, and
 * status changes neither start blinking nor request a redraw.
 */
using System;

using BelroTo.Mod.GameModes.SequentialBattle;
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using Label = BelroTo.Sdk.Gui.Label;

namespace BelroTo.Mod.Gui1.Controls.Hud
{
    internal class ProgressPointScoreBar : Control
    {
        #region Nested types

        /// <summary>
        /// Chooses which icon Draw_Status places beside the bar; None draws no icon, and Capturing
        /// is the only value that starts a blink in SetStatusBlink.
        /// </summary>
        public enum TeamStatus
        {
            None,
            Capturing,
            Attacking,
            Defending,
        }

        #endregion

        #region Constants

        /// <summary>
        /// The control's size is set straight from these two values, while drawing reads Size
        /// directly and multiplies the other layout constants below by ScaleFactor.
        /// </summary>
        public const float WIDTH = 796.5f;
        public const float HEIGHT = 54f;

        /// <summary>
        /// Unscaled layout measurements; every use multiplies them by ScaleFactor before passing
        /// them to AddPart.
        /// </summary>
        private const float PROGRESS_MARGIN = 25.5f;
        private const float PROGRESS_HEIGHT = 3f;
        private const float PROGRESS_Y = 25.5f;
        private const float CENTER_WIDTH = 129f;
        /// <summary>
        /// The emblem is taller than the bar (96 against 54), so once centered it reaches past the
        /// bar's top and bottom edges.
        /// </summary>
        private const float CENTER_HEIGHT = 96f;
        private const float CENTER_OFFSET_Y = -2.25f;
        /// <summary>
        /// When the emblem is rotated this is added to CENTER_OFFSET_Y, so the two cancel and a
        /// rotated emblem gets no extra vertical shift (-2.25 + 2.25 = 0).
        /// </summary>
        private const float CENTER_ROTATED_OFFSET_Y = 2.25f;
        private const float POINT_BORDER_MARGIN = 18f;
        private const float POINT_BORDER_WIDTH = 27f;
        private const float POINT_BORDER_HEIGHT = 18f;
        private const float POINT_BAR_MARGIN = 18f;
        private const float POINT_BAR_HEIGHT = 13.5f;
        private const float POINT_BAR_Y = 4.5f;
        private const float STATUS_WIDTH = 96f;
        private const float STATUS_HEIGHT = 96f;
        private const float STATUS_MARGIN = 0f;
        /// <summary>
        /// Blink phase lengths in the units of OnFrame's time argument: a visible phase lasts 0.8
        /// and a hidden phase 0.4, for both the contested-point flash and the status blink.
        /// </summary>
        private const float STATUS_BLINK_RATE_SHOWN = .8f;
        private const float STATUS_BLINK_RATE_HIDDEN = .4f;

        private const string _materialPath = "/mod/ui/hud/scores/progresspointbar/";

        #endregion

        #region Materials

        /// <summary>
        /// Static, so these materials are looked up once when the type is initialized and are
        /// shared by every instance.
        /// </summary>
        private static Material _materialCenter = Assets.Get<Material>(_materialPath + "center");
        /// <summary>
        /// A plain material tinted by the color passed to AddPart, used for the progress strips and
        /// for every point block.
        /// </summary>
        private static Material _materialProgress = Assets.Get<Material>("core/default");
        private static Material _materialPointBorderLeft = Assets.Get<Material>(_materialPath + "pointbar/l");
        private static Material _materialPointBorderRight = Assets.Get<Material>(_materialPath + "pointbar/r");
        private static Material _materialStatusCapturing = Assets.Get<Material>(_materialPath + "status/capturing");
        private static Material _materialStatusAttacking = Assets.Get<Material>(_materialPath + "status/attacking");
        private static Material _materialStatusDefending = Assets.Get<Material>(_materialPath + "status/defending");

        #endregion

        #region Fields

        /// <summary>
        /// The divisor for both progress ratios, and the right-hand side of the "score/goal" label
        /// text.
        /// </summary>
        private int _scoreToWin;

        #region Indicators

        private Label _labelTime;
        private float _timeLeft;

        private Label _labelTeam1Score;
        private Int32 _team1Score;

        private Label _labelTeam2Score;
        private Int32 _team2Score;

        /// <summary>
        /// 0 leaves the center emblem unrotated; 1 and 2 turn it 90 degrees one way or the other.
        /// </summary>
        private Int32 _teamIndicator;

        private float _team1Progress;
        private float _team2Progress;

        private Label _labelTeam1Troops;
        private Int32 _team1Troops;

        private Label _labelTeam2Troops;
        private Int32 _team2Troops;

        private Int32 _team1Points;
        private Int32 _team2Points;

        private Int32 _team1Bases;
        private Int32 _team2Bases;

        /// <summary>
        /// How many of each side's point blocks, counted from the first one drawn in its point
        /// loop, turn gray during the hidden phase of the contested flash.
        /// </summary>
        private Int32 _team1ContestedPoints;
        private Int32 _team2ContestedPoints;

        /// <summary>
        /// The current contested-flash phase, where true means normal colors, and the time spent in
        /// it so far.
        /// </summary>
        private bool _contestedPointsOn;
        private float _timeSinceFlash;


        private TeamStatus _friendlyStatus;
        private TeamStatus _enemyStatus;

        /// <summary>
        /// null means the icon is not blinking and is drawn steadily; otherwise the value is its
        /// current phase. One countdown serves both sides, so they toggle together.
        /// </summary>
        private bool? _friendlyStatusBlinkVisible;
        private bool? _enemyStatusBlinkVisible;
        private float _statusBlinkIntervalTimeLeft;

        #endregion

        #endregion

        #region Construction

        /// <summary>
        /// Builds the time label for every mode, sizes the bar and applies its sliced skin scaled
        /// by HD_DOWNSCALE. It adds the score and troop labels only in SequentialBattle.
        /// </summary>
        public ProgressPointScoreBar()
        {
            //small label for time
            _labelTime = new Label
            {
                BackColor = Color.Black.Alpha(75),
                Size = new Size(75F, 35F),
                TextAlign = Alignment.MiddleCenter,
                Position = new Point(365.75f, -40f),
                Font = Appearances.SongStd.Regular(42F),
                ForeColor = Color.White,
                Text = "00:00"
            };


            Size = new Size(WIDTH, HEIGHT);

            ControlStyle = new Style
            {
                Skin = Skin.CreateHorizontallySlicedTiled(32F, 72F, "/mod/ui/hud/scores/progresspointbar/mainbar/")
            };
            ControlStyle.Scale(Appearances.HD_DOWNSCALE);

            Children.Add(_labelTime);

            //scores
            if (My.Gamemode is GameModes.SequentialBattle.SequentialBattle)
            {
                // Team 1 labels use negative x so they sit left of the bar, and team 2 labels
                // start at 802.5, just past WIDTH, on the right. The "0/300" text is a placeholder
                // until the first score change rewrites it.
                _labelTeam1Score = new Label()
                {
                    Size = new Size(85, 38),
                    Position = new Point(-91F, 14F),
                    Anchor = AnchorStyle.Top,
                    Font = Appearances.SongStd.Regular(30F),
                    ForeColor = BelroTo.SequentialBattle.GetTeam(1).Color,
                    BackColor = Color.Black.Alpha(0.25f),
                    TextAlign = Alignment.MiddleRight,
                    Text = "0/300"
                };

                _labelTeam2Score = new Label()
                {
                    Size = new Size(85, 38),
                    Position = new Point(802.5F, 14F),
                    Anchor = AnchorStyle.Top,
                    Font = Appearances.SongStd.Regular(30F),
                    BackColor = Color.Black.Alpha(0.25f),
                    ForeColor = BelroTo.SequentialBattle.GetTeam(2).Color,
                    TextAlign = Alignment.MiddleLeft,
                    Text = "0/300"
                };

                // Troop labels start hidden and become visible on the first change to that team's
                // troop count.
                _labelTeam1Troops = new Label
                {
                    Size = new Size(140, 38),
                    Position = new Point(-146F, -27F),
                    Anchor = AnchorStyle.Top,
                    Font = Appearances.SongStd.Regular(30F),
                    ForeColor = BelroTo.SequentialBattle.GetTeam(1).Color,
                    BackColor = Color.Black.Alpha(0.25f),
                    TextAlign = Alignment.MiddleRight,
                    Text = "Troops: 0",
                    Visible = false
                };

                _labelTeam2Troops = new Label
                {
                    Size = new Size(140, 38),
                    Position = new Point(802.5f, -27f),
                    Anchor = AnchorStyle.Top,
                    Font = Appearances.SongStd.Regular(30F),
                    ForeColor = BelroTo.SequentialBattle.GetTeam(2).Color,
                    BackColor = Color.Black.Alpha(0.25f),
                    TextAlign = Alignment.MiddleLeft,
                    Text = "Troops: 0",
                    Visible = false
                };

                Children.Add(_labelTeam1Score, _labelTeam2Score, _labelTeam1Troops, _labelTeam2Troops);
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// A new goal reruns both score handlers, so both labels and both progress ratios are
        /// recomputed with the new divisor.
        /// </summary>
        public Int32 ScoreToWin
        {
            get { return _scoreToWin; }
            set
            {
                if (_scoreToWin == value)
                    return;

                _scoreToWin = value;
                OnScoreToWinChanged();
            }
        }

        /// <summary>
        /// Storing a changed score updates the label and then derives Team1Progress from the new
        /// ratio.
        /// </summary>
        public Int32 Team1Score
        {
            get { return _team1Score; }
            set
            {
                if (_team1Score == value)
                    return;

                _team1Score = value;
                OnTeam1ScoreChanged();
            }
        }

        public Int32 Team2Score
        {
            get { return _team2Score; }
            set
            {
                if (_team2Score == value)
                    return;

                _team2Score = value;
                OnTeam2ScoreChanged();
            }
        }

        /// <summary>
        /// Points, bases and contested counts only store the value and request a redraw;
        /// Draw_Points reads the fields directly when it rebuilds the block rows.
        /// </summary>
        public Int32 Team1Points
        {
            get { return _team1Points; }
            set
            {
                if (_team1Points == value)
                    return;

                _team1Points = value;

                Invalidate(false);
            }
        }

        public Int32 Team2Points
        {
            get { return _team2Points; }
            set
            {
                if (_team2Points == value)
                    return;

                _team2Points = value;

                Invalidate(false);
            }
        }

        public Int32 Team1Bases
        {
            get { return _team1Bases; }
            set
            {
                if (_team1Bases == value)
                    return;

                _team1Bases = value;

                Invalidate(false);
            }
        }

        public Int32 Team2Bases
        {
            get { return _team2Bases; }
            set
            {
                if (_team2Bases == value)
                    return;

                _team2Bases = value;

                Invalidate(false);
            }
        }

        /// <summary>
        /// Besides requesting a redraw, a change rewrites the troop label and makes it visible.
        /// </summary>
        public Int32 Team1Troops
        {
            get { return _team1Troops; }
            set
            {
                if (_team1Troops == value)
                    return;

                _team1Troops = value;

                Invalidate(false);

                OnTeam1TroopsChanged();
            }
        }

        public Int32 Team2Troops
        {
            get { return _team2Troops; }
            set
            {
                if (_team2Troops == value)
                    return;

                _team2Troops = value;

                Invalidate(false);

                OnTeam2TroopsChanged();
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

        /// <summary>
        /// The range check runs before the equality check, so any value outside 0 to 2 throws even
        /// when nothing would change.
        /// </summary>
        public Int32 TeamIndicator
        {
            get { return _teamIndicator; }
            set
            {
                if (value < 0 || value > 2)
                    throw new ArgumentOutOfRangeException("Value must be 0, 1 or 2.", "value");

                if (_teamIndicator == value)
                    return;

                _teamIndicator = value;
                OnTeamIndicatorChanged();
            }
        }

        /// <summary>
        /// Accepts only 0 to 1. Because the score handlers assign score/ScoreToWin here, a score
        /// above ScoreToWin throws from this setter after the score field has already been stored.
        /// </summary>
        public float Team1Progress
        {
            get { return _team1Progress; }
            set
            {
                if (value < 0.0f || value > 1.0f)
                    throw new ArgumentOutOfRangeException("value");

                if (_team1Progress == value)
                    return;

                _team1Progress = value;
                OnFriendlyProgressChanged();
            }
        }

        public float Team2Progress
        {
            get { return _team2Progress; }
            set
            {
                if (value < 0.0f || value > 1.0f)
                    throw new ArgumentOutOfRangeException("value");

                if (_team2Progress == value)
                    return;

                _team2Progress = value;
                OnEnemyProgressChanged();
            }
        }

        public Int32 Team1ContestedPoints
        {
            get { return _team1ContestedPoints; }
            set
            {
                if (_team1ContestedPoints == value)
                    return;

                _team1ContestedPoints = value;

                Invalidate(false);
            }
        }

        public Int32 Team2ContestedPoints
        {
            get { return _team2ContestedPoints; }
            set
            {
                if (_team2ContestedPoints == value)
                    return;

                _team2ContestedPoints = value;

                Invalidate(false);
            }
        }

        /// <summary>
        /// Status setters hand off to handlers that set up or clear blinking for that side.
        /// </summary>
        public TeamStatus FriendlyStatus
        {
            get { return _friendlyStatus; }
            set
            {
                if (_friendlyStatus == value)
                    return;

                _friendlyStatus = value;
                OnFriendlyStatusChanged();
            }
        }

        public TeamStatus EnemyStatus
        {
            get { return _enemyStatus; }
            set
            {
                if (_enemyStatus == value)
                    return;

                _enemyStatus = value;
                OnEnemyStatusChanged();
            }
        }

        #endregion

        #region On

        /// <summary>
        /// Both sides depend on the goal, so both score handlers run.
        /// </summary>
        protected virtual void OnScoreToWinChanged()
        {
            OnTeam1ScoreChanged();
            OnTeam2ScoreChanged();
        }

        protected virtual void OnTeam1ScoreChanged()
        {
            // The score labels exist only in SequentialBattle; in any other mode only the bar shows
            // the score.
            if (_labelTeam1Score != null)
                _labelTeam1Score.Text = _team1Score + "/" + _scoreToWin;

            // The casts make this a float division, so a score of 150 toward 300 gives 0.5 instead
            // of an integer 0. Going through the property means an unchanged ratio triggers no
            // redraw.
            Team1Progress = (float)_team1Score / (float)_scoreToWin;
        }

        protected virtual void OnTeam2ScoreChanged()
        {
            if (_labelTeam2Score != null)
                _labelTeam2Score.Text = _team2Score + "/" + _scoreToWin;

            Team2Progress = (float)_team2Score / (float)_scoreToWin;
        }

        /// <summary>
        /// Once shown, the troop label stays visible; nothing in this class hides it again.
        /// </summary>
        protected virtual void OnTeam1TroopsChanged()
        {
            if (_labelTeam1Troops == null)
                return;
            _labelTeam1Troops.Text = "Troops: " + _team1Troops;
            _labelTeam1Troops.Visible = true;
        }

        protected virtual void OnTeam2TroopsChanged()
        {
            if (_labelTeam2Troops == null)
                return;
            _labelTeam2Troops.Text = "Troops: " + _team2Troops;
            _labelTeam2Troops.Visible = true;
        }

        /// <summary>
        /// Splits seconds into minutes and remaining seconds, so 125 gives floor(125/60) = 2 and
        /// 125 % 60 = 5, displayed as "02:05".
        /// </summary>
        protected virtual void OnTimeLeftChanged()
        {
            _labelTime.Text = string.Format("{0:00}:{1:00}", Math.Floor(TimeLeft / 60), TimeLeft % 60);
        }

        protected virtual void OnTeamIndicatorChanged()
        {
            Invalidate(false);
        }

        protected virtual void OnFriendlyProgressChanged()
        {
            Invalidate(false);
        }

        protected virtual void OnEnemyProgressChanged()
        {
            Invalidate(false);
        }

        protected virtual void OnTotalPointsChanged()
        {
            Invalidate(false);
        }

        protected virtual void OnPointsChanged()
        {
            Invalidate(false);
        }

        /// <summary>
        /// In SequentialBattle the handler returns before setting blink state or invalidating, so
        /// the new status only appears on a later redraw and is drawn steadily.
        /// </summary>
        protected virtual void OnFriendlyStatusChanged()
        {
            if (My.Gamemode is GameModes.SequentialBattle.SequentialBattle)
                return;

            // The enemy flag is passed as the other side so that starting a Capturing blink also
            // realigns the enemy's phase.
            SetStatusBlink(FriendlyStatus, ref _friendlyStatusBlinkVisible, ref _enemyStatusBlinkVisible);

            Invalidate(false);
        }

        protected virtual void OnEnemyStatusChanged()
        {
            if (My.Gamemode is GameModes.SequentialBattle.SequentialBattle)
                return;

            SetStatusBlink(EnemyStatus, ref _enemyStatusBlinkVisible, ref _friendlyStatusBlinkVisible);

            Invalidate(false);
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Builds the parts once when the control is created, using the current field values.
        /// </summary>
        protected override void OnCreate()
        {
            base.OnCreate();

            Draw();
        }

        /// <summary>
        /// Every update rebuilds all parts from the current fields, which is where values stored by
        /// the setters reach the screen.
        /// </summary>
        protected override void OnUpdate()
        {
            base.OnUpdate();

            Draw();
        }

        /// <summary>
        /// Advances both blink timers and invalidates only when a phase flips, so steady frames
        /// request no redraw.
        /// </summary>
        protected override void OnFrame(float time)
        {
            base.OnFrame(time);

            // While either side has contested points, the phase flips after 0.8 shown or 0.4
            // hidden, for example gray for 0.4 and then normal for 0.8. With none contested the
            // phase is forced back to shown, so no block stays gray.
            if (_team1ContestedPoints > 0 || _team2ContestedPoints > 0)
            {
                _timeSinceFlash += time;

                if (_timeSinceFlash >= (_contestedPointsOn ? STATUS_BLINK_RATE_SHOWN : STATUS_BLINK_RATE_HIDDEN))
                {
                    _contestedPointsOn = !_contestedPointsOn;
                    _timeSinceFlash = 0.0f;

                    Invalidate(false);
                }
            }
            else
                _contestedPointsOn = true;


            // A single shared countdown drives both icons; it runs only while at least one side is
            // blinking.
            if (_friendlyStatusBlinkVisible.HasValue || _enemyStatusBlinkVisible.HasValue)
            {
                _statusBlinkIntervalTimeLeft -= time;
                if (_statusBlinkIntervalTimeLeft < 0)
                {
                    if (_friendlyStatusBlinkVisible.HasValue)
                        _friendlyStatusBlinkVisible = !_friendlyStatusBlinkVisible.Value;

                    if (_enemyStatusBlinkVisible.HasValue)
                        _enemyStatusBlinkVisible = !_enemyStatusBlinkVisible.Value;

                    // The next interval is the shown length only if every blinking icon is now
                    // visible, and null counts as visible. For example, friendly true with enemy
                    // null gives 0.8, and friendly false gives 0.4.
                    _statusBlinkIntervalTimeLeft =
                        ((_friendlyStatusBlinkVisible ?? true) && (_enemyStatusBlinkVisible ?? true))
                        ? STATUS_BLINK_RATE_SHOWN
                        : STATUS_BLINK_RATE_HIDDEN;

                    Invalidate(false);
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// For any status other than Capturing this stops that side's blinking, so the icon is
        /// drawn steadily. For Capturing it starts the side visible, restarts the shared countdown
        /// at the shown length, and sets a blinking other side to visible so both stay in step.
        /// </summary>
        private void SetStatusBlink(TeamStatus status, ref bool? statusBlinkVisible, ref bool? otherStatusBlinkVisible)
        {
            if (status != TeamStatus.Capturing)
            {
                statusBlinkVisible = null;
                return;
            }

            _statusBlinkIntervalTimeLeft = STATUS_BLINK_RATE_SHOWN;
            statusBlinkVisible = true;
            if (otherStatusBlinkVisible != null)
                otherStatusBlinkVisible = true;
        }

        /// <summary>
        /// Rebuilds every part from scratch in a fixed order: strips, point blocks with their
        /// borders, center emblem, then status icons.
        /// </summary>
        private void Draw()
        {
            Draw_Progress();
            Draw_Points();
            Draw_Center();
            Draw_Status();
        }

        private void Draw_Progress()
        {
            // Each strip can fill at most half the bar minus the edge margin, so two full strips
            // meet in the middle. At ScaleFactor 1 that is 796.5/2 - 25.5 = 372.75, and progress
            // 0.5 draws 186.375.
            float progressMaxWidth = Size.Width / 2F - PROGRESS_MARGIN * ScaleFactor;

            // A zero ratio adds no part at all instead of a zero-width one.
            if (Team1Progress > 0.0f)
            {
                float progressWidth = progressMaxWidth * Team1Progress;
                ControlContainer.AddPart(_materialProgress, Colors.NEW_Enemy,
                    PROGRESS_MARGIN * ScaleFactor, PROGRESS_Y * ScaleFactor, progressWidth, PROGRESS_HEIGHT * ScaleFactor,
                    0f, .6f);
            }

            if (Team2Progress > 0.0f)
            {
                float progressWidth = progressMaxWidth * Team2Progress;
                // The right strip is anchored at the right margin and grows leftward, so its x is
                // the width minus the margin minus its own width.
                ControlContainer.AddPart(_materialProgress, Colors.NEW_Friendly,
                    Size.Width - PROGRESS_MARGIN * ScaleFactor - progressWidth, PROGRESS_Y * ScaleFactor, progressWidth, PROGRESS_HEIGHT * ScaleFactor,
                    0f, .6f);
            }
        }

        /// <summary>
        /// The left run starts at the margin and moves right, and the right run starts one block in
        /// from the right margin and moves left. Bases are laid down before points, so points sit
        /// closer to the center. rightPointsCount counts the left run's blocks and leftPointsCount
        /// the right run's, and these counts size the borders.
        /// </summary>
        private void Draw_Points()
        {
            int rightPointsCount = 0;
            int leftPointsCount = 0;

            float posLeft = POINT_BORDER_MARGIN * ScaleFactor;
            float posRight = Size.Width - POINT_BORDER_MARGIN * ScaleFactor - POINT_BORDER_WIDTH * ScaleFactor;

            // Base Points
            for (var index = 0; index < _team1Bases; index++)
            {
                Draw_Points_Point(posLeft, Colors.DarkRed);

                posLeft += POINT_BORDER_WIDTH * ScaleFactor;
                rightPointsCount++;
            }
            for (var index = 0; index < _team2Bases; index++)
            {
                Draw_Points_Point(posRight, Colors.DarkBlue);

                posRight -= POINT_BORDER_WIDTH * ScaleFactor;
                leftPointsCount++;
            }

            // Points
            for (var index = 0; index < _team1Points; index++)
            {
                // During the hidden phase the first contested-count blocks of this loop, the ones
                // nearest the bases, are drawn gray.
                if (!_contestedPointsOn && index < _team1ContestedPoints)
                    Draw_Points_Point(posLeft, Colors.DarkGray);
                else
                    Draw_Points_Point(posLeft, Colors.NEW_Enemy);

                posLeft += POINT_BORDER_WIDTH * ScaleFactor;
                rightPointsCount++;
            }
            for (var index = 0; index < _team2Points; index++)
            {
                if (!_contestedPointsOn && index < _team2ContestedPoints)
                    Draw_Points_Point(posRight, Colors.DarkGray);
                else
                    Draw_Points_Point(posRight, Colors.NEW_Friendly);

                posRight -= POINT_BORDER_WIDTH * ScaleFactor;
                leftPointsCount++;
            }

            // Borders
            ControlContainer.AddPart(_materialPointBorderLeft, Color.White,
                POINT_BORDER_MARGIN * ScaleFactor, 0f, rightPointsCount * POINT_BORDER_WIDTH * ScaleFactor, POINT_BORDER_HEIGHT * ScaleFactor,
                new Vector2(0f, 1f), new Vector2(rightPointsCount, 0f), 0f, .6f);
            // Placed so it ends at the right margin and spans leftPointsCount block widths; the
            // left border likewise starts at the margin and spans rightPointsCount block widths.
            ControlContainer.AddPart(_materialPointBorderRight, Color.White,
                Size.Width - POINT_BORDER_MARGIN * ScaleFactor - leftPointsCount * POINT_BORDER_WIDTH * ScaleFactor, 0f, leftPointsCount * POINT_BORDER_WIDTH * ScaleFactor, POINT_BORDER_HEIGHT * ScaleFactor,
                new Vector2(0f, 1f), new Vector2(leftPointsCount, 0f), 0f, .6f);
        }

        /// <summary>
        /// Each block is exactly one border width wide, so consecutive x steps of that width leave
        /// no gap between blocks.
        /// </summary>
        private void Draw_Points_Point(float x, Color color)
        {
            ControlContainer.AddPart(_materialProgress, color,
                x, POINT_BAR_Y * ScaleFactor, POINT_BORDER_WIDTH * ScaleFactor, POINT_BAR_HEIGHT * ScaleFactor,
                0f, .3f);
        }

        /// <summary>
        /// Centers the emblem horizontally and vertically, then applies the base offset and the
        /// rotated offset. Team 1 turns it -90 degrees and team 2 +90 degrees, and any other
        /// indicator leaves it upright.
        /// </summary>
        private void Draw_Center()
        {
            float width = CENTER_WIDTH * ScaleFactor;
            float height = CENTER_HEIGHT * ScaleFactor;

            float rotation = 0f;
            float offsetY = 0f;
            if (TeamIndicator == 1)
            {
                rotation = -MathHelper.Rad90Degrees;
                offsetY = CENTER_ROTATED_OFFSET_Y;
            }
            else if (TeamIndicator == 2)
            {
                rotation = MathHelper.Rad90Degrees;
                offsetY = CENTER_ROTATED_OFFSET_Y;
            }

            ControlContainer.AddPart(_materialCenter, Color.White,
                (Size.Width - width) / 2F, ((Size.Height - height) / 2F) + (CENTER_OFFSET_Y * ScaleFactor) + (offsetY * ScaleFactor), width, height,
                rotation, .9f);
        }

        /// <summary>
        /// An icon is drawn when its status is not None and it is either not blinking or in its
        /// visible phase. The friendly icon sits fully left of the bar at x = -STATUS_WIDTH, and
        /// the enemy icon starts at the bar's right edge plus a margin of 0.
        /// </summary>
        private void Draw_Status()
        {
            if (FriendlyStatus != TeamStatus.None)
            {
                if (_friendlyStatusBlinkVisible == null || _friendlyStatusBlinkVisible.Value)
                    Draw_Status(FriendlyStatus, -STATUS_WIDTH * ScaleFactor);
            }

            if (EnemyStatus != TeamStatus.None)
            {
                if (_enemyStatusBlinkVisible == null || _enemyStatusBlinkVisible.Value)
                    Draw_Status(EnemyStatus, Size.Width + STATUS_MARGIN * ScaleFactor);
            }
        }

        /// <summary>
        /// Only reached with a status other than None; None or any undefined value throws.
        /// </summary>
        private void Draw_Status(TeamStatus status, float x)
        {
            Material material;
            switch (status)
            {
                case TeamStatus.Attacking:
                    material = _materialStatusAttacking;
                    break;

                case TeamStatus.Capturing:
                    material = _materialStatusCapturing;
                    break;

                case TeamStatus.Defending:
                    material = _materialStatusDefending;
                    break;

                default:
                    throw new ArgumentException(string.Format("Unknown status {0}.", status), "status");
            }

            // Vertically centered on the bar; the icon is taller than the bar, so it extends above
            // and below it.
            ControlContainer.AddPart(material, Color.White, x, (Size.Height - STATUS_HEIGHT * ScaleFactor) / 2f, STATUS_WIDTH * ScaleFactor, STATUS_HEIGHT * ScaleFactor, 0f, 0f);
        }

        #endregion
    }
}
