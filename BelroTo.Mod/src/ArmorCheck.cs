/*
 * Sets a start transform from the camera and, on each battle frame, reads keys to reset that start
 * point or fire an arrow configured from arrow.json. While an arrow is live, the camera follows
 * it, a red on-screen widget shows its distance from the viewer, and a copy of the arrow mesh is
 * dropped at its position each frame. When the arrow touches something, the distance from the
 * impact point to the start is logged. All of this works through the shared _arrow field.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    class ArmorCheck
    {
        public Transform startPos;
        /// <summary>
        /// Most recently fired arrow. Update, FollowArrow and ProjectileOnHit all test it, and each
        /// Space press replaces it.
        /// </summary>
        Entity _arrow;
        GuiObject _HeightDisplay;

        public ArmorCheck()
        {
            startPos = Camera.ViewerPosition;
            Helper.ShowArrowAtPoint("start", startPos, 0u);
            // Registers Update per battle frame. Every key check and shot starts from this
            // registration.
            BattleEvent.BattleFrameStarted(Update, true);
            
            _HeightDisplay = BelroTo.Game.ClientEntity.Gui.Add("X");
            _HeightDisplay.Display();
            _HeightDisplay.widget.TextFont = Assets.Get<Font>("/core/fonts/Consolas");
            _HeightDisplay.TextSize = new Vector2(2,2);
            _HeightDisplay.WidgetSize = new Vector2(2,2);
            _HeightDisplay.WidgetTextHorizontal = TextHorizontalAlignment.Center;
            _HeightDisplay.BackgroundColor = GuiColor.Red.Value;
            _HeightDisplay.UpdateWidget();
        }

        void Update(float time)
        {
            if (Input.KeyClicked(KeyCode.D5))
            {
                startPos = Camera.ViewerPosition;
                Helper.ShowArrowAtPoint("start", startPos, 0u);
            }
            // With a live arrow and RightShift not held, a fresh entity with the arrow mesh is
            // placed at the arrow's current position every frame. This leaves a trail of markers
            // along its path.
            if (_arrow != null && !Input.KeyDown(KeyCode.RightShift))
            {
                var seeArrow = new Entity();
                var model = new Model();
                seeArrow.Scene = World.Scene;
                seeArrow.Position = _arrow.Position;
                seeArrow.AddModelInstance(model, Transform.Identity);
                model.AddLod(new Vector2(0, 100000));
                model.AddPart(0, Assets.Get<Mesh>("/mod/equipment/weapons/ranged/projectiles/arrow/arrow"), Assets.Get<Material>("/core/default"), uint.MaxValue);
                model.EndUpdate();
                seeArrow.EndUpdate();

            }
            else
            {
                // The camera hook is removed only on this branch, when there is no arrow yet or
                // RightShift is held.
                Camera.CustomCamera -= FollowArrow;
            }

            if (Input.KeyClicked(KeyCode.Space))
            {
                var arrow = ShootArrow(startPos);
               
                arrow.TouchFound += ProjectileOnHit;
                _arrow = arrow;
                // A new handler is added on each Space press, even if one from an earlier shot is
                // still attached.
                Camera.CustomCamera += FollowArrow;
            }
        }


        public static Entity ShootArrow(Transform aim) 
        {
            // The file is read again on each shot, so edits to arrow.json take effect without a
            // restart.
            var data = JsonConvert.DeserializeObject<ArrowData>(File.ReadAllText("arrow.json"));
            var bullet = SuperKludge.SpawnProjectile(aim, Assets.Get<Blueprint>(data.Blueprint));
            bullet.SetModelInstanceModel(0, Assets.GetCopy(bullet.GetModelInstanceModel(0)));
            bullet.GetModelInstanceModel(0).SetMaterial(0,0,Assets.Get<Material>("/mod/x-misc/wireframe_ui"));
            DebugMessage.List(bullet.GetCenterOfMass());
            var vec = data.ForceDirection;
            // Only when localForce is set is the direction passed through the aim rotation.
            // Otherwise it is used as given. For example, ForceDirection (0,0,1) with forceMulti
            // 50 becomes (0,0,50).
            if (data.localForce)
                vec = aim.Rotation.Parent( vec);
            vec *= data.forceMulti;
            bullet.SetAngularDamping(data.AngularDamping);
            bullet.SetLinearDamping(data.LinearDamping);
            bullet.SetMaxAngularVelocity(data.MaxAngularVelocity);
            // Mass and inertia come from the JSON, but the center of mass is the spawned body's
            // current one.
            bullet.SetMassProperties(data.Mass, data.Inertia, bullet.GetCenterOfMass());
            bullet.AddForceLocalized(vec, data.LocalPosition, data.impulsive);
            // Torque goes through the aim rotation regardless of localForce.
            var torque = aim.Rotation.Parent(data.Torque);
            bullet.AddTorque(torque, true);
            return bullet;
        }
        private Transform? FollowArrow(Transform arg, float frameTime)
        {
            if (_arrow == null)
            {
                return null;
            }
            // The camera sits 0.1 units behind the arrow along its forward axis.
            var testPos = _arrow.Position.TranslateForward(-0.1f);
            var distance = (Camera.ViewerPosition.Translation - _arrow.Position.Translation).Length();
            _HeightDisplay.WidgetPosition = new Vector2(0.5f,
                TransformHelper.GetRightRotation(_arrow.Position) * 100);
            _HeightDisplay.SetText(distance.ToString());
            DebugMessage.List(distance * 60);
            _HeightDisplay.UpdateWidget();
            // Holding LeftAlt returns null and skips the view change, leaving the normal camera.
            if (!Input.KeyDown(KeyCode.LeftAlt))
            {
                World.View.SetCamera(testPos, 90, 0.01f, 10000);
                    
                return _arrow.Position;
            }
            return null;
        }

        void ProjectileOnHit(EntityTouchItem item1, EntityTouchItem item2, EntityTouchFoundData data)
        {
            // Handlers from earlier shots stay attached but log nothing, because they compare
            // against whichever arrow is current.
            if (_arrow == item1.Entity)
            {
                DebugMessage.List("distance impact to start", (data.Position - startPos.Translation).Length());
            }
        }

        /// <summary>
        /// Deserialized from arrow.json. Newtonsoft matches JSON keys to these property names
        /// without regard to case.
        /// </summary>
        public struct ArrowData
        {
            public bool impulsive { get; set; }

            public Vector3 ForceDirection { get; set; }

            public Vector3 LocalPosition { get; set; }

            public string Blueprint { get; set; }
            public float AngularDamping { get; set; }
            public float LinearDamping { get; set; }
            public float Mass { get; set; }
            public float MaxAngularVelocity { get; set; }
            public bool localForce { get; set; }
            public float forceMulti { get; set; }
            public Vector3 CenterOfMass { get; set; }
            public Vector3 Inertia { get; set; }
            public Vector3 Torque { get; set; }
        }
    }
}
