/*
 * Base state for timed character actions: the acting character, the world time it ends at, and a
 * validity check that subclasses may narrow.
 */
namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Processes
{
    using global::BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;


    class AbstractProcess
    {
        public EpicCharacter Character { get; set; }
        
        public double EndTime { get; set; }

        public virtual bool IsValid => true;
    }
}
