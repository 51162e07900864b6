/*
 * Keeps prop visibility up to date a few tiles at a time through a queue of grid tiles drained on
 * each battle frame. Callers enqueue tiles through RequestUpdateForTile or RequestUpdateForTiles.
 * Each frame Update dequeues a first tile and then more tiles under a prop budget and a tile cap.
 * When the queue is empty, RestartUpdateCycle refills it with the tiles around the client's
 * current tile. OnPropSynced is a separate immediate path that shows one synced prop if it lies
 * within its grid's view band.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Client;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid {
    internal class PropsVisibilityUpdater {
        /// <summary>
        /// Holds the tiles waiting for a visibility update, in request order; a tile requested
        /// twice is queued and processed twice.
        /// </summary>
        private readonly Queue<PropGridTile> _tilesToUpdate = new Queue<PropGridTile>();

        private const int MaxPropsSingleFrame = 100;
        private const int MaxTilesUpdatesSingleFrame = 30;

        public PropsVisibilityUpdater() {
            // Update is handed to the battle-frame-started event here, so the queue is worked off
            // frame by frame.
            BattleEvent.BattleFrameStarted(Update, true);
        }

        private void Update(float time) {
            // An empty queue means the last cycle has finished, so this frame only refills the
            // queue and does no updates.
            if (_tilesToUpdate.Count > 0) {
                var tile = _tilesToUpdate.Dequeue();
                // The first tile is always processed, even if it holds more used props than the
                // per-frame budget.
                int propsCount = tile.Props.Count(o => o.IsUsed);
                int tilesCount = 1;
                tile.UpdatePropsVisibility();

                // Further tiles are taken only while the prop budget check passes, and at most
                // MaxTilesUpdatesSingleFrame tiles are processed in total; the rest stay queued
                // for later frames.
                while (_tilesToUpdate.Count > 0) {
                    if (propsCount + _tilesToUpdate.Peek().UsedPropsCount + propsCount < MaxPropsSingleFrame) {
                        tile = _tilesToUpdate.Dequeue();
                        tile.UpdatePropsVisibility();
                        propsCount += tile.UsedPropsCount;
                        tilesCount++;
                        if (tilesCount >= MaxTilesUpdatesSingleFrame) {
                            break;
                        }
                    }
                    else {
                        break;
                    }
                }
            }
            else {
                RestartUpdateCycle();
            }
        }

        private void RestartUpdateCycle() {
            // The first entry of CurrentTiles is used as the center, and the same tile id indexes
            // the Tiles of every prop grid.
            var centerTile = EpicClientController.Self.CurrentTiles[0].TileId;

            foreach (var grid in GridHelper.PropGrids) {
                // Each grid lists the ring distances it checks, and the tiles at exactly each of
                // those distances are queued.
                foreach (var tileVisibilityDistance in grid.TilesToCheckVisibility) {
                    RequestUpdateForTiles(grid.Tiles[centerTile].GetTilesInExactRadius(tileVisibilityDistance));
                }
            }
        }

        public void OnPropSynced(PropGridCellObject prop) {
            var propPosition = prop.GetGlobalPosition().Translation;
            var cameraPosition = Camera.ViewerPosition.Translation;
            var grid = (PropGrid)prop.Position.Grid;

            // Distance is the larger of the X and Y gaps. For example, a prop at (10, 3) with the
            // camera at (4, 7) gives max(6, 4) = 6.
            var distance = Math.Max(Math.Abs(propPosition.X - cameraPosition.X),
                Math.Abs(propPosition.Y - cameraPosition.Y));
            // The prop is shown only if it has no entity yet and lies strictly between the grid's
            // minimum and maximum view distances.
            if (prop.Entity == null && distance > grid.ViewDistanceMin && distance < grid.ViewDistanceMax) {
                prop.ShowPropClient();
            }
        }

        public void RequestUpdateForTiles(IEnumerable<PropGridTile> tiles) {
            foreach (var tile in tiles) {
                _tilesToUpdate.Enqueue(tile);
            }
        }

        public void RequestUpdateForTile(PropGridTile tile) {
            _tilesToUpdate.Enqueue(tile);
        }
    }

}
