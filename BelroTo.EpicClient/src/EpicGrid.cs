using System;
using System.Collections.Generic;
using BelroTo.Common.HexagonMap;
using BelroTo.Common.Master.Dto.Epic;
using BelroTo.Common.Master.Dto.EpicNew;
using BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.GameEntities;
using BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.Map;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic
{
    /// <summary>
    /// The hex grid over the map: built from the loaded tiles, it spawns the tiles and then the map
    /// entities, and turns the mouse over the map into hover and click events on hexes.
    /// </summary>
    internal class EpicGrid
    {
        public EpicTerrainHexMap TerrainHexMap;

        public event Action<MapGridHex> HexMouseHoverAction;
        public event Action<MapGridHex> HexMouseClickedLeftAction;
        public event Action<MapGridHex> HexMouseClickedRightAction;

        private EpicPathfinding _pathfinding;
        private MapEntities _mapEntities;
        private MapGridHex _hoveredHex;
        private double _rightPressed;

        public void Initialize()
        {
            TerrainHexMap = new EpicTerrainHexMap(TheEpic.Entities<TileDto>(), TheEpicVariables.HexSize);
            TheEpicVariables.CreateHexagonModel(TerrainHexMap.GetHexagonVertices());
            _pathfinding = new EpicPathfinding(TerrainHexMap);
            BattleEvent.BattleFrameStarted(FinishLoading, true);
        }

        /// <summary>
        /// Map entities need spawned tiles, so they are created once every tile is in place.
        /// </summary>
        private void FinishLoading(float time)
        {
            if (!TerrainHexMap.FinishLoading())
                return;
            BattleEvent.BattleFrameStarted(FinishLoading, false);
            _mapEntities = new MapEntities(TerrainHexMap);
            BattleEvent.BattleFrameStarted(CheckMouse, true);
        }

        /// <summary>
        /// Hover is reported when the hex under the mouse changes. A right click counts only when
        /// released within RightClickMs, since holding the button pans the camera.
        /// </summary>
        private void CheckMouse(float time)
        {
            if (TheEpic.Self.Actions.MouseOverUi)
                return;

            var hex = TerrainHexMap.GetHexByPosition(Helper.GetMouseGroundPosition());
            if (hex != _hoveredHex)
            {
                _hoveredHex = hex;
                HexMouseHoverAction?.Invoke(hex);
            }

            if (Input.KeyClicked(KeyCode.MouseRight))
                _rightPressed = Engine.Time;
            if (hex == null)
                return;

            if (Input.KeyClicked(KeyCode.MouseLeft))
                HexMouseClickedLeftAction?.Invoke(hex);
            if (Input.KeyRaised(KeyCode.MouseRight) && Engine.Time - _rightPressed <= TheEpicVariables.RightClickMs)
                HexMouseClickedRightAction?.Invoke(hex);
        }

        /// <summary>
        /// The path from one point to another, both included; empty when there is none.
        /// </summary>
        public IEnumerable<DiscretePointDto> FindPath(DiscretePointDto from, DiscretePointDto to, int zoneOfControlLayer, bool defaultCost)
        {
            return _pathfinding.PathToPoint(from, to, zoneOfControlLayer, defaultCost);
        }
    }
}
