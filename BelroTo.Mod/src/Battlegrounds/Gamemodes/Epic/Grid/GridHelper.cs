/*
 * Builds and holds the process-wide grids. On both sides this means five prop grids with their own
 * view distances, the bot grid and the ownership grid. Yield and active-agent grids are created
 * and prop data is loaded only on the server, while clients draw tile lines instead. Initialize
 * must run before the other members and before GridTransform is used, since they all index these
 * static lists. Also maps world positions to 100-unit tile coordinates.
 */
using BelroTo.Common;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;
using BelroTo.Sdk.Internals;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid
{
    static class GridHelper
    {
        public const float SubscribeTileDifference = 20;
        public const int BitsMaxTiles = 15;
        public const int PropGridMaxBitsVersion = 32;
        public const int BitsTileMaxCoordinate = 8;

        public static List<AbstractGrid> Grids;
        public static List<PropGrid> PropGrids;
        public static YieldGrid YieldGrid;
        public static ActiveAgentGrid ActiveAgentGrid;
        public static BotGrid BotGrid;
        public static OwnershipGrid OwnershipGrid;

        public static void Initialize(bool client)
        {
            Grids = new List<AbstractGrid>()
            {
                new PropGrid("bigProps",    0, 12, 10, 8, 1){
                    ViewDistanceMin = 0,
                    ViewDistanceMax = 450,
                },
                new PropGrid("smallProps",  1, 16, 10, 8, 1){
                    ViewDistanceMin = 0,
                    ViewDistanceMax = 300,
                },
                new PropGrid("buildings",   2, 10, 16, 16,1){
                    ViewDistanceMin = 0,
                    ViewDistanceMax = 450,
                },
                new PropGrid("forest",      3, 5,  8,  0, 1){
                    ViewDistanceMin = 200,
                    ViewDistanceMax = 2500,
                    NetworkDistance = 3,
                },
                new PropGrid("items",       4, 10,  16, 5, 1){
                    ViewDistanceMin = 0,
                    ViewDistanceMax = 150,
                    NetworkDistance = 2,
                },
            };
            PropGrids = Grids.OfType<PropGrid>().ToList();
            // Every prop grid is initialized here on both sides, before the server-only LoadGrid
            // below.
            PropGrids.ForEach(grid => grid.Init());

            // Id 5 equals BotGrid's index in Grids after the five prop grids; GridTransform looks
            // grids up with Grids[GridId], so the id and the index must stay equal.
            BotGrid = new BotGrid(5);
            Grids.Add(BotGrid);

            OwnershipGrid = new OwnershipGrid();
            Grids.Add(OwnershipGrid);

            // On a client, YieldGrid and ActiveAgentGrid stay null, so GetActiveCharacters and
            // YieldGrid.GetYieldsInRadius work only on the server.
            if (!client)
            {
                YieldGrid = new YieldGrid();
                Grids.Add(YieldGrid);

                ActiveAgentGrid = new ActiveAgentGrid();
                Grids.Add(ActiveAgentGrid);

                PropGrids.ForEach(grid => grid.LoadGrid());
            }
            else
            {
                CreateDebugGrid();
            }
        }

        public static GridCoordinate GetCoordinates(Transform transform)
        {
            return GetCoordinates(transform.Translation);
        }
        public static GridCoordinate GetCoordinates(Vector3 origin)
        {
            // Uses Floor instead of a plain cast so that negative positions fall into the tile
            // below: X 250 gives 2, X -1 gives -1 rather than 0.
            return new GridCoordinate((short)(Math.Floor(origin.X / 100f)), (short)(Math.Floor(origin.Y / 100f)));
        }

        public static IEnumerable<EpicCharacter> GetActiveCharacters(this AbstractGridTile tile)
        {
            // Looks up the tile with the same TileId in ActiveAgentGrid, so it relies on tile ids
            // lining up across grids.
            return ActiveAgentGrid.Tiles[tile.TileId].Elements;
        }

        public static PropGridCellObject GetProp(this GridTileIdDto dto)
        {
            return PropGrids[dto.GridId].Tiles[dto.TileId].GetProp(dto.LocalId);
        }

        
        public static void CreateDebugGrid()
        {
            float offset = 1;
            // Starting at MinCorner.X + 100, each step draws a 2-unit-wide yellow strip along Y at
            // x. It also draws a blue strip along X at y = x, both inset 1 unit from the map
            // edges.
            for(float x = MapHelper.MinCorner.X + 100f; x < MapHelper.MaxCorner.X; x += 100f)
            {
                MarkersHelper.CreateLandMarker(new[] { new Vector3(x - offset, MapHelper.MinCorner.Y + offset, 0), new Vector3(x - offset, MapHelper.MaxCorner.Y - offset, 0), new Vector3(x + offset, MapHelper.MaxCorner.Y - offset, 0), new Vector3(x + offset, MapHelper.MinCorner.Y + offset, 0) }, GuiColor.Yellow.Value);
                MarkersHelper.CreateLandMarker(new[] { new Vector3(MapHelper.MinCorner.X + offset, x + offset, 0), new Vector3(MapHelper.MaxCorner.X - offset, x + offset, 0), new Vector3(MapHelper.MaxCorner.X - offset, x - offset, 0), new Vector3(MapHelper.MinCorner.X + offset, x - offset, 0) }, GuiColor.Blue.Value);

                Game.Message("Grid marker created for " + x);
            }
        }
    }
}
