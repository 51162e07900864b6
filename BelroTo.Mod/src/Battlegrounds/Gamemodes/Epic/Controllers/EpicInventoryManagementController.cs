/*
 * Applies a character's inventory actions to the local entities and then reports each one to the
 * master server. Dropping creates a prop on the small-props grid and posts its map to create a
 * looting container there. Picking up removes an item prop and rebuilds the item on the character.
 */
namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Controllers {
  using System.Linq;
  using global::BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;
  using global::BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities.Containers;
  using global::BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities.Props;
  using global::BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid;
  using global::BelroTo.Mod.Battlegrounds.Gamemodes.Epic.NetworkInteraction;
  using global::BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types;
  using global::BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.SettingUp;

  internal class EpicInventoryManagementController {
    public void EquipItem(EpicCharacter character, EpicItem item) {
        if (!character.ContainedItems.Contains(item)) {
          return;
        }

        character.EquipItem(item);
        My.Gamemode.MasterServer.Post($"api/characters/EquipItem?char={character.Id}&item={item.Id}");
    }

    public void UnequipItem(EpicCharacter character, EpicItem item) {
        // The character's UnequipItem returns -1 when nothing was unequipped; otherwise the
        // returned value, not item.Id, is what gets posted.
        var result= character.UnequipItem(item);
        if (result== -1) {
          return;
        }
        My.Gamemode.MasterServer.Post($"api/characters/UnequipItem?char={character.Id}&item={result}");
    }

    public void DropItem(EpicCharacter character, EpicItem item) {
      if (!character.ContainedItems.Contains(item)) {
        return;
      }

      character.DropItem(item);
      var type = PropType.ItemContainer;
      // The container prop is placed at the character's position before the dropped item is
      // attached to it.
      var prop =PropGrid.ByType(PropGridType.SmallProps).AddProp(type, 0, character.Position);
      prop.Prop = new ItemProp() { PropObject = prop, Item = item };
      prop.UpdateProp(true);
      My.Gamemode.MasterServer.SerializeAndPost($"api/Containers/CreateLootingContainer/{character.Id}", prop.Map());
    }

    public void DropResource(EpicCharacter character) {
      var prop = GridHelper.PropGrids[(int)PropGridType.SmallProps].AddProp(PropType.ResourceContainer, 0,
        character.Position);
      prop.UpdateProp(true);
      prop.Prop = new EpicContainerProp(prop, new EpicResourceContainer());
      // Unlike DropItem, the path carries -1 instead of the character id; the client is then sent
      // the container's grid, tile and local ids.
      My.Gamemode.MasterServer.SerializeAndPost($"api/Containers/CreateLootingContainer/{-1}", prop.Map());
      EpicNetworkContainers.StartInteraction.SendToClient(character.Player.EnginePlayer, prop.Position.GridId,
        prop.Position.TileId, prop.LocalId);
    }

    public void PickItem(EpicCharacter character, PropGridCellObject prop) {
      // Only item props can be picked up; any other prop returns before anything changes.
      if (!(prop.Prop is ItemProp item)) {
        return;
      }

      prop.RemoveProp();
      // The picked item is rebuilt with its current and maximum quality kept.
      var epicItem = new EpicItem { CurrentQuality = item.Item.CurrentQuality, MaxQuality = item.Item.MaxQuality, Type = EpicTypesClasses.TypeById<EpicItemType>(item.Item.Type.Id) };
      character.AddItem(epicItem);
      character.SynchronizeAgent();
      My.Gamemode.MasterServer.Post(
        $"api/characters/PickItem?characterId={character.Id}&propId={prop.Id}&version={prop.Version}");
    }
  }
}
