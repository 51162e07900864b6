/*
 * Holds every loaded type definition for the mode in one list per kind. The latest instance is
 * exposed through the static Self, so the static lookups by machine name or id can reach it. The
 * constructor sets Self and creates the empty lists, EpicTypesClassesSetup fills them, and
 * Initialize then derives network bit widths from the list sizes. The generic lookups search the
 * list for the requested kind with First, so a miss throws. The non-generic lookup tries the lists
 * in turn and returns null on a miss.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.Actions;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.SettingUp
{
    class EpicTypesClasses
    {
        /// <summary>
        /// Overwritten by every construction, so static lookups always go to the newest instance,
        /// even while it is still being filled.
        /// </summary>
        public static EpicTypesClasses Self;

        /// <summary>
        /// These bit widths stay zero until Initialize computes them from the list counts with
        /// Netmsg.CalculateMessageSize.
        /// </summary>
        public static byte MaxPropTypeBits { get; private set; }
        public static byte MaxItemTypeBits { get; private set; }
        public static byte MaxResourceTypeBits { get; private set; }
        public static byte MaxTypeBits { get; private set; }

        public List<AbstractEpicType> AllInteractableTypes;
        public List<PropType> Props;
        public List<YieldType> Yields;
        public List<EpicItemType> Items;
        public List<EpicResourceType> Resources;
        public List<EpicBiome> Biomes;
        public List<HarvestingAction> HarvestingActions;
        public List<CraftingAction> CraftingActions;
        public List<BuildingAction> BuildingActions;
        public List<GroupType> Groups;
        public List<EpicScaffolding> Scaffoldings;
        /// <summary>
        /// Keyed by model Guid. Biomes is not created here; the loader assigns it.
        /// </summary>
        public Dictionary<Guid, List<EpicScaffolding>> ScaffoldingsDict;

        public EpicTypesClasses()
        {
            Self = this;

            Groups = new List<GroupType>();
            Yields = new List<YieldType>();
            Props = new List<PropType>();
            Items = new List<EpicItemType>();
            Resources = new List<EpicResourceType>();
            HarvestingActions = new List<HarvestingAction>();
            CraftingActions = new List<CraftingAction>();
            BuildingActions = new List<BuildingAction>();
            AllInteractableTypes = new List<AbstractEpicType>();
            Scaffoldings = new List<EpicScaffolding>();
            ScaffoldingsDict = new Dictionary<Guid, List<EpicScaffolding>>();
        }

        /// <summary>
        /// Counts are read only once, so this must run after the lists are filled; entries added
        /// later do not change the widths.
        /// </summary>
        public void Initialize()
        {
            MaxPropTypeBits = Netmsg.CalculateMessageSize(Props.Count);
            MaxItemTypeBits = Netmsg.CalculateMessageSize(Items.Count);
            MaxResourceTypeBits = Netmsg.CalculateMessageSize(Resources.Count);
            MaxTypeBits = Netmsg.CalculateMessageSize(AllInteractableTypes.Count);
        }

        /// <summary>
        /// Chooses a list by exact Type equality and reads the lists of Self. Any kind not listed
        /// falls back to AllInteractableTypes. First throws InvalidOperationException when nothing
        /// matches.
        /// </summary>
        private AbstractEpicType GetType(Type type, Func<AbstractEpicType, bool> predicate)
        {
            if(type == typeof(PropType))
                return Self.Props.First(predicate);
            if(type == typeof(YieldType))
                return Self.Yields.First(predicate);
            if(type == typeof(EpicItemType))
                return Self.Items.First(predicate);
            if(type == typeof(EpicResourceType))
                return Self.Resources.First(predicate);
            if(type == typeof(GroupType))
                return Self.Groups.First(predicate);
            if(type == typeof(HarvestingAction))
                return Self.HarvestingActions.First(predicate);
            if(type == typeof(CraftingAction))
                return Self.CraftingActions.First(predicate);
            if(type == typeof(BuildingAction))
                return Self.BuildingActions.First(predicate);
            return Self.AllInteractableTypes.First(predicate);
        }
        /// <summary>
        /// Tries AllInteractableTypes first, then the per-kind lists in the order written, and
        /// returns the first hit or null. When a name occurs in more than one list, the earlier
        /// list wins.
        /// </summary>
        private AbstractEpicType GetType(Func<AbstractEpicType, bool> predicate)
        {
            AbstractEpicType result = Self.AllInteractableTypes.FirstOrDefault(predicate);
            if(result == null)
                result = Self.Yields.FirstOrDefault(predicate);
            if(result == null)
                result = Self.Items.FirstOrDefault(predicate);
            if(result == null)
                result = Self.Resources.FirstOrDefault(predicate);
            if(result == null)
                result = Self.Groups.FirstOrDefault(predicate);
            if(result == null)
                result = Self.HarvestingActions.FirstOrDefault(predicate);
            if(result == null)
                result = Self.CraftingActions.FirstOrDefault(predicate);
            if(result == null)
                result = Self.Props.FirstOrDefault(predicate);
            return result;
        }
        /// <summary>
        /// TypeByName&lt;GroupType&gt;("GroupTree"), for example, searches only Groups and casts
        /// the hit to T.
        /// </summary>
        public static T TypeByName<T>(string name)
            where T : AbstractEpicType
        => (T)Self.GetType(typeof(T), (type) => type.MachineName == name);
        public static AbstractEpicType TypeByName(string name)
        => Self.GetType((type) => type.MachineName == name);
        /// <summary>
        /// Compares against each entry's Id; ItemInputEntry.FromNetmsg uses this to resolve ids
        /// received from the network.
        /// </summary>
        public static T TypeById<T>(int id)
            where T : AbstractEpicType
        => (T)Self.GetType(typeof(T), (type) => type.Id == id);
        /// <summary>
        /// Null until the loader assigns Biomes.
        /// </summary>
        public static List<EpicBiome> GetBiomes => Self.Biomes;
    }
}
