/*
 * Defines the five network messages that bring a client's copy of the epic battle in line with the
 * server, each carrying its fields as network elements registered on the message. The static
 * properties stay null until an instance of the outer class has been created. Each nested class's
 * OnMessageReceived writes the received values into BelroTo.EpicBattle or the local player's data.
 * Most of them then call a ClientController hook so the client can react.
 */
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using System.Linq;

namespace BelroTo.Mod
{
    class EpicBattleStateSyncNetworkMessages
    {
        public static AbstractNetmsgAction InitialState { get; private set; }
        public static AbstractNetmsgAction StateChanged { get; private set; }
        public static AbstractNetmsgAction UpdateTickets { get; private set; }
        public static AbstractNetmsgAction CompanyChanhed { get; private set; }
        public static AbstractNetmsgAction PlayerChangedCompany { get; private set; }

        /// <summary>
        /// Creates one instance of each message and stores it in the static properties.
        /// </summary>
        public EpicBattleStateSyncNetworkMessages()
        {
            InitialState = new InitialBattleStateNetworkMessage();
            StateChanged = new BattleStateChanged();
            UpdateTickets = new UpdateTicketsCount();
            CompanyChanhed = new CompanyChanged();
            PlayerChangedCompany = new PlayerChangedCompanyNetworkAction();
        }

        class InitialBattleStateNetworkMessage : AbstractNetmsgAction
        {
            private EnumNetworkElement<EpicBattleState> _state;
            private ListNetworkElement<EpicBattleSpawnPosition> _spawnPositions;

            public InitialBattleStateNetworkMessage()
            {
                _state = new EnumNetworkElement<EpicBattleState>(this);
                _spawnPositions = new ListNetworkElement<EpicBattleSpawnPosition>(this, 8, new GenericTransmissionTypeNetworkElement<EpicBattleSpawnPosition>());
            }

            public override string Name { get { return "EpicBattleInitialState"; } }

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                BelroTo.EpicBattle.State = _state.Value;
                BelroTo.EpicBattle.SpawnPositions = _spawnPositions.Value;
                // The company list is rebuilt from the received spawn positions, so on the client
                // its order follows spawn position order.
                BelroTo.EpicBattle.Companies = BelroTo.EpicBattle.SpawnPositions.SelectMany(position => position.Companies).ToList();
                BelroTo.EpicBattle.ClientController.InitialStateReceived();
            }
        }

        class BattleStateChanged : AbstractNetmsgAction
        {
            private EnumNetworkElement<EpicBattleState> _state;

            public BattleStateChanged()
            {
                _state = new EnumNetworkElement<EpicBattleState>(this);
            }

            public override string Name => "EpicBattleState";

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                // Unlike the initial state, a change is not written to EpicBattle.State here. It
                // is passed to ClientController.StateChanged instead.
                BelroTo.EpicBattle.ClientController.StateChanged(_state.Value);
            }
        }

        class UpdateTicketsCount : AbstractNetmsgAction
        {
            private IntNetworkElementBits _team1Tickets;
            private IntNetworkElementBits _team2Tickets;
            private IntNetworkElementBits _playersCompanyTickets;

            public UpdateTicketsCount()
            {
                // Elements are created in the order team 1, team 2, company tickets, which is the
                // order in which SpawnPlayers passes its values. The team counts get 16 bits and
                // the company count gets 8.
                _team1Tickets = new IntNetworkElementBits(this, 16);
                _team2Tickets = new IntNetworkElementBits(this, 16);
                _playersCompanyTickets = new IntNetworkElementBits(this, 8);
            }

            public override string Name => "UpdateTickets";

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                BelroTo.EpicBattle.GetTeam(1).SpawnsLeft = _team1Tickets.Value;
                BelroTo.EpicBattle.GetTeam(2).SpawnsLeft = _team2Tickets.Value;

                // Assumes the local player already has EpicBattlePlayerData, else this throws; a
                // player without a company has no company tickets to set.
                if (Network.MyPlayer.Get<EpicBattlePlayerData>().Company != null)
                    Network.MyPlayer.Get<EpicBattlePlayerData>().Company.Tickets = _playersCompanyTickets.Value;
                BelroTo.EpicBattle.ClientController.OnTicketsUpdated();
            }
        }

        class CompanyChanged : AbstractNetmsgAction
        {
            private IntNetworkElementBits _companyId;
            private IntNetworkElementBits _companyTickets;

            public CompanyChanged()
            {
                _companyId = new IntNetworkElementBits(this, 8);
                _companyTickets = new IntNetworkElementBits(this, 8);
            }

            public override string Name => "CompanyChanged";

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                // Matches the company by its Id, not its list position. An unknown Id, or a client
                // with no company list yet, is ignored.
                var company = BelroTo.EpicBattle.Companies?.FirstOrDefault(battleCompany => battleCompany.Id == _companyId.Value);
                if (company == null)
                {
                    return;
                }
                company.Tickets = _companyTickets.Value;
                // The matched company replaces whatever company the local player had before.
                Network.MyPlayer.Get<EpicBattlePlayerData>().Company = company;
                BelroTo.EpicBattle.ClientController.OnCompanyChanged();
            }
        }

        class PlayerChangedCompanyNetworkAction : AbstractNetmsgAction
        {
            private IntNetworkElementBits _playerId;
            private IntNetworkElementBits _companyId;

            public PlayerChangedCompanyNetworkAction()
            {
                _playerId = new IntNetworkElementBits(this, 12);
                _companyId = new IntNetworkElementBits(this, 8, -1);
            }

            public override string Name => "PlayerChangedCompany";

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                // A player whose data is not EpicBattlePlayerData is ignored.
                PlayerData player = BelroTo.Game.PlayersEventsManager.GetById(_playerId.Value);
                var epicData = player as EpicBattlePlayerData;
                if (epicData == null)
                {
                    return;
                }

                // The received value is used as a position in EpicBattle.Companies, unlike
                // CompanyChanged, which matches by Id. -1 clears the player's company, and any
                // other value outside the list, or a missing list, drops the message. Example:
                // with 5 companies, 4 selects the last one and 5 is ignored.
                int companyIndex = _companyId.Value;
                if (companyIndex != -1 && (BelroTo.EpicBattle.Companies == null || companyIndex < 0 || companyIndex >= BelroTo.EpicBattle.Companies.Count))
                {
                    return;
                }
                EpicBattleCompany company = companyIndex == -1 ? null : BelroTo.EpicBattle.Companies[companyIndex];

                epicData.Company = company;
            }
        }
    }
}
