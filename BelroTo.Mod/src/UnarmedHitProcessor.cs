/*
 * Resolves a melee hit from the source agent on the target. It checks that both agents are valid
 * and that the source holds an attack stance. Damage comes from the source's melee weapon value
 * for the current attack type, the melee skill and a total multiplier, and is taken from health.
 * It then raises game and quest events, plays sounds, queues hurt or death results and, on the
 * server, sends the new health to clients. Damage of 1 or less on a living target becomes an
 * armour-impact result for the source. Instance is a shared instance.
 */
using System;
using BelroTo.Common;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using BelroTo.Mod.Battlegrounds.Logic.Combat.Melee;

namespace BelroTo.Mod;

internal class UnarmedHitProcessor : MeleeHitProcessor
{
    public override void AgentHit(Agent target, Agent source, Vector3 position, Common.Common.Bones bone, bool isHitbox)
    {
        // With an invalid agent the hit is dropped after a message, before HitDetected is set.
        if (!target.Valid || !source.Valid)
        {
            Game.Message("Processing hit with invalid agent", uint.MaxValue);
            return;
        }
        var sourceData = source.Get<HumanAgentData>();
        var targetData = target.Get<HumanAgentData>();
        // This is set before the stance check, so the source is marked as having hit even if that
        // check then rejects the hit.
        sourceData.Combat.HitDetected = true;
        var damage = 0;
        var sourceCombatSpecific = source.Get<HumanAgentData>().Combat.SpecificCombat as MainAgentCombat;
        // Both a missing MainAgentCombat and a stance that is not an attack stance fail this
        // pattern and end processing.
        if (sourceCombatSpecific?.Stance is not MainCombatAttackStance sourceCombatAttackStance)
        {
            Game.Message("DANGER!!! Attacking stance of source is null, action: " + source.Get<HumanAgentData>().Combat.Action
                           + ", type: " + source.Get<HumanAgentData>().WeaponType, uint.MaxValue);
            return;
        }
        var damageMultiplier = CalculateTotalDamageMultiplier(target, source);
        damage = CalculateDamage(sourceData, targetData, bone, damageMultiplier);

        // Damage must exceed 1, so 0 or 1 falls to the armour-impact branch. A target already at 0
        // health or less gets nothing from either branch.
        if (damage > 1 && targetData.Health > 0)
        {
            targetData.Health -= damage;
            // For example, health 30 and damage 45 leave −15, which counts as dead.
            var dead = targetData.Health <= 0;
            BelroTo.Game.AgentHit(target, source, damage, dead);
            if (source.Player != null)
            {
                // A stab is an attack angle within 20 of 180, so strictly between 160 and 200.
                // Overhead is an angle within 0.1 of 0. Quest events fire only for
                // player-controlled sources.
                if (Math.Abs(sourceCombatAttackStance.AttackAngle - 180f) < 20f)
                    BelroTo.QuestEvents?.OnAgentHitStab(source, dead);
                if (Math.Abs(sourceCombatAttackStance.AttackAngle - 0f) < 0.1f)
                    BelroTo.QuestEvents?.OnAgentHitOverhead(source, dead);
                if (bone == Common.Common.Bones.Head)
                    BelroTo.QuestEvents?.OnAgentDealtHeadshot(source);
            }
            if (dead)
            {
                SoundTrigger.PlayHitSoundSynced("_ReceivedDeathHit", source, target);
                SoundTrigger.PlayPersonalHitSound("_player_kills", source, target, source);
                // The animation is picked from GetAttackMove's AttackAngle, not from the stance
                // checked above.
                var action = HitAnimations.Instance.GetMeleeDeathAnimation(target, source, bone, sourceData.Combat.SpecificCombat.GetAttackMove.AttackAngle, damage);
                BelroTo.Game.LogicCombat.AddHitResult(targetData, new ReceivedDeathHitResult(targetData, action));
            }
            else
            {
                SoundTrigger.PlayHitSoundSynced("_ReceivedBodyHit_player", source, target);
                SoundTrigger.PlayPersonalHitSound("_player_hits_others", source, target, source);
                SoundTrigger.PlayPersonalHitSound("_others_hit_player", source, target, target);
                var action = HitAnimations.Instance.GetMeleeHurtAnimation(target, source, bone, sourceData.Combat.SpecificCombat.GetAttackMove.AttackAngle, damage);
                HitResults.ReceivedBodyHit(targetData, damage, action);
            }
            // Only the server sends the target's new health, and it excludes itself from the send.
            if (Network.IsServer)
                CombatNetworkMessages.SetAgentHealth.SendToInitializedClientsExcludeServer(target.Id, targetData.Health);
        }
        else
        {
            if (targetData.Health > 0)
                BelroTo.Game.LogicCombat.AddHitResult(sourceData, new DealtImpactOnArmorHitResult(sourceData));
        }
    }

    private int CalculateDamage(HumanAgentData sourceData, HumanAgentData targetData, Common.Common.Bones bone,
        float damageMultiplier)
    {
        // The base damage is looked up by the current attack move's type in the weapon's table.
        // The base-class overload then combines it with the multiplier and the melee skill.
        var attackDamage = sourceData.Inventory.MeleeWeapon.DamageByAttackType[sourceData.Combat.SpecificCombat.GetAttackMove.AttackType];
        return CalculateDamage(targetData, attackDamage, bone, damageMultiplier, sourceData.CombatSkills[Common.Common.CombatSkills.Melee]);
    }

    public static UnarmedHitProcessor Instance = new UnarmedHitProcessor();
}
