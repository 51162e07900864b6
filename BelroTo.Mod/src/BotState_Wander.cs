/*
 * Drives a bot through a repeating wander cycle: it picks a random ground point around the
 * blackboard's wander center, runs a move-to child state until it ends, then runs an animation
 * child, then starts over. _State holds the current phase between updates. While a child runs,
 * each phase hands it back to the HSM to keep it going, and the phase advances once the HSM has
 * cleared that child slot.
 */
using BelroTo.Sdk.Internals;
namespace BelroTo.Mod
{
    class BotState_Wander : BotState
    {
        private enum EState
        {
            Idle,
            PlayAnim,
            Move
        }

        /// <summary>
        /// Reset to Idle by OnStart, so every start of this state begins by choosing a new
        /// destination.
        /// </summary>
        private EState _State;

        public override void OnStart(HSM hsm, HSMState parent)
        {
            this._State = EState.Idle;
        }

        public override HSMTransition OnUpdate(HSM hsm, float deltaTime, HSMState activeChildState)
        {
            Bot botOwner = this.GetBot(hsm);

            switch (_State)
            {
                case EState.Idle:
                    botOwner.SetMoveParams(Bot.ELookAtType.Ahead, false);
                    botOwner.TargetLocation = GetRandomDestination(botOwner);
                    this._State = EState.Move;
                    // Starts a move child aimed at the location just chosen; with no child of that
                    // type and instance running, the HSM pushes and starts a fresh one.
                    return HSM.Transition_RunChild<BotState_MoveToTargetLocation>(activeChildState);

                case EState.Move:
                    if (activeChildState == null)
                    {
                        if (Bot.Random.NextFloat(1.0f) >= 0.0f)
                        {
                            this._State = EState.PlayAnim;
                            return HSM.Transition_RunChild<BotState_PlayAnimation>(activeChildState);
                        }
                        this._State = EState.Idle;
                    }
                    else
                    {
                        // Returning the same type with the same running instance makes HSM.Update
                        // keep that child and step down into it.
                        return HSM.Transition_RunChild<BotState_MoveToTargetLocation>(activeChildState);
                    }
                    break;

                case EState.PlayAnim:
                    if (activeChildState == null)
                    {
                        this._State = EState.Idle;
                    }
                    else
                    {
                        return HSM.Transition_RunChild<BotState_PlayAnimation>(activeChildState);
                    }
                    break;
            }

            return HSM.Transition_Continue();
        }

        private Vector3 GetRandomDestination(Bot botOwner)
        {
            // The random XY direction is normalized, then scaled by a distance up to WanderRadius.
            // For example, a draw of (0.3, 0.4) becomes (0.6, 0.8), and a distance of 5 gives an
            // offset of (3, 4, 0) from the center.
            Vector3 randomPosition = botOwner.WanderBlackboard.WanderCenterLocation + new Vector3(Bot.Random.NextFloat(-1.0f, 1.0f), Bot.Random.NextFloat(-1.0f, 1.0f), 0.0f).Normalize() * Bot.Random.NextFloat(0.0f, botOwner.WanderBlackboard.WanderRadius);
            PhysicsFilter filter = PhysicsHelper.GetQueryFilter(PhysicsObjectFlags.Terrain | PhysicsObjectFlags.Prop);
            return GeomHelper.ToGround(randomPosition + Vector3.Up * 20.0f, filter);
        }
    }
}
