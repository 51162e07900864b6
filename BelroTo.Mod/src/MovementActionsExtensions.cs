/*
 * Answers questions about movement actions for other code through extension methods: whether two
 * actions can be combined, whether an action is a walk or run, and whether it is a sprint. The
 * answers come from static lists and fixed case sets, not from any per-call state, so the methods
 * can be called in any order. WalkingActions is public and mutable, so changes to its contents
 * change what Walking returns everywhere.
 */
using System.Collections.Generic;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    public static class MovementActionsExtensions
    {
        /// <summary>
        /// Each group pairs the walk and run forms of one direction.
        /// </summary>
        private static List<List<MovementAction>> CompatibleGroups = new List<List<MovementAction>> {
            new List<MovementAction> {
                // The turning forms sit in the same group as the plain forward walk and run, so
                // this group has four members where the others have two.
                MovementAction.WalkForward,
                MovementAction.WalkForwardTurn,
                MovementAction.RunForward,
                MovementAction.RunForwardTurn
            },
            new List<MovementAction> {
                MovementAction.WalkForwardLeft,
                MovementAction.RunForwardLeft
            },
            new List<MovementAction> {
                MovementAction.WalkLeft,
                MovementAction.RunLeft
            },
            new List<MovementAction> {
                MovementAction.WalkBackwardLeft,
                MovementAction.RunBackwardLeft
            },
            new List<MovementAction> {
                MovementAction.WalkBackward,
                MovementAction.RunBackward
            },
            new List<MovementAction> {
                MovementAction.WalkBackwardRight,
                MovementAction.RunBackwardRight
            },
            new List<MovementAction> {
                MovementAction.WalkRight,
                MovementAction.RunRight
            },
            new List<MovementAction> {
                MovementAction.WalkForwardRight,
                MovementAction.RunForwardRight
            }
        };
        
        /// <summary>
        /// Holds both walk and run directions. Sprinting is kept apart in Sprinting.
        /// </summary>
        public static List<MovementAction> WalkingActions = new List<MovementAction> {
            MovementAction.WalkForward,
            MovementAction.WalkForwardTurn,
            MovementAction.WalkBackward,
            MovementAction.WalkLeft,
            MovementAction.WalkRight,
            MovementAction.WalkForwardLeft,
            MovementAction.WalkForwardRight,
            MovementAction.WalkBackwardLeft,
            MovementAction.WalkBackwardRight,
            MovementAction.RunForward,
            MovementAction.RunForwardTurn,
            MovementAction.RunBackward,
            MovementAction.RunLeft,
            MovementAction.RunRight,
            MovementAction.RunForwardLeft,
            MovementAction.RunForwardRight,
            MovementAction.RunBackwardLeft,
            MovementAction.RunBackwardRight,
        };

        /// <summary>
        /// Any two actions are compatible unless either one is a jump, fall or landing.
        /// CompatibleGroups plays no part in this check.
        /// </summary>
        public static bool AreActionsCompatible(this MovementAction a, MovementAction b)
        {
            // The same airborne case set is checked for both arguments, so the result is symmetric
            // and argument order does not matter. Example: WalkForward with JumpLand passes this
            // switch and is rejected by the second one.
            switch (a)
            {
                case MovementAction.JumpInPlace:
                case MovementAction.Fall:
                case MovementAction.FallLand:
                case MovementAction.JumpForward:
                case MovementAction.JumpBackward:
                case MovementAction.JumpLeft:
                case MovementAction.JumpRight:
                case MovementAction.JumpForwardLeft:
                case MovementAction.JumpForwardRight:
                case MovementAction.JumpBackwardLeft:
                case MovementAction.JumpBackwardRight:
                case MovementAction.JumpLand:
                case MovementAction.LeapForward:
                case MovementAction.LeapBackward:
                case MovementAction.LeapLeft:
                case MovementAction.LeapRight:
                case MovementAction.LeapForwardLeft:
                case MovementAction.LeapForwardRight:
                case MovementAction.LeapBackwardLeft:
                case MovementAction.LeapBackwardRight:
                case MovementAction.LeapLand:
                    return false;
            }

            // This switch is reached only when a is a grounded action. A new jump, fall or leap
            // value has to be added to both case lists, or pairs with it on one side count as
            // compatible.
            switch (b)
            {
                case MovementAction.JumpInPlace:
                case MovementAction.Fall:
                case MovementAction.FallLand:
                case MovementAction.JumpForward:
                case MovementAction.JumpBackward:
                case MovementAction.JumpLeft:
                case MovementAction.JumpRight:
                case MovementAction.JumpForwardLeft:
                case MovementAction.JumpForwardRight:
                case MovementAction.JumpBackwardLeft:
                case MovementAction.JumpBackwardRight:
                case MovementAction.JumpLand:
                case MovementAction.LeapForward:
                case MovementAction.LeapBackward:
                case MovementAction.LeapLeft:
                case MovementAction.LeapRight:
                case MovementAction.LeapForwardLeft:
                case MovementAction.LeapForwardRight:
                case MovementAction.LeapBackwardLeft:
                case MovementAction.LeapBackwardRight:
                case MovementAction.LeapLand:
                    return false;
            }

            // Any pair not caught above is compatible, even opposite directions such as WalkLeft
            // with RunRight, or the same value passed twice.
            return true;

        }

        public static bool Walking(this MovementAction action)
        {
            // The list is searched in order on every call. SprintForward is not in it, so this
            // returns false for a sprint, which keeps Walking and Sprinting exclusive.
            return WalkingActions.Contains(action);
        }

        public static bool Sprinting(this MovementAction action)
        {
            // Exactly one enum value counts here. Every other value returns false, including the
            // walk and run entries of WalkingActions.
            return action == MovementAction.SprintForward;
        }
    }
}
