/*
 * Builds the server's interactable objects at startup and brings each newly initialized player up
 * to date. The constructor resets the id counter, creates the network messages and subscribes to
 * player initialization. It then scans the world's props and creates the registered type for any
 * prop whose name matches.
 */
using Newtonsoft.Json.Linq;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelroTo.Mod
{
    public class InteractableObjectServerManager
    {
        private InteractableObjectNetworkMessages _netMessages;

        public List<InteractableObjectServer> Objects = new List<InteractableObjectServer>();

        public InteractableObjectServerManager()
        {
            InteractableObjectServer.CurrentMaxId = 0;
            _netMessages = new InteractableObjectNetworkMessages();
            BelroTo.Game.PlayersEventsManager.PlayerInitialized += SyncObjectsWithPlayer;

            // ToList loops over a copy, so props added to the world while objects are being built
            // do not disturb the loop.
            foreach (Prop p in World.Props.ToList())
            {
                // The first PropData entry whose key appears anywhere in the prop's name wins. The
                // matched type needs a constructor that takes a single Prop, because Activator
                // passes only the prop.
                System.Tuple<string, Type> result = InteractablePropsData.PropData.FirstOrDefault(d => Helper.Name(p).Contains(d.Item1));
                if (result != null)
                {
                    Objects.Add((InteractableObjectServer)Activator.CreateInstance(result.Item2, p));
                }
            }
        }

        private void SyncObjectsWithPlayer(Player player)
        {
            foreach (InteractableObjectServer ps in Objects)
            {
                // Sends the cooldown remaining as of now, so a late joiner gets a deadline that
                // matches everyone else's.
                InteractableObjectNetworkMessages.SyncObjectClient.SendToClient(player, ps.Id, ps.prop.Id, ps.InteractionMessage, ps.CooldownMessage, ps.GetCooldownTime(), ps.CooldownBlueprintPath, ps.OffCooldownBlueprintPath, ps.OwningTeam);
            }
        }
    }
}
