/*
 * Developer demo for construction animations. In demo mode the constructor registers Update on
 * each battle frame. Enter fixes a demo position from a terrain raycast, after which Demo respawns
 * the current model every frame with rising progress and orbits the camera around it. The arrow
 * keys step through models, holding S pauses, and F1 removes the entities in _entities. GetEntity
 * and ShowSingleDemo instead spawn instances directly at a given progress.
 */
using BelroTo.Sdk.Internals;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelroTo.Mod
{
    internal class ConstructionTest
    {
        public ConstructionTest(bool demo = true)
        {
            if (demo)
                BattleEvent.BattleFrameStarted(this.Update, true);
            _entities = new List<Entity>();
        }

        private void ShowSingleDemo(Model model)
        {
            ModelExplosionData data = ModelExplosionData.GetModelExplosionData(model);
            // Lays out about 111 instances in a row along X, 10 units apart, with progress from 0
            // to about 1.1 in steps of 0.01.
            for (float i = 0; i <= 1.1f; i += 0.01f)
            {
                ConstructionOrderInstance instance = new ConstructionOrderInstance(ConstructionOrder.GetOrder(model), data);
                instance.Spawn(new Transform(new Vector3(i*100f*10f, 0, 100f)));
                instance.Progress = i;
            }
        }

        List<Entity> _entities;
        private Entity _entity;

        /// <summary>
        /// Identity means no demo position has been chosen yet. Enter only sets it while it is
        /// still identity, so it is picked once.
        /// </summary>
        Transform pos = Transform.Identity;

        private void Update(float time)
        {
            Demo(time);

            if (InputHandler.KeyClicked(KeyCode.Enter) && pos.Equals(Transform.Identity))
            {
                RaycastHit hit = new RaycastHit();
                World.Scene.Raycast(
                    Camera.ViewerPosition.Translation, Camera.ViewerPosition.Forward*10000,
                    RaycastFlags.NearestOnly, PhysicsHelper.GetQueryFilter(PhysicsObjectFlags.Terrain), out hit);

                // The spawn point is lifted 2 units above the terrain hit.
                pos = new Transform(hit.Position + new Vector3(0, 0, 2));
                DebugMessage.Add(pos.Translation);
            }

            else if (InputHandler.KeyClicked(KeyCode.F1))
            {
                _entities.ForEach(SuperKludge.RemoveEntity);
            }
        }

        /// <summary>
        /// Paths of models with explosion data whose bounding radius is over 2. The list is filled
        /// lazily while no position is set.
        /// </summary>
        private List<string> DemoModel;

        private int _currentModel;
        private float _currentProgress;
        private void Demo(float time)
        {
            if (Input.KeyDown(KeyCode.S))
                return;
            if (Input.KeyClicked(KeyCode.Right))
            {
                this._currentProgress = 0;
                this._currentModel++;
                return; // prevent
            }
            else if (Input.KeyClicked(KeyCode.Left))
            {
                this._currentProgress = 0;
                // The clamp keeps the model index from going below 0.
                this._currentModel = MathHelper.Clamp(this._currentModel - 1, 0, this._currentModel);
                return; // prevent
            }

            if (pos.Equals(Transform.Identity))
            {
                if (this.DemoModel == null)
                    this.DemoModel = ModelExplosionData.Data.Where(x => Assets.Get<Model>(x.Key).BoundingVolume.Radius > 2).Select(x=>x.Key).ToList();

                return; // prevent
            }

            // The previous frame's entity is removed and a new instance is spawned, so each frame
            // shows a fresh entity at the current progress.
            if (_entity != null)
                SuperKludge.RemoveEntity(_entity);
            // Models are walked from the end of the list. For example, 5 models with _currentModel
            // 7 give index 5 - 1 - 2 = 2.
            string modelName = DemoModel[DemoModel.Count - 1 - this._currentModel%DemoModel.Count];
            if (this._currentProgress == 0)
                DebugMessage.Add(Helper.CleanPath(modelName, false), GuiColor.Green);
            float cyclelength = 10;

            Model m = Assets.Get<Model>(modelName);
            ModelExplosionData data = ModelExplosionData.GetModelExplosionData(m);
            ConstructionOrderInstance instance = new ConstructionOrderInstance(ConstructionOrder.GetOrder(m), data);
            this._entity = instance.Spawn(new Transform(this.pos.Translation));

            this._currentProgress += time;
            // Progress runs from 0 to 1 over 10 time units. The extra 2 units past the cycle keep
            // the model shown before the next model starts.
            instance.Progress = this._currentProgress / cyclelength;

            if (this._currentProgress > cyclelength + 2)
            {
                this._currentProgress = 0;
                this._currentModel++;
                return;
            }

            Model movieModel = Assets.Get<Model>(modelName);
            // The camera orbits once over the 12-unit cycle at 1.2 times the bounding radius. It
            // is raised by 70% of the model's top height and looks at the model's centre.
            Transform t = new Transform(MathHelper.RadialPosition(pos.Translation + movieModel.BoundingVolume.Center,
                this._currentProgress / (cyclelength + 2) * 360, movieModel.BoundingVolume.Radius * 1.2f));
            t = t.Translate(new Vector3(0, 0, movieModel.BoundingVolume.Max.Z*0.7f));
            t = t.LookAt(pos.Translation + movieModel.BoundingVolume.Center);
            Camera.CameraOverride = t;

        }

        public Entity GetEntity(Blueprint b, float progress, float time, Transform transform)
        {
            var instance = ConstructionOrder.GetOrderInstance(b);
            // Spawns the blueprint's construction instance at the given transform and applies the
            // progress through the forward path.
            Entity entity = instance.Spawn(transform); instance.Progress = (progress);
            return entity;
        }

        public string ContextualString()
        {
            return "construction";
        }
    }
}
