/*
 * Pools objects by index: _list keeps every object ever created, each object stores its own index
 * in LocalId, and _emptyIndices records slots that are free for reuse. ObtainObject() reuses the
 * oldest free slot or appends a new object. The id overload claims one specific slot and, when
 * that id lies past the end, first pads the list with free objects. FreeObject flags an object
 * unused and returns its index to the free list, while enumeration and Count see only objects in
 * use. Storage is created lazily, so the parameterless constructor allocates nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace BelroTo.Mod
{
    /// <summary>
    /// Pool for IReusable objects that encapsulate a managed resource like handler and don't require full cleanup on each use, use this to deactivate rather than destroying them
    /// </summary>
    /// <typeparam name="T"></typeparam>
    internal class ReusableList<T> : IEnumerable<T> where T : class, IReusable, new()
    {
        /// <summary>
        /// The position in this list always equals the object's LocalId, and objects are never
        /// removed.
        /// </summary>
        private List<T> _list;
        /// <summary>
        /// Free slots are taken from the front, so indices are reused in the order they were freed.
        /// </summary>
        private List<int> _emptyIndices;

        public ReusableList()
        {
        }

        public ReusableList(int size)
        {
            Initialize();
            for (var i = 0; i < size; i++)
            {
                var freeItem = new T
                {
                    IsUsed = false
                };
                _list.Add(freeItem);
                _emptyIndices.Add(i);
            }
        }

        /// <summary>
        /// Creates new object or take one from pool
        /// </summary>
        /// <returns></returns>
        public T ObtainObject()
        {
            if (_list == null)
            {
                Initialize();
            }

            if (_emptyIndices.Count != 0)
            {
                var index = _emptyIndices[0];
                _emptyIndices.RemoveAt(0);

                var skillItemList = _list[index];
                skillItemList.IsUsed = true;
                skillItemList.LocalId = index;
                return skillItemList;
            }
            else
            {
                var newSkillItem = new T();
                newSkillItem.IsUsed = true;
                // The new object's index is the count before Add, which is the position it lands
                // at.
                newSkillItem.LocalId = _list.Count;
                _list.Add(newSkillItem);
                return newSkillItem;
            }
        }

        public T ObtainObject(int id, bool markAsUsed = true)
        {
            if (_list == null)
            {
                Initialize();
            }

            var listCount = _list.Count;
            if (id >= listCount)
            {
                // Example: with 3 objects and id 6, free objects are added at 3, 4 and 5, and the
                // new item goes to 6.
                for (var i = 0; i < id - listCount; i++)
                {
                    var freeItem = new T
                    {
                        IsUsed = false
                    };
                    _emptyIndices.Add(_list.Count);
                    _list.Add(freeItem);
                }
                var newItem = new T();
                if (markAsUsed)
                {
                    newItem.IsUsed = true;
                }
                else
                {
                    // With markAsUsed false, the new slot is recorded as free and IsUsed keeps the
                    // default from new T().
                    _emptyIndices.Add(id);
                }

                newItem.LocalId = id;
                _list.Add(newItem);
                return newItem;
            }
            else
            {
                // With markAsUsed false, the existing object is returned without touching IsUsed
                // or the free list.
                var skillItem = _list[id];
                if (markAsUsed)
                {
                    if (skillItem.IsUsed)
                    {
                        throw new Exception("Element at this id is used!!!!");
                    }
                    skillItem.IsUsed = true;
                    _emptyIndices.Remove(id);
                }

                skillItem.LocalId = id;
                return skillItem;
            }
        }

        /// <summary>
        /// Marks T as unused, does NOT destroy it
        /// </summary>
        /// <param name="obj"></param>
        public void FreeObject(T obj)
        {
            obj.IsUsed = false;
            // The index goes to the end of the free list, so slots freed earlier are reused first.
            _emptyIndices.Add(obj.LocalId);
        }

        /// <summary>
        /// Returns null before any storage exists or past the end; otherwise it returns the object
        /// whether used or not.
        /// </summary>
        public T this[int i] { get => _list == null ? null : i >= _list.Count ? null : _list[i]; }

        /// <summary>
        /// A linear scan that counts only used objects, not the pool size.
        /// </summary>
        public int Count => _list != null ? _list.Count(arg => arg.IsUsed) : 0;

        public IEnumerator<T> GetEnumerator()
        {
            if (_list == null)
            {
                yield break;
            }

            foreach (var item in _list.Where(arg => arg.IsUsed))
            {
                yield return item;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private void Initialize()
        {
            _list = new List<T>();
            _emptyIndices = new List<int>();
        }

        public void Clear()
        {
            if (_list == null)
            {
                return;
            }

            foreach (var id in _list)
            {
                // Objects stay in _list; only the flag is reset, so enumeration and Count then see
                // nothing.
                id.IsUsed = false;
            }
        }
    }
}
