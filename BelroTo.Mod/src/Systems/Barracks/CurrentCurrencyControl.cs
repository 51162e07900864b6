/*
 * Shows a bound currency amount over a tinted currency icon in a square panel. The label's mapping
 * from the points' Currency to its Value is set once in Init, which the constructor runs first so
 * that _value exists before any DataSource assignment. Each DataSource change moves the label's
 * binding from the old model's Points to the new one's. Each resize rebuilds the style so the icon
 * margins match the new size.
 */
using System;
using BelroTo.Mod.Gui1;
using BelroTo.Sdk.Gui;

namespace BelroTo.Mod.Systems.Barracks
{
    internal class CurrentCurrencyControl : Panel
    {
        private CharactersModel _dataSource;
        private CurrencyLabel   _value;

        #region Initialization

        public CurrentCurrencyControl()
        {
            Init();
        }

        public CharactersModel DataSource
        {
            get => _dataSource;
            set
            {
                // Assigning the same model returns early, so its binding is not removed and added
                // again.
                if (_dataSource == value)
                    return;

                var before = _dataSource;
                _dataSource = value;
                // The old model is passed on because _dataSource already holds the new one, and
                // the old Points must still be unbound.
                OnDataSourceChanged(before);
            }
        }

        protected override void OnSizeChanged()
        {
            base.OnSizeChanged();

            // iconSide is the icon's side: the shorter panel edge less a scaled 20-unit border, so
            // the icon stays square and centred. For a 50x50 panel at scale 1, iconSide is 30 and
            // each margin is 10.
            var iconSide = Math.Min(Size.Width, Size.Height);
            iconSide -= 20f * ScaleFactor;

            // The whole style is replaced on every resize because its margins are computed from
            // the current size.
            ControlStyle = new Style
            {
                Skin = new Skin
                {
                    Type = SkinType.Background,
                    Inner = new SkinPart(new global::BelroTo.Sdk.Color(128, 142, 107, 70),
                        "mod/ui/icons/character/points/currency"),
                    InnerMargin = new Padding((Size.Width - iconSide) / 2f,
                                              (Size.Height - iconSide) / 2f,
                                              (Size.Width - iconSide) / 2f,
                                              (Size.Height - iconSide) / 2f)
                }
            };
        }

        private void OnDataSourceChanged(CharactersModel before)
        {
            // This is null on the first assignment, when nothing has been bound yet.
            if (before != null)
                _value.DataBinding.Remove(before.Points);

            // Assigning null only removes the old binding.
            if (DataSource == null)
                return;

            _value.DataBinding.Add(DataSource.Points, true);
        }

        #endregion

        #region Private methods

        private void Init()
        {
            Size = new Size(50f, 50f);

            _value = new CurrencyLabel
            {
                LargeIcon  = true,
                IconAlign  = Alignment.Right,
                TextAlign  = Alignment.BottomCenter,
                Size       = new Size(0f, 30f),
                Dock       = DockStyle.Top,
                Margin     = new Padding(0f, 0f, 0f, 5f),
                Font       = Appearances.SongStd.Bold(35f),
                ForeColor  = global::BelroTo.Sdk.Color.White.Alpha(224),
                Padding    = new Padding(0f, 0f, 0f, 4f),
            };

            // Only the property mapping is set here; the Points object to read from is added in
            // OnDataSourceChanged.
            _value.DataBinding.Add((CharactersModel.PointsModel p) => p.Currency,
                                   (CurrencyLabel l) => l.Value);

            Children.Add(_value);
        }

        #endregion
    }
}
