/*
 * Holds a combat system's per-action handlers and its shared hurt, death and movement animations,
 * filled from a JSON file. Constructing with a filename parses the file and loads the optional
 * Common section into the three animation dictionaries. It then passes the whole root to the
 * derived class's ReadCustomStuff, which fills the system-specific parts. Later lookups read the
 * dictionaries and throw when a key is absent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BelroTo.Common;
using BelroTo.Common.Common;
using BelroTo.Sdk;
using BelroTo.Sdk.Internals;
using Enum = System.Enum;

namespace BelroTo.Mod
{
    abstract class AbstractCombatSystem
    {
        public abstract void Init();
        protected abstract void ReadCustomStuff(JToken root);

        public Dictionary<CombatAction, AbstractCombatActionHandler> ActionHandlers = new Dictionary<CombatAction, AbstractCombatActionHandler>();
        public Dictionary<Bones, AgentAction> CommonHurtAnims = new Dictionary<Bones, AgentAction>();
        public Dictionary<Bones, AgentAction> CommonDeathAnims = new Dictionary<Bones, AgentAction>();
        public Dictionary<MovementAction, AgentAction> CommonMovements = new Dictionary<MovementAction, AgentAction>();

        public AbstractCombatSystem() { }
        /// <summary>
        /// ReadCustomStuff is abstract, so it runs here before the derived constructor body has
        /// run, and any state it relies on must already come from field initializers.
        /// </summary>
        public AbstractCombatSystem(string filename)
        {
            ReadJson(filename);
        }

        public AbstractCombatActionHandler GetCombatActionHandler(CombatAction action)
        {
            // An action with no registered handler throws instead of returning null, and the
            // message names the concrete combat system type.
            if (!ActionHandlers.TryGetValue(action, out var handler))
                throw new Exception("Can't get handler for action " + action + ", Combat System is: + " + GetType());
            return handler;
        }

        public TActionHandler GetCombatActionHandler<TActionHandler>(CombatAction action)
            where TActionHandler : AbstractCombatActionHandler
        {
            // A handler of a different type fails at this cast with InvalidCastException rather
            // than returning null.
            return (TActionHandler)GetCombatActionHandler(action);
        }

        public MeleeHitProcessor MeleeHitProcessor { get; protected set; }
        public RangedHitProcessor RangedHitProcessor { get; protected set; }

        public void ReadJson(string filename)
        {
            var root = JToken.Parse(File.ReadAllText(filename));
            // Without a Common section the three animation dictionaries stay empty, so the base
            // Get*Anim lookups throw KeyNotFoundException.
            if (root["Common"] != null)
                ReadCommonProperties(root["Common"]);

            ReadCustomStuff(root);
        }

        private void ReadCommonProperties(JToken token)
        {
            // Each property of Hurt maps an enum name to an action looked up by the property value
            // as a string; the name is parsed case-sensitively and an unknown name throws. Once
            // Common exists, Hurt, Death and Movements must all be present.
            CommonHurtAnims = token["Hurt"]
                .ToDictionary(
                    jToken => (Bones)Enum.Parse(typeof(Bones), ((JProperty)jToken).Name),
                    jToken => WeaponData.GetAgentAction(((JProperty)jToken).Value + "")
                );

            CommonDeathAnims = token["Death"]
                .ToDictionary(
                    jToken => (Bones)Enum.Parse(typeof(Bones), ((JProperty)jToken).Name),
                    jToken => WeaponData.GetAgentAction(((JProperty)jToken).Value + "")
                );

            CommonMovements = token["Movements"]
                .ToDictionary(
                    jToken => (MovementAction)Enum.Parse(typeof(MovementAction), ((JProperty)jToken).Name),
                    jToken => WeaponData.GetAgentAction(((JProperty)jToken).Value + "")
                );
        }

        /// <summary>
        /// Returns the same instance it was given, so the call can be used inline when assigning a
        /// freshly created weapon system.
        /// </summary>
        protected AbstractWeaponSystem FillWeaponSystem(JToken token, AbstractWeaponSystem system)
        {
            system.ReadJson(token);
            return system;
        }
        
        /// <summary>
        /// Base lookup throws KeyNotFoundException for a bone missing from the Common data; derived
        /// systems may override it.
        /// </summary>
        public virtual AgentAction GetHurtAnim(Bones bone)
        {
            return CommonHurtAnims[bone];
        }
        
        public virtual AgentAction GetDeathAnim(Bones bone)
        {
            return CommonDeathAnims[bone];
        }

        public virtual AgentAction GetMovementAnim(Agent agent, MovementAction action)
        {
            return CommonMovements[action];
        }

        public abstract AgentAction UnsheathingAction(WeaponType weaponType);
    }
}
