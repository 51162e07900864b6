/*
 * One scaffolding piece: its prop template name and its offset relative to the building's
 * transform.
 */
namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic
{
    using global::BelroTo.Sdk.Internals;

    class EpicBlueprintScaffolding
    {
        public string Name;

        public Transform Offset;

        public EpicBlueprintScaffolding()
        {
        }
    }
}
