/*
 * Works out how much damage a hit does against the armor on one body area, and decides whether a
 * hit between two agents counts as rewardable. CalculateDamage first builds a raw damage total
 * from the weapon. GetArmorTypeResistance then turns that into one resist coefficient each for
 * padded, mail and plate armor. Each armor piece covering the hit area reduces the damage in turn,
 * and a per-area modifier from the subclass scales the result. When MainHitProcessor.HitDebug is
 * set, intermediate values are printed as game messages.
 */
using System;
using System.Linq;
using BelroTo.Common;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
  abstract class AbstractHitProcessor
  {
    /// <summary>
    /// HitArea damage modifiers for both melee and ranged
    /// </summary>
    protected abstract float GetHitAreaDamageModifier(ArmorArea area);

    protected AbstractHitProcessor()
    {
    }

    /// <summary>
    /// The null-conditional call yields null when TeamhitsPunisher is missing, and null == true is
    /// false, so every pair counts as rewardable in that case.
    /// </summary>
    public bool IsRewardableAction(global::BelroTo.Sdk.Internals.Agent agent1, global::BelroTo.Sdk.Internals.Agent agent2)
    {
      // Return false if one is on an allied team, else true.
      if (BelroTo.Game.TeamhitsPunisher?.AgentsAreOnAlliedTeam(agent1, agent2) == true)
        return false;
      return true;
    }

    public int CalculateDamage(HumanAgentData targetData, WeaponDamage weaponDamage, global::BelroTo.Common.Common.Bones bone,
      float damageMultiplier, int meleeSkill)
    {
      ArmorArea targetArea = bone.ToArmorArea();
      if (MainHitProcessor.HitDebug)
      {
        global::BelroTo.Sdk.Internals.Game.Message($"HitArea: {targetArea}");
        global::BelroTo.Sdk.Internals.Game.Message("Char armor: "+string.Join("\n",
               targetData.Inventory.Armor.Select(instance => instance.ToString())));
      }

      // Skill 1 adds no bonus. For example, cut 20, pierce 10, ActiveDamageTypes 2 and skill 4
      // give a total of 30 + 2 * 3 = 36.
      int meleeSkillMinusOne = meleeSkill - 1;
      float totalDamage = (weaponDamage.Cut + weaponDamage.Blunt + weaponDamage.Pierce + (weaponDamage.ActiveDamageTypes * meleeSkillMinusOne))
        ;
      // Only damage is scaled by damageMultiplier; the resistance ratio below divides by the
      // unscaled totalDamage, so the multiplier does not change how strongly armor resists.
      float damage = (float)totalDamage * damageMultiplier;

      // The coefficients depend only on the weapon and skill, so they are computed once and reused
      // for every armor piece.
      var paddedDamageTypeCoefficient = GetArmorTypeResistance(weaponDamage, ArmorType.Padded, meleeSkillMinusOne); 
      var mailDamageTypeCoefficient = GetArmorTypeResistance(weaponDamage, ArmorType.Mail,
        meleeSkillMinusOne);
      var plateDamageTypeCoefficient = GetArmorTypeResistance(weaponDamage, ArmorType.Plate,
        meleeSkillMinusOne);
      foreach (var equippedArmor in targetData.Inventory.ArmorForArea(targetArea))
      {
        var resistanceRatio = ((equippedArmor.Padded * paddedDamageTypeCoefficient)
                               + (equippedArmor.Mail * mailDamageTypeCoefficient)
                               + (equippedArmor.Plate * plateDamageTypeCoefficient)) / totalDamage;

        // The factor shrinks as resistanceRatio grows. Pieces are applied one after another, so
        // each piece's reduction compounds on what the previous pieces left.
        damage = damage * (2.198f - Mathf.Log(resistanceRatio + 20) / 2.5f);
        damage = damage - ((resistanceRatio / 5));
        // The floor at zero keeps a negative value from feeding into the next piece or into the
        // returned damage.
        damage = Math.Max(damage, 0f);
      }
      // The int cast truncates toward zero, so 12.9 becomes 12.
      return (int)(this.GetHitAreaDamageModifier(targetArea) * damage);
    }

    /// <summary>
    /// For each armor piece, subtracts the sum of that piece's rating times its weight over every
    /// entry in SofteningFactor[damageType], then floors the result at zero.
    /// </summary>
    private float ProcessDamageTypeCheck(float initialDamage, 
      System.Collections.Generic.IEnumerable<ArmorStats> armorToCheck, WeaponDamageType damageType)
    {
      foreach (var armorValue in armorToCheck)
      {
        var resistValue = DamageSystem.SofteningFactor[damageType].Sum(
          pair => armorValue[pair.Key]*pair.Value);
        initialDamage -= resistValue;
        if (MainHitProcessor.HitDebug)
        {
          global::BelroTo.Sdk.Internals.Game.Message($"Armor: {armorValue}");
          global::BelroTo.Sdk.Internals.Game.Message($"resist: {resistValue}");
          global::BelroTo.Sdk.Internals.Game.Message($"Updated damage: {initialDamage}");
        }
      }

      return Math.Max(initialDamage, 0);
    }

    /// <summary>
    /// Adds up (damage + bonus) * SofteningFactor[type][armorType] over every WeaponDamageType.
    /// Types with zero or negative damage contribute nothing. CalculateDamage passes its
    /// skill-minus-one value as meleeSkill.
    /// </summary>
    private float GetArmorTypeResistance(WeaponDamage damage, ArmorType armorType, 
      int meleeSkill)
    {
      return Enum.GetValues(typeof(WeaponDamageType))
        .Cast<WeaponDamageType>().Sum(
          type => damage[type] > 0 ? ((damage[type] + meleeSkill) * DamageSystem.SofteningFactor[type][armorType]) : 0);
    }
  }
}
