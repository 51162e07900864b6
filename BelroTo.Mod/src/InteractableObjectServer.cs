/*
 * Base class for server-side interactable objects. It holds the authoritative state and sends each
 * change to initialized clients through InteractableObjectNetworkMessages. Subclasses must call
 * SyncInteractableObject first, because it assigns the Id that every later message uses, and then
 * call the setters as their state changes. The cooldown is stored as an absolute server time and
 * sent as whole seconds remaining.
 */
using Newtonsoft.Json.Linq;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using System;

namespace BelroTo.Mod
{
    public class InteractableObjectServer
    {
        /// <summary>
        /// Shared id counter. The server manager resets it to 0, so ids start over with each
        /// manager.
        /// </summary>
        public static int CurrentMaxId = 0;

        public int Id;
        public Prop prop;
        public float CooldownTime;
        public string InteractionMessage;
        public string CooldownMessage;
        public int OwningTeam;

        public string CooldownBlueprintPath = "";
        public string OffCooldownBlueprintPath = "";

        protected void SyncInteractableObject(string interaction_message, Prop p, string cooldown_message, int cooldown, string cooldown_blueprint, string off_cooldown_blueprint, int team)
        {
            CooldownTime = (float)World.Time + cooldown;
            // Post-increment: the first object gets 0 and the next gets 1.
            Id = CurrentMaxId++;
            prop = p;
            InteractionMessage = interaction_message;
            CooldownMessage = cooldown_message;
            OwningTeam = team;
            CooldownBlueprintPath = cooldown_blueprint;
            OffCooldownBlueprintPath = off_cooldown_blueprint;

            // Only clients that are already initialized receive this. Players who initialize later
            // get the same data from the server manager.
            InteractableObjectNetworkMessages.SyncObjectClient.SendToInitializedClientsExcludeServer(Id, p.Id, InteractionMessage, cooldown_message, cooldown, CooldownBlueprintPath, OffCooldownBlueprintPath, team);
        }

        protected void SetObjectInteractionMessage(string message)
        {
            InteractionMessage = message;
            InteractableObjectNetworkMessages.UpdateObjectClient.SendToInitializedClientsExcludeServer(Id, InteractionMessage);
        }

        protected void SetObjectCooldown(string message, float cooldown_time)
        {
            CooldownMessage = message;
            CooldownTime = (float)World.Time + cooldown_time;
            InteractableObjectNetworkMessages.SetObjectCooldownClient.SendToInitializedClientsExcludeServer(Id, CooldownMessage, GetCooldownTime());
        }

        protected void SetOwningTeam(int team)
        {
            OwningTeam = team;
            InteractableObjectNetworkMessages.SetObjectOwningTeamClient.SendToInitializedClientsExcludeServer(Id, team);
        }

        public int GetCooldownTime()
        {
            // Floors the remaining time: 100.0 - 49.6 = 50.4 gives 50. After expiry the result is
            // negative, so -3.5 gives -4.
            return (int)Math.Floor(CooldownTime - (float)World.Time);
        }

        /// <summary>
        /// This is called in InteractableObjectNetworkMessages.SendInteractionToServer.OnMessageReceived
        /// then this acts as the server logic when client has interacted
        /// </summary>
        /// <param name="player"></param>
        public virtual void OnInteract(Player player)
        {

        }
    }
}
