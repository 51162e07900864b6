/*
 * Holds the state of one human character agent: combat stats and skills, the modifiers derived
 * from them, health, encumbrance, inventory, combat, stamina, movement helpers and body-part
 * visuals. Its visual properties read from the player's BattlegroundsPlayerData when there is one,
 * and from local fields otherwise. AssignAgent must run first. It binds the agent, resets every
 * stat and skill to defaults through SetStat and SetSkill, and creates the components that Spawn,
 * SpawnWithoutWeapons, Die, Remove and the collision and visibility setters rely on. The static
 * Spawn creates an agent, attaches the data, fills the inventory with given or random gear, then
 * calls the instance Spawn. The instance Spawn builds hitboxes when not a client, sets health and
 * encumbrance, and broadcasts SpawnAgent from the server; SendToNewPlayer sends the same message
 * to a single player.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Common;
using BelroTo.Mod.Battlegrounds.Logic;
using BelroTo.Mod.Data.Parts;
using BelroTo.Sdk;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using Math = System.Math;

namespace BelroTo.Mod
{
    /// <summary>
    /// Builds on AgentData, whose AssignAgent sets the Agent that nearly every member here reads,
    /// so most members need AssignAgent to have run.
    /// </summary>
    class HumanAgentData : AgentData
    {
        public List<float> VoiceCommandTime = new List<float>();
        private ItemModel _characterModel;
        public event VoidEventHandler Died;

        /// <summary>
        /// Filled from Agent.Player in both AssignAgent and Spawn. When it is a
        /// BattlegroundsPlayerData, BodyMorph, ClanEmblem, ClanEmblemColour and FeatureReferences
        /// read from it instead of from their own fields.
        /// </summary>
        public PlayerData PlayerData
        {
            set => _playerData = value;
            get => _playerData;
        }
        public float OutOfMapBoundariesTime;
        
        
        public Vector3 Forward;
        /// <summary>
        /// Refreshed from the agent's current translation in AssignAgent, Spawn and
        /// SpawnWithoutWeapons.
        /// </summary>
        public Vector3 SavedPosition;
        public Dictionary<int,Quaternion> BoneGlobalValues = new Dictionary<int, Quaternion>();
        public Dictionary<int, Quaternion> BoneLocalValues = new Dictionary<int, Quaternion>();
        
        public bool CorrectSpeedValues;
        
        public Dictionary<CombatStats, int> CombatStats = new Dictionary<CombatStats, int>();
        public Dictionary<Common.Common.CombatSkills, int> CombatSkills = new Dictionary<Common.Common.CombatSkills, int>();
        /// <summary>
        /// Cleared at the end of Die, after the Died event has run.
        /// </summary>
        public List<Tuple<PlayerData, int>> DealthDamageBy = new List<Tuple<PlayerData, int>>();
        /// <summary>
        /// World.Time captured as the last step of the instance Spawn; SpawnWithoutWeapons leaves
        /// it unchanged.
        /// </summary>
        public double SpawnedTime;
        public List<AgentSpot> AgentSpots { get; set; } 
        public MovementAction MovementAction;
        public Action DeferredSpawn;
        PlayerData _playerData;
        public Agent LinkedTo;

        public VoidEventHandler AgentLanded;
        public bool PassiveControl;

        /// <summary>
        /// The setter keeps the value only when it is an AgentBodyMorph, because the as cast stores
        /// null otherwise. The getter prefers the player's PlayerBodyMorph and falls back to the
        /// stored field when there is no BattlegroundsPlayerData or its morph is null.
        /// </summary>
        public BodyMorph BodyMorph
        {
            set => _bodyMorph = value as AgentBodyMorph;
            get { return (PlayerData as BattlegroundsPlayerData)?.PlayerBodyMorph ?? _bodyMorph; }
        }
        
        
        AgentBodyMorph _bodyMorph;

        /// <summary>
        /// Same fallback pattern as BodyMorph: the setter only fills the local field, so while a
        /// BattlegroundsPlayerData with a non-null emblem exists, a set value is not returned.
        /// </summary>
        public string ClanEmblem
        {
            set => _clanEmblemWhenNoPlayerData = value;
            get { return (PlayerData as BattlegroundsPlayerData)?.ClanEmblem ?? _clanEmblemWhenNoPlayerData; }
        }
        string _clanEmblemWhenNoPlayerData;
        
        public Color ClanEmblemColour
        {
            set => _clanEmblemColourWhenNoPlayerData = value;
            get { return (PlayerData as BattlegroundsPlayerData)?.ClanEmblemColour ?? _clanEmblemColourWhenNoPlayerData; }
        }
        Color _clanEmblemColourWhenNoPlayerData;

        /// <summary>
        /// SetVisualsFromSeed writes the backing field directly. With a BattlegroundsPlayerData
        /// whose VisualFeatures is non-null, the getter still returns the player's features, not
        /// the seeded ones.
        /// </summary>
        public Dictionary<string, string> FeatureReferences
        {
            get => (PlayerData as BattlegroundsPlayerData)?.VisualFeatures ?? _featureReferences;
            set => _featureReferences = value;
        }
        Dictionary<string,string> _featureReferences;
        

        public Dictionary<BodyParts, AbstractBodyPart> AgentBodyParts;
        public AgentControlFlags ControlFlags;
        public AgentMovementLogic MovementLogic;
        public AgentMovementsVisual MovementVisual;

        public bool Spawned;
        /// <summary>
        /// Raw encumbrance from the inventory; GetEncumbrance caps it per combat type before
        /// returning it.
        /// </summary>
        float encumbrance;
        public float Weight;

        /// <summary>
        /// Health is computed as (int)(BaselineHealth + HpModifier). With Constitution 15,
        /// HpModifier is 24.9, giving 94.9, which truncates to 94.
        /// </summary>
        private const int BaselineHealth = 70;

        /// <summary>
        /// False when there is no agent, when the handle is no longer valid, or when the engine
        /// reports the agent dead.
        /// </summary>
        public bool Alive => Agent != null && Agent.Valid && Agent.IsAlive;

        public void SetEncumbrance(float encum)
        {
            encumbrance = encum;
        }

        float _flatEncumbrance;
        public void SetFlatEncumbrance(float encum)
        {
            _flatEncumbrance = encum;
        }

        /// <summary>
        /// The raw value goes into CombatStats before clamping, so a negative value is stored and
        /// sent to clients as is, while the derived modifiers use it clamped to zero. With Strength
        /// 15, DamageModifier = 0.775 + 0.15 = 0.925. With Dexterity 15, SpeedModifier = 0.93 +
        /// 0.08 = 1.01. With Constitution 15, HpModifier = 24.9. A stat without a case here is
        /// only stored (AssignAgent sets them all).
        /// </summary>
        public void SetStat(CombatStats stats,int value)
        {
            CombatStats[stats] = value;
            if (value<0) value = 0;
            switch (stats)
            {
                case global::BelroTo.Common.CombatStats.Strength:
                    DamageModifier = 0.775f + (0.01f * value);
                    break;
                
                case global::BelroTo.Common.CombatStats.Constitution:
                HpModifier = 1.66f * value;
                break;
            
            case global::BelroTo.Common.CombatStats.Dexterity:
                SpeedModifier = 0.93f + 0.00533f * value;
                break;
            
            case global::BelroTo.Common.CombatStats.Speed:
                // Stores the clamped Speed stat unchanged; GetAttackSpeedModifier turns it into a
                // multiplier.
                attackSpeedModifier = value;
                break;
           
                default:
                    break;
            }
        }

        public void SetSkill(Common.Common.CombatSkills skill, int value)
        {
           
            // Only stores the value. Spawn and SendToNewPlayer read Powerstrike, Recover and
            // Reflexes from this dictionary, so those keys must exist; AssignAgent adds every enum
            // value.
            CombatSkills[skill] = value;
         
        }


        /// <summary>
        /// The 0.88 default lasts only until SetStat receives Speed. After AssignAgent the field
        /// holds 15.
        /// </summary>
        float attackSpeedModifier = 0.88f;
        /// <summary>
        /// The combat type comes from Combat.SpecificCombat and is Useless when either is null.
        /// With Speed 15, Ranged gives 0.85 + 0.00667 * 15 = 0.95005, and Main, MainShield, Unarmed
        /// and Useless give 0.95 + 0.00533 * 15 = 1.02995. Any other type returns 1.
        /// </summary>
        public float GetAttackSpeedModifier()
        {
            var combatType = CombatType.Useless;
            if (Combat != null && Combat.SpecificCombat != null)
            {
                combatType = Combat.SpecificCombat.SpecificCombatType;
            }

            float attackModifier = 1;
            switch (combatType)
            {
                case CombatType.Main:
                    attackModifier = 0.95f + 0.00533f * attackSpeedModifier;
                    break;
                
                case CombatType.MainShield:
                    attackModifier = 0.95f + 0.00533f * attackSpeedModifier;
                    break;
                
                case CombatType.Ranged:
                    attackModifier = 0.85f + 0.00667f * attackSpeedModifier;
                    break;
                
                case CombatType.Unarmed:
                    attackModifier = 0.95f + 0.00533f * attackSpeedModifier;
                    break;
                
                case CombatType.Useless:
                    attackModifier = 0.95f + 0.00533f * attackSpeedModifier;
                    break;
            }

            return attackModifier;
        }  

        public float GetFlatEncumbrance()
        {
            return _flatEncumbrance;
        }

        /// <summary>
        /// Caps raw encumbrance by combat type, using the same Useless default as
        /// GetAttackSpeedModifier. With encumbrance 60, Main, Unarmed and Useless return 49.1,
        /// MainShield returns 55.1, and Ranged returns 60 because it is under 64.6. Types not
        /// listed return the raw value.
        /// </summary>
        public float GetEncumbrance()
        {
            var combatType = CombatType.Useless;
            if (Combat != null && Combat.SpecificCombat != null)
                combatType = Combat.SpecificCombat.SpecificCombatType;


            float CurrentEncumbrance = encumbrance;
            switch (combatType)
            {
                case CombatType.Main:
                    CurrentEncumbrance = Mathf.Min(encumbrance, 49.1f);
                    break;
                
                case CombatType.MainShield:
                    CurrentEncumbrance = Mathf.Min(encumbrance, 55.1f);
                    break;
                
                case CombatType.Ranged:
                    CurrentEncumbrance = Mathf.Min(encumbrance, 64.6f);
                    break;
                
                case CombatType.Unarmed:
                    CurrentEncumbrance = Mathf.Min(encumbrance, 49.1f);
                    break;
                
                case CombatType.Useless:
                    CurrentEncumbrance = Mathf.Min(encumbrance, 49.1f);
                    break;
            }

            return CurrentEncumbrance;
        } 
        public int Health { set; get; }
        public int MaxHealth { set; get; }

        /// <summary>
        /// Reads Combat, so it throws a NullReferenceException until AssignAgent has created
        /// Combat.
        /// </summary>
        public WeaponType WeaponType
        {
            get { return Combat.CombatType;}
        }

        /// <summary>
        /// Defaults used before AssignAgent; SetStat overwrites them from Strength, Constitution
        /// and Dexterity.
        /// </summary>
        public float DamageModifier = 0.58f;

        public float HpModifier = 1f;

        public float SpeedModifier = 0.7f;


        /// <summary>
        /// Static bone groups by body region. The arrays are shared by every instance, so changing
        /// an element affects all agents.
        /// </summary>
        public static Common.Common.Bones[] HitAreaHead  = 
            new []{ Common.Common.Bones.Skull, Common.Common.Bones.LEar, Common.Common.Bones.REar};
        public static Common.Common.Bones[] HitAreaBody = 
            new []{ Common.Common.Bones.Spine3, Common.Common.Bones.Spine, Common.Common.Bones.Spine3_C, Common.Common.Bones.Spine3_LC, Common.Common.Bones.Spine3_RC, Common.Common.Bones.Spine3_LCT, Common.Common.Bones.Spine3_RCT};
        
        public static Common.Common.Bones[] HitAreaLeftArm = 
            new []{ Common.Common.Bones.LeftShoulder, Common.Common.Bones.LeftArm, Common.Common.Bones.LeftElbow, Common.Common.Bones.LeftWrist };
        
        public static Common.Common.Bones[] HitAreaRightArm = 
            new []{ Common.Common.Bones.RightShoulder, Common.Common.Bones.RightArm, Common.Common.Bones.RightElbow, Common.Common.Bones.RightWrist, Common.Common.Bones.RHandRibbons, Common.Common.Bones.RHandRibbons_M };

        public static Common.Common.Bones[] HitAreaLeftLeg = 
            new []{ Common.Common.Bones.LFemur, Common.Common.Bones.LToe1, Common.Common.Bones.LFoot, Common.Common.Bones.LFemur_LC, Common.Common.Bones.LFemur_LCT, Common.Common.Bones.LFemur_C, Common.Common.Bones.LFemur_RC, Common.Common.Bones.LFemur_RCT,
                Common.Common.Bones.LToe1_LC, Common.Common.Bones.LToe1_LCT, Common.Common.Bones.LToe1_C, Common.Common.Bones.LToe1_RC, Common.Common.Bones.LToe1_RCT, Common.Common.Bones.LFoot_LC, Common.Common.Bones.LFoot_LCT, Common.Common.Bones.LFoot_C, Common.Common.Bones.LFoot_RC, Common.Common.Bones.LFoot_RCT };
        
        public static Common.Common.Bones[] HitAreaRightLeg = 
            new []{ Common.Common.Bones.RFemur, Common.Common.Bones.RToe1, Common.Common.Bones.RFoot, Common.Common.Bones.RFemur_LC, Common.Common.Bones.RFemur_LCT, Common.Common.Bones.RFemur_C, Common.Common.Bones.RFemur_RC, Common.Common.Bones.RFemur_RCT,
                Common.Common.Bones.RToe1_LC, Common.Common.Bones.RToe1_LCT, Common.Common.Bones.RToe1_C, Common.Common.Bones.RToe1_RC, Common.Common.Bones.RToe1_RCT, Common.Common.Bones.RFoot_LC, Common.Common.Bones.RFoot_LCT, Common.Common.Bones.RFoot_C, Common.Common.Bones.RFoot_RC, Common.Common.Bones.RFoot_RCT };

        public AgentCombat Combat;
        public ItemModel CharacterModel { get{ return _characterModel; } set{ _characterModel = value; } }
        public AgentStamina Stamina;
        
        public AgentItems Inventory;

        /// <summary>
        /// Replaces only the local feature field; see FeatureReferences for when it is read.
        /// </summary>
        public void SetVisualsFromSeed(int seed)
        {
           _featureReferences = GetRandomVisualFeatures(seed);
        }
        
        /// <summary>
        /// With the same seed and the same FaceFeatures contents, System.Random yields the same
        /// sequence, so a seed always maps to the same set of features.
        /// </summary>
        public Dictionary<string,string> GetRandomVisualFeatures(int seed)
        {
            var rand = new Random(seed);
            var features = new Dictionary<string, string>();
            foreach (var featureKey in BodyMorphData.FaceFeatures)
            {   
                // For each feature key, picks an index in [0, Count) and takes that entry's Value.
                // An empty inner collection makes Next(0) return 0 and ElementAt throw.
                features.Add(featureKey.Key, featureKey.Value.ElementAt(rand.Next(featureKey.Value.Count)).Value);
            }

            return features;
        }

        public bool ShieldInvisible = false;
        
        public static Random SpawnRand;

        public override void AssignAgent(Agent agent)
        {
            // Must run first, because every later line reads Agent or the agent passed in.
            base.AssignAgent(agent);
            if (Agent.Player != null)
                PlayerData = Agent.Player.Get<PlayerData>();
            
            // Runs before the stat loop, so it uses the HpModifier already present: on a new
            // instance 1, giving MaxHealth 71. The loop then sets HpModifier to 24.9, and Spawn
            // recomputes MaxHealth as 94.
            MaxHealth = (int)(BaselineHealth + HpModifier);
            Health = MaxHealth;

            // Every CombatStats value is set to 15. Distinct matters because Enum.GetValues
            // repeats values for members that share one, and ToDictionary throws on a duplicate
            // key.
            var attributes = System.Enum.GetValues(typeof(CombatStats))
                .Cast<CombatStats>().Distinct()
                .ToDictionary(
                    skill => skill,
                    skill => 15
                );

            // Every combat skill is set to 3, with the same Distinct guard against duplicate enum
            // values.
            var skills = System.Enum.GetValues(typeof(Common.Common.CombatSkills))
                .Cast<Common.Common.CombatSkills>().Distinct()
                .ToDictionary(
                    skill => skill,
                    skill => 3
                );
            foreach (var stat in attributes)
            {
                SetStat(stat.Key,stat.Value);
            }
            
            foreach (var skill in skills)
            {
                SetSkill(skill.Key,skill.Value);
            }

            // Components are built after the stats are set. Inventory and Combat receive this
            // instance, so they share its state.
            Inventory = new AgentItems(this);
            this.Combat = new AgentCombat(agent, this);
            MovementLogic = new AgentMovementLogic();
            MovementVisual = new AgentMovementsVisual();
            this.Stamina = new AgentStamina(agent, this);
            SavedPosition = agent.Position.Translation;

            // Sounds and body parts exist only off a dedicated server, so AgentBodyParts stays
            // null there. Spawn and SpawnWithoutWeapons check the same condition before iterating
            // it.
            if (!Game.IsDedicatedServer)
            {
                AgentSoundInstance = new List<SoundTrigger.SoundTriggerAnimation.SoundTriggerAnimationProgress>[3];
                // Each AgentLanded invocation plays a sound from the "walk" sound rule for this
                // agent.
                AgentLanded += () => SoundTrigger.PlayAgentSound(SoundRules.SoundRuleDict["walk"].GetSound(agent),agent);
                
                // Remove unsubscribes this handler.
                Agent.ActionChanged += Agent_SoundAction;
                
                
                AgentBodyParts = new Dictionary<BodyParts, AbstractBodyPart>
                {
                    { BodyParts.Hands, new HandsBodyPart() },
                    { BodyParts.Head, new HeadBodyPart() },
                    { BodyParts.Legs, new LegsBodyPart() },
                    { BodyParts.Feet, new FeetBodyPart() },
                    { BodyParts.Torso, new TorsoBodyPart() },
                };
            }
        }

        void Agent_SoundAction(Agent agent, int channel, AgentAction action)
        {
            
            SoundTrigger.StartAgentAnimationSound(agent, channel, action);
        }

        /// <summary>
        /// passive - is for range attack to hit melee, active - for melee to hit melee and range to hit melee
        /// </summary>
        public void SetWeaponCollision(bool passive, bool active = false)
        {
            // The ActiveWeapon flag is set on every side, but the weapon's physics change only
            // when not running as a client.
            Combat.ActiveWeapon = active;
            if (!Network.IsClient)
                Inventory.MeleeWeapon?.SetColisionPhysics(passive, active);
        }

        public void SetShieldCollision(bool passive)
        {
            // Shield physics change only when not running as a client; with no shield equipped,
            // nothing happens.
            if (!Network.IsClient)
                Inventory.ShieldEquipped?.SetColisionPhysics(passive);
        }

        /// <summary>
        /// The flag is reset everywhere, but shield and weapon models spawn only on clients or in
        /// barracks mode.
        /// </summary>
        public void SetShieldVisable()
        {
            ShieldInvisible = false;
            if (Network.IsClient || Gamemode.ModeIsBarracks())
                Inventory.ShieldEquipped?.Spawn();
            if (Network.IsClient || Gamemode.ModeIsBarracks())
                Inventory.WeaponEquipped?.Spawn();
        }
        
        public void SetShieldInvisible()
        {
            // Mirror of SetShieldVisable: sets the flag, then despawns the shield and weapon
            // models under the same client-or-barracks condition.
            ShieldInvisible = true;
            if (Network.IsClient || Gamemode.ModeIsBarracks())
                Inventory.ShieldEquipped?.Despawn();
            if (Network.IsClient || Gamemode.ModeIsBarracks())
                Inventory.WeaponEquipped?.Despawn();
        }

        public void SetColor(uint col)
        {
            // Applies the colour to every armor piece in Inventory.Armor.
            foreach (var armor in Inventory.Armor.Values)
                armor.SetColor(col);
        }

        /// <summary>
        /// Requires AssignAgent to have run, since it uses Inventory, Combat and, off dedicated
        /// servers, AgentBodyParts.
        /// </summary>
        public void Spawn()
        {
            if (!Network.IsClient)
            {
                // Adds one passive animated physics body per hitbox part of the creature asset,
                // with interactions from the Hitbox flag and Agent.Id + 1. Each body id is mapped
                // to its encoded bone in AgentEntityData.Bodies.
                var agent_model = Assets.Get<Creature>(@"/mod/characters/newmale/guy_rigged/guy3_skeleton");
                Agent.Entity.Create<AgentEntityData>().AgentId = Agent.Id;
                
                for (int i = 0; i < agent_model.HitboxPartCount; ++i)
                {
                    var body_id = Agent.Entity.AddAnimatedBodyInstance(agent_model.GetHitboxPartBody(i),
                        agent_model.GetHitboxPartBone(i), agent_model.GetHitboxPartTransform(i),
                        EntityBodyPhysicsMode.Passive,
                        PhysicsHelper.GetObjectInteractions(PhysicsObjectFlags.Hitbox, (uint)(Agent.Id + 1)));
                    
                    Agent.Entity.Get<AgentEntityData>().Bodies.Add(body_id,
                        AgentEntityData.EncodeBodyData(true,
                            agent_model.GetHitboxPartBone(i))); // set bone data for healper methods
                }

                // Commits the physics changes once, after every hitbox body has been added.
                Agent.Entity.EndUpdate((EntityUpdateFlags.Physics));
            }
            
            if(Agent.Player != null)
                PlayerData = Agent.Player.Get<PlayerData>();

            if (!Game.IsDedicatedServer)
            {
                foreach (var bodyPart in AgentBodyParts.Values)
                    bodyPart.Spawn(Agent);
            }
            // Recomputes health with the HpModifier set during AssignAgent: 70 + 24.9 gives 94.
            MaxHealth = (int)(BaselineHealth + HpModifier);
            Health = MaxHealth;

            Inventory.Spawn();

            // Read after Inventory.Spawn, so the totals reflect the items as spawned.
            SetEncumbrance(Inventory.GetTotalEncumbrance());
            SetFlatEncumbrance(Inventory.GetTotalFlatEncumbrance());
            Weight = Inventory.GetTotalWeight();

            // The server broadcasts Constitution, Speed, Dexterity, three skills and all items.
            // The last argument is Math.Abs of the name hash modulo 16, which lies in 0 to 15;
            // "name" is hashed when there is no player data.
            if (Network.IsServer)
            {
                CombatNetworkMessages.SpawnAgent.SendToInitializedClientsExcludeServer(
                    Agent.Id,
                    Agent.Player?.Id ?? -1,
                    CombatStats[global::BelroTo.Common.CombatStats.Constitution],
                    CombatStats[global::BelroTo.Common.CombatStats.Speed],
                    CombatStats[global::BelroTo.Common.CombatStats.Dexterity],
                    CombatSkills[global::BelroTo.Common.Common.CombatSkills.Powerstrike],
                    CombatSkills[global::BelroTo.Common.Common.CombatSkills.Recover],
                    CombatSkills[global::BelroTo.Common.Common.CombatSkills.Reflexes],
                    Inventory.AllItems, Math.Abs((Agent.GetPlayerData<PlayerData>()?.Name ?? "name").GetHashCode() % 16)
                    );
            }
            
            SavedPosition = Agent.Position.Translation;
            Combat.SetCombatType();
            // Marks the agent as spawned only after health, inventory and combat type are set up.
            Spawned = true;

            SpawnedTime = World.Time;
        }

        /// <summary>
        /// A lighter spawn with no hitbox bodies, no encumbrance or weight update, no network
        /// message, no SetCombatType and no SpawnedTime.
        /// </summary>
        public void SpawnWithoutWeapons()
        {
            if (!Game.IsDedicatedServer)
            {
                foreach (var bodyPart in AgentBodyParts.Values)
                    bodyPart.Spawn(Agent);
            }
            
            MaxHealth = (int)(BaselineHealth + HpModifier);
            Health = MaxHealth;

            Inventory.Spawn();
            
            SavedPosition = Agent.Position.Translation;
            Spawned = true;
        }

        public void TintWithTeamColors()
        {
            // Runs only when the player's team has a RibbonColor. If there is no PlayerData or no
            // team colour, nothing changes.
            if (Agent.Get<HumanAgentData>().PlayerData?.Team.RibbonColor is Color ribbonColor)
            {
                // The ribbon model is added once, from the top-level armor's RibbonModel, and its
                // id is kept in Inventory.RibbonModelId, so later calls only recolour it.
                if (Inventory.RibbonModelId == EntityModelId.Invalid)
                {
                    var armor = Inventory.GetTopLevelArmor();
                    if (armor?.RibbonModel != null)
                        Inventory.RibbonModelId = Agent.Entity.AddAnimatedModelInstance(armor.RibbonModel, -1, Transform.Identity);
                }

                if (Inventory.RibbonModelId != EntityModelId.Invalid)
                    Helper.SetAttachmentColor(Agent, Inventory.RibbonModelId, Agent.Get<HumanAgentData>().PlayerData.Team.RibbonColor.Value);
            }
        }

        public void RemoveAllAttachments()
        {
        }
        
        /// <summary>
        /// Sends the same payload as the server broadcast in Spawn to one player, for example one
        /// who joined after this agent spawned.
        /// </summary>
        public void SendToNewPlayer(global::BelroTo.Sdk.Internals.Network.Player player)
        {
            if(Agent.Player != null)
            {
                Game.Message("Sending SpawnAgent to new player " + player?.Name);
                // Logs when this agent is not the player's current agent; the message is sent
                // either way.
                if (Agent != null && Agent.Player != null && Agent.Id != Agent.Player.Agent?.Id)
                    Game.Message("Agent ID mismatch, agent has " + Agent?.Id + " but player agent has " + Agent.Player?.Agent?.Id);
            }

            CombatNetworkMessages.SpawnAgent.SendToClient(player, 
                Agent.Id, Agent.Player?.Id ?? -1,
                CombatStats[global::BelroTo.Common.CombatStats.Constitution], CombatStats[global::BelroTo.Common.CombatStats.Speed], CombatStats[global::BelroTo.Common.CombatStats.Dexterity],
                CombatSkills[global::BelroTo.Common.Common.CombatSkills.Powerstrike], CombatSkills[global::BelroTo.Common.Common.CombatSkills.Recover], CombatSkills[global::BelroTo.Common.Common.CombatSkills.Reflexes], 
                Inventory.AllItems, Math.Abs((Agent.GetPlayerData<PlayerData>()?.Name ?? "name").GetHashCode() % 16));
        }

        public void Die(AgentAction deathAnim, bool show_corpse = true)
        {
            SoundTrigger.PlayPersonalHitSound("_player_dies", Agent, Agent, Agent);

            // Without a corpse, the agent is moved to (1, 1, 1) with its rotation kept before it
            // dies.
            if (!show_corpse)
            {
                Transform agentTransform = Agent.Position.ReplaceTranslation(new Vector3(1, 1, 1));
                Agent.Position = agentTransform;
            }

            // When the game name is "Development", the engine-level death is skipped, but combat
            // death and the Died event still run.
            if (BelroTo.Game.Name != "Development") 
            Agent.Die();
            if (Agent.Get<HumanAgentData>().Combat != null)
                Agent.Get<HumanAgentData>().Combat.Die(deathAnim);
            // Died handlers run before DealthDamageBy is cleared, so they can still read who dealt
            // damage.
            Died?.Invoke();
            DealthDamageBy.Clear();
            Combat.Clear();
        }

        /// <summary>
        /// A value of -1 for selectedWeapon or selectedOffhand means no selection. When equipment
        /// is null, random armor is used.
        /// </summary>
        public static Agent Spawn(Transform t, int selectedWeapon = -1, List<string> equipment = null, int selectedOffhand = -1)
        {
            
            Agent agent = SuperKludge.SpawnAgent(t, @"/mod/characters/newmale/guy_rigged/guy3_skeleton");

            HumanAgentData data = new HumanAgentData();
            Game.Message("Created HumanAgentData in BattlegroundsPlayerData.Spawn");
            data.AssignAgent(agent);

            agent.UserData = data;

            // Without an equipment list, six random pieces are added: clothing, mail, padded, top,
            // head and legs.
            if (equipment == null)
            {
                data.Inventory.AddItem(Items.BlueprintByKey(RandomItems.GetRandomBodyClothing()).CreateInstance());
                data.Inventory.AddItem(Items.BlueprintByKey(RandomItems.GetRandomBodyMail()).CreateInstance());
                data.Inventory.AddItem(Items.BlueprintByKey(RandomItems.GetRandomBodyPadded()).CreateInstance());
                data.Inventory.AddItem(Items.BlueprintByKey(RandomItems.GetRandomBodyTop()).CreateInstance());
                data.Inventory.AddItem(Items.BlueprintByKey(RandomItems.GetRandomHeadArmor()).CreateInstance());
                data.Inventory.AddItem(Items.BlueprintByKey(RandomItems.GetRandomLegArmor()).CreateInstance());
            }
            else
            {
                equipment.ForEach(x => data.Inventory.AddItem(Items.GetInstanceFromBlueprint(x)));
            }

            string[] weapons;
            // Deathmatch picks a weapon and an optional shield by index from OrderedItems. Other
            // modes use a RandomItems.AvailableWeapons entry and ignore selectedOffhand.
            if (BelroTo.Game is Deathmatch)
            {
                if (selectedWeapon == -1)
                {
                    weapons = RandomItems.GetWeapons();
                }
                else
                {
                    var weapon = OrderedItems.AvailableWeapons[selectedWeapon].Value.MachineName;
                    if (selectedOffhand != -1)
                    {
                        var offhand = OrderedItems.AvailableShield[selectedOffhand].Value.MachineName;
                        weapons = new[] { weapon, offhand };
                    }
                    else
                    {
                        weapons = new[] { weapon };
                    }
                }
            }
            else
            {
                weapons = selectedWeapon == -1 ? RandomItems.GetWeapons() : RandomItems.AvailableWeapons[selectedWeapon];
            }

            
            foreach (var weap in weapons)
            {
                data.Inventory.AddItem(Items.GetInstanceFromBlueprint(weap));
             
            }

            // A bow or crossbow gets a medium_quiver when no projectile pack is equipped yet. It
            // is added before data.Spawn, so it counts toward encumbrance and is included in the
            // spawn message.
            if (data.Inventory.WeaponEquipped?.WeaponType == WeaponType.Crossbow || data.Inventory.WeaponEquipped?.WeaponType == WeaponType.Bow)
            {
                var projpack =
                    Items.BlueprintByKey("medium_quiver");

                if(data.Inventory.ProjectilePackEquipped == null)
                    data.Inventory.AddItem(projpack.CreateInstance());
            }
            data.Spawn();

            return agent;
        }

        /// <summary>
        /// Maps a value linearly between ranges: Rescale(5, 0, 10, 100, 200) returns 150. Equal
        /// minBefore and maxBefore divide by zero, which gives infinity or NaN for floats.
        /// </summary>
        private static float Rescale(float value, float minBefore, float maxBefore, float minAfter, float maxAfter)
        {
            return (value - minBefore) * (maxAfter - minAfter) / (maxBefore - minBefore) + minAfter;
        }

        public virtual void Remove()
        {
            // On a dedicated server, clients are sent SpawnEverything with false. Otherwise, the
            // singleplayer agent reference is cleared if it is this agent.
            if (!Network.IsClient)
            {
                if (Game.IsDedicatedServer)
                {
                    // send despawn to body clients.
                    ItemsSynchronizer.SpawnEverything.SendToInitializedClientsExcludeServer(Agent.Id, false);
                }
                else if (PlayerControl.SingleplayerAgent == Agent)
                        PlayerControl.SingleplayerAgent = null;
                        

                // The engine agent is removed only when its id is not -1.
                if (Agent != null && Agent.Id != -1)
                {
                    Agent.Remove();
                }
            }
            // Clears the player's link only when it still points to this agent.
            if (PlayerData?.Agent == Agent)
                PlayerData.Agent = null;
            Agent.ActionChanged -= Agent_SoundAction;
        }

        public virtual bool IsCharacterAgent()
        {
            return true;
        }

        internal void SetUndefinedRules(string[] p)
        {
            if (p == null) return;
            if(p.Contains("ladder")){
                
            }
        }

        public virtual void OccupiedTransition(Agent parent, Agent child)
        {
        }

        
        public virtual void Unoccupy()
        {
        }

        /// <summary>
        /// A horse skeleton always gets fresh AgentDataHorse data.
        /// </summary>
        internal static void SetUserDataBySkeleton(Agent agent, string skeleton)
        {
            Engine.Log(LogType.Info, "creating skel " + skeleton);
            if (skeleton == "skeleton_horse")
            {
                agent.UserData = new AgentDataHorse(agent);
            }
            else
            {
                // Existing user data is kept, so a call after the static Spawn does not reset
                // stats or inventory.
                if (agent.UserData == null)
                {
                    HumanAgentData data = new HumanAgentData();
                    data.AssignAgent(agent);
                    agent.UserData = data;
                }
            }
            agent.Get<HumanAgentData>().Combat.SetCombatType();
        }
    }
}
