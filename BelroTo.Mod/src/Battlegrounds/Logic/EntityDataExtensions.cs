/*
 * Attaches one typed data object to an entity's UserData slot and packs per-body agent info into a
 * single int. Create requires the slot to be empty, Get casts whatever is stored, and GetOrCreate
 * returns the stored value if it has the requested type, otherwise replacing it with a new
 * instance. AgentEntityData maps body ids to packed ints built by EncodeBodyData and read back
 * with IsHitbox and GetBone.
 */
using System;
using System.Collections.Generic;

using BelroTo.Common;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Battlegrounds.Logic
{
    // ReSharper disable once InconsistentNaming
    static class EntityDataExtensions
    {
        #region Public API

        public static T Create<T>(this Entity entity) where T : class, new()
        {
            if (entity.UserData != null)
            {
                // Refuses to overwrite anything already attached, even an object of the same type.
                throw new Exception("user data is not null");
            }

            var instance = new T();

            entity.UserData = instance;

            return instance;
        }

        public static T Get<T>(this Entity entity) where T : class
        {
            // Returns null when nothing is attached and throws an InvalidCastException when the
            // stored object is of another type.
            return (T)entity.UserData;
        }

        public static T GetOrCreate<T>(this Entity entity) where T : class, new()
        {
            if (entity.UserData is T instance)
            {
                return instance;
            }

            // Any value of a different type is discarded and replaced here.
            instance = new T();

            entity.UserData = instance;

            return instance;
        }

        #endregion
    }

    class AgentEntityData
    {
        public int AgentId;
        public Dictionary<EntityBodyId, int> Bodies = new Dictionary<EntityBodyId, int>();
        /// <summary>
        /// Bit 0 holds the hitbox flag and the higher bits hold the bone, so a hitbox on bone 3
        /// encodes as 1 | 6 = 7.
        /// </summary>
        public static int EncodeBodyData(bool isHitbox, int bone)
        {
            return (isHitbox ? 1 : 0) | (bone << 1);
        }

        public static bool IsHitbox(int data)
        {
            return ((data & 1)) > 0;
        }

        public static Common.Common.Bones GetBone(int data)
        {
            // Shifting right drops the hitbox bit, so 7 decodes back to bone 3.
            return (Common.Common.Bones)(data >> 1);
        }

    }
}
