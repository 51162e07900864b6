/*
 * Resolves a melee hit against a shield-carrying target and returns at the first outcome it
 * reaches: shield block, plain block, weapon clash, hit on the shield, excellent block, then body
 * damage or a bounced hit. Block quality, block cones and the target's action pick the branch.
 * Damage scales with the source's multipliers and weapon damage, and bot difficulty can halve it
 * or make it lethal. When statistics are collected it records a MeleeHitInfo and raises
 * SendHitInfo, which the constructor wires to send debug data to the attacker. HitShield wears
 * down or breaks the target's shield.
 */
using System.Linq;
using BelroTo.Sdk.Internals;
using System;
using BelroTo.Mod.Data.Parts;
using BelroTo.Sdk.Internals.Network;
using static BelroTo.Mod.BelroTo;
using BelroTo.Mod.Battlegrounds.Logic.Combat.Melee;

namespace BelroTo.Mod
{
    class MainShieldHitProcessor : MainHitProcessor
    {
        public MainShieldHitProcessor()
        {
            // Debug hit data goes only to a source player whose stats display is on.
            SendHitInfo += (info, source) => {
                if (source != null && source.ShowStats)
                    CombatNetworkMessages.DebugMeleeHit.SendToClient(source.Player, info);
            };
        }

        public override void AgentHit(Agent target, Agent source, Vector3 position, Common.Common.Bones bone, bool isHitbox)
        {
            if (!target.Valid || !source.Valid)
            {
                Sdk.Internals.Game.Message("Processing hit with invalid agent");

                return;
            }

            // Movement is reset before any check, so it also happens on hits that return early.
            PlayerControl.ResetMovement();

            var sourceData = source.Get<HumanAgentData>();
            var targetData = target.Get<HumanAgentData>();

            var sourceCombat = sourceData.Combat;
            var targetCombat = targetData.Combat;

            var targetAction = targetCombat.Action;

            // The target must be in shield combat; the direct cast throws InvalidCastException
            // otherwise.
            var targetShieldSpecCombat = (MainShieldAgentCombat)target.Get<HumanAgentData>().Combat.SpecificCombat;

            sourceCombat.HitDetected = false;
            var finalDamage = 0;


            var blockQuality = 0f;
            // The source's attack stance is needed for attack angles later; without one, nothing
            // is applied.
            MainCombatAttackStance sourceAttackStance = (source.Get<HumanAgentData>().Combat.SpecificCombat as MainAgentCombat)?.Stance as MainCombatAttackStance;
            if (sourceAttackStance == null)
            {
                Sdk.Internals.Game.Message("DANGER!!! Attacking stance of source is null, action: " + source.Get<HumanAgentData>().Combat.Action + ", type: " + source.Get<HumanAgentData>().WeaponType);
                return;
            }

            var sweetSpot = source.Get<HumanAgentData>().Combat.SpecificCombat.CalculateSweetspotPercentage;
            var speedBonus = CalculateSpeedBonus(target, source);
            var globalGlanceMultiplier = 1f;
            // When the source is in main combat, its attack-release handler's glancing factor
            // scales the damage multiplier.
            if (sourceCombat.SpecificCombat.SpecificCombatType == CombatType.Main || sourceCombat.SpecificCombat.SpecificCombatType == CombatType.Main && sourceCombat.Action == CombatAction.AttackRelease)
            {
                globalGlanceMultiplier = sourceCombat.SpecificCombat.GetHandler<MainAttackReleaseHandler>(CombatAction.AttackRelease).GlancingFactor;
            }
            var totalMult = CalculateTotalDamageMultiplier(target, source) * sourceData.DamageModifier * globalGlanceMultiplier;

            var hitOnShield = bone == Common.Common.Bones.LeftForeArm2;
            var hitOnWeapon = bone == Common.Common.Bones.RightHand;

            // Low balance lowers block quality by 5 per missing unit, floored at 0; e.g. quality
            // 12 at balance 0.8 gives 12 - 0.2*5 = 11.
            blockQuality = Math.Max(targetData.Combat.SpecificCombat.CalculateBlockQuality(sourceData, bone, isHitbox, position, out var fullBlock, out var excellentBlock)-(1-targetData.Stamina.Balance)*5,0);
            // The wider cone (60, 45) decides whether blocking is possible at all; the narrower
            // (40, 0) one below, or holding or raising the shield, counts as full shield cover.
            var canBeBlocked = CombatHelper.HitCanBeBlocked(target, sourceData, position, 60, 45);

            var fullyCoveredWithShield = targetAction == CombatAction.ShieldBlockHold || targetAction == CombatAction.ShieldBlockRaise || CombatHelper.HitCanBeBlocked(target, sourceData, position, 40, 0);
            // A target that is a bot at Trivial difficulty skips every block branch and takes
            // damage equal to its health.
            var damageOnLeMob = target.GetPlayerData<PlayerData>() is { IsBot: true } && target.GetBot<Bot>() is { SelectedDifficulty: Bot.Difficulty.Trivial };

            if (canBeBlocked && !damageOnLeMob)
            {
                // During a stance switch the block is judged by the stance being switched to.
                var targetStance = targetAction == CombatAction.StanceSwitch ? targetShieldSpecCombat.NextStance : targetShieldSpecCombat.Stance;
                
                if (fullyCoveredWithShield)
                {
                    // An excellent block, or a full block with quality above 5, counts as a shield
                    // block only while holding or raising the shield or while in a non-offensive
                    // stance.
                    if (excellentBlock || fullBlock && blockQuality > 5)
                    {
                        if (targetAction == CombatAction.ShieldBlockHold || targetAction == CombatAction.ShieldBlockRaise || (targetAction == CombatAction.StanceSwitch || targetAction == CombatAction.StanceHold) && !targetStance.IsOffensive)
                        {
                            HitResults.DealtImpactOnBlock(sourceData);
                            HitResults.ShieldBlock(targetData, sourceCombat.SpecificCombat.GetAttackMove.AttackAngle);

                            BelroTo.Game.LogicCombat.CombatEvents.InvokeAgentBlockedAgent(target, source);
                            BelroTo.Game.LogicCombat.CombatEvents.InvokeAgentShieldBlockedAgent(target, source);

                            HitShield(sourceData, targetData, totalMult);
                            if (IsRewardableAction(source, target))
                            {
                                QuestEventHandler questEvents = QuestEvents;
                                // With no quest handler this returns before the block event, which
                                // ends the hit either way.
                                if (questEvents == null)
                                    return;
                                questEvents.OnAgentBlocked(target, true);
                            }
                            return;
                        }
                    }
                }
                // A full block with quality above 5 still blocks outside full shield cover;
                // quality 10 or more picks the good-block sounds, lower picks the bad ones.
                if (fullBlock && blockQuality > 5)
                {
                    if (blockQuality >= 10)
                    {
                        SoundTrigger.PlayHitSoundSynced("_DealtImpactOnBlockHit", source, target);
                        SoundTrigger.PlayPersonalHitSound("_player_good_block", source, target, target);
                        SoundTrigger.PlayPersonalHitSound("_others_good_block", source, target, source);
                    }
                    else
                    {
                        SoundTrigger.PlayHitSoundSynced("_DealtImpactOnBadBlock", source, target);
                        SoundTrigger.PlayPersonalHitSound("_player_bad_block", source, target, target);
                        SoundTrigger.PlayPersonalHitSound("_others_bad_block", source, target, source);
                    }
                    if (IsRewardableAction(source, target))
                    {
                        QuestEvents?.OnAgentBlocked(target, false);
                    }
                    HitResults.DealtImpactOnBlock(sourceData);
                    HitResults.ReceivedBlock(targetData, sourceCombat.SpecificCombat.GetAttackMove.AttackAngle, blockQuality, sourceData.Agent.Position.Translation);

                    BelroTo.Game.LogicCombat.CombatEvents.InvokeAgentBlockedAgent(target, source);
                    return;
                }
            }

            // WEAPON CLASHING
            if (targetCombat.Action == CombatAction.AttackRelease)
            {
                // A clash needs the target to be releasing an attack and the hit to land on the
                // right hand; both agents get the clash result and no damage is done.
                if (hitOnWeapon)
                {
                    // hit the other weapon
                    SoundTrigger.PlayHitSoundSynced("_ImpactOnWeaponClash", source, target);
                    HitResults.ReceivedImpactOnWeaponClash(sourceData);
                    HitResults.ReceivedImpactOnWeaponClash(targetData);
                    return;
                }
            }

            // A hit on the shield arm's bone outside the block branches staggers the defender and
            // does shield damage at twice the multiplier.
            if (hitOnShield && !damageOnLeMob)
            {
                HitResults.DealtImpactOnBlock(sourceData);
                HitResults.DefenseStagger(targetData, sourceCombat.SpecificCombat.GetAttackMove.AttackAngle);
                HitShield(sourceData, targetData, totalMult*2);
                if (IsRewardableAction(source, target))
                {
                    QuestEvents?.OnAgentBlocked(target, true);
                }

                return;
            }

            if (!BelroTo.Game.AreEnemies(source.Get<HumanAgentData>(), target.Get<HumanAgentData>()))
            {
                // Hits between non-enemies deal half damage.
                totalMult *= 0.5f;
            }
            // A negative multiplier gives zero damage instead of calling CalculateDamage.
            finalDamage = totalMult < 0 ? 0 : CalculateDamage(source, target, bone, totalMult);
            if (source.GetPlayerData<PlayerData>() is { IsBot: true } && source.GetBot<Bot>() is { SelectedDifficulty: Bot.Difficulty.Trivial })
            {
                // Integer division halves damage from a Trivial bot, rounding down; e.g. 7 becomes
                // 3.
                finalDamage = finalDamage / 2;
            }
            if (damageOnLeMob)
            {
                finalDamage = targetData.Health;
            }

            // An excellent block outside the block cone still stops damage: off the weapon hand it
            // hits the shield, pushes the target back at 1.5 and staggers it, while on the weapon
            // hand it counts as a plain block.
            if (excellentBlock && !damageOnLeMob)
            {
                HitResults.DealtImpactOnBlock(sourceData);

                if (!hitOnWeapon)
                {
                    HitShield(sourceData, targetData, totalMult);
                    target.Velocity = -target.Position.Forward * 1.5f;

                    HitResults.DefenseStagger(targetData, sourceCombat.SpecificCombat.GetAttackMove.AttackAngle);
                    if(IsRewardableAction(source, target))
                    {
                        QuestEvents?.OnAgentBlocked(target, true);
                    }
                }
                else
                {
                    HitResults.ReceivedBlock(targetData, sourceCombat.SpecificCombat.GetAttackMove.AttackAngle, blockQuality, sourceData.Agent.Position.Translation);

                    SoundTrigger.PlayHitSoundSynced("_DealtImpactOnBlockHit", source, target);
                    if (IsRewardableAction(source, target))
                    {
                        QuestEvents?.OnAgentBlocked(target, false);
                    }
                }
                return;
            }

            var death = false;
            // Damage of 1 or less, or a target already at zero health, falls through to the
            // bounced-hit branch.
            if (finalDamage > 1 && targetData.Health > 0)
            {
                // A target without body armor loses all its health, so any damaging hit kills it.
                if (!targetData.Inventory.HasBodyArmor())
                {
                    finalDamage = targetData.Health;
                }
                targetData.Health -= finalDamage;
                death = targetData.Health <= 0;

                if(source.Player != null )
                {
                    // Quest angle checks: within 20 degrees of 180 counts as a stab, and within
                    // 0.1 of 0 counts as an overhead.
                    if (Math.Abs(sourceAttackStance.AttackAngle - 180) < 20 && IsRewardableAction(source, target))
                    {
                        QuestEvents?.OnAgentHitStab(source, death);
                    }

                    if (Math.Abs(sourceAttackStance.AttackAngle - 0) < 0.1f && IsRewardableAction(source, target))
                    {
                        QuestEvents?.OnAgentHitOverhead(source, death);
                    }

                    if (bone == Common.Common.Bones.Head && IsRewardableAction(source, target))
                    {
                        QuestEvents?.OnAgentDealtHeadshot(source);
                    }
                }
                BelroTo.Game.AgentHit(target, source, finalDamage, death);

                if (death)
                {
                    SoundTrigger.PlayHitSoundSynced("_ReceivedDeathHit", source, target);
                    SoundTrigger.PlayPersonalHitSound("_player_kills", source, target, source);

                    var deathAnim = HitAnimations.Instance.GetMeleeDeathAnimation(target, source, bone, sourceCombat.SpecificCombat.GetAttackMove.AttackAngle, finalDamage);
                    HitResults.ReceivedDeath(targetData, deathAnim);
                }

                else
                {
                    SoundTrigger.PlayHitSoundSynced("_ReceivedBodyHit_player", source, target);
                    SoundTrigger.PlayPersonalHitSound("_player_hits_others", source, target, source);
                    SoundTrigger.PlayPersonalHitSound("_others_hit_player", source, target, target);

                    var hurtAnim = HitAnimations.Instance.GetMeleeHurtAnimation(target, source, bone, sourceCombat.SpecificCombat.GetAttackMove.AttackAngle, finalDamage);
                    HitResults.ReceivedBodyHit(targetData, finalDamage, hurtAnim);

                }

                // Prepare Hit mark
                var melee = sourceData.Inventory.MeleeWeapon;

                var attackerPosition = source.GetBonePosition((int)Common.Common.Bones.RGrip);
                // The hit point in the grip's local frame gives how far along the weapon it
                // landed; e.g. local Y 0.6 with effective length 1.2 passes 0.5.
                var localPosition = attackerPosition.LocalPos(position);

                HitResults.DealtDamage(sourceData, targetData, finalDamage, localPosition.Y / melee.EffectiveLength);
                
                // Only the server sends the new health to its initialized clients.
                if (Sdk.Internals.Network.Network.IsServer)
                    CombatNetworkMessages.SetAgentHealth.SendToInitializedClientsExcludeServer(target.Id, targetData.Health);
            }
            else if (targetData.Health > 0)
            {
                // Sound info
                SoundTrigger.PlayHitSoundSynced("_ReceivedBouncedHit", source, target);
                BelroTo.Game.LogicCombat.AddHitResult(sourceData, new DealtImpactOnArmorHitResult(sourceData));
            }

            if (!BelroTo.Game.LogicCombat.CollectHitStatistics)
                return;

            // Statistics use the weapon damage for the attack type the source is performing.
            var damageInfo = sourceData.Inventory.MeleeWeapon.DamageByAttackType[sourceData.Combat.SpecificCombat.GetAttackMove.AttackType];

            var meleeHitInfo = new MeleeHitInfo
            {
                WeaponDamage = damageInfo,
                DamageModifier = sourceData.DamageModifier,
                AttackerPlayerSteamId = source.Player?.SteamId ?? 0,
                VictimPlayerSteamId = targetData.Agent?.Player?.SteamId ?? 0,
                Bone = bone,
                Death = death,
                SpeedBonus = speedBonus,
                FinalDamage = finalDamage,
                WeaponName = sourceData.Inventory.MeleeWeapon.Blueprint.Parts[ItemPartEnum.Blade].Item1.Key,
                RawDamage = totalMult * (damageInfo.Pierce + damageInfo.Cut + damageInfo.Blunt),
                SweetSpot = sweetSpot,
                AttackerLoadout = string.Join(",", sourceData.Inventory.AllItems.Select(a => a.Blueprint.MachineName)), 
                VictimLoadout = string.Join(",", targetData.Inventory.AllItems.Select(a => a.Blueprint.MachineName)),
                Timestamp = DateTime.UtcNow
            };

            BelroTo.Game.LogicCombat.MeleeHitInfos.Add(meleeHitInfo);

            SendHitInfo?.Invoke(meleeHitInfo, source.GetPlayerData<PlayerData>());
        }

