/*
 * Defines four network message actions that keep the client's spawnpoint list in step. They add a
 * main or an ordinary spawnpoint, set when a spawnpoint's next wave starts, and add or remove a
 * player queued at a spawnpoint. Each action declares its payload as network elements in its
 * constructor. On receipt it reads their values and updates the shared
 * ConquestControllers.Spawnpoints list, finding spawnpoints by their 16-bit id. Constructing this
 * class publishes one instance of each action through static properties, so the actions exist only
 * after that, and a second construction replaces them.
 */
using System.Linq;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
    internal class ConquestBattleNetworkSpawnpoints
    {
        private class AddMainSpawnpointNetworkActon : AbstractNetmsgAction
        {
            #region Public Properties

            public override string Name
            {
                get { return "AddMainSpawnpoint"; }
            }

            #endregion Public Properties

            #region Public Constructors

            public AddMainSpawnpointNetworkActon()
            {
                // Spawnpoint ids travel in 16 bits, so they must fit that width.
                _spawnId = new IntNetworkElementBits(this, 16);

                // -1, 0, 1
                _teamId = new IntNetworkElementBits(this, 2, -1);
                _position = new TransformNetworkElement(this);
            }

            #endregion Public Constructors

            #region Public Methods

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                int spawnpointId = _spawnId.Value;
                int teamId = _teamId.Value;

                // The team id goes to GetTeam without a -1 check, unlike ordinary spawnpoints. The
                // shared MainSpawnpointType preset is assigned by reference.
                var spawn = new ConquestBattleMainSpawpoint(_position.Value)
                {
                    Id = spawnpointId,
                    Team = BelroTo.ConquestBattle.GetTeam(teamId),
                    SpawnPointType = ConquestBattleSpawnpointType.MainSpawnpointType
                };
                ConquestControllers.Spawnpoints.Spawnpoints.Add(spawn);
                // The client preselects the new spawnpoint only when it belongs to the local
                // player's team.
                if (BelroTo.ConquestBattle.Client.PlayerTeam.Id == teamId)
                {
                    BelroTo.ConquestBattle.Client.SelectedSpawnpoint = spawn;
                }
            }

            #endregion Public Methods

            #region Private Fields

            private readonly TransformNetworkElement _position;
            private readonly IntNetworkElementBits _spawnId;
            private readonly IntNetworkElementBits _teamId;

            #endregion Private Fields
        }

        private class AddSpawnpointNetworkActon : AbstractNetmsgAction
        {
            #region Public Properties

            public override string Name
            {
                get { return "AddSpawnpoint"; }
            }

            #endregion Public Properties

            #region Public Constructors

            public AddSpawnpointNetworkActon()
            {
                _spawnId = new IntNetworkElementBits(this, 16);

                // -1, 0, 1
                _teamId = new IntNetworkElementBits(this, 2, -1);
                _position = new TransformNetworkElement(this);
            }

            #endregion Public Constructors

            #region Public Methods

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                int spawnpointId = _spawnId.Value;
                int teamId = _teamId.Value;

                var spawn = new ConquestBattleOrdinarySpawnPoint(_position.Value)
                {
                    Id = spawnpointId,
                    Team = teamId == -1 ? null : BelroTo.ConquestBattle.GetTeam(teamId),
                    SpawnPointType = ConquestBattleSpawnpointType.OrdinalSpawnpointType
                };
                ConquestControllers.Spawnpoints.Spawnpoints.Add(spawn);
                // A spawnpoint with no owner is preselected only when the local team's id is
                // itself -1.
                if (BelroTo.ConquestBattle.Client.PlayerTeam.Id == teamId)
                {
                    BelroTo.ConquestBattle.Client.SelectedSpawnpoint = spawn;
                }
            }

            #endregion Public Methods

            #region Private Fields

            private readonly TransformNetworkElement _position;
            private readonly IntNetworkElementBits _spawnId;
            private readonly IntNetworkElementBits _teamId;

            #endregion Private Fields
        }

        private class NextWaveTimeNetworkAction : AbstractNetmsgAction
        {
            #region Public Properties

            public override string Name
            {
                get { return "NextWaveTime"; }
            }

            #endregion Public Properties

            #region Public Constructors

            public NextWaveTimeNetworkAction()
            {
                _spawnId = new IntNetworkElementBits(this, 16);

                // Bare minimum for max respawn rate, 16 bits
                _time = new IntNetworkElementBits(this, 16);
            }

            #endregion Public Constructors

            #region Public Methods

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                int spawnpointId = _spawnId.Value;
                int time = _time.Value;

                // First throws when no spawnpoint has the id, so this message must follow the one
                // that added that spawnpoint.
                AbstractConquestBattleSpawnpoint spawnpoint = ConquestControllers.Spawnpoints.Spawnpoints.First(battleSpawnpoint => battleSpawnpoint.Id == spawnpointId);
                // Starting a new wave empties the queue of players waiting at this spawnpoint.
                spawnpoint.PlayersToSpawn.Clear();
                // The received time is relative. A value of 10 sets NextWave to the current
                // World.Time plus 10, in the units of World.Time.
                spawnpoint.NextWave = global::BelroTo.Sdk.Internals.World.Time + time;
            }

            #endregion Public Methods

            #region Private Fields

            private readonly IntNetworkElementBits _spawnId, _time;

            #endregion Private Fields
        }

        private class AddPlayerToSpawnpointNetworkAction : AbstractNetmsgAction
        {
            #region Public Properties

            public override string Name
            {
                get { return "AddPlayerToSpawnpoint"; }
            }

            #endregion Public Properties

            #region Public Constructors

            public AddPlayerToSpawnpointNetworkAction()
            {
                _spawnId = new IntNetworkElementBits(this, 16);

                _playerId = new IntNetworkElementBits(this, 16);

                _add = new BoolNetworkElement(this);
            }

            #endregion Public Constructors

            #region Public Methods

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                int spawnpointId = _spawnId.Value;
                int playerDataId = _playerId.Value;
                bool add = _add.Value;

                // An unknown spawnpoint id is logged and the message is dropped, whereas
                // NextWaveTime would throw.
                AbstractConquestBattleSpawnpoint spawnpoint = ConquestControllers.Spawnpoints.Spawnpoints.FirstOrDefault(battleSpawnpoint => battleSpawnpoint.Id == spawnpointId);
                if (spawnpoint == null)
                {
                    global::BelroTo.Sdk.Internals.Engine.Log(LogType.Info, "Add player to spawnpoint: didn't find spawnpoint with id: " + spawnpointId);
                    return;
                }
                // The player must already be in the client's player list, or First throws.
                ConquestBattlePlayerData playerData = BelroTo.ConquestBattle.Client.Players.First(data => data.Id == playerDataId);
                // True queues the player at this spawnpoint, and false takes the player off the
                // queue.
                if (add)
                {
                    spawnpoint.PlayersToSpawn.Add(playerData);
                }
                else
                {
                    spawnpoint.PlayersToSpawn.Remove(playerData);
                }
            }

            #endregion Public Methods

            #region Private Fields

            private readonly BoolNetworkElement _add;
            private readonly IntNetworkElementBits _playerId, _spawnId;

            #endregion Private Fields
        }

        #region Public Constructors

        public ConquestBattleNetworkSpawnpoints()
        {
            AddMainSpawnpoint = new AddMainSpawnpointNetworkActon();
            AddSpawnpoint = new AddSpawnpointNetworkActon();
            AddPlayerToSpawnpoint = new AddPlayerToSpawnpointNetworkAction();
            NextWaveTime = new NextWaveTimeNetworkAction();
        }

        #endregion Public Constructors

        #region Public Properties

        public static AbstractNetmsgAction AddMainSpawnpoint { get; private set; }

        public static AbstractNetmsgAction AddSpawnpoint { get; private set; }

        public static AbstractNetmsgAction NextWaveTime { get; private set; }

        public static AbstractNetmsgAction AddPlayerToSpawnpoint { get; private set; }

        #endregion Public Properties
    }
}
