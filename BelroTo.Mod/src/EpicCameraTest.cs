/*
 * Sets up a test scene in the constructor alone. It loads the epic type tables from the map's
 * resources export and places a tent prop on the ground at a fixed map point. It then aims an RTS
 * building camera at the tent and shows a building screen for it in a full-window GUI with the
 * mouse enabled.
 */
using System.Linq;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Client.GUI.Screens;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Settlement;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.SettingUp;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod {
    using global::BelroTo.Sdk.Internals;
    
    internal class EpicCameraTest
    {
        private readonly EpicTypesClasses Types;
        private GuiManager _gui;
        public RtsCamera BuildingCamera;
        public EpicCameraTest()
        {
            Types = EpicTypesClassesSetup.Load(BelroTo.GetMapPath("world/Data/Grid/resources_export.json"), false);
            EpicTypesClassesSetup.Initiate(Types);

            // First throws if no prop has the machine name "PropTent".
            Entity building = Types.Props.First(x => x.MachineName == "PropTent").RandomModel.CreateEntity();
            building.Scene = World.Scene;
            // The point is dropped to the ground first, then wrapped in a transform aligned to the
            // ground under it.
            building.Position = TransformHelper.GetTransformGroundAlignment(
                new Transform(
                    GeomHelper.ToGround(new Vector3(-1150.1f, 1157.3f, 0)) 
                ), 1f, 1f);

            BuildingCamera = new RtsCamera();
            BuildingCamera.SetBuildingCamera(building.Position, 100f);

            EpicBuildingScreen test = new EpicBuildingScreen(new SettlementDesigner(building));
            test.Dock = DockStyle.Fill;
            test.Visible = true;

            _gui = new GuiManager(World.Window);
            // Button clicks in this GUI play a sound event through the sound system.
            _gui.OnButtonClickedHACK += SoundSystem.PlaySoundEvent;
            _gui.Add(test);
            _gui.MouseEnabled = true;
        }

        public string ContextualString() {
            return "";
        }
    }
}
