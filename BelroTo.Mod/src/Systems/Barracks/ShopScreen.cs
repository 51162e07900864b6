/*
 * Builds the barracks shop: a browse pane with category radio filters, an item grid and an
 * attributes panel, next to a details pane with a single buy or sell button. ShopScreen hands its
 * ShopModel to the browse pane, which passes it on to the filter (for the currency display) and
 * the grid. Checking a filter replaces the grid's item collection. Selecting a grid item raises
 * ShowDetails, and ShopScreen then points the details pane at that item. The details pane's Buy
 * and Sell events go back through ShopScreen to ShopModel.BuyItem and SellItem. While the model
 * reports that it is updating, the details pane is disabled.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using BelroTo.Mod.Gui1;
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using static BelroTo.Mod.Gui1.Appearances;

namespace BelroTo.Mod.Systems.Barracks
{
    internal class ShopScreen : Panel
    {
        /// <summary>
        /// FilterControl.SetFilters turns each value into a list of radio options: All gives eight,
        /// Gear five, MeleeWeapons two and RangedWeapons one.
        /// </summary>
        public enum ShopFilterCatagory
        {
            All,
            Gear,
            MeleeWeapons,
            RangedWeapons
        }
        private readonly BrowseControl _browse;
        private ShopModel _dataSource;
        private readonly DetailsControl _details;

        public ShopScreen()
        {
            _browse = new BrowseControl { Dock = DockStyle.Left };
            _browse.ShowDetails += ShowDetails;

            _details = new DetailsControl { Visible = false, Dock = DockStyle.Fill };
            _details.Buy += BuyItem;
            _details.Sell += SellItem;

            Children.Add(_browse, _details);
        }

        public ShopModel DataSource
        {
            get => _dataSource;
            set
            {
                if (ReferenceEquals(_dataSource, value))
                {
                    return;
                }

                var before = _dataSource;
                _dataSource = value;
                OnDataSourceChanged(before);
            }
        }

        /// <summary>
        /// Each time visibility changes, the filter set is rebuilt from BarracksSystem.ShopFilter,
        /// and time spent is tracked once the screen becomes hidden.
        /// </summary>
        protected override void OnVisibleChanged(bool causedByParent)
        {
            _browse.SwitchFilter(BarracksSystem.ShopFilter);
            base.OnVisibleChanged(causedByParent);
            if (!Visible)
                BelroTo.ClientStatistics?.TrackSpentTime(null, "BarracksShop");
        }

        /// <summary>
        /// The browse pane receives the new model even when it is null. The UpdatingChanged handler
        /// is moved from the old model to the new one, so only the current model can enable or
        /// disable the details pane.
        /// </summary>
        private void OnDataSourceChanged(ShopModel before)
        {
            _browse.DataSource = DataSource;

            if (before != null)
            {
                before.UpdatingChanged -= DataSourceUpdatingChanged;
            }

            if (DataSource == null)
            {
                return;
            }

            DataSource.UpdatingChanged += DataSourceUpdatingChanged;
        }

        private void DataSourceUpdatingChanged(object sender, bool e)
        {
            // e is true while the model is updating, which disables the details pane so no buy or
            // sell can start in the middle of an update.
            _details.Enabled = !e;
        }

        private void ShowDetails(object sender, ShopModel.ItemModel e)
        {
            // A null item, which comes from clearing the selection, hides the details pane through
            // its DataSource setter.
            _details.DataSource = e;
        }

        private void BuyItem(object sender, ShopModel.ItemModel e)
        {
            DataSource.BuyItem(e);
        }

        private void SellItem(object sender, ShopModel.ItemModel e)
        {
            DataSource.SellItem(e);
        }

        /// <summary>
        /// The grid is rebuilt only when Items is replaced. No collection-change handler is
        /// attached, so adding to the current collection draws nothing new.
        /// </summary>
        class BrowseItemsControl : FlowLayoutPanel
        {
            private ObservableCollection<ShopModel.ItemModel> _items;
            private ShopModel.ItemModel _selectedItem;
            private readonly List<SelectableModelBoxControl> _shopItems = new List<SelectableModelBoxControl>();

            public ShopModel.ItemModel SelectedItem
            {
                get => _selectedItem;
                set
                {
                    if (ReferenceEquals(_selectedItem, value))
                    {
                        return;
                    }

                    _selectedItem = value;
                     OnSelectedChanged();
                }
            }

            public ObservableCollection<ShopModel.ItemModel> Items
            {
                // The field is assigned before OnItemsChanged runs, so DrawItems reads back this
                // same empty collection instead of recursing into the getter.
                get
                {
                    if (_items != null)
                    {
                        return _items;
                    }

                    _items = new ObservableCollection<ShopModel.ItemModel>();
                    OnItemsChanged(null);
                    return _items;
                }
                set
                {
                    if (ReferenceEquals(_items, value))
                    {
                        return;
                    }

                    var before = _items;
                    _items = value;
                    OnItemsChanged(before);
                }
            }

            /// <summary>
            /// Empties the grid but keeps _items. The next Items assignment draws the new items.
            /// </summary>
            public void ClearItems()
            {
                Children.Clear();
                _shopItems.Clear();
            }

            private void DrawItems()
            {
                // Boxes are laid out from cheapest to most expensive. Size is set before Item, so
                // each price label is sized against the 106-pixel box.
                foreach (var item in Items.OrderBy(i => i.Cost))
                {

                    var modelBox = new SelectableModelBoxControl
                    {
                        Size = new Size(106, 106),
                        Item = item
                    };
                    // Subscribed after the box's constructor added its own toggle, so
                    // OnItemClicked sees Selected already flipped.
                    modelBox.MouseClick += OnItemClicked;

                    _shopItems.Add(modelBox);
                    Children.Add(modelBox);
                }
            }

            /// <summary>
            /// Keeps at most one box selected. Example: A is selected and B is clicked. B toggles
            /// on, the loop turns A off, and SelectedItem becomes B's item. Clicking B again
            /// toggles it off, and SelectedItem becomes null.
            /// </summary>
            private void OnItemClicked(Control sender, ControlMouseEventArgs e)
            {
                foreach (var control in _shopItems.Where(i => i.Selected))
                {
                    if (!ReferenceEquals(control, sender))
                    {
                        control.Selected = false;
                    }
                }

                SelectedItem = sender.Selected ? ((SelectableModelBoxControl)sender).Item : null;
            }

            private void OnItemsChanged(ObservableCollection<ShopModel.ItemModel> before)
            {
                Children.Clear();
                _shopItems.Clear();
                DrawItems();
            }
        }

        private class DetailsControl : Panel
        {
            private Button _action;
            private FlowLayoutPanel _buttons;
            private ShopModel.ItemModel _dataSource;
            private ModelBox _model;

            public DetailsControl()
            {
                Init();
            }

            public ShopModel.ItemModel DataSource
            {
                get => _dataSource;
                set
                {
                    if (ReferenceEquals(_dataSource, value))
                    {
                        return;
                    }

                    var before = _dataSource;
                    _dataSource = value;
                    OnDataSourceChanged(before);
                }
            }

            public event EventHandler<ShopModel.ItemModel> Buy;

            public event EventHandler<ShopModel.ItemModel> Sell;

            /// <summary>
            /// Like the grid boxes, it detaches from the old item before attaching to the new one.
            /// A null item hides the pane. Otherwise the handler is called once by hand so the
            /// model and button show the item at once, without waiting for its first
            /// PropertyChanged.
            /// </summary>
            protected virtual void OnDataSourceChanged(ShopModel.ItemModel before)
            {
                if (before != null)
                {
                    before.PropertyChanged -= DataSourcePropertyChanged;
                }

                if (DataSource == null)
                {
                    Visible = false;
                    return;
                }

                DataSource.PropertyChanged += DataSourcePropertyChanged;
                DataSourcePropertyChanged(this, null);
                Visible = true;
            }

            /// <summary>
            /// Every property change rebuilds the model and the button, whatever property changed.
            /// Owned items show the sell value and are enabled by CanSell. Other items show the
            /// cost and are enabled by CanBuy.
            /// </summary>
            private void DataSourcePropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                _model.Model = DataSource.MasterDataItem.Blueprint.CreateModel();

                if (DataSource.Owned)
                {
                    _action.Text = $"SELL ({DataSource.Value}c)";
                    _action.Enabled = DataSource.CanSell;
                }
                else
                {
                    _action.Text = $"BUY ({DataSource.Cost}c)";
                    _action.Enabled = DataSource.CanBuy;
                }
            }

            private void Init()
            {
                Size = new Size(100, 100);

                _model = new ModelBox
                {
                    Dock = DockStyle.Fill,
                    Margin = new Padding(0, 0, 0, HudButtonSmall.Control.Default.Height),
                    RotateX = true
                };
                Children.Add(_model);

                _buttons = new FlowLayoutPanel
                {
                    FlowDirection = FlowDirection.RightToLeft,
                    Size = new Size(100, HudButtonSmall.Control.Default.Height),
                    Anchor = AnchorStyle.Bottom | AnchorStyle.Left | AnchorStyle.Right
                };
                Children.Add(_buttons, Alignment.Bottom);

                _action = new Button(HudButtonSmall) { Text = "" };
                _action.Click += ActionClick;
                _buttons.Children.Add(_action);
            }

            /// <summary>
            /// The event is picked by checking CanBuy first and then CanSell, not by Owned. If
            /// neither flag is set, the click does nothing.
            /// </summary>
            private void ActionClick(Control sender)
            {
                if (DataSource == null)
                {
                    return;
                }

                if (DataSource.CanBuy)
                {
                    Buy?.Invoke(this, DataSource);
                }
                else if (DataSource.CanSell)
                {
                    Sell?.Invoke(this, DataSource);
                }
            }
        }

        private class BrowseControl : Control
        {
            private ShopModel _dataSource;
            private ItemAttributesAltControl _details;
            private FilterControl _filter;
            private BrowseItemsControl _items;

            public BrowseControl()
            {
                Size = new Size(720, 550);
                ControlStyle = WindowThinBorderWithBar;
                Init_Layout();
            }

            /// <summary>
            /// The order matters. The radio options are rebuilt for the category, the grid is
            /// emptied, and then a default option is chosen, which fills the grid again.
            /// </summary>
            public void SwitchFilter(ShopFilterCatagory catagory)
            {
                _filter.SetFilters(catagory);
                _items.ClearItems();
                ChooseDefaultFilter();
            }

            /// <summary>
            /// Checks the first option, in list order, that has at least one matching item.
            /// Example: for Gear with no BodyMail items but some BodyTop items, BodyTop is checked.
            /// OnCheckedChanged is then called directly so FilterChanged fills the grid for that
            /// option. If no option matches, or there is no model, the grid stays empty.
            /// </summary>
            private void ChooseDefaultFilter()
            {
                if (DataSource == null)
                    return;

                for (var index = 0; index < _filter.Options.Count; index++)
                {
                    var option = (FilterOptions)_filter.Options[index].Tag;
                    var orderedDisplayItems = new ObservableCollection<ShopModel.ItemModel>(DataSource.Items.Where(item => item.MasterDataItem.Type == option.GetBlueprintType()));

                    if (orderedDisplayItems.Count > 0)
                    {
                        _filter.Options[index].Checked = true;
                        _filter.OnCheckedChanged(_filter.Options[index]);
                        break;
                    }
                }
            }

            public ShopModel DataSource
            {
                get => _dataSource;
                set
                {
                    if (ReferenceEquals(_dataSource, value))
                    {
                        return;
                    }

                    var before = _dataSource;
                    _dataSource = value;
                    OnDataSourceChanged(before);
                }
            }

            private void Init_Layout()
            {
                var header = new Label(WindowHeader)
                {
                    Text = "SHOP",
                    Dock = DockStyle.Top
                };

                _filter = new FilterControl
                {
                    Appearance = WindowSidePanelTop,
                    Dock = DockStyle.Top,
                    Size = new Size(720, 165),
                    Padding = new Padding(30, 15, 30, 15)
                };
                _filter.FilterChanged += FilterChanged;

                _details = new ItemAttributesAltControl()
                {
                    Dock = DockStyle.Bottom,
                    Size = new Size(720, 160),
                    Margin = new Padding(30, 0, 30, 30)
                };

                _items = new BrowseItemsControl
                {
                    Dock = DockStyle.Fill,
                    Margin = new Padding(30, -8, 30, 0)
                };
                _items.SelectedChanged += ItemsSelectionChanged;

                Children.Add(header, _filter, _details, _items);
            }

            public event EventHandler<ShopModel.ItemModel> ShowDetails;

            /// <summary>
            /// A null model leaves the grid with an empty collection.
            /// </summary>
            private void OnDataSourceChanged(ShopModel before)
            {
                // The filter gets the same model so its currency label can bind to the character's
                // points.
                _items.Items = DataSource?.Items ?? new ObservableCollection<ShopModel.ItemModel>();
                _filter.DataSource = DataSource;
            }

            /// <summary>
            /// Each change builds a new collection of items whose blueprint type matches the
            /// option. Assigning it goes through the grid's Items setter, which redraws every box.
            /// </summary>
            private void FilterChanged(object sender, FilterOptions selection)
            {
                if (DataSource == null)
                    return;

                _items.Items = new ObservableCollection<ShopModel.ItemModel>(DataSource.Items.Where(i => i.MasterDataItem.Type == selection.GetBlueprintType()));
            }

            /// <summary>
            /// A cleared selection passes null both to the attributes panel and, through
            /// ShowDetails, to the details pane.
            /// </summary>
            private void ItemsSelectionChanged(Control sender)
            {
                _details.DataSource = _items.SelectedItem?.MasterDataItem;
                ShowDetails?.Invoke(this, _items.SelectedItem);
            }
        }

        private class FilterControl : Panel
        {
            private ShopModel _dataSource;
            private CurrencyLabel _currency;
            public FlowLayoutPanel _filterOptions = null;
            private ShopFilterCatagory _currentCatagory;
            public List<global::BelroTo.Sdk.Gui.RadioBox> Options = new List<global::BelroTo.Sdk.Gui.RadioBox>();
            /// <summary>
            /// Options are built for All before the currency label is created, so a new filter
            /// starts with all eight options.
            /// </summary>
            public FilterControl()
            {
                Size = new Size(100, 100);
                SetFilters(ShopFilterCatagory.All);
                DrawCurrency();
            }

            public ShopModel DataSource
            {
                get => _dataSource;
                set
                {
                    if (ReferenceEquals(_dataSource, value))
                    {
                        return;
                    }

                    var before = _dataSource;
                    _dataSource = value;
                    OnDataSourceChanged(before);
                }
            }

            /// <summary>
            /// A category value outside the four cases leaves the list empty, so no radio options
            /// are drawn.
            /// </summary>
            public void SetFilters(ShopFilterCatagory catagory)
            {
                List<FilterOptions> options = new List<FilterOptions>();
                _currentCatagory = catagory;
                switch (catagory)
                {
                    case ShopFilterCatagory.All:
                        options = new List<FilterOptions>()
                        {
                            FilterOptions.BodyMail,
                            FilterOptions.BodyTop,
                            FilterOptions.Gloves,
                            FilterOptions.HeadArmor,
                            FilterOptions.LegArmor,
                            FilterOptions.MeleeWeapon,
                            FilterOptions.Shield,
                            FilterOptions.RangedWeapon
                        };
                        break;
                    case ShopFilterCatagory.Gear:
                        options = new List<FilterOptions>()
                        {
                            FilterOptions.BodyMail,
                            FilterOptions.BodyTop,
                            FilterOptions.Gloves,
                            FilterOptions.HeadArmor,
                            FilterOptions.LegArmor
                        };
                        break;
                    case ShopFilterCatagory.MeleeWeapons:
                        options = new List<FilterOptions>()
                        {
                            FilterOptions.MeleeWeapon,
                            FilterOptions.Shield
                        };
                        break;
                    case ShopFilterCatagory.RangedWeapons:
                        options = new List<FilterOptions>() { FilterOptions.RangedWeapon };
                        break;
                }

                DrawOptions(options);
            }

            /// <summary>
            /// Moves the currency label's binding from the old character's points to the new one's.
            /// A null model leaves it unbound.
            /// </summary>
            private void OnDataSourceChanged(ShopModel before)
            {
                if (before != null)
                {
                    _currency.DataBinding.Remove(before.Character.Points);
                }

                if (DataSource == null)
                {
                    return;
                }

                _currency.DataBinding.Add(DataSource.Character.Points);
            }

            /// <summary>
            /// Clears the previous option panel's children and the Options list, then builds a new
            /// panel. Each option becomes a radio box in the shared "filters" group, labelled with
            /// its blueprint type's name and tagged with the FilterOptions value that
            /// OnCheckedChanged and ChooseDefaultFilter read back.
            /// </summary>
            private void DrawOptions(List<FilterOptions> options)
            {
                if (_filterOptions != null)
                {
                    _filterOptions.Children.Clear();
                }
                if (Options != null)
                {
                    Options.Clear();
                }
                _filterOptions = new FlowLayoutPanel();
                _filterOptions.Dock = DockStyle.Fill;
                foreach (var p in options)
                {
                    var label = new RadioBox(Appearances.CheckBox)
                    {
                        Size = new Size(200, 25),
                        Group = "filters",
                        Text = p.GetBlueprintType().GetName(true),
                        Tag = p
                    };

                    label.CheckedChanged += OnCheckedChanged;
                    Options.Add(label);
                    _filterOptions.Children.Add(label);
                }
                base.Children.Add(_filterOptions);
            }

            private void DrawCurrency()
            {
                _currency = new CurrencyLabel
                {
                    Size = new Size(100, 30),
                    IconAlign = Alignment.Right,
                    TextAlign = Alignment.MiddleRight,
                    LargeIcon = true,
                    Anchor = AnchorStyle.Bottom | AnchorStyle.Right,
                    Font = SongStd.Bold(30),
                    ForeColor = Color.White.Alpha(224),
                    Padding = new Padding(0, 0, 0, 4)
                };
                // Binds the label's Value to the Currency of whichever PointsModel
                // OnDataSourceChanged adds later.
                _currency.DataBinding.Add((CharactersModel.PointsModel e) => e.Currency, c => c.Value);
                base.Children.Add(_currency, Alignment.BottomRight);
            }

            public event EventHandler<FilterOptions> FilterChanged;

            /// <summary>
            /// Public so ChooseDefaultFilter can call it directly. Only a box that is now checked
            /// raises FilterChanged, so unchecking the previous box does not refresh the grid.
            /// </summary>
            public void OnCheckedChanged(Control sender)
            {
                if (!((RadioBox)sender).Checked) return;
                var option = (FilterOptions)sender.Tag;
                FilterChanged?.Invoke(this, option);
            }
        }
    }

    internal static class FilterOptionsExtensions
    {
        /// <summary>
        /// BodyClothing and BodyPadded are mapped here but do not appear in any list built by
        /// SetFilters.
        /// </summary>
        private static readonly Dictionary<FilterOptions, ItemBlueprintType> _optionToBlueprintType = new Dictionary<FilterOptions, ItemBlueprintType>
        {
            { FilterOptions.Gloves, ItemBlueprintType.Glove },
            { FilterOptions.HeadArmor, ItemBlueprintType.Head },
            { FilterOptions.LegArmor, ItemBlueprintType.Leg },
            { FilterOptions.BodyClothing, ItemBlueprintType.BodyClothing },
            { FilterOptions.BodyPadded, ItemBlueprintType.BodyPadded },
            { FilterOptions.BodyMail, ItemBlueprintType.BodyMail },
            { FilterOptions.BodyTop, ItemBlueprintType.BodyTop },
            { FilterOptions.MeleeWeapon, ItemBlueprintType.MeleeWeapon },
            { FilterOptions.RangedWeapon, ItemBlueprintType.RangedWeapon },
            { FilterOptions.Shield, ItemBlueprintType.Shield }
        };

        /// <summary>
        /// Uses the dictionary indexer, so an option missing from the map throws
        /// KeyNotFoundException.
        /// </summary>
        public static ItemBlueprintType GetBlueprintType(this FilterOptions option) => _optionToBlueprintType[option];
    }
}
