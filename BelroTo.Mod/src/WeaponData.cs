/*
 * Builds static, per-weapon-type animation tables and a set of combat system singletons from
 * weapondata.json. The constructor calls Reset, which clears Systems, creates and initializes five
 * combat systems, gives every WeaponType a fresh WeaponSystem, and only then calls ReadJson.
 * ReadJson walks the top-level JSON properties, one per weapon type, and fills each system's
 * movement animations and movement overrides. Shared helpers turn asset paths into AgentAction
 * objects and turn a frame time into normalized playback progress. Everything is static, so each
 * new instance or Reset replaces what an earlier load set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using BelroTo.Common.Common;
using BelroTo.Mod.Battlegrounds.Logic.Combat;
using BelroTo.Mod.Battlegrounds.Logic.Combat.Ranged;
using BelroTo.Mod.Battlegrounds.Logic.Combat.Useless;
using BelroTo.Sdk.Internals;
using static BelroTo.Common.Common.Bones;

namespace BelroTo.Mod
{
    internal class WeaponData
    {
        /// <summary>
        /// Used only as the initial capacity of Weapons; Reset still adds an entry for every enum
        /// value.
        /// </summary>
        public static int NumWeaponTypes = Enum.GetNames(typeof(WeaponType)).Length - 1;
        public static Dictionary<WeaponType, WeaponSystem> Weapons = new Dictionary<WeaponType, WeaponSystem>(NumWeaponTypes);

        public static Dictionary<CombatType, AbstractCombatSystem> Systems = new Dictionary<CombatType, AbstractCombatSystem>();
        public static MainCombatSystem MainCombatSystem;
        public static MainShieldCombatSystem MainShieldCombatSystem;
        public static BowCombatSystem BowCombatSystem;
        public static CrossbowCombatSystem CrossbowCombatSystem;
        public static UselessCombatSystem UselessCombatSystem;

        public WeaponData()
        {
            Reset();
        }

        public void Reset()
        {
            Systems.Clear();
            MainCombatSystem = new MainCombatSystem();
            MainCombatSystem.Init();

            MainShieldCombatSystem = new MainShieldCombatSystem();
            MainShieldCombatSystem.Init();

            BowCombatSystem = new BowCombatSystem();
            BowCombatSystem.Init();

            CrossbowCombatSystem = new CrossbowCombatSystem();
            CrossbowCombatSystem.Init();

            UselessCombatSystem = new UselessCombatSystem();
            UselessCombatSystem.Init();

            foreach (var weaponType in (WeaponType[])Enum.GetValues(typeof(WeaponType)))
            {
                // Fresh systems on every Reset keep the Add calls in ReadMovementAnim and
                // ReadMovementOverride from hitting keys left by an earlier load.
                Weapons[weaponType] = new WeaponSystem();
            }

            ReadJson();
        }

        private void ReadJson()
        {
            var weaponData = JObject.Parse(File.ReadAllText(BelroTo.GetDataPath("weapondata.json")));
            foreach (JProperty prop in weaponData.Children())
            {
                // Enum.Parse is case-sensitive and throws on a name that is not a WeaponType,
                // which stops the whole load.
                var weaponType = (WeaponType)Enum.Parse(typeof(WeaponType), prop.Name);
                var weaponSystem = Weapons[weaponType];

                var data = (JObject)prop.Value;
                // Each weapon entry needs MovementAnims, MovementOverride and AnimGroups, because
                // the readers call Children or enumerate the token that GetValue returns.
                ReadMovementAnim(weaponSystem, data.GetValue("MovementAnims"));
                ReadMovementOverride(weaponSystem, data.GetValue("MovementOverride"), data.GetValue("AnimGroups"));
            }
        }

        public static AgentAction GetAgentAction(string path)
        {
            if (string.IsNullOrWhiteSpace(path)) return null;
            var action = Assets.TryGet<AgentAction>(path);
            if (action == null)
            {
                // A missing asset is reported in game and null is returned, so callers can end up
                // storing null actions.
                Game.Message("Missing anim: " + path);
            }

            return action;
        }

        /// <summary>
        /// Progress is measured over the StartTime to EndTime window, and addRenderedFrame is
        /// scaled by that window's share of Duration. For example, with Start 10, End 20, Duration
        /// 40, addRenderedFrame 4 and frameTime 15: the share is 0.25, add is 1, and (15-10+1)/10
        /// gives 0.6, clamped to 0..1.
        /// </summary>
        public static float GetPercentageOfAction(AgentAction action, float frameTime, float addRenderedFrame = 0)
        {
            var portionOfS = (action.EndTime - action.StartTime) / action.Duration;
            var add = addRenderedFrame * portionOfS;
            return Mathf.Clamp((frameTime - action.StartTime + add) / (action.EndTime - action.StartTime), 0, 1);
        }

        private Dictionary<Bones, AgentAction> ReadBonesAnimList(JToken anims)
        {
            Dictionary<Bones, AgentAction> dict = new Dictionary<Bones, AgentAction>();
            foreach (var anim in anims.Children())
            {
                var animProp = (JProperty)anim;
                // Keys must be Bones names; a repeated bone makes dict.Add throw.
                var bone = (Bones)Enum.Parse(typeof(Bones), animProp.Name);
                var agentAction = GetAgentAction(animProp.Value.Value<string>());
                dict.Add(bone, agentAction);
            }
            return dict;
        }

        private void ReadMovementAnim(WeaponSystem system, JToken movements)
        {
            foreach (var movement in movements.Children())
            {
                JProperty move = (JProperty)movement;
                var name = move.Name;

                // Names that are not MovementAction values still reach MovementReference under
                // their raw string, but not MovementAnims.
                bool contained = Enum.TryParse(name, out MovementAction action);
                
                var value = GetAgentAction(move.Value.Value<string>());
                if (value != null) value.FadeInDuration = 0.15f;

                if (contained) system.MovementAnims.Add(action, value);
                system.MovementReference.Add(name, value);
            }
            // These four locomotion actions get shared default animations only when the JSON did
            // not supply them. Assets.Get is used here, not GetAgentAction.
            if (!system.MovementAnims.ContainsKey(MovementAction.JumpInPlace))
                system.MovementAnims.Add(MovementAction.JumpInPlace,
                    Assets.Get<AgentAction>("/mod/characters/newmale/Animations/shared/Locomotions/jump"));
            if (!system.MovementAnims.ContainsKey(MovementAction.Fall))
                system.MovementAnims.Add(MovementAction.Fall,
                    Assets.Get<AgentAction>("/mod/characters/newmale/Animations/shared/Locomotions/falling"));
            if (!system.MovementAnims.ContainsKey(MovementAction.FallLand))
                system.MovementAnims.Add(MovementAction.FallLand,
                    Assets.Get<AgentAction>("/mod/characters/newmale/Animations/shared/Locomotions/landing"));
            if (!system.MovementAnims.ContainsKey(MovementAction.JumpForward))
                system.MovementAnims.Add(MovementAction.JumpForward,
                    Assets.Get<AgentAction>("/mod/characters/newmale/Animations/shared/Locomotions/walk_jump_RF"));

        }

        private void ReadMovementOverride(WeaponSystem system, JToken token, JToken animGroups)
        {
            Dictionary<string, List<AgentAction>> dict = new Dictionary<string, List<AgentAction>>();

            // AnimGroups maps a group name to an array of asset paths. Each element is turned into
            // text with + "" and resolved, so a missing path stays in the list as null.
            foreach (var animGroup in animGroups)
            {
                var prop = (JProperty)animGroup;
                dict.Add(prop.Name, prop.Value.Select(jToken => GetAgentAction(jToken + "")).ToList());
            }

            foreach (var node in token.Children())
            {
                var prop = (JProperty)node;
                // Override keys that are not MovementAction values are skipped silently.
                if (!Enum.TryParse(prop.Name, out MovementAction action)) continue;
                var animPair = new Dictionary<AgentAction, AgentAction>();
                foreach (var anim in prop.Value.Children())
                {
                    var animProp = (JProperty)anim;
                    // The replacement animation is given a 0.15 fade-in, made full-body and set to
                    // play once.
                    var overrideAnim = GetAgentAction(animProp.Value.Value<string>());
                    if (overrideAnim != null)
                    {
                        overrideAnim.FadeInDuration = 0.15f;
                        AssetsHelper.SetFullBody(overrideAnim);
                        overrideAnim.WrapMode = AnimatorWrapMode.Once;
                    }

                    // A key such as "Group:Run" drops its six-character prefix to look up group
                    // "Run", which must exist in AnimGroups. Every action in that group then maps
                    // to the same override.
                    if (animProp.Name.StartsWith("Group:")) // Use group
                    {
                        var group = dict[animProp.Name.Substring(6)];
                        foreach (var an in group)
                        {
                            animPair.Add(an, overrideAnim);
                        }
                        continue;
                    }
                    // A plain key is itself an asset path for the source animation. Each source
                    // action may appear only once per movement.
                    animPair.Add(GetAgentAction(animProp.Name), overrideAnim);
                }
                // For this movement, the entry maps each source animation to the one that replaces
                // it.
                system.OverrideMovement.Add(action, animPair);
            }

        }

        /// <summary>
        /// Arithmetic is done by a DataTable computed column. For "2*3+1" the string column holds
        /// "7", which double.Parse reads as 7 using the current culture.
        /// </summary>
        private double Evaluate(string expression)
        {
            var loDataTable = new System.Data.DataTable();
            var loDataColumn = new System.Data.DataColumn("expression", typeof(string), expression);
            loDataTable.Columns.Add(loDataColumn);
            System.Data.DataRow loRow = loDataTable.NewRow();
            loDataTable.Rows.Add(loRow);
            return double.Parse((string)loRow["expression"]);
        }

        public static Dictionary<MovementAction, AgentAction> ReadMovementSpecificActions(JToken token)
        {
            // A null token returns null. Otherwise Json.NET converts the keys to MovementAction
            // values and each path is resolved through GetAgentAction.
            return token?.ToObject<Dictionary<MovementAction, string>>().ToDictionary(pair => pair.Key, pair => GetAgentAction(pair.Value));
        }
    }
}
