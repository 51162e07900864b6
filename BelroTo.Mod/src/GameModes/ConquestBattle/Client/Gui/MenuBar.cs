/*
 * Shows a row of five buttons (score, spawn, squad, map, close), each labelled with its key hint.
 * A click raises Action with the matching MenuAction. Clicking does not change Selected, so the
 * subscriber must set Selected to move the highlight. The Close button starts hidden and sits
 * outside the bar's initial width.
 */
using System;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.GameModes.ConquestBattle.Client.Gui
{
    class MenuBar : Panel
    {
        /// <summary>
        /// Null means no button is highlighted.
        /// </summary>
        MenuAction? _selected;
        Button _buttonScore;
        Button _buttonSpawn;
        Button _buttonSquad;
        Button _buttonMap;
        Button _buttonClose;


        public MenuAction? Selected
        {
            get => _selected;
            set
            {
                _selected = value;

                // Every button is reset to the plain look before one is highlighted, so at most
                // one is highlighted at a time. Setting null leaves them all plain.
                _buttonScore.Appearance = DefaultAppearances.Button;
                _buttonSpawn.Appearance = DefaultAppearances.Button;
                _buttonSquad.Appearance = DefaultAppearances.Button;
                _buttonMap.Appearance = DefaultAppearances.Button;
                _buttonClose.Appearance = DefaultAppearances.Button;

                if (!_selected.HasValue) return;

                switch (_selected.Value)
                {
                    case MenuAction.Score: _buttonScore.Appearance = DefaultAppearances.ButtonSelected; break;
                    case MenuAction.Spawn: _buttonSpawn.Appearance = DefaultAppearances.ButtonSelected; break;
                    case MenuAction.Squad: _buttonSquad.Appearance = DefaultAppearances.ButtonSelected; break;
                    case MenuAction.Map: _buttonMap.Appearance = DefaultAppearances.ButtonSelected; break;
                    case MenuAction.Close: _buttonClose.Appearance = DefaultAppearances.ButtonSelected; break;
                    // A MenuAction value with no matching button leaves every button plain.
                    default: break;
                }
            }
        }

        /// <summary>
        /// Raised with this bar as the sender and the clicked button's MenuAction as the argument.
        /// </summary>
        public event EventHandler<MenuAction> Action;

        public MenuBar()
        {
            _buttonScore = new Button(DefaultAppearances.Button)
            {
                Text = "F1 Score",
                TextSizing = TextSizing.Fit,
                Position = new Point(0, 0),
                Size = new Size(100, 40)
            };

            _buttonSpawn = new Button(DefaultAppearances.Button)
            {
                Text = "F2 Spawn",
                TextSizing = TextSizing.Fit,
                Position = new Point(110, 0),
                Size = new Size(100, 40)
            };

            _buttonSquad = new Button(DefaultAppearances.Button)
            {
                Text = "F3 Squad",
                TextSizing = TextSizing.Fit,
                Position = new Point(220, 0),
                Size = new Size(100, 40)
            };

            _buttonMap = new Button(DefaultAppearances.Button)
            {
                Text = "F4 Map",
                TextSizing = TextSizing.Fit,
                Position = new Point(330, 0),
                Size = new Size(100, 40)
            };

            _buttonClose = new Button(DefaultAppearances.Button)
            {
                Text = "ESC Close",
                TextSizing = TextSizing.Fit,
                Position = new Point(440, 0),
                Size = new Size(100, 40),
                Visible = false
            };

            // The clicked control passed to each handler is ignored, and only the fixed action for
            // that button is forwarded.
            _buttonScore.Click += sender => OnButtonClicked(MenuAction.Score);
            _buttonSpawn.Click += sender => OnButtonClicked(MenuAction.Spawn);
            _buttonSquad.Click += sender => OnButtonClicked(MenuAction.Squad);
            _buttonMap.Click += sender => OnButtonClicked(MenuAction.Map);
            _buttonClose.Click += sender => OnButtonClicked(MenuAction.Close);

            // A width of 430 ends exactly at the right edge of the Map button (330 + 100). The
            // Close button at x = 440 lies beyond it.
            Size = new Size(430, 40);
            Children.Add(_buttonScore, _buttonSpawn, _buttonSquad, _buttonMap, _buttonClose);
        }

        private void OnButtonClicked(MenuAction action)
        {
            // The null-conditional call means a click with no subscribers does nothing.
            Action?.Invoke(this, action);
        }
    }
}
