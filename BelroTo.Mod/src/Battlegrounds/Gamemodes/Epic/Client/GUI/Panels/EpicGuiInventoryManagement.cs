/*
 * Shows the local character's inventory next to a grid of equipment slots and lets the player
 * equip, unequip or drop whatever is selected. The constructor builds the inventory list, a column
 * of action buttons and the slot area, in that order from left to right. Events from the inventory
 * list keep `Selection` up to date. Each button reads `Selection`, changes the local character,
 * sends the matching network message and then rebuilds the slot area. `FillInfo` loads the
 * character's contents into the panel, and `Close` clears the selection and returns the client to
 * the spawned state.
 */
using System;
using System.Collections.Generic;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Client.GUI;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Client.GUI.Elements;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.NetworkInteraction;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Client.GUI.Panels
{
    class EpicGuiInventoryManagement : GuiPanel
    {
        /// <summary>
        /// Looked up again on every access, so it always uses whatever manager the game currently
        /// holds.
        /// </summary>
        private static global::BelroTo.Mod.GuiControls.GuiManager GuiManager => global::BelroTo.Mod.BelroTo.Game.GuiManager;
        public const string Name = "InventoryManagement";

        #region Fields

        private GuiManualPlacingLayout _equippedLayout;
        private EpicEntityContentsGui _inventory;

        /// <summary>
        /// Gives each slot's position inside the 32x43 slot area; the x values 0, 11 and 22 form
        /// three columns of 10-wide tiles with one unit between them. A slot that is missing here
        /// is never drawn, even if an item is equipped in it.
        /// </summary>
        private readonly Dictionary<WieldingSlots, GuiPoint> _slotsOffsets = new Dictionary<WieldingSlots, GuiPoint>
        {
            {WieldingSlots.HeadArmor, new GuiPoint(11, 34)},
            {WieldingSlots.BodyArmor, new GuiPoint(11, 23)},
            {WieldingSlots.LegArmor, new GuiPoint(11, 12)},
            {WieldingSlots.Boots, new GuiPoint(11, 1)},
            {WieldingSlots.HandArmor, new GuiPoint(0, 7)},
            {WieldingSlots.PrimaryWeapon, new GuiPoint(22, 18)},
            {WieldingSlots.SecondaryWeapon, new GuiPoint(22, 7)},
            {WieldingSlots.Shield, new GuiPoint(0, 18)},
            {WieldingSlots.Projectiles, new GuiPoint(22, 34)},
        };

        #endregion Fields

        public EpicGuiInventoryManagement()
        {
            BackColor = new GuiColor(0x88D3D3D3);

            var vLayout = new GuiVBoxLayout();
            // The header gets `Close` as its callback, so closing from the header does the same
            // state reset as any other close.
            vLayout.AddChild(new PanelHeader(Close, 60, 10));
            vLayout.AddSeparator(0.5f);
            vLayout.AddChild(CreateBodyLayout());

            Layout = vLayout;
        }

        #region Properties

        /// <summary>
        /// Holds an `EpicItem`, an `EpicResource` or null, and is read by every action button. Only
        /// the inventory events and `Close` change it.
        /// </summary>
        public IInventoryElement Selection { get; set; }

        #endregion Properties

        /// <summary>
        /// Must run each time the panel is shown. It reloads the list from the character and
        /// redraws the slots so both match the current state.
        /// </summary>
        public void FillInfo()
        {
            _inventory.SetContents(EpicClientController.Self.MyCharacter.Contents,
                                   EpicClientController.Self.MyCharacter.Name);
            FillEquippedItems();
        }

        private GuiHBoxLayout CreateBodyLayout()
        {
            var hLayout = new GuiHBoxLayout();
            // Created with no contents; `FillInfo` supplies the character's contents and name
            // later.
            _inventory = new EpicEntityContentsGui(null, "");
            _inventory.ItemSelected += PlayersItemSelected;
            _inventory.ResourceSelected += PlayersResourceSelected;
            _inventory.SelectionRemoved += SelectionRemoved;
            hLayout.AddChild(_inventory);
            hLayout.AddSeparator(0.5f);
            hLayout.AddChild(CreateActionsPanel());
            hLayout.AddSeparator(0.5f);
            hLayout.AddChild(CreateCharacterItemsLayout());
            return hLayout;
        }

        private GuiManualPlacingLayout CreateCharacterItemsLayout()
        {
            _equippedLayout = new GuiManualPlacingLayout();
            // Gets a fixed size because the manual layout places children at the absolute
            // positions taken from `_slotsOffsets`.
            _equippedLayout.SetSize(new GuiSize(32, 43));
            return _equippedLayout;
        }

        private void PlayersItemSelected(EpicItem item)
        {
            Selection = item;
        }

        private void PlayersResourceSelected(EpicResource resource)
        {
            Selection = resource;
        }

        private void SelectionRemoved()
        {
            Selection = null;
        }

        private GuiVBoxLayout CreateActionsPanel()
        {
            var layout = new GuiVBoxLayout();
            layout.AddChild(new GuiButton("Equip", Equip)
            {
                TextSize = 5, Size = new GuiSize(15, 10),
                HorizontalAlignment = GuiHorizontalAlignment.Left,
                MouseOverColor = GuiDefaultStyle.ButtonMouseOver,
                MouseDownColor = GuiDefaultStyle.ButtonMouseDown
            });
            layout.AddChild(new GuiButton("Unequip", Unequip)
            {
                TextSize = 5, Size = new GuiSize(15, 10),
                HorizontalAlignment = GuiHorizontalAlignment.Left,
                MouseOverColor = GuiDefaultStyle.ButtonMouseOver,
                MouseDownColor = GuiDefaultStyle.ButtonMouseDown
            });
            layout.AddChild(new GuiButton("Drop", Drop)
            {
                TextSize = 5, Size = new GuiSize(15, 10),
                HorizontalAlignment = GuiHorizontalAlignment.Left,
                MouseOverColor = GuiDefaultStyle.ButtonMouseOver,
                MouseDownColor = GuiDefaultStyle.ButtonMouseDown
            });
            return layout;
        }

        /// <summary>
        /// Works only on items; a resource or empty selection does nothing. If the local
        /// `EquipItem` returns false, nothing is sent and the slots are not redrawn. Only a
        /// successful local equip is reported to the server, by item id.
        /// </summary>
        public void Equip()
        {
            var item = Selection as EpicItem;
            if (item == null)
            {
                return;
            }
            if (!EpicClientController.Self.MyCharacter.EquipItem(item))
            {
                return;
            }
            EpicNetworkInventoryManagement.EquipItem.SendToServer(item.Id);
            FillEquippedItems();
        }

        /// <summary>
        /// Unlike `Equip`, the local result is not checked, and the whole item is sent rather than
        /// its id.
        /// </summary>
        public void Unequip()
        {
            var item = Selection as EpicItem;
            if (item == null)
            {
                return;
            }
            EpicClientController.Self.MyCharacter.UnequipItem(item);
            EpicNetworkInventoryManagement.UnequipItem.SendToServer(item);
            FillEquippedItems();
        }

        /// <summary>
        /// An item is dropped locally and its id is sent. A resource closes the panel first and
        /// then sends a request with no argument. In both cases the list selection is removed, the
        /// list is refreshed and the slots are redrawn, even after the panel has been closed.
        /// </summary>
        public void Drop()
        {
            if (Selection == null)
            {
                return;
            }
            var item = Selection as EpicItem;
            if (item != null)
            {
                EpicClientController.Self.MyCharacter.DropItem(item);
                EpicNetworkInventoryManagement.DropItem.SendToServer(item.Id);
            }
            else if (Selection is EpicResource)
            {
                Close();
                EpicNetworkInventoryManagement.DropResource.SendToServer();
            }
            _inventory.RemoveSelection(true);
            _inventory.UpdateEntity();
            FillEquippedItems();
        }

        /// <summary>
        /// Rebuilds the slot area from scratch, with one control per entry in `_slotsOffsets`. An
        /// occupied slot becomes a yellow button labelled with the item name. An empty slot becomes
        /// a black label showing the slot name.
        /// </summary>
        private void FillEquippedItems()
        {
            _equippedLayout.Clear();
            Dictionary<WieldingSlots, EpicItem> usedItems = EpicClientController.Self.MyCharacter.UsedItems;
            foreach (KeyValuePair<WieldingSlots, GuiPoint> slot in _slotsOffsets)
            {
                if (usedItems.ContainsKey(slot.Key))
                {
                    EpicItem item = usedItems[slot.Key];
                    // `item` is a fresh local on each pass, so each button selects its own item in
                    // the inventory list when clicked.
                    _equippedLayout.AddChild(new GuiButton(item.Name(), () => { _inventory.SelectElement(item); })
                    {
                        TextSize = 2,
                        Size = new GuiSize(10, 10),
                        Position = slot.Value,
                        BackColor = GuiColor.LightYellow,
                        VerticalAlignment = GuiVerticalAlignment.Center,
                        HorizontalAlignment = GuiHorizontalAlignment.Center
                    });
                }
                else
                {
                    _equippedLayout.AddChild(new GuiLabel
                    {
                        TextSize = 2,
                        Size = new GuiSize(10, 10),
                        Position = slot.Value,
                        BackColor = GuiColor.Black,
                        TextColor = GuiColor.White,
                        Text = slot.Key.ToString().Replace("WieldingSlots.", ""),
                        VerticalAlignment = GuiVerticalAlignment.Center,
                        HorizontalAlignment = GuiHorizontalAlignment.Center
                    });
                }
            }
        }

        /// <summary>
        /// Clears the selection and the gameplay's current panel name, sets the client state back
        /// to `Spawned`, then hides this panel by its registered `Name`.
        /// </summary>
        public override void Close()
        {
            Selection = null;
            EpicClientGameplay.Gameplay.CurrentPanelName = null;
            EpicClientController.Self.CurrentState = EpicClientController.EpicClientState.Spawned;
            GuiManager.HideControl(Name);
        }

        private enum SelectedType
        {
            Equipped,
            Inventory
        }
    }
}
