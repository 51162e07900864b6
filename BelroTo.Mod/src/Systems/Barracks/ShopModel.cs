/*
 * Presents the barracks shop's buyable and sellable items by combining master data, the
 * character's currency and the inventory. The constructor subscribes to the three source models'
 * InitializedChanged events. Init proceeds only once all three report initialized; it builds one
 * ItemModel per priced unlockable, then derives ownership and buy/sell flags. After that,
 * inventory collection changes and currency changes keep those flags current. Buy and sell
 * requests go to the master server, and Updating blocks overlapping requests until a response
 * handler refreshes the character and inventory or reports a failure.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Newtonsoft.Json;
using BelroTo.Common.Battlegrounds.Dto;
using BelroTo.Mod.Utils;
using BelroTo.Sdk;

namespace BelroTo.Mod.Systems.Barracks
{
    internal class ShopModel
    {
        /// <summary>
        /// Write side of ItemModel, implemented explicitly so that only code which casts to it,
        /// such as this class's sync methods, can change an item's state.
        /// </summary>
        private interface IItemModelInternal
        {
            ItemModel AsPublic { get; }
            MasterDataModel.UnlockableModel MasterDataItem { get; set; }
            ItemsModel.ItemModel InventoryItem { get; set; }
            bool Owned { get; set; }
            bool CanBuy { get; set; }
            int Cost { get; set; }
            bool CanSell { get; set; }
            int Value { get; set; }
        }


        public class ItemModel : IItemModelInternal, INotifyPropertyChanged
        {
            private MasterDataModel.UnlockableModel _masterDataItem;
            private ItemsModel.ItemModel _inventoryItem;
            private bool _owned;
            private bool _canBuy;
            private bool _canSell;
            private int _cost;
            private int _value;


            ItemModel IItemModelInternal.AsPublic => this;

            /// <summary>
            /// Each setter ignores an unchanged value and otherwise notifies listeners with a
            /// selector for the matching public property, so bindings refresh only on real changes.
            /// </summary>
            MasterDataModel.UnlockableModel IItemModelInternal.MasterDataItem
            {
                get { return _masterDataItem; }
                set
                {
                    if (_masterDataItem == value) return;
                    _masterDataItem = value;
                    PropertyChanged?.Invoke(this, e => e.MasterDataItem);
                }
            }

            ItemsModel.ItemModel IItemModelInternal.InventoryItem
            {
                get { return _inventoryItem; }
                set
                {
                    if (_inventoryItem == value) return;
                    _inventoryItem = value;
                    PropertyChanged?.Invoke(this, e => e.InventoryItem);
                }
            }

            bool IItemModelInternal.Owned
            {
                get { return _owned; }
                set
                {
                    if (_owned == value) return;
                    _owned = value;
                    PropertyChanged?.Invoke(this, e => e.Owned);
                }
            }

            bool IItemModelInternal.CanBuy
            {
                get { return _canBuy; }
                set
                {
                    if (_canBuy == value) return;
                    _canBuy = value;
                    PropertyChanged?.Invoke(this, e => e.CanBuy);
                }
            }

            bool IItemModelInternal.CanSell
            {
                get { return _canSell; }
                set
                {
                    if (_canSell == value) return;
                    _canSell = value;
                    PropertyChanged?.Invoke(this, e => e.CanSell);
                }
            }

            int IItemModelInternal.Cost
            {
                get { return _cost; }
                set
                {
                    if (_cost == value) return;
                    _cost = value;
                    PropertyChanged?.Invoke(this, e => e.Cost);
                }
            }

            int IItemModelInternal.Value
            {
                get { return _value; }
                set
                {
                    if (_value == value) return;
                    _value = value;
                    PropertyChanged?.Invoke(this, e => e.Value);
                }
            }


            public MasterDataModel.UnlockableModel MasterDataItem => AsInternal.MasterDataItem;
            public ItemsModel.ItemModel InventoryItem => AsInternal.InventoryItem;
            public bool Owned => AsInternal.Owned;
            public bool CanBuy => AsInternal.CanBuy;
            public bool CanSell => AsInternal.CanSell;
            public int Cost => AsInternal.Cost;
            public int Value => AsInternal.Value;

            public event PropertyChangedEventHandler PropertyChanged;

            private IItemModelInternal AsInternal => this;
        }


        private readonly MasterServer _masterServer;


        private bool _initialized;
        /// <summary>
        /// Set while a buy or sell request awaits its response.
        /// </summary>
        private bool _updating;


        /// <summary>
        /// Filled by SyncItems during Init, after which items are updated in place.
        /// </summary>
        public ObservableCollection<ItemModel> Items { get; } = new ObservableCollection<ItemModel>();


        /// <summary>
        /// Init is tried immediately and again whenever a source model reports becoming
        /// initialized, so the shop becomes ready whichever of the three finishes last.
        /// </summary>
        public ShopModel(MasterServer masterServer, MasterDataModel masterData, CharactersModel character, ItemsModel inventory)
        {
            _masterServer = masterServer;
            MasterData = masterData;
            Character = character;
            Inventory = inventory;
            MasterData.InitializedChanged += DependentModelInitializedChanged;
            Character.InitializedChanged += DependentModelInitializedChanged;
            Inventory.InitializedChanged += DependentModelInitializedChanged;

            Init();
        }


        public bool Initialized
        {
            get { return _initialized; }
            private set
            {
                if (_initialized == value) return;
                _initialized = value;
                InitializedChanged?.Invoke(this, _initialized);
            }
        }

        public bool Updating
        {
            get { return _updating; }
            private set
            {
                if (_updating == value) return;
                _updating = value;
                UpdatingChanged?.Invoke(this, _updating);
            }
        }


        public MasterDataModel MasterData { get; }

        public CharactersModel Character { get; }

        public ItemsModel Inventory { get; }


        public event EventHandler<bool> InitializedChanged;
        public event EventHandler<bool> UpdatingChanged;
        public event EventHandler<string> CommunicationFailed;


        /// <summary>
        /// A call made while a request is pending is dropped silently. The request names the
        /// character by Character.General.Id and the item by its master data id, with an empty
        /// body.
        /// </summary>
        public void BuyItem(ItemModel item)
        {
            if(Updating) return;
            Updating = true;
            _masterServer.Post(string.Format("api/Battlegrounds/Shop/Buy/{0}?masterdataitemid={1}", Character.General.Id, item.MasterDataItem.Id), "", BuyItem_HandleResponse, null, true, false);
        }

        /// <summary>
        /// On success the response carries fresh character and inventory data, and re-initializing
        /// those models updates currency and ownership. Those changes reach the items through the
        /// subscriptions made in Init. The body is read synchronously through Result.
        /// </summary>
        private void BuyItem_HandleResponse(MasterServer.ResponseToHttpTask task)
        {
            if (!task.Response.IsSuccessStatusCode)
            {
                OnCommunicationFailed(task);
                return;
            }
            BarracksPartialDataDto dto = JsonConvert.DeserializeObject<BarracksPartialDataDto>(task.Response.Content.ReadAsStringAsync().Result);
            Character.Init(dto.Character);
            Inventory.Init(dto.Items);
            Updating = false;
        }

        /// <summary>
        /// Selling uses the inventory entry's id rather than the master data id, so it needs an
        /// owned item whose InventoryItem is set.
        /// </summary>
        public void SellItem(ItemModel item)
        {
            if(Updating) return;
            Updating = true;
            _masterServer.Post(string.Format("api/Battlegrounds/Shop/Sell/{0}?inventoryitemid={1}", Character.General.Id, item.InventoryItem.Id), "", SellItem_HandleResponse, null, true, false);
        }

        /// <summary>
        /// Replaces character and inventory data from the returned DTO, as the buy handler does.
        /// </summary>
        private void SellItem_HandleResponse(MasterServer.ResponseToHttpTask task)
        {
            if (!task.Response.IsSuccessStatusCode)
            {
                OnCommunicationFailed(task);
                return;
            }
            BarracksPartialDataDto dto = JsonConvert.DeserializeObject<BarracksPartialDataDto>(task.Response.Content.ReadAsStringAsync().Result);
            Character.Init(dto.Character);
            Inventory.Init(dto.Items);
            Updating = false;
        }


        /// <summary>
        /// Only a change to initialized triggers Init. A model becoming uninitialized leaves the
        /// shop as it is.
        /// </summary>
        private void DependentModelInitializedChanged(object sender, bool e)
        {
            if (e)
            {
                Init();
            }
        }

        /// <summary>
        /// Returns early until all three sources are initialized. Order matters: SyncItems creates
        /// the items, SyncInventory sets ownership and flags, and SyncCharacter refreshes CanBuy
        /// for unowned items. Event handlers are attached only after this first full sync.
        /// </summary>
        private void Init()
        {
            if (!MasterData.Initialized || !Character.Initialized || !Inventory.Initialized) return;

            SyncItems();
            SyncInventory();
            SyncCharacter();

            Inventory.Inventory.CollectionChanged += InventoryCollectionChanged;
            Character.Points.PropertyChanged += CharacterPointsPropertyChanged;

            Initialized = true;
            Updating = false;
        }

        private void InventoryCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            SyncInventory();
        }

        /// <summary>
        /// Only Currency changes matter here, because currency is the only input to CanBuy besides
        /// ownership.
        /// </summary>
        private void CharacterPointsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Currency")
            {
                SyncCharacter();
            }
        }

        private void SyncItems()
        {
            foreach (MasterDataModel.UnlockableModel masterDataModel in MasterData.Unlockables)
            {
                // Unlockables with a threshold of zero or less are not sold. Cost is the threshold
                // cast to int, and Value, the sell price, is half the cost rounded down but at
                // least 1. A threshold of 5 gives cost 5 and value 2, and a threshold of 1 gives
                // value 1.
                if (masterDataModel.Threshold <= 0) continue;
                IItemModelInternal item = new ItemModel();
                item.MasterDataItem = masterDataModel;
                item.Cost = (int)masterDataModel.Threshold;
                item.Value = Math.Max(item.Cost / 2, 1);
                Items.Add(item.AsPublic);
            }
        }

        private void SyncInventory()
        {
            foreach (ItemModel item in Items)
            {
                IItemModelInternal itemInternal = item;
                // Ownership comes from matching an inventory entry's UnlockableItem to this item's
                // master data model by reference, and FirstOrDefault takes the first such entry.
                ItemsModel.ItemModel itemModel = Inventory.Inventory.FirstOrDefault(e => e.UnlockableItem == item.MasterDataItem);
                // Owned items can only be sold. Unowned ones can only be bought, and only when
                // currency covers the cost: 100 currency buys an item costing 100 but not one
                // costing 101.
                if (itemModel != null)
                {
                    itemInternal.Owned = true;
                    itemInternal.InventoryItem = itemModel;
                    itemInternal.CanBuy = false;
                    itemInternal.CanSell = true;
                }
                else
                {
                    itemInternal.Owned = false;
                    itemInternal.InventoryItem = null;
                    itemInternal.CanBuy = Character.Points.Currency >= itemInternal.Cost;
                    itemInternal.CanSell = false;
                }
            }
        }

        private void SyncCharacter()
        {
            foreach (ItemModel item in Items)
            {
                // Owned items keep the CanBuy value of false set by SyncInventory.
                if (item.Owned) continue;
                IItemModelInternal itemInternal = item;
                itemInternal.CanBuy = Character.Points.Currency >= itemInternal.Cost;
            }
        }

        /// <summary>
        /// Clears Updating first so a new request can be sent. It then takes the reason from the
        /// response body, falling back to the status code name and finally to "Unknown error",
        /// before raising CommunicationFailed.
        /// </summary>
        private void OnCommunicationFailed(MasterServer.ResponseToHttpTask task)
        {
            Updating = false;
            string reason = "";
            if (task.Response != null && task.Response.Content != null)
            {
                reason = task.Response.Content.ReadAsStringAsync().Result;
            }
            if (String.IsNullOrEmpty(reason))
            {
                reason = task.Response.StatusCode.ToString();
            }
            if (String.IsNullOrEmpty(reason))
            {
                reason = "Unknown error";
            }
            CommunicationFailed?.Invoke(this, reason);
        }
    }
}
