/*
 * Builds an observable, in-memory view of barracks master data from a BarracksMasterDataDto:
 * parts, unlockable items and perks. Init fills parts first, then unlockables, then perks. Each
 * unlockable's part list and requirement links are found by looking ids up in the collections
 * already built. Each model exposes read-only public members, and its state can be set only
 * through a nested internal interface that it implements explicitly, so the builder casts to that
 * interface while constructing it. Listeners learn that loading is complete through
 * InitializedChanged, which is raised when the first Init finishes.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Collections.Generic;
using BelroTo.Common.Battlegrounds.Dto;
using BelroTo.Sdk;

namespace BelroTo.Mod.Systems.Barracks
{
    internal class MasterDataModel
    {
        /// <summary>
        /// Write side of UnlockableModel. Its members are implemented explicitly, so code must cast
        /// to this interface to set them, and the public properties stay read-only.
        /// </summary>
        public interface IUnlockableModelInternal
        {
            UnlockableModel AsPublic { get; }
            UnlockableItemDto UnlockableDto { get; set; }
            UnlockableItemProgressDto ProgressDto { get; set; }

            string Name { get; set; }
            int Level { get; set; }

            AbstractItemBlueprint Blueprint { get; set; }

            ObservableCollection<PartModel> Parts { get; set; }
            ObservableCollection<UnlockableModel> Requires { get; set; }
            ObservableCollection<UnlockableModel> Unlocks { get; set; }
        }


        /// <summary>
        /// Write side of PartModel, reached by casting, so a part's DTO and game-side part are set
        /// only during construction.
        /// </summary>
        private interface IPartModelInternal
        {
            PartModel AsPublic { get; }
            ItemPartDto Dto { get; set; }

            AbstractItemPart Iso { get; set; }
        }


        public class PartModel : IPartModelInternal
        {
            PartModel IPartModelInternal.AsPublic => this;
            ItemPartDto IPartModelInternal.Dto { get; set; }

            AbstractItemPart IPartModelInternal.Iso { get; set; }


            /// <summary>
            /// Id and Type read from the DTO and Name from Iso, so they fail until InitParts has
            /// assigned both.
            /// </summary>
            public long Id => AsInternal.Dto.Id;
            public ItemPartEnum Type => AsInternal.Dto.Type;

            public string Name => AsInternal.Iso.Name;

            public AbstractItemPart Iso => AsInternal.Iso;

            public override string ToString()
            {
                return Name;
            }

            private IPartModelInternal AsInternal => this;
        }


        public class UnlockableModel : IUnlockableModelInternal, INotifyPropertyChanged
        {
            UnlockableModel IUnlockableModelInternal.AsPublic => this;
            UnlockableItemDto IUnlockableModelInternal.UnlockableDto { get; set; }

            /// <summary>
            /// Progress is computed from this DTO, so assigning a different instance notifies
            /// listeners with a selector for Progress. Assigning the same reference does nothing.
            /// </summary>
            UnlockableItemProgressDto IUnlockableModelInternal.ProgressDto
            {
                get { return _progressDto; }
                set
                {
                    if (_progressDto == value) return;
                    _progressDto = value;
                    PropertyChanged?.Invoke(this, e => e.Progress);
                }
            }

            private UnlockableItemProgressDto _progressDto;

            public event PropertyChangedEventHandler PropertyChanged;

            string IUnlockableModelInternal.Name { get; set; }

            int IUnlockableModelInternal.Level { get; set; }

            AbstractItemBlueprint IUnlockableModelInternal.Blueprint { get; set; }

            /// <summary>
            /// The setter wraps the new collection in a ReadOnlyObservableCollection exposed as the
            /// public Parts. Consumers see later Add calls on the inner collection but cannot
            /// modify it, and assigning null also clears the public wrapper.
            /// </summary>
            ObservableCollection<PartModel> IUnlockableModelInternal.Parts
            {
                get { return _parts; }
                set
                {
                    if (_parts == value) return;
                    _parts = value;
                    Parts = _parts != null ? new ReadOnlyObservableCollection<PartModel>(_parts) : null;
                    PropertyChanged?.Invoke(this, e => e.Parts);
                }
            }

            private ObservableCollection<PartModel> _parts;

            /// <summary>
            /// Same wrapping as Parts: the public Requires mirrors this collection.
            /// </summary>
            ObservableCollection<UnlockableModel> IUnlockableModelInternal.Requires
            {
                get { return _requires; }
                set
                {
                    if (_requires == value) return;
                    _requires = value;
                    Requires = _requires != null ? new ReadOnlyObservableCollection<UnlockableModel>(_requires) : null;
                    PropertyChanged?.Invoke(this, e => e.Requires);
                }
            }

            private ObservableCollection<UnlockableModel> _requires;

            /// <summary>
            /// Same wrapping again: the public Unlocks mirrors this collection.
            /// </summary>
            ObservableCollection<UnlockableModel> IUnlockableModelInternal.Unlocks
            {
                get { return _unlocks; }
                set
                {
                    if (_unlocks == value) return;
                    _unlocks = value;
                    Unlocks = _unlocks != null ? new ReadOnlyObservableCollection<UnlockableModel>(_unlocks) : null;
                    PropertyChanged?.Invoke(this, e => e.Unlocks);
                }
            }

            private ObservableCollection<UnlockableModel> _unlocks;

            public long Id => AsInternal.UnlockableDto.Id;
            public ItemBlueprintType Type => AsInternal.UnlockableDto.Type;

            public string Name => AsInternal.Name;

            public int Level => AsInternal.Level;

            public AbstractItemBlueprint Blueprint => AsInternal.Blueprint;

            public long Threshold => AsInternal.UnlockableDto.Threshold;

            public ReadOnlyObservableCollection<PartModel> Parts { get; private set; }
            public ReadOnlyObservableCollection<UnlockableModel> Requires { get; private set; }
            public ReadOnlyObservableCollection<UnlockableModel> Unlocks { get; private set; }
            /// <summary>
            /// Progress falls back to 0 while no progress DTO has been set.
            /// </summary>
            public long Progress => AsInternal.ProgressDto?.Progress ?? 0;

            private IUnlockableModelInternal AsInternal => this;
        }


        private ObservableCollection<PartModel> _partModels;
        private ObservableCollection<UnlockableModel> _unlockableModels;
        private ObservableCollection<PerkDto> _perkModels;

        private bool _initialized;



        /// <summary>
        /// The collections are created once here and never replaced, so views bound to Parts,
        /// Unlockables or Perks keep receiving additions.
        /// </summary>
        public MasterDataModel()
        {
            _partModels = new ObservableCollection<PartModel>();
            _unlockableModels = new ObservableCollection<UnlockableModel>();
            _perkModels = new ObservableCollection<PerkDto>();
        }


        /// <summary>
        /// Only the first call takes effect, and later calls return at once even with different
        /// data. Parts must be built before unlockables because InitUnlockables looks parts up by
        /// id in _partModels.
        /// </summary>
        public void Init(BarracksMasterDataDto data)
        {
            if (Initialized) return;

            InitParts(data.Parts);
            InitUnlockables(data.Unlockables);
            InitPerks(data.Perks);

            Initialized = true;
        }


        /// <summary>
        /// InitializedChanged is raised only when the value actually changes, which here happens
        /// once, at the end of the first Init.
        /// </summary>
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

        public event EventHandler<bool> InitializedChanged;


        public ObservableCollection<PartModel> Parts => _partModels;

        public ObservableCollection<UnlockableModel> Unlockables => _unlockableModels;

        public ObservableCollection<PerkDto> Perks => _perkModels;


        /// <summary>
        /// Creates one PartModel per DTO, in input order, and resolves the game-side part from the
        /// DTO's ItemKey.
        /// </summary>
        private void InitParts(List<ItemPartDto> dtos)
        {
            foreach (ItemPartDto partDto in dtos)
            {
                IPartModelInternal part = new PartModel();
                part.Dto = partDto;
                part.Iso = Items.PartByKey(partDto.ItemKey);

                _partModels.Add(part.AsPublic);
            }
        }

        /// <summary>
        /// Runs in two passes. The first creates every model with its parts, title-cased name,
        /// blueprint and empty link collections. The second can then find any required item by id,
        /// wherever it appears in the list.
        /// </summary>
        private void InitUnlockables(List<UnlockableItemDto> dtos)
        {
            foreach (UnlockableItemDto dto in dtos)
            {
                IUnlockableModelInternal unlocks = new UnlockableModel();
                unlocks.UnlockableDto = dto;
                unlocks.Parts = new ObservableCollection<PartModel>();
                foreach (long partId in dto.PartIds)
                {
                    // First throws InvalidOperationException when no part has the id, so every
                    // PartIds entry must name a part from the same data.
                    unlocks.Parts.Add(_partModels.First(e => ((IPartModelInternal)e).Dto.Id == partId));
                }
                // Title-casing uses the invariant culture, so "iron sword" becomes "Iron Sword",
                // while words already in all capitals stay unchanged.
                unlocks.Name = CultureInfo.InvariantCulture.TextInfo.ToTitleCase(dto.Name);
                unlocks.Blueprint = Items.BlueprintByKey(dto.ItemKey);
                unlocks.Requires = new ObservableCollection<UnlockableModel>();
                unlocks.Unlocks = new ObservableCollection<UnlockableModel>();

                _unlockableModels.Add(unlocks.AsPublic);
            }

            foreach (UnlockableItemDto dto in dtos)
            {
                // Items without requirements keep Level 0 and an empty Requires list. They can
                // still gain entries in Unlocks from items that require them.
                if(dto.RequireIds == null || dto.RequireIds.Count == 0) continue;

                IUnlockableModelInternal unlocks = _unlockableModels.First(e => ((IUnlockableModelInternal)e).UnlockableDto.Id == dto.Id);

                UnlockableItemDto parent = dto;
                // Level counts the steps along the chain formed by each item's first requirement
                // only. Example: if C requires B, and B requires A, which requires nothing, then C
                // gets Level 2 and B gets Level 1.
                while (parent.RequireIds != null && parent.RequireIds.Count > 0)
                {
                    unlocks.Level += 1;
                    parent = dtos.First(e => e.Id == parent.RequireIds.First());
                }

                // Links are recorded in both directions: this item lists each requirement in
                // Requires, and each requirement lists this item in Unlocks.
                foreach (var requireId in dto.RequireIds)
                {
                    var unlockableModel = _unlockableModels.First(e => ((IUnlockableModelInternal)e).UnlockableDto.Id == requireId);

                    unlocks.Requires.Add(unlockableModel);
                    ((IUnlockableModelInternal)unlockableModel).Unlocks.Add(unlocks.AsPublic);
                }
            }
        }

        /// <summary>
        /// Perk DTOs are added as they are, without wrapping.
        /// </summary>
        private void InitPerks(List<PerkDto> dtos)
        {
            foreach (PerkDto dto in dtos)
            {
                _perkModels.Add(dto);
            }
        }
    }
}
