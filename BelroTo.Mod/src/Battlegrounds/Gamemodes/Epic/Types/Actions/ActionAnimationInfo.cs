/*
 * Supplies hard-coded animation descriptions for character actions. Each entry pairs an animation
 * asset looked up by path with a duration, a prop offset transform and the item type the character
 * uses. Every factory builds a new list and new instances on each call, so callers can change what
 * they get back without affecting anyone else.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.SettingUp;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.Actions
{
    internal class ActionAnimationInfo
    {
        public AgentAction Animation { get; set; }
        public Transform PropOffset { get; set; }
        public float Duration { get; set; }
        public EpicItemType ItemToUse { get; set; }

        public static ActionAnimationInfo FromJToken(JToken token)
        {
            return new ActionAnimationInfo();
        }

        /// <summary>
        /// One entry: the Cut_Tree animation for 2, with the prop moved down one unit on Y and the
        /// item type looked up by its machine name.
        /// </summary>
        public static List<ActionAnimationInfo> FakeHarvest()
        {
            return new List<ActionAnimationInfo>()
            {
                new ActionAnimationInfo()
                {
                    Animation =
                        Assets.TryGet<AgentAction>("/mod/characters/newmale/Animations/tools/Cut_Tree"),
                    Duration = 2f,
                    PropOffset = new Transform(new Vector3(0, -1, 0)),
                    ItemToUse = EpicTypesClasses.TypeByName<EpicItemType>("Item2haxe")
                }
            };
        }

        /// <summary>
        /// Two entries that share the hammer item type but differ in animation, duration (2, then
        /// 3) and prop offset. Callers receive them in this order.
        /// </summary>
        public static List<ActionAnimationInfo> FakeCrafting()
        {
            return new List<ActionAnimationInfo>()
            {
                new ActionAnimationInfo()
                {
                    Animation =
                        Assets.TryGet<AgentAction>(
                            "/mod/characters/newmale/Animations/tools/Hammering_Horizontal"),
                    Duration = 2f,
                    PropOffset = new Transform(new Vector3(0, -3, 0)),
                    ItemToUse = EpicTypesClasses.TypeByName<EpicItemType>("ItemHammer")
                },
                new ActionAnimationInfo()
                {
                    Animation =
                        Assets.TryGet<AgentAction>("/mod/characters/newmale/Animations/tools/Hammering_Vertical"),
                    Duration = 3f,
                    PropOffset = new Transform(new Vector3(1, 1, 0)),
                    ItemToUse = EpicTypesClasses.TypeByName<EpicItemType>("ItemHammer")
                }
            };
        }


        /// <summary>
        /// A single entry whose offset vector is zero, so the prop transform adds no displacement.
        /// </summary>
        public static List<ActionAnimationInfo> FakeDigging()
        {
            return new List<ActionAnimationInfo>()
            {
                new ActionAnimationInfo()
                {
                    Animation = Assets.TryGet<AgentAction>("/mod/characters/newmale/Animations/tools/Digging"),
                    Duration = 2f,
                    PropOffset = new Transform(new Vector3(0, 0, 0)),
                    ItemToUse = EpicTypesClasses.TypeByName<EpicItemType>("ItemShovel")
                }
            };
        }

        /// <summary>
        /// ItemToUse is null here, so unlike the other factories this entry names no item, and any
        /// code reading ItemToUse from it has to handle null. Its duration of 10 is the longest in
        /// this class.
        /// </summary>
        public static List<ActionAnimationInfo> FlagRaising()
        {
            return new List<ActionAnimationInfo>()
            {
                new ActionAnimationInfo()
                {
                    Animation =
                        Assets.TryGet<AgentAction>(
                            "/mod/characters/newmale/junk_Animations/tools/hammering_floor"),
                    Duration = 10f,
                    PropOffset = new Transform(new Vector3(0.4f, 0.2f, 0)),
                    ItemToUse = null
                }
            };
        }
    }
}
