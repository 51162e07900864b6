/*
 * Lists the kinds of task an Epic-mode AI can be given, from idling to updating a construction
 * site.
 */
namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Ai.Tasks
{
    internal enum EpicAiTaskType
    {
        Idle,
        MoveToPoint,
        Craft,
        Gathering,
        Harvesting,
        DropToContainer,
        GetFromContainer,
        Production,
        ConstructionSiteUpdate,
    }
}
