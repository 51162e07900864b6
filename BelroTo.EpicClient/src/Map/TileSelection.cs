/*
 * Tracks which hex tiles of the epic map are hovered and selected, storing their array indices in
 * two sets and turning them back into tiles through the shared terrain hex map on each read.
 * Selecting or hovering clears the earlier set, records the new index and asks the game's actions
 * object to refresh the GUI. Hovering also rebuilds a field-of-view overlay, made of a per-hex
 * color table and a default tint, but only when a unit stands on the hovered hex. Query methods
 * find entities standing on the selected hex, or on a given one, with an optional filter such as
 * the player's own kingdom.
 */
using BelroTo.Common.HexagonMap;
using BelroTo.Common.Master.Dto.Epic;
using BelroTo.Common.Master.Dto.EpicNew;
using BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.Gui;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using BelroTo.Common.Common.Helpers;
using SystemColor = System.Drawing.Color;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.Map
{
    internal class TileSelection
    {
        /// <summary>
        /// Array indices of hovered tiles; HoverHex keeps at most one.
        /// </summary>
        private HashSet<int> _hoverHex = new HashSet<int>();

        /// <summary>
        /// Array indices of selected tiles; SelectHexes can store many, but SelectedHex reads only
        /// the first one the set enumerates.
        /// </summary>
        private HashSet<int> _selectedHex = new HashSet<int>();

        /// <summary>
        /// Stays 0 when no overlay is shown; becomes 0x08888888 while a unit stands on the hovered
        /// hex.
        /// </summary>
        public uint DefaultColor;

        /// <summary>
        /// Keyed by tile array index; ShowFieldOfView sets 0x00FF00 for each visible tile.
        /// </summary>
        public Dictionary<long, uint> SpecialHexColor = new Dictionary<long, uint>();

        public HashSet<int> LodTiles = new HashSet<int>();

        /// <summary>
        /// -1 until a hex is first centered.
        /// </summary>
        private int _centeredHex = -1;

        public int LodLevel = 2;

        private EpicActions _action => TheEpic.Self.Actions;

        /// <summary>
        /// Builds a new set on each read, so changing the result leaves the stored indices
        /// untouched.
        /// </summary>
        public HashSet<MapGridHex> HoverHexes => new HashSet<MapGridHex>(_hoverHex.Select(x => TheEpic.Self.Grid.TerrainHexMap.Tile(x)));

        public HashSet<MapGridHex> SelectedHexes => new HashSet<MapGridHex>(_selectedHex.Select(x => TheEpic.Self.Grid.TerrainHexMap.Tile(x)));

        public EpicMapGridHex SelectedHex => !_selectedHex.Any() ? null : (EpicMapGridHex)TheEpic.Self.Grid.TerrainHexMap.Tile(_selectedHex.First());

        public EpicMapGridHex HoveredHex => !_hoverHex.Any() ? null : (EpicMapGridHex)TheEpic.Self.Grid.TerrainHexMap.Tile(_hoverHex.First());

        public bool RenderImpassable { get; set; }

        public int CenteredHex
        {
            get => _centeredHex;
            set
            {
                // Setting the same value again skips rebuilding LodTiles.
                if (_centeredHex == value) 
                    return;
                _centeredHex = value;
                // Clearing first drops tiles around the old center; then the new center and every
                // tile within range 1 of it are added by array index.
                LodTiles.Clear();
                ((CubeCoordinates)TheEpic.Self.Grid.TerrainHexMap.Tiles[value].EpicCoords).CoordinatesInRange(1).ToList().ForEach(n=> LodTiles.Add(TheEpic.Self.Grid.TerrainHexMap.Board.ArrayIndex(n)));
            }
        }
        internal void SelectHex(MapGridHex hex)
        {
            // Replaces rather than adds; a null hex clears the selection and still refreshes the
            // GUI.
            _selectedHex.Clear();
            if (hex != null)
                _selectedHex.Add(hex.ArrayId);
            _action.RefreshGui();
        }

        internal void SelectHexes(IEnumerable<MapGridHex> hexes)
        {
            _selectedHex.Clear();
            // Duplicate hexes collapse into one entry because the set holds indices.
            foreach (MapGridHex hex in hexes)
            {
                _selectedHex.Add(hex.ArrayId);
            }
            _action.RefreshGui();
        }

        internal bool HoverHex(MapGridHex hex)
        {
            if (hex != null)
            {
                // Calling again with the hex that is already the only hovered one returns false
                // and skips the refresh and overlay rebuild.
                if (_hoverHex.Contains(hex.ArrayId) && _hoverHex.Count == 1) return false;
            }

            _hoverHex.Clear();
            if (hex != null)
                _hoverHex.Add(hex.ArrayId);
            // Only the TileInfo part of the GUI is refreshed here, unlike selection, which
            // refreshes without an argument.
            _action.RefreshGui(GuiEpicAction.TileInfo);
            ShowFieldOfView(hex);
            return true;
        }

        private void ShowFieldOfView(MapGridHex hex)
        {
            // Resetting before the null check means hovering nothing removes the overlay.
            SpecialHexColor.Clear();
            DefaultColor = 0;
            
            if (hex == null)
                return;

            if (TheEpic.Entities<Common.Master.Dto.EpicNew.IUnitEntity>().Where(x => x.Position == hex.EpicCoords).ToList().Any())
            {
                // Each tile the helper reports as visible from the hovered hex at distance 2 is
                // colored.
                foreach (CubeCoordinates coord in VisibilityHelper.GetVisiblePoints((CubeCoordinates)hex.EpicCoords, 2).ToList())
                {
                    var tile = TheEpic.Self.Grid.TerrainHexMap.GetHexByCoordinate((DiscretePointDto)coord);
                    var hexId = tile.ArrayId;
                    SpecialHexColor[hexId] = 0x00FF00;
                }
                DefaultColor = 0x08888888;
            }
        }

        public bool ContainsUnits(MapGridHex hex = null)
        {
            // Without an argument, the selected hex is checked.
            if (hex == null)
                hex = SelectedHex;

            if (hex == null)
                return false;
            // Only peasants and armies count as units here.
            return TheEpic.Entities<PeasantDto>().Any(x => x.Position == hex.EpicCoords)
                || TheEpic.Entities<ArmyDto>().Any(x => x.Position == hex.EpicCoords);
        }

        public bool ContainsBattle(MapGridHex hex = null)
        {
            if (hex == null)
                hex = SelectedHex;

            if (hex == null)
                return false;
            // Counts only peasants or armies whose BattleId is above 0.
            return TheEpic.Entities<PeasantDto>().Any(x => x.Position == hex.EpicCoords && x.BattleId > 0)
                || TheEpic.Entities<ArmyDto>().Any(x => x.Position == hex.EpicCoords && x.BattleId > 0);
        }

        public IEnumerable<T> Get<T>(Func<T, bool> func = null) where T : class, Common.Master.Dto.EpicNew.IMapEntity
        {
            var hex = SelectedHex;

            if (hex == null)
                return Enumerable.Empty<T>();
            // The hex is captured when Get is called; a null func adds no extra filter.
            return TheEpic.Entities<T>().Where(x => x.Position == hex.EpicCoords && (func == null || func(x)));
        }

        public IEnumerable<T> GetAllied<T>() where T : class, Common.Master.Dto.EpicNew.IMapEntity
        {
            // Allied means KingdomId equals the player's kingdom Id.
            return Get<T>(x => x.KingdomId == TheEpic.Self.Data.MyKingdom.Id);
        }

        public bool Contains<T>(Func<T, bool> func = null) where T : class, Common.Master.Dto.EpicNew.IMapEntity
        {
            var hex = SelectedHex;

            if (hex == null)
                return false;
            return TheEpic.Entities<T>().Any(x => x.Position == hex.EpicCoords && (func == null || func(x)));
        }

        public bool ContainsAllied<T>() where T : class, Common.Master.Dto.EpicNew.IMapEntity
        {
            return Contains<T>(x => x.KingdomId == TheEpic.Self.Data.MyKingdom.Id);
        }

        public bool IsHovered(MapGridHex hex)
        {
            if (hex == null)
                return false;
            if (_hoverHex.Contains(hex.ArrayId))
                return true;
            return false;
        }

        public bool IsSelected(MapGridHex hex)
        {
            if (hex == null)
                return false;
            if (_selectedHex.Contains(hex.ArrayId))
                return true;
            return false;
        }
    }
}
