/*
 * Helpers for the hex campaign map that draw planned movement paths, mark hexes where a castle may
 * be placed, test entity ownership and spawn a preview fighter. A movement path starts in the
 * order-based CreatePath. It walks the order's hexes, spends speed points per step and picks a
 * color for each turn. It then hands off to the list-based CreatePath, which adds midpoints,
 * optionally jitters interior points and builds the line marker. Both CreatePath overloads and the
 * castle search read the grid, kingdom and player data held in TheEpic.Self.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Common.Common.Helpers;
using BelroTo.Common.HexagonMap;
using BelroTo.Common.Master.Dto.Epic;
using BelroTo.Common.Master.Dto.EpicNew;
using BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.GameEntities;
using BelroTo.Sdk.Internals;
#pragma warning disable 1591

namespace BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.Map
{
    public static class EpicMapHelper
    {
        /// <summary>
        /// Turns map points into a line marker with the unit path material, or returns null for
        /// fewer than two points or when no marker is created. The inserts below change the
        /// caller's positions and colors lists in place, so the caller sees the added midpoints and
        /// colors afterwards.
        /// </summary>
        public static Entity CreatePath(List<Vector2> positions, List<uint> colors = null, int seed = 0)
        {
            if (positions.Count < 2)
            {
                return null;
            }

            if (colors != null)
            {
                if (colors.Any())
                {
                    // Repeating the first color gives the midpoint inserted at index 1 the same
                    // color as the start point.
                    colors.Insert(1, colors[0]);
                }

                // One more color, a copy of the last, is appended when the count now equals the
                // original position count; e.g. 3 positions with 2 colors become 3 after the
                // insert above, then 4.
                if (colors.Count == positions.Count)
                {
                    colors.Add(colors.Last());
                }
            }

            // main line segments logic
            // put mid-points for each main segment
            if (positions.Count > 2)
            {
                // With more than two points a midpoint goes before the last point, e.g. [A,B,C]
                // becomes [A,B,(B+C)/2,C]; the insert below then gives [A,(A+B)/2,B,(B+C)/2,C],
                // while two points only get the start midpoint.
                positions.Insert(positions.Count - 1, (positions[positions.Count - 1] + positions[positions.Count - 2]) * .5f);
            }

            // put mid-points for end-points
            positions.Insert(1, (positions[0] + positions[1]) * .5f);
            Vector2[] points = positions.ToArray();
            if (seed != 0)
            {
                // The seeds are the squared start coordinates shifted by seed; positions[0] is
                // untouched by the inserts, so they depend only on the start point and seed.
                Random2 rnd = new Random2(MathHelper.Pow((int) positions[0].X + seed, 2u), MathHelper.Pow((int) positions[0].Y + seed, 2u));

                // The first and last points are skipped, so only interior points are shifted and
                // the path keeps its ends.
                for (int i = 1; i < points.Length - 1; i++)
                {
                    points[i] += rnd.NextVector2(-rnd.NextFloat(0f, TheEpicVariables.RandomLineOffset), rnd.NextFloat(0f, TheEpicVariables.RandomLineOffset));
                }
            }

            // Without colors, every point gets uint.MaxValue.
            if (colors == null)
            {
                colors = Enumerable.Repeat(uint.MaxValue, points.Length).ToList();
            }

            var path = MarkersHelper.CreateLineMarker(points, colors.ToArray(),
                0, 10f, 0f, true,
                TheEpicVariables.TileLods[0] / 2f);

            if (path == null)
            {
                return null;
            }

            path.GetModelInstanceModel().SetMaterial(0, 0, AssetsHelper.Material("/mod/icons/Map/unitPath"));

            return path;
        }

        /// <summary>
        /// Builds a path preview for a movement order. It keeps the order's hexes from
        /// startPosition on, tracks speed points turn by turn and colors each hex by the turn it is
        /// reached in. It then passes the positions and colors to the list-based CreatePath.
        /// </summary>
        internal static Entity CreatePath(DiscretePointDto startPosition, MovementOrderDto movementOrder, int seed,
            int speedPoints, int speedPointsPerTurn, int zoneOfControlLayer, bool peasantsOnly, ArmyOrder armyOrder = ArmyOrder.Default,
            PeasantOrder peasantOrder = PeasantOrder.Default)
        {
            var positions = new List<Vector2>();
            var directions = new List<DiscretePointDto>();
            var colors = new List<uint>();
            var tiles = new List<TileDto>();
            var timeSegment = 0;

            var map = TheEpic.Self.Grid.TerrainHexMap;

            if (movementOrder.MovementDirections.Any())
            {
                foreach (DiscretePointDto dir in movementOrder.MovementDirections)
                {
                    // Hexes before the first one equal to startPosition are skipped, and clearing
                    // startPosition then admits every later one. A null startPosition keeps all
                    // hexes; a start not in the order keeps none, and the list-based overload then
                    // returns null.
                    if (startPosition == null || startPosition.Equals(dir))
                    {
                        directions.Add(dir);
                        startPosition = null;
                    }
                }
            }

            // A negative speedPoints is replaced by a full turn's worth.
            speedPoints = speedPoints < 0 ? speedPointsPerTurn : speedPoints;
            var ticksLeft = TheEpic.TicksLeft();
            var ticks = 0;
            EpicMapGridHex lastHex = null;
            var tempMap = TheEpic.Self.Grid.TerrainHexMap;

            for (var i = 0; i < directions.Count; i++)
            {
                DiscretePointDto direction = directions[i];
                EpicMapGridHex hex = (EpicMapGridHex) tempMap.GetHexByCoordinate(direction);
                var stepCost = 0;

                // The first hex costs nothing. Each later step is priced from the previous hex
                // across the hexside facing the current one, and peasant-only moves use the
                // default cost.
                if (i > 0)
                {
                    if (peasantsOnly)
                    {
                        stepCost = tempMap.Board.DirectedStepDefaultCost(lastHex,
                            ((CubeCoordinates)directions[i - 1]).DirectionHexside((CubeCoordinates)direction), zoneOfControlLayer);
                    }
                    else
                    {
                        stepCost = tempMap.Board.DirectedStepCost(lastHex,
                            ((CubeCoordinates)directions[i - 1]).DirectionHexside((CubeCoordinates)direction), zoneOfControlLayer);
                    }

                    // A step costing more than ZoneOfControlTax has the tax removed and is then
                    // raised to at least the remaining speedPoints, so it uses up the rest of the
                    // turn; e.g. with 3 points left and 1 remaining after the tax, the step costs
                    // 3 and leaves 0.
                    if (stepCost > TerrainHexMap<TileDto>.ZoneOfControlTax)
                    {
                        stepCost -= TerrainHexMap<TileDto>.ZoneOfControlTax;

                        if (stepCost < speedPoints)
                        {
                            stepCost = speedPoints;
                        }
                    }

                    speedPoints -= stepCost;
                }

                lastHex = hex;

                // A step that overdraws the points, or, while still in turn 0, a step whose index
                // passes ticksLeft, moves to the next turn and is paid from a fresh turn's points.
                // E.g. with 4 points per turn and steps of cost 2, the points run 4, 2, 0, then -2
                // at the fourth hex, which becomes turn 1 with 2 left.
                if (speedPoints < 0 || (ticksLeft < i && ticks == 0))
                {
                    ticks += 1;
                    speedPoints = speedPointsPerTurn;
                    speedPoints -= stepCost;
                }

                // Turn 0, turn 1 and any later turn each get their own color, and Charge orders
                // use separate values.
                switch (ticks)
                {
                    case 0:
                        if (armyOrder == ArmyOrder.Charge)
                        {
                            colors.Add(0x60800000u);
                        }
                        else
                        {
                            colors.Add(0x60008000u);
                        }

                        break;
                    case 1:
                        if (armyOrder == ArmyOrder.Charge)
                        {
                            colors.Add(0);
                        }
                        else
                        {
                            colors.Add(0x60FFD700u);
                        }

                        break;
                    default:
                        if (armyOrder == ArmyOrder.Charge)
                        {
                            colors.Add(0);
                        }
                        else
                        {
                            colors.Add(0x60FFFFFFu);
                        }

                        break;
                }

                // Each hex's map position on the XY plane becomes one path point, in step with the
                // color added above.
                positions.Add(map.GetHexPositionByCoordinate(direction).XY);
                tiles.Add(hex.Tile);
                timeSegment += 1;
            }

            return CreatePath(positions, colors, seed);
        }

        /// <summary>
        /// True when the entity's owner is the local player's epic player.
        /// </summary>
        internal static bool IsMine(this IMapEntity entity)
        {
            return entity.OwnerId == TheEpic.Self.Data.MyEpicPlayer.Id;
        }

        /// <summary>
        /// Colors the hexes within 10 of startTile where a castle may go. A hex qualifies if it is
        /// walkable, owned by the player's kingdom and has no claims in progress. It also needs no
        /// foreign peasant, castle or pending tile claim within 5. Entries for rejected hexes are
        /// left as they were.
        /// </summary>
        internal static void ShowAvailableCastleLocations(TileDto startTile)
        {
            CubeCoordinates startCoordinate = (CubeCoordinates)startTile.Position;

            foreach (CubeCoordinates coordinates in startCoordinate.CoordinatesInRange(10))
            {
                if(!(TheEpic.Self.Grid.TerrainHexMap.GetHexByCoordinate((DiscretePointDto)coordinates) is EpicMapGridHex gridHex))
                {
                    continue;
                }

                if (!EpicHelper.Walkable(gridHex.Tile.TerrainType))
                {
                    continue;
                }

                if (gridHex.TileClaimsInProgress.Any())
                {
                    continue;
                }

                if (gridHex.Tile.KingdomOwnerId != TheEpic.Self.Data.MyKingdom.Id) // Excludes also unclaimed tile
                {
                    continue;
                }

                // Peasants of the player's own kingdom don't block a site, but castles and pending
                // claims block it whoever owns them.
                if (TheEpic.Entities<PeasantDto>().Any(x => x.Position.GetDistanceTo(coordinates) <= 5 && x.KingdomId != TheEpic.Self.Data.MyKingdom.Id))
                {
                    continue;
                }

                if (TheEpic.Entities<CastleDto>().Any(x => x.Position.GetDistanceTo(coordinates) <= 5))
                {
                    continue;
                }

                if (TheEpic.Entities<TileClaimInProgressDto>().Any(x => x.Position.GetDistanceTo(coordinates) <= 5))
                {
                    continue;
                }

                int gridHexArrayId = TheEpic.Self.Grid.TerrainHexMap.GetHexByCoordinate((DiscretePointDto)coordinates).ArrayId;
                TheEpic.Self.Actions.TileSelection.SpecialHexColor[gridHexArrayId] = 0x0400FF00u;
            }
        }

        /// <summary>
        /// Spawns a preview fighter at the identity transform wearing the loadout's presets. A null
        /// loadout gives null. A spawned agent has no HumanAgentData, so the fighter is given its own.
        /// </summary>
        internal static Agent SpawnManekenAgent(TroopLoadoutDto loadout)
        {
            if (loadout == null)
            {
                return null;
            }

            Agent testFighter = SuperKludge.SpawnFighter(Transform.Identity);
            var manekenData = testFighter.CreateAndGet<HumanAgentData>();

            // Without HumanAgentData, the bare fighter is returned without the loadout's items.
            if (manekenData == null)
            {
                return testFighter;
            }

            loadout.Presets.ForEach(x =>
            {
                // Each preset blueprint becomes an item instance, and all of them are added before
                // Spawn is called on the data.
                manekenData.Inventory.AddItem(Items.GetInstanceFromBlueprint(x));
            });

            manekenData.Spawn();

            return testFighter;
        }
    }
}
