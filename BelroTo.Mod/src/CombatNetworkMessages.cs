/*
 * Defines the combat network messages and how each side reacts when one arrives. Constructing
 * CombatNetworkMessages creates one instance of each nested action and publishes it through a
 * static property, so those properties stay null until a constructor call and are replaced by each
 * later call. Each action builds its payload elements in its constructor, passing itself as owner,
 * and its OnMessageReceived reads their Value fields to act on agents, projectiles or debug
 * output. Most handlers check the NetmsgConnection argument and throw when the message arrives on
 * the wrong side. Combat move messages go from client to server, while health, shield, projectile,
 * stats and spawn messages are handled only on clients.
 */
using System;
using System.Collections.Generic;
using BelroTo.Common;
using BelroTo.Common.Common;
using BelroTo.Mod.Battlegrounds.Logic.Combat.Ranged;
using BelroTo.Mod.Battlegrounds.Logic.Combat.Ranged.BowCombat;
using BelroTo.Mod.Battlegrounds.Logic.Combat.Ranged.CrossbowCombat;
using BelroTo.Sdk;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    class CombatNetworkMessages
    {
        /// <summary>
        /// Private setters mean only the constructor below assigns these, and callers then read
        /// them as shared instances.
        /// </summary>
        public static AbstractNetmsgAction DisplayBlockQuality { get; private set; }
        public static AbstractNetmsgAction SetAgentHealth { get; private set; }
        public static AbstractNetmsgAction SetAgentShield { get; private set; }
        public static AbstractNetmsgAction SendCombatMove { get; private set; }
        public static AbstractNetmsgAction SendCombatMoveAngle { get; private set; }
        public static AbstractNetmsgAction ShootProjectile { get; private set; }
        public static AbstractNetmsgAction SetBlockQuality { get; private set; }
        public static AbstractNetmsgAction WeaponSwitch { get; private set; }
        public static AbstractNetmsgAction ProjectileHitAgent { get; private set; }
        public static AbstractNetmsgAction SyncAgentStats { get; private set; }
        public static AbstractNetmsgAction SpawnAgent { get; private set; }
        public static AbstractNetmsgAction DebugMeleeHit { get; private set; }
        public static AbstractNetmsgAction DebugRangedHit { get; private set; }

        /// <summary>
        /// Each call creates fresh action objects and overwrites every property, so a reference
        /// kept from an earlier call still points to the old object.
        /// </summary>
        public CombatNetworkMessages()
        {
            SetAgentShield = new SetAgentShieldNetworkAction();
            DisplayBlockQuality = new DisplayBlockQualityNetworkAction();
            SetAgentHealth = new SetAgentHealthNetworkAction();
            SendCombatMove = new SendCombatMoveNetworkAction();
            SendCombatMoveAngle = new SendCombatAngleMoveNetworkAction();
            ShootProjectile = new ShootProjectileNetworkAction();
            SetBlockQuality = new SetBlockQualityNetworkAction();
            WeaponSwitch = new WeaponSwitchNetworkAction();
            ProjectileHitAgent = new ProjectileHitAgentNetworkAction();
            SyncAgentStats = new SyncAgentStatsNetworkAction();
            SpawnAgent = new SpawnAgentNetworkAction();
            DebugMeleeHit = new DebugMeleeInfohNetworkAction();
            DebugRangedHit = new DebugRangedInfohNetworkAction();
        }

        class DisplayBlockQualityNetworkAction : AbstractNetmsgAction
        {
            private BoolNetworkElement _physics;
            private BoolNetworkElement _blockBad;
            private BoolNetworkElement _blockGood;
            private BoolNetworkElement _timing;

            public DisplayBlockQualityNetworkAction()
            {
                _physics = new BoolNetworkElement(this);
                _blockBad = new BoolNetworkElement(this);
                _blockGood = new BoolNetworkElement(this);
                _timing = new BoolNetworkElement(this);
            }

            public override string Name => "DisplayBlockQuality";
            public override void OnMessageReceived(Sdk.Internals.Network.Player sender, NetmsgConnection connection)
            {

            }
        }

        /// <summary>
        /// Client-side update of one agent's health, addressed by agent id.
        /// </summary>
        class SetAgentHealthNetworkAction : AbstractNetmsgAction
        {
            private IntNetworkElementBits _agent;
            private IntNetworkElementBits _health;
            public SetAgentHealthNetworkAction()
            {
                // The 11-bit agent id gives 2048 values, the same width SpawnAgent uses.
                _agent = new IntNetworkElementBits(this, 11);
                // Ten bits allow 1024 distinct values, and the shield message declares its hp
                // element the same way.
                _health = new IntNetworkElementBits(this, 10, -400);
            }
            public override string Name => "SetAgentHealth";

            public override void OnMessageReceived(Sdk.Internals.Network.Player sender, NetmsgConnection connection)
            {
                // connection names the side handling the message; arriving anywhere but a client
                // throws before any local agent state is touched.
                if (connection != NetmsgConnection.Client) throw new Exception("Client-only method");

                var id = _agent.Value;
                var health = _health.Value;

                // The decoded health is written straight into the agent's HumanAgentData with no
                // range check or clamping, so whatever the element decodes is stored.
                AgentExtension.Get<HumanAgentData>(World.GetAgentById(id)).Health = health;
            }
        }

        /// <summary>
        /// Same layout as SetAgentHealth, but the value goes to the hit points of the agent's
        /// equipped shield.
        /// </summary>
        class SetAgentShieldNetworkAction : AbstractNetmsgAction
        {
            private IntNetworkElementBits _agent;
            private IntNetworkElementBits _hp;
            public SetAgentShieldNetworkAction()
            {
                _agent = new IntNetworkElementBits(this, 11);
                _hp = new IntNetworkElementBits(this, 10, -400);
            }
            public override string Name => "SetAgentShield";

            public override void OnMessageReceived(Sdk.Internals.Network.Player sender, NetmsgConnection connection)
            {
                if (connection != NetmsgConnection.Client) throw new Exception("Client-only method");

                var id = _agent.Value;
                var hp = _hp.Value;

                // Writes through Inventory.ShieldEquipped, so the agent must already have a shield
                // equipped when the message arrives.
                AgentExtension.Get<HumanAgentData>(World.GetAgentById(id)).Inventory.ShieldEquipped.Hp = hp;
            }
        }

        /// <summary>
        /// Server-side receipt of a player's requested combat action, stored on the agent's combat
        /// state as its intended action.
        /// </summary>
        class SendCombatMoveNetworkAction : AbstractNetmsgAction
        {
            private EnumNetworkElement<CombatAction> _move;
            public SendCombatMoveNetworkAction()
            {
                _move = new EnumNetworkElement<CombatAction>(this);
            }

            public override string Name => "SendCombatMove";
            public override void OnMessageReceived(Sdk.Internals.Network.Player sender, NetmsgConnection connection) // Client can only send msgs, server receives these
            {
                if (sender.Agent == null) return; // Agent has not spawned yet
                // Activity is stamped before the combat check, so a player whose agent has no
                // combat state still counts as active; this uses Engine.Time, while the action
                // timestamp below uses World.Time.
                PlayerExtension.Get<PlayerData>(sender).LastActive = Engine.Time;

                var agentData = AgentExtension.Get<HumanAgentData>(sender.Agent);
                if (agentData.Combat == null) return; // agent is dead, skipping msg

                var move = _move.Value;

                // Only the latest move is kept: a second message before IntendedAction is read
                // overwrites the first and refreshes the timestamp.
                agentData.Combat.IntendedAction = move;
                agentData.Combat.IntendedActionSetTime = World.Time;
            }
        }

        /// <summary>
        /// Like SendCombatMove, but it also carries an angle and hands both to the weapon-specific
        /// combat object instead of setting IntendedAction directly.
        /// </summary>
        class SendCombatAngleMoveNetworkAction : AbstractNetmsgAction
        {
            private EnumNetworkElement<CombatAction> _move;
            private IntNetworkElementBits _angle;
            public SendCombatAngleMoveNetworkAction()
            {
                _move = new EnumNetworkElement<CombatAction>(this);
                // Nine bits give 512 distinct angle values.
                _angle = new IntNetworkElementBits(this, 9, -1);
            }

            public override string Name => "SendCombatAngleMove";
            public override void OnMessageReceived(Sdk.Internals.Network.Player sender, NetmsgConnection connection) // Client can only send msgs, server receives these
            {
                // Unlike SendCombatMove, this handler checks for the server side explicitly and
                // throws if a client receives it.
                if (connection != NetmsgConnection.Server)
                { throw new Exception("Server only method"); }

                if (sender.Agent == null) return; // Agent has not spawned yet
                PlayerExtension.Get<PlayerData>(sender).LastActive = Engine.Time;

                var agentData = AgentExtension.Get<HumanAgentData>(sender.Agent);
                if (agentData.Combat == null) return; // agent is dead, skipping msg

                var move = _move.Value;
                var angle = _angle.Value;

                agentData.Combat.SpecificCombat.IntendedMoveReceived(move, angle);
            }
        }

        /// <summary>
        /// Client-side replay of a shot: spawns a local arrow or bolt from the shooter's transform
        /// and force, and hooks a touch handler that decides what stays in the world after impact.
        /// </summary>
        class ShootProjectileNetworkAction : AbstractNetmsgAction
        {
            private IntNetworkElementBits _shooterAgentId;
            private TransformNetworkElement _pos;
            private IntNetworkElementBits _type;
            private FloatNetworkElement _forceVector;
            private FloatNetworkElement _mass;
            private StringNetworkElement _blueprintPath;
            private StringNetworkElement _modelPath;

            public ShootProjectileNetworkAction()
            {
                // Twelve bits give 4096 shooter ids, wider than the 11-bit agent ids used
                // elsewhere in this file.
                _shooterAgentId = new IntNetworkElementBits(this, 12);
                _pos = new TransformNetworkElement(this);
                // Four bits allow 16 type values, but the handler acts only on Arrow and Bolt; any
                // other type is read and nothing is spawned.
                _type = new IntNetworkElementBits(this, 4);
                _forceVector = new FloatNetworkElement(this, -100f, 100f, 0.0001f);
                _mass = new FloatNetworkElement(this, 0f, 1000f, 0.0001f);
                // Both strings are relative paths: the handler and the touch callbacks prefix them
                // with the arrow or bolt path constants.
                _blueprintPath = new StringNetworkElement(this);
                _modelPath = new StringNetworkElement(this);
            }

            public override string Name => "ShootProjectile";
            public override void OnMessageReceived(Sdk.Internals.Network.Player sender, NetmsgConnection connection)
            {
                if (connection != NetmsgConnection.Client) throw new Exception("Client-only method");

                var type = _type.Value;
                var pos = _pos.Value;
                var forceVector = _forceVector.Value;
                // Example: a received type equal to ProjectileTypes.Bolt skips this branch and
                // takes the crossbow one, which uses the bolt path constants and the bolt touch
                // handler.
                if (type == (int) ProjectileTypes.Arrow)
                {
                    var mass = _mass.Value;
                    var arrowBlueprint = AssetsHelper.Blueprint(BowSystemConstants.ArrowsInFlightBlueprintPath + _blueprintPath.Value);
                    var arrow = BowCombatSystem.ShootArrow(_shooterAgentId.Value, pos, arrowBlueprint, forceVector, mass);
                    // The handler is subscribed per projectile and removes itself on its first
                    // touch, so each projectile reacts to at most one contact.
                    arrow.TouchFound += ArrowtOnHitClient;
                    // The touch handler reads index 0 as the model path and index 1 as the
                    // blueprint path, so this order must match.
                    arrow.UserData = new List<string> { _modelPath.Value, _blueprintPath.Value };
                }
                else if (type == (int) ProjectileTypes.Bolt)
                {
                    var mass = _mass.Value;
                    var boltBlueprint = AssetsHelper.Blueprint(CrossbowSystemConstants.BoltsInFlightBlueprintPath + _blueprintPath.Value);
                    var bolt = CrossbowCombatSystem.ShootBolt(_shooterAgentId.Value, pos, boltBlueprint, forceVector, mass);
                    bolt.TouchFound += BolttOnHitClient;
                    bolt.UserData = new List<string> { _modelPath.Value, _blueprintPath.Value };
                }
            }

            /// <summary>
            /// On touching an agent entity the arrow is only removed and no model is left here. On
            /// any other surface a static arrow model is left where it hit, and then the flying
            /// entity is removed.
            /// </summary>
            private void ArrowtOnHitClient(EntityTouchItem src, EntityTouchItem dst, EntityTouchFoundData data)
            {
                if (dst.Entity != null && Agent.FromEntity(dst.Entity) != null)
                {
                    Combat.RemoveProjectile(src.Entity);
                }
                else
                {
                    var strings = ((List<string>) src.Entity.UserData);
                    var model = AssetsHelper.Model(BowSystemConstants.ArrowsModelPath + strings[0]);
                    var blueprint = AssetsHelper.Blueprint(BowSystemConstants.ArrowsInFlightBlueprintPath + strings[1]);
                    // The stuck model goes at the entity position moved forward by the blueprint's
                    // first model translation and takes that model's transform, at scale 1, while
                    // the bolt version uses 0.6.
                    Combat.SpawnProjectileModel(src.Entity.Position.TranslateForward(blueprint.GetModelTransform(0).Translation), model, 1f, blueprint.GetModelTransform(0)); 
                    Combat.RemoveProjectile(src.Entity);
                }
                // Unsubscribing after either branch stops a later touch from running the handler
                // again for the same entity.
                src.Entity.TouchFound -= ArrowtOnHitClient;
            }

            /// <summary>
            /// Same flow as the arrow handler, using the crossbow path constants and a smaller
            /// model scale.
            /// </summary>
            private void BolttOnHitClient(EntityTouchItem src, EntityTouchItem dst, EntityTouchFoundData data)
            {
                if (dst.Entity != null && Agent.FromEntity(dst.Entity) != null)
                {
                    Combat.RemoveProjectile(src.Entity);
                }
                else
                {
                    var strings = ((List<string>) src.Entity.UserData);
                    var model = AssetsHelper.Model(CrossbowSystemConstants.BoltsModelPath + strings[0]);
                    var blueprint = AssetsHelper.Blueprint(CrossbowSystemConstants.BoltsInFlightBlueprintPath + strings[1]);
                    Combat.SpawnProjectileModel(src.Entity.Position.TranslateForward(blueprint.GetModelTransform(0).Translation), model, 0.6f, blueprint.GetModelTransform(0)); 
                    Combat.RemoveProjectile(src.Entity);
                }
                src.Entity.TouchFound -= BolttOnHitClient;
            }
        }

        /// <summary>
        /// Declares a 16-bit agent id and an 8-bit quality, but receiving this message on either
        /// side throws.
        /// </summary>
        class SetBlockQualityNetworkAction : AbstractNetmsgAction
        {
            private IntNetworkElementBits _agentId;
            private IntNetworkElementBits _quality;
            public SetBlockQualityNetworkAction()
            {
                _agentId = new IntNetworkElementBits(this, 16);
                _quality = new IntNetworkElementBits(this, 8);
            }
            public override string Name => "SetBlockQuality";

            public override void OnMessageReceived(Sdk.Internals.Network.Player sender, NetmsgConnection connection)
            {
                throw new Exception("Set block quality, what?");
            }
        }

        /// <summary>
        /// Player request to cycle weapons, with the boolean choosing the direction.
        /// </summary>
        class WeaponSwitchNetworkAction : AbstractNetmsgAction
        {
            private BoolNetworkElement _forward;

            public WeaponSwitchNetworkAction()
            {
                _forward = new BoolNetworkElement(this);
            }
            public override string Name => "WeaponSwitch";
            /// <summary>
            /// There is no connection check here; the message is ignored when the sender has no
            /// agent or the agent is not alive.
            /// </summary>
            public override void OnMessageReceived(Sdk.Internals.Network.Player sender, NetmsgConnection connection)
            {
                if (sender.Agent == null || !sender.Agent.IsAlive) return;

                var forward = _forward.Value;
                // The forward flag is passed through unchanged, and the combat object chooses the
                // next weapon.
                AgentExtension.Get<HumanAgentData>(sender.Agent).Combat.ReceivedWeaponSwitchMessage(forward);
            }
        }

        /// <summary>
        /// Client-only display of a melee hit report as text.
        /// </summary>
        class DebugMeleeInfohNetworkAction : AbstractNetmsgAction
        {
            private GenericTransmissionTypeNetworkElement<MeleeHitInfo> _info;

            public DebugMeleeInfohNetworkAction()
            {
                _info = new GenericTransmissionTypeNetworkElement<MeleeHitInfo>(this);
            }
            /// <summary>
            /// The name comes from nameof, so renaming this class changes the message name string.
            /// </summary>
            public override string Name =>nameof(DebugMeleeInfohNetworkAction);

            public override void OnMessageReceived(Sdk.Internals.Network.Player sender, NetmsgConnection connection)
            {
                if (connection != NetmsgConnection.Client) throw new SystemException("Must be client!");

                // The value's ToString goes to the game message log and, when a debug message
                // manager exists, is also added there in green; with no manager only the first
                // output happens.
                Sdk.Internals.Game.Message(_info.Value.ToString(), uint.MaxValue);
                BelroTo.Game.DebugMessagesManager?.AddMessage(_info.Value.ToString(), GuiColor.Green);
            }
        }

        /// <summary>
        /// Ranged twin of the melee debug action, carrying a RangedHitInfo.
        /// </summary>
        class DebugRangedInfohNetworkAction : AbstractNetmsgAction
        {
            private GenericTransmissionTypeNetworkElement<RangedHitInfo> _info;

            public DebugRangedInfohNetworkAction()
            {
                _info = new GenericTransmissionTypeNetworkElement<RangedHitInfo>(this);
            }
            public override string Name => nameof(DebugRangedInfohNetworkAction);

            public override void OnMessageReceived(Sdk.Internals.Network.Player sender, NetmsgConnection connection)
            {
                if (connection != NetmsgConnection.Client) throw new SystemException("Must be client!");

                Sdk.Internals.Game.Message(_info.Value.ToString(), uint.MaxValue);
                BelroTo.Game.DebugMessagesManager?.AddMessage(_info.Value.ToString(), GuiColor.Green);
            }
        }

        /// <summary>
        /// Client-side attachment of a projectile model to an agent bone after a hit, optionally
        /// recorded as stuck in the shield.
        /// </summary>
        class ProjectileHitAgentNetworkAction : AbstractNetmsgAction
        {
            private IntNetworkElementBits _agentId;
            private IntNetworkElementBits _boneId;
            private TransformNetworkElement _projectileTransform;
            private VectorNetworkElement _hitPosition;
            private StringNetworkElement _modelLocation;
            private StringNetworkElement _blueprintLocation;
            private BoolNetworkElement _attatchedToShield;
            public ProjectileHitAgentNetworkAction()
            {
                _agentId = new IntNetworkElementBits(this, 16);
                // Eight bits give 256 bone indices.
                _boneId = new IntNetworkElementBits(this, 8);
                _projectileTransform = new TransformNetworkElement(this);
                _hitPosition = new VectorNetworkElement(this);
                // Unlike ShootProjectile, these strings are used as full asset paths with no
                // prefix added.
                _modelLocation = new StringNetworkElement(this);
                _blueprintLocation = new StringNetworkElement(this);
                _attatchedToShield = new BoolNetworkElement(this);
            }
            public override string Name => "ProjectileHitAgent";

            public override void OnMessageReceived(Sdk.Internals.Network.Player sender, NetmsgConnection connection)
            {
                if (connection != NetmsgConnection.Client) throw new Exception("Client-only method");

                var id = _agentId.Value;
                var boneId = _boneId.Value;
                var transform = _projectileTransform.Value;
                var hitPosition = _hitPosition.Value;
                var modelLocation = _modelLocation.Value;
                var blueprintLocation = _blueprintLocation.Value;

                Agent agent = World.GetAgentById(id);
                Model model = AssetsHelper.Model(modelLocation);
                var modelTransform = AssetsHelper.Blueprint(blueprintLocation).GetModelTransform(0);
                // The received transform has its scaling replaced by the blueprint's first model
                // scaling and is then moved forward by that model's translation, the same offset
                // the ground-hit handlers use.
                var spawnedId = agent.Entity.AddAnimatedModelInstance(model, boneId, transform.ReplaceScaling(modelTransform.Scaling).TranslateForward(modelTransform.Translation));
                // Only shield hits record the returned instance id, in Inventory.ArrowsInShield;
                // body hits are not tracked here.
                if (_attatchedToShield.Value)
                {
                    AgentExtension.Get<HumanAgentData>(agent).Inventory.ArrowsInShield.Add(spawnedId);
                }
            }
        }

        /// <summary>
        /// Client-side overwrite of three stat values on an existing agent.
        /// </summary>
        class SyncAgentStatsNetworkAction : AbstractNetmsgAction
        {
            private IntNetworkElementBits _agentId;
            private IntNetworkElementBits _hpMod;
            private IntNetworkElementBits _attackSpeedMod;
            private IntNetworkElementBits _movementSpeedMod;

            public SyncAgentStatsNetworkAction()
            {
                _agentId = new IntNetworkElementBits(this, 11);
                // Eight bits give 256 values for each modifier, and all three share the same width
                // and -20 argument.
                _hpMod = new IntNetworkElementBits(this, 8, -20 );
                _attackSpeedMod = new IntNetworkElementBits(this, 8, -20);
                _movementSpeedMod = new IntNetworkElementBits(this, 8, -20);
            }

            public override string Name => "SyncAgentStats";
            public override void OnMessageReceived(Sdk.Internals.Network.Player sender, NetmsgConnection connection)
            {
                if (connection != NetmsgConnection.Client) throw new Exception("Client-only method");

                Agent agent = World.GetAgentById(_agentId.Value);
                // Health, attack speed and movement speed are set through SetStat, the same calls
                // SpawnAgent makes with its 5-bit values.
                AgentExtension.Get<HumanAgentData>(agent).SetStat(CombatStats.Health, _hpMod.Value);
                AgentExtension.Get<HumanAgentData>(agent).SetStat(CombatStats.AttackSpeed, _attackSpeedMod.Value);
                AgentExtension.Get<HumanAgentData>(agent).SetStat(CombatStats.MovementSpeed, _movementSpeedMod.Value);
            }
        }

        /// <summary>
        /// Client-side creation of an agent's HumanAgentData: it links the agent to its player,
        /// applies visuals, stats, skills and items, then spawns it either at once or through
        /// DeferredSpawn.
        /// </summary>
        class SpawnAgentNetworkAction : AbstractNetmsgAction
        {
            private IntNetworkElementBits _agentId;
            private IntNetworkElementBits _playerId;

            private IntNetworkElementBits _hpStat;
            private IntNetworkElementBits _attackSpeedStat;
            private IntNetworkElementBits _movementSpeedStat;

            private IntNetworkElementBits _meleeSkill;
            private IntNetworkElementBits _rangedSkill;
            private IntNetworkElementBits _armorSkill;

            private ListNetworkElement<AbstractItemInstance> _items;
            private IntNetworkElementBits _visualsSeed;

            public SpawnAgentNetworkAction()
            {
                _agentId = new IntNetworkElementBits(this, 11);
                _playerId = new IntNetworkElementBits(this, 11, -1);
                // Stats use 5 bits each, for 32 values; the skills below use 3 bits, for 8 values.
                _hpStat = new IntNetworkElementBits(this, 5, 3);
                _attackSpeedStat = new IntNetworkElementBits(this, 5, 3);
                _movementSpeedStat = new IntNetworkElementBits(this, 5, 3);

                _meleeSkill = new IntNetworkElementBits(this, 3, 1);
                _rangedSkill = new IntNetworkElementBits(this, 3, 1);
                _armorSkill = new IntNetworkElementBits(this, 3, 1);

                _items = new ListNetworkElement<AbstractItemInstance>(this, 8, new ItemInstanceNetworkElement(null));
                // Four bits allow 16 visual seeds.
                _visualsSeed = new IntNetworkElementBits(this, 4);
            }
            public override string Name => "SpawnAgent";

            public override void OnMessageReceived(Sdk.Internals.Network.Player sender, NetmsgConnection connection)
            {
                if (connection != NetmsgConnection.Client) throw new Exception("Client-only method");

                var agentId = _agentId.Value;
                var playerId = _playerId.Value;
                // A null player is allowed; it leads to null PlayerData and an immediate spawn
                // below.
                var player = Sdk.Internals.Network.Network.GetPlayerById(playerId);

                var agent = World.GetAgentById(agentId);
                if (player != null)
                {
                    // These messages only report. A mismatch between the received id and the
                    // player's current agent id is logged, and handling continues with the agent
                    // named in the message.
                    Sdk.Internals.Game.Message("SpawnAgent called for player name " + (player?.Name) + " for agentID " + agentId + " has agent already? " + (player?.Agent != null), uint.MaxValue);
                    if (player?.Agent != null && agent.Id != player.Agent.Id)
                    {
                        Sdk.Internals.Game.Message("Possible Agent ID mismatch: message said agentID "+agentId+" but player has agent with id "+player?.Agent.Id, uint.MaxValue);
                    }
                }

                var data = AgentExtension.CreateAndGet<HumanAgentData>(agent);
                if (data == null)
                {
                    Sdk.Internals.Game.Message("Generated human agent data is null", uint.MaxValue);
                }
                // PlayerData comes from the player's extension and may itself be null, which the
                // deferral check below depends on.
                data.PlayerData = player != null ? PlayerExtension.Get<PlayerData>(player) : null;

                data.SetVisualsFromSeed(_visualsSeed.Value);

                data.SetStat(CombatStats.Health, _hpStat.Value);
                data.SetStat(CombatStats.AttackSpeed, _attackSpeedStat.Value);
                data.SetStat(CombatStats.MovementSpeed, _movementSpeedStat.Value);

                data.SetSkill(CombatSkills.Melee, _meleeSkill.Value);
                data.SetSkill(CombatSkills.Ranged, _rangedSkill.Value);
                data.SetSkill(CombatSkills.Armor, _armorSkill.Value);


                // Example: the player is found but its PlayerData is not yet available, so the
                // spawn is stored in DeferredSpawn; a null player, or a player whose PlayerData is
                // available, spawns at once.
                if (player != null && data.PlayerData == null) // only spawn the items after we have loaded the loadout!
                {
                    // The items are copied into a new list that the closure captures, so the
                    // deferred call does not read _items.Value after this handler returns.
                    var itemsCopy = new List<AbstractItemInstance>(_items.Value);
                    data.DeferredSpawn = () => SpawnWithItems(data, itemsCopy);
                }
                else
                {
                    SpawnWithItems(data, _items.Value);
                }
            }

            /// <summary>
            /// Adds each item to the inventory in list order, then spawns the agent; an empty list
            /// spawns it with no items.
            /// </summary>
            private static void SpawnWithItems(HumanAgentData data, List<AbstractItemInstance> items)
            {
                foreach (AbstractItemInstance itemInstance in items)
                {
                    // The received instance id is saved before AddItem and written back after it,
                    // so any id AddItem leaves on the item is replaced by the one that was sent.
                    int instanceId = itemInstance.InstanceId;
                    data.Inventory.AddItem(itemInstance, itemInstance.Spawned);
                    itemInstance.InstanceId = instanceId;
                }

                // Spawn runs only after every item is in the inventory.
                data.Spawn();
            }
        }
    }
}
