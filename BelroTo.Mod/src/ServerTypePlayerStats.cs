/*
 * Holds one server type's assigned and maximum player counts, whether its minimum was reached, how
 * many more players are needed to queue or join, and a data centre ID.
 */
using BelroTo.Common;

namespace BelroTo.Mod
{
    class ServerTypePlayerStats
    {
        public ServerType ServerType;

        public int AssignedPlayers;
        public int MaxPlayers;

        public bool ServerReachedMin;

        public int MorePlayersNeededInQueue;
        public int MorePlayersNeededToJoin;

        public int DataCentreID;
    }
}
