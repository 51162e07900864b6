/*
 * Game-mode character that can be driven by a player's engine agent or by the AI, or be parked
 * inside a prop. It keeps a cached Transform, which is refreshed from the live agent whenever
 * Position is read. It mirrors wielded items onto the agent's inventory and writes its id, name,
 * control state and, under AI, its current task to network messages. Switching control, or
 * entering and leaving props, removes or spawns the agent or bot and then notifies clients.
 * Server-only methods push agent state and content changes to the owning player, and positions are
 * stored through the master server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Newtonsoft.Json;
using BelroTo.Common;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Ai;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Ai.Tasks;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Client;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Controllers;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.NetworkInteraction;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Server;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.SettingUp;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using BelroTo.Sdk.Logging;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities
{
    internal partial class EpicCharacter : EpicEntity, INetmsgTransmissionType, IGridType
    {
        /// <summary>
        /// Bit width for the id in network messages; a long needs all 64 bits.
        /// </summary>
        public const int MaxBitsAgentId = 64;
        public const int MaxBitsItemCount = 10;

        /// <summary>
        /// Static, null-allowing encoder for the AI task, shared by every character. NetmsgPut
        /// writes through it, and FromNetmsg reads the decoded task back from its Value.
        /// </summary>
        private static readonly NullableNetworkElement<AbstractEpicAiTask> _taskElement = 
            new NullableNetworkElement<AbstractEpicAiTask>(null, new EpicAiTaskNetworkElement(null));

        private AbstractEpicAiTask _currentAiTask;
        /// <summary>
        /// Last known transform. It keeps the value from the constructor or SetPosition while no
        /// valid agent exists, and is overwritten from the agent on each Position read.
        /// </summary>
        private Transform _lastPosition;
        public int Health;
        public string Name;
        public EpicPlayer Player;
        /// <summary>
        /// Index into BotGrid.Grid.Tiles, read by the CurrentAiTask setter; SpawnAgent resets it to
        /// -1.
        /// </summary>
        public short TileId;
        public ControlledState ControlledState { get; set; }
        public CharacterState CharacterState { get; set; }
        /// <summary>
        /// Wielded items by slot; EquipItem fills only PrimaryWeapon.
        /// </summary>
        public Dictionary<WieldingSlots, EpicItem> UsedItems = new Dictionary<WieldingSlots, EpicItem>();

        public EpicCharacter()
        {
            AiSettings = new EpicCharacterAiSettings();
        }

        /// <summary>
        /// Joins the owning player's family when a player is given; a null player is accepted here.
        /// </summary>
        public EpicCharacter(EpicPlayer epicPlayer, string name, Transform pos)
        {
            AiSettings = new EpicCharacterAiSettings();
            _lastPosition = pos;

            Name = name;
            Player = epicPlayer;
            Player?.Family.Add(this);
        }

        public Agent EngineAgent { get; set; }

        /// <summary>
        /// Reading refreshes the cache from a valid agent first; writing updates the cache and
        /// moves a valid agent.
        /// </summary>
        public Transform Position
        {
            get => GetPosition();
            set => SetPosition(value);
        }

        /// <summary>
        /// Only the translation; the setter replaces the whole transform with one built from the
        /// point alone.
        /// </summary>
        public Vector3 PositionOrigin
        {
            get => GetPosition().Translation;
            set => SetPosition(new Transform(value));
        }

        public bool IsOnThisServer { get; set; }

        /// <summary>
        ///     Settings of AI.
        /// </summary>
        public EpicCharacterAiSettings AiSettings { get; set; }

        /// <summary>
        ///     Dto stucture used inside character in container/blackbox prop.
        /// </summary>
        public GridTileIdDto InsideProp { get; set; }

        /// <summary>
        /// World time of the latest CurrentAiTask assignment.
        /// </summary>
        public float LastAiUpdated { get; set; }

        public long Id { get; set; }

        /// <summary>
        ///     Representation of current Ai task.
        /// </summary>
        public AbstractEpicAiTask CurrentAiTask
        {
            get => _currentAiTask;
            // Every assignment stamps the time. Anywhere but a client, it also sends the task with
            // the character's grid position to each player within radius 4 of its tile, so TileId
            // must be a valid index here.
            set
            {
                _currentAiTask = value;

                LastAiUpdated = (float)World.Time;

                if (!Network.IsClient)
                {
                    var tile = BotGrid.Grid.Tiles[TileId];
                    var players = tile.GetPlayersInTileRadius(4);
                    var t = new GridTransform(Position, tile.Grid.Id, tile.TileId);

                    foreach (var player in players) EpicNetworkBots.BotUpdate.SendToClient(player, Id, value, t);
                }
            }
        }

        public string FamilyName => Name + " of " + Player.Name;

        public Transform Transform => Position;

        /// <summary>
        /// Field order and widths must match FromNetmsg exactly: id in 64 bits, then name, then
        /// control state in 3 bits (so its value must stay below 8), then the task only when AI
        /// controlled.
        /// </summary>
        public void NetmsgPut(Message message)
        {
            message.PutLong(Id, MaxBitsAgentId);
            message.PutString(Name);
            message.PutInt((int)ControlledState, 3);

            if (ControlledState == ControlledState.Ai) _taskElement.MessagePut(message, CurrentAiTask);
        }

        public void FromNetmsg(Message message, Player sender)
        {
            Id = message.TakeLong(MaxBitsAgentId);
            Name = message.TakeString();
            ControlledState = (ControlledState)message.TakeInt(3);

            // The task is present only for AI control, mirroring NetmsgPut. The backing field is
            // set directly, so the setter's time stamp and broadcast do not run.
            if (ControlledState == ControlledState.Ai)
            {
                _taskElement.MessageGet(message, sender);
                _currentAiTask = _taskElement.Value;
            }
        }

        public override string GetName() { return Name; }

        /// <summary>
        /// Spawns the engine agent at the current position with a fixed skeleton and model, then
        /// shows every wielded item again, which needs the agent to exist.
        /// </summary>
        public void SpawnAgent()
        {
            EngineAgent = SuperKludge.SpawnAgent(Position, "/mod/characters/newmale/guy_rigged/guy3_skeleton", false);
            AgentExtension.Get<HumanAgentData>(EngineAgent).CharacterModel = ItemModels.ItemModelsListByName["human_male_alt3_full"];
            AgentExtension.Get<HumanAgentData>(EngineAgent).Spawn();

            foreach (var item in UsedItems.Values.ToList()) SpawnItemOnCharacter(item);

            TileId = -1;
        }

        private Transform GetPosition()
        {
            UpdatePosition();
            return _lastPosition;
        }

        public Vector3 LastPositionOrigin()
        {
            return _lastPosition.Translation;
        }

        private void SetPosition(Transform value)
        {
            _lastPosition = value;
            if (EngineAgent != null && EngineAgent.Valid) EngineAgent.Position = value;
        }

        /// <summary>
        /// On a dedicated server, active means player controlled with a valid agent that has an
        /// engine player; elsewhere it means this is the local client's own character.
        /// </summary>
        public bool IsActive()
        {
            if (Game.IsDedicatedServer)
                return ControlledState == ControlledState.Player && EngineAgent != null && EngineAgent.Valid && EngineAgent.Player != null;
            return EpicClientController.Self.MyCharacter == this;
        }

        internal void UpdatePosition()
        {
            if (EngineAgent != null && EngineAgent.Valid) _lastPosition = EngineAgent.Position;
        }

        /// <summary>
        /// Unequips first, so the slot entry and the instance shown on the agent are cleared before
        /// the base takes the item out of the contents.
        /// </summary>
        public override void RemoveItem(EpicItem item)
        {
            if (UsedItems.ContainsValue(item)) UnequipItem(item);

            base.RemoveItem(item);
        }

        /// <summary>
        /// Wield a held, wieldable item in the main hand (the only slot used for now), replacing the
        /// item there. False when the item is not held or cannot be wielded.
        /// </summary>
        public bool EquipItem(EpicItem item)
        {
            if (!item.Type.IsWieldable || !ContainedItems.Contains(item))
                return false;

            // The old weapon's agent instance is removed, but the weapon stays in the contents;
            // only its slot entry is overwritten.
            if (UsedItems.TryGetValue(WieldingSlots.PrimaryWeapon, out var current))
                RemoveItemFromCharacter(current);
            UsedItems[WieldingSlots.PrimaryWeapon] = item;
            SpawnItemOnCharacter(item);
            return true;
        }

        /// <summary>
        /// Returns the id of the item taken off, or -1 when it was not wielded.
        /// </summary>
        public long UnequipItem(EpicItem item)
        {
            // FirstOrDefault yields a default pair with a null Value when no slot holds the item,
            // which is how "not wielded" is detected.
            var slot = UsedItems.FirstOrDefault(pair => pair.Value == item);
            if (slot.Value == null)
                return -1;

            UsedItems.Remove(slot.Key);
            RemoveItemFromCharacter(item);
            return item.Id;
        }

        /// <summary>
        /// Takes the item off and out of the character's contents.
        /// </summary>
        public void DropItem(EpicItem item)
        {
            RemoveItem(item);
        }

        /// <summary>
        /// Agent inventory instances keyed by item type, so a second wielded item of a type already
        /// shown is not shown again.
        /// </summary>
        private readonly Dictionary<EpicItemType, AbstractItemInstance> _spawnedItems = new Dictionary<EpicItemType, AbstractItemInstance>();

        /// <summary>
        /// Shows the item on the character's agent, through the item preset named like the item
        /// type; types without a preset are not shown.
        /// </summary>
        public void SpawnItemOnCharacter(EpicItem item)
        {
            if (EngineAgent == null || !EngineAgent.Valid || _spawnedItems.ContainsKey(item.Type))
                return;
            var blueprint = Items.BlueprintByKey(item.Type.MachineName);
            if (blueprint == null)
                return;
            var instance = blueprint.CreateInstance();
            AgentExtension.Get<HumanAgentData>(EngineAgent).Inventory.AddItem(instance);
            _spawnedItems[item.Type] = instance;
        }

        /// <summary>
        /// Drops the cached instance even when the agent is gone, and takes it out of the agent
        /// inventory only while the agent is valid; a type that was never shown is ignored.
        /// </summary>
        public void RemoveItemFromCharacter(EpicItem item)
        {
            if (!_spawnedItems.TryGetValue(item.Type, out var instance))
                return;
            _spawnedItems.Remove(item.Type);
            if (EngineAgent != null && EngineAgent.Valid)
                AgentExtension.Get<HumanAgentData>(EngineAgent).Inventory.RemoveItem(instance);
        }

        /// <summary>
        /// Equips only when the item is not already in the primary slot; EquipItem still refuses
        /// unheld or unwieldable items.
        /// </summary>
        internal void TakeItemInHand(EpicItem item)
        {
            //Only one server item main item in hand for now
            if (!UsedItems.TryGetValue(WieldingSlots.PrimaryWeapon, out var _item) || _item != item) EquipItem(item);
        }

        internal void SynchronizeAgent()
        {
            // Sends the full state (name, health, contents, ids of wielded items, resources) to
            // the owner's engine player; throws anywhere but a dedicated server.
            if (!Game.IsDedicatedServer) throw new Exception("Method can be called only on server side");

            EpicNetworkMessages.SynchronizeAgent.SendToClient(Player.EnginePlayer, Id, Name, Health, ContainedItems.ToList(), UsedItems.Values.Select(i => i.Id).ToList(), ContainedResources.ToList());
        }

        /// <summary>
        /// Delta form of SynchronizeAgent: only additions and removals are sent, with removed items
        /// given by id.
        /// </summary>
        internal void SynchronizeAgentContents(List<EpicItem> itemsToAdd, List<long> itemsToRemove, List<EpicResource> resourcesToAdd, List<EpicResource> resourcesToRemove)
        {
            if (!Game.IsDedicatedServer) throw new Exception("Method can be called only on server side");

            EpicNetworkMessages.SynchronizeAgentContents.SendToClient(Player.EnginePlayer, Id, itemsToAdd, itemsToRemove, resourcesToAdd, resourcesToRemove);
        }

        /// <summary>
        /// A player-controlled character loses its engine agent data and stops being the player's
        /// active character before the AI spawns its bot.
        /// </summary>
        public void SwitchToAiControl()
        {
            if (ControlledState == ControlledState.Player)
            {
                AgentExtension.Get<HumanAgentData>(EngineAgent).Remove();
                Player.ActiveCharacter = null;
            }

            Game.Message("Switching to ai control");

            ControlledState = ControlledState.Ai;
            EpicControllers.Ai.SpawnBot(this);
        }

        /// <summary>
        /// A non-null prop takes the character out of the world (agent data or bot removed) and
        /// marks it InProp. Null brings it back under its current control mode through
        /// SwitchToPlayerControl or SwitchToAiControl and marks it Active. Either way the new state
        /// goes to ClientSetCharacterState as quick data.
        /// </summary>
        public void SwitchToInsideProp([CanBeNull] GridTileIdDto propObject)
        {
            if (propObject != null)
            {
                if (ControlledState == ControlledState.Player) AgentExtension.Get<HumanAgentData>(EngineAgent).Remove();
                else if (ControlledState == ControlledState.Ai)
                    EpicControllers.Ai.RemoveBot(this);

                Game.Message("Switching to entering house");
                
                CharacterState = CharacterState.InProp;
                InsideProp = propObject;

                EpicNetworkMessages.SendQuickData.SendQuickData(ClientSetCharacterState, Id, CharacterState, ControlledState, InsideProp);
            }
            else
            {
                if (ControlledState == ControlledState.Player) SwitchToPlayerControl();
                else if (ControlledState == ControlledState.Ai) SwitchToAiControl();

                CharacterState = CharacterState.Active;
                InsideProp = null;

                EpicNetworkMessages.SendQuickData.SendQuickData(ClientSetCharacterState, Id, CharacterState, ControlledState, InsideProp);
            }
        }

        [UsedImplicitly]
        public static void ClientSetCharacterState(long characterId, CharacterState characterState, ControlledState controlledState, GridTileIdDto insideProp)
        {
            var character = EpicClientController.Self.MyPlayer.Family.FirstOrDefault(x => x.Id == characterId);
            character.CharacterState = characterState;
            character.ControlledState = controlledState;
            character.InsideProp = insideProp;

            if (controlledState == ControlledState.Player && characterState == CharacterState.InProp && insideProp != null)
                (CustomCamera.Self as EpicClientInhouseCamera)?.SetInHouseCamera(GridHelper.GetProp(insideProp));
            else
                CustomCamera.Self.Deactivate();
        }

        /// <summary>
        /// The bot is removed and the agent spawned before the player is bound to it. The old AI
        /// task is interrupted only after control has changed, and SynchronizeAgent then requires a
        /// dedicated server.
        /// </summary>
        public void SwitchToPlayerControl()
        {
            var ai = ControlledState == ControlledState.Ai;
            if (ai)
                EpicControllers.Ai.RemoveBot(this);

            SpawnAgent();
            Player.ActiveCharacter = this;
            EngineAgent.Player = Player.EnginePlayer;
            ControlledState = ControlledState.Player;

            if (ai)
                CurrentAiTask?.InterruptTask(this);
            SynchronizeAgent();
        }

        public override string ToString()
        {
            return "";
        }

        /// <summary>
        /// Posts the id and translation to the master server: as a JSON string through PostSync
        /// when sync is set, otherwise through SerializeAndPost.
        /// </summary>
        public void SavePositionToDb(bool sync = false)
        {
            var idAndPosition = Tuple.Create(Id, PositionOrigin);

            if (sync)
            {
                My.Gamemode.MasterServer.PostSync("api/characters/UpdatePosition", JsonConvert.SerializeObject(idAndPosition));
                return;
            }

            My.Gamemode.MasterServer.SerializeAndPost("api/characters/UpdatePosition", idAndPosition);
        }

        /// <summary>
        /// Adds two starting items, each created by the server controller with 50 and 50, and 50 of
        /// each listed resource at quality 100.
        /// </summary>
        public void AddStandardInventory()
        {
            var type = EpicTypesClasses.TypeByName<EpicItemType>("ItemHammer");
            AddItem(EpicServerController.Self.CreateNewItem(type, 50, 50));

            type = EpicTypesClasses.TypeByName<EpicItemType>("Item2haxe");
            AddItem(EpicServerController.Self.CreateNewItem(type, 50, 50));

            var rType = EpicTypesClasses.TypeByName<EpicResourceType>("ResourceLog");
            AddResource(new EpicResource(type: rType, quantity: 50, quality: 100));

            rType = EpicTypesClasses.TypeByName<EpicResourceType>("ResourceBark");
            AddResource(new EpicResource(type: rType, quantity: 50, quality: 100));

            rType = EpicTypesClasses.TypeByName<EpicResourceType>("ResourceTrunk");
            AddResource(new EpicResource(type: rType, quantity: 50, quality: 100));

            rType = EpicTypesClasses.TypeByName<EpicResourceType>("ResourceMeat");
            AddResource(new EpicResource(type: rType, quantity: 50, quality: 100));

            rType = EpicTypesClasses.TypeByName<EpicResourceType>("ResourceShaft");
            AddResource(new EpicResource(type: rType, quantity: 50, quality: 100));

            rType = EpicTypesClasses.TypeByName<EpicResourceType>("ResourceShovelBlueprint");
            AddResource(new EpicResource(type: rType, quantity: 50, quality: 100));

            rType = EpicTypesClasses.TypeByName<EpicResourceType>("ResourceWheels");
            AddResource(new EpicResource(type: rType, quantity: 50, quality: 100));
        }
    }
}
