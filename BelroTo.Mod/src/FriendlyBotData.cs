/*
 * Holds lookup tables for friendly bots, keyed by Profession, with entries for Armorsmith, Bowyer
 * and Weaponsmith: a list of item keys, a display name and an idle animation for each.
 * FriendlyBotItems turns one profession's key list into item blueprints through
 * Items.BlueprintByKey.
 */
using System.Collections.Generic;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    class FriendlyBotData
    {

        /// <summary>
        /// Resolves the keys in list order, so the returned blueprints keep the order of
        /// FriendlyBotsItems. A profession with no entry makes the dictionary indexer throw
        /// KeyNotFoundException.
        /// </summary>
        public static List<AbstractItemBlueprint> FriendlyBotItems(Profession proff)
        {
            List<AbstractItemBlueprint> return_list = new List<AbstractItemBlueprint>();
            List<string> key_list = FriendlyBotsItems[proff];

            for (int i = 0; i < key_list.Count; i++)
            {
                return_list.Add(Items.BlueprintByKey(key_list[i]));
            }

            return return_list;
        }

        public static Dictionary<Profession, List<string>> FriendlyBotsItems = new Dictionary<Profession, List<string>>()
        {
            { Profession.Armorsmith, new List<string>(){ "tunic_brown", "hosen" } },
            { Profession.Bowyer, new List<string>(){ "tunic_noble", "hosen", "coif_linen" } },
            { Profession.Weaponsmith, new List<string>(){ "gambeson_upper_pattern", "hosen" } },
        };

        public static Dictionary<Profession, string> FriendlyBotNames = new Dictionary<Profession, string>()
        {
        { Profession.Armorsmith, "Geoffrey"},
        { Profession.Bowyer, "Herman"},
        { Profession.Weaponsmith, "Fergus"},
    };

        /// <summary>
        /// All three professions use the same animation path, and each action is fetched once, when
        /// the static fields are initialised.
        /// </summary>
        public static Dictionary<Profession, AgentAction> FriendlyBotAnimations = new Dictionary<Profession, AgentAction>()
        {
        { Profession.Armorsmith, WeaponData.GetAgentAction("/mod/x-devbuild/characters/newmale/Animations/teaser/stand_arms_crossed") },
        { Profession.Bowyer, WeaponData.GetAgentAction("/mod/x-devbuild/characters/newmale/Animations/teaser/stand_arms_crossed") },
        { Profession.Weaponsmith, WeaponData.GetAgentAction("/mod/x-devbuild/characters/newmale/Animations/teaser/stand_arms_crossed") },
    };
    }
}
