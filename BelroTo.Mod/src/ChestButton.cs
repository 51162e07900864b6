/*
 * A rotated chest model that acts as a button for one chest rarity, with a name label and an "xN"
 * count label as children. SetQuantity stores the count, rewrites the label and tints the model
 * white when the count is positive or dark grey when it is zero or less. The mouse-enter and
 * mouse-leave handlers switch between dark orange and white only while the stored count is
 * positive, so an empty chest keeps its grey tint on hover.
 */
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using BelroTo.Common;
using BelroTo.Sdk;
using System.Linq;
using BelroTo.Mod.Gui1;

namespace BelroTo.Mod
{
    public class ChestButton : ModelBox
    {
        private Label _name;
        private Label _quantity;
        private int _quantity_value;
        private Entity _lightEntity;

        public ChestButton(Rarity chest_rarity)
        {
            Size = new Size(350, 350);
            Model = Assets.GetCopy<Model>(AssetsHelper.Model(Chest.ChestTypes[chest_rarity]));
            _name = new Label();
            _name.Font = Appearances.SongStd.Regular(30);
            _name.ForeColor = new Color(189, 189, 190);
            _name.TextAlign = Alignment.MiddleCenter;
            _name.Anchor = AnchorStyle.Bottom | AnchorStyle.Left | AnchorStyle.Right;
            _name.Size = new Size(250, 35);
            // Centres the 250-wide label in the 350-wide button: x = (350 - 250) / 2 = 50, y = 35
            // + 350 - 135 = 250.
            _name.Position = new Point((Size.Width - _name.Size.Width) / 2, _name.Size.Height + Size.Height - 135);
            _name.Text = $"{chest_rarity.ToString()} Chests";

            _quantity = new Label();
            _quantity.Font = Appearances.SongStd.Regular(30);
            _quantity.ForeColor = new Color(189, 189, 190);
            _quantity.TextAlign = Alignment.MiddleRight;
            _quantity.Anchor = AnchorStyle.Bottom | AnchorStyle.Left | AnchorStyle.Right;
            _quantity.Size = new Size(100, 35);
            // The x offset is computed from the name label's width, not this label's: x = 350 -
            // 250 / 2 = 225, y = 35 + 350 - 315 = 70.
            _quantity.Position = new Point(Size.Width - _name.Size.Width / 2, _quantity.Size.Height + Size.Height - 315);
            _quantity.Text = "x0";

            base.Transform = base.Transform.RotateZ(MathHelper.Rad180Degrees);
            // Subscribes Update to the start of each game frame; Update has no body.
            BattleEvent.GameFrameStarted(Update);

            base.Children.Add(_name, _quantity);
        }

        protected override void OnMouseEnter()
        {
            if (_quantity_value > 0)
            {
                SetTint(Color.DarkOrange);
            }
            base.OnMouseEnter();
        }

        protected override void OnMouseLeave()
        {
            if (_quantity_value > 0)
            {
                SetTint(Color.White);
            }
            base.OnMouseLeave();
        }

        private void SetTint(Color tint)
        {
            // Only the number of parts on mesh 0 is used: every index from 0 up to that count gets
            // the same tint.
            var model_parts = MeshHelper.GetParts(Model, 0).ToList();
            for (int i = 0; i < model_parts.Count; i++)
            {
                Model.SetTint(0, i, tint.Value);
            }
        }

        public void SetQuantity(int quantity)
        {
            _quantity_value = quantity;
            _quantity.Text = "x" + quantity.ToString();
            if (quantity > 0)
            {
                SetTint(Color.White);
            }
            else
            {
                SetTint(new Color(50, 50, 50));
            }
        }

        private void Update(float time)
        {

        }
    }
}
