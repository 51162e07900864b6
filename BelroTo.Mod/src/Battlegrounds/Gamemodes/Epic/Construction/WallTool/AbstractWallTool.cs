/*
 * Forms the base for wall-tool operations, which subclasses implement as input handling,
 * per-update state changes and cancellation. Each operation keeps the owning WallTool.
 */
using BelroTo.Sdk.Internals;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types;
using BelroTo.Sdk.Internals.Network;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Client;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Controllers;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Construction.WallTool
{
    /// <summary>
    /// The base class for wall building tool operation
    /// </summary>
    abstract class AbstractWallTool
    {
        protected WallTool WallTool;

        protected IWallDraft Draft;

        public abstract void ProcessInput();

        public abstract void UpdateState();

        public abstract void Cancel();

        /// <summary>
        /// Draft stays null until Start runs. After that it keeps the draft the WallTool held at
        /// that moment.
        /// </summary>
        public virtual void Start()
        {
            Draft = WallTool.Draft;
        }

        public AbstractWallTool(WallTool wallTool)
        {
            this.WallTool = wallTool;
        }
    }
}
