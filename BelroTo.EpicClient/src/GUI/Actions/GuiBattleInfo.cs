/*
 * Builds a top-docked panel describing the battle currently held by the shared actions object: an
 * id row, a time row, then a two-column table of the attacking and defending kingdoms and their
 * units. Recreate throws away the current children and rebuilds everything from CreateContent, and
 * the constructor calls it once so the panel is filled as soon as it exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Common.Master.Dto.Epic;
using BelroTo.Common.Master.Dto.EpicNew;
using BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.Gui;
using BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.Map;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.GUI.Actions
{
	internal class GuiBattleInfo : Panel, ITheEpicElement
	{
		private EpicActions _actions { get { return TheEpic.Self.Actions; } }

		public GuiBattleInfo()
		{
			Dock = DockStyle.Top;
			Anchor = AnchorStyle.Top;

			Recreate();
		}
		
		/// <summary>
		/// Returns an empty TheEpicLines container when no battle is set, so the panel just shrinks
		/// to empty content.
		/// </summary>
		Control CreateContent()
		{
			var lines = new TheEpicLines();
			var battle = _actions.Battles.Battle;
			if (battle == null)
				return lines;

			// The id and time rows split their width 30/70 between caption and value; the rows
			// below split it evenly.
			lines.Children.Add(TheEpicGuiLine.GetLine2Elements(0.3f, 0.7f,
				new TheEpicLabel("Id", true),
				new TheEpicLabel(battle.Id.ToString(), false)
			));
			lines.Children.Add(TheEpicGuiLine.GetLine2Elements(0.3f, 0.7f,
				new TheEpicLabel("Time", true),
				new TheEpicLabel(TheEpic.FromTick(battle.BattleResolveTick))
			));

			lines.Children.Add(TheEpicGuiLine.GetLine2Elements(0.5f, 0.5f,
				new TheEpicLabel("Attacker", true),
				new TheEpicLabel("Defender", true)
			));

			lines.Children.Add(TheEpicGuiLine.GetLine2Elements(0.5f, 0.5f,
				new TheEpicLabel(battle.KingdomId.ToString(), true),
				new TheEpicLabel(battle.DefenderKingdomId.ToString())
			));
			lines.Children.Add(TheEpicGuiLine.GetLine2Elements(0.5f, 0.5f,
				new TheEpicLabel(battle.KingdomId.ToString(), true),
				new TheEpicLabel(battle.Name.ToString())
			));

			// Armies are appended before peasants on each side, so in each column every army is
			// listed above every peasant.
			var attackers = new List<IUnitEntity>();
			var defenders = new List<IUnitEntity>();

			battle.AttackerArmiesIds.ToList().ForEach(x => attackers.Add(TheEpic.Entity<ArmyDto>(x)));
			battle.DefenderArmiesIds.ToList().ForEach(x => defenders.Add(TheEpic.Entity<ArmyDto>(x)));
			battle.AttackerPeasantsIds.ToList().ForEach(x => attackers.Add(TheEpic.Entity<PeasantDto>(x)));
			battle.DefenderPeasantsIds.ToList().ForEach(x => defenders.Add(TheEpic.Entity<PeasantDto>(x)));

			// Rows run to the longer side; with three attacking units and one defending unit, max
			// is 3 and rows 2 and 3 get a null right-hand cell.
			var max = Math.Max(attackers.Count, defenders.Count);
			for (int i = 0; i < max; i++)
			{
				lines.Children.Add(TheEpicGuiLine.GetLine2Elements(0.5f, 0.5f,
					attackers.Count > i ? new TheEpicLabel(attackers[i], false) : null,
					defenders.Count > i ? new TheEpicLabel(defenders[i], false) : null
				));
			}

			lines.AutoSize();

			return lines;
		}

		protected override void OnKeyDown(KeyCode key)
		{
			base.OnKeyDown(key);
		}

		/// <summary>
		/// Content is rebuilt after clearing, then AutoSize runs so the panel's size follows the
		/// new content.
		/// </summary>
		public void Recreate()
		{
			Destroy();
			Children.Clear();
			var c = CreateContent();
			Children.Add(c);
			this.AutoSize();
		}

		public void Destroy()
		{
			foreach (var child in Children)
			{
				foreach (var ctrl in child.Children)
				{

				}
			}
		}
	}
}
