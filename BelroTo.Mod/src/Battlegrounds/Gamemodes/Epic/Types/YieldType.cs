/*
 * Yield type that only adds a "Y." ToString prefix and grid id 5.
 */
namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types
{
    internal class YieldType : AbstractEpicType
    {
        public override string ToString()
        {
            return "Y." + Name;
        }

        internal override int GridId()
        {
            return 5;
        }
    }
}
