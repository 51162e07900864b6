/*
 * Builds a gear screen from three side-by-side parts that all read from one ItemsModel: a slot
 * panel over a character image, an inventory list grouped by item type, and a details panel for
 * one chosen item. Setting GearScreen.DataSource passes the model to the list and the details
 * panel, and passes its Equipment model to the slot panel. Clicking a slot shows that slot's item
 * in the details panel and narrows the list to the slot's item types. Clicking a list row shows
 * that item in the details panel instead. The details panel's buttons only raise events, and
 * GearScreen turns those into Equip, Unequip or Drop calls on the model; inventory changes redraw
 * the list and can clear the details panel.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Reflection;
using System.Text.RegularExpressions;
using ICSharpCode.SharpZipLib;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BelroTo.Common;
using BelroTo.Common.Battlegrounds;
using BelroTo.Mod.Gui1;
using BelroTo.Mod.Systems;
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Systems.Barracks
{
    class GearScreen : Panel
    {
        /// <summary>
        /// The one model shared by all three child panels. Assign it only through DataSource so
        /// that event subscriptions move with it.
        /// </summary>
        ItemsModel _dataSource;
        InventoryListControl _inventory;
        EquipmentControl _equipment;
        ItemDetailsControl _itemDetails;

        public GearScreen()
        {
            // The slot panel reports a nullable slot: a value when a slot becomes selected, and
            // null when the selected slot is clicked again.
            _equipment = new EquipmentControl
            {
                Dock = DockStyle.Left
            };
            _equipment.SlotSelected += EquipmentSlotSelected;

            _inventory = new InventoryListControl
            {
                Size = new Size(400, 100),
                Margin = new Padding(25, 0, 0, 0),
                Dock = DockStyle.Left
            };
            _inventory.ItemSelected += InventoryItemSelected;

            // Starts hidden. ItemDetailsControl shows itself when Item is set to a non-null value
            // and hides again when Item goes back to null.
            _itemDetails = new ItemDetailsControl
            {
                Visible = false,
                Dock = DockStyle.Fill
            };
            // These three events carry the item shown in the details panel. The handlers below
            // apply the change to DataSource.
            _itemDetails.Equipped += ItemEquipped;
            _itemDetails.Unequipped += ItemUnequipped;
            _itemDetails.Dropped += ItemDropped;

            Children.Add(_equipment, _inventory, _itemDetails);
        }

        /// <summary>
        /// Assigning the same instance again does nothing, so subscriptions are never added twice.
        /// Otherwise the old model goes to OnDataSourceChanged so its events can be unhooked.
        /// </summary>
        public ItemsModel DataSource
        {
            get => _dataSource;
            set
            {
                if (_dataSource == value)
                {
                    return;
                }
                var before = _dataSource;
                _dataSource = value;
                OnDataSourceChanged(before);
            }
        }

        /// <summary>
        /// Setting DataSource to null only unhooks the old inventory and returns, so the child
        /// panels keep pointing at the previous model.
        /// </summary>
        protected virtual void OnDataSourceChanged(ItemsModel before)
        {
            // Manage events on any objects we need to observe.
            if (before != null)
            {
                before.Inventory.CollectionChanged -= InventoryCollectionChanged;
            }

            if (DataSource == null)
            {
                return;
            }

            DataSource.Inventory.CollectionChanged += InventoryCollectionChanged;

            // Each child's own DataSource setter also ignores the same instance, so pushing an
            // unchanged model down does nothing.
            _inventory.DataSource = DataSource;
            _itemDetails.DataSource = DataSource;
            _equipment.DataSource = DataSource.Equipment;
        }

        void InventoryCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Needs DataSource to be set, because the slot's item is read straight from
        /// DataSource.Equipment. An empty slot gives a null item, which hides the details panel.
        /// Setting Filter makes the list redraw with only the types from GetTypes; a null slot
        /// clears both the details and the filter.
        /// </summary>
        void EquipmentSlotSelected(object sender, EquipmentSlot? e)
        {
            if (e.HasValue)
            {
                var item = DataSource.Equipment[e.Value].Item;
                _itemDetails.Item = item;
                _inventory.Filter = e.Value.GetTypes();
            }
            else
            {
                _itemDetails.Item = null;
                _inventory.Filter = null;
            }
        }

        /// <summary>
        /// Only forwards to the model. The button visibility in the details panel follows the
        /// item's IsEquipped and IsCrafted through the bindings made in ItemDetailsControl.Init.
        /// </summary>
        void ItemEquipped(object sender, ItemsModel.ItemModel e)
        {
            DataSource.Equip(e);
        }

        void ItemUnequipped(object sender, ItemsModel.ItemModel e)
        {
            DataSource.Unequip(e);
        }

        void ItemDropped(object sender, ItemsModel.ItemModel e)
        {
            DataSource.Drop(e);
        }

        /// <summary>
        /// e is null when the clicked row was toggled off, and that hides the details panel.
        /// </summary>
        void InventoryItemSelected(object sender, ItemsModel.ItemModel e)
        {
            _itemDetails.Item = e;
        }

        /// <summary>
        /// Left-hand panel that draws a character image scaled to fit and places nine slot controls
        /// around it. Clicking a slot toggles its selection and raises SlotSelected.
        /// </summary>
        class EquipmentControl : Panel
        {
            /// <summary>
            /// Slot edge length before scaling. EquipmentSlotControl uses it for its own size, and
            /// Draw_RepositionSlots multiplies it by ScaleFactor.
            /// </summary>
            public const float SLOT_SIZE = 78;
            public const float SLOT_SMALL_SIZE = 25;
            public const float MARGIN_SLOT = 11;
            public const float MARGIN_GROUP = 57;

            ItemsModel.EquipmentModel _dataSource;
            /// <summary>
            /// Loaded on the first draw and then kept. Its pixel size sets both the aspect ratio of
            /// the drawn image and the image-space offsets used to place the slots.
            /// </summary>
            Material _materialCharBackground;
            Vector2Int _materialCharBackgroundSize;
            EquipmentSlotControl _slotHead;
            EquipmentSlotControl _slotBodyClothing;
            EquipmentSlotControl _slotBodyPadded;
            EquipmentSlotControl _slotBodyMail;
            EquipmentSlotControl _slotBodyTop;
            EquipmentSlotControl _slotGloves;
            EquipmentSlotControl _slotLegs;
            EquipmentSlotControl _slotWeapon;
            EquipmentSlotControl _slotShield;
            /// <summary>
            /// The slot selected at the moment, or null. SelectSlot compares against it to tell a
            /// first click from a second click that deselects.
            /// </summary>
            EquipmentSlot? _selected;

            public EquipmentControl()
            {
                Init();
            }

            public event EventHandler<EquipmentSlot?> SlotSelected;

            public ItemsModel.EquipmentModel DataSource
            {
                get => _dataSource;
                set
                {
                    if (_dataSource == value)
                    {
                        return;
                    }
                    var before = _dataSource;
                    _dataSource = value;
                    OnDataSourceChanged(before);
                }
            }

            /// <summary>
            /// Gives the panel a fixed 500 by 569 size with a title. It then makes one slot control
            /// for each slot kind; the Melee slot is held in _slotWeapon. Each control's click
            /// passes its own slot to SelectSlot.
            /// </summary>
            void Init()
            {
                Size = new Size(500, 569);
                ControlStyle = Appearances.WindowThinBorderWithBar;

                var title = new Label(Appearances.WindowHeader)
                {
                    Text = "GEAR",
                    Dock = DockStyle.Top
                };
                Children.Add(title);

                _slotHead = new EquipmentSlotControl(EquipmentSlot.Head);
                _slotHead.Click += _ => SelectSlot(EquipmentSlot.Head);
                _slotBodyClothing = new EquipmentSlotControl(EquipmentSlot.BodyClothing);
                _slotBodyClothing.Click += _ => SelectSlot(EquipmentSlot.BodyClothing);
                _slotBodyPadded = new EquipmentSlotControl(EquipmentSlot.BodyPadded);
                _slotBodyPadded.Click += _ => SelectSlot(EquipmentSlot.BodyPadded);
                _slotBodyMail = new EquipmentSlotControl(EquipmentSlot.BodyMail);
                _slotBodyMail.Click += _ => SelectSlot(EquipmentSlot.BodyMail);
                _slotBodyTop = new EquipmentSlotControl(EquipmentSlot.BodyTop);
                _slotBodyTop.Click += _ => SelectSlot(EquipmentSlot.BodyTop);
                _slotGloves = new EquipmentSlotControl(EquipmentSlot.Gloves);
                _slotGloves.Click += _ => SelectSlot(EquipmentSlot.Gloves);
                _slotLegs = new EquipmentSlotControl(EquipmentSlot.Legs);
                _slotLegs.Click += _ => SelectSlot(EquipmentSlot.Legs);
                _slotWeapon = new EquipmentSlotControl(EquipmentSlot.Melee);
                _slotWeapon.Click += _ => SelectSlot(EquipmentSlot.Melee);
                _slotShield = new EquipmentSlotControl(EquipmentSlot.Shield);
                _slotShield.Click += _ => SelectSlot(EquipmentSlot.Shield);

                Children.Add(
                    _slotHead,
                    _slotBodyClothing,
                    _slotBodyPadded,
                    _slotBodyMail,
                    _slotBodyTop,
                    _slotGloves,
                    _slotLegs,
                    _slotWeapon,
                    _slotShield
                );
            }

            /// <summary>
            /// The panel is drawn when it is created and again on every update. That way the image
            /// and slot positions follow changes to the size and ScaleFactor.
            /// </summary>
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

            /// <summary>
            /// The background must be drawn first, because the slot layout depends on the height
            /// the image was actually drawn at.
            /// </summary>
            void Draw()
            {
                var backgroundHeight = Draw_Background();
                Draw_RepositionSlots(backgroundHeight);
            }

            float Draw_Background()
            {
                if (_materialCharBackground == null)
                {
                    _materialCharBackground = Assets.Get<Material>("/mod/ui/elements/gear/char");

                    // If the material has no texture, a fixed 566 by 876 size is used for the
                    // aspect and offset math.
                    if (_materialCharBackground.TextureCount > 0)
                    {
                        _materialCharBackgroundSize = _materialCharBackground.GetTexture(0).Size;
                    }
                    else
                    {
                        _materialCharBackgroundSize = new Vector2Int(566, 876);
                    }
                }

                // The fitting area is DisplayRect inset by 30 on every side, with the header
                // height also taken off the bottom.
                var position = DisplayRect;

                position.X += 30;
                position.Width -= 60;
                position.Y += 30;
                position.Height -= 60;
                position.Height -= Appearances.WindowHeader.Control.Default.Height;

                // Shrinks the image to fit, keeping its aspect: first to the height, then to the
                // width if it is still too wide. It never grows. For example, 566x876 into a
                // 400x600 area gives width 566 - 276*566/876 ≈ 387.7 and height 600. That is
                // within 400, so the width step is skipped.
                float width = _materialCharBackgroundSize.X;
                float height = _materialCharBackgroundSize.Y;
                if (height > position.Height)
                {
                    width -= (height - position.Height) * width / height;
                    height = position.Height;
                }

                if (width > position.Width)
                {
                    height -= (width - position.Width) * height / width;
                    width = position.Width;
                }

                // Adds the image part centred in the fitting area at the size just computed.
                ContentContainer.AddPart(_materialCharBackground, Color.White,
                    position.X + (position.Width - width) / 2,
                    position.Y + (position.Height - height) / 2,
                    width,
                    height
                );

                // Only the drawn height is returned. The slot code gets the scale from this height
                // divided by the image's own height.
                return height;
            }

            /// <summary>
            /// column1x centres a single slot, while column0x and column2x centre a pair of slots
            /// with slotGap between them. With width 500 and a scale of 1 this gives column1x 211,
            /// column0x (500-156-10)/2 = 167 and column2x 255. These columns come from the width
            /// alone, not from DisplayRect.X.
            /// </summary>
            void Draw_RepositionSlots(float height)
            {
                var slotSize = SLOT_SIZE * ScaleFactor;
                var groupGap = 30 * ScaleFactor;
                var slotGap = 10 * ScaleFactor;
                var column1x = (DisplayRect.Width - slotSize) / 2;
                var column0x = (DisplayRect.Width - (slotSize * 2) - slotGap) / 2;
                var column2x = column0x + slotSize + slotGap;

                // ratio turns the 400, 480 and 180 image-row offsets into drawn units. For
                // example, a drawn height of 600 over 876 gives about 0.685, so gridBodyTop is
                // about 274.
                var ratio = height / _materialCharBackgroundSize.Y;
                var gridBodyTop = 400 * ratio;
                var gridBodyBottom = 480 * ratio;
                var gridFeetY = 180 * ratio;

                // y1 is where the drawn height starts when centred inside DisplayRect, and y2 is
                // where it ends.
                var y1 = DisplayRect.Y + (DisplayRect.Height - height) / 2;
                var y2 = y1 + height;

                // Head sits flush against y2. The four body slots form a 2x2 grid: Mail and Top at
                // gridBodyTop, and Clothing and Padded one slot plus a gap further on. Legs sit
                // 180 image rows from y1.
                _slotHead.Position = new Point(column1x, y2 - slotSize);
                _slotBodyClothing.Position = new Point(column0x, (y1 + gridBodyTop + slotSize) + slotGap);
                _slotBodyPadded.Position = new Point(column2x, (y1 + gridBodyTop + slotSize) + slotGap);
                _slotBodyMail.Position = new Point(column0x, y1 + gridBodyTop);
                _slotBodyTop.Position = new Point(column2x, y1 + gridBodyTop);
                _slotLegs.Position = new Point(column1x, y1 + gridFeetY);
                // Gloves go at the left edge of DisplayRect. Weapon and shield are stacked in a
                // right-hand column measured from DisplayRect rather than from the image.
                _slotGloves.Position = new Point(DisplayRect.X + groupGap, y1 + gridBodyBottom);
                _slotWeapon.Position = new Point(DisplayRect.X2 - groupGap - slotSize, DisplayRect.Y + groupGap + slotSize + slotGap);
                _slotShield.Position = new Point(DisplayRect.X2 - groupGap - slotSize, DisplayRect.Y + groupGap);
            }

            /// <summary>
            /// Gives each slot control its own slot model through the equipment indexer. A null
            /// source returns early, leaving the slots bound to their old models.
            /// </summary>
            void OnDataSourceChanged(ItemsModel.EquipmentModel before)
            {
                if (DataSource == null)
                {
                    return;
                }

                _slotHead.DataSource = DataSource[EquipmentSlot.Head];
                _slotBodyClothing.DataSource = DataSource[EquipmentSlot.BodyClothing];
                _slotBodyPadded.DataSource = DataSource[EquipmentSlot.BodyPadded];
                _slotBodyMail.DataSource = DataSource[EquipmentSlot.BodyMail];
                _slotBodyTop.DataSource = DataSource[EquipmentSlot.BodyTop];
                _slotGloves.DataSource = DataSource[EquipmentSlot.Gloves];
                _slotLegs.DataSource = DataSource[EquipmentSlot.Legs];
                _slotWeapon.DataSource = DataSource[EquipmentSlot.Melee];
                _slotShield.DataSource = DataSource[EquipmentSlot.Shield];
            }

            /// <summary>
            /// First clears the highlight on every slot child. Clicking the selected slot again
            /// deselects it. Any other slot is highlighted and recorded, and a slot not in the
            /// switch throws. SlotSelected is raised either way, carrying the new value or null.
            /// </summary>
            void SelectSlot(EquipmentSlot itemSlot)
            {
                foreach (var child in Children)
                {
                    if (child is EquipmentSlotControl slot)
                    {
                        slot.Selected = false;
                    }
                }

                if (_selected.HasValue && _selected.Value == itemSlot)
                {
                    _selected = null;
                }
                else
                {
                    switch (itemSlot)
                    {
                        case EquipmentSlot.BodyClothing:
                            _slotBodyClothing.Selected = true;
                            break;
                        case EquipmentSlot.BodyMail:
                            _slotBodyMail.Selected = true;
                            break;
                        case EquipmentSlot.BodyPadded:
                            _slotBodyPadded.Selected = true;
                            break;
                        case EquipmentSlot.BodyTop:
                            _slotBodyTop.Selected = true;
                            break;
                        case EquipmentSlot.Gloves:
                            _slotGloves.Selected = true;
                            break;
                        case EquipmentSlot.Head:
                            _slotHead.Selected = true;
                            break;
                        case EquipmentSlot.Legs:
                            _slotLegs.Selected = true;
                            break;
                        case EquipmentSlot.Melee:
                            _slotWeapon.Selected = true;
                            break;
                        case EquipmentSlot.Shield:
                            _slotShield.Selected = true;
                            break;
                        default:
                            throw new InvalidOperationException($"Unknown item type {itemSlot}.");
                    }

                    _selected = itemSlot;
                }

                SlotSelected?.Invoke(this, _selected);
            }
        }

        /// <summary>
        /// One slot square: a skinned frame that shows an empty or an equipped icon, with a 74 by
        /// 74 ModelBox in the middle for the equipped item's model.
        /// </summary>
        class EquipmentSlotControl : Control
        {
            ItemsModel.EquipmentSlotModel _dataSource;
            EquipmentSlot _slot;
            ModelBox _model;

            public EquipmentSlotControl(EquipmentSlot slot)
            {
                _model = new ModelBox
                {
                    Model = null,
                    Anchor = AnchorStyle.Fill
                };
                // Clicks on the inner ModelBox are forwarded as this control's own Click, so
                // clicking the model also selects the slot.
                _model.Click += _ => OnClick();
                Size = new Size(EquipmentControl.SLOT_SIZE, EquipmentControl.SLOT_SIZE);
                _model.Size = new Size(74, 74);
                Children.Add(_model, Alignment.Center);
                // The Slot setter returns early when slot equals the value _slot starts with, and
                // then builds no appearance. For Gloves, OnTypeChanged is called here directly.
                Slot = slot;
                if (slot == EquipmentSlot.Gloves)
                {
                    OnTypeChanged();
                }
            }

            /// <summary>
            /// The setter subscribes to the new slot model and runs the handler at once with null
            /// arguments, which the handler ignores. The shown model then matches the current item
            /// right away.
            /// </summary>
            public ItemsModel.EquipmentSlotModel DataSource
            {
                get => _dataSource;
                set
                {
                    _dataSource = value;
                    if (_dataSource != null)
                    {
                        _dataSource.PropertyChanged += DataSourcePropertyChanged;
                        DataSourcePropertyChanged(null, null);
                    }
                }
            }

            /// <summary>
            /// Any property change builds a new model from the item's blueprint, and an empty slot
            /// clears it. If the model changes, the Model setter then rebuilds the appearance.
            /// </summary>
            void DataSourcePropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                if (DataSource.Item == null)
                {
                    Model = null;
                    return;
                }
                Model = DataSource.Item.Blueprint.CreateModel();
            }

            public EquipmentSlot Slot
            {
                get => _slot;
                set
                {
                    if (_slot == value)
                    {
                        return;
                    }
                    _slot = value;
                    OnTypeChanged();
                }
            }

            /// <summary>
            /// A change goes through OnModelChanged to OnTypeChanged, which switches the icon
            /// between the empty and equipped sets.
            /// </summary>
            public Model Model
            {
                get => _model.Model;
                set
                {
                    if (_model.Model == value)
                    {
                        return;
                    }
                    _model.Model = value;
                    OnModelChanged();
                }
            }

            /// <summary>
            /// Maps the slot to an icon name, with all four body slots sharing "body". For example,
            /// Legs with no model gives "/mod/ui/icons/equipment/slots/empty/leg". The whole
            /// appearance is rebuilt on every call.
            /// </summary>
            protected virtual void OnTypeChanged()
            {
                var slotName = "";
                switch (_slot)
                {
                    case EquipmentSlot.BodyClothing:
                    case EquipmentSlot.BodyMail:
                    case EquipmentSlot.BodyPadded:
                    case EquipmentSlot.BodyTop:
                        slotName = "body";
                        break;
                    case EquipmentSlot.Gloves:
                        slotName = "hand";
                        break;
                    case EquipmentSlot.Head:
                        slotName = "head";
                        break;
                    case EquipmentSlot.Legs:
                        slotName = "leg";
                        break;
                    case EquipmentSlot.Shield:
                        slotName = "shield";
                        break;
                    case EquipmentSlot.Melee:
                        slotName = "melee";
                        break;
                    default:
                        throw new InvalidOperationException($"Unknown item type {_slot}.");
                }

                var skinFile = $"/mod/ui/icons/equipment/slots/{(Model == null ? "empty" : "equipped")}/{slotName}";

                var appearance = new Appearance
                {
                    Control = new StyleCollection
                    {
                        Default = new Style
                        {
                            Skin = Skin.CreateSimple(skinFile)
                        },
                        Selected = new Style
                        {
                            Skin = Skin.CreateSimpleBorder(2, Colors.Yellow, Color.White)
                        }
                    }
                };
                // Normal state shows the icon tinted white at alpha 128. Selected state shows a
                // 2-pixel yellow border around the same icon tinted yellow at alpha 128.
                appearance.Control.Default.Skin.Inner.Tint = Color.White.Alpha(128);
                appearance.Control.Selected.Skin.Inner = new SkinPart(skinFile);
                appearance.Control.Selected.Skin.Inner.Tint = Colors.Yellow.Alpha(128);
                Appearance = appearance;
            }

            protected virtual void OnModelChanged()
            {
                OnTypeChanged();
            }
        }

        /// <summary>
        /// Inventory column that lists items in groups by type, each with a title and a divider
        /// line, and can be limited to a set of types.
        /// </summary>
        class InventoryListControl : Control
        {
            ItemsModel _dataSource;
            FlowLayoutPanel _content;
            /// <summary>
            /// A null filter shows every type. A non-null filter shows only the groups whose type
            /// it contains.
            /// </summary>
            List<ItemBlueprintType> _filter;

            public InventoryListControl()
            {
                Size = new Size(100, 100);
                ControlStyle = Appearances.WindowThinBorderWithBar;

                // Create a title.
                var title = new Label(Appearances.WindowHeader)
                {
                    Text = "INVENTORY",
                    Dock = DockStyle.Top
                };

                _content = new FlowLayoutPanel()
                {
                    FlowDirection = FlowDirection.TopToBottom,
                    WidthTransform = DimensionTransform.Match,
                    Margin = new Padding(30),
                    Dock = DockStyle.Fill
                };

                Children.Add(title, _content);
            }

            public ItemsModel DataSource
            {
                get => _dataSource;
                set
                {
                    if (_dataSource == value)
                    {
                        return;
                    }
                    var before = _dataSource;
                    _dataSource = value;
                    OnDataSourceChanged(before);
                }
            }

            public event EventHandler<ItemsModel.ItemModel> ItemSelected;

            /// <summary>
            /// Matches the selected state of the row clicked last.
            /// </summary>
            public bool HasSelection { get; private set; }

            /// <summary>
            /// Compares by reference: a new list with the same contents still redraws, but the same
            /// instance does not. A redraw rebuilds every row, so the old row controls and their
            /// highlight are thrown away.
            /// </summary>
            public List<ItemBlueprintType> Filter
            {
                get => _filter;
                set {
                    if (_filter == value)
                    {
                        return;
                    }
                    _filter = value;
                    Draw();
                }
            }

            /// <summary>
            /// Clears and rebuilds the whole list. Groups come from GroupBy, so they appear in the
            /// order their type first occurs in the inventory, with items in inventory order within
            /// each group.
            /// </summary>
            public void Draw()
            {
                _content.Children.Clear();
                if (DataSource == null)
                {
                    return;
                }

                var groups = DataSource.Inventory.GroupBy(e => e.Type);
                foreach (var group in groups)
                {
                    if (_filter != null && !_filter.Contains(group.Key))
                    {
                        continue;
                    }

                    var items = group.ToList();
                    if (items.Count == 0)
                    {
                        continue;
                    }

                    DrawGroup(items);
                }
            }

            /// <summary>
            /// Subscribes to the new inventory and draws it straight away.
            /// </summary>
            void OnDataSourceChanged(ItemsModel before)
            {
                if (DataSource != null)
                {
                    DataSource.Inventory.CollectionChanged += InventoryCollectionChanged;
                }

                Draw();
            }

            /// <summary>
            /// Every kind of collection change causes a full rebuild rather than an update in
            /// place.
            /// </summary>
            void InventoryCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
            {
                Draw();
            }

            /// <summary>
            /// The group title is the first item's type name, in capitals. The null-conditional
            /// leaves Text null if GetName returns null.
            /// </summary>
            void DrawGroup(List<ItemsModel.ItemModel> items)
            {
                var title = new Label
                {
                    Text = items[0].Type.GetName(true)?.ToUpper(),
                    Font = Appearances.SongStd.Regular(22),
                    ForeColor = new Color(200, 200, 200),
                    TextAlign = Alignment.Center,
                    Size = new Size(100, 30)
                };
                // The 20-unit top margin is added only when something is already in the list, so
                // the first group sits at the top edge.
                if (_content.Children.Count > 0)
                {
                    title.Margin = new Padding(0, 20, 0, 0);
                }

                // Draw a divider.
                var divider = new Label
                {
                    BackColor = new Color(200, 200, 200),
                    Size = new Size(100, 1),
                    Margin = new Padding(0, 3, 0, 0)
                };

                _content.Children.Add(title, divider);

                foreach (var item in items)
                {
                    DrawItem(item);
                }
            }

            void DrawItem(ItemsModel.ItemModel item)
            {
                var itemControl = new InventoryListItemControl(item);
                itemControl.Click += ItemClick;
                _content.Children.Add(itemControl);
            }

            /// <summary>
            /// Clears the highlight on every other row and then toggles the clicked row. The item
            /// comes back from the row's Tag, and is sent as null when the row was just toggled
            /// off.
            /// </summary>
            void ItemClick(Control sender)
            {
                foreach (var child in _content.Children)
                {
                    if (child is InventoryListItemControl && child != sender)
                    {
                        child.Selected = false;
                    }
                }

                sender.Selected = !sender.Selected;
                var itemModel = sender.Selected ? (ItemsModel.ItemModel)sender.Tag : null;
                HasSelection = sender.Selected;
                ItemSelected?.Invoke(this, itemModel);
            }
        }

        /// <summary>
        /// One inventory row, 60 high, with a square model on the left and text labels padded 70
        /// from the left to clear it. All rows share the static appearance for normal, hover and
        /// selected looks.
        /// </summary>
        class InventoryListItemControl : Panel
        {
            static Appearance _appearance = new Appearance
            {
                Control = new StyleCollection
                {
                    Default = new Style
                    {
                        BackColor = Color.Transparent
                    },
                    Highlight = new Style
                    {
                        BackColor = Colors.White.Alpha(32)
                    },
                    Selected = new Style
                    {
                        Skin = Skin.CreateSimpleBorder(1, Colors.DimYellow, Colors.DimYellow.Alpha(32))
                    }
                }
            };

            ItemsModel.ItemModel _item;
            ModelBox _model;
            Label _name;
            Label _desc;

            public InventoryListItemControl(ItemsModel.ItemModel item) : base(_appearance)
            {
                _item = item;
                Init();
            }

            void Init()
            {
                Size = new Size(100, 60);
                // Tag holds the item so that InventoryListControl.ItemClick can get it back from
                // the clicked control.
                Tag = _item;

                _name = new Label {
                    Text = _item.Name,
                    Font = Appearances.SongStd.Regular(22),
                    ForeColor = Colors.White,
                    Position = new Point(DisplayRect.X, DisplayRect.Y2 - 25),
                    Size = new Size(100, 27),
                    Padding = new Padding(70, 0, 0, 0),
                    TextAlign = Alignment.BottomLeft,
                    Anchor = AnchorStyle.BottomLeftRight,
                    ControlStyle = new Style
                    {
                        Skin = Skin.CreateSimple("mod/ui/backgrounds/label/gray")
                    }
                };
                _name.ControlStyle.Skin.Inner.Tint = Colors.Blue.Alpha(51);
                // Clicks on the child labels and the model are forwarded as the row's own Click,
                // so clicking anywhere on the row selects it.
                _name.Click += _ => OnClick();
                Children.Add(_name);

                // Reads "Rank N" only when the item has an unlockable with a level above 0, and is
                // empty otherwise. The label starts hidden.
                _desc = new Label
                {
                    Position = new Point(DisplayRect.X, DisplayRect.Y2 - 40),
                    Text = _item.UnlockableItem != null && _item.UnlockableItem.Level > 0 ? $"Rank {_item.UnlockableItem.Level}" : "",
                    Font = Appearances.SongStd.Regular(18),
                    ForeColor = new Color(200, 200, 200),
                    Size = new Size(100, 15),
                    Padding = new Padding(70, 0, 0, 0),
                    TextAlign = Alignment.BottomLeft,
                    Anchor = AnchorStyle.BottomLeftRight,
                    Visible = false
                };
                _desc.Click += _ => OnClick();
                Children.Add(_desc);

                // The model square's side equals the row's display height, and it starts at the
                // row's top-left corner.
                _model = new ModelBox
                {
                    Model = _item.Blueprint.CreateModel(),
                    Size = new Size(DisplayRect.Height, DisplayRect.Height),
                    Position = DisplayRect.Position,
                };
                _model.Click += _ => OnClick();
                Children.Add(_model);
            }
        }

        /// <summary>
        /// Right-hand panel for one item: its 3D model, an attributes box, and Equip, Unequip and
        /// Drop buttons. It hides itself whenever Item is null.
        /// </summary>
        class ItemDetailsControl : Panel
        {
            ItemsModel _dataSource;
            ItemsModel.ItemModel _item;
            ModelBox _model;
            ItemAttributesControl _attributes;
            FlowLayoutPanel _buttons;
            Button _equip;
            Button _unequip;
            Button _drop;

            public ItemDetailsControl()
            {
                Init();
            }

            public ItemsModel DataSource
            {
                get => _dataSource;
                set
                {
                    if (_dataSource == value)
                    {
                        return;
                    }
                    var before = _dataSource;
                    _dataSource = value;
                    OnDataSourceChanged(before);
                }
            }

            public ItemsModel.ItemModel Item
            {
                get => _item;
                set {
                    if (_item == value)
                    {
                        return;
                    }
                    var before = _item;
                    _item = value;
                    OnItemChanged(before);
                }
            }

            public event EventHandler<ItemsModel.ItemModel> Equipped;
            public event EventHandler<ItemsModel.ItemModel> Unequipped;
            public event EventHandler<ItemsModel.ItemModel> Dropped;

            /// <summary>
            /// UpdatingChanged disables the buttons while the model is busy. The inventory
            /// subscription clears Item when the item leaves the inventory.
            /// </summary>
            protected virtual void OnDataSourceChanged(ItemsModel before)
            {
                if (before != null)
                {
                    before.UpdatingChanged -= DataSourceUpdatingStatusChanged;
                    before.Inventory.CollectionChanged -= InventoryCollectionChanged;
                }

                if (DataSource == null)
                {
                    return;
                }

                DataSource.UpdatingChanged += DataSourceUpdatingStatusChanged;
                DataSource.Inventory.CollectionChanged += InventoryCollectionChanged;
            }

            /// <summary>
            /// Moves the button bindings and the PropertyChanged handler from the old item to the
            /// new one. Equip is visible when the item is not equipped, Unequip when it is, and
            /// Drop when it is crafted.
            /// </summary>
            protected virtual void OnItemChanged(ItemsModel.ItemModel before)
            {
                if (before != null)
                {
                    before.PropertyChanged -= ItemPropertyChanged;
                    _equip.DataBinding.Remove(before);
                    _unequip.DataBinding.Remove(before);
                    _drop.DataBinding.Remove(before);
                }

                if (Item == null)
                {
                    Visible = false;
                    return;
                }

                _equip.DataBinding.Add(Item, true);
                _unequip.DataBinding.Add(Item, true);
                _drop.DataBinding.Add(Item, true);

                Item.PropertyChanged += ItemPropertyChanged;
                // Called once directly so the model and attributes are filled before the panel is
                // shown.
                ItemPropertyChanged(this, null);

                Visible = true;
                _model.Visible = true;
                _attributes.Visible = true;

                // If we are dealing with weapons or armor, show that they are equipped rather than allowing a
                // unequip click.
                var notUnequippable = _item.Type == ItemBlueprintType.Melee || _item.Type == ItemBlueprintType.Shield;
                // Init subscribes UnequipClick once. Removing it here and adding it again only in
                // the else branch keeps it attached zero or one times, however often Item changes.
                // For Melee and Shield the button just reads "EQUIPPED" and does nothing when
                // clicked.
                _unequip.Click -= UnequipClick;
                if (notUnequippable)
                {
                    _unequip.Text = "EQUIPPED";
                    _unequip.BackColor = Colors.Gray.Alpha(50);
                }
                else
                {
                    _unequip.Text = "UNEQUIP";
                    _unequip.Click += UnequipClick;
                    _unequip.BackColor = Colors.Black.Alpha(0);
                }
            }

            /// <summary>
            /// e is true while the model is updating, and all three buttons stay disabled until it
            /// reports false.
            /// </summary>
            void DataSourceUpdatingStatusChanged(object sender, bool e)
            {
                _equip.Enabled = !e;
                _unequip.Enabled = !e;
                _drop.Enabled = !e;
            }

            /// <summary>
            /// Remove checks whether the removed items include the shown item. Reset checks whether
            /// the item is still in the inventory. Other actions are ignored, and clearing Item
            /// hides the panel.
            /// </summary>
            void InventoryCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
            {
                if (Item == null)
                {
                    return;
                }

                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Remove:
                        if (e.OldItems.Contains(Item))
                        {
                            Item = null;
                        }
                        break;

                    case NotifyCollectionChangedAction.Reset:
                        if (!DataSource.Inventory.Contains(Item))
                        {
                            Item = null;
                        }
                        break;
                }
            }

            /// <summary>
            /// Ignores which property changed and rebuilds both the model and the attributes from
            /// the blueprint each time.
            /// </summary>
            void ItemPropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                _model.Model = Item.Blueprint.CreateModel();
                _attributes.DataSource = Item.Blueprint;
            }

            /// <summary>
            /// The model fills the panel with a bottom margin equal to the button height, so the
            /// button strip at the bottom does not cover it. The attributes box is centred on the
            /// left over the model.
            /// </summary>
            void Init()
            {
                Size = new Size(100, 100);

                // Add a model control.
                _model = new ModelBox
                {
                    Dock = DockStyle.Fill,
                    Margin = new Padding(0, 0, 0, Appearances.HudButtonSmall.Control.Default.Height),
                    RotateX = true
                };
                Children.Add(_model);

                // Buttons.
                _buttons = new FlowLayoutPanel
                {
                    FlowDirection = FlowDirection.LeftRight,
                    Size = new Size(100, Appearances.HudButtonSmall.Control.Default.Height),
                    Anchor = AnchorStyle.BottomLeftRight
                };
                Children.Add(_buttons, Alignment.BottomCenter);

                _equip = new Button(Appearances.HudButtonSmall)
                {
                    Text = "EQUIP",
                    Margin = new Padding(5, 0, 0, 0),
                };
                _equip.Click += EquipClick;
                // The last lambda negates IsEquipped, so Equip shows only for items that are not
                // equipped. Unequip uses IsEquipped directly and Drop uses IsCrafted.
                _equip.DataBinding.Add<ItemsModel.ItemModel, bool, bool>(e => e.IsEquipped, e => e.Visible, s => !(bool)s);
                _buttons.Children.Add(_equip);

                _unequip = new Button(Appearances.HudButtonSmall)
                {
                    Text = "UNEQUIP",
                    Margin = new Padding(5, 0, 0, 0)
                };
                _unequip.Click += UnequipClick;
                _unequip.DataBinding.Add<ItemsModel.ItemModel, bool, bool>(e => e.IsEquipped, e => e.Visible);
                _buttons.Children.Add(_unequip);

                _drop = new Button(Appearances.HudButtonSmall)
                {
                    Text = "DROP",
                    Margin = new Padding(5, 0, 0, 0),
                };
                _drop.Click += DropClick;
                _drop.DataBinding.Add<ItemsModel.ItemModel, bool, bool>(e => e.IsCrafted, e => e.Visible);
                _buttons.Children.Add(_drop);

                // Attributes.
                _attributes = new ItemAttributesControl
                {
                    Size = new Size(200, 210),
                    Anchor = AnchorStyle.Left
                };
                Children.Add(_attributes, Alignment.CenterLeft);
            }

            /// <summary>
            /// Each click handler does nothing when no item is shown. Otherwise it only raises its
            /// event, and GearScreen performs the change on the model.
            /// </summary>
            void DropClick(Control sender)
            {
                if (Item == null)
                {
                    return;
                }
                Dropped?.Invoke(this, Item);
            }

            void EquipClick(Control sender)
            {
                if (Item == null)
                {
                    return;
                }
                Equipped?.Invoke(this, Item);
            }

            void UnequipClick(Control sender)
            {
                if (Item == null)
                {
                    return;
                }
                Unequipped?.Invoke(this, Item);
            }
        }

        /// <summary>
        /// Tile for an unlockable entry. It counts as unlocked when Progress has reached Threshold
        /// or when it has no requirements. For example, Progress 3, Threshold 10 with requirements
        /// is locked and shows "3 of 10", while Progress 10 is unlocked.
        /// </summary>
        class ProgressionNodeItemControl : Panel
        {
            MasterDataModel.UnlockableModel _dataSource;

            public ProgressionNodeItemControl(MasterDataModel.UnlockableModel dataSource)
            {
                _dataSource = dataSource;
                Init();
            }

            void Init()
            {
                var isUnlocked = _dataSource.Progress >= _dataSource.Threshold || _dataSource.Requires.Count == 0;

                Size = new Size(200, 200);
                ControlStyle = Appearances.WindowThinBorderWithMinShadow;
                ContentMargin = new Padding(8);

                var name = new Label
                {
                    Text = _dataSource.Name,
                    TextAlign = Alignment.Right,
                    TextSizing = TextSizing.Default,
                    Font = Appearances.SongStd.Regular(22),
                    ForeColor = isUnlocked ? Colors.White : new Color(150, 150, 150),
                    BackColor = Colors.Black.Alpha(128),
                    Size = new Size(0, 27),
                    Dock = DockStyle.Fill
                };
                Children.Add(name);

                // A locked entry's model is built with a light red tint at alpha 128, and its name
                // is drawn grey.
                var model = new ModelBox
                {
                    Model = _dataSource.Blueprint.CreateModel(isUnlocked ? Color.White : Colors.LightRed.Alpha(128)),
                    Dock = DockStyle.Fill
                };
                Children.Add(model);

                // While hovered, the name switches to shrink-to-fit sizing, and it returns to
                // default sizing when the pointer leaves.
                MouseEnter += s => name.TextSizing = TextSizing.Shrink;
                MouseLeave += s => name.TextSizing = TextSizing.Default;

                if (!isUnlocked)
                {
                    // Only locked entries get the thin 2-high bar filling right to left, plus a
                    // progress text that is visible only while hovered.
                    var meter = new ProgressBar
                    {
                        Maximum = _dataSource.Threshold,
                        Value = _dataSource.Progress,
                        Direction = ProgressBarDirection.RightToLeft,
                        ForeColor = Colors.LightRed.Alpha(128),
                        BackColor = Colors.White.Alpha(64),
                        Size = new Size(0, 2),
                        Dock = DockStyle.Top
                    };
                    Children.Add(meter);

                    var progressText = new Label
                    {
                        Text = $"{_dataSource.Progress} of {_dataSource.Threshold}",
                        Font = Appearances.SongStd.Regular(18),
                        ForeColor = new Color(150, 150, 150),
                        TextAlign = Alignment.TopRight,
                        Size = new Size(0, 20),
                        Dock = DockStyle.Top,
                        Visible = false
                    };
                    Children.Add(progressText);

                    MouseEnter += s => progressText.Visible = true;
                    MouseLeave += s => progressText.Visible = false;
                }
            }
        }
    }
}
