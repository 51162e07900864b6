/*
 * Builds an EpicTypesClasses from a JSON file: parses the root object, then fills each list in a
 * fixed order. Initiate later builds the combined interactable list and computes the bit widths.
 * Order matters because group and prop filling resolve names through EpicTypesClasses' static
 * lookups, which read the Self set when the instance was constructed. Two early returns shorten
 * loading: loadItemsOnly stops after groups and items, and EpicCreateMap.Offline stops before
 * resources and actions. Each type gets a LocalId equal to its index in its own list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.Actions;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.SettingUp
{
    static class EpicTypesClassesSetup
    {
        internal static EpicTypesClasses Load(string filename, bool loadItemsOnly = false)
        {
            Game.Message("EpicTypesClasses Load");

            // Constructing the instance sets EpicTypesClasses.Self, which the TypeByName calls
            // inside the Fill methods depend on.
            EpicTypesClasses classes = new EpicTypesClasses();
            JObject root = JObject.Parse(File.ReadAllText(filename));

            FillGroups(classes, root["Groups"]);
            FillItems(classes, root["Items"]);
            // Returns with only groups and items filled; Initialize is not called on this path.
            if(loadItemsOnly)
                return classes;
            FillProps(classes, root["Props"]);
            FillYields(classes, root["Yields"]);
            classes.Biomes = root["Biomes"].ToObject<List<EpicBiome>>();
            // In offline mode the resource and action lists stay empty.
            if(EpicCreateMap.Offline)
                return classes;
            FillResources(classes, root["Resources"]);

            FillHarvestingActions(classes, root["HarvestingActions"]);
            FillCraftingActions(classes, root["CraftingActions"]);
            FillBuildingActions(classes, root["BuildingActions"]);
            return classes;
        }

        /// <summary>
        /// Works in two passes. The first creates every group so the second can resolve parent
        /// names, including parents defined later in the file. The second pass links each group to
        /// its parents and adds it to each parent's TypesInGroup.
        /// </summary>
        private static void FillGroups(EpicTypesClasses classes, JToken token)
        {
            // LocalId is read from the count before Add, so groups are numbered 0, 1, 2 in file
            // order.
            foreach(var item in token)
                classes.Groups.Add(new GroupType
                {
                    Name = item["Name"].ToString(),
                    MachineName = item["MachineName"].ToString(),
                    Groups = new List<GroupType>(),
                    LocalId = classes.Groups.Count
                });
            foreach(var item in token)
            {
                // If two groups share a MachineName, the lookup returns the first one.
                GroupType group = EpicTypesClasses.TypeByName<GroupType>(item["MachineName"].ToString());
                foreach(var i in item["Groups"])
                {
                    GroupType parent = EpicTypesClasses.TypeByName<GroupType>(i.ToString());
                    group.Groups.Add(parent);
                    parent.TypesInGroup.Add(group);
                }
            }

            // Every name looked up here must exist in the JSON Groups; TypeByName throws
            // otherwise.
            GroupType.GroupTree = EpicTypesClasses.TypeByName<GroupType>("GroupTree");
            GroupType.GroupRock = EpicTypesClasses.TypeByName<GroupType>("GroupRock");
            GroupType.GroupContainer = EpicTypesClasses.TypeByName<GroupType>("GroupContainer");
            GroupType.GroupHarvestable = EpicTypesClasses.TypeByName<GroupType>("GroupHarvestable");
            GroupType.GroupHome = EpicTypesClasses.TypeByName<GroupType>("GroupHome");
            GroupType.GroupProductionProp = EpicTypesClasses.TypeByName<GroupType>("GroupProductionProp");
            GroupType.GroupSettlementBase = EpicTypesClasses.TypeByName<GroupType>("GroupSettlementBase");
            GroupType.GroupWall = EpicTypesClasses.TypeByName<GroupType>("GroupWall");
            GroupType.GroupGate = EpicTypesClasses.TypeByName<GroupType>("GroupWall");
        }

        private static void FillYields(EpicTypesClasses classes, JToken token)
        {
            foreach(var item in token)
            {
                YieldType it = new YieldType();
                it.FromToken(item);
                // LocalId is assigned after FromToken, so it always ends up equal to the entry's
                // index in Yields.
                it.LocalId = classes.Yields.Count;
                classes.Yields.Add(it);
            }
        }

        private static void FillProps(EpicTypesClasses classes, JToken token)
        {
            foreach(var item in token)
            {
                PropType it = new PropType();
                it.FromToken(item);
                it.LocalId = classes.Props.Count;
                classes.Props.Add(it);
            }
            // These prop names must be present in the JSON Props; a missing one makes TypeByName
            // throw.
            PropType.LootingContainer = EpicTypesClasses.TypeByName<PropType>("PropCrate");
            PropType.ResourceContainer = EpicTypesClasses.TypeByName<PropType>("PropResourceContainer");
            PropType.ItemContainer = EpicTypesClasses.TypeByName<PropType>("PropItemContainer");
            PropType.BlueprintContainer = EpicTypesClasses.TypeByName<PropType>("PropBlueprintContainer");
            PropType.ConstructionSite = EpicTypesClasses.TypeByName<PropType>("PropConstructionSite");
        }

        private static void FillItems(EpicTypesClasses classes, JToken token)
        {
            foreach(var item in token)
            {
                EpicItemType it = new EpicItemType();
                it.FromToken(item);
                it.LocalId = classes.Items.Count;
                classes.Items.Add(it);
            }
        }

        private static void FillResources(EpicTypesClasses classes, JToken token)
        {
            foreach(var item in token)
            {
                EpicResourceType it = new EpicResourceType();
                it.FromToken(item);
                it.LocalId = classes.Resources.Count;
                classes.Resources.Add(it);
            }
        }

        /// <summary>
        /// Parses each token into an EpicScaffolding and appends it to Scaffoldings.
        /// </summary>
        private static void FillScaffoldings(EpicTypesClasses classes, JToken token)
        {
            foreach(var item in token)
            {
                EpicScaffolding scaffolding = new EpicScaffolding();
                scaffolding.FromToken(item);
                classes.Scaffoldings.Add(scaffolding);
            }
        }

        /// <summary>
        /// Maps each distinct stage model Guid to the shared Scaffoldings list, so all keys point
        /// at the same list object. A Guid already present is skipped, and stages with a null Model
        /// are ignored.
        /// </summary>
        private static void FillScaffoldingsDict(EpicTypesClasses classes)
        {
            classes.BuildingActions.ForEach((a) => a.Stages.ForEach((s) =>
            {
                if(s.Model != null && !classes.ScaffoldingsDict.ContainsKey(s.Model.Guid))
                {
                    classes.ScaffoldingsDict.Add(s.Model.Guid, classes.Scaffoldings);
                }
            }));
        }

        private static void FillHarvestingActions(EpicTypesClasses classes, JToken token)
        {
            // The counter restarts at zero for each action kind, so Id equals LocalId here and the
            // same ids repeat across harvesting, crafting and building actions.
            int id = 0;
            foreach(var item in token)
            {
                HarvestingAction it = new HarvestingAction();
                it.FromToken(item);
                it.Id = id++;
                it.LocalId = classes.HarvestingActions.Count;
                classes.HarvestingActions.Add(it);
            }
        }

        private static void FillCraftingActions(EpicTypesClasses classes, JToken token)
        {
            int id = 0;
            foreach(var item in token)
            {
                CraftingAction it = new CraftingAction();
                it.FromToken(item);
                it.Id = id++;
                it.LocalId = classes.CraftingActions.Count;
                classes.CraftingActions.Add(it);
            }
        }

        private static void FillBuildingActions(EpicTypesClasses classes, JToken token)
        {
            int id = 0;
            foreach(var item in token)
            {
                BuildingAction it = new BuildingAction();
                it.FromToken(item);
                it.Id = id++;
                it.LocalId = classes.BuildingActions.Count;
                classes.BuildingActions.Add(it);
            }
        }

        /// <summary>
        /// Computes the derived data in place and returns the same instance it was given.
        /// </summary>
        internal static EpicTypesClasses Initiate(EpicTypesClasses resources)
        {
            CalculateAll(resources);
            return resources;
        }

        private static void CalculateAll(EpicTypesClasses resources)
        {
            // Replaces the list made by the constructor with yields, props, items, resources and
            // crafting actions, in that order. Groups, harvesting actions and building actions are
            // not included. Its count drives MaxTypeBits.
            resources.AllInteractableTypes = new List<AbstractEpicType>()
                .Concat(resources.Yields)
                .Concat(resources.Props)
                .Concat(resources.Items)
                .Concat(resources.Resources)
                .Concat(resources.CraftingActions)
            .ToList();
            // Runs after the combined list is built, so MaxTypeBits reflects that list's size.
            resources.Initialize();
            Engine.Log(default(LogType), resources.AllInteractableTypes.Count + " allinteracts");
        }
    }
}
