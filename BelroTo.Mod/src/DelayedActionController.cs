/*
 * Runs queued callbacks at the start of each battle frame within a per-frame cost budget, so
 * queued work is spread over several frames. The constructor sets the static Self and hooks Update
 * to the frame event, and AddTask and AddTaskOnce fill the queue that Update drains.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    class DelayedActionController
    {
        BlockingCollection<DelayedAction> _queue = new BlockingCollection<DelayedAction>(10000);
        const float LimitFrame = 5;
        public static DelayedActionController Self;

        public DelayedActionController()
        {
            Self = this;
            BattleEvent.BattleFrameStarted(Update);
        }

        private void Update(float time)
        {
            float cost = 0;
            // With costs 2, 2 and 3 and a budget of 5, the first two run (total 4) and the third,
            // which would make 7, waits for the next frame; AddTask rejects costs above 5, so each
            // task fits in a fresh frame.
            while (_queue.Count > 0)
            {
                var action = _queue.First();
                cost += action.Cost;
                if (cost > LimitFrame) break;
                _queue.Take().Action();
            }
        }

        public void AddTask(Action action, float cost)
        {
            if (cost > LimitFrame) throw new Exception("Too expensive task!!!!");
            _queue.Add(new DelayedAction(action, cost));
        }

        public void AddTaskOnce(DelayedAction action)
        {
            if (action.Cost > LimitFrame) throw new Exception("Too expensive task!!!!");
            if (_queue.Contains(action)) return;
            _queue.Add(action);
        }

        public void Reset()
        {
            while (_queue.Count > 0)
            {
                _queue.Take();
            }
        }
    }
}
