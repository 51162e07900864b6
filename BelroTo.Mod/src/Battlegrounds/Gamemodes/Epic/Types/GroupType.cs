/*
 * Group type that records its member types; its static fields name groups that this class never
 * assigns.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types
{
    internal class GroupType : AbstractEpicType
    {
        public static GroupType GroupTree;
        public static GroupType GroupRock;
        public static GroupType GroupBush;


        public static GroupType GroupContainer;
        public static GroupType GroupHarvestable;
        public static GroupType GroupHome;
        public static GroupType GroupProductionProp;
        public static GroupType GroupSettlementBase;
        public static GroupType GroupWall;
        public static GroupType GroupGate;

        /// <summary>
        /// Filled by AbstractEpicType.FromToken as each member loads, and skipped by JSON
        /// serialization.
        /// </summary>
        [JsonIgnore] public List<AbstractEpicType> TypesInGroup = new List<AbstractEpicType>();
    }
}
