/*
 * Shows an unlockable item's name in a header and its stats as one label per line in a top-down
 * flow panel. Assigning DataSource clears both areas and rebuilds them. The blueprint is asked to
 * calculate its stats first, and its runtime type then decides which stat lines are added. Each
 * line goes through AddAttribute, which builds a label using the panel's font and colour.
 */
using BelroTo.Mod.Gui1;
using BelroTo.Sdk.Data;
using BelroTo.Sdk.Gui;

namespace BelroTo.Mod.Systems.Barracks
{
    class ItemAttributesAltControl : Panel
    {
        #region Data members

        private MasterDataModel.UnlockableModel _dataSource;
        
        private Panel _nameContainer;
        private FlowLayoutPanel _container;
        private Label _name;

        #endregion

        #region Constructors

        public ItemAttributesAltControl()
        {
            Font = Appearances.SongStd.Regular(20);
            ForeColor = Colors.DimWhite;

            var divider = new Panel()
            {
                ControlStyle = Appearances.WindowHorizontalDivider,
                Dock = DockStyle.Top,
                Margin = new Padding(0, 0, 0, 10)
            };

            _nameContainer = new Panel()
            {
                Size = new Size(Size.Width, 30),
                Dock = DockStyle.Top,
                Margin = new Padding(0, 0, 0, 10),
            };

            _container = new FlowLayoutPanel()
            {
                Dock = DockStyle.Fill,
                FlowDirection = FlowDirection.TopDown,
            };

            Children.Add(divider, _nameContainer, _container);
        }

        #endregion

        #region Public Properties

        public MasterDataModel.UnlockableModel DataSource
        {
            get { return _dataSource; }
            set
            {
                // The rebuild runs on every assignment, even when the same model is assigned
                // again.
                _dataSource = value;
                OnDataSourceChanged();
            }
        }

        #endregion

        #region Private Methods

        private void OnDataSourceChanged()
        {
            try
            {
                // Layout is suspended while children are replaced. The finally block resumes it
                // after the null early return and after any exception.
                SuspendLayout();

                _container.Children.Clear();
                _nameContainer.Children.Clear();
                // Clearing first means a null source leaves both the name and the stats empty.
                if (DataSource == null)
                    return;

                _name = CreateAttribute(DataSource.Name, new Size(Size.Width, 25));
                _name.TextAlign = Alignment.Center;
                // The name label is styled apart from the stat lines: it is 25 high, centred, and
                // uses font size 25.
                _name.Font = Appearances.SongStd.Regular(25);
                _nameContainer.Children.Add(_name);

                // Stats are calculated here because every branch below reads them.
                DataSource.Blueprint.CalculateItemStats();

                // The first matching type check wins, and a blueprint of none of these types shows
                // its name only.
                if (DataSource.Blueprint is AbstractArmorBlueprint)
                    AddArmorAttributes();
                else if (DataSource.Blueprint is SimpleMeleeWeaponBlueprint)
                    AddMeleeWeaponAttributes();
                else if (DataSource.Blueprint is SimpleRangedWeaponBlueprint)
                    AddRangedWeaponAttributes();
                else if (DataSource.Blueprint is ShieldItemBlueprint)
                    AddShieldAttributes();
                else if (DataSource.Blueprint is ProjectilePackBlueprint)
                    AddProjectileAttributes();
            }
            finally
            {
                ResumeLayout();
            }
        }

        private void AddArmorAttributes()
        {
            var blueprint = (AbstractArmorBlueprint)DataSource.Blueprint;

            foreach (var kvp in blueprint.ArmorValues)
            {
                var line = $"{kvp.Key}:";
                // Armour kinds with zero value are left out. For a key Head, Padded 2, Mail 0 and
                // Plate 5 give "Head: 2 padded 5 plate", and all zeros leave just "Head:".
                if (kvp.Value.Padded > 0)
                    line += $" {kvp.Value.Padded} padded";
                if (kvp.Value.Mail > 0)
                    line += $" {kvp.Value.Mail} mail";
                if (kvp.Value.Plate > 0)
                    line += $" {kvp.Value.Plate} plate";
                AddAttribute(line);
            }

            // The "0.00" format prints two decimals, so 3.5 shows as 3.50; the "0" format used
            // elsewhere rounds to a whole number.
            AddAttribute($"Weight: {blueprint.Weight:0.00}");
            AddAttribute($"Encumbrance: {blueprint.Encumbrance:0.00}");
        }

        private void AddMeleeWeaponAttributes()
        {
            // These as casts cannot give null, because OnDataSourceChanged calls each method only
            // after the matching is check.
            var blueprint = DataSource.Blueprint as SimpleMeleeWeaponBlueprint;
            // Appends the weapon type in brackets to the header label, which OnDataSourceChanged
            // creates before calling this method.
            _name.Text += $" ({blueprint.WeaponType})";

            foreach (var kvp in blueprint.DamageByAttackType)
            {
                var line = $"{kvp.Key}:";
                if (kvp.Value.Blunt > 0)
                    line += $" {kvp.Value.Blunt} blunt";
                if (kvp.Value.Cut > 0)
                    line += $" {kvp.Value.Cut} cut";
                if (kvp.Value.Pierce > 0)
                    line += $" {kvp.Value.Pierce} pierce";
                AddAttribute(line);
            }

            AddAttribute($"Balance: {blueprint.Balance:0}");
            AddAttribute($"Speed: {blueprint.Speed:0.00}");
            AddAttribute($"Length: {blueprint.Length:0.00}");
            AddAttribute($"Stability: {blueprint.Stability:0}");
            AddAttribute($"Weight: {blueprint.Weight:0.00}");
            AddAttribute($"Encumbrance: {blueprint.Encumbrance:0.00}");
        }

        private void AddRangedWeaponAttributes()
        {
            var blueprint = DataSource.Blueprint as SimpleRangedWeaponBlueprint;
            _name.Text += $" ({blueprint.WeaponType})";

            AddAttribute($"Power: {blueprint.Power:0}");
            AddAttribute($"Accuracy: {blueprint.Accuracy:0}");
            AddAttribute($"Speed: {blueprint.Speed:0.00}");

            AddAttribute($"Weight: {blueprint.Weight:0.00}");
            AddAttribute($"Encumbrance: {blueprint.Encumbrance:0.00}");
        }

        private void AddShieldAttributes()
        {
            var blueprint = DataSource.Blueprint as ShieldItemBlueprint;

            AddAttribute($"Hitpoints: {blueprint.MaxHp:0}");
            AddAttribute($"Weight: {blueprint.Weight:0.00}");
            AddAttribute($"Encumbrance: {blueprint.Encumbrance:0.00}");
        }

        private void AddProjectileAttributes()
        {
            var blueprint = DataSource.Blueprint as ProjectilePackBlueprint;
            // Projectiles get a single line from the blueprint's own ToString.
            AddAttribute(blueprint.ToString());
        }

        private void AddAttribute(string text, float width = 0)
        {
            // A width of 0 or less falls back to half the panel's current width. The height is the
            // font size, which is 20 from the constructor unless Font is changed.
            _container.Children.Add(CreateAttribute(text, new Size(width > 0 ? width : Size.Width / 2, Font.Size)));
        }

        private Label CreateAttribute(string text, Size size)
        {
            // Font and ForeColor are taken from the panel at the moment the label is created.
            return new Label()
            {
                Font = Font,
                ForeColor = ForeColor,
                Text = text,
                TextAlign = Alignment.MiddleLeft,
                Size = size
            };
        }

        #endregion
    }
}
