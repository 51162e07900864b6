using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    /// <summary>
    /// Rest of the development animation check (DeathmatchMenus.cs holds the set-up and the key
    /// help): each bot of the row attacks or blocks at its own angle and moves in the direction
    /// held on the number pad, walking or running.
    /// </summary>
    partial class AnimationCheck
    {
        /// <summary>
        /// One tick of one bot. Attacking: the bot readies an attack at angle until the ready
        /// animation is done, then lets it go. Defending: it keeps its block raised at angle.
        /// </summary>
        void SetAiAction(Agent agent, int angle, float time)
        {
            var data = agent.Get<HumanAgentData>();
            data.Health = 100;

            var flags = AgentControlFlags.None;
            if (Input.KeyDown(KeyCode.Numpad8)) flags |= AgentControlFlags.MoveForward;
            if (Input.KeyDown(KeyCode.Numpad2)) flags |= AgentControlFlags.MoveBackward;
            if (Input.KeyDown(KeyCode.Numpad4)) flags |= AgentControlFlags.MoveLeft;
            if (Input.KeyDown(KeyCode.Numpad6)) flags |= AgentControlFlags.MoveRight;
            if (flags != AgentControlFlags.None && _walk) flags |= AgentControlFlags.Walk;
            data.ControlFlags = flags;

            var action = data.Combat.Action;
            if (!_attack)
            {
                data.Combat.IntendedAction = CombatAction.DefendRaise;
                data.Combat.IntendedAngle = angle;
            }
            else if (action == CombatAction.Idle || action == CombatAction.Null ||
                     (action == CombatAction.AttackReady && agent.GetActionProgress(CombatHelper.AttackChannel) < 1f))
            {
                data.Combat.IntendedAction = CombatAction.AttackReady;
                data.Combat.IntendedAngle = angle;
            }
            else
            {
                data.Combat.IntendedAction = CombatAction.Null;
            }
        }
    }
}
