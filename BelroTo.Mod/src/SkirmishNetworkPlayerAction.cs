/*
 * Registers one shared spawn-request message: constructing SkirmishNetworkPlayerAction replaces
 * the static Spawn property, and when the server receives the request, it asks the current
 * skirmish round to respawn the sender.
 */
using BelroTo.Sdk.Internals.Network;
using System;

namespace BelroTo.Mod
{
    class SkirmishNetworkPlayerAction
    {
        public static AbstractNetmsgAction Spawn { get; private set; }

        public SkirmishNetworkPlayerAction()
        {
            Spawn = new SpawnNetworkAction();
        }

        class SpawnNetworkAction : AbstractNetmsgAction
        {
            public override string Name => "Spawn";

            /// <summary>
            /// The request is handled only on the server; receiving it on any other side throws.
            /// </summary>
            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                if (connection != NetmsgConnection.Server)
                {
                    throw new Exception("Server only method");
                }
                // The sending player is the one respawned; TryRespawnPlayer decides whether the
                // respawn actually happens.
                BelroTo.Skirmish.Server.Round.TryRespawnPlayer(sender);
            }
        }
    }
}
