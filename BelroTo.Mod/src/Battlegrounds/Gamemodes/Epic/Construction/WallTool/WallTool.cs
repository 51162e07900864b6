/*
 * Runs one wall-building session on the client and hosts the active sub-tool. Start builds a new
 * draft or wraps an existing wall in a diff, moves the client into the WallTool state and
 * registers Update for every battle frame. End reverses both and removes every corner marker and
 * wall prop entity. Each frame calls the current tool's UpdateState, then checks the R key for the
 * radial menu, then calls the tool's ProcessInput. The sub-tools share Draft, CornerMarkers and
 * PropEntities through this object, and each Switch method cancels one tool before starting the
 * next.
 */
using System.Collections.Generic;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Client;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.NetworkInteraction;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Construction.WallTool
{
    
    class WallTool
    {
        private static global::BelroTo.Mod.GuiControls.GuiManager GuiManager => global::BelroTo.Mod.BelroTo.Game.GuiManager;
        static public readonly uint NormalCornerColor = GuiColor.Yellow.Value;
        static public readonly uint CursorInCornerColor = GuiColor.Red.Value;
        static public readonly uint CornerSelectedColor = GuiColor.Blue.Value;


        /// <summary>
        /// Set by the constructor, so it refers to the most recently constructed WallTool.
        /// </summary>
        public static WallTool Self;
        public const float DistanceToSelectCorner = 2f;
        public const string CurrentPosMarker = "/mod/props/cross/cross_a";

        public bool IsInMenu;
        
        public WallToolMode Mode;
        public IWallDraft Draft;

        public bool EditMode { get; set; }
        public WallDiff Diff { get; set; }


        public long SettlementId;

        /// <summary>
        /// Circle markers keyed by the corner index that Draft.AddCorner returned; removing a
        /// corner must also remove its entry here.
        /// </summary>
        public Dictionary<int, Entity> CornerMarkers = new Dictionary<int, Entity>();
        /// <summary>
        /// One list of prop entities per segment, indexed by segment id as SetColor and the
        /// sub-tools read it. Lists are appended in the order segments are added.
        /// </summary>
        public List<List<Entity>> PropEntities = new List<List<Entity>>();

        private WallToolMenu _menu;

        private WallToolPlacingCorners _placingCorners;
        private WallToolPlacingGates _placingGates;
        private WallToolRemovingCorners _removingCorners;
        private WallToolRemovingSegments _removingSegments;
        private WallToolNone _emptyTool;
        private AbstractWallTool _currentTool;
        
        public WallTool()
        {
            Self = this;
            _placingGates = new WallToolPlacingGates(this);
            _placingCorners = new WallToolPlacingCorners(this);
            _removingCorners = new WallToolRemovingCorners(this);
            _removingSegments = new WallToolRemovingSegments(this);
            _emptyTool = new WallToolNone(this);
        }

        public void Start(WallDraft existing = null)
        {
            IsInMenu = false;
            if (existing == null)
            {
                Draft = new WallDraft();
                EditMode = false;
                Diff = null;
            }
            else
            {
                // Editing goes through a WallDiff built from the existing wall, and that diff is
                // also the draft the sub-tools edit.
                Diff = new WallDiff(existing);
                Draft = Diff;
                EditMode = true;
            }
            EpicClientController.Self.CurrentState = EpicClientController.EpicClientState.WallTool;
            // Registers Update for each battle frame; End unregisters it with the same call and
            // false.
            BattleEvent.BattleFrameStarted(Update, true);
            Mode = WallToolMode.None;
            // Pointing at the no-op tool first means the switch below cancels nothing left over
            // from an earlier session before corner placement starts.
            _currentTool = _emptyTool;
            SwitchModePlacingCorners();
        }

        void Update(float time)
        {
            // This guard stops the tool from running once the client has left this state.
            if (EpicClientController.Self.CurrentState != EpicClientController.EpicClientState.WallTool)
            {
                return;
            }

            // State comes before input: the corner-placing tool works out in UpdateState whether a
            // corner may be set, and its ProcessInput reads that result in the same frame.
            _currentTool.UpdateState();
            ProcessInput();
            _currentTool.ProcessInput();
        }

        private void ProcessInput()
        {
            // Holding R opens the radial menu. A new WallToolMenu is built, and its constructor
            // sets IsInMenu, so this branch does not run again while the menu stays open.
            if (!IsInMenu && InputHandler.KeyDown(KeyCode.R, false))
            {
                global::BelroTo.Sdk.Internals.Game.Message("Show menu");
                _menu = new WallToolMenu();
                GuiManager.AddControl(WallToolMenu.Name, _menu);
                GuiManager.ShowControl(WallToolMenu.Name);
            }
            // Releasing R while the menu is open closes it, which also clears IsInMenu.
            if (IsInMenu && !Input.KeyDown(KeyCode.R))
            {
                global::BelroTo.Sdk.Internals.Game.Message("Hide menu");
                _menu.Close();
            }
        }

        public void End()
        {
            BattleEvent.BattleFrameStarted(Update, false);
            EpicClientController.Self.CurrentState = EpicClientController.EpicClientState.Spawned;
            
            // Each inner list holds the props of one segment.
            foreach (var corner in PropEntities)
            {
                foreach (var wallPart in corner)
                {
                    SuperKludge.RemoveEntity(wallPart);
                }
            }
            foreach (var marker in CornerMarkers.Values)
            {
                SuperKludge.RemoveEntity(marker);
            }
            CornerMarkers.Clear();
            PropEntities.Clear();
        }
        
        public void SwitchModePlacingCorners()
        {
            // Cancelling first lets the outgoing tool undo its own previews or highlights before
            // the new tool starts.
            _currentTool.Cancel();
            Mode = WallToolMode.PlacingCorners;
            _currentTool = _placingCorners;
            _currentTool.Start();
        }
        
        public void SwitchModeRemovingCorners()
        {
            _currentTool.Cancel();
            Mode = WallToolMode.RemovingCorners;
            _currentTool = _removingCorners;
            _currentTool.Start();
        }

        public void SwitchModePlacingGates()
        {
            _currentTool.Cancel();
            Mode = WallToolMode.PlacingGates;
            _currentTool = _placingGates;
            _currentTool.Start();
        }
        
        public void SwitchModeRemovingSegments()
        {
            _currentTool.Cancel();
            Mode = WallToolMode.RemovingSegments;
            _currentTool = _removingSegments;
            _currentTool.Start();
        }

        /// <summary>
        /// Tints every prop of one segment; segmentId must be a valid index into PropEntities.
        /// </summary>
        public void SetColor(int segmentId, uint color)
        {
            foreach (var entity in PropEntities[segmentId])
            {
                Helper.SetColor(entity, color);
            }
        }
      
    }
}
