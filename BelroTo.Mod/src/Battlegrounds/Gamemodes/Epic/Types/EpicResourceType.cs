/*
 * Resource type that only adds an "R." ToString prefix and grid id 4.
 */
namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types
{
    internal class EpicResourceType : AbstractEpicType
    {
        public override string ToString()
        {
            return "R." + Name;
        }

        internal override int GridId()
        {
            return 4;
        }
    }
}