        public event MeleeHitInfoEventHandler SendHitInfo;

        /// <summary>
        /// Plays the shield sound, reports blocked damage to quests, then wears the shield down or
        /// breaks it; in tutorial mode the shield is left unchanged.
        /// </summary>
        void HitShield(HumanAgentData sourceData, HumanAgentData targetData, float damageMultiplier)
        {
            SoundTrigger.PlayHitSoundSynced("_HitShield", sourceData.Agent, targetData.Agent);
            ShieldInstance shieldInstance = targetData.Inventory.ShieldEquipped;

            var calcDmgToShield = CalcDamageToShield(sourceData, damageMultiplier);
            if(IsRewardableAction(sourceData.Agent, targetData.Agent))
            {
                QuestEvents?.OnAgentBlockedDamage(targetData.Agent, calcDmgToShield);
            }
            if (Gamemode.ModeIsTutorial())
                return;

            // The shield loses hit points only while they stay above the damage; equal or greater
            // damage breaks it instead.
            if (shieldInstance.Hp > calcDmgToShield)
            {
                shieldInstance.Hp -= calcDmgToShield;
                var agent = targetData.Agent;
                // The new hit points are sent only to the target's own player.
                CombatNetworkMessages.SetAgentShield.SendToClient(agent.Player, agent.Id, shieldInstance.Hp);
            }
            else
            {
                BelroTo.Game.LogicCombat.CombatEvents.InvokeAgentBrokeShield(targetData, sourceData);

                HitResults.ShieldBroken(targetData);
            }
        }

        /// <summary>
        /// Shield damage is the sum of the three damage kinds times the multiplier, truncated; e.g.
        /// blunt 10, cut 20 and pierce 5 at 1.5 gives 52.5, so 52.
        /// </summary>
        int CalcDamageToShield(HumanAgentData sourceData, float damageMultiplier)
        {
            WeaponDamage damageInfo = sourceData.Inventory.MeleeWeapon.DamageByAttackType[sourceData.Combat.SpecificCombat.GetAttackMove.AttackType];
            return (int)((damageInfo.Blunt + damageInfo.Cut + damageInfo.Pierce) * damageMultiplier);
        }
    }
}
