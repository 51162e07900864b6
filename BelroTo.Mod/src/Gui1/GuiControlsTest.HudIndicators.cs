/*
 * Builds interactive test screens for four HUD controls: a flag indicator, a player indicator, a
 * location indicator and a point score bar. Each method empties the shared _gui container, clears
 * _showingSelection, adds the control under test, then adds check boxes and sliders whose change
 * handlers write straight into that control's properties. The check boxes on a screen act as one
 * exclusive group through a local setter closure guarded by a reentrancy flag. Initial values on
 * the test controls are assigned before their handlers are attached, so the control under test
 * keeps its own defaults until the user changes something.
 */
namespace BelroTo.Mod.Gui1
{
    using global::BelroTo.Sdk;
    using global::BelroTo.Sdk.Gui;
    using global::BelroTo.Sdk.Internals;
    using global::BelroTo.Mod.Gui1.Controls.Hud;

    internal partial class GuiControlsTest
    {
        /// <summary>
        /// Shows the flag indicator with four status check boxes and two sliders, one for its time
        /// left and one for its distance.
        /// </summary>
        private void ShowHudFlagIndicator()
        {
            // Clearing first removes whatever screen was shown before, so the controls added below
            // are the only children of _gui.
            _gui.Children.Clear();
            _showingSelection = false;

            var flag = new FlagIndicator();
            var statusInactive = new CheckBox(DefaultAppearances.CheckBox);
            var statusActive = new CheckBox(DefaultAppearances.CheckBox);
            var statusFriendly = new CheckBox(DefaultAppearances.CheckBox);
            var statusEnemy = new CheckBox(DefaultAppearances.CheckBox);

            // Guard shared by the closure below; while it is true, nested calls to setStatus
            // return at once without touching any box.
            var settingStatus = false;
            // Selects one status by checking its box, unchecking the other three and pushing the
            // status to the flag. Every box's handler calls this closure, so assigning Checked
            // here may raise CheckedChanged and re-enter it; the guard stops that. For example,
            // choosing Enemy unchecks Inactive, and without the guard Inactive's handler would
            // call setStatus(Inactive) in the middle of the Enemy selection.
            System.Action<FlagIndicator.IndicatorStatus> setStatus = (status) =>
            {
                if (settingStatus)
                    return;

                settingStatus = true;

                statusInactive.Checked = (status == FlagIndicator.IndicatorStatus.Inactive);
                statusActive.Checked = (status == FlagIndicator.IndicatorStatus.Active);
                statusFriendly.Checked = (status == FlagIndicator.IndicatorStatus.Friendly);
                statusEnemy.Checked = (status == FlagIndicator.IndicatorStatus.Enemy);

                flag.Status = status;

                settingStatus = false;
            };

            // The indicator is anchored to the right and bottom, while the test sliders further
            // down are anchored left and bottom.
            flag.Position = new Point(100, 100);
            flag.Anchor = AnchorStyle.Right | AnchorStyle.Bottom;

            _gui.Add(flag);

            statusInactive.Text = "Inactive";
            // Set before the handler below is attached, so this only marks the box; flag.Status is
            // not assigned here.
            statusInactive.Checked = true;
            // The four boxes stack upward at 50, 75, 100 and 125 units above the bottom of
            // UI.Size, each 25 high, so they sit edge to edge.
            statusInactive.Position = new Point(300, UI.Size.Y - 50);
            statusInactive.Size = new Size(150, 25);
            // The handler ignores the new Checked value and always selects its own status, so if
            // unchecking a box raises the event, that box is checked again rather than leaving
            // none checked.
            statusInactive.CheckedChanged += (sender) =>
            {
                setStatus(FlagIndicator.IndicatorStatus.Inactive);
            };

            statusActive.Text = "Active";
            statusActive.Position = new Point(300, UI.Size.Y - 75);
            statusActive.Size = new Size(150, 25);
            statusActive.CheckedChanged += (sender) =>
            {
                setStatus(FlagIndicator.IndicatorStatus.Active);
            };

            statusFriendly.Text = "Friendly";
            statusFriendly.Position = new Point(300, UI.Size.Y - 100);
            statusFriendly.Size = new Size(150, 25);
            statusFriendly.CheckedChanged += (sender) =>
            {
                setStatus(FlagIndicator.IndicatorStatus.Friendly);
            };

            statusEnemy.Text = "Enemy";
            statusEnemy.Position = new Point(300, UI.Size.Y - 125);
            statusEnemy.Size = new Size(150, 25);
            statusEnemy.CheckedChanged += (sender) =>
            {
                setStatus(FlagIndicator.IndicatorStatus.Enemy);
            };

            _gui.Add(
                statusInactive,
                statusActive,
                statusFriendly,
                statusEnemy
            );

            // Value is set to 0 before Minimum and Maximum; with the range 0 to 120 it stays
            // inside bounds. No handler is attached yet, so flag.TimeLeft is untouched until the
            // slider moves.
            var timeLeftBar = new Slider(DefaultAppearances.Slider);
            timeLeftBar.Size = new Size(200, 25);
            timeLeftBar.Position = new Point(50, UI.Size.Y - 75);
            timeLeftBar.Anchor = AnchorStyle.Left | AnchorStyle.Bottom;
            timeLeftBar.Value = 0;
            timeLeftBar.Minimum = 0;
            timeLeftBar.Maximum = 120;
            timeLeftBar.SmallChange = 1;
            timeLeftBar.LargeChange = 10;
            timeLeftBar.ValueChanged += (Control sender) =>
            {
                // The handler is only attached to this Slider, so the cast yields the slider
                // itself and its Value is copied unchanged.
                flag.TimeLeft = (sender as Slider).Value;
            };
            _gui.Add(timeLeftBar);

            // Same pattern as the time slider, one row higher, with a range of 0 to 5000 mapped
            // directly onto flag.Distance.
            var distanceBar = new Slider(DefaultAppearances.Slider);
            distanceBar.Size = new Size(200, 25);
            distanceBar.Position = new Point(50, UI.Size.Y - 100);
            distanceBar.Anchor = AnchorStyle.Left | AnchorStyle.Bottom;
            distanceBar.Value = 0;
            distanceBar.Minimum = 0;
            distanceBar.Maximum = 5000;
            distanceBar.SmallChange = 1;
            distanceBar.LargeChange = 10;
            distanceBar.ValueChanged += (Control sender) =>
            {
                flag.Distance = (sender as Slider).Value;
            };
            _gui.Add(distanceBar);
        }

