/*
 * Draws a capture-progress HUD bar: a row of five coloured segments with a black tab marking
 * Progress, with a label on each side holding a team's player count. The three property setters
 * store a changed value and call Invalidate(false). Draw runs from OnCreate and from every
 * OnUpdate: it copies the counts into the labels, then adds the segment and tab parts at the
 * current ScaleFactor. The control starts hidden.
 */
#nullable enable
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Gui1.Controls.Hud;

class CapturablePointBar : Control
{
    private readonly Label _backing;
    private readonly Label _labelTeam1Players;
    private int _team1Players;
    private readonly Label _labelTeam2Players;
    private int _team2Players;
    private float _progress;
    /// <summary>
    /// Outer size of the bar, 375 by 37.5; Draw takes 20 off each for the drawn area before
    /// scaling.
    /// </summary>
    public const float WIDTH = 187.5f * 2;
    public const float HEIGHT = 37.5f;
    /// <summary>
    /// Tab width as a fraction of the inner width: 0.02 × 355 = 7.1 units at scale 1.
    /// </summary>
    private const float TAB_RATIO = 0.02f;
    /// <summary>
    /// Inset of the segments and the tab from the bar's left and top edges: 10 units before
    /// scaling.
    /// </summary>
    private const float Border = 5 * 2;
    public int Team1Players
    {
        get => _team1Players;
        set
        {
            // Exact comparison, so only a changed count reaches the invalidate call.
            if (_team1Players == value)
            {
                return;
            }

            _team1Players = value;
            OnTeam1PlayersChanged();
        }
    }

    public int Team2Players
    {
        get => _team2Players;
        set
        {
            if (_team2Players == value)
            {
                return;
            }

            _team2Players = value;
            OnTeam2PlayersChanged();
        }
    }

    public float Progress
    {
        get => _progress;
        set
        {
            // Draw reads Progress as a percentage of the track, 0 to 100; an identical float skips
            // the invalidate.
            if (_progress == value)
            {
                return;
            }

            _progress = value;
            OnProgressChanged();
        }
    }

    public CapturablePointBar()
    {
        Size = new Size(WIDTH, HEIGHT);
        ControlStyle = Appearances.WindowThinBorderWithMinShadow;
        ControlStyle.Scale(Appearances.HD_DOWNSCALE);
       
        // Team 1's count sits at X -60, outside the bar's left edge, with right-aligned text so it
        // ends next to the bar. Team 2's label below sits at 385, past the 375 width, with
        // left-aligned text.
        _labelTeam1Players = new Label
        {
            Size = new (40, 40),
            Position = new (-60, 0),
            Anchor = AnchorStyle.Left,
            Font = Appearances.SongStd.Regular(15*2),
            ForeColor = BelroTo.SequentialBattle.GetTeam(1).Color,
            TextAlign = Alignment.CenterRight,
            Text = "0"
        };

        _labelTeam2Players = new Label
        {
            Size = new (40, 40),
            Position = new (192.5f*2, 0),
            Anchor = AnchorStyle.Right,
            Font = Appearances.SongStd.Regular(15*2),
            ForeColor = BelroTo.SequentialBattle.GetTeam(2).Color,
            TextAlign = Alignment.CenterLeft,
            Text = "0"
        };

        Children.Add(_labelTeam1Players, _labelTeam2Players);
        Visible = false;
    }

    private void OnTeam1PlayersChanged()
    {
        this.Invalidate(false);
    }

    private void OnTeam2PlayersChanged()
    {
        this.Invalidate(false);
    }

    private void OnProgressChanged()
    {
        this.Invalidate(false);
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
        _labelTeam1Players.Text = _team1Players.ToString();
        _labelTeam2Players.Text = _team2Players.ToString();

        // At scale 1 the drawn area is 355 by 17.5.
        var totalWidth = (WIDTH-20) * ScaleFactor;
        var totalHeight = (HEIGHT-20) * ScaleFactor;

        var team1BarRatio = .3f;
        var team2BarRatio = .15f;
        // (1 - 0.3 - 0.3) / 2 = 0.2, so the five segments take 0.15 + 0.2 + 0.3 + 0.2 + 0.15 of
        // the width: 53.25, 71, 106.5, 71 and 53.25 units at scale 1.
        var leftRightBarRatio = (1 - team1BarRatio - 2 * team2BarRatio) / 2f;

        var team1BarWidth = totalWidth * team1BarRatio;
        var team2BarWidth = totalWidth * team2BarRatio;
        var leftRightBarWidth = totalWidth * leftRightBarRatio;

        // Left to right the segments are red, enemy, grey centre, friendly and blue; each X is the
        // inset plus the widths of the segments before it.
        ControlContainer.AddPart(_materialProgress, Colors.Red, Border * ScaleFactor, Border*ScaleFactor, team2BarWidth, totalHeight, 0, 0.6f,false);
        ControlContainer.AddPart(_materialProgress, Colors.NEW_Enemy, team2BarWidth+ Border * ScaleFactor, Border * ScaleFactor, leftRightBarWidth, totalHeight, 0, 0.6f,false);        
        ControlContainer.AddPart(_materialProgress, Colors.Gray, team2BarWidth + leftRightBarWidth + Border * ScaleFactor, Border * ScaleFactor, team1BarWidth, totalHeight, 0, 0.6f, false);
        ControlContainer.AddPart(_materialProgress, Colors.NEW_Friendly, team2BarWidth + team1BarWidth + leftRightBarWidth + Border * ScaleFactor, Border * ScaleFactor, leftRightBarWidth, totalHeight, 0, 0.6f, false);
        ControlContainer.AddPart(_materialProgress, Colors.Blue, team2BarWidth + 2* leftRightBarWidth + team1BarWidth + Border * ScaleFactor, Border * ScaleFactor, team2BarWidth, totalHeight, 0, 0.6f, false);

        var tabWidth = totalWidth * TAB_RATIO;
        // Tab X is the inset plus Progress/100 of the width less half a tab: at scale 1 and
        // Progress 50, 10 + 0.5 × 351.45 ≈ 185.7.
        ControlContainer.AddPart(_materialProgress, Color.Black, Border*ScaleFactor + (_progress / 100 * (totalWidth - (tabWidth / 2))), Border * ScaleFactor, tabWidth, totalHeight, 0, 0.9f, false);
    }

    private static readonly Material _materialProgress = Assets.Get<Material>("core/default");

}
