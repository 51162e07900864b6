/*
 * Resolves a projectile striking an agent. It derives a speed multiplier and a bow-power
 * multiplier from the shot, then checks in turn for a self hit, a weapon hit, a shield block and
 * the struck body bone before applying body damage. Damage comes from the base CalculateDamage, is
 * adjusted for trivial bots, capped and applied to health, then turned into a death or hurt result
 * with sounds and a health sync to clients. Shield blocks go through HitShield, and
 * SpawnProjectileModel tells clients where the projectile sticks. When hit statistics are
 * collected, a RangedHitInfo is raised through SendHitInfo and stored.
 */
using static BelroTo.Mod.BelroTo;
using Network = BelroTo.Sdk.Internals.Network;
namespace BelroTo.Mod
{
    using System;
    using System.Linq;
    using Common;
    using Common = Common.Common;
    using Mod.Battlegrounds.Logic;
    using Mod.Battlegrounds.Logic.Combat.Melee;
    using Sdk.Internals;

    internal class RangedHitProcessor : AbstractHitProcessor
    {
        public RangedHitProcessor()
        {
            // Each hit record goes only to the attacker's own client, and only when that player's
            // data exists and ShowStats is set; AgentHitByProjectile may pass null player data.
            SendHitInfo += (info, source) =>
            {
                if ( source != null && source.ShowStats )
                    CombatNetworkMessages.DebugRangedHit.SendToClient( source.Player, info );
            };
        }

        /// <summary>
        /// Falls linearly from 1.0 at distance 0 to 0.5 at full range, then is multiplied by 0.1
        /// past range. With range 100, distance 50 gives (0.5 + 0.5 × 0.5) × 1 = 0.75, distance 200
        /// gives (0.5 + 0.5 × −1) × 0.1 = 0, and distance 300 gives −0.05.
        /// </summary>
        public float CalculateDistanceBonus(AbstractProjectile arrow, float distance)
        {
            var range = arrow.Range;
            var inRange = range >= distance ? 1.0f : 0.1f;
            return ( 0.5f + 0.5f * ( ( range - distance ) / range ) ) * inRange;
        }

