/*
 * Sets up the main melee combat system. The constructor installs the melee and ranged hit
 * processors. Init reads the weapon data JSON and then registers one handler, built with this
 * system, for each combat action. ReadCustomStuff fills the static attack-move table from the same
 * JSON before handing the root to the base reader. The public constants are fixed balance and
 * stamina drain amounts, one per combat action.
 */
using System.Collections.Generic;
using System.Linq;
using BelroTo.Sdk.Internals;
using Newtonsoft.Json.Linq;
using BelroTo.Common;

namespace BelroTo.Mod
{
    class MainCombatSystem : AbstractCombatSystem<MainAgentCombat, MainHitProcessor, RangedHitProcessor, MainWeaponSystem, MainCombatSystem>
    {
        /// <summary>
        /// Balance drain amounts for each action. A kick or bash costs the staggered target more
        /// balance than the attacker.
        /// </summary>
        public const float KickedStaggerBalanceDrain = 1.0f;
        public const float KickBalanceDrain = 0.5f;

        public const float BashedStaggerBalanceDrain = 0.8f;
        public const float BashBalanceDrain = 0.2f;

        public const float AttackReadyBalanceDrain = 0.05f;
        public const float AttackReleaseBalanceDrain = 0.1f;
        public const float AttackReturnBalanceDrain = 0.05f;
        public const float BlockBalanceDrain = 0.1f;
        public const float AttackImpactBalanceDrain = 0.1f;
        public const float HurtBalanceDrainPerHp = 0.02f;


        /// <summary>
        /// Stamina drain amounts for each action. They are much smaller than the balance drains,
        /// and holding a stance has the smallest cost.
        /// </summary>
        public const float HoldStanceStaminaDrain = 0.0001f;
        public const float AttackReadyStaminaDrain = 0.003f;
        public const float AttackReleaseStaminaDrain = 0.001f;
        public const float FeintStaminaDrain = 0.03f;
        public const float GoodBlockStaminaDrain = 0.01f;
        public const float KickStaminaDrain = 0.002f;
        public const float KickedStaggerStaminaDrain = 0.03f;
        public const float BashStaminaDrain = 0.003f;
        public const float BashedStaggerStaminaDrain = 0.1f;
        public const float StanceSwitchStaminaDrain = 0.005f;
        public const float DamagedStaminaDrain = 0.0005f;

        /// <summary>
        /// Static, so every instance shares one table. Each entry is keyed by the "Key" field of
        /// its JSON entry, and the whole table is replaced every time ReadCustomStuff runs.
        /// </summary>
        static public Dictionary<string, MainCombatAttackMoveTemplate> AttackMoves;

        public MainCombatSystem() : base()
        {
            MeleeHitProcessor = new MainHitProcessor();
            RangedHitProcessor = new RangedHitProcessor();
        }
        public override void Init()
        {
            // Weapon data is loaded before any handler is registered.
            ReadJson(BelroTo.GetDataPath("mainWeaponData.json"));

            // Each CombatAction is mapped to exactly one handler, and each handler gets this
            // system as its owner.
            ActionHandlers.Add(CombatAction.Unsheathing, new UnsheathingHandler(this));
            ActionHandlers.Add(CombatAction.Idle, new MainIdleHandler(this));
            ActionHandlers.Add(CombatAction.StanceSwitch, new MainStanceSwitchHandler(this));
            ActionHandlers.Add(CombatAction.StanceHold, new MainStanceHoldHandler(this));
            ActionHandlers.Add(CombatAction.Hurt, new MainStanceHurtHandler(this));
            ActionHandlers.Add(CombatAction.AttackRelease, new MainAttackReleaseHandler(this));
            ActionHandlers.Add(CombatAction.AttackReturn, new MainAttackReturnHandler(this));
            ActionHandlers.Add(CombatAction.Block, new MainBlockHandler(this));
            ActionHandlers.Add(CombatAction.AttackImpact, new MainAttackImpactHandler(this));
            ActionHandlers.Add(CombatAction.AttackReady, new MainAttackReadyHandler(this));
            ActionHandlers.Add(CombatAction.Kick, new MainKickHandler(this));
            ActionHandlers.Add(CombatAction.KickedStagger, new MainKickStaggerHandler(this));
            ActionHandlers.Add(CombatAction.Bash, new MainBashHandler(this));
            ActionHandlers.Add(CombatAction.BashedStagger, new MainBashStaggerHandler(this));
            ActionHandlers.Add(CombatAction.Parry, new MainParryHandler(this));
            ActionHandlers.Add(CombatAction.Parried, new MainParriedHandler(this));
            ActionHandlers.Add(CombatAction.KickStaggerRecover, new MainKickStaggerRecoverHandler(this));
            ActionHandlers.Add(CombatAction.BashStaggerRecover, new MainBashStaggerRecoverHandler(this));
            ActionHandlers.Add(CombatAction.Special, new SpecialActionHandler(this));
            ActionHandlers.Add(CombatAction.DamageDealt, new MainDamageDealtHandler(this));

        }
        protected override void ReadCustomStuff(JToken root)
        {
            // ToDictionary throws if two entries share a "Key", so every key in the JSON must be
            // unique. AttackMoves is filled before the base reader runs.
            AttackMoves = root["AttackMoves"].ToDictionary(token => token["Key"].ToString(), MainCombatAttackMoveTemplate.FromJToken);
            base.ReadCustomStuff(root);
        }
    }
}
