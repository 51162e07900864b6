/*
 * Builds one instance of each gameplay controller for the Epic game mode and exposes them through
 * static properties, so other code reaches, for example, crafting as EpicControllers.Crafting
 * without holding a reference. The constructor stores the instance in a static field, and every
 * accessor dereferences it, so an instance must exist before any accessor or OnAgentKilled is
 * used. OnAgentKilled is the one shared cleanup path: it tells four of the controllers to drop
 * whatever the dead character was doing.
 */
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Processes;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.RandomPropsSpawner;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Controllers
{
    internal class EpicControllers
    {
        /// <summary>
        /// Holds the most recently constructed instance. A second construction replaces it, and the
        /// static accessors then return the new instance's controllers. Before any construction it
        /// is null, so every accessor would throw.
        /// </summary>
        private static EpicControllers _self;


        private readonly RandomResourceSpawnController _randomResourceSpawnController;
        private readonly EpicInventoryManagementController _inventoryManagementController;
        private readonly EpicHarvestingController _epicHarvestingController;
        private readonly EpicCraftingController _epicCraftingController;
        private readonly EpicConstructingController _epicConstructingController;
        private readonly EpicDeadAgentsController _epicDeadAgentsController;
        private readonly EpicContainersController _epicContainersController;
        private readonly EpicAiController _epicAiController;
        private readonly AnimationController _animationController;
        private readonly EpicOwnershipController _epicOwnershipController;
        private readonly EpicSettlementsController _epicSettlementsController;
        private readonly EpicWallsController _epicWallsController;
        private readonly EpicFactionController _epicFactionController;
        private readonly EpicTransactionsController _epicTransactionsController;

        public EpicControllers()
        {
            // The instance is published before the controllers are created. If a controller's
            // constructor reads another accessor, it gets this instance with that field still null
            // when its assignment has not run yet.
            _self = this;
            // Some controllers register frame callbacks in their constructors (crafting on frame
            // end, harvesting on frame start). Creating these instances therefore also hooks them
            // into the battle loop.
            _inventoryManagementController = new EpicInventoryManagementController();
            _epicHarvestingController = new EpicHarvestingController();
            _epicCraftingController = new EpicCraftingController();
            _epicConstructingController = new EpicConstructingController();
            _epicDeadAgentsController = new EpicDeadAgentsController();
            _epicContainersController = new EpicContainersController();
            _randomResourceSpawnController = new RandomResourceSpawnController();
            _epicAiController = new EpicAiController();
            _animationController = new AnimationController();
            _epicOwnershipController = new EpicOwnershipController();
            _epicSettlementsController = new EpicSettlementsController();
            _epicWallsController = new EpicWallsController();
            _epicFactionController = new EpicFactionController();
            _epicTransactionsController = new EpicTransactionsController();
        }

        /// <summary>
        /// Cancels the killed character's harvesting, construction, crafting and container
        /// interactions, in that order. The other controllers are not called here.
        /// </summary>
        public static void OnAgentKilled(EpicCharacter character)
        {
            _self._epicHarvestingController.StopHarvestingForAgent(character);
            _self._epicConstructingController.StopConstructionProcessByAgent(character);
            _self._epicCraftingController.StopCraftingForAgent(character);
            _self._epicContainersController.StopInteractionsForAgent(character);
        }

        public static EpicInventoryManagementController InventoryManagement => _self._inventoryManagementController;

        public static EpicHarvestingController Harvesting => _self._epicHarvestingController;

        public static EpicCraftingController Crafting => _self._epicCraftingController;

        public static EpicConstructingController Constructing => _self._epicConstructingController;

        public static EpicDeadAgentsController DeadAgents => _self._epicDeadAgentsController;

        public static EpicContainersController Containers => _self._epicContainersController;

        public static EpicAiController Ai => _self._epicAiController;

        public static RandomResourceSpawnController ResourceSpawn => _self._randomResourceSpawnController;

        public static AnimationController Animation => _self._animationController;

        public static EpicOwnershipController Ownership => _self._epicOwnershipController;

        public static EpicSettlementsController Settlements => _self._epicSettlementsController;

        public static EpicWallsController Walls => _self._epicWallsController;

        public static EpicFactionController Factions => _self._epicFactionController;

        public static EpicTransactionsController Transactions => _self._epicTransactionsController;
    }
}
