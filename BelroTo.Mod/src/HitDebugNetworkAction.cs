/*
 * Defines a network message that carries the debug values of one hit (attacker flag, damage, angle
 * towards the attacker, attack action text, defender's combat action and progress) and shows them
 * on the client. On receipt it writes each value into MainCombatDebug's info3 panel, redraws it
 * and posts an in-game message. Each element is built with this action passed in, so the six
 * fields belong to this message.
 */
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using System;

namespace BelroTo.Mod
{
    internal static partial class MainCombatDebug
    {
        private class HitDebugNetworkAction : AbstractNetmsgAction
        {
            public override string Name => "MainHitDebug";

            private BoolNetworkElement _isAttacker;
            private IntNetworkElementBits _damage;
            private IntNetworkElementBits _angleTowardsAttacker;
            private StringNetworkElement _attackersAction;
            private EnumNetworkElement<CombatAction> _defendersAction;
            private FloatNetworkElement _progress;

            public HitDebugNetworkAction()
            {
                _isAttacker = new BoolNetworkElement(this);
                _damage = new IntNetworkElementBits(this, 16, -100);
                _angleTowardsAttacker = new IntNetworkElementBits(this, 16, -360);
                _attackersAction = new StringNetworkElement(this);
                _defendersAction = new EnumNetworkElement<CombatAction>(this);
                _progress = new FloatNetworkElement(this, -1f, 2f, 0.0001f);
            }

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                // Receiving is only allowed on the client side; any other connection throws rather
                // than silently showing nothing.
                if (connection != NetmsgConnection.AsClient)
                    throw new Exception("Client-only method");

                // When the panel is disabled nothing is set or refreshed, and no in-game message
                // is posted either.
                if (info3.Disabled) return;
                info3.Set($"IsAttacker: {_isAttacker.Value}", -1);
                info3.Set($"Damage: {_damage.Value}");
                info3.Set($"Angle to attacker: {_angleTowardsAttacker.Value}", 1);
                info3.Set($"{_attackersAction.Value}", 2);
                info3.Set($"Defenders action: {_defendersAction.Value}", 3);
                info3.Set($"Progress: {_progress.Value}");
                // Refresh comes after all six Set calls, so the panel redraws once with the
                // complete hit.
                info3.Refresh();

                global::BelroTo.Sdk.Internals.Game.Message("Received hit debug message!!!", uint.MaxValue);
            }
        }
    }
}