        /// <summary>
        /// Shows the player indicator with two role check boxes and a distance slider ranging from
        /// 0 to 500.
        /// </summary>
        private void ShowHudPlayerIndicator()
        {
            _gui.Children.Clear();
            _showingSelection = false;

            var player = new PlayerIndicator();
            var roleSquadLeader = new CheckBox(DefaultAppearances.CheckBox);
            var roleSquadMate = new CheckBox(DefaultAppearances.CheckBox);

            var settingRole = false;
            // Same exclusive-selection scheme as the flag screen, over two roles; settingRole
            // blocks the re-entry that assigning Checked can cause.
            System.Action<PlayerIndicator.IndicatorRole> setRole = (role) =>
            {
                if (settingRole)
                    return;

                settingRole = true;

                roleSquadLeader.Checked = (role == PlayerIndicator.IndicatorRole.SquadLeader);
                roleSquadMate.Checked = (role == PlayerIndicator.IndicatorRole.SquadMate);

                player.Role = role;

                settingRole = false;
            };

            player.Position = new Point(100, 100);
            // Fixed sample text so the indicator has a name to draw.
            player.Name = "PlayerName";
            _gui.Add(player);

            roleSquadLeader.Text = "SquadLeader";
            // Checked before its handler exists, so player.Role keeps its own default until a box
            // is clicked.
            roleSquadLeader.Checked = true;
            roleSquadLeader.Position = new Point(300, UI.Size.Y - 50);
            roleSquadLeader.Size = new Size(150, 25);
            // Like the flag boxes, this handler always selects SquadLeader regardless of the box's
            // new state.
            roleSquadLeader.CheckedChanged += (sender) =>
            {
                setRole(PlayerIndicator.IndicatorRole.SquadLeader);
            };

            roleSquadMate.Text = "SquadMate";
            roleSquadMate.Position = new Point(300, UI.Size.Y - 75);
            roleSquadMate.Size = new Size(150, 25);
            roleSquadMate.CheckedChanged += (sender) =>
            {
                setRole(PlayerIndicator.IndicatorRole.SquadMate);
            };

            _gui.Add(
                roleSquadLeader,
                roleSquadMate
            );

            var distanceBar = new Slider(DefaultAppearances.Slider);
            distanceBar.Size = new Size(200, 25);
            // Only one slider on this screen, placed at 50 above the bottom, level with the
            // SquadLeader box.
            distanceBar.Position = new Point(50, UI.Size.Y - 50);
            distanceBar.Anchor = AnchorStyle.Left | AnchorStyle.Bottom;
            distanceBar.Value = 0;
            distanceBar.Minimum = 0;
            distanceBar.Maximum = 500;
            distanceBar.SmallChange = 1;
            distanceBar.LargeChange = 10;
            distanceBar.ValueChanged += (Control sender) =>
            {
                player.Distance = (sender as Slider).Value;
            };
            _gui.Add(distanceBar);
        }

