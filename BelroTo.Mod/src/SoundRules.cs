/*
 * Chooses which sound events to play by checking an ordered list of rule entries against the
 * current game state of one or two agents. Rule keys and values are parsed from text by
 * GetRulePair, using RuleTypeIndex to select the enum that names each key's values. GetSound walks
 * the entries, fetches each current value only when a rule first asks for it, and returns the
 * sound list of the first entry that matches. The private getters turn agent health, stamina,
 * equipment materials, weapon type, ground and map time into those enum values.
 */
using System;
using System.Collections.Generic;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod;

public class SoundRules
{
    public static Dictionary<string, SoundRules> SoundRuleDict;
    public static ISet<string> VoiceDependentSounds;
    public List<SoundRuleEntry> Rules;
    /// <summary>
    /// Aligned by position with RuleTypes, so entry i is the value enum for key i; for example,
    /// ImpactOn at 9 uses ImpactTarget. Stamina here is the nested enum, not the Stamina class.
    /// </summary>
    private static readonly List<Type> RuleTypeIndex = new List<Type>
    {
        typeof(TimeOfDay),
        typeof(GroundMaterial),
        typeof(Health),
        typeof(Stamina),
        typeof(WeaponType),
        typeof(SoundMaterial),
        typeof(SoundMaterial),
        typeof(SoundMaterial),
        typeof(SoundMaterial),
        typeof(ImpactTarget),
        typeof(Health),
        typeof(Stamina),
        typeof(WeaponType),
        typeof(SoundMaterial),
        typeof(SoundMaterial),
        typeof(SoundMaterial),
        typeof(SoundMaterial),
        typeof(SoundMaterial),
    };

    public enum RuleTypes
    {
        TimeOfDay,
        Ground,
        Health,
        Stamina,
        WeaponType,
        WeaponMaterial,
        ShieldMaterial,
        BootsMaterial,
        ArmorMaterial,
        ImpactOn,
        DefenderHealth,
        DefenderStamina,
        DefenderWeaponType,
        DefenderWeaponMaterial,
        DefenderShieldMaterial,
        DefenderBootsMaterial,
        DefenderArmorMaterial,
        DefenderHelmetMaterial,
    }
    
    /// <summary>
    /// Each enum declared here starts with Undefined at 0, and GetSound treats a current value of 0
    /// as matching any rule value.
    /// </summary>
    private enum TimeOfDay
    {
        Undefined,
        Day,
        Night
    }
    
    private enum GroundMaterial
    {
        Undefined,
        Mud,
        Grass,
        Forest,
        Stone,
    }
    
    public enum SoundMaterial
    {
        Undefined,
        Wood,
        Metal,
        Mail,
        Fabric,
        Leather,
        Padded,
        Body,
    }
    
    private enum Health
    {
        Undefined,
        High,
        Medium,
        Low,
        Dead,
    }

    private enum Stamina
    {
        Undefined,
        High,
        Medium,    
        Low
    }

    private enum ImpactTarget
    {
        Undefined,
        Weapon,
        Shield,
        Environment,
        Body,
        Helmet,
    }

    /// <summary>
    /// Maps ground physics assets to categories; names that do not resolve are skipped, and both
    /// dirt and mud map to Mud.
    /// </summary>
    private readonly Dictionary<PhysicsMaterial, GroundMaterial> _materials = new Dictionary<PhysicsMaterial, GroundMaterial>();

    public SoundRules()
    {
        Rules = new List<SoundRuleEntry>();
        AddMaterial("/mod/ground/grass", GroundMaterial.Grass);
        AddMaterial("/mod/ground/dirt", GroundMaterial.Mud);
        AddMaterial("/mod/ground/mud", GroundMaterial.Mud);
        AddMaterial("/mod/ground/rock", GroundMaterial.Stone);
    }
    
    private void AddMaterial(string name, GroundMaterial groundMat)
    {
        var physMat = Assets.TryGet<PhysicsMaterial>(name);
        if (physMat != null)
        {
            _materials.Add(physMat, groundMat);
        }
    }
    

