/*
 * Container for lootable props that removes its prop once it is emptied. After each resource or
 * item removal, the base handler runs first and then the remaining Contents are checked. When
 * nothing is left, RemoveProp ends interactions. On the server it also clears the prop object and
 * commits its removal through the transaction controller, while a client only stops its own
 * interaction.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Controllers;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Server;
using BelroTo.Sdk.Internals.Network;
using BelroTo.Sdk.Logging;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities.Containers
{
    internal class EpicLootingContainer : EpicInternalContainer
    {
        private static EpicLogger Logger = new EpicLogger(typeof(EpicLootingContainer));

        public EpicLootingContainer() { }

        public EpicLootingContainer(List<EpicItem> items, List<EpicResource> resources) : base(items, resources) { }

        protected override void OnResourceRemoved(EpicCharacter character, EpicResource resource)
        {
            base.OnResourceRemoved(character, resource);
            Logger.Info("Removed resources: " + resource + ", content left: " + string.Join(",", Contents));

            if (!Contents.Any())
            {
                RemoveProp(character);
            }
        }

        protected override void OnItemRemoved(EpicCharacter character, EpicItem item)
        {
            base.OnItemRemoved(character, item);
            if (!Contents.Any())
            {
                RemoveProp(character);
            }
        }

        private void RemoveProp(EpicCharacter character)
        {
            if (Network.IsServer)
            {
                // Every interaction with this container ends before its prop object is detached
                // and removed.
                EpicControllers.Containers.StopAllInteractionsWithContainer(this, character);
                var propObject = Prop.PropObject;
                propObject.Prop = null;
                propObject.IsUsed = false;
                propObject.UpdateProp();

                // The removal is queued on the transaction controller and applied only by Commit.
                var commit = EpicControllers.Transactions;
                commit.RemoveProp(propObject);
                commit.Commit();
            }
            else
            {
                EpicControllers.Containers.StopInteractionClient();
            }
        }
    }
}
