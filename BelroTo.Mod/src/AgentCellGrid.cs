/*
 * Keeps a spatial hash of battle agents so that range queries only visit nearby 32-unit grid
 * cells. Each cell in Position is the head of a doubly linked list of AgentCell nodes, with one
 * node per agent id held in AgentCells, and PositionRowCount records how many agents each row
 * holds so empty rows can be skipped. Event handlers registered in Enable create a node on spawn
 * and unlink it on removal. At each frame end they move every agent's node to the cell under its
 * current position. The grid is only sized on the first spawn, from the scene terrain, and
 * AgentsInRange yields nothing until then.
 */
using System.Collections.Generic;
using BelroTo.Sdk;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    internal class AgentCellGrid
    {
        /// <summary>
        /// One node per agent id, reused across removal and respawn; it sits in at most one cell
        /// list at a time.
        /// </summary>
        public class AgentCell
        {
            public Agent Agent;

            public AgentCell PrevPosition;
            public AgentCell NextPosition;

            public AgentCell PrevAngle;
            public AgentCell NextAngle;

            /// <summary>
            /// Index into Position of the cell whose list holds this node, or -1 when it is in
            /// none; its row is XY / _size.X.
            /// </summary>
            public int XY;
        }

        public AgentCell[] Position;
        /// <summary>
        /// Agent count per grid row, kept in step with the lists by AddCellPosition and
        /// RemoveCellPosition.
        /// </summary>
        public int[] PositionRowCount;

        public AgentCell[] Angle;
        /// <summary>
        /// Indexed by agent id; AgentSpawned grows it when an id does not fit.
        /// </summary>
        AgentCell[] AgentCells;

        Vector2Int _offset;

        /// <summary>
        /// Edge length of a grid cell in world units, separate from the terrain's own tile size.
        /// </summary>
        const int _tileSize = 32;

        /// <summary>
        /// Grid dimensions in cells: X columns by Y rows.
        /// </summary>
        Vector2Int _size;

        public AgentCellGrid()
        {
            AgentCells = new AgentCell[1000];

            Enable();
        }

        /// <summary>
        /// Unlinks the agent's node and clears its links, but leaves the node in AgentCells so that
        /// a later spawn with the same id reuses it.
        /// </summary>
        private void AgentRemoved(Agent agent)
        {
            var agentCell = AgentCells[agent.Id];
            if (agentCell == null)
                return;

            RemoveCellPosition(agentCell);
            RemoveCellAngle(agentCell);

            agentCell.Agent = null;
            agentCell.PrevPosition = null;
            agentCell.NextPosition = null;
            agentCell.PrevAngle = null;
            agentCell.NextAngle = null;

            agentCell.Agent = null;
            agentCell.XY = -1;
        }

        /// <summary>
        /// Unlinks the node from its cell list in constant time; when the node is the list head,
        /// the cell's head moves to the next node. The row count is lowered only if the node was in
        /// a cell, so calling this on a node with XY -1 leaves the counts untouched.
        /// </summary>
        private void RemoveCellPosition(AgentCell agentCell)
        {
            if (agentCell.XY != -1)
            {
                int rowIndex = agentCell.XY / _size.X;
                --PositionRowCount[rowIndex];
            }

            if (agentCell.PrevPosition != null)
                agentCell.PrevPosition.NextPosition = agentCell.NextPosition;

            if (agentCell.NextPosition != null)
                agentCell.NextPosition.PrevPosition = agentCell.PrevPosition;

            if (agentCell.XY != -1 && agentCell == Position[agentCell.XY])
                Position[agentCell.XY] = agentCell.NextPosition;

            agentCell.XY = -1;
        }

        private void RemoveCellAngle(AgentCell agentCell)
        {
            if (agentCell.PrevAngle != null)
                agentCell.PrevAngle.NextAngle = agentCell.NextAngle;

            if (agentCell.NextAngle != null)
                agentCell.NextAngle.PrevAngle = agentCell.PrevAngle;
        }

        /// <summary>
        /// Pushes the node onto the front of the cell's list and counts it in its row; the caller
        /// must unlink the node first, or its old links and row count go stale.
        /// </summary>
        private void AddCellPosition(AgentCell agentCell, int index)
        {
            agentCell.XY = index;
            var next = Position[index];

            agentCell.PrevPosition = null;
            agentCell.NextPosition = next;
            if (next != null)
                next.PrevPosition = agentCell;

            Position[index] = agentCell;

            int rowIndex = agentCell.XY / _size.X;
            ++PositionRowCount[rowIndex];
        }

        /// <summary>
        /// The grid is built lazily here because the scene terrain supplies its size. Growth
        /// example: id 1005 with 1000 slots reallocates to 1105 slots and copies the old nodes
        /// over. The node is not placed in a cell here; CheckAgentDistance does that at frame end.
        /// </summary>
        private void AgentSpawned(Agent agent)
        {
            if (Position == null)
                SpawnAgentCellGrids();

            var index = agent.Id;
            if (index >= AgentCells.Length)
            {
                DebugMessage.Error(string.Format("agent id {0} exceeded {1}! not good!", index, AgentCells.Length));
                var oldCells = AgentCells;
                AgentCells = new AgentCell[index + 100];
                oldCells.CopyTo(AgentCells, 0);
            }

            AgentCell agentCell;
            if (AgentCells[index] == null)
            {
                AgentCells[index] = agentCell = new AgentCell();
            }
            else
            {
                agentCell = AgentCells[index];
            }

            agentCell.Agent = agent;
        }

        /// <summary>
        /// Example: 64 terrain tiles of 16 units give 1024 units, so that axis has 1024 / 32 = 32
        /// grid cells; the terrain offset is subtracted from world coordinates before they are
        /// binned.
        /// </summary>
        private void SpawnAgentCellGrids()
        {
            var sceneSize = new Vector2(World.Scene.Terrain.NumTiles.X, World.Scene.Terrain.NumTiles.Y)
                            * World.Scene.Terrain.TileSize;
            _size = new Vector2Int((int) sceneSize.X / _tileSize, (int) sceneSize.Y / _tileSize);
            _offset = new Vector2Int((int) World.Scene.Terrain.Offset.X, (int) World.Scene.Terrain.Offset.Y);

            Position = new AgentCell[_size.X * _size.Y];
            PositionRowCount = new int[_size.Y];
        }

        /// <summary>
        /// Row-major flat index. Example with offset (0,0) and _size.X 10: position (70, 40) gives
        /// row 40/32 = 1 and column 70/32 = 2, so the index is 1*10 + 2 = 12. Any index outside the
        /// array gives -1.
        /// </summary>
        int CoordinatesIndex(Vector2 position)
        {
            int index = ((int) position.Y - _offset.Y) / _tileSize * _size.X + ((int) position.X - _offset.X) / _tileSize;
            if (index < 0 || index >= Position.Length)
                return -1;
            
            return index;
        }

        /// <summary>
        /// True when both points fall in the same grid cell; it is used to tell whether a square
        /// around the origin fits inside one cell.
        /// </summary>
        private bool CoordinatesEqual(float positionAX, float positionAY, float positionBX, float positionBY)
        {
            return ((int) positionAX - _offset.X) / _tileSize == ((int) positionBX - _offset.X) / _tileSize
                   && ((int) positionAY - _offset.Y) / _tileSize == ((int) positionBY - _offset.Y) / _tileSize;
        }

        /// <summary>
        /// Cell coordinates of a position, clamped to the grid bounds, so unlike CoordinatesIndex
        /// it never reports a position as off-grid.
        /// </summary>
        Vector2Int Coordinates(Vector2 position)
        {
            return
                MathHelper.Clamp(
                    new Vector2Int(((int) position.X - _offset.X) / _tileSize, ((int) position.Y - _offset.Y) / _tileSize),
                    Vector2Int.Zero, _size);
        }

        /// <summary>
        /// Registers the spawn, removal and frame-end handlers, and re-creates the id table if
        /// Disable cleared it; Position stays null until the next spawn rebuilds it.
        /// </summary>
        public void Enable()
        {
            if (AgentCells == null)
                AgentCells = new AgentCell[1000];

            BattleEvent.WorldAgentSpawned(AgentSpawned);
            BattleEvent.WorldAgentRemoved(AgentRemoved);

            BattleEvent.BattleFrameEnded(CheckAgentDistance);
        }

        /// <summary>
        /// Unregisters the same handlers and drops all grid data, so AgentsInRange yields nothing
        /// afterwards.
        /// </summary>
        public void Disable()
        {
            BattleEvent.WorldAgentSpawned(AgentSpawned, false);
            BattleEvent.WorldAgentRemoved(AgentRemoved, false);

            BattleEvent.BattleFrameEnded(CheckAgentDistance, false);

            Position = null;
            PositionRowCount = null;
            AgentCells = null;
        }

        /// <summary>
        /// Runs at each frame end and is the only place where nodes are put into cells. For every
        /// world agent it creates a node if none exists, then relinks the node only when its cell
        /// index changed; an agent that moves off the grid is unlinked and left with XY -1.
        /// </summary>
        void CheckAgentDistance(float time)
        {
            foreach (var agent in World.Agents)
            {
                var agentCell = agent.Id < AgentCells.Length ? AgentCells[agent.Id] : null;
                if (agentCell == null)
                {
                    AgentSpawned(agent);
                    agentCell = AgentCells[agent.Id];
                }

                int foundIndex = CoordinatesIndex(agent.Position.Translation.XY);
                if (agentCell.XY != foundIndex)
                {
                    RemoveCellPosition(agentCell);
                    if (foundIndex != -1)
                        AddCellPosition(agentCell, foundIndex);
                    else
                        agentCell.PrevPosition = agentCell.NextPosition = null;
                }
            }
        }

        /// <summary>
        /// Compares a result list with a brute-force pass over all world agents using 2D distance,
        /// and logs each agent where the two disagree.
        /// </summary>
        void VerifyAgents(List<Agent> agents, Vector3 origin, float distance)
        {
            foreach (var agent in World.Agents)
            {
                float agentDist = (origin.XY - agent.Position.Translation.XY).Length();

                bool hasAgent = agents.Contains(agent);
                bool should = agentDist < distance;

                if (hasAgent != should)
                    DebugMessage.List("DIST_ERROR:", origin, agent.Position.Translation, hasAgent, should, agentDist);
            }
        }

        bool CheckOnlyCurrentTile(Vector2Int cellCoord, Vector3 origin, float distance)
        {
            distance /= _tileSize;

            var relative = new Vector2((origin.X - _offset.X) / _tileSize - cellCoord.X,
                (origin.Y - _offset.Y) / _tileSize - cellCoord.Y);

            return relative.X > distance && relative.X < _tileSize - distance && relative.Y > distance
                   && relative.Y < _tileSize - distance;
        }

        /// <summary>
        /// Lazily enumerates agents whose grid cell lies near origin; with exact set, each one is
        /// also checked by squared 3D distance. Without exact, whole cells are returned, so results
        /// may lie beyond distance.
        /// </summary>
        public IEnumerable<Agent> AgentsInRange(Vector3 origin, float distance, bool exact = false)
        {
            if (Position == null)
                yield break;
            
            Vector2Int myPos = Coordinates(origin.XY);

            // The one-cell shortcut only holds when the square from origin minus distance to
            // origin plus distance fits inside a single cell.
            if (distance < _tileSize
                && CoordinatesEqual(origin.X - distance, origin.Y - distance, origin.X + distance, origin.Y + distance))
            {
                // Only checks the current tile
                int agentIndex = CoordinatesIndex(origin.XY);
                if (agentIndex >= 0 && agentIndex < Position.Length)
                {
                    var agentCell = Position[agentIndex];

                    // This walk stops at the first node that has no agent or whose agent is not
                    // Valid.
                    while (agentCell != null
                           && agentCell.Agent != null && agentCell.Agent.Valid)
                    {
                        if (exact)
                        {
                            if ((agentCell.Agent.Position.Translation - origin).LengthSqr() <= distance * distance)
                                yield return agentCell.Agent;
                        }
                        else
                        {
                            yield return agentCell.Agent;
                        }

                        agentCell = agentCell.NextPosition;
                    }
                }

                yield break;
            }
            
            // Example: distance 100 gives 100/32 + 1 = 4 tiles, and checkRadius is then (4+1)^2 =
            // 25 for the circle test below.
            int tilesRadius = ((int)distance / _tileSize) + 1; // radius in tiles
            int checkRadius = (tilesRadius + 1) * (tilesRadius + 1); // little bit bigger radius for safety

            var oMin = new Vector2Int(myPos.X - tilesRadius, myPos.Y - tilesRadius);
            var oMax = new Vector2Int(myPos.X + tilesRadius, myPos.Y + tilesRadius);

            // Clips the lower offsets to the grid. Example: tilesRadius 4 and myPos.X 1 give
            // oMin.X -3, so the lowest x offset is 3 - 4 = -1 and the scan starts at column 0.
            Vector2Int radiusMin =
                new Vector2Int(oMin.X < 0 ? -oMin.X : 0, oMin.Y < 0 ? -oMin.Y : 0) - tilesRadius;

            // Example: _size.X 10, myPos.X 8 and tilesRadius 4 give oMax.X 12, so the highest x
            // offset is (9 - 12) + 4 = 1 and the scan ends at column 9.
            Vector2Int radiusMax =
                new Vector2Int(oMax.X >= _size.X ? (_size.X - 1) - oMax.X : 0,
                    oMax.Y >= _size.Y ? (_size.Y - 1) - oMax.Y : 0)
                + tilesRadius;
            
            // Squared once here so the per-agent test can compare against LengthSqr without a
            // square root.
            if (exact)
                distance *= distance;

            int index;
            for (int yOffset = radiusMin.Y; yOffset <= radiusMax.Y; ++yOffset)
            {
                int yIndex = myPos.Y + yOffset;
                // Rows outside the grid, or rows holding no agents, are skipped without reading
                // their cells.
                if (yIndex < 0 || yIndex >= PositionRowCount.Length || PositionRowCount[yIndex] <= 0)
                    continue;

                index = yIndex * _size.X + myPos.X + radiusMin.X; // the first x index in position grid of this radius circle

                for (int xOffset = radiusMin.X; xOffset <= radiusMax.X; ++xOffset)
                {
                    // The circle test in cell units trims the corners of the square; index still
                    // advances for skipped columns at the bottom of the loop.
                    if (xOffset*xOffset + yOffset*yOffset <= checkRadius)
                    {
                        if (index >= 0 && index < Position.Length)
                        {
                            var agentCell = Position[index];
                            // Unlike the fast path, this walk skips nodes with no agent or an
                            // invalid agent and continues through the rest of the list.
                            if(agentCell != null)
                            do
                            {
                                if (agentCell.Agent != null && agentCell.Agent.Valid)
                                {
                                    if (exact)
                                    {
                                        if ((agentCell.Agent.Position.Translation - origin).LengthSqr() <= distance)
                                            yield return agentCell.Agent;
                                    }
                                    else
                                    {
                                        yield return agentCell.Agent;
                                    }
                                }
                                agentCell = agentCell.NextPosition;
                            } while (agentCell != null);
                        }
                    }

                    ++index;
                }
            }
        }
    }
}
