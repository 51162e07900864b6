/*
 * Names the two ways an AI task can be processed: continuously or discretely.
 */
namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Ai.Tasks
{
    internal enum AiTaskProcessingType
    {
        Continuous,
        Discrete
    }
}
