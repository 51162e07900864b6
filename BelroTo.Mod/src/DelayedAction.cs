/*
 * Pairs an action to run with a float cost; both stay settable after construction.
 */
using System;

namespace BelroTo.Mod
{
    internal class DelayedAction
    {
        public Action Action { get; set; }
        public float Cost { get; set; }

        public DelayedAction(Action action, float cost)
        {
            Action = action;
            Cost = cost;
        }
    }
}
