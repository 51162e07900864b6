/*
 * Keeps a client-side copy of a player's inventory and equipped slots in step with a master
 * server. Init loads a full summary into an observable item list and a per-slot equipment model.
 * Equip, Unequip, Craft and Drop each set Updating, send one GET request, and let their response
 * handler re-sync from the returned DTOs, raise EquipmentChanged or Reloaded, and clear Updating.
 * Because every public action returns early while Updating is true, at most one request is in
 * flight from this class. Equip and Unequip can chain a follow-up request through two pending
 * fields so that a shield is not kept beside a polearm, two-hand or ranged main-hand weapon.
 * Writable state on item and slot models sits behind private nested interfaces, so only code
 * inside this class can change it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using BelroTo.Common.Battlegrounds;
using BelroTo.Common.Battlegrounds.Dto;
using BelroTo.Sdk;
using BelroTo.Mod.Utils;

namespace BelroTo.Mod.Systems.Barracks
{
    /// <summary>
    /// Holds the inventory collection and the equipment model, and owns every write to both through
    /// the private internal interfaces.
    /// </summary>
    class ItemsModel
    {
        // Dependencies
        private readonly MasterServer _masterServer;
        /// <summary>
        /// Source of part and unlockable models that item DTOs reference by id during sync.
        /// </summary>
        private readonly MasterDataModel _masterData;

        // Events
        public event EventHandler Reloaded;

        /// <summary>
        /// Raised with null arguments after slot assignments are re-synced from server data.
        /// </summary>
        public event EventHandler EquipmentChanged;

        /// <summary>
        /// Raised only when the flag actually flips, carrying the new value.
        /// </summary>
        public event EventHandler<bool> InitializedChanged;

        /// <summary>
        /// Raised only on a real change of the busy flag, so listeners can enable or disable
        /// controls.
        /// </summary>
        public event EventHandler<bool> UpdatingChanged;

        /// <summary>
        /// Carries a readable message built by OnCommunicationFailed from the failed response.
        /// </summary>
        public event EventHandler<string> CommunicationFailed;

        // Properties
        public EquipmentModel Equipment { get { return _equipmentModel; } }

        /// <summary>
        /// The same collection instance lives as long as this object; items are added and removed
        /// in place, so bindings to it stay valid.
        /// </summary>
        public ObservableCollection<ItemModel> Inventory { get { return _itemModels; } }

        // State
        private bool _initialized;
        
        private bool _updating;

        /// <summary>
        /// Starter items captured by exact DTO name in SyncItemWithModel; _smallAxe is the
        /// main-hand item equipped after a shield pushes out a two-hand or ranged weapon, and while
        /// no item has that name it stays null and no follow-up equip happens.
        /// </summary>
        private ItemModel _smallAxe;
        public ItemModel _roundShield;
        public ItemModel _studdedMace;
        public ItemModel _shortBow;

        private readonly ObservableCollection<ItemModel> _itemModels;

        private readonly EquipmentModel _equipmentModel;

        // Constructors
        public ItemsModel(MasterServer masterServer, MasterDataModel masterData)
        {
            _masterServer = masterServer;
            _masterData = masterData;
            _itemModels = new ObservableCollection<ItemModel>();
            // The equipment model builds one slot per EquipmentSlot value up front, so slot
            // lookups below always find an entry.
            _equipmentModel = new EquipmentModel();
        }

        // Refreshers
        public void Init(ItemsSummaryDto data)
        {
            // Items must be synced before equipment, because the equipment sync finds each
            // equipped item in _itemModels with First, which throws if the item is not there yet.
            SyncItemsWithModel(data.Inventory);
            SyncEquipmentSlotsWithModel(data.Equipment);
            Initialized = true;
            Updating = false;

            // Fire events
            var reloadedHandler = Reloaded;
            if (reloadedHandler != null)
                reloadedHandler(this, null);

            var equipmentChangedHandler = EquipmentChanged;
            if (equipmentChangedHandler != null)
                equipmentChangedHandler(this, null);

            // HACK - Make sure that you do not start having a shield and a polearm/two-hand/ranged weapon on at the same time
            IEquipmentSlotModelInternal leftHandSlot = _equipmentModel[EquipmentSlot.OffHand];
            IEquipmentSlotModelInternal rightHandSlot = _equipmentModel[EquipmentSlot.MainHand];

            if (rightHandSlot.Item != null &&
                leftHandSlot.Item != null)
            {
                // The cast relies on melee items carrying a SimpleMeleeWeaponBlueprint; any other
                // blueprint type makes it throw.
                if (rightHandSlot.Item.Type == ItemBlueprintType.MeleeWeapon)
                {
                    var weapon = (SimpleMeleeWeaponBlueprint)rightHandSlot.Item.Blueprint;

                    if (weapon.WeaponType == WeaponType.Polearm ||
                        weapon.WeaponType == WeaponType.TwoHand)
                    {
                        Unequip(leftHandSlot.Item);
                    }
                }
                
                // A ranged item is never of MeleeWeapon type, so at most one of these two checks
                // sends an Unequip.
                if (rightHandSlot.Item.Type == ItemBlueprintType.RangedWeapon)
                    Unequip(leftHandSlot.Item);
            }
        }
        
        /// <summary>
        /// Gives each unlockable the progress DTO whose UnlockableItemId matches its id, or null
        /// when the list has none, so unlockables missing from the list lose earlier progress.
        /// </summary>
        private void SyncProgressWithModel(List<UnlockableItemProgressDto> dtos)
        {
            // Sync the unlockables
            foreach (var unlockableModelKV in _masterData.Unlockables)
            {
                // The Unlockables entries are cast to the internal interface to reach the writable
                // ProgressDto.
                var unlockableModel = (MasterDataModel.IUnlockableModelInternal)unlockableModelKV;

                var progressDto = dtos.FirstOrDefault(e => e.UnlockableItemId == unlockableModel.UnlockableDto.Id);

                unlockableModel.ProgressDto = progressDto;
            }
        }

        /// <summary>
        /// Upserts every DTO, then removes models whose id is no longer present; for models {1,2,3}
        /// and DTOs {2,3,4}, 2 and 3 are updated, 4 is added and 1 is removed, and an empty list
        /// removes everything.
        /// </summary>
        private void SyncItemsWithModel(List<ItemDto> dtos)
        {
            // Sync new items
            foreach (var dto in dtos)
                SyncItemWithModel(dto);

            // Sync old items
            List<ItemModel> itemsToRemove = new List<ItemModel>();

            // Removals are collected first because removing from an ObservableCollection while
            // enumerating it throws.
            foreach (var itemModel in _itemModels)
            {
                if (!(dtos.Exists(e => e.Id == ((IItemModelInternal)itemModel).Dto.Id)))
                    itemsToRemove.Add(itemModel);
            }

            foreach (var itemModel in itemsToRemove)
                _itemModels.Remove(itemModel);
        }

        private void SyncItemWithModel(ItemDto dto)
        {   
            // Decide to update or create new
            bool adding = false;
            // Reusing the existing model for a known id keeps UI bindings attached to the same
            // object across reloads.
            IItemModelInternal modelInternal = _itemModels.FirstOrDefault(e => ((IItemModelInternal)e).Dto.Id == dto.Id);

            if (modelInternal == null)
            {
                modelInternal = new ItemModel();
                adding = true;
            }

            // Update
            modelInternal.Dto = dto;
            // The parts collection is created once and then only cleared and refilled, so the
            // read-only wrapper made by the Parts setter keeps pointing at live data.
            if (modelInternal.Parts == null) modelInternal.Parts = new ObservableCollection<MasterDataModel.PartModel>();
            modelInternal.Parts.Clear();

            foreach (var partId in dto.PartIds)
            {
                // First throws when a part id is not in the master data; a repeated id adds the
                // same part twice.
                modelInternal.Parts.Add(_masterData.Parts.First(e => e.Id == partId));
            }

            if(dto.UnlockedItemId != null)
                modelInternal.UnlockableItem = _masterData.Unlockables.First(e => e.Id == dto.UnlockedItemId.Value);
            
            // A fresh blueprint is built on every sync, fed each part keyed by its Part value with
            // a count of 0, and its stats calculated before it is stored; since the object is new,
            // storing it always raises a Blueprint change.
            var blueprint = ItemsHelper.CreateBlueprint(dto.Type);

            foreach (var modelInternalItemPart in modelInternal.Parts)
                blueprint.Parts.Add(modelInternalItemPart.Iso.Part, new Tuple<AbstractItemPart, int>(modelInternalItemPart.Iso, 0));
            
            blueprint.CalculateItemStats();
            modelInternal.Blueprint = blueprint;

            // New models are added only after they are fully populated, so collection listeners
            // never see a half-built item.
            if (adding)
                _itemModels.Add(modelInternal.AsPublic);

            // Matching is exact and case-sensitive; if several items share a name, the last one
            // synced is kept.
            if (dto.Name == "Small Axe")
                _smallAxe = modelInternal.AsPublic;

            else if (dto.Name == "Studded Mace")
                _studdedMace = modelInternal.AsPublic;

            else if (dto.Name == "Short Bow")
                _shortBow = modelInternal.AsPublic;

            else if (dto.Name == "Small Round Shield")
                _roundShield = modelInternal.AsPublic;
        }

        /// <summary>
        /// Applies each slot DTO, then clears every slot absent from the list; with DTOs {MainHand:
        /// item 7}, MainHand gets item 7 marked equipped, its previous item is unmarked, and every
        /// other slot is emptied, while an empty list clears all slots.
        /// </summary>
        private void SyncEquipmentSlotsWithModel(List<EquipmentDto> dtos)
        {   
            foreach (var dto in dtos)
            {
                IEquipmentSlotModelInternal modelInternalKV = _equipmentModel[dto.Slot];

                // Throws if the equipped item id is not in the inventory.
                var itemModel = _itemModels.First(e => ((IItemModelInternal)e).Dto.Id == dto.ItemId);

                // The previous occupant is unmarked only when it differs, so re-equipping the same
                // item never toggles its flag off.
                if (modelInternalKV.Item != null && modelInternalKV.Item != itemModel)
                    ((IItemModelInternal)modelInternalKV.Item).IsEquipped = false;

                modelInternalKV.Dto = dto;
                modelInternalKV.Item = itemModel;

                ((IItemModelInternal)itemModel).IsEquipped = true;
            }

            // Enum.GetValues returns boxed values, hence the cast below.
            foreach (var slotObj in Enum.GetValues(typeof(EquipmentSlot)))
            {
                EquipmentSlot slot = (EquipmentSlot)slotObj;

                if (!dtos.Exists(e => e.Slot == slot))
                {
                    IEquipmentSlotModelInternal modelInternalKV = _equipmentModel[slot];

                    if (modelInternalKV.Item != null)
                        ((IItemModelInternal)modelInternalKV.Item).IsEquipped = false;

                    modelInternalKV.Dto = null;
                    modelInternalKV.Item = null;
                }
            }
        }

        /// <summary>
        /// Clears Updating first so the user can retry, then picks a message from the body text,
        /// else the status code's name, else the fixed fallback.
        /// </summary>
        private void OnCommunicationFailed(MasterServer.ResponseToHttpTask task)
        {
            Updating = false;

            string message = "";
            // Reading .Result blocks until the body has been read.
            if (task.Response != null && task.Response.Content != null)
                message = task.Response.Content.ReadAsStringAsync().Result;

            if (string.IsNullOrEmpty(message))
                message = task.Response.StatusCode.ToString();

            if (string.IsNullOrEmpty(message))
                message = "Unknown error";

            var handler = CommunicationFailed;
            if (handler != null)
                handler(this, message);
        }

        // Controllers
        public bool Initialized
        {
            // The setter is private; only Init flips it, and the setter raises InitializedChanged
            // only on a real change.
            get { return _initialized; }
            private set
            {
                if (_initialized == value)
                    return;

                _initialized = value;
                var handler = InitializedChanged;

                if (handler != null)
                    handler(this, _initialized);
            }
        }

        /// <summary>
        /// The busy flag gating every request; each response handler and OnCommunicationFailed sets
        /// it back to false.
        /// </summary>
        public bool Updating
        {
            get { return _updating; }
            private set
            {
                if (_updating == value)
                    return;

                _updating = value;
                var handler = UpdatingChanged;

                if (handler != null)
                    handler(this, _updating);
            }
        }

        /// <summary>
        /// Sends the equip request and records follow-ups. If the off hand holds something and the
        /// item is a polearm, two-hand or ranged weapon, that off-hand item is unequipped after
        /// success. If a shield replaces a bow in the main hand, the bow is unequipped and then
        /// _smallAxe is equipped.
        /// </summary>
        public void Equip(ItemModel item)
        {
            // Calls made while busy are dropped silently, not queued.
            if (Updating) return;

            Updating = true;

            IEquipmentSlotModelInternal leftHandSlot = _equipmentModel[EquipmentSlot.OffHand];
            IEquipmentSlotModelInternal rightHandSlot = _equipmentModel[EquipmentSlot.MainHand];

            // Check if right hand is restricted
            if (leftHandSlot.Item != null)
            {
                if (item.Type == ItemBlueprintType.MeleeWeapon)
                {
                    var weapon = (SimpleMeleeWeaponBlueprint)item.Blueprint;

                    if (weapon.WeaponType == WeaponType.Polearm ||
                        weapon.WeaponType == WeaponType.TwoHand)
                        unequipReplacement = leftHandSlot.Item;
                }

                else if (item.Type == ItemBlueprintType.RangedWeapon)
                    unequipReplacement = leftHandSlot.Item;
            }

            // Check if left hand is restricted
            if (item.Type == ItemBlueprintType.Shield &&
                rightHandSlot.Item != null)
            {
                // Same blueprint cast assumption as in Init for melee weapons.
                if (rightHandSlot.Item.Type == ItemBlueprintType.MeleeWeapon)
                {
                    var weapon = (SimpleMeleeWeaponBlueprint)rightHandSlot.Item.Blueprint;

                    if (weapon.WeaponType == WeaponType.Polearm ||
                        weapon.WeaponType == WeaponType.TwoHand)
                    {
                        unequipReplacement = rightHandSlot.Item;
                        // The replacement equip is run by Unequip_HandleResponse, so it happens
                        // only after the displaced weapon was unequipped.
                        equipReplacement = _smallAxe;
                    }
                }

                else if (rightHandSlot.Item.Type == ItemBlueprintType.RangedWeapon)
                {
                    unequipReplacement = rightHandSlot.Item;
                    equipReplacement = _smallAxe;
                }
            }

            // Make server request
            My.MasterServer.Get(
              "api/Battlegrounds/Items/Equip" + "?itemId=" + ((IItemModelInternal)item).Dto.Id,
              Equip_HandleResponse);
        }

        /// <summary>
        /// Follow-up actions kept across the asynchronous response; each is cleared when consumed.
        /// </summary>
        private ItemModel unequipReplacement;
        private ItemModel equipReplacement;

        /// <summary>
        /// On failure the pending unequip is dropped; on success the slots are re-synced from the
        /// returned equipment list.
        /// </summary>
        private void Equip_HandleResponse(MasterServer.ResponseToHttpTask task)
        {
            if (!task.Response.IsSuccessStatusCode)
            {
                OnCommunicationFailed(task);
                unequipReplacement = null;
                return;
            }
                

            // Read the dto.
            var data = (EquipmentCollectionDto)JsonConvert.DeserializeObject(task.Response.Content.ReadAsStringAsync().Result, typeof(EquipmentCollectionDto));
            SyncEquipmentSlotsWithModel(data.Equipment);

            var equipmentChangedHandler = EquipmentChanged;

            if (equipmentChangedHandler != null)
                equipmentChangedHandler(this, null);

            // Updating must be false before the follow-up, since Unequip returns at once while
            // busy.
            Updating = false;

            // Unequip if we are supposed to
            if (unequipReplacement != null)
            {
                Unequip(unequipReplacement);
                unequipReplacement = null;
            }
        }

        /// <summary>
        /// Sends the unequip request for the item's id; ignored while another request is in flight.
        /// </summary>
        public void Unequip(ItemModel item)
        {
            if (Updating) return;
            
            Updating = true;

            // Make server request
            My.MasterServer.Get(
              "api/Battlegrounds/Items/Unequip" + "?itemId=" + ((IItemModelInternal)item).Dto.Id,
              Unequip_HandleResponse);
        }

        /// <summary>
        /// On failure the pending replacement equip is dropped; on success slots are re-synced and
        /// the pending equip, if any, is sent.
        /// </summary>
        private void Unequip_HandleResponse(MasterServer.ResponseToHttpTask task)
        {
            if (!task.Response.IsSuccessStatusCode)
            {
                OnCommunicationFailed(task);
                equipReplacement = null;
                return;
            }

            // Read the dto.
            var data = (EquipmentCollectionDto)JsonConvert.DeserializeObject(task.Response.Content.ReadAsStringAsync().Result, typeof(EquipmentCollectionDto));
            SyncEquipmentSlotsWithModel(data.Equipment);
            
            var equipmentChangedHandler = EquipmentChanged;
            if (equipmentChangedHandler != null)
                equipmentChangedHandler(this, null);

            // Cleared before the chained Equip for the same reason as in Equip_HandleResponse.
            Updating = false;

            // Equip if we are supposed to
            if (equipReplacement != null)
            {
                Equip(equipReplacement);
                equipReplacement = null;
            }
        }

        /// <summary>
        /// Builds the query by hand; type 2, name "Iron Axe" and parts 5 and 9 give
        /// "api/Battlegrounds/Items/Craft?type=2&amp;name=Iron%20Axe&amp;partIds=5&amp;partIds=9".
        /// </summary>
        public void Craft(ItemBlueprintType type, string name, List<MasterDataModel.PartModel> parts)
        {
            if (Updating) return;

            Updating = true;

            string url = "api/Battlegrounds/Items/Craft";
            url += "?type=" + (int)type;
            // A null name is sent as an empty value; EscapeDataString encodes spaces and reserved
            // characters.
            url += "&name=" + Uri.EscapeDataString(name ?? "");

            // Each part adds its own partIds pair, so repeated parts are sent repeatedly and an
            // empty list sends none.
            foreach (var part in parts)
                url += "&partIds=" + part.Id;

            My.MasterServer.Get(
              url,
              Craft_HandleResponse);
        }

        /// <summary>
        /// Upserts the single returned item and raises Reloaded; equipment is not touched because a
        /// new item starts unequipped here.
        /// </summary>
        private void Craft_HandleResponse(MasterServer.ResponseToHttpTask task)
        {
            if (!task.Response.IsSuccessStatusCode)
            {
                OnCommunicationFailed(task);
                return;    
            }

            // Read the dto.
            var data = (ItemDto)JsonConvert.DeserializeObject(task.Response.Content.ReadAsStringAsync().Result, typeof(ItemDto));
            SyncItemWithModel(data);

            var reloadedHandler = Reloaded;
            if (reloadedHandler != null)
                reloadedHandler(this, null);

            Updating = false;
        }

        /// <summary>
        /// Remembers the item in _hackDropLoad because the response carries only the equipment
        /// list, not which item went away.
        /// </summary>
        public void Drop(ItemModel item)
        {
            if (Updating) return;

            Updating = true;
            _hackDropLoad = item;

            My.MasterServer.Get(
              "api/Battlegrounds/Items/Drop" + "?itemId=" + ((IItemModelInternal)item).Dto.Id,
              Drop_HandleResponse);
        }

        private ItemModel _hackDropLoad;

        /// <summary>
        /// The dropped item leaves the inventory before equipment is re-synced; if the returned
        /// equipment still named it, the First lookup in the sync would throw.
        /// </summary>
        private void Drop_HandleResponse(MasterServer.ResponseToHttpTask task)
        {
            if (!task.Response.IsSuccessStatusCode)
            {
                OnCommunicationFailed(task);
                return;
            }

            // Read the dto.
            var data = (EquipmentCollectionDto)JsonConvert.DeserializeObject(task.Response.Content.ReadAsStringAsync().Result, typeof(EquipmentCollectionDto));

            // Remove from item model
            _itemModels.Remove(_hackDropLoad);

            // Update equipment model
            SyncEquipmentSlotsWithModel(data.Equipment);

            var equipmentChangedHandler = EquipmentChanged;

            if (equipmentChangedHandler != null)
                equipmentChangedHandler(this, null);

            var reloadedHandler = Reloaded;
            if (reloadedHandler != null)
                reloadedHandler(this, null);

            Updating = false;
        }

        // EquipmentModel classes
        public class EquipmentModel : IEquipmentModelInternal
        {
            /// <summary>
            /// Filled once in the constructor with one slot model per enum value.
            /// </summary>
            private readonly Dictionary<EquipmentSlot, EquipmentSlotModel> _slotModels;

            public EquipmentModel()
            {
                _slotModels = new Dictionary<EquipmentSlot, EquipmentSlotModel>();

                foreach (var obj in Enum.GetValues(typeof(EquipmentSlot)))
                {
                    var slot = (EquipmentSlot)obj;
                    IEquipmentSlotModelInternal internalModel = new EquipmentSlotModel();
                    internalModel.Slot = slot;
                    _slotModels[slot] = internalModel.AsPublic;
                }
            }

            /// <summary>
            /// Every defined EquipmentSlot value has an entry, so lookups throw only for values
            /// outside the enum.
            /// </summary>
            public EquipmentSlotModel this[EquipmentSlot slot] { get { return _slotModels[slot]; } }

            private IEquipmentModelInternal AsInternal { get { return this; } }

            EquipmentModel IEquipmentModelInternal.AsPublic { get { return this; } }
        }

        /// <summary>
        /// Public members read through the explicit interface; only a change of Item raises
        /// PropertyChanged, while Slot and Dto changes raise nothing.
        /// </summary>
        public class EquipmentSlotModel : IEquipmentSlotModelInternal,
            INotifyPropertyChanged
        {
            public EquipmentSlot Slot { get { return AsInternal.Slot; } }

            public ItemModel Item { get { return AsInternal.Item; } }

            // Events
            public event PropertyChangedEventHandler PropertyChanged;

            // Internal
            private ItemModel _item;

            private IEquipmentSlotModelInternal AsInternal { get { return this; } }

            EquipmentSlotModel IEquipmentSlotModelInternal.AsPublic { get { return this; } }

            EquipmentDto IEquipmentSlotModelInternal.Dto { get; set; }

            EquipmentSlot IEquipmentSlotModelInternal.Slot { get; set; }

            /// <summary>
            /// Writable only through the private interface, so ItemsModel is the only writer of
            /// slot contents.
            /// </summary>
            ItemModel IEquipmentSlotModelInternal.Item
            {
                get { return _item; }
                set
                {
                    // Equal references return early, so re-assigning the same item raises no
                    // notification.
                    if (_item == value)
                        return;

                    _item = value;
                    var handler = PropertyChanged;
                    if (handler != null)
                        handler.Invoke(this, e => e.Item);
                }
            }
        }

        /// <summary>
        /// Private to ItemsModel, keeping slot setters out of reach of consumers of the public
        /// model.
        /// </summary>
        private interface IEquipmentSlotModelInternal
        {
            EquipmentSlotModel AsPublic { get; }

            EquipmentDto Dto { get; set; }

            EquipmentSlot Slot { get; set; }

            ItemModel Item { get; set; }
        }

        private interface IEquipmentModelInternal
        {
            EquipmentModel AsPublic { get; }
        }
        
        // ItemsModel classes
        public class ItemModel : IItemModelInternal, INotifyPropertyChanged
        {
            // Properties
            public long Id { get { return AsInternal.Dto.Id; } }

            public ItemBlueprintType Type { get { return AsInternal.Dto.Type; } }

            /// <summary>
            /// A linked unlockable's name takes precedence over the DTO name.
            /// </summary>
            public string Name { get { return AsInternal.UnlockableItem == null ? AsInternal.Dto.Name : AsInternal.UnlockableItem.Name; } }

            public AbstractItemBlueprint Blueprint { get { return AsInternal.Blueprint; } }

            public MasterDataModel.UnlockableModel UnlockableItem { get { return AsInternal.UnlockableItem; } }

            /// <summary>
            /// Replaced with a new wrapper whenever the internal Parts collection instance changes.
            /// </summary>
            public ReadOnlyObservableCollection<MasterDataModel.PartModel> Parts { get; private set; }

            /// <summary>
            /// IsRegular and IsCrafted are always opposite, both derived from whether an unlockable
            /// is linked.
            /// </summary>
            public bool IsRegular { get { return AsInternal.UnlockableItem != null; } }

            public bool IsCrafted { get { return AsInternal.UnlockableItem == null; } }

            public bool IsEquipped { get { return AsInternal.IsEquipped; } }

            // Events
            public event PropertyChangedEventHandler PropertyChanged;

            // Internal
            private ItemDto _dto;

            private AbstractItemBlueprint _blueprint;

            private ObservableCollection<MasterDataModel.PartModel> _parts;

            private bool _isEquipped;

            private IItemModelInternal AsInternal { get { return this; } }

            ItemModel IItemModelInternal.AsPublic { get { return this; } }

            /// <summary>
            /// Compared by reference, so re-assigning the same DTO object does nothing.
            /// </summary>
            ItemDto IItemModelInternal.Dto
            {
                get { return _dto; }
                set
                {
                    if (_dto == value)
                        return;

                    var oldDto = _dto;
                    _dto = value;

                    // Name is notified unless both old and new DTOs exist with equal names; the
                    // first assignment from null always notifies.
                    if (!((oldDto != null) && (_dto != null) && (oldDto.Name == _dto.Name)))
                    {
                        var handler = PropertyChanged;
                        if (handler != null)
                            handler.Invoke(this, e => e.Name);
                    }
                }
            }

            AbstractItemBlueprint IItemModelInternal.Blueprint
            {
                get { return _blueprint; }
                set
                {
                    if (_blueprint == value)
                        return;

                    _blueprint = value;
                    var handler = PropertyChanged;
                    if (handler != null)
                        handler.Invoke(this, e => e.Blueprint);
                }
            }

            MasterDataModel.UnlockableModel IItemModelInternal.UnlockableItem { get; set; }

            /// <summary>
            /// Sets a new read-only wrapper or null to match, then raises a Parts change.
            /// </summary>
            ObservableCollection<MasterDataModel.PartModel> IItemModelInternal.Parts
            {
                get { return _parts; }
                set
                {
                    if (_parts == value)
                        return;

                    _parts = value;

                    // The wrapper reflects later Clear and Add calls on the same collection
                    // without a new notification from this setter.
                    if (_parts != null)
                        Parts = new ReadOnlyObservableCollection<MasterDataModel.PartModel>(_parts);
                    else
                        Parts = null;

                    var handler = PropertyChanged;
                    if (handler != null)
                        handler.Invoke(this, e => e.Parts);
                }
            }

            /// <summary>
            /// Set by the equipment sync; notifies only on an actual change.
            /// </summary>
            bool IItemModelInternal.IsEquipped
            {
                get { return _isEquipped; }
                set
                {
                    if (_isEquipped == value)
                        return;

                    _isEquipped = value;
                    var handler = PropertyChanged;
                    if (handler != null)
                        handler.Invoke(this, e => e.IsEquipped);
                }
            }
        }

        /// <summary>
        /// Private to ItemsModel, so item state can only be changed by the sync and response code
        /// in this class.
        /// </summary>
        private interface IItemModelInternal
        {
            ItemModel AsPublic { get; }

            ItemDto Dto { get; set; }

            AbstractItemBlueprint Blueprint { get; set; }

            MasterDataModel.UnlockableModel UnlockableItem { get; set; }

            ObservableCollection<MasterDataModel.PartModel> Parts { get; set; }

            bool IsEquipped { get; set; }
        }
    }
}
