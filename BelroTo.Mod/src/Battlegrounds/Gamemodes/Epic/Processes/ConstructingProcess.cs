/*
 * Tracks one character's work on a single stage of a construction site. CheckEligibility requires
 * the character to stay within 50 units of where the work began and still hold every tool. It also
 * requires the site to still be at the same stage, with enough resources in its container for that
 * stage. GetProgress derives a completion fraction from EndTime and the stage's completion time.
 */
namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Processes
{
    using global::BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;
    using global::BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities.Props;
    using global::BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid;
    using global::BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.Actions;
    using global::BelroTo.Sdk.Internals;

    using System;
    using System.Collections.Generic;
    using System.Linq;

    class ConstructingProcess : AbstractProcess
    {
        public PropGridCellObject PropObject { get; set; }

        public BuildingAction BuildingAction { get; set; }

        public int StageIndex { get; set; }

        public List<EpicResource> Resources { get; set; }

        public List<EpicItem> Tools { get; set; }

        public Vector3 AgentsPosition { get; set; }

        public float CurrentInterval { get; set; }

        public bool CheckEligibility()
        {
            // The allowed drift here is 50 units, far wider than the 0.5 used by crafting and
            // harvesting.
            if (GeomHelper.GetDistance(this.AgentsPosition, this.Character.PositionOrigin) > 50)
            {
                return false;
            }

            // TOOOL CHECK
            if (this.Tools.Any(item => this.Character.ContainedItems.Contains(item) == false))
            {
                return false;
            }

            // RESOURCE CHECK
            ConstructionSiteProp constructionSite = (ConstructionSiteProp)this.PropObject.Prop;

            // A different stage means the site changed after this process began, so the process no
            // longer applies.
            if (constructionSite.Stage != this.StageIndex)
            {
                return false; // it seems like it was updated
            }

            // Only the sufficient flag decides the result; the container's resources are passed as
            // two separate list copies.
            global::BelroTo.Mod.Converters.GetResourcesForConstruction(this.BuildingAction.Stages[constructionSite.Stage].Resources, constructionSite.Container.Resources.ToList(), constructionSite.Container.Resources.ToList(), out bool sufficient, out var all);
            return sufficient;
        }

        public float GetProgress()
        {
            // Start time is EndTime minus the stage duration; with duration 20, EndTime 100 and
            // time 90, progress is (90 - 100 + 20) / 20 = 0.5. The value is not clamped, so it
            // exceeds 1 after EndTime.
            var progress = (float)(World.Time - this.EndTime +
                                        this.BuildingAction.Stages[this.StageIndex].TimeToComplete) / this.BuildingAction.Stages[this.StageIndex].TimeToComplete;
            Game.Message("GetProgress  is " + progress);
            return progress;
        }

        /// <summary>
        /// CheckEligibility casts the prop to ConstructionSiteProp, so callers need this to be true
        /// first.
        /// </summary>
        public override bool IsValid => this.PropObject.Prop is ConstructionSiteProp;
    }
}