        public void AgentHitByProjectile( Entity projectile, Agent victim, EntityBodyId bodyId, Vector3 position )
        {
            // Runs before the self-hit check, so it happens on every call.
            PlayerControl.ResetMovement();

            var projectileData = projectile.Get<ProjectileData>();
            var sourceData = projectileData.SourceData;
            var sourceAgent = sourceData.Agent;

            // An agent hit by its own projectile gets no damage, sound, model or statistics.
            if (sourceAgent == victim) return;

            var victimData = victim.Get<HumanAgentData>();

            #region Bow Misc Calc
            // The horizontal distance and the height drop from the firing point feed only the
            // statistics record.
            var distance2D = GeomHelper.GetDistance2D(victim.Position.Translation,
                projectileData.FiredPosition);
            var heightDifference = projectileData.FiredPosition.Z - victim.Position.Translation.Z;
            // Compares the launch speed squared with a speed built from the launch horizontal
            // velocity and the projectile's current vertical velocity. A launch of (30, 0, 40)
            // with current vertical −10 gives 2500 / (900 + 100) = 2.5.
            var speedMultiplier = projectileData.InitialProjectileVelocity.LengthSqr() /
              new Vector3(projectileData.InitialProjectileVelocity.XY, projectile.GetLinearVelocity().Z).LengthSqr();
            // A near-zero launch velocity would make the ratio above 0 or 0/0, so the multiplier
            // falls back to 1.
            if (Math.Abs(projectileData.InitialProjectileVelocity.LengthSqr()) < 0.01f) speedMultiplier = 1;

            // Hits on non-enemies count at half strength; this also halves the shield damage
            // further down.
            if ( !BelroTo.Game.AreEnemies( victimData, projectileData.SourceData ) )
                speedMultiplier *= 0.5f;

            // Power 50 is neutral: power 80 gives 1.3 and power 20 gives 0.7. Shield damage does
            // not use this factor.
            var powerMaxSpeedModifier =
                  1.0f
                + ((projectileData.Weapon.Power - 50f) / 100f);

            var pureDmg = projectileData.Projectile.Damage;
            #endregion
            #region Check if victim has a shield or if the projectile hits the shield
            // Computed here but used only after the weapon check, so a body id attached to both
            // weapon and shield counts as a weapon hit. An invalid body id is never a shield or
            // weapon hit.
            var dmgBlocked = bodyId != EntityBodyId.Invalid &&
                victimData.Inventory.ShieldEquipped != null &&
                // This handles cases when the shield is held sideways, dumpster fire.
                victimData.Inventory.ShieldEquipped.HasAttachment(bodyId);
            #endregion
            #region Check if the projectile hits the weapon, then skip calculations
            // A weapon hit only plays a metal impact sound; health, shield, projectile model and
            // statistics are left untouched.
            if ((bodyId != EntityBodyId.Invalid) && victimData.Inventory.WeaponEquipped.HasAttachment(bodyId))
            {
                SoundTrigger.PlayHitSoundSynced("_arrow_imp_metal", sourceAgent, victim);

                return;
            }
            #endregion
            #region Shield Block
            // A block fires the block event, and the quest event when the hit is rewardable. It
            // damages the shield at 0.4 of the speed multiplier, records a block result and leaves
            // the projectile in the shield at a fixed bone index. It then stops before body damage
            // and statistics.
            if (dmgBlocked)
            {
                BelroTo.Game.LogicCombat.CombatEvents.InvokeAgentShieldBlockedArrow(victimData.Agent);
                if ( IsRewardableAction( sourceAgent, victim ))
                {
                    QuestEvents?.OnAgentBlockedArrowWithShield(victimData.Agent);
                }

                SoundTrigger.PlayHitSoundSynced("_arrow_imp_shield", sourceAgent, victim);

                HitShield(sourceData, victimData,
                    speedMultiplier * 0.4f);

                HitResults.ShieldBlock(victimData, victimData.Combat.IntendedAngle);
                SpawnProjectileModel(victim, projectile, 13, position, true);
                return; // shield blocked
            }
            #endregion
            #region Calculate Arrow Damage
            var armorBone = Common.Bones.Thorax;// bone is just for display, unless arrow body hit

            // The default bone never reaches the damage code: a found body id replaces it, and an
            // unknown id logs a game message naming the victim and ends the hit with no damage.
            if ( victim.Entity.Get<AgentEntityData>().Bodies.Any( arg => arg.Key == bodyId ) )
            {
                var entityBodyId = victim.Entity.Get<AgentEntityData>().Bodies[bodyId];
                armorBone = AgentEntityData.GetBone( entityBodyId );
            }
            else
            {
                Sdk.Internals.Game.Message( $"Bone could not be found for {victim.GetPlayerData<PlayerData>().Name}. " +
                                            $"BodyId: {bodyId} Alive: {victim.IsAlive}. Send to kestrel." );

                return;
            }

            SoundTrigger.PlayHitSoundSynced("_arrow_imp_body", sourceAgent, victim);

            // The combined multiplier is speed × bow power × the attacker's damage modifier, and
            // it is passed with the bone to the base calculation.
            var calcDmg = CalculateDamage(victimData, pureDmg, armorBone, 
                speedMultiplier * powerMaxSpeedModifier * projectileData.SourceData.DamageModifier, 1);


            // A trivial-difficulty bot attacker deals half damage. The victim check runs after it,
            // so a trivial bot victim takes its full health whether or not the damage was halved.
            if (sourceAgent.GetPlayerData<PlayerData>() != null &&
                sourceAgent.GetPlayerData<PlayerData>().IsBot &&
                sourceAgent.GetBot<Bot>() != null &&
                sourceAgent.GetBot<Bot>().SelectedDifficulty == Bot.Difficulty.Trivial)
                calcDmg /= 2;

            if (victim.GetPlayerData<PlayerData>() != null &&
                victim.GetPlayerData<PlayerData>().IsBot &&
                victim.GetBot<Bot>() != null &&
                victim.GetBot<Bot>().SelectedDifficulty == Bot.Difficulty.Trivial)
                calcDmg = victimData.Health;


            var killed = false;

            // The cap applies after the bot rules: a trivial bot victim with 450 health takes 300
            // here.
            if (calcDmg > 300)
            {
                calcDmg = 300;
            }

            if (calcDmg > 0)
            {
                if (victimData.Health > 0)
                {

                    // Without body armor, any positive hit is set to the victim's remaining
                    // health, so it kills; this value can exceed the 300 cap.
                    if ( !victimData.Inventory.HasBodyArmor( ) )
                    {                                     
                        calcDmg = victimData.Health;
                    }

                    SpawnProjectileModel(victim, projectile, (int) armorBone, position, false);
                    victimData.Health -= calcDmg;
                    // killed is set only inside this branch; zero damage, or a victim already at
                    // zero health, leaves it false.
                    killed = victimData.Health <= 0;

                    // Any of these eight leg bones counts as a legshot for quests, and the call
                    // passes whether the hit killed.
                    if (
                        armorBone == Common.Bones.RightHip ||
                        armorBone == Common.Bones.RightKnee ||
                        armorBone == Common.Bones.RightLeg ||
                        armorBone == Common.Bones.RightShin ||
                        armorBone == Common.Bones.LeftHip ||
                        armorBone == Common.Bones.LeftKnee ||
                        armorBone == Common.Bones.LeftLeg ||
                        armorBone == Common.Bones.LeftShin
                    )
                    {
                        if ( IsRewardableAction( sourceAgent, victim ))
                        {
                            QuestEvents?.OnAgentDealtLegshot(sourceAgent, killed);
                        }
                    }
                    
                    // Headshot quest credit needs only damage to the head, not a kill.
                    if ( armorBone == Common.Bones.Head && IsRewardableAction( sourceAgent, victim ))
                    {
                        QuestEvents?.OnAgentDealtHeadshot(sourceAgent);
                    }

                    // Reported after health is lowered, with the final damage and the kill flag.
                    BelroTo.Game.AgentHit(victim, sourceAgent, calcDmg, killed);
                }
            }

            // should be before killing player, but we need to calc health stuff
            if (killed)
            {
                // A kill gets a death animation and result, and the attacker hears a kill sound on
                // every kill.
                var killAnimation = HitAnimations.Instance.GetRangedDeathAnimation(victim, armorBone,
                    projectileData, calcDmg);
                BelroTo.Game.LogicCombat.AddHitResult(victimData, new ReceivedDeathHitResult(victimData, killAnimation));

                // When neither side has player data, both teams are null and compare equal, so the
                // hit counts as same team and no headshot extras fire.
                var sameTeam = sourceAgent.GetPlayerData<PlayerData>()?.Team == victim.GetPlayerData<PlayerData>()?.Team;
                SoundTrigger.PlayPersonalHitSound("_player_kills", sourceAgent, victim, sourceAgent);

                if ( armorBone == Common.Bones.Head && !sameTeam && victim.Player != null )
                {
                    SoundTrigger.PlayPersonalHitSound("_player_headshot_others", sourceAgent, victim, sourceAgent);
                    SoundTrigger.PlayPersonalHitSound("_others_headshot_player", sourceAgent, victim, victim);
                    BelroTo.Game.LogicCombat.CombatEvents?.InvokeAgentPerformHeadshot( sourceAgent );
                }

            }
            else if (calcDmg > 3) //No heavy stagger for arrow damage
            {
                SoundTrigger.PlayPersonalHitSound("_player_bodyshot_others", sourceAgent, victim, sourceAgent);
                SoundTrigger.PlayPersonalHitSound("_others_bodyshot_player", sourceAgent, victim, victim);
                var hurtAnimation = HitAnimations.Instance.GetRangedHurtAnimation(victim, armorBone,
                    projectileData, calcDmg);
                BelroTo.Game.LogicCombat.AddHitResult(victimData, new ReceivedBodyHitMeleeResult(victimData, calcDmg, hurtAnimation));
            }

            // Only the server pushes the final health to other clients, and a hit that did no
            // damage still sends it.
            if (Network.Network.IsServer)
            {
                CombatNetworkMessages.SetAgentHealth.SendToInitializedClientsExcludeServer(victim.Id, victimData.Health);
            }

            #endregion

            // Statistics are built only when collection is on; everything that affects play has
            // already happened by this point.
            if (!BelroTo.Game.LogicCombat.CollectHitStatistics)
            {
                return;
            }

            // RawDamage is speed × power × the sum of the three damage types, without the
            // attacker's damage modifier, armor or caps. Height bonus, speed bonus and the mounted
            // flags are fixed values here. A missing player gives Steam id 0, and loadouts are
            // machine names joined by commas.
            var rangedHitInfo = new RangedHitInfo
            {
                WeaponDamage = pureDmg,
                DamageModifier = sourceData.DamageModifier,
                Bone = armorBone,
                Death = killed,
                ArrowType = projectileData.Projectile.Name,

                HeightBonus = 0f,
                SpeedBonus = 0f,
                DistanceTraveled = distance2D,
                FinalDamage = calcDmg,
                WeaponName = projectileData.Weapon.Blueprint.Parts[ItemPartEnum.Bow].Item1.Key,
                HeightDifference = heightDifference,
                RawDamage = speedMultiplier * powerMaxSpeedModifier *
                            (pureDmg.Pierce + pureDmg.Cut + pureDmg.Blunt),
                Timestamp = DateTime.UtcNow,
                AttackerPlayerSteamId = sourceAgent.Player?.SteamId ?? 0,
                VictimPlayerSteamId = victimData.Agent.Player?.SteamId ?? 0,
                AttackerLoadout = string.Join(",", sourceData.Inventory.AllItems.Select(a => a.Blueprint.MachineName)),
                VictimLoadout = string.Join(",", victimData.Inventory.AllItems.Select(a => a.Blueprint.MachineName)),
                VictimMounted = false,
                AttackerMounted = false
            };

            SendHitInfo?.Invoke(rangedHitInfo, sourceAgent.GetPlayerData<PlayerData>());

            // The record is kept in the combat logic's list after the event handlers have run.
            BelroTo.Game.LogicCombat.RangedHitInfos.Add(rangedHitInfo);
        }

