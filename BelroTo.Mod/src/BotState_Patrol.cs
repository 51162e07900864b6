/*
 * Moves a bot around a patrol route as one state of a hierarchical state machine, alternating
 * between walking to a point and playing an animation there. OnStart looks up the patrol and
 * clears the destination index. Each OnUpdate, once no child state is running, advances a
 * three-value internal state and starts the matching child state. The first walk targets the route
 * point nearest the bot, and each later walk goes to the next point in route order.
 */
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    internal class BotState_Patrol : BotState
    {
        //  ---------------------------------------------------------------------------------------
        public override void OnStart(HSM hsm, HSMState parent)
        {
            Bot bot                                     = GetBot(hsm);

            // FindPatrol returns null when no matching props exist, and OnUpdate then starts no
            // movement.
            bot.PatrolBlackboard.Patrol                 = Patrol.FindPatrol("guard_patrol_1");
            // -1 means no destination has been chosen yet, which makes the first move pick the
            // closest point rather than step forward.
            bot.PatrolBlackboard.IndexPatrolPointDest   = -1;

            _State                                      = EState.Idle;
        }

        //  ---------------------------------------------------------------------------------------
        public override HSMTransition OnUpdate(HSM hsm, float deltaTime, HSMState activeChildState)
        {
            Bot bot                                     = GetBot(hsm);

            if (activeChildState == null)
            {
                switch (_State)
                {
                    case EState.Idle:
                    case EState.AnimatingOnPoint:
                    {
                        _State                          = EState.MovingToNextPatrolPoint;

                        if (bot.PatrolBlackboard.Patrol != null)
                        {
                            // Worked route of three points with the bot nearest index 2: the first
                            // target is 2, then NextPatrolPoint gives 0, then 1, then 2 again.
                            if (bot.PatrolBlackboard.IndexPatrolPointDest == -1)
                            {
                                bot.PatrolBlackboard.IndexPatrolPointDest = bot.PatrolBlackboard.Patrol.FindClosestPatrolPoint(bot.Position);
                            }
                            else
                            {
                                bot.PatrolBlackboard.IndexPatrolPointDest = bot.PatrolBlackboard.Patrol.NextPatrolPoint(bot.PatrolBlackboard.IndexPatrolPointDest);
                            }

                            bot.TargetLocation  = bot.PatrolBlackboard.Patrol.PatrolPoints[bot.PatrolBlackboard.IndexPatrolPointDest].Location;
                            bot.SetMoveParams(Bot.ELookAtType.Ahead, false);

                            return HSM.Transition_RunChild<BotState_MoveToTargetLocation>(activeChildState);
                        }
                        else
                        {
                            return HSM.Transition_Continue();
                        }
                    }

                    case EState.MovingToNextPatrolPoint:
                    {
                        // The move child has just finished, so the next step plays an animation at
                        // the point reached; when that ends, the Idle/AnimatingOnPoint case starts
                        // the next move.
                        _State                          = EState.AnimatingOnPoint;

                        return HSM.Transition_RunChild<BotState_PlayAnimation>(activeChildState);
                    }
                }
            }

            return HSM.Transition_KeepRunningOrContinue(activeChildState);
        }

        //  ---------------------------------------------------------------------------------------
        //  Internal
        //  ---------------------------------------------------------------------------------------
        EState              _State                      = EState.Idle;

        enum EState
        {
            Idle,
            MovingToNextPatrolPoint,
            AnimatingOnPoint
        }
    }
}
