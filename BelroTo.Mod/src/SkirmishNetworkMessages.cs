/*
 * Constructing one instance builds the player initialization, battle event and player action
 * message groups, which fills their static network actions.
 */
namespace BelroTo.Mod
{
    class SkirmishNetworkMessages
    {
        private SkirmishNetworkPlayerInitialization _playerInitialization;
        private SkirmishNetworkBattleEvents _battleEvents;
        private SkirmishNetworkPlayerAction _playerActions;

        public SkirmishNetworkMessages()
        {
            _playerInitialization = new SkirmishNetworkPlayerInitialization();
            _battleEvents = new SkirmishNetworkBattleEvents();
            _playerActions = new SkirmishNetworkPlayerAction();
        }
    }
}