        /// <summary>
        /// Shows the location indicator with four type check boxes and a distance slider ranging
        /// from 0 to 500.
        /// </summary>
        private void ShowHudLocationIndicator()
        {
            _gui.Children.Clear();
            _showingSelection = false;

            var location = new LocationIndicator();
            var typeFriendlyBase = new CheckBox(DefaultAppearances.CheckBox);
            var typeEnemyBase = new CheckBox(DefaultAppearances.CheckBox);
            var typeFriendlyFortification = new CheckBox(DefaultAppearances.CheckBox);
            var typeEnemyFortification = new CheckBox(DefaultAppearances.CheckBox);

            var settingType = false;
            // Keeps exactly one of the four type boxes checked and copies the chosen type to
            // location.Type; settingType makes nested calls return at once.
            System.Action<LocationIndicator.IndicatorType> setType = (type) =>
            {
                if (settingType)
                    return;

                settingType = true;

                typeFriendlyBase.Checked = (type == LocationIndicator.IndicatorType.FriendlyBase);
                typeEnemyBase.Checked = (type == LocationIndicator.IndicatorType.EnemyBase);
                typeFriendlyFortification.Checked = (type == LocationIndicator.IndicatorType.FriendlyFortification);
                typeEnemyFortification.Checked = (type == LocationIndicator.IndicatorType.EnemyFortification);

                location.Type = type;

                settingType = false;
            };

            location.Position = new Point(100, 100);
            location.Anchor = AnchorStyle.Right | AnchorStyle.Bottom;
            _gui.Add(location);

            typeFriendlyBase.Text = "FriendlyBase";
            // Marks FriendlyBase before any handler is attached, so location.Type is not set by
            // this line.
            typeFriendlyBase.Checked = true;
            typeFriendlyBase.Position = new Point(300, UI.Size.Y - 50);
            typeFriendlyBase.Size = new Size(150, 25);
            typeFriendlyBase.CheckedChanged += (sender) =>
            {
                setType(LocationIndicator.IndicatorType.FriendlyBase);
            };

            typeEnemyBase.Text = "EnemyBase";
            typeEnemyBase.Position = new Point(300, UI.Size.Y - 75);
            typeEnemyBase.Size = new Size(150, 25);
            typeEnemyBase.CheckedChanged += (sender) =>
            {
                setType(LocationIndicator.IndicatorType.EnemyBase);
            };

            typeFriendlyFortification.Text = "FriendlyFortification";
            typeFriendlyFortification.Position = new Point(300, UI.Size.Y - 100);
            typeFriendlyFortification.Size = new Size(150, 25);
            typeFriendlyFortification.CheckedChanged += (sender) =>
            {
                setType(LocationIndicator.IndicatorType.FriendlyFortification);
            };

            typeEnemyFortification.Text = "EnemyFortification";
            typeEnemyFortification.Position = new Point(300, UI.Size.Y - 125);
            typeEnemyFortification.Size = new Size(150, 25);
            typeEnemyFortification.CheckedChanged += (sender) =>
            {
                setType(LocationIndicator.IndicatorType.EnemyFortification);
            };

            _gui.Add(

                typeFriendlyBase,
                typeEnemyBase,
                typeFriendlyFortification,
                typeEnemyFortification
            );

            var distanceBar = new Slider(DefaultAppearances.Slider);
            distanceBar.Size = new Size(200, 25);
            // Placed 100 above the bottom, left of the check box column that starts at x 300.
            distanceBar.Position = new Point(50, UI.Size.Y - 100);
            distanceBar.Anchor = AnchorStyle.Left | AnchorStyle.Bottom;
            distanceBar.Value = 0;
            distanceBar.Minimum = 0;
            distanceBar.Maximum = 500;
            distanceBar.SmallChange = 1;
            distanceBar.LargeChange = 10;
            distanceBar.ValueChanged += (Control sender) =>
            {
                location.Distance = (sender as Slider).Value;
            };
            _gui.Add(distanceBar);
        }

