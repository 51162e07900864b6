/*
 * Drives a staged build-up or tear-down animation of a model placed in the world. A
 * ConstructionOrder supplies the model, the sorted progress timestamps and a per-stage index array
 * for each face group. Spawn creates the entity and hooks its Rendered event. SetTime and
 * IncreaseTime turn elapsed time into a 0..1 progress, which picks the stage array (_indicesIndex)
 * that the render callback draws. Reverse instances walk the stages backwards and take the entity
 * out of the scene once done. Spawn must run before time is advanced, because the finishing
 * branches read _entity.
 */
using System;
using System.Linq;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    /// <summary>
    /// Represents the physical instance that exists in the game world
    /// </summary>
    public class ConstructionOrderInstance
    {
        private ConstructionOrder _order;
        private float _progress;
        private Entity _entity;
        private bool _reverse;
        /// <summary>
        /// Shared across all instances and incremented once in the main constructor for each
        /// instance built.
        /// </summary>
        private static int constrnr;

        protected internal Model _model
        {
            get { return _order._model; }
        }

        /// <summary>
        /// Ascending progress thresholds shared with the order. Array.BinarySearch in both progress
        /// methods relies on them being sorted.
        /// </summary>
        public float[] _explodedMeshTimestamp
        {
            get { return this._order._explodedMeshTimestamp; }
        }

        /// <summary>
        /// Index of the stage applied last. It works as a cache, so progress values that stay
        /// inside the same stage return early without a binary search.
        /// </summary>
        private int _lastConstructedModels = 0;
        public float Progress
        {
            get { return this._progress; }
            // The setter skips SetTime and _reverse and goes straight to the forward path. The
            // stored value changes there only while _progress is still below 1.
            set { AddMeshesByProgress(value); }
        }

        public Entity  Entity
        {
            get { return this._entity; }
        }

        public float ElapsedTime = 0;
        /// <summary>
        /// Full duration in time units, where progress = ElapsedTime / TimeSpanToCompletion. A
        /// value of 0 marks the looping vertex-animation mode set in AddMeshesByProgress.
        /// </summary>
        public float TimeSpanToCompletion = 0;

        public ConstructionOrderInstance(ConstructionOrder order, ModelExplosionData data)
        {
            constrnr++;

            this._order = order;
            this._progress = 0;
            this._lastConstructedModels = 0;
            this.ElapsedTime = 0;
            // Duration grows with the diagonal of the model's bounding box. For example, a box
            // from (0,0,0) to (3,4,0) has a diagonal of 5, giving 35 time units.
            this.TimeSpanToCompletion = (this._model.BoundingVolume.Max - this._model.BoundingVolume.Min).Length()*7f;
            // This one gatehouse model takes its duration from a wall model's bounds instead of
            // its own.
            if (this._model.Path == "/mod/buildings/fortifications/stronghold_gatehouse/stronghold_gatehouse")
            {
                BoundingVolume wallbox =
                    Assets.Get<Model>("/mod/buildings/fortifications/OLD_walls/new_wall_thick").BoundingVolume;
                TimeSpanToCompletion = (wallbox.Max - wallbox.Min).Length()*7f;
            }
		else if (this._model.Path.StartsWith("/mod/icon"))
		{
			// Icon models get a fixed short duration of 2.
			this.TimeSpanToCompletion = 2;
		}
        }

        /// <summary>
        /// No entity is spawned here, so Spawn must be called before time is advanced.
        /// </summary>
        public ConstructionOrderInstance(Blueprint blueprint)
            : this(ConstructionOrder.GetOrder(blueprint), ModelExplosionData.GetModelExplosionData(blueprint.GetModel(0)))
        {
        }

        public ConstructionOrderInstance(Blueprint blueprint, Transform pos, bool reverse = false)
            : this(
                ConstructionOrder.GetOrder(blueprint), ModelExplosionData.GetModelExplosionData(blueprint.GetModel(0)))
        {
            // _reverse has to be set before Spawn, because Spawn picks the starting stage and
            // rendering mode from it.
            _reverse = reverse;

            Spawn(pos);
        }

        public bool IncreaseTime(float timeIncrease)
        {
            return SetTime(ElapsedTime + timeIncrease);
        }

        /// <summary>
        /// Returns true when the progress method reports that the animation has finished, and false
        /// otherwise.
        /// </summary>
        public bool SetTime(float timeAbsolute)
        {
            // Time only moves forward. An equal or earlier value changes nothing and returns
            // false.
            if(timeAbsolute <= ElapsedTime) return false;
            ElapsedTime = timeAbsolute;

            // A negative start time delays the animation: ElapsedTime is stored, but no progress
            // is applied until it passes zero.
            if (ElapsedTime < 0) return false; // not yet started

            // Example: ElapsedTime 14 with a duration of 35 gives progress 0.4. Progress may go
            // past 1, and completion is handled on the next call, once the stored _progress is at
            // least 1.
            float construcionProgress = ElapsedTime/TimeSpanToCompletion;
            return _reverse ? RemoveMeshesByProgress(construcionProgress) : AddMeshesByProgress(construcionProgress);
        }

        private bool AddMeshesByProgress(float progress)
        {
            // The finish is seen on the call after progress first reaches 1, because _progress is
            // only stored further down.
            if (this._progress >= 1) // already done
            {
                // A duration of zero, or a model path containing "flag", leads to the looping
                // vertex-animation branch instead of completing.
                if (TimeSpanToCompletion == 0 || _model.Path.Contains("flag"))
                {
                    // Once in zero-duration mode, each later call only advances the vertex
                    // animation and never reports completion.
                    if (TimeSpanToCompletion == 0)
                    {
                        HackVertexAnim(_entity.GetModelInstanceModel(0).GetMesh(0, 0), ElapsedTime);
                        return false;
                    }

                    // needed to create a copy of the mesh because we tweak it to fake vertex animation.
                    _entity.CustomRendering = false;
                    var copyModel = Assets.GetCopy<Model>(_entity.GetModelInstanceModel(0));
                    copyModel.SetMesh(0, 0, Assets.GetCopy(_model.GetMesh(0, 0)));
                    _entity.RemoveModelInstance(0);
                    _entity.AddModelInstance(copyModel, Transform.Identity);
                    DebugMessage.Add("creating copy");

                    // Setting the duration to zero sends later calls into the vertex-animation
                    // branch above.
                    TimeSpanToCompletion = 0;

                    MovieTool.This.AddConstructionCheck(_entity.Position);

                    return false;
                }
                // Other models finish here. Custom rendering is switched off so the entity draws
                // its whole model, and true reports completion.
                MovieTool.This.AddConstructionCheck(_entity.Position, _model);

                _entity.CustomRendering = false;
                return true;
            }

            _progress = progress;
            // Fast path: if progress still lies between the current stage's timestamp and the next
            // one, the stage is unchanged.
            if (_lastConstructedModels < _explodedMeshTimestamp.Length - 2
                && ( _explodedMeshTimestamp[_lastConstructedModels] <= progress
                && _explodedMeshTimestamp[_lastConstructedModels + 1] > progress))
                return false;

            // BinarySearch returns the complement of the insertion point when there is no exact
            // match, so ~index - 1 gives the last timestamp not above progress. Example:
            // timestamps [0, 0.3, 0.6] with progress 0.45 return ~2, which gives stage 1.
            int currentProgressIndex = Array.BinarySearch(_explodedMeshTimestamp, progress);
            if (currentProgressIndex < 0)
                currentProgressIndex = ~currentProgressIndex - 1;
            // Progress below the first timestamp gives -1 and leaves the current stage in place.
            if (currentProgressIndex < 0)
                return false;

            // The order's array for this stage replaces what the render callback draws.
            _indicesIndex = _order.GetProgressIndex(currentProgressIndex);
            _lastConstructedModels = currentProgressIndex;

            return false;
        }

        /// <summary>
        /// Sets the mesh's vertex animation time to ten times the elapsed time. If the mesh reads
        /// back a different value, the time is set to the fractional part of t divided by the
        /// read-back, times the read-back, rounded. Example: t 25 with a read-back of 10 gives (2.5
        /// - 2) * 10 = 5.
        /// </summary>
        private void HackVertexAnim(Mesh m, float time)
        {
            var t = time*10;
            m.VertexAnimationTime = t;
            if (m.VertexAnimationTime == t)
                return;

            m.VertexAnimationTime = Mathf.Round((t/m.VertexAnimationTime - (int) (t/m.VertexAnimationTime))*m.VertexAnimationTime);
        }

        /// <summary>
        /// Reverse counterpart of AddMeshesByProgress. Progress is mirrored so the stages are
        /// walked from the last timestamp down, and when finished the entity is removed from the
        /// scene.
        /// </summary>
        private bool RemoveMeshesByProgress(float progress)
        {
            if (this._progress >= 1) // already done
            {
                MovieTool.This.AddConstructionCheck(_entity.Position);

                _entity.Scene = null;
                _entity.CustomRendering = false;
                return true;
            }
            if (_progress < 0)
                return false; // Not yet started

            this._progress = progress;

            // Example: progress 0.25 looks up the stage at timestamp position 0.75.
            progress = 1 - progress;

            if (_lastConstructedModels < _explodedMeshTimestamp.Length - 1
                && (_explodedMeshTimestamp[_lastConstructedModels] <= progress
                && _explodedMeshTimestamp[_lastConstructedModels + 1] > progress))
                return false;

            int currentProgressIndex = Array.BinarySearch(_explodedMeshTimestamp, progress);
            if (currentProgressIndex < 0)
                currentProgressIndex = ~currentProgressIndex - 1;
            if (currentProgressIndex < 0)
                return false;

            // Spawn leaves custom rendering off for reverse instances so the full model shows at
            // first. It is switched on at the first stage change.
            if (!_entity.CustomRendering)
                _entity.CustomRendering = true;
            _indicesIndex = _order.GetProgressIndex(currentProgressIndex);
            _lastConstructedModels = currentProgressIndex;
            return false;
        }

        /// <summary>
        /// Value passed to the renderer for each face group. Groups with a value of 0 or less are
        /// skipped. It must be at least as long as the order's face group list.
        /// </summary>
        private int[] _indicesIndex;

        /// <summary>
        /// Creates the entity at t with the model returned by PropChunker.ColorModels for that
        /// position. If a blueprint exists at the model path, its model transform is applied, and
        /// the render callback is then subscribed.
        /// </summary>
        public Entity Spawn(Transform t)
        {
            this._entity = new Entity();
            this._entity.Scene = World.Scene;
            this._entity.Position = t;
            this._entity.AddModelInstance(PropChunker.ColorModels(_order._model, _entity.Position.Translation), Transform.Identity);
            Blueprint bp = Assets.TryGet<Blueprint>(this._order._model.Path);
            if (bp != null)
            {
                this._entity.SetModelInstanceTransform(0, bp.GetModelTransform(0));
            }
            this._entity.Rendered += this._entity_Rendered;

            // Reverse starts at the last stage with custom rendering off. _lastConstructedModels
            // is set past the end so the first lookup is not short-circuited.
            if (this._reverse) {
                this._entity.CustomRendering = false;
                _indicesIndex = _order.GetProgressIndex(this._explodedMeshTimestamp.Length - 1);
                _lastConstructedModels = _explodedMeshTimestamp.Length;
            }
            else
            {
                // Forward starts with an all-zero array of stage 0's length, so no face group is
                // drawn until the first stage is applied.
                _indicesIndex = _order.GetProgressIndex(0);
                if (_indicesIndex != null)
                    _indicesIndex = Enumerable.Repeat(0, _indicesIndex.Length).ToArray();
                this._entity.CustomRendering = true;
            }
            // Commits the position and model transform changes made above.
            this._entity.EndUpdate(EntityUpdateFlags.Transform);

            return this._entity;
        }

        /// <summary>
        /// Draws each face group whose stage value is positive, placed at the entity position
        /// combined with the model instance transform. The stage value goes to the renderer as a
        /// Vector4.
        /// </summary>
        void _entity_Rendered(Entity entity, View view)
        {
            for (int i = 0; i < this._order._faceIndicesConstruction.Length; i++)
            {
                var basicFace = this._order._faceIndicesConstruction[i];
                if (this._indicesIndex == null || this._indicesIndex[i] <= 0)
                    continue;

                view.Render(basicFace.Item1, basicFace.Item2, entity.Position.Parent(entity.GetModelInstanceTransform(0)), UInt32.MaxValue, null, (Vector4)this._indicesIndex[i], 0);
            }
        }

        /// <summary>
        /// Detaches the entity from the scene and removes its model instance.
        /// </summary>
        public void Remove()
        {
            this._entity.Scene = null;
            this._entity.RemoveModelInstance(0);
        }
    }
}