        private void SpawnProjectileModel(Agent agent, Entity projectile, int bone, Vector3 position,
            bool in_shield)
        {
            // The projectile pose, moved to the hit point, is expressed relative to the struck
            // bone so that clients can attach the model to that bone.
            Transform projectileTransform = projectile.Position.ReplaceTranslation(position);
            Transform boneTransform = agent.GetBonePosition(bone);
            var local = boneTransform.Local(projectileTransform);
            var data = projectile.Get<ProjectileData>();

            var modelPath = Battlegrounds.Logic.Combat.Ranged.BowCombat.BowSystemConstants.ArrowModel.Path;
            var blueprintPath = Battlegrounds.Logic.Combat.Ranged.BowCombat.BowSystemConstants.ArrowInFlightBlueprint.Path;
            // Arrows and bolts build model and blueprint paths from their own names, while any
            // other type keeps the default arrow paths. Only arrows are pulled back 0.45 along
            // their forward axis.
            if (data.Projectile.Type == ProjectileType.Arrows)
            {
                modelPath = Battlegrounds.Logic.Combat.Ranged.BowCombat.BowSystemConstants.ArrowsModelPath + data.Projectile.ModelName;
                blueprintPath = Battlegrounds.Logic.Combat.Ranged.BowCombat.BowSystemConstants.ArrowsInFlightBlueprintPath + data.Projectile.BlueprintName;

                local = local.TranslateForward(-0.45f);
            }
            else if (data.Projectile.Type == ProjectileType.Bolts)
            {
                modelPath = Battlegrounds.Logic.Combat.Ranged.CrossbowCombat.CrossbowSystemConstants.BoltsModelPath + data.Projectile.ModelName;
                blueprintPath = Battlegrounds.Logic.Combat.Ranged.CrossbowCombat.CrossbowSystemConstants.BoltsInFlightBlueprintPath + data.Projectile.BlueprintName;
            }

            // Only the server sends the attach message; on a client the call just logs a game
            // message.
            if (Network.Network.IsServer)
            {
                CombatNetworkMessages.ProjectileHitAgent.SendToInitializedClientsExcludeServer(agent.Id, bone, local,
                    position, modelPath, blueprintPath, in_shield);
            }
            else
            {
                Sdk.Internals.Game.Message("SpawnProjectileModel called on client, I didn't think this could happen");
            }
        }

