/*
 * Shows a player HUD panel: health and shield bars, a level label, a currency label, and a skinned
 * background whose left part follows level progress in nine steps. Each property setter checks the
 * range, skips unchanged values and then calls an On...Changed hook. Health and shield only
 * invalidate, so OnUpdate calls Draw to add the bars again. Level, currency and progress change
 * labels or skins and then let SetFallbackStyleWhenApplicable choose between the fallback skin and
 * a progress skin. SetupBlink and OnFrame share blink state to switch between two skins every 0.3
 * seconds before settling on a final one.
 */
using System;

using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Gui1.Controls.Hud
{
    internal class PlayerStatus : Control
    {
        /// <summary>
        /// Bar material shared by every instance; Draw tints it with the health or shield colour.
        /// </summary>
        private static Material _materialBar = Assets.Get<Material>("core/default");

        private static Color _colorHealth = new Color(163, 95, 95);
        private static Color _colorShield = new Color(172, 176, 104);

        private const float WIDTH = 534;
        private const float HEIGHT = 150;

        /// <summary>
        /// Bar geometry in unscaled units; Draw multiplies each value by ScaleFactor.
        /// </summary>
        private const float BAR_MARGIN_LEFT = 149.25f;
        private const float BAR_MARGIN_RIGHT = 32.25f;
        private const float BAR_HEIGHT = 3;
        private const float BAR_HEALTH_Y = 92.25f;
        private const float BAR_SHIELD_Y = 54.75f;

        /// <summary>
        /// Rectangle of the circle that holds the level and currency labels.
        /// </summary>
        private const float CIRCLE_X = 21.75f;
        private const float CIRCLE_Y = 22.5f;
        private const float CIRCLE_W = 105;
        private const float CIRCLE_H = 105;

        /// <summary>
        /// Currency icon size and gap to the text, in unscaled units, used by the centering maths
        /// in OnCurrencyChanged.
        /// </summary>
        private const float CURRENCY_SIZE = 16;
        private const float CURRENCY_PADDING = 2;

        private const string _materialPath = @"/mod/ui/hud/status/player/";

        /// <summary>
        /// Skin used while level, currency and progress are all unset; its left part has no level
        /// suffix.
        /// </summary>
        private static Style _styleFallback = new Style
        {
            Skin = new Skin
            {
                Type = SkinType.I,
                Left  = new SkinPart(232, 200, $"{_materialPath}l"),
                Inner = new SkinPart($"{_materialPath}i"),
                Right = new SkinPart(76, 200, $"{_materialPath}r"),
            },
        };

        /// <summary>
        /// Skin shown by the level-up blink; it uses the same image paths as progress step 8 but is
        /// a separate Style object.
        /// </summary>
        private static Style _styleLevelUp = new Style
        {
            Skin = new Skin
            {
                Type = SkinType.I,
                Left  = new SkinPart(232, 200, $"{_materialPath}l_level_8"),
                Inner = new SkinPart($"{_materialPath}i"),
                Right = new SkinPart(76, 200, $"{_materialPath}r"),
            },
        };

        /// <summary>
        /// Index i is the skin for progress of at least i/8, so index 8 means full; the static
        /// constructor fills it.
        /// </summary>
        private static Style[] _styleLevelProgress = new Style[9];

        /// <summary>
        /// Builds and downscales every shared style once, before any instance uses them.
        /// </summary>
        static PlayerStatus()
        {
            _styleFallback.Scale(Appearances.HD_DOWNSCALE);
            _styleLevelUp.Scale(Appearances.HD_DOWNSCALE);

            // Nine passes, i from 0 to 8, one for each left-part image l_level_0 to l_level_8.
            for (int i = 0; i <= 8; ++i)
            {
                _styleLevelProgress[i] = new Style
                {
                    Skin = new Skin
                    {
                        Type = SkinType.I,
                        Left  = new SkinPart(232, 200, $"{_materialPath}l_level_{i}"),
                        Inner = new SkinPart($"{_materialPath}i"),
                        Right = new SkinPart(76, 200, $"{_materialPath}r"),
                    },
                };

                _styleLevelProgress[i].Scale(Appearances.HD_DOWNSCALE);
            }
        }

        private float _health;
        private float _shield;
        /// <summary>
        /// -1 means unset: the label stays hidden and the fallback skin may apply.
        /// </summary>
        private int _level = -1;
        private int _currency = -1;
        private float _levelProgress;
        /// <summary>
        /// Stays false until the first progress assignment, so the initial value never triggers a
        /// blink.
        /// </summary>
        private bool _levelProgressWasSet;

        private global::BelroTo.Sdk.Gui.Label _labelLevel;
        private global::BelroTo.Sdk.Gui.Label _labelCurrency;

        public PlayerStatus()
        {
            Size = new Size(WIDTH, HEIGHT);

            ControlStyle = _styleFallback;

            _labelLevel = new global::BelroTo.Sdk.Gui.Label();
            _labelLevel.Size = new Size(CIRCLE_W, 71);
            // Puts the label at the bottom of the circle: y = 22.5 + 105 - 71 = 56.5.
            _labelLevel.Position = new Point(CIRCLE_X, CIRCLE_Y + CIRCLE_H - _labelLevel.Size.Height);
            _labelLevel.Anchor = AnchorStyle.Whole;
            _labelLevel.Visible = false;
            _labelLevel.Font = Appearances.SongStd.Bold(40);
            _labelLevel.ForeColor = Color.White.Alpha(196);

            _labelCurrency = new global::BelroTo.Sdk.Gui.Label();
            _labelCurrency.Size = new Size(CIRCLE_W, CURRENCY_SIZE);
            // y = 105 / 2 = 52.5. It is taken from the circle height alone, not offset by
            // CIRCLE_Y.
            _labelCurrency.Position = new Point(CIRCLE_X, CIRCLE_H / 2);
            _labelCurrency.Anchor = AnchorStyle.Horizontal;
            _labelCurrency.Visible = false;
            _labelCurrency.Font = Appearances.SongStd.Regular(22);
            _labelCurrency.ForeColor = Color.White.Alpha(196);
            _labelCurrency.Padding = new Padding(18, 0, 0, 6);
            // Each instance gets its own Style because OnCurrencyChanged edits this skin's
            // InnerMargin in place.
            _labelCurrency.ControlStyle = new Style
            {
                Skin = new Skin
                {
                    Type = SkinType.Simple,
                    Inner = new SkinPart("mod/ui/icons/general/currency"),
                },
            };

            Children.Add(_labelLevel, _labelCurrency);
        }

        public float Health
        {
            get => _health;
            set
            {
                if (value < 0 || value > 1)
                {
                    throw new ArgumentOutOfRangeException(nameof(value), $@"Value must be between 0 and 1. Tried to set {value}.");
                }

                // An exact repeat does nothing, so the hook and the invalidation only run on a
                // real change.
                if (_health == value)
                {
                    return;
                }

                _health = value;
                OnHealthChanged();
            }
        }
        
        public float Shield
        {
            get => _shield;
            set
            {
                if (value < 0 || value > 1)
                {
                    throw new ArgumentOutOfRangeException(nameof(value), $@"Value must be between 0 and 1. Tried to set {value}.");
                }

                if (_shield == value)
                {
                    return;
                }

                _shield = value;
                OnShieldChanged();
            }
        }

        /// <summary>
        /// Accepts any integer; negative values hide the label.
        /// </summary>
        public int Level
        {
            get => _level;
            set
            {
                if (_level == value)
                {
                    return;
                }

                _level = value;
                OnLevelChanged();
            }
        }

        public int Currency
        {
            get => _currency;
            set
            {
                if (_currency == value)
                {
                    return;
                }

                _currency = value;
                OnCurrencyChanged();
            }
        }

        public float LevelProgress
        {
            get => _levelProgress;
            set
            {
                if (value < 0 || value > 1)
                {
                    throw new ArgumentOutOfRangeException(nameof(value), $@"Value must be between 0 and 1. Tried to set {value}.");
                }

                if (_levelProgress == value)
                {
                    return;
                }

                // Keeps the old value so the hook can compare the old and new progress steps.
                float before = _levelProgress;

                _levelProgress = value;
                OnLevelProgressChanged(before);
            }
        }

        /// <summary>
        /// Blinks three times between the level-up skin and the empty progress skin, then ends on
        /// the skin for the current progress.
        /// </summary>
        public void NotifyLevelUp()
        {
            SetupBlink(_styleLevelUp, _styleLevelProgress[0], _styleLevelProgress[GetProgressStep(LevelProgress)]);
        }

        protected virtual void OnHealthChanged()
        {
            Invalidate(false);
        }

        protected virtual void OnShieldChanged()
        {
            Invalidate(false);
        }

        protected virtual void OnLevelChanged()
        {
            // Hiding keeps the previous text in the label.
            if (Level < 0)
            {
                _labelLevel.Visible = false;
            }
            else
            {
                _labelLevel.Text = Level.ToString();
                _labelLevel.Visible = true;
            }

            SetFallbackStyleWhenApplicable();
        }

        protected virtual void OnCurrencyChanged()
        {
            if (Currency < 0)
            {
                _labelCurrency.Visible = false;
            }
            else
            {
                _labelCurrency.Text = Currency.ToString();
                _labelCurrency.Visible = true;

                // Centers icon and text together. With width 105, text width 40 and scale 1: left
                // = (105 - 40 - 16 - 2) / 2 = 23.5 and right = 105 - 23.5 - 16 = 65.5. With height
                // 16 the vertical margins are 0, which leaves the icon a 16-pixel box.
                float textWidth = _labelCurrency.Font.MeasureText(_labelCurrency.Text);
                float width = _labelCurrency.Size.Width;
                float height = _labelCurrency.Size.Height;

                float left = (width - textWidth - CURRENCY_SIZE * ScaleFactor - CURRENCY_PADDING * ScaleFactor) / 2;
                float right = width - left - CURRENCY_SIZE * ScaleFactor;
                _labelCurrency.ControlStyle.Skin.InnerMargin = new Padding(left, (height - CURRENCY_SIZE * ScaleFactor) / 2, right, (height - CURRENCY_SIZE * ScaleFactor) / 2);

                // The style was edited in place, so it is detached and reattached to make the
                // label apply the new margin.
                var style = _labelCurrency.ControlStyle;
                _labelCurrency.ControlStyle = null;
                _labelCurrency.ControlStyle = style;
            }

            SetFallbackStyleWhenApplicable();
        }

        protected virtual void OnLevelProgressChanged(float before)
        {
            // Blinks only when the step rises after an earlier assignment. Example: 0.3 to 0.5
            // moves from step 2 to step 4, so the skin blinks between step 4 and step 2 and ends
            // on step 4. A drop, or a change within one step, sets the skin directly.
            int oldProgressStep = GetProgressStep(before);
            int newProgressStep = GetProgressStep(LevelProgress);

            if (newProgressStep > oldProgressStep && _levelProgressWasSet)
            {
                SetupBlink(_styleLevelProgress[newProgressStep], _styleLevelProgress[oldProgressStep], _styleLevelProgress[newProgressStep]);
            }
            else
            {
                ControlStyle = _styleLevelProgress[newProgressStep];
            }

            _levelProgressWasSet = true;
            // Runs last, so it can replace the skin chosen above with the fallback or a progress
            // skin.
            SetFallbackStyleWhenApplicable();
        }

        protected override void OnCreate()
        {
            base.OnCreate();

            // Bars are added to ControlContainer on creation and again on every update.
            Draw();
        }

        protected override void OnUpdate()
        {
            base.OnUpdate();

            Draw();
        }

        /// <summary>
        /// Switches to the fallback skin only when level and currency are negative, progress is
        /// zero and another style is in place. In every other case where the fallback is current,
        /// it is replaced by the skin for the current progress step.
        /// </summary>
        private void SetFallbackStyleWhenApplicable()
        {
            if (Level < 0 && Currency < 0 && LevelProgress == 0 && ControlStyle != _styleFallback)
            {
                ControlStyle = _styleFallback;
            }
            else if (ControlStyle == _styleFallback)
            {
                ControlStyle = _styleLevelProgress[GetProgressStep(LevelProgress)];
            }
        }

        /// <summary>
        /// Gives floor(progress * 8), limited to 0..8. Example: 0.3 returns 2 because 0.375 &gt;
        /// 0.3 &gt;= 0.25; 1.0 returns 8; values below 0 fall through to 0.
        /// </summary>
        private int GetProgressStep(float progress)
        {
            for (int i = 8; i >= 0; --i)
            {
                if (progress >= .125 * i)
                {
                    return i;
                }
            }

            return 0;
        }

        /// <summary>
        /// Blink state shared by SetupBlink, RemoveBlink and OnFrame: the first, second and end
        /// skins, the toggles left, and the seconds since the last toggle.
        /// </summary>
        private Tuple<Style, Style, Style> _blinkStyles;
        private int _blinkLeft = 0;
        private float _blinkTime = 0;
        private const float _blinkInterval = 0.3f;

        /// <summary>
        /// Counts two toggles per blink and shows the first skin at once. With the default 3 there
        /// are 6 toggles.
        /// </summary>
        private void SetupBlink(Style first, Style second, Style end, int times = 3)
        {
            _blinkStyles = Tuple.Create(first, second, end);
            _blinkLeft = times * 2;
            _blinkTime = 0;

            ControlStyle = first;
        }

        /// <summary>
        /// Ends the blink on its end skin, if one was set, and clears the state so OnFrame stops
        /// toggling.
        /// </summary>
        private void RemoveBlink()
        {
            if (_blinkStyles != null)
            {
                ControlStyle = _blinkStyles.Item3;
            }

            _blinkStyles = null;
            _blinkLeft = 0;
        }

        protected override void OnFrame(float time)
        {
            base.OnFrame(time);

            // Zero toggles left means no blink is active.
            if (_blinkLeft == 0)
            {
                return;
            }

            _blinkTime += time;

            if (_blinkTime < _blinkInterval)
            {
                return;
            }

            // Resetting to 0 instead of subtracting drops the overshoot, so each interval can run
            // a little longer than 0.3 seconds.
            _blinkTime = 0;
            _blinkLeft--;

            // Trace with 6 toggles: second skin at 0.3 s (5 left), first at 0.6 s, second at 0.9
            // s, first at 1.2 s, second at 1.5 s, end skin at 1.8 s (0 left).
            if (_blinkLeft == 0)
            {
                RemoveBlink();

                return;
            }

            // An even count shows the first skin and an odd count shows the second.
            ControlStyle = _blinkLeft % 2 == 0 ? _blinkStyles.Item1 : _blinkStyles.Item2;
        }

        private void Draw()
        {
            // When both values are zero no bar is added.
            if (Health <= 0 && Shield <= 0)
            {
                return;
            }

            // Example with width 534 and scale 1: barLeft = 149.25 and barWidth = 534 - 149.25 -
            // 32.25 = 352.5. Health 0.5 then gives a bar 176.25 wide.
            float barLeft = BAR_MARGIN_LEFT * ScaleFactor;
            float barWidth = (Size.Width - barLeft - BAR_MARGIN_RIGHT * ScaleFactor);

            if (Health > 0)
            {
                ControlContainer.AddPart(
                    _materialBar,
                    _colorHealth,
                    barLeft, BAR_HEALTH_Y * ScaleFactor, barWidth * Health, BAR_HEIGHT * ScaleFactor,
                    0, 0.6f
                );
            }

            if (Shield > 0)
            {
                ControlContainer.AddPart(
                    _materialBar,
                    _colorShield,
                    barLeft, BAR_SHIELD_Y * ScaleFactor, barWidth * Shield, BAR_HEIGHT * ScaleFactor,
                    0, 0.6f
                );
            }
        }
    }
}
