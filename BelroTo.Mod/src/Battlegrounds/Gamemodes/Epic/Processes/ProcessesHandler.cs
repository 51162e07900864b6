/*
 * Keeps a list of timed processes and checks them in slices, so that over one update interval each
 * process in the list is checked once, from the last index down to the first. Update tracks how
 * much of the current interval is left and where it stopped. It removes processes that are invalid
 * or past their end time, and reports them through the stop or finish callback and through
 * LastRemovedProcesses. StopForAgent and StopForPredicate remove processes directly and call the
 * stop callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Processes
{
    class ProcessesHandler<T> where T : AbstractProcess
    {
        protected readonly Action<T> _finishProcessAction;
        protected readonly Action<T> _stopProcessAction;
        private readonly List<T> _processes = new List<T>();
        private readonly List<T> _removedProcesses = new List<T>();
        private float _updatesInterval;
        /// <summary>
        /// Index where the current pass stopped; the next call continues from the index just below
        /// it.
        /// </summary>
        private int _lastIndexChecked;
        /// <summary>
        /// Time left in the current pass. It starts at zero, so the first Update checks nothing and
        /// only drives it below zero, which starts a full pass on the next call.
        /// </summary>
        private float _lastIntervalPoint;

        public ProcessesHandler(float updatesInterval, Action<T> finishProcessAction, Action<T> stopProcessAction)
        {
            _updatesInterval = updatesInterval;
            _finishProcessAction = finishProcessAction;
            _stopProcessAction = stopProcessAction;
        }

        public void Add(T process)
        {
            _processes.Add(process);
        }

        public IEnumerable<T> Processes => _processes;
        /// <summary>
        /// Filled only by Update and cleared at the start of each call, so it holds just the
        /// previous call's removals.
        /// </summary>
        public IEnumerable<T> LastRemovedProcesses => _removedProcesses;

        public void Update(float time)
        {
            _removedProcesses.Clear();
            if (_lastIntervalPoint < 0)
            {
                _lastIntervalPoint = _updatesInterval;
                _lastIndexChecked = _processes.Count;
            }
            // The Stop methods can shrink the list below the saved index between calls.
            if (_lastIndexChecked > _processes.Count) _lastIndexChecked = _processes.Count;
            // Lower index of this call's slice. Example: interval 1, 0.25 left after this step,
            // 8 processes gives bottom 2, so indices down to 2 are checked.
            var bottom = Math.Floor((_lastIntervalPoint - time)/_updatesInterval*_processes.Count);
            // Walking downward lets RemoveAt run without shifting the indices still to be checked.
            // A call that uses up the interval gives a bottom of zero or below, so each pass ends
            // at index 0.
            for (int i = _lastIndexChecked - 1; i >= Math.Max(0, bottom); i--)
            {
                var proc = _processes[i];
                if (CheckFinish(proc))
                {
                    _processes.RemoveAt(i);
                    _removedProcesses.Add(proc);
                }
                _lastIndexChecked = i;
            }
            _lastIntervalPoint -= time;
        }



        /// <summary>
        /// True means Update removes the process, and the matching callback has already run by
        /// then.
        /// </summary>
        protected virtual bool CheckFinish(T process)
        {
            Game.Message("Checking finish " + World.Time);
            Game.Message("Will finish at " + process.EndTime);
            if (!process.IsValid)
            {
                _stopProcessAction.Invoke(process);
                return true;
            }
            if (process.EndTime < World.Time)
            {

                _finishProcessAction.Invoke(process);
                return true;
            }
            return false;
        }

        public void StopForAgent(EpicCharacter character)
        {
            var process = _processes.FirstOrDefault(arg => arg.Character.EngineAgent.Id == character.EngineAgent.Id);
            if (process != null)
            {
                // Only the first process whose agent id matches is stopped. The callback runs
                // before the removal.
                _stopProcessAction?.Invoke(process);
                _processes.Remove(process);
            }
        }

        public void StopForPredicate(Func<T, bool> predicate)
        {
            // The matches are copied to a list first so that removing from _processes does not
            // break the enumeration.
            foreach (var process in _processes.Where(predicate).ToList())
            {
                _processes.Remove(process);
                _stopProcessAction.Invoke(process);
            }
        }
    }
}
