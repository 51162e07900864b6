/*
 * Radial menu shown while R is held in the wall tool. The constructor takes the wall tool from the
 * client gameplay object and marks it as in the menu. It adds exit, save and reset buttons, plus
 * one button for each mode except the current one. Each button closes the menu. Close hides the
 * menu and clears IsInMenu, which the wall tool checks to decide when to open or close it again.
 */
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Client;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.NetworkInteraction;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Construction.WallTool
{
    class WallToolMenu : GuiPanel
    {
        private static global::BelroTo.Mod.GuiControls.GuiManager GuiManager => global::BelroTo.Mod.BelroTo.Game.GuiManager;
        public const string Name = "WallToolMenu";

        private WallTool _wallTool;

        public WallToolMenu()
        {
            _wallTool = EpicClientGameplay.Gameplay.WallTool;
            _wallTool.IsInMenu = true;

            GuiRadialLayout layout = new GuiRadialLayout(Close);
            
            layout.AddChild(new GuiButton("Exit wall tool", ExitWallTool));
            layout.AddChild(new GuiButton("Save wall", SaveWall));

            if (_wallTool.Mode != WallToolMode.PlacingCorners)
            {
                layout.AddChild(new GuiButton("Start placing corners", StartPlacingCorners));
            }

            if (_wallTool.Mode != WallToolMode.RemovingCorners)
            {
                layout.AddChild(new GuiButton("Start removing corners", StartRemovingCorners));
            }

            if (_wallTool.Mode != WallToolMode.RemovingSegments)
            {
                layout.AddChild(new GuiButton("Start removing segments", StartRemovingSegments));
            }
            
            if (_wallTool.Mode != WallToolMode.PlacingGates)
            {
                layout.AddChild(new GuiButton("Start placing gates", StartPlacingGates));
            }
            
            layout.AddChild(new GuiButton("Reset", Reset));
            
            Layout = layout;
        }

        private void ExitWallTool()
        {
            _wallTool.End();
            Close();
        }
        
        /// <summary>
        /// Sends the settlement id and the whole draft to the server, then ends the session, which
        /// removes the local markers and props.
        /// </summary>
        private void SaveWall()
        {
            EpicNetworkWalls.CreateWall.SendToServer(_wallTool.SettlementId, _wallTool.Draft);
            _wallTool.End();
            Close();
        }

        /// <summary>
        /// Closing before switching means IsInMenu is already false when the new tool starts.
        /// </summary>
        private void StartPlacingCorners()
        {
            Close();
            _wallTool.SwitchModePlacingCorners();
        }

        private void StartRemovingCorners()
        {
            Close();
            _wallTool.SwitchModeRemovingCorners();
        }

        private void StartRemovingSegments()
        {
            Close();
            _wallTool.SwitchModeRemovingSegments();
        }

        private void StartPlacingGates()
        {
            Close();
            _wallTool.SwitchModePlacingGates();
        }
        
        /// <summary>
        /// Only closes the menu; the draft is left as it is.
        /// </summary>
        private void Reset()
        {
            Close();
        }

        public override void Close()
        {
            GuiManager.HideControl(Name);
            _wallTool.IsInMenu = false;
        }
    }
}
