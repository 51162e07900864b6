/*
 * Lets the player plot and issue a multi-waypoint move for the selected units across the hex map.
 * The path begins at the hex selected when the action is built. Left clicks extend the path with
 * pathfinding from the last waypoint. Holding LeftShift keeps collecting waypoints; a click
 * without it dispatches the order matching the peasant and army order modes. Hover and
 * shift-clicks redraw a preview that splits the route into turns by speed-point cost and
 * highlights hexes next to enemy armies and around a charge target.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Common.HexagonMap;
using BelroTo.Common.Master.Dto.Epic;
using BelroTo.Common.Master.Dto.EpicNew;
using BelroTo.Sdk.Internals;
using BelroTo.Mod;
using PGNapoleonics.HexUtilities;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.Map.Actions
{
	/// <summary>
	///	Send selected units to a location, this will be based on speed it can reach the position. 
	/// </summary>
	internal class EpicActionSendUnits : EpicAction
	{
		private EpicMapGridHex _startTile;
		/// <summary>
		/// Waypoint coordinates, always starting with the start tile's coordinates; the last entry
		/// is the origin for the next pathfinding call.
		/// </summary>
		private readonly List<DiscretePointDto> _coordinates;

		private PeasantOrder _peasantOrder;
		private ArmyOrder _armyOrder;

		private readonly int _speedPointsPerTurn;
		/// <summary>
		/// Remaining speed points for the current turn; a negative value makes the preview start
		/// from a full _speedPointsPerTurn.
		/// </summary>
		private int _speedPoints;
		private int _zoneOfControlLayer;

		public EpicActionSendUnits(
			int speedPointsPerTurn,
			int zoneOfControlLayer,
			PeasantOrder peasantOrder = PeasantOrder.Claim,
			ArmyOrder armyOrder = ArmyOrder.Default,
			int speedPoints = -1)
		{
			_guiEntities = new List<Entity>();

			// The start tile is whatever hex is selected when the action is created, so a hex must
			// already be selected.
			_startTile = _actions.TileSelection.SelectedHex;
			_coordinates = new List<DiscretePointDto> { _startTile.EpicCoords };

			ActionType = EpicActions.ActionType.Move;
			_peasantOrder = peasantOrder;
			_armyOrder = armyOrder;
			_speedPointsPerTurn = speedPointsPerTurn;
			_speedPoints = speedPoints;
			_zoneOfControlLayer = zoneOfControlLayer;

			if (peasantOrder == PeasantOrder.Castle)
			{
				// Show castle placings
				EpicMapHelper.ShowAvailableCastleLocations(_startTile.Tile);
			}
		}

		public override void Destroy()
		{
			// Puts the selection back on the start hex and drops the impassable and special-colour
			// overlays the preview drew.
			_actions.TileSelection.SelectHex(_startTile);
			_actions.TileSelection.RenderImpassable = false;
			_actions.TileSelection.SpecialHexColor.Clear();

			base.Destroy();
		}

		public override void MouseClickedLeftAction(MapGridHex hex)
		{
			var tile = hex?.Tile;
			if (tile == null) return;

			var selectedUnits = _actions.UnitSelection.SelectedUnits.ToList();

			// The final flag selects peasant-only pathing, and it is true only when every selected
			// unit is a peasant.
			var pathCoords = _grid.FindPath(_coordinates.Last(), tile.Position, _zoneOfControlLayer, selectedUnits.All(x => x is PeasantDto));

			// FindPath includes the origin, which is already the last waypoint, so it is dropped
			// to avoid duplicating it.
			var move = pathCoords.Skip(1).ToList(); // remove the 0 element

			if (move.Count() == 0)
			{
				return;
			}

			for (int i = 0; i < move.Count; i++)
			{
				var position = move[i];

				// Already did this one, so cut the later path out
				if (_coordinates.Contains(position))
				{
					_coordinates.RemoveRange(_coordinates.IndexOf(position), _coordinates.Count() - _coordinates.IndexOf(position));
				}

				// just limit the places you can send it, just to disallow walking around the map for ever. 
				if (_coordinates.Count > 21)
				{
					break;
				}

				_coordinates.Add(position);
			}

			// Hold shift to add waypoints, otherwise the movement order is confirmed
			if (!Input.KeyDown(KeyCode.LeftShift))
			{
				// Claim with Default is the plain move and sends all units in one order. Any other
				// combination splits peasants and armies so each gets its own order.
				if (_peasantOrder == PeasantOrder.Claim && _armyOrder == ArmyOrder.Default)
				{
					TheEpic.Self.Data.SendUnits(selectedUnits, _startTile.Tile, _coordinates);
				}
				else
				{
					// Teleport sends only the teleport; the order switches below are skipped.
					if (_peasantOrder == PeasantOrder.TeleportCheat)
					{
						TheEpic.Self.Data.TeleportUnitsCheat(selectedUnits, _startTile.Tile, _coordinates);
					}

					var peasants = selectedUnits.OfType<PeasantDto>().ToList();
					var armies = selectedUnits.OfType<ArmyDto>().ToList();

					if (peasants.Any() && _peasantOrder != PeasantOrder.TeleportCheat)
					{
						switch (_peasantOrder)
						{
							case PeasantOrder.Claim:
							{
								TheEpic.Self.Data.SendUnits(peasants.Cast<IUnitEntity>().ToList(), _startTile.Tile, _coordinates);
								break;
							}

							case PeasantOrder.Convert:
							{
								TheEpic.Self.Data.ConvertTiles(peasants, _startTile.Tile, _coordinates);
								break;
							}

							case PeasantOrder.Castle:
							{
								TheEpic.Self.Data.ClaimCastleArea(peasants, _startTile.Tile, _coordinates);
								break;
							}

							default:
								throw new ArgumentOutOfRangeException();
						}
					}

					if (armies.Any() && _peasantOrder != PeasantOrder.TeleportCheat)
					{
						switch (_armyOrder)
						{
							case ArmyOrder.Default:
							{
								TheEpic.Self.Data.SendUnits(armies.Cast<IUnitEntity>().ToList(), _startTile.Tile, _coordinates);
								break;
							}

							case ArmyOrder.Charge:
							{
								TheEpic.Self.Data.AttackTile(armies, _startTile.Tile, _coordinates);
								break;
							}

							default:
								throw new ArgumentOutOfRangeException();
						}
					}
				}

				// After dispatch, control returns to plain hex selection, which replaces this
				// action.
				_coordinates.Clear();
				_actions.ActiveAction = new EpicActionHexSelection();
			}
			else
			{
				// Just update the visuaals
				CreateVisualPath(tile);
			}

		}

		public override void MouseClickedRightAction(MapGridHex hex)
		{
			_actions.ActiveAction = new EpicActionHexSelection();
		}

		public override void MouseHoverHex(MapGridHex hex)
		{
			// The preview is rebuilt only when HoverHex returns true.
			if (!_actions.TileSelection.HoverHex(hex))
			{
				return;
			}

			if (hex?.Tile == null) return;

			CreateVisualPath(hex.Tile);
		}

		/// <summary>
		/// Returns false and flags the hover as impassable when no path reaches the tile. Otherwise
		/// it redraws the preview for the stored waypoints plus the segment to the tile.
		/// </summary>
		private bool CreateVisualPath(TileDto tile)
		{
			var onlyPeasants = _actions.UnitSelection.SelectedUnits.All(x => x is PeasantDto);

			List<DiscretePointDto> secondPath;

			if (!tile.Position.Equals(_startTile.EpicCoords))
			{
				secondPath = _grid.FindPath(_coordinates.Last(), tile.Position, _zoneOfControlLayer, onlyPeasants).Skip(1).ToList(); // remove the 0 element

				if (secondPath.Count == 0)
				{
					_actions.TileSelection.RenderImpassable = true;
					return false;
				}
			}
			else
			{
				// Hovering the start tile previews only the stored waypoints plus the start
				// position, without pathfinding.
				secondPath = new List<DiscretePointDto> { tile.Position };
			}

			_actions.TileSelection.RenderImpassable = false;

			// In castle mode the special colours are kept so the castle locations shown by the
			// constructor stay visible.
			if (_peasantOrder != PeasantOrder.Castle)
			{
				_actions.TileSelection.SpecialHexColor.Clear();
			}

			// Destroy the old path, so we can draw a new one.
			_guiEntities.ForEach(x => x.Scene = null);
			_guiEntities.Clear();

			var pathDots = new List<Vector2>();
			var pathColor = new List<uint>();
			var tiles = new List<TileDto>();
			int i = 0;

			int speedPoints = _speedPoints < 0 ? _speedPointsPerTurn : _speedPoints;
			var allPaths = _coordinates.Concat(secondPath).ToList();
			EpicMapGridHex lastTurnHex = null;
			EpicMapGridHex previousHex = null;
			// Ticks left in the current turn; while still in turn 0, an index above this value
			// pushes the path into the next turn.
			double currentSpeed = TheEpic.TicksLeft();
			int turn = 0;

			for (var index = 0; index < allPaths.Count; index++)
			{
				var id = allPaths[index];

				var hex = (EpicMapGridHex)_grid.TerrainHexMap.GetHexByCoordinate(id);

				int cost = 0;

				// The first point is the start, so it costs nothing; each later step is costed by
				// direction from the previous hex.
				if (index > 0)
				{
					if (onlyPeasants)
					{
						cost = _grid.TerrainHexMap.Board.DirectedStepDefaultCost(previousHex, ((CubeCoordinates)allPaths[index - 1]).DirectionHexside((CubeCoordinates)id), _zoneOfControlLayer);
					}
					else
					{
						cost = _grid.TerrainHexMap.Board.DirectedStepCost(previousHex, ((CubeCoordinates)allPaths[index - 1]).DirectionHexside((CubeCoordinates)id), _zoneOfControlLayer);
					}

					// A cost above the zone-of-control tax marks entry into enemy control. The tax
					// is removed and the cost raised to the remaining points, which ends the turn.
					// Example: 5 points left and a step costing tax+2 gives cost 5, leaving 0.
					if (cost > TerrainHexMap<TileDto>.ZoneOfControlTax)
					{
						cost -= TerrainHexMap<TileDto>.ZoneOfControlTax;

						// It should cost at least the remaining move points
						if (cost < speedPoints)
						{
							cost = speedPoints;
						}
					}

					// With tax (Bridge penality)
					speedPoints -= cost;
				}

				previousHex = hex;

				// Move to next turn
				if (speedPoints < 0 || currentSpeed < index && turn == 0)
				{
					turn += 1;
					speedPoints = _speedPointsPerTurn;
					speedPoints -= cost;
				}

				if (turn == 0)
				{
					// Last visible movement tile
					lastTurnHex = hex;
				}

				// Each point gets a colour by turn: turn 0, turn 1, and everything later. Charge
				// orders use their own colours.
				switch (turn)
				{
					case 0:
						if (_armyOrder == ArmyOrder.Charge)
						{
							pathColor.Add(1619001344u);
						}
						else
						{
							pathColor.Add(1610645504u);
						}
						break;
					case 1:
						if (_armyOrder == ArmyOrder.Charge)
						{
							pathColor.Add(117440511u);
						}
						else
						{
							pathColor.Add(1627379456u);
						}
						break;
					default:
						if (_armyOrder == ArmyOrder.Charge)
						{
							pathColor.Add(117440511u);
						}
						else
						{
							pathColor.Add(1627389951u);
						}
						break;
				}

				pathDots.Add(_grid.TerrainHexMap.GetHexPositionByCoordinate(id).XY);
				tiles.Add(hex.Tile);

				i++;
			}

			const int pathHeight = 0;
			var path = EpicMapHelper.CreatePath(pathDots, pathColor, pathHeight);

			if (path != null)
			{
				// The path entity joins _guiEntities so the next redraw or the base Destroy can
				// remove it.
				_guiEntities.Add(path);
			}

			// Enemy armies are those with a kingdom id other than -1 and other than the player's
			// own. Positions are de-duplicated so shared hexes are coloured once.
			IEnumerable<DiscretePointDto> enemyArmies = TheEpic.Entities<ArmyDto>()
				.Where(x => x.KingdomId != -1 && x.KingdomId != TheEpic.Self.Data.MyKingdom.Id)
				.Select(n => n.Position).Distinct();

			foreach (var p in enemyArmies)
			{
				// Each hex within one step of an enemy army is tinted, with off-map neighbours
				// skipped.
				foreach (var child in ((CubeCoordinates)p).CoordinatesInRange(1))
				{
					var childhex = (EpicMapGridHex) _grid.TerrainHexMap.GetHexByCoordinate((DiscretePointDto)child);
					if (childhex == null) continue;

					int index = childhex.ArrayId;
					_actions.TileSelection.SpecialHexColor[index] = 67109119u;
				}
			}

			// The attack order will change the toggle mode, and highlight what you can do.
			if (_armyOrder == ArmyOrder.Charge && lastTurnHex != null)
			{
				// Add emote above the destination.
				var arrow = AssetsHelper.Blueprint("/mod/icons/icon_combat").CreateEntity(BlueprintCreationMode.InheritAll);
				arrow.Scene = World.Scene;
				arrow.Position = new Transform(_grid.TerrainHexMap.GetHexPositionByCoordinate(lastTurnHex.EpicCoords).XY.ToGround());

				_guiEntities.Add(arrow);


				// A charge marks its turn-0 target and the hexes around it with a highlight
				// colour.
				foreach (var child in ((CubeCoordinates)lastTurnHex.EpicCoords).CoordinatesInRange(1))
				{
					var childhex = _grid.TerrainHexMap.GetHexByCoordinate((DiscretePointDto)child);
					if (childhex == null) continue;

					int index = childhex.ArrayId;

					_actions.TileSelection.SpecialHexColor[index] = 83824640u;
				}
			}

			return true;
		}
	}
}
