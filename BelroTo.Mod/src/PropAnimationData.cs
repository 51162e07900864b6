/*
 * Plain data records that CheckAnimation reads each frame to pose a prop. The base class holds the
 * timing, easing exponent, result callback and result delay shared by both kinds.
 * PropAnimationMove adds the target transform to blend toward, and PropAnimationRotate adds a
 * rotation offset applied to the start transform.
 */
using BelroTo.Sdk.Internals;
using System;
using System.Collections.Generic;

namespace BelroTo.Mod
{
    class PropAnimationData
    {
        public Transform StartTransform;
        /// <summary>
        /// Both times are absolute World.Time values already shifted by any wait.
        /// </summary>
        public float StartTime;
        public float EndTime;
        public float Exponential;
        public Vector3? CollisionVector;
        public float CollisionDistance;
        public Action<Entity, bool> ResultAction;
        public float ResultDelay;
        /// <summary>
        /// Neither constructor sets this, so it stays null.
        /// </summary>
        public List<Prop> CheckProp;
        /// <summary>
        /// False on construction; CheckAnimation sets it once progress reaches 1, and the entry is
        /// removed only after that.
        /// </summary>
        public bool Done;
    }

    class PropAnimationMove : PropAnimationData
    {
        public Transform EndTransform;

        public PropAnimationMove(Transform startTransform, float startTime, float endTime, Transform endTransform, float exponential, Vector3? collisionVector = null, float collisionDistance = 0, Action<Entity, bool> result = null, float resultDelay = 0)
        {
            StartTransform = startTransform;
            EndTransform = endTransform;
            StartTime = startTime;
            EndTime = endTime;
            Exponential = exponential;
            CollisionVector = collisionVector;
            CollisionDistance = collisionDistance;
            ResultAction = result;
            ResultDelay = resultDelay;
        }
    }

    class PropAnimationRotate : PropAnimationData
    {
        public Vector3 Rotation;

        public PropAnimationRotate(Transform startTransform, float startTime, float endTime, Vector3 rotation, float exponential, Vector3? collisionVector = null, float collisionDistance = 0, Action<Entity, bool> result = null, float resultDelay = 0)
        {
            StartTransform = startTransform;
            Rotation = rotation;
            StartTime = startTime;
            EndTime = endTime;
            Exponential = exponential;
            CollisionVector = collisionVector;
            CollisionDistance = collisionDistance;
            ResultAction = result;
            ResultDelay = resultDelay;
        }
    }
}
