/*
 * Records undoable map-editor actions on props and replays them backward or forward. Each action
 * is one dictionary entry keyed by history index, holding one record per affected prop. Spawns and
 * deletions are complete when recorded, while a move needs SaveStartTransform before it and
 * SaveEndTransform after it, with the same selection. Undo reverts the entry at the current index
 * and steps back, and Redo steps forward and reapplies; because both can create a fresh prop
 * object, every record pointing at the old prop is repointed to the new one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    public class PropHistoryManager
    {
        /// <summary>
        /// One prop's share of an action; Undo and Redo throw if they meet a record whose Finished
        /// flag is still false.
        /// </summary>
        private class PropHistorySaveState
        {
            public bool Finished;
            public Blueprint Blueprint;
            public Prop Prop;

            public bool Delete;
            public bool Spawn;

            public Transform StartPosition = Transform.Identity;
            public Transform EndPosition = Transform.Identity;
        }

        /// <summary>
        /// Index of the newest applied entry, with -1 meaning nothing to undo; keys run
        /// contiguously from 0, and any above this index are redo steps.
        /// </summary>
        private int _historyIndex = -1;
        private Dictionary<int, List<PropHistorySaveState>> _historyList = new Dictionary<int, List<PropHistorySaveState>>();

        public void SaveStartTransform()
        {
            // Start and end both take the current position, and Finished stays false until
            // SaveEndTransform fills in the end.
            var historyState = InsertNewHistoryState();
            var selected = BelroTo.MapEditor.Selected;
            for (int i = 0; i < selected.Count; i++)
            {
                var prop = selected[i];
                var t = prop.Position;
                historyState.Add(new PropHistorySaveState
                {
                    Blueprint = prop.Blueprint,
                    StartPosition = t,
                    EndPosition = t,
                    Prop = prop,
                });
            }
        }

        public void SaveEndTransform()
        {
            var selected = BelroTo.MapEditor.Selected;
            // Records are matched to the selection by position i, so the selection must hold the
            // same props in the same order as at SaveStartTransform.
            var historyState = _historyList[_historyIndex];
            for (int i = 0; i < selected.Count; i++)
            {
                var prop = selected[i];
                historyState[i].EndPosition = prop.Position;
                historyState[i].Finished = true;
            }
        }

        public void SaveSpawn(Prop prop)
        {
            SaveSpawn(new List<Prop> { prop });
        }

        public void SaveSpawn(List<Prop> selected)
        {
            var historyState = InsertNewHistoryState();
            for (int i = 0; i < selected.Count; i++)
            {
                var prop = selected[i];
                historyState.Add(new PropHistorySaveState
                {
                    Blueprint = prop.Blueprint,
                    StartPosition = prop.Position,
                    EndPosition = prop.Position,
                    Prop = prop,
                    Spawn = true,
                    Finished = true,
                });
            }
        }

        public void SaveDeletion(List<Prop> selected = null)
        {
            var historyState = InsertNewHistoryState();

            if (selected == null)
            {
                selected = BelroTo.MapEditor.Selected;
            }

            for (int i = 0; i < selected.Count; i++)
            {
                var prop = selected[i];
                historyState.Add(new PropHistorySaveState
                {
                    Blueprint = prop.Blueprint,
                    Delete = true,
                    StartPosition = prop.Position,
                    EndPosition = prop.Position,
                    Prop = prop,
                    Finished = true,
                });
            }
        }

        public void Undo()
        {
            if (!_historyList.ContainsKey(_historyIndex))
            {
                return;
            }

            var historyState = _historyList[_historyIndex];

            DebugMessage.Add($"Undo {_historyIndex}/{_historyList.Keys.Max()} ({historyState.Count} props)");

            // Clearing the selection first means that afterwards only the affected props that are
            // still valid end up selected.
            BelroTo.MapEditor.ActionSelectProp(null, false);
            foreach (var prop in historyState)
            {
                if (!prop.Finished)
                {
                    throw new Exception("historyState not finished");
                }

                if (prop.Spawn)
                {
                    // The record keeps the removed prop's reference so Redo can spawn a
                    // replacement from its blueprint.
                    prop.Prop.Remove(false);
                }
                else if (prop.Delete)
                {
                    // The respawned prop is a new object, so all history records are repointed to
                    // it.
                    var spawned = SuperKludge.SpawnProp(prop.StartPosition, prop.Blueprint);
                    UpdatePropHistory(prop.Prop, spawned);
                }
                else
                {
                    prop.Prop.Position = prop.StartPosition;
                }

                BelroTo.MapEditor.PropsFramer.UpdateProp(prop.Prop, true);

                if (prop.Prop.Valid)
                {
                    BelroTo.MapEditor.ActionSelectProp(prop.Prop, true);
                }
            }

            // Stepping down after the revert; at -1 the ContainsKey check makes further Undo calls
            // return without effect.
            _historyIndex--;
        }

        public void Redo()
        {
            if (!_historyList.ContainsKey(_historyIndex + 1))
            {
                return;
            }

            // Redo advances before applying, the mirror of Undo applying before stepping back.
            _historyIndex++;

            var historyState = _historyList[_historyIndex];

            DebugMessage.Add($"Redo {_historyIndex}/{_historyList.Keys.Max()} ({historyState.Count} props)");

            BelroTo.MapEditor.ActionSelectProp(null, false);
            foreach (var prop in historyState)
            {
                if (!prop.Finished)
                {
                    throw new Exception("historyState not finished");
                }

                if (prop.Spawn)
                {
                    var spawned = SuperKludge.SpawnProp(prop.StartPosition, prop.Blueprint);
                    UpdatePropHistory(prop.Prop, spawned);
                }

                // A spawn record has Delete false, so after respawning it also falls through and
                // gets its EndPosition set.
                if (prop.Delete)
                {
                    prop.Prop.Remove(false);
                }
                else
                {
                    prop.Prop.Position = prop.EndPosition;
                }

                BelroTo.MapEditor.PropsFramer.UpdateProp(prop.Prop, true);

                if (prop.Prop.Valid)
                {
                    BelroTo.MapEditor.ActionSelectProp(prop.Prop, true);
                }
            }
        }

        /// <summary>
        /// Every entry is scanned, not only the current one, because earlier and later actions can
        /// refer to the same prop.
        /// </summary>
        private void UpdatePropHistory(Prop oldProp, Prop newProp)
        {
            foreach (var oldHistoryState in _historyList)
            {
                foreach (var oldHistoryStateItem in oldHistoryState.Value)
                {
                    if (oldHistoryStateItem.Prop != oldProp)
                    {
                        continue;
                    }

                    oldHistoryStateItem.Prop = newProp;
                }
            }
        }

        private List<PropHistorySaveState> InsertNewHistoryState()
        {
            // An autosave is written before every new action is recorded.
            BelroTo.MapEditor.Save("autosave");

            _historyIndex++;
            var list = new List<PropHistorySaveState>();

            // Example: with entries 0 to 3 and the index back at 1 after two undos, a new action
            // makes the index 2, removes key 3 and replaces key 2, discarding the redo branch;
            // Reverse buffers the matching keys before any removal, so the dictionary is not
            // changed during its own enumeration.
            foreach (var item in _historyList.Where(x => x.Key > _historyIndex).Reverse())
            {
                _historyList.Remove(item.Key);
            }

            _historyList[_historyIndex] = list;

            return list;
        }
    }
}
