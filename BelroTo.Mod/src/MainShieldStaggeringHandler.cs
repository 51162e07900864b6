/*
 * Plays a defend stagger animation and, like the shield block impact handler, lets an attack
 * intent made during it carry into readying an attack. From 80% progress, a pending attack with no
 * newer intent starts readying, and otherwise another action may take over. At the end it goes
 * idle.
 */
namespace BelroTo.Mod
{
    internal class MainShieldStaggeringHandler : AbstractMainCombatActionHandler
    {
        public MainShieldStaggeringHandler(AbstractCombatSystem combatSystem) : base(combatSystem)
        {
        }

        public override void Update(float time)
        {
            if (IntendedAction == CombatAction.AttackReady)
            {
                InActiveAttack = true;
                // Unlike StartStagger, this stance lookup uses the intended angle without
                // mirroring it.
                Stance = CombatHelper.GetMoveByAngle<MainCombatAttackStance>(WeaponSystem.Attacks, IntendedAngle);
            }

            if (IntendedAction == CombatAction.DefendRaise)
                InActiveAttack = false;

            if (Progress >= 0.8f)
            {
                if (InActiveAttack && IntendedAction == CombatAction.None)
                {
                    AttackReadyHandler.StartReadying();
                    return;
                }

                if (CheckForActions())
                    return;
            }

            if (Progress >= 1.0f && !CheckForActions())
            {
                IdleHandler.SetIdle();
            }
        }

        public void StartStagger(int angle)
        {
            SetCollisions(false, false);
            InActiveAttack = false;

            // A running special action is interrupted before the stagger replaces it.
            if (Action == CombatAction.Special)
                GetHandler<SpecialActionHandler>(CombatAction.Special).Interrupt();
            
            // Example: a hit angle of 30 selects the stagger at 330.
            var block = CombatHelper.GetMoveByAngle<MainCombatBlock>(WeaponSystem.DefendStaggers, 360 - angle);
            Agent.PlayAction(1, block.Impact);
            Action = CombatAction.DefendStagger;
        }

        //disable the attacking if got too distracted or stance changed outside
        public override void OnActionChangedNetwork()
        {
            InActiveAttack = false;
        }
    }
}
