/*
 * Keeps the player's unit selection as a set of entity ids and turns it into live unit lists
 * limited to the hex currently picked in TileSelection. Select, Unselect and Toggle change the id
 * set, and each successful change asks the actions object to refresh the GUI. Every order method
 * follows one pattern: with execute false it only reports whether the order applies to the current
 * selection. With execute true it installs an EpicActionSendUnits as the active action, with a
 * points budget taken from the slowest relevant unit, except StopOrder, which sends units straight
 * to the data layer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Common.Master.Dto.Epic;
using BelroTo.Common.Master.Dto.EpicNew;
using BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.GUI;
using BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.Gui;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.Map.Actions
{
	internal class UnitSelection
	{
		private EpicActions _action
		{
			get
			{
				return TheEpic.Self.Actions;
			}
		}

		/// <summary>
		/// The kingdom id of the player's own kingdom, narrowed to int, is what every
		/// EpicActionSendUnits receives as its layer value.
		/// </summary>
		private int _zoneOfControlLayer
		{
			get { return (int)TheEpic.Self.Data.MyKingdom.Id; }
		}

		public IEnumerable<IUnitEntity> ShowUnits
		{
			get
			{
				return TheEpic.Entities<IUnitEntity>().Where(x => _action.TileSelection.SelectedHex?.EpicCoords == x.Position);
			}
		}

		public IEnumerable<IUnitEntity> ShowUnitsOrdered
		{
			get
			{
				// Own units come first, then larger stacks before smaller ones within each group.
				return ShowUnits.OrderByDescending(x => EpicMapHelper.IsMine(x)).ThenByDescending(x => x.Amount);
			}
		}

		public IEnumerable<IUnitEntity> SelectedUnits
		{
			get
			{
				// The shown units are materialised once so that each Contains check does not
				// re-run the entity query; ids of units that have left the hex stay in
				// SelectedEntities but are skipped here.
				var availableUnits = ShowUnits.ToList();
				foreach (var id in SelectedEntities)
				{
					//will iterate only available units to avoid entity type errors
					var unit = TheEpic.Entity<IUnitEntity>(id);
					if (unit != null && availableUnits.Contains(unit))
					{
						yield return unit;
					}
				}
			}
		}

		public HashSet<long> SelectedEntities = new HashSet<long>();

		/// <summary>
		/// Only units on the selected hex can be added; adding an id already in the set changes
		/// nothing but still refreshes and returns true.
		/// </summary>
		public bool Select(IUnitEntity unit)
		{
			if (!ShowUnits.Contains(unit))
				return false;
			SelectedEntities.Add(unit.Id);
			CheckAnyUnitSelected();
			return true;
		}

		public bool Unselect(IUnitEntity unit)
		{
			if (!SelectedEntities.Contains(unit.Id))
				return false;

			SelectedEntities.Remove(unit.Id);
			CheckAnyUnitSelected();
			return true;
		}



		private void CheckAnyUnitSelected()
		{
			_action.RefreshGui(null);
		}

		/// <summary>
		/// The sender must be a TheEpicCheckbox bound to a unit; any other control throws with the
		/// sender's text as the message.
		/// </summary>
		public void Toggle(Sdk.Gui.Control sender)
		{
			var checkbox = sender as TheEpicCheckbox<IUnitEntity>;
			if (checkbox != null)
			{
				if (SelectedEntities.Contains(checkbox.Element.Id))
					Unselect(checkbox.Element);
				else
					Select(checkbox.Element);
			}
			else
			{
				throw new Exception(sender.ToString());
			}
		}

		public void Cycle()
		{

		}

		public bool MoveOrder(bool execute = false, object data = null)
		{
			// Example of the budget: selected units with 3 and 5 speed points per turn give a move
			// action with 3 points.
			var can = SelectedUnits.Any();
			if (!execute || !can)
				return can;
			var points = SelectedUnits.Min(x => x.SpeedPointsPerTurn);
			_action.ActiveAction = new EpicActionSendUnits(points, _zoneOfControlLayer, speedPoints: SelectedUnits.Min(x => x.SpeedPoints));
			return true;
		}

		public bool StopOrder(bool execute = false, object data = null)
		{
			var can = SelectedUnits.Any(x => x.MovementOrder != null);
			if (!execute || !can)
				return can;

			// Only units that already have a movement order are sent, with the selected hex's tile
			// and an empty point list.
			var selectedUnits = SelectedUnits.Where(x => x.MovementOrder != null).ToList();

			TheEpic.Self.Data.SendUnits(selectedUnits, _action.TileSelection.SelectedHex?.Tile, new List<DiscretePointDto>());
			
			return true;
		}

		public bool ChargeOrder(bool execute = false, object data = null)
		{
			// Charge is offered when at least one selected army has its full speed points, yet the
			// budget and speed points use the minimum over all selected armies.
			var can = SelectedUnits.OfType<ArmyDto>().Any(x => x.SpeedPoints == x.SpeedPointsPerTurn);
			if (!execute || !can)
				return can;
			var points = SelectedUnits.OfType<ArmyDto>().Min(x => x.SpeedPointsPerTurn);
			_action.ActiveAction = new EpicActionSendUnits(points, _zoneOfControlLayer, armyOrder: ArmyOrder.Charge, speedPoints: SelectedUnits.OfType<ArmyDto>().Min(x => x.SpeedPoints));
			return true;
		}

		public bool PeasantConvertOrder(bool execute = false, object data = null)
		{
			// A peasant stack must be strictly larger than the instance's convert cost; a stack
			// equal to the cost does not enable the order.
			var can = SelectedUnits.OfType<PeasantDto>().Any(x => x.Amount > TheEpic.Self.Data.MyInstance.PeasantsConvertTileCost);
			if (!execute || !can)
				return can;
			var points = SelectedUnits.OfType<PeasantDto>().Min(x => x.SpeedPointsPerTurn);
			_action.ActiveAction = new EpicActionSendUnits(points, _zoneOfControlLayer, peasantOrder: PeasantOrder.Convert, speedPoints: -1);
			return true;
		}
		public bool PeasantCastleOrder(bool execute = false, object data = null)
		{
			var can = SelectedUnits.OfType<PeasantDto>().Any();
			if (!execute || !can)
				return can;
			var points = SelectedUnits.OfType<PeasantDto>().Min(x => x.SpeedPointsPerTurn);
			_action.ActiveAction = new EpicActionSendUnits(points, _zoneOfControlLayer, peasantOrder: PeasantOrder.Castle, speedPoints: SelectedUnits.OfType<PeasantDto>().Min(x => x.SpeedPoints));
			return true;
		}

		public bool UnitTeleport(bool execute = false, object data = null)
		{
			var can = SelectedUnits.Any();
			if (!execute || !can)
				return can;
			var points = SelectedUnits.Min(x => x.SpeedPointsPerTurn);
			// Applies to every selected unit, armies included, and passes -1 for speed points, as
			// the convert order does.
			_action.ActiveAction = new EpicActionSendUnits(points, _zoneOfControlLayer, peasantOrder: PeasantOrder.TeleportCheat, speedPoints: -1);
			return true;
		}
	}
}