    /// <summary>
    /// Both names are parsed case-insensitively, and the value is parsed with the enum chosen by
    /// the key; for example, ("impacton", "shield") gives (ImpactOn, 2). Any parse failure is
    /// rethrown with a listing of every key and its allowed value names.
    /// </summary>
    public static KeyValuePair<RuleTypes, int> GetRulePair(string ruleType, string ruleEntry)
    {
        try
        {
            var key = (RuleTypes) Enum.Parse(typeof(RuleTypes), ruleType, true);
            var value = (int) Enum.Parse(RuleTypeIndex[(int) key], ruleEntry, true);
            return new KeyValuePair<RuleTypes, int>(key, value);
        }
        catch (Exception e)
        {
            string message = "\n\n\nERROR IN SOUNDS:\n" + ruleType + "\n" + ruleEntry + "\nnot compatible, the following values exist:\n\n";
            for (int i = 0; i < RuleTypeIndex.Count; i++)
            {
                // This cast relies on RuleTypeIndex and RuleTypes keeping the same order.
                message += (RuleTypes) i;
                message += " {";
                message += string.Join(", ", RuleTypeIndex[i].GetEnumNames());
                message += " }\n";
            }
            throw new Exception(message + "\n\n\n" + e);
        }
    }

    public static KeyValuePair<string, string> GetDescriptiveRulePair(KeyValuePair<RuleTypes, int> rule)
    {
        var key = rule.Key;
        // GetNames is ordered by value, so for the enums declared here, whose values run 0, 1, 2,
        // the position equals the value.
        var value = Enum.GetNames(RuleTypeIndex[(int) rule.Key])[rule.Value];
        return new KeyValuePair<string, string>(key.ToString(), value);
    }

    /// <summary>
    /// Entries are checked in list order and the first match wins; null means none matched. Current
    /// values are cached in the scratch entry, so each key is computed at most once per call, and
    /// only when some entry reaches it. For example, the entry {Ground: Grass, Health: Low} matches
    /// an agent on grass with 30 health (2==2, 3==3), fails for 80 health (High=1), and matches any
    /// agent on unmapped ground with low health, because Undefined is 0.
    /// </summary>
    List<SoundEvent> GetSound(Func<RuleTypes, int> getCurrentValueFunc)
    {
        SoundRuleEntry rule = new SoundRuleEntry(null);
        foreach (SoundRuleEntry entry in Rules)
        {
            bool isMatch = true;
            foreach (var pair in entry.Rule)
            {
                if (!rule.Rule.TryGetValue(pair.Key, out int value))
                {
                    // The value getter throws for keys it does not support, so a rule that uses
                    // such a key throws when it is reached instead of failing to match.
                    value = getCurrentValueFunc(pair.Key);
                    rule.Rule[pair.Key] = value;
                }

                if (value == 0)
                {
                    continue;
                }
                if (pair.Value == value)
                {
                    continue;
                }
                isMatch = false;
                break;
            }

            // With debug on, each checked entry is reported twice, to the sound debug output and
            // as a game message; a dedicated server skips both.
            if (SoundSystem.Debug && !Game.IsDedicatedServer)
            {
                SoundSystem.ShowDebugMessage("- RULE #" + Rules.IndexOf(entry) + ": " + entry.ToString(rule, isMatch));
            }
                
            if (SoundSystem.Debug && !Game.IsDedicatedServer)
            {
                Game.Message("- RULE #" + Rules.IndexOf(entry) + ": " + entry.ToString(rule, isMatch));
            }

            if (!isMatch)
            {
                continue;
            }
            return entry.SoundEvent;
        }
        return null;
    }

    /// <summary>
    /// agent1 answers the unprefixed keys and agent2 the Defender keys; TimeOfDay is fixed to Day,
    /// and ImpactOn throws.
    /// </summary>
    internal List<SoundEvent> GetSound(Agent agent1, Agent agent2)
    {
        return GetSound(types => GetCurrentValue(types, agent1, agent2));
    }

    public List<SoundEvent> GetSound(Agent agent)
    {
        return GetSound(types => GetCurrentValue(types, agent));
    }
    /// <summary>
    /// With no agent, every getter declared here returns its Undefined value, so only TimeOfDay and
    /// the weapon type can reject an entry.
    /// </summary>
    public List<SoundEvent> GetSound()
    {
        return GetSound((Agent) null);
    }

