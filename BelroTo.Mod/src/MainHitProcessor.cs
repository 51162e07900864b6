/*
 * Resolves one melee hit of a source agent on a victim. After checking both agents and the
 * attacker's stance, it tries four outcomes in order and stops at the first that applies: a timed
 * parry, a weapon clash, a block, and finally a damaging or bounced hit. Damage is scaled by the
 * sweet spot, the speed bonus, the attacker's modifier and the glancing factor. It is then cut by
 * the victim's defense and adjusted for allies and trivial bots. A damaging hit lowers the
 * victim's health, fires quest events, picks a death or hurt animation and syncs health to clients
 * on the server. When statistics are collected, a MeleeHitInfo is built, raised through
 * SendHitInfo and stored.
 */
using System;
using System.Linq;
using BelroTo.Common;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using static BelroTo.Sdk.Internals.Widget;
using BelroTo.Sdk;
using BelroTo.Common.Common;

namespace BelroTo.Mod
{
    class MainHitProcessor : MeleeHitProcessor
    {
        /// <summary>
        /// Static switch that prints a trace of each hit's values to the game messages.
        /// </summary>
        public static bool HitDebug { get; set; } = false;

        public event MeleeHitInfoEventHandler SendHitInfo;

        public MainHitProcessor() : base()
        {
            // The default subscriber sends the hit record only to the attacking player, and only
            // when that player has ShowStats set. A null source is skipped.
            SendHitInfo += (MeleeHitInfo info, PlayerData source) =>
            {
                if (source != null && source.ShowStats)
                {
                    CombatNetworkMessages.DebugMeleeHit.SendToClient(source.Player, info);
                }
            };
        }
        public override void AgentHit(Agent victim, Agent source, Vector3 position, Common.Common.Bones bone, bool isHitbox)
        {
            if (!victim.Valid || !source.Valid)
            {
                Game.Message("Processing hit with invalid agent");
                return;
            }

            PlayerControl.ResetMovement();

            HumanAgentData sourceData = source.Get<HumanAgentData>();
            HumanAgentData victimData = victim.Get<HumanAgentData>();
            AgentCombat sourceCombat = sourceData.Combat;
            AgentCombat victimCombat = victimData.Combat;
            MainAgentCombat victimCombat2 = victimCombat.SpecificCombat as MainAgentCombat;
            int dmg = 0;
            float defenseBalance = 0f;

            // The attacker's action on channel 1 and the victim's combat action are captured
            // before resolution. They are used later only for debug output.
            AgentAction anim = source.GetAction(1);
            CombatAction vicAct = victimData.Combat.Action;

            float actionProgress;

            // The stance is null when the attacker's combat is not MainAgentCombat or its stance
            // is not an attack stance. In that case the hit is dropped without effect.
            var stance = (AgentExtension.Get<HumanAgentData>(source).Combat.SpecificCombat as MainAgentCombat)?.Stance as MainCombatAttackStance;

            if (stance == null)
            {
                Game.Message("DANGER!!! Attacking stance of source is null, action: " + AgentExtension.Get<HumanAgentData>(source).Combat.Action + ", type: " +  AgentExtension.Get<HumanAgentData>(source).WeaponType);
                return;
            }

            if (HitDebug)
            {
                Game.Message("/-------------");
                Game.Message("Time: " + global::BelroTo.Sdk.Internals.Engine.Time);

                Game.Message("AttackersAction: " + sourceCombat.Action);
                Game.Message("TargetsAction: " + victimCombat.Action);
                Game.Message("Bone: " + bone);
            }

            // The parry check runs only when the victim is parrying, has main combat, and its
            // combat reports the hit as connected.
            if (victimCombat.Action == CombatAction.Parry && victimCombat2 != null && victimData.Combat.SpecificCombat.HitConnected(sourceData, position))
            {
                actionProgress = victim.GetActionProgress(1);
                MainCombatParry parry = victimCombat2.Parry;
                // The attack angle is tested as 360 minus itself, so an attack at 90 is checked at
                // 270 against the parry's angle range. The victim's action progress must also lie
                // inside the parry's progress window. Any contact that is not on the hitbox during
                // a parry counts as parried, whatever the angle.
                if ((CombatHelper.BetweenAngles(360 - sourceCombat.SpecificCombat.GetAttackMove.AttackAngle, parry.ParryStart, parry.ParryEnd) && actionProgress >= parry.ParryProgressStart && actionProgress <= parry.ParryProgressEnd) ||
                    !isHitbox)
                {
                    HitResults.DealtImpactOnParry(sourceData);
                    SoundTrigger.PlayHitSoundSynced("_ReceivedParryAttack", source, victim);
                    SoundTrigger.PlayPersonalHitSound("_player_parries", source, victim, victim);
                    SoundTrigger.PlayPersonalHitSound("_others_parry", source, victim, source);
                    HitResults.ReceivedParry(victimData);
                    return;
                }
            }

            // A contact that is not on the hitbox while the victim is releasing its own attack is
            // a clash. Both sides receive an impact and no damage is dealt.
            if (victimCombat.Action == CombatAction.AttackRelease && !isHitbox)
            {
                SoundTrigger.PlayHitSoundSynced("_ImpactOnWeaponClash", source, victim);
                HitResults.ReceivedImpactOnWeaponClash(sourceData);
                HitResults.ReceivedImpactOnWeaponClash(victimData);
                if (HitDebug)
                {
                    Game.Message("WeaponClash!!!!");
                    Game.Message("/-----------");
                }

                return;
            }





            float speedBonus;
            float multiplier;


            float sweetSpotPercentage = AgentExtension.Get<HumanAgentData>(source).Combat.SpecificCombat.CalculateSweetspotPercentage;
            speedBonus = CalculateSpeedBonus(victim, source);

            float glancingFactor = 1f;
            // Whenever the attacker's combat type is Main, the glancing factor comes from its
            // attack release handler. Otherwise it stays at 1.
            if (sourceCombat.SpecificCombat.SpecificCombatType == CombatType.Main || (sourceCombat.SpecificCombat.SpecificCombatType == CombatType.Main && sourceCombat.Action == CombatAction.AttackRelease))
                glancingFactor = sourceCombat.SpecificCombat.GetHandler<MainAttackReleaseHandler>(CombatAction.AttackRelease).GlancingFactor;

            // Example: sweet spot 0.8, speed bonus 1.25, modifier 1 and glancing factor 1 give a
            // multiplier of 1.0.
            multiplier = sweetSpotPercentage * speedBonus * sourceData.DamageModifier * glancingFactor;
            if (HitDebug)
            {
                Game.Message("DamageMultiplier: " + multiplier);
            }

            // Defense is the block quality minus 5 times the victim's lost balance, floored at 0.
            // Example: quality 8 at balance 0.6 gives 8 - 2 = 6. Then the multiplier is scaled by
            // 1 - 6/5 = -0.2, which makes it negative.
            defenseBalance = Math.Max(victimData.Combat.SpecificCombat.CalculateBlockQuality(sourceData, bone, isHitbox, position, out bool parried, out bool kick) - (1f - victimData.Stamina.Balance) * 5f, 0f);
            multiplier *= 1f - (defenseBalance/5);

            // Hits between agents that are not enemies do half damage.
            if (!BelroTo.Game.AreEnemies(source.Get<HumanAgentData>(), victim.Get<HumanAgentData>()))
                multiplier *= 0.5f;
            if (HitDebug)
            {
                Game.Message("True damageMultiplier: " + multiplier);
            }

            // A negative multiplier means zero damage, and CalculateDamage is not called.
            dmg = multiplier < 0f ? 0 : CalculateDamage(source, victim, bone, multiplier);

            var victimPlayerData = victim.GetPlayerData<PlayerData>();
            bool trivialDefensive = victimPlayerData != null && victimPlayerData.IsBot && (victimPlayerData.Bot as Bot) != null && (victimPlayerData.Bot as Bot).SelectedDifficulty == Bot.Difficulty.Trivial;
            var sourcePlayerData = source.GetPlayerData<PlayerData>();

            // A trivial bot attacker's damage is halved with integer division, so 3 becomes 1.
            if (sourcePlayerData != null && sourcePlayerData.IsBot && source.GetBot<Bot>() != null && source.GetBot<Bot>().SelectedDifficulty == Bot.Difficulty.Trivial)
            {
                dmg /= 2;
            }

            // A trivial bot victim always takes its full health as damage. The same flag also
            // skips the block branch below.
            if (trivialDefensive)
                dmg = victimData.Health;

            // A hit is blocked if defense exceeds 5, or if any defense meets damage of 1 or less,
            // or if the kick flag is set. Example: defense 2 with damage 1 blocks, but defense 2
            // with damage 4 goes through.
            if (!trivialDefensive && (defenseBalance > 5f || (defenseBalance > 0f && dmg <= 1) || kick))
            {
                SendDebugInformation(victim, source, dmg, anim, vicAct);

                // A defense of 10 or more plays the good-block sounds. Anything lower plays the
                // bad-block sounds.
                if (defenseBalance >= 10f)
                {
                    SoundTrigger.PlayHitSoundSynced("_DealtImpactOnBlockHit", source, victim);
                    SoundTrigger.PlayPersonalHitSound("_player_good_block", source, victim, victim);
                    SoundTrigger.PlayPersonalHitSound("_others_good_block", source, victim, source);
                }
                else
                {
                    SoundTrigger.PlayHitSoundSynced("_DealtImpactOnBadBlock", source, victim);
                    SoundTrigger.PlayPersonalHitSound("_player_bad_block", source, victim, victim);
                    SoundTrigger.PlayPersonalHitSound("_others_bad_block", source, victim, source);
                }
                // Quest events fire only for actions that IsRewardableAction accepts.
                if (IsRewardableAction(source, victim)) BelroTo.QuestEvents?.OnAgentBlocked(victim, false);
                HitResults.DealtImpactOnBlock(sourceData);
                // The block result receives the attack angle, the defense value and the attacker's
                // position.
                HitResults.ReceivedBlock(victimData, sourceCombat.SpecificCombat.GetAttackMove.AttackAngle, defenseBalance, sourceData.Agent.Position.Translation);
                
                BelroTo.Game.LogicCombat.CombatEvents.InvokeAgentBlockedAgent(victim, source);

                if (HitDebug) 
                {
                    Game.Message("Blocked!!!!");
                    Game.Message("/-----------");
                }
            }
            else
            {
                bool killed = false;
                // Only damage above 1 against a living victim hurts. Otherwise the hit bounces if
                // the victim is alive, and does nothing if it is already dead.
                if (dmg > 1 && victimData.Health > 0)
                {
                    // A victim with no body armor loses all of its health to any damaging hit.
                    if (!victimData.Inventory.HasBodyArmor())
                    {
                        dmg = victimData.Health;
                    }
                    victimData.Health -= dmg;
                    killed = victimData.Health <= 0;
                    BelroTo.Game.AgentHit(victim, source, dmg, killed);
                    if (source.Player != null)
                    {
                        // Attack angles within 20 of 180 count as stabs, angles within 0.1 of 0
                        // count as overheads, and hits on the facial head bone count as headshots.
                        // Each of these fires its quest event only for player attackers.
                        if ((Math.Abs(stance.AttackAngle - 180)) < 20 && IsRewardableAction(source, victim )) 
                        {
                            BelroTo.QuestEvents?.OnAgentHitStab(source, killed);
                        }

                        if ((Math.Abs(stance.AttackAngle - 0)) < 0.1 && IsRewardableAction(source, victim)) 
                        {
                            BelroTo.QuestEvents?.OnAgentHitOverhead(source, killed);
                        }
                        if (bone == Bones.FACIAL_R_Head && IsRewardableAction(source, victim))
                        {
                            BelroTo.QuestEvents?.OnAgentDealtHeadshot(source);
                        }
                    }
                    if (killed)
                    {
                        SoundTrigger.PlayHitSoundSynced("_ReceivedDeathHit", source, victim);
                        SoundTrigger.PlayPersonalHitSound("_player_kills", source, victim, source);
                        // The fall death animation is the default. It is replaced by a melee death
                        // animation when the attacker has an attack move; otherwise diagnostics
                        // are logged and the fall animation is kept.
                        AgentAction deathAnim = HitAnimations.Instance.GetFallDeathAnimation(victim, 100);

                        if (sourceCombat.SpecificCombat == null || sourceCombat.SpecificCombat.GetAttackMove == null)
                        {
                            Game.Message("Stance is null on combat death? Dorian's guna want to see this: ");
                            Game.Message(sourceCombat.SpecificCombat.SpecificCombatType.ToString() + " attacked " + victimCombat.SpecificCombat.SpecificCombatType.ToString());
                            Game.Message(sourceCombat.SpecificCombat.WeaponType.ToString() + " on " + victimCombat.SpecificCombat.WeaponType.ToString());
                            Game.Message("Bone: " + bone.ToString());
                        }
                        else
                        {
                            deathAnim = HitAnimations.Instance.GetMeleeDeathAnimation(victim, source, bone, sourceCombat.SpecificCombat.GetAttackMove.AttackAngle, dmg);
                        }

                        HitResults.ReceivedDeath(victimData, deathAnim);
                    }
                    else
                    {
                        SoundTrigger.PlayPersonalHitSound("_player_hits_others", source, victim, source);
                        SoundTrigger.PlayPersonalHitSound("_others_hit_player", source, victim, victim);

                        SoundTrigger.PlayHitSoundSynced("_ReceivedBodyHit_player", source, victim);
                        AgentAction hurtAnim = HitAnimations.Instance.GetMeleeHurtAnimation(victim, source, bone, sourceCombat.SpecificCombat.GetAttackMove.AttackAngle, dmg);
                        HitResults.ReceivedBodyHit(victimData, dmg, hurtAnim);
                    }
                    MeleeWeaponInstance weapon = sourceData.Inventory.MeleeWeapon;
                    var sourceBone = source.GetBonePosition((int)Bones.WEAPON_R);
                    // The hit position is turned into the weapon bone's local space. Dividing its
                    // Y by the weapon's effective length gives the fraction along the blade: Y 0.6
                    // on a length of 1.2 gives 0.5.
                    Vector3 pos = sourceBone.LocalPos(position);
                    
                    HitResults.DealtDamage(sourceData, victimData, dmg, pos.Y / weapon.EffectiveLength);
                    // Only the server broadcasts the new health, and it sends it to initialized
                    // clients other than itself.
                    if (global::BelroTo.Sdk.Internals.Network.Network.IsServer)
                    {
                        CombatNetworkMessages.SetAgentHealth.SendToInitializedClientsExcludeServer(victim.Id, victimData.Health);
                    }
                }
                else if (victimData.Health > 0)
                {
                    SoundTrigger.PlayHitSoundSynced("_ReceivedBouncedHit", source, victim);
                    HitResults.DealtImpactOnArmor(sourceData);
                }
                if (HitDebug)
                {
                    Game.Message("Dealt damage: " + dmg);
                    Game.Message("/-----------");
                }

                // Debug information is sent for every hit that was not blocked, including bounced
                // hits.
                SendDebugInformation(victim, source, dmg, anim, vicAct);

                // The hit record is built only when statistics collection is on.
                if (!BelroTo.Game.LogicCombat.CollectHitStatistics) return;

                var weaponDamage = sourceData.Inventory.MeleeWeapon.DamageByAttackType[sourceData.Combat.SpecificCombat.GetAttackMove.AttackType];

                // RawDamage is the final multiplier times the sum of pierce, cut and blunt. Steam
                // ids fall back to 0 when there is no player, and both mounted flags are always
                // false.
                MeleeHitInfo hitInfo = new MeleeHitInfo
                {
                    WeaponDamage = weaponDamage,
                    DamageModifier = sourceData.DamageModifier,
                    Bone = bone,
                    Death = killed,
                    SpeedBonus = speedBonus,

                    FinalDamage = dmg,
                    WeaponName = sourceData.Inventory.MeleeWeapon.Blueprint.Parts[ItemPartEnum.Blade].Item1.Key,
                    RawDamage = multiplier * (weaponDamage.Pierce + weaponDamage.Cut + weaponDamage.Blunt),
                    AttackerPlayerSteamId = source.Player?.SteamId ?? 0,
                    VictimPlayerSteamId = victimData.Agent?.Player?.SteamId ?? 0,
                    SweetSpot = sweetSpotPercentage,
                    AttackerLoadout = string.Join(",", sourceData.Inventory.AllItems.Select(a => a.Blueprint.MachineName)),
                    VictimLoadout = string.Join(",", victimData.Inventory.AllItems.Select(a => a.Blueprint.MachineName)),
                    Timestamp = DateTime.UtcNow,
                    AttackerAnimation = Helper.CleanPath(sourceData.Agent.GetAction(1)),
                    AttackerMounted = false,
                    VictimMounted = false
                };

                SendHitInfo?.Invoke(hitInfo, source.GetPlayerData<PlayerData>());

                BelroTo.Game.LogicCombat.MeleeHitInfos.Add(hitInfo);
            }
        }

