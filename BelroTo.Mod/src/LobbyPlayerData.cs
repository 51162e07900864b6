/*
 * Holds a lobby player's hostility, profession and last death position. Setters called on the
 * server push changes to other clients, and hostility also travels in the player data message.
 */
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
    class LobbyPlayerData : BattlegroundsPlayerData
    {
        public LobbyHostility Hostility { get; private set; }

        public Profession Profession { get; private set; }

        public Transform LastDeathPosition;

        public bool HasDiedOnce;

        public LobbyPlayerData()
        {
            // New players start as Duelist, with an identity transform as their death position
            // until they die.
            Hostility = LobbyHostility.Duelist;
            LastDeathPosition = Transform.Identity;
        }

        public void SetHostility(LobbyHostility hostility)
        {
            Hostility = hostility;
            if (Network.IsServer)
            {
                // Clients only change their local copy. The server does the broadcast and excludes
                // itself because it already holds the value.
                LobbyPlayerNetworkMessages.SyncHostility.SendToInitializedClientsExcludeServer(Id, hostility);
            }
        }

        /// <summary>
        /// Like SetHostility: only the server sends the change on (SyncProfession).
        /// </summary>
        public void SetProfession(Profession profession)
        {
            Profession = profession;
            if (Network.IsServer)
            {
                BattlegroundsNetworkMessages.SyncProfession.SendToInitializedClientsExcludeServer(Id, profession);
            }
        }

        public override void MessagePut(Message message)
        {
            // Hostility is written in 8 bits ahead of the base fields, so MessageGet must read it
            // first, and its value must fit in 0 to 255.
            message.PutInt((int)Hostility, 8);
            base.MessagePut(message);
        }

        public override void MessageGet(Message message)
        {
            Hostility = (LobbyHostility)message.TakeInt(8);
            base.MessageGet(message);
        }
    }
}