        private void HitShield(HumanAgentData sourceData, HumanAgentData targetData, float damageMultiplier)
        {
            // The sound plays and damage is computed even in the tutorial, where the shield is
            // then left unchanged.
            SoundTrigger.PlayHitSoundSynced("_HitShield", sourceData.Agent, targetData.Agent);

            var shield = targetData.Inventory.ShieldEquipped;

            var damage = CalcDamageToShield(sourceData, damageMultiplier);

            if (Gamemode.ModeIsTutorial()) return;

            // The shield survives only while its hp stays above the damage, so hp 50 against
            // damage 50 breaks it. Only the shield owner's client gets the new hp.
            if (shield.Hp > damage)
            {
                shield.Hp -= damage;

                var agent = targetData.Agent;

                CombatNetworkMessages.SetAgentShield.SendToClient(agent.Player, agent.Id, shield.Hp);
            }
            else
            {
                BelroTo.Game.LogicCombat.CombatEvents.InvokeAgentBrokeShield(targetData, sourceData);
                HitResults.ShieldBroken(targetData);
            }
        }

        private int CalcDamageToShield(HumanAgentData sourceData, float damageMultiplier)
        {
            // Uses the attacker's currently selected projectile, not the entity that struck. Blunt
            // 10, cut 0 and pierce 30 at multiplier 0.4 give 16; any fraction is dropped by the
            // int cast.
            var projectile = sourceData.Inventory.SelectedProjectile;
            var dmg = projectile.Type.Damage;

            return (int) ((dmg.Blunt + dmg.Cut + dmg.Pierce) * damageMultiplier);
        }

        /// <summary>
        /// Shared instance that UselessAgentCombat also returns for ranged hits, so every handler
        /// added to SendHitInfo applies to every hit routed through it.
        /// </summary>
        public static RangedHitProcessor Instance = new RangedHitProcessor();
        public event RangedHitInfoEventHandler SendHitInfo;

        /// <summary>
        /// Per-area weights relative to the torso: head 3, arms and legs 0.6, weapon 0; unlisted
        /// areas fall back to 1.
        /// </summary>
        protected override float GetHitAreaDamageModifier(ArmorArea area)
        {
            switch (area)
            {
                case ArmorArea.Head:
                    return 3;
                case ArmorArea.Torso:
                    return 1;
                case ArmorArea.Arms:
                    return 0.6f;
                case ArmorArea.Legs:
                    return 0.6f;
                case ArmorArea.Weapon:
                    return 0;
                default:
                    return 1;
            }
        }
    }
}
