/*
 * Active tool while no mode is chosen; all four overrides do nothing, so WallTool can call its
 * current tool without a null check.
 */
namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Construction.WallTool
{
    class WallToolNone : AbstractWallTool
    {
        public WallToolNone(WallTool wallTool) : base(wallTool)
        {
        }

        public override void Start()
        {
        }

        public override void ProcessInput()
        {
        }

        public override void UpdateState()
        {
        }

        public override void Cancel()
        {
        }
    }
}
