/*
 * Holds a public AgentAi reference and has no behaviour of its own.
 */
namespace BelroTo.Mod
{
    internal class WeaponDamageSystem
    {
        public AgentAi LogicAgentAi;

        public WeaponDamageSystem()
        {
        }
    }
}
