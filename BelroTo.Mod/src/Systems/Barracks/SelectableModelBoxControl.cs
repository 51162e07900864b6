/*
 * Shows one shop item as a bordered, clickable 3D model with its cost in the bottom-right corner.
 * Setting Item moves the data binding from the old item to the new one, rebuilds the price label
 * and raises ItemChanged. The binding added in the constructor redraws the model through DrawModel
 * whenever the item's Owned value changes, tinting owned items green. A click only flips the
 * control's own Selected flag, so any single-selection rule is left to the container.
 */
using System.Linq.Expressions;
using BelroTo.Mod.Gui1;
using BelroTo.Sdk;
using BelroTo.Sdk.Data;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using static BelroTo.Mod.Gui1.Appearances;

namespace BelroTo.Mod.Systems.Barracks
{
    public class SelectableModelBoxControl : ModelBox
    {
        /// <summary>
        /// Shared by every instance: a faint white border normally, a faint fill when highlighted,
        /// and a dim yellow border and fill when selected.
        /// </summary>
        private static readonly Appearance _appearance = new Appearance
        {
            Control =
                new StyleCollection
                {
                    Default =
                        new Style
                        {
                            Skin = Skin.CreateSimpleBorder(1, Colors.White.Alpha(64))
                        },
                    Highlight =
                        new Style
                        {
                            Skin = Skin.CreateSimpleBorder(1, Colors.White.Alpha(64), Colors.White.Alpha(32))
                        },
                    Selected =
                        new Style
                        {
                            Skin = Skin.CreateSimpleBorder(1, Colors.DimYellow, Colors.DimYellow.Alpha(32))
                        }
                }
        };
        private ShopModel.ItemModel _item;
        private Label _price;
        private TypedBindingCollection<SelectableModelBoxControl> _typedDataBinding;

        public SelectableModelBoxControl()
            : base(_appearance)
        {
            MouseClick += OnMouseClick;
            Margin = new Padding(1);
            // Source selector reads ItemModel.Owned, target is Model, and the converter casts the
            // value to bool and hands it to DrawModel.
            DataBinding.Add(
                (ShopModel.ItemModel i) => i.Owned,
                t => t.Model,
                input => DrawModel((bool)input));
        }

        /// <summary>
        /// Built on first access, which the constructor triggers, by wrapping the base binding
        /// collection in a typed view.
        /// </summary>
        public TypedBindingCollection<SelectableModelBoxControl> DataBinding => _typedDataBinding ?? (_typedDataBinding = new TypedBindingCollection<SelectableModelBoxControl>(base.DataBinding));

        internal ShopModel.ItemModel Item
        {
            get => _item;
            set
            {
                // Assigning the same instance again keeps the existing binding and price label.
                if (ReferenceEquals(_item, value))
                {
                    return;
                }

                var before = _item;
                _item = value;
                OnItemChanged(before);
            }
        }

        private Model DrawModel(bool owned)
        {
            if (!owned)
            {
                return Item.MasterDataItem.Blueprint.CreateModel();
            }

            return Item.MasterDataItem.Blueprint.CreateModel(Color.ForestGreen);

        }

        public event ControlEventHandler ItemChanged;

        private static void OnMouseClick(Control sender, ControlMouseEventArgs e)
        {
            sender.Selected = !sender.Selected;
        }

        /// <summary>
        /// The old item is unbound before the new one is bound, so the control follows only one
        /// item at a time. Clearing Children discards the previous price label. The label is sized
        /// from the current Size, one fifth per side: a 106x106 box gives a 21.2x21.2 label, so
        /// Size must be set before Item.
        /// </summary>
        private void OnItemChanged(ShopModel.ItemModel before)
        {
            DataBinding.Remove(before);
            DataBinding.Add(_item);
            Children.Clear();
            _price = new Label
            {

                Text = Item.Cost.ToString(),
                Font = SongStd.Regular(20),
                Size = new Size(Size.Width / 5f, Size.Height / 5f),
                Anchor = AnchorStyle.Top | AnchorStyle.Right,
                ForeColor = Color.Gold,

            };
            Children.Add(_price, Alignment.BottomRight);
            ItemChanged?.Invoke(this);
        }
    }
}
