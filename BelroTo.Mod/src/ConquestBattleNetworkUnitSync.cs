/*
 * Declares three messages that describe units to a client. UnitAdded names a unit type with its
 * count, UnitGear attaches one item id to a unit, and UnitSync updates a unit's count. All three
 * address units by a 6-bit id, and each handler forwards its values unchanged to
 * ConquestBattle.Client. The constructor fills the static properties, so it must run before any of
 * them is sent.
 */
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
    internal class ConquestBattleNetworkUnitSync
    {
        public ConquestBattleNetworkUnitSync()
        {
            UnitAddedMessage = new UnitAddedNetworkAction();
            UnitGearMessage = new UnitGearNetworkAction();
            UnitSyncMessage = new UnitSyncNetworkAction();
        }

        public static AbstractNetmsgAction UnitAddedMessage { get; private set; }

        public static AbstractNetmsgAction UnitGearMessage { get; private set; }

        public static AbstractNetmsgAction UnitSyncMessage { get; private set; }

        #region NetworkActions

        private class UnitAddedNetworkAction : AbstractNetmsgAction
        {
            private readonly IntNetworkElementBits _count;

            private readonly IntNetworkElementBits _id;

            private readonly StringNetworkElement _name;

            public UnitAddedNetworkAction()
            {
                _id = new IntNetworkElementBits(this, 6, 0);
                _name = new StringNetworkElement(this);
                // The count travels in 12 bits, the same width UnitSync uses for it.
                _count = new IntNetworkElementBits(this, 12, 0);
            }

            public override string Name
            {
                get { return "UnitAdded"; }
            }

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                int id = _id.Value;
                string name = _name.Value;
                int count = _count.Value;
                // UnitGear and UnitSync later refer to units by this same id.
                BelroTo.ConquestBattle.Client.AddUnitType(id, name, count);
            }
        }

        private class UnitGearNetworkAction : AbstractNetmsgAction
        {
            private readonly IntNetworkElementBits _itemId;

            private readonly IntNetworkElementBits _unitId;

            public UnitGearNetworkAction()
            {
                _unitId = new IntNetworkElementBits(this, 6, 0);
                _itemId = new IntNetworkElementBits(this, 16, 0);
            }

            public override string Name
            {
                get { return "UnitGear"; }
            }

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                int unitId = _unitId.Value;
                int itemId = _itemId.Value;
                // Each message carries one item, so a unit with several gear items takes several
                // UnitGear messages.
                BelroTo.ConquestBattle.Client.AddUnitGear(unitId, itemId);
            }
        }

        private class UnitSyncNetworkAction : AbstractNetmsgAction
        {
            private readonly IntNetworkElementBits _count;
            private readonly IntNetworkElementBits _unitId;

            public UnitSyncNetworkAction()
            {
                _unitId = new IntNetworkElementBits(this, 6, 0);
                _count = new IntNetworkElementBits(this, 12, 0);
            }

            public override string Name
            {
                get { return "UnitSync"; }
            }

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                int unitId = _unitId.Value;
                int count = _count.Value;
                // Carries a count for the unit with this id rather than a unit type, so it only
                // updates units already announced by UnitAdded.
                BelroTo.ConquestBattle.Client.SetUnitCount(unitId, count);
            }
        }

        #endregion
    }
}
