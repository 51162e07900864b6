/*
 * Holds the data for one fortifying wagon: its entity model, owning team id, end point and
 * interaction radius. All of these are plain settable properties with no logic.
 */
namespace BelroTo.Mod.GameModes.ConquestBattle
{
    public class FortifyingWagon
    {
        public Sdk.Internals.Entity Model
        {
            get;
            set;
        }

        public int TeamId
        {
            get;
            set;
        }

        public Sdk.Internals.Vector3 EndPoint
        {
            get;
            set;
        }

        public int InteractionRadius
        {
            get;
            set;
        }
    }
}
