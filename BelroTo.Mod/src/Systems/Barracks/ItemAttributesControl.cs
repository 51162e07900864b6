/*
 * Shows the stats of one item blueprint as a vertical list of text labels, one line per attribute.
 * Setting DataSource clears the panel, has the blueprint compute its stats, then picks a formatter
 * by the blueprint's runtime type. Each formatter builds strings and hands them to AddAttribute,
 * which wraps each one in a Label styled from the panel's own font and colours. Layout is
 * suspended while the children are rebuilt and resumed even if a formatter throws.
 */
using BelroTo.Mod.Gui1;
using static BelroTo.Mod.Gui1.Appearances;
using BelroTo.Sdk.Gui;

namespace BelroTo.Mod.Systems.Barracks
{
    internal class ItemAttributesControl : FlowLayoutPanel
    {
        private AbstractItemBlueprint _dataSource;

        public ItemAttributesControl()
        {
            ControlStyle = WindowThinBorderWithMinShadow;
            FlowDirection = FlowDirection.TopToBottom;
            WidthTransform = DimensionTransform.Fit;
            Font = SongStd.Regular(20);
            ForeColor = Colors.DimWhite;
            BackColor = Colors.Black.Alpha(128);
            Padding = new Padding(10);
        }

        public AbstractItemBlueprint DataSource
        {
            get => _dataSource;
            // Every assignment rebuilds the list, even when the same blueprint is assigned again,
            // so re-setting it refreshes the stats shown.
            set
            {
                _dataSource = value;
                OnDataSourceChanged();
            }
        }

        private void OnDataSourceChanged()
        {
            try
            {
                SuspendLayout();

                // Old labels are removed before the null check, so assigning null leaves an empty
                // panel.
                Children.Clear();

                if (DataSource == null)
                {
                    // Returning inside the try still runs the finally block, so ResumeLayout stays
                    // paired with SuspendLayout on this path too.
                    return;
                }

                // Stats are computed before any formatter reads values such as Weight or
                // Encumbrance.
                DataSource.CalculateItemStats();
                // The first matching type wins; a blueprint of none of these types leaves the
                // panel empty after the clear.
                if (DataSource is AbstractArmorBlueprint)
                {
                    AddArmorAttributes();
                }
                else if (DataSource is SimpleMeleeWeaponBlueprint)
                {
                    AddMeleeWeaponAttributes();
                }
                else if (DataSource is global::BelroTo.SimpleRangedWeaponBlueprint)
                {
                    AddRangedWeaponAttributes();
                }
                else if (DataSource is ShieldItemBlueprint)
                {
                    AddShieldAttributes();
                }
                else if (DataSource is ProjectilePackBlueprint)
                {
                    AddProjectileAttributes();
                }
            }
            finally
            {
                ResumeLayout();
            }
        }

        private void AddArmorAttributes()
        {
            var blueprint = (AbstractArmorBlueprint) DataSource;
            foreach (var valuesPerArea in blueprint.ArmorValues)
            {
                // Each armour area becomes one line: the area key and a colon, then only the
                // layers above zero. For example, Padded 2, Mail 0 and Plate 5 gives the key
                // followed by " 2pd 5plt", and an area with all zeros shows just the key and
                // colon.
                var item = valuesPerArea.Key.ToString() + ":";

                if (valuesPerArea.Value.Padded > 0)
                {
                    item += string.Format(" {0}pd", valuesPerArea.Value.Padded);
                }

                if (valuesPerArea.Value.Mail > 0)
                {
                    item += string.Format(" {0}ml", valuesPerArea.Value.Mail);
                }

                if (valuesPerArea.Value.Plate > 0)
                {
                    item += string.Format(" {0}plt", valuesPerArea.Value.Plate);
                }

                AddAttribute(item);
            }
            // The 0.00 format rounds to two decimals, e.g. 3.456 shows as "3.46".
            AddAttribute(string.Format("Weight: {0:0.00}", blueprint.Weight));
            AddAttribute(string.Format("Encumbrance: {0:0.00}", blueprint.Encumbrance));
        }

        private void AddMeleeWeaponAttributes()
        {
            // The as-cast would give null on a mismatch; it relies on OnDataSourceChanged having
            // already checked the type, as do the other formatters.
            var blueprint = DataSource as SimpleMeleeWeaponBlueprint;

            AddAttribute(string.Format("Type: {0}", blueprint.WeaponType.ToString()));
            // The 0 format rounds to a whole number, e.g. a balance of 7.6 shows as "8".
            AddAttribute(string.Format("Balance: {0:0}", blueprint.Balance));
            AddAttribute(string.Format("Speed: {0:0.00}", blueprint.Speed));
            AddAttribute(string.Format("Length: {0:0.00}", blueprint.Length));
            AddAttribute(string.Format("Stability: {0:0}", blueprint.Stability));

            foreach (var damageByType in blueprint.DamageByAttackType)
            {
                // Same pattern as armour: one line per attack type, listing only positive blunt,
                // cut and pierce values.
                var item = damageByType.Key.ToString() + ":";

                if (damageByType.Value.Blunt > 0)
                {
                    item += string.Format(" {0}blt", damageByType.Value.Blunt);
                }

                if (damageByType.Value.Cut > 0)
                {
                    item += string.Format(" {0}ct", damageByType.Value.Cut);
                }


                if (damageByType.Value.Pierce > 0)
                {
                    item += string.Format(" {0}prc", damageByType.Value.Pierce);
                }

                AddAttribute(item);
            }
            AddAttribute(string.Format("Weight: {0:0.00}", blueprint.Weight));
            AddAttribute(string.Format("Encumbrance: {0:0.00}", blueprint.Encumbrance));
        }

        private void AddRangedWeaponAttributes()
        {
            var blueprint = DataSource as global::BelroTo.SimpleRangedWeaponBlueprint;

            AddAttribute(string.Format("Type: {0}", blueprint.WeaponType.ToString()));
            AddAttribute(string.Format("Accuracy: {0:0}", blueprint.Accuracy));
            AddAttribute(string.Format("Speed: {0:0.00}", blueprint.Speed));
            AddAttribute(string.Format("Power: {0:0}", blueprint.Power));
            AddAttribute(string.Format("Weight: {0:0.00}", blueprint.Weight));
            AddAttribute(string.Format("Encumbrance: {0:0.00}", blueprint.Encumbrance));
        }

        private void AddShieldAttributes()
        {
            var blueprint = DataSource as ShieldItemBlueprint;

            AddAttribute(string.Format("Hitpoints: {0:0}", blueprint.MaxHp));
            AddAttribute(string.Format("Weight: {0:0.00}", blueprint.Weight));
            AddAttribute(string.Format("Encumbrance: {0:0.00}", blueprint.Encumbrance));
        }

        private void AddProjectileAttributes() 
        {
            var blueprint = DataSource as ProjectilePackBlueprint;

            // Projectile packs get a single line taken from the blueprint's own ToString.
            AddAttribute(blueprint.ToString());
        }

        private void AddAttribute(string text)
        {
            Children.Add(CreateAttribute(text));
        }

        /// <summary>
        /// Each label copies the panel's font and colours when created, so later changes to them
        /// restyle nothing until the next rebuild; every label has the same fixed 100 by 20 size.
        /// </summary>
        private Label CreateAttribute(string text)
        {
            return new Label
            {
                Font = Font,
                ForeColor = ForeColor,
                Text = text,
                TextAlign = Alignment.MiddleLeft,
                Size = new Size(100, 20)
            };
        }
    }
}