    /// <summary>
    /// Only the unprefixed keys are served; ImpactOn and every Defender key throw.
    /// </summary>
    int GetCurrentValue(RuleTypes request, Agent agent)
    {
        switch (request)
        {
            case RuleTypes.TimeOfDay:
                return GetMapTimeOfDay();
            case RuleTypes.Ground:
                return (int) GetTerrain(agent);
            case RuleTypes.Health:
                return (int) GetHealth(agent);
            case RuleTypes.Stamina:
                return (int) GetStamina(agent);
            case RuleTypes.WeaponType:
                return (int) GetWeaponType(agent);
            case RuleTypes.WeaponMaterial:
                return (int) GetWeaponMaterial(agent);
            case RuleTypes.ShieldMaterial:
                return (int) GetShieldMaterial(agent);
            case RuleTypes.BootsMaterial:
                return (int) GetBootsMaterial(agent);
            case RuleTypes.ArmorMaterial:
                return (int) GetArmorMaterial(agent);
        }

        throw new Exception("the KEY " + request + " is not supported for single Agent");
    }

    /// <summary>
    /// Returns Night when the variant name contains "_night", and Day otherwise, including when it
    /// is null; each call also posts a game message.
    /// </summary>
    private int GetMapTimeOfDay()
    {
        Game.Message("GetMapTimeOfDay() " + SuperKludge.DayNightVariant);
        if (SuperKludge.DayNightVariant != null && SuperKludge.DayNightVariant.Contains("_night"))
        {
            return (int) TimeOfDay.Night;
        }
        else
        {
            return (int) TimeOfDay.Day;
        }
    }

    int GetCurrentValue(RuleTypes request, Agent agent1, Agent agent2)
    {
        switch (request)
        {
            // default
            case RuleTypes.TimeOfDay:
                return (int) TimeOfDay.Day;
            // attacker
            case RuleTypes.Ground:
                return (int) GetTerrain(agent1);
            case RuleTypes.Health:
                return (int) GetHealth(agent1);
            case RuleTypes.Stamina:
                return (int) GetStamina(agent1);
            case RuleTypes.WeaponType:
                return (int) GetWeaponType(agent1);
            case RuleTypes.WeaponMaterial:
                return (int) GetWeaponMaterial(agent1);
            case RuleTypes.ShieldMaterial:
                return (int) GetShieldMaterial(agent1);
            case RuleTypes.BootsMaterial:
                return (int) GetBootsMaterial(agent1);
            case RuleTypes.ArmorMaterial:
                return (int) GetArmorMaterial(agent1);
            // defender
            case RuleTypes.DefenderHealth:
                return (int) GetHealth(agent2);
            case RuleTypes.DefenderStamina:
                return (int) GetStamina(agent2);
            case RuleTypes.DefenderWeaponType:
                return (int) GetWeaponType(agent2);
            case RuleTypes.DefenderWeaponMaterial:
                return (int) GetWeaponMaterial(agent2);
            case RuleTypes.DefenderShieldMaterial:
                return (int) GetShieldMaterial(agent2);
            case RuleTypes.DefenderBootsMaterial:
                return (int) GetBootsMaterial(agent2);
            case RuleTypes.DefenderArmorMaterial:
                return (int) GetArmorMaterial(agent2);
            case RuleTypes.DefenderHelmetMaterial:
                return (int) GetHelmetMaterial(agent2);
        }

        throw new Exception("the KEY " + request + " is not supported for HitResult");
    }

    

    /// <summary>
    /// A null anywhere in the chain, from agent to base item, gives Undefined; otherwise the
    /// material of the item's Weapon part is used.
    /// </summary>
    SoundMaterial GetWeaponMaterial(Agent agent)
    {
        var part = agent?.Get<HumanAgentData>()?.Inventory?.WeaponEquipped?.GetBaseItem();
        return part == null ? SoundMaterial.Undefined : part.Parts[ItemPartEnum.Weapon].Item1.SoundMaterial;
    }

    SoundMaterial GetBootsMaterial(Agent agent)
    {
        if (agent == null) return SoundMaterial.Undefined;
        // No boots gives Body, while a missing agent gives Undefined.
        var part = agent.Get<HumanAgentData>().Inventory.GetArmorPart<SimpleArmorItem>(ArmorSlot.LegArmor, ItemPartEnum.Boots);
        return part == null ? SoundMaterial.Body : part.SoundMaterial;
    }
    SoundMaterial GetShieldMaterial(Agent agent)
    {
        var part = agent?.Get<HumanAgentData>()?.Inventory?.ShieldEquipped?.GetBaseItem();
        return part == null ? SoundMaterial.Undefined : part.Parts[ItemPartEnum.Shield].Item1.SoundMaterial;
    }
    
