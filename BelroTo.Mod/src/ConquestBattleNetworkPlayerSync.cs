/*
 * Declares the troop choice messages. UnitSelected carries a client's chosen unit and spawnpoint
 * to the server. WrongUnitSelected is received with no action taken. The constructor must run to
 * fill the static properties before either is sent.
 */
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
    internal class ConquestBattleNetworkPlayerSync
    {
        public ConquestBattleNetworkPlayerSync()
        {
            UnitSelectedMessage = new UnitSelectedMessageNetworkAction();
            WrongUnitSelectedMessage = new WrongUnitSelectedNetworkAction();
        }

        public static AbstractNetmsgAction UnitSelectedMessage { get; private set; }

        public static AbstractNetmsgAction WrongUnitSelectedMessage { get; private set; }

        #region NetworkActions

        private class UnitSelectedMessageNetworkAction : AbstractNetmsgAction
        {
            private readonly IntNetworkElementBits _spawnId;

            private readonly IntNetworkElementBits _unitId;

            public UnitSelectedMessageNetworkAction()
            {
                // Unit ids travel in 6 bits, the same width the unit messages use, and spawnpoint
                // ids in 16.
                _unitId = new IntNetworkElementBits(this, 6, 0);
                _spawnId = new IntNetworkElementBits(this, 16, 0);
            }

            public override string Name
            {
                get { return "UnitSelected"; }
            }

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                int unitId = _unitId.Value;
                int spawnId = _spawnId.Value;
                // The sender tells the server which player made the choice; the message itself
                // carries only the two ids.
                BelroTo.ConquestBattle.Server.TroopsSelectedByPlayer(sender, unitId, spawnId);
            }
        }

        private class WrongUnitSelectedNetworkAction : AbstractNetmsgAction
        {
            public override string Name
            {
                get { return "WrongUnitSelected"; }
            }

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
            }
        }

        #endregion
    }
}
