
/*
 * Sets up the weapon-less combat system: it loads action data from uselessWeaponData.json and maps
 * idle, the three stagger kinds and special to their handlers.
 */
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Battlegrounds.Logic.Combat.Useless
{
    class UselessCombatSystem : AbstractCombatSystem<UselessAgentCombat, UnarmedHitProcessor, RangedHitProcessor, UselessWeaponSystem, UselessCombatSystem>
    {
        public override void Init()
        {
            ReadJson(BelroTo.GetDataPath("uselessWeaponData.json"));

            ActionHandlers.Add(CombatAction.Idle, new UselessIdleHandler(this));

            // Hurt, kicked and bashed each get a separate stagger handler instance.
            ActionHandlers.Add(CombatAction.Hurt, new UselessStaggerActionHandler(this));
            ActionHandlers.Add(CombatAction.KickedStagger, new UselessStaggerActionHandler(this));
            ActionHandlers.Add(CombatAction.BashedStagger, new UselessStaggerActionHandler(this));
            ActionHandlers.Add(CombatAction.Special, new SpecialActionHandler(this));

        }
    }
}