    SoundMaterial GetHelmetMaterial(Agent agent)
    {
        var part = agent?.Get<HumanAgentData>()?.Inventory?.Armor[ArmorSlot.Head]?.GetBaseItem();
        return part == null ? SoundMaterial.Undefined : part.Parts[ItemPartEnum.Helmet].Item1.SoundMaterial;
    }
    
    /// <summary>
    /// Returns the first piece found in the order coat, mail, helmet, padded, shirt, pants; for
    /// example, mail worn with a shirt gives the mail material. With none of these it returns Body.
    /// </summary>
    SoundMaterial GetArmorMaterial(Agent agent)
    {
        if (agent == null) return SoundMaterial.Undefined;
        AgentItems inv = agent.Get<HumanAgentData>().Inventory;
        var coat = inv.GetArmorPart<AbstractItemPart>(ArmorSlot.BodyTop, ItemPartEnum.Coat);
        if (coat != null)
        {
            return coat.SoundMaterial;
        }
        var mail = inv.GetArmorPart<AbstractItemPart>(ArmorSlot.BodyMail, ItemPartEnum.Mail);
        if (mail != null)
        {
            return mail.SoundMaterial;
        }
        var helmet = inv.GetArmorPart<AbstractItemPart>(ArmorSlot.Head, ItemPartEnum.Helmet);
        if (helmet != null)
        {
            return helmet.SoundMaterial;
        }
        var padded = inv.GetArmorPart<AbstractItemPart>(ArmorSlot.BodyPadded, ItemPartEnum.Padded);
        if (padded != null)
        {
            return padded.SoundMaterial;
        }
        var shirt = inv.GetArmorPart<AbstractItemPart>(ArmorSlot.BodyClothing, ItemPartEnum.Shirt);
        if (shirt != null)
        {
            return shirt.SoundMaterial;
        }
        var pants = inv.GetArmorPart<AbstractItemPart>(ArmorSlot.BodyClothing, ItemPartEnum.Pants);
        return pants == null ? SoundMaterial.Body : pants.SoundMaterial;
    }

    WeaponType GetWeaponType(Agent agent)
    {
        var part = agent?.Get<HumanAgentData>().Inventory.WeaponEquipped;
        return part?.WeaponType ?? WeaponType.Undefined;
    }
    
    /// <summary>
    /// Uses the same thresholds as AgentStamina.State: above 0.4 is High, above 0.1 is Medium, and
    /// exactly 0.4 is Medium.
    /// </summary>
    Stamina GetStamina(Agent agent)
    {
        if (agent == null)
        {
            return Stamina.Undefined;
        }

        if (agent.Get<HumanAgentData>().Stamina.Stamina > 0.4f)
        {
            return Stamina.High;
        }

        if (agent.Get<HumanAgentData>().Stamina.Stamina > 0.1f)
        {
            return Stamina.Medium;
        }
        return Stamina.Low;
    }
    
    /// <summary>
    /// Death is checked first; living agents above 70 are High, above 40 Medium, otherwise Low, so
    /// exactly 70 gives Medium.
    /// </summary>
    Health GetHealth(Agent agent)
    {
        if (agent == null)
        {
            return Health.Undefined;
        }

        if (!agent.IsAlive)
        {
            return Health.Dead;
        }

        if (agent.Get<HumanAgentData>().Health > 70f)
        {
            return Health.High;
        }

        if (agent.Get<HumanAgentData>().Health > 40f)
        {
            return Health.Medium;
        }
        return Health.Low;
    }
    
    /// <summary>
    /// Ground that is missing or not in the map stays Undefined, which matches any Ground rule.
    /// </summary>
    GroundMaterial GetTerrain(Agent agent)
    {
        GroundMaterial res = GroundMaterial.Undefined;
        if (agent?.GroundMaterial != null)
            _materials.TryGetValue(agent.GroundMaterial, out res);
        return res;
    }
}