        /// <summary>
        /// This sends nothing unless main combat debug is on. Each involved player gets the
        /// message, flagged true for the attacker and false for the victim, with "None" as the
        /// animation when there is none.
        /// </summary>
        private void SendDebugInformation(Agent target, Agent source, int damage, AgentAction attackersAnim, CombatAction defendersAction)
        {
            if (!MainCombatDebug.Debug) return;

            string animStr = attackersAnim?.Path ?? "None";
            float progress = source.GetActionProgress(1);

            if (target.Player != null)
            {
                MainCombatDebug.HitDebugMessage.SendToClient(target.Player, false, damage, 0, animStr, defendersAction, progress);
            }
            if (source.Player != null)
            {
                MainCombatDebug.HitDebugMessage.SendToClient(source.Player, true, damage, 0, animStr, defendersAction, progress);
            }
        }

        /// <summary>
        /// Looks up the weapon's damage for the current attack type. It then forwards that damage,
        /// the victim's data, the bone, the multiplier and the attacker's melee skill to the base
        /// calculation.
        /// </summary>
        protected int CalculateDamage(Agent source, Agent target, Bones bone, float damageMultiplier)
        {
            var sourceHumanData = source.Get<HumanAgentData>();

            WeaponDamage weaponDamage = sourceHumanData.Inventory.MeleeWeapon.DamageByAttackType[sourceHumanData.Combat.SpecificCombat.GetAttackMove.AttackType];
            if (HitDebug)
            {
                Game.Message("Weapon damage: " + weaponDamage);
            } 
            return CalculateDamage(target.Get<HumanAgentData>(), weaponDamage, bone, damageMultiplier, sourceHumanData.CombatSkills[Common.Common.CombatSkills.Melee]);
        }
        /// <summary>
        /// Returns a damage factor for each armor area: head 1.5, torso 1.2, arms and legs 0.9. Any
        /// other area gets 1.0.
        /// </summary>
        protected override float GetHitAreaDamageModifier(ArmorArea area)
        {
            switch (area)
            {
                case ArmorArea.Head:
                    return 1.5f;
                case ArmorArea.Torso:
                    return 1.2f;
                case ArmorArea.Arms:
                    return 0.9f;
                case ArmorArea.Legs:
                    return 0.9f;
                default:
                    return 1.0f;
            }
        }
    }
}