        /// <summary>
        /// Shows the point score bar with no check boxes; four sliders drive its time left, its
        /// total points and each side's points.
        /// </summary>
        private void ShowHudPointScoreBar()
        {
            _gui.Children.Clear();
            _showingSelection = false;

            PointScoreBar bar = new PointScoreBar();
            bar.Position = new Point(50, 50);
            bar.Anchor = AnchorStyle.Right | AnchorStyle.Bottom;
            _gui.Add(bar);

            // Time slider from 0 to 1800, moving in steps of 30 and 120 rather than the single
            // units used on the other screens.
            Slider timeLeftBar = new Slider(DefaultAppearances.Slider);
            timeLeftBar.Size = new Size(200, 25);
            timeLeftBar.Position = new Point(50, UI.Size.Y - 75);
            timeLeftBar.Anchor = AnchorStyle.Left | AnchorStyle.Bottom;
            timeLeftBar.Value = 0;
            timeLeftBar.Minimum = 0;
            timeLeftBar.Maximum = 1800;
            timeLeftBar.SmallChange = 30;
            timeLeftBar.LargeChange = 120;
            timeLeftBar.ValueChanged += (Control sender) =>
            {
                bar.TimeLeft = (sender as Slider).Value;
            };
            _gui.Add(timeLeftBar);

            Slider totalPointsBar = new Slider(DefaultAppearances.Slider);
            totalPointsBar.Size = new Size(200, 25);
            totalPointsBar.Position = new Point(50, UI.Size.Y - 100);
            // Yellow, blue and red backgrounds tell apart the total, friendly and enemy sliders,
            // which otherwise share size and anchor.
            totalPointsBar.BackColor = Color.Yellow;
            totalPointsBar.Anchor = AnchorStyle.Left | AnchorStyle.Bottom;
            // Starts at 1, but since the handler is attached later, bar.TotalPoints is not set
            // from it until the slider moves.
            totalPointsBar.Value = 1;
            totalPointsBar.Minimum = 0;
            totalPointsBar.Maximum = 10;
            totalPointsBar.SmallChange = 1;
            totalPointsBar.LargeChange = 1;
            // Snap is 1, matching the whole-number steps; the handler still truncates the value
            // with an int cast.
            totalPointsBar.Snap = 1;
            totalPointsBar.ValueChanged += (Control sender) =>
            {
                // Maps the slider's 0 to 10 onto an odd total from 1 to 21: a value of 4 gives 4 *
                // 2 + 1 = 9.
                bar.TotalPoints = (int)(sender as Slider).Value * 2 + 1;
            };
            _gui.Add(totalPointsBar);

            Slider friendlyPointsBar = new Slider(DefaultAppearances.Slider);
            friendlyPointsBar.Size = new Size(200, 25);
            friendlyPointsBar.Position = new Point(50, UI.Size.Y - 125);
            friendlyPointsBar.BackColor = Color.Blue;
            friendlyPointsBar.Anchor = AnchorStyle.Left | AnchorStyle.Bottom;
            friendlyPointsBar.Value = 0;
            friendlyPointsBar.Minimum = 0;
            friendlyPointsBar.Maximum = 10;
            friendlyPointsBar.SmallChange = 1;
            friendlyPointsBar.LargeChange = 1;
            friendlyPointsBar.Snap = 1;
            friendlyPointsBar.ValueChanged += (Control sender) =>
            {
                // Friendly points follow the slider one to one from 0 to 10; nothing here limits
                // them to TotalPoints, so they can exceed a small total.
                bar.FriendlyPoints = (int)(sender as Slider).Value;
            };
            _gui.Add(friendlyPointsBar);

            Slider enemyPointsBar = new Slider(DefaultAppearances.Slider);
            enemyPointsBar.Size = new Size(200, 25);
            enemyPointsBar.Position = new Point(50, UI.Size.Y - 150);
            enemyPointsBar.BackColor = Color.Red;
            enemyPointsBar.Anchor = AnchorStyle.Left | AnchorStyle.Bottom;
            enemyPointsBar.Value = 0;
            enemyPointsBar.Minimum = 0;
            enemyPointsBar.Maximum = 10;
            enemyPointsBar.SmallChange = 1;
            enemyPointsBar.LargeChange = 1;
            enemyPointsBar.Snap = 1;
            enemyPointsBar.ValueChanged += (Control sender) =>
            {
                // Enemy points use the same one-to-one mapping from 0 to 10 as friendly points,
                // with no check against TotalPoints either.
                bar.EnemyPoints = (int)(sender as Slider).Value;
            };
            _gui.Add(enemyPointsBar);
        }
    }
}
