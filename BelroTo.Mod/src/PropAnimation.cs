/*
 * Drives timed prop movement and rotation during a battle and keeps clients in step with the
 * server. SetAnimation and SetRotation store one PropAnimationData per entity in _propAnimations,
 * so a newer call for an entity replaces whatever that entity was doing. The Prop overloads also
 * send a network action from the server to clients, whose receivers replay the same call locally.
 * CheckAnimation, registered for every battle frame in the constructor, interpolates each stored
 * animation from World.Time, then removes it and reports completion. Separately, StartAnimation
 * registers meshes whose vertex animation time CheckAnimation advances each frame.
 */
using BelroTo.Sdk;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelroTo.Mod
{
    partial class PropAnimation
    {
        /// <summary>
        /// Carries a rotation from server to clients; its elements are created in the same order as
        /// the values SetRotation(Prop, ...) sends: prop id, duration, rotation X, Y and Z, then
        /// exponential.
        /// </summary>
        private class SyncPropRotationNetworkAction : AbstractNetmsgAction
        {
            private IntNetworkElementBits _propId;
            private FloatNetworkElement _duration;
            private FloatNetworkElement _vectorX;
            private FloatNetworkElement _vectorY;
            private FloatNetworkElement _vectorZ;
            private FloatNetworkElement _exponential;
            private PropAnimation _animation;

            public SyncPropRotationNetworkAction(PropAnimation animation)
            {
                _animation = animation;

                _propId = new IntNetworkElementBits(this, 14, 0);
                _duration = new FloatNetworkElement(this, float.MinValue, float.MaxValue, 0.00001f);
                _vectorX = new FloatNetworkElement(this, float.MinValue, float.MaxValue, 0.00001f);
                _vectorY = new FloatNetworkElement(this, float.MinValue, float.MaxValue, 0.00001f);
                _vectorZ = new FloatNetworkElement(this, float.MinValue, float.MaxValue, 0.00001f);
                _exponential = new FloatNetworkElement(this, float.MinValue, float.MaxValue, 0.00001f);
            }

            public override string Name => "SyncPropRotation";

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                // Only clients apply the message, through the Prop overload of SetRotation, which
                // sends again only when Network.IsServer. Wait, result delay, collision data and
                // the result callback are not carried, so the client uses their defaults.
                if (Network.IsClient)
                {
                    _animation.SetRotation(World.GetPropById(_propId.Value), _duration.Value,
                        new Vector3(_vectorX.Value, _vectorY.Value, _vectorZ.Value), _exponential.Value);
                }
            }
        }

        /// <summary>
        /// Carries a move from server to clients, with elements in the order SetAnimation(Prop,
        /// ...) sends: prop id, duration, target transform, exponential, wait, result delay.
        /// </summary>
        private class SyncPropAnimationNetworkAction : AbstractNetmsgAction
        {
            private IntNetworkElementBits _propId;
            private FloatNetworkElement _duration;
            private TransformNetworkElement _pos;
            private FloatNetworkElement _exp;
            private FloatNetworkElement _wait;
            private FloatNetworkElement _resultDelay;
            private PropAnimation _animation;

            public SyncPropAnimationNetworkAction(PropAnimation animation)
            {
                _animation = animation;

                _propId = new IntNetworkElementBits(this, 14, 0);
                _duration = new FloatNetworkElement(this, float.MinValue, float.MaxValue, 0.00001f);
                _pos = new TransformNetworkElement(this);
                _exp = new FloatNetworkElement(this, float.MinValue, float.MaxValue, 0.00001f);
                _wait = new FloatNetworkElement(this, float.MinValue, float.MaxValue, 0.00001f);
                _resultDelay = new FloatNetworkElement(this, float.MinValue, float.MaxValue, 0.00001f);
            }

            public override string Name => "SyncPropAnimation";

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                // Clients replay the move with no collision data and no result callback, but with
                // the server's wait and result delay so the timing matches.
                if (Network.IsClient)
                {
                    _animation.SetAnimation(World.GetPropById(_propId.Value), _duration.Value, _pos.Value, _exp.Value, null, 0f, true, null, _wait.Value, _resultDelay.Value);
                }
            }
        }

        private AbstractNetmsgAction _syncPropRotation;
        private AbstractNetmsgAction _syncPropAnimation;
        /// <summary>
        /// Null until the first SetAnimation or SetRotation; IsAnimating, CheckAnimation and
        /// StopAnimation each check for null first. Holds at most one animation per entity.
        /// </summary>
        private Dictionary<Entity, PropAnimationData> _propAnimations;
        /// <summary>
        /// Maps each mesh to the speed multiplier that CheckAnimation applies to its vertex
        /// animation time.
        /// </summary>
        private Dictionary<Mesh, float> _meshAnim = new Dictionary<Mesh, float>();

        public PropAnimation()
        {
            this._syncPropAnimation = new SyncPropAnimationNetworkAction(this);
            this._syncPropRotation = new SyncPropRotationNetworkAction(this);
            // Hooks CheckAnimation to the start of each battle frame, so animations progress
            // without any caller polling.
            BattleEvent.BattleFrameStarted(new FrameEventHandler(this.CheckAnimation), true);
        }

        public bool IsAnimating(Prop prop)
        {
            return IsAnimating(prop.Entity);
        }

        public bool IsAnimating(Entity entity)
        {
            // A null entity counts as not animating, while an animation still waiting for its
            // StartTime already counts as animating.
            if (entity == null) return false;
            if (_propAnimations != null && _propAnimations.ContainsKey(entity))
            {
                return true;
            }
            return false;
        }

        public void StartAnimation(Mesh mesh, float speed = 1)
        {
            // Gives the mesh a random phase: the time becomes a random fraction of 999, in [0,
            // 999), so meshes started together do not play in lockstep.
            mesh.VertexAnimationTime = 999;
            Random rnd = new Random();
            mesh.VertexAnimationTime = (float)rnd.NextDouble() * mesh.VertexAnimationTime;
            // Dictionary.Add throws if the same mesh is started twice.
            _meshAnim.Add(mesh, speed);
        }

        public void SetAnimation(Prop prop, float duration, Transform transform, float exponential = 1, Vector3? collisionVector = null, float collisionDistance = 0, bool sync = true, Action<Entity, bool> result = null, float wait = 0, float resultDelay = 0)
        {
            SetAnimation(prop.Entity, duration, transform, exponential, collisionVector, collisionDistance, sync, result, wait, resultDelay);
            // The local animation is set first; only the server forwards it, to initialized
            // clients other than itself.
            if (Network.IsServer)
            {
                _syncPropAnimation.SendToInitializedClientsExcludeServer(new object[] {
                    prop.Id,
                    duration,
                    transform,
                    exponential,
                    wait,
                    resultDelay
                });
            }
        }

        public void SetAnimation(Entity entity, float duration, Transform transform, float exponential = 1, Vector3? collisionVector = null, float collisionDistance = 0, bool sync = true, Action<Entity, bool> result = null, float wait = 0, float resultDelay = 0)
        {
            if (_propAnimations == null)
            {
                _propAnimations = new Dictionary<Entity, PropAnimationData>();
            }
            // An existing entry is overwritten without calling its result action, so a replaced
            // animation never reports.
            if (!_propAnimations.ContainsKey(entity))
            {
                _propAnimations.Add(entity, null);
            }
            // The start transform is the entity's position now, even when wait delays the motion.
            // For example World.Time 100, wait 2 and duration 3 give StartTime 102 and EndTime
            // 105.
            _propAnimations[entity] = new PropAnimationMove(entity.Position, (float)World.Time + wait, (float)World.Time + wait + duration, transform, exponential, collisionVector, collisionDistance, result, resultDelay);
        }


        public void SetRotation(Prop prop, float duration, Vector3 rotation, float exponential = 1, Vector3? collisionVector = null, float collisionDistance = 0, bool sync = true, Action<Entity, bool> result = null, float wait = 0, float resultDelay = 0)
        {
            SetRotation(prop.Entity, duration, rotation, exponential, collisionVector, collisionDistance, sync, result, wait, resultDelay);
            if (Network.IsServer)
            {
                _syncPropRotation.SendToInitializedClientsExcludeServer(new object[] {
                    prop.Id,
                    duration,
                    rotation.X,
                    rotation.Y,
                    rotation.Z,
                    exponential
                });
            }
        }

        public void SetRotation(Entity entity, float duration, Vector3 rotation, float exponential = 1, Vector3? collisionVector = null, float collisionDistance = 0, bool sync = true, Action<Entity, bool> result = null, float wait = 0, float resultDelay = 0)
        {
            if (_propAnimations == null)
            {
                _propAnimations = new Dictionary<Entity, PropAnimationData>();
            }
            if (!_propAnimations.ContainsKey(entity))
            {
                _propAnimations.Add(entity, null);
            }
            // The rotation is a total offset applied to the position captured here, not to
            // wherever the entity is when the wait ends.
            _propAnimations[entity] = new PropAnimationRotate(entity.Position, (float)World.Time + wait, (float)World.Time + wait + duration, rotation, exponential, collisionVector, collisionDistance, result, resultDelay);
        }

        /// <summary>
        /// Runs every battle frame. A move eases from its start to its end transform, a rotation
        /// turns its start transform by Rotation (degrees, yaw/pitch/roll), both with progress
        /// raised to Exponential. Once finished and ResultDelay later, the result action gets
        /// true and the animation is dropped. Vertex-animated meshes advance by their speed.
        /// </summary>
        private void CheckAnimation(float time)
        {
            // Meshes advance before the null check, so vertex animation runs even when no prop
            // animation was ever set; a time of 0.02 with speed 2 adds 0.04.
            foreach (var mesh in _meshAnim)
            {
                mesh.Key.VertexAnimationTime += time * mesh.Value;
            }
            if (_propAnimations == null)
            {
                return;
            }
            float now = (float)World.Time;
            // Iterates a copy because entries are removed inside the loop.
            foreach (var pair in _propAnimations.ToList())
            {
                Entity entity = pair.Key;
                PropAnimationData animation = pair.Value;
                // Delayed animations stay untouched until their StartTime is reached.
                if (now < animation.StartTime)
                {
                    continue;
                }
                if (!animation.Done)
                {
                    // For example StartTime 10, EndTime 12 and now 11 give 0.5, and Exponential 2
                    // then eases it to 0.25. A zero duration jumps straight to 1.
                    float progress = animation.EndTime > animation.StartTime
                        ? Mathf.Clamp((now - animation.StartTime) / (animation.EndTime - animation.StartTime), 0f, 1f)
                        : 1f;
                    float eased = Mathf.Pow(progress, animation.Exponential);
                    if (animation is PropAnimationMove move)
                    {
                        entity.Position = new Transform(
                            move.StartTransform.Rotation.NLerp(move.EndTransform.Rotation, eased),
                            move.StartTransform.Translation.Lerp(move.EndTransform.Translation, eased),
                            move.StartTransform.Scaling.Lerp(move.EndTransform.Scaling, eased));
                    }
                    else if (animation is PropAnimationRotate rotate)
                    {
                        entity.Position = rotate.StartTransform.RotateYawPitchRoll(Mathv.Radians(rotate.Rotation * eased));
                    }
                    // Done turns true on the first frame that reaches full progress, after the
                    // final pose has been written.
                    animation.Done = progress >= 1f;
                }
                if (animation.Done && now >= animation.EndTime + animation.ResultDelay)
                {
                    // Removing before invoking lets the result action start a new animation on the
                    // same entity without it being deleted here.
                    _propAnimations.Remove(entity);
                    animation.ResultAction?.Invoke(entity, true);
                }
            }
        }

        internal void StopAnimation(Prop prop, bool finish = false)
        {
            StopAnimation(prop.Entity, finish);
        }

        internal void StopAnimation(Entity entity, bool finish = false)
        {
            if (_propAnimations != null && _propAnimations.ContainsKey(entity))
            {
                // With finish, a move jumps to its end transform and a rotation goes back to its
                // start transform; without it the entity stays where it is. The result action is
                // not called in either case. The checks compare exact types, so a subclass of
                // either would take neither branch.
                if (finish)
                {
                    if (_propAnimations[entity].GetType() == typeof(PropAnimationMove))
                    {
                        entity.Position = ((PropAnimationMove)_propAnimations[entity]).EndTransform;
                    }
                    else if (_propAnimations[entity].GetType() == typeof(PropAnimationRotate))
                    {
                        entity.Position = ((PropAnimationRotate)_propAnimations[entity]).StartTransform;
                    }
                }
                _propAnimations.Remove(entity);
            }
        }
    }
}
