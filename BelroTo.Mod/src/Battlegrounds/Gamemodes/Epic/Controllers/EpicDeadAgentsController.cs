/*
 * Handles server-side death and respawn of a character. On death, it notifies the player and the
 * other controllers and moves everything the character carried into a new looting container prop
 * at its position. It then registers that container with the master server and deactivates the
 * character. Respawn chooses a position and activates the character again.
 */
using System.Collections.Generic;
using System.Linq;

using BelroTo.Common;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities.Props;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.NetworkInteraction;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Controllers
{
    internal class EpicDeadAgentsController
    {
        public void OnAgentKilled(EpicCharacter character)
        {
            EpicNetworkDeadAgents.PlayerKilled.SendToClient(character.Player.EnginePlayer);
            EpicControllers.OnAgentKilled(character);

            // Adds the looting container to the small-props grid at the character's current
            // position.
            var deadAgentGridCell = GridHelper.PropGrids[(int)PropGridType.SmallProps].AddProp(PropType.LootingContainer, 0, character.Position);

            deadAgentGridCell.UpdateProp(true);
            // ToList copies the contents before the character's collections are replaced below, so
            // the container keeps them.
            deadAgentGridCell.Prop = new EpicContainerProp(
                deadAgentGridCell, character.ContainedItems.ToList(),
                character.ContainedResources.ToList()
            );

            // Empties the inventory so the dropped items exist only in the container.
            character.SetItems(new List<EpicItem>());
            character.SetResources(new List<EpicResource>());
            character.UsedItems.Clear();

            // Posts the mapped prop, keyed by the dead character's id.
            My.Gamemode.MasterServer.SerializeAndPost(
                "api/Containers/CreateLootingContainer/" + character.Id,
                PropObjectMapper.Map(deadAgentGridCell)
            );

            Epic.Main.Server.DeactivateEpicCharacter(character);
        }
        public void RespawnAgent(EpicCharacter character)
        {
            // With no selected home, the character spawns at a random transform around the origin
            // with argument 100. Otherwise it spawns at the home prop's global position.
            character.Position = character.Player.SelectedHome == null ? TransformHelper.GetRandomTransform(Vector3.Zero, 100) : GridHelper.GetProp(character.Player.SelectedHome).GetGlobalPosition();
            Epic.Main.Server.ActivateEpicCharacterInternal(character.Player, character);
        }
    }
}
