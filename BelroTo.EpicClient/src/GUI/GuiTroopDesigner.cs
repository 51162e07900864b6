/*
 * Lets the player edit a troop loadout by picking items from an item tree, previews each item on a
 * mannequin agent placed in front of the camera, and then commits or discards the result. The tree
 * panel raises events that this panel handles. Hovering adds an item to the mannequin, and
 * unhovering rebuilds the mannequin from the loadout presets. Selecting shows item attributes, and
 * Equip adds the selected item to the loadout. UpdateView runs on frame events to keep the
 * mannequin placed. Destroy removes the mannequin and restores the camera's near plane and zoom.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Common.Battlegrounds.Dto;
using BelroTo.Common.Master.Dto.EpicNew;
using BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.Map;
using BelroTo.Mod.Gui1;
using BelroTo.Mod.Systems.Barracks;
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.Gui
{
	internal class GuiTroopDesigner : TheEpicGuiPanel
	{
		private readonly TroopLoadoutDto _originalTroop;
		private readonly TroopLoadoutDto _newLoadout;

		private readonly GuiTroopDesignerTree treePanel;

		private string SelectedItem;

		private Control SelectedItemButton;

		private readonly ItemAttributesControl _attributes;

		private readonly Sdk.Gui.Button equipButton;
		private Agent _agent;
		private bool _canModify;

		public GuiTroopDesigner()
		{
			_originalTroop = _actions.ArmyRecruitment.GetAvailableRecruitments();
			// Edits made by EquipItem go into _newLoadout, which starts from the recruitment
			// result fetched above.
			_newLoadout = _originalTroop;

			_attributes = new ItemAttributesControl {Size = new Size(200f, 200f), Anchor = AnchorStyle.Left | AnchorStyle.Right, Margin = new Padding(0, 20, 0, 20)};

			Size = new Size(1000f, 800f);

			treePanel = new GuiTroopDesignerTree(TheEpic.Self.Data.EpicItemTree, _newLoadout);
			treePanel.ItemSelected += ItemSelected;
			treePanel.ItemHovered += ItemHovered;
			treePanel.ItemUnHovered += ItemUnHovered;
			// CanEquip lets the tree decide whether the Equip button is shown.
			treePanel.CanEquip += CanEquip;

			// The mannequin is spawned from the starting loadout and then posed in its stop
			// animation so it stands idle.
			_agent = EpicMapHelper.SpawnManekenAgent(_originalTroop);
			BattleEvent.BattleFrameStarted(UpdateView, true);
			BattleEvent.BattleFrameEnded(UpdateView, true);
			BattleEvent.GameFrameStarted(UpdateView, true);

			AgentAction turnIdleAction = _agent.Get<HumanAgentData>().Combat.SpecificCombat.GetMovementAnim(MovementAction.Stop);
			_agent.PlayAction(0, turnIdleAction);

			equipButton = new Sdk.Gui.Button(TheEpicButton._appearance) {Text = "Equip", Font = Appearances.SongStd.Regular(20), TextAlign = Alignment.MiddleCenter, TextSizing = TextSizing.SizeToText, Dock = DockStyle.Bottom, Margin = new Padding(), Padding = new Padding(2, 2, 2, 2)};
			equipButton.Click += (sender) =>
			{
				EquipItem(sender);
			};
			equipButton.Visible = false;

			TheEpicButton okButton = new TheEpicButton("OK", OKButton);
			TheEpicButton cancelButton = new TheEpicButton("Cancel", CancelButton);
			okButton.Size = new Size(80f, 40f);
			cancelButton.Size = new Size(80f, 40f);

			TheEpicGuiLine buttonLine = TheEpicGuiLine.GetLineElements(new[] {0.2f, 0.2f, 0.2f}, new[] { okButton, cancelButton, equipButton });
			buttonLine.Dock = DockStyle.Right;
			buttonLine.Anchor = AnchorStyle.Right;

			TheEpicPanel window = new TheEpicPanel(() => true, new TheEpicHeader(_originalTroop.Name), treePanel, buttonLine);

			Children.Add(window);
			Children.Add(_attributes);
			Recreate();
		}

		void UpdateView(float time)
		{
			if (_agent != null)
			{
				// Places the mannequin 2.1 units ahead of the viewer, 1.3 units to its left and 1
				// unit below it.
				_agent.Position = new Transform(Camera.ViewerPosition.Translation + Camera.ViewerPosition.Forward * 2.1f + Camera.ViewerPosition.Right * -1.3f + Camera.ViewerPosition.Up * -1f);
				// Turns the mannequin 180 degrees about the up axis so it faces the viewer.
				_agent.UserTransform = new Transform(Camera.ViewerPosition.Rotation).RotateUp(MathHelper.Rad180Degrees);
				// A near plane of 0.1 keeps the mannequin, about 2.1 units away, from being
				// clipped; Destroy sets it back to 10.
				TheEpic.Self.Camera.SetNear(.1f);
			}
		}

		private bool EquipItem(Control sender)
		{
			if (SelectedItem == null)
				return false;

			// Marks the tree button of the equipped item green.
			if (SelectedItemButton != null)
				SelectedItemButton.BackColor = Color.Green;

			Game.Message("EquipItem " + SelectedItem);

			// Resolves the blueprint by key and adds both the key and the blueprint to the working
			// loadout.
			var item = Items.BlueprintByKey(SelectedItem);
			Helper.AddItem(_newLoadout, SelectedItem, item);

			Invalidate();
			Recreate();
			return true;
		}

		private void CanEquip(bool canEquip)
		{
			if (!_canModify)
				return;

			equipButton.Visible = canEquip;
		}

		private void ItemUnHovered(Control sender)
		{
			AgentItems inv = _agent.Get<HumanAgentData>().Inventory;
			// The spawn state is read before the inventory is cleared, so models are respawned
			// only if they were showing.
			bool wasSpawned = inv.IsSpawned;

			_agent.Get<HumanAgentData>().Inventory.Clear();
			// Rebuilds the preview from the loadout presets, which drops any item that was added
			// on hover.
			_newLoadout.Presets.ForEach(x => { _agent.Get<HumanAgentData>().Inventory.AddItem(Items.GetInstanceFromBlueprint(x), true); });

			if (wasSpawned)
			{
				// Each body part is despawned and spawned again so its model reflects the rebuilt
				// inventory.
				foreach (var item in _agent.Get<HumanAgentData>().AgentBodyParts.Values)
				{
					item.Despawn(_agent.Get<HumanAgentData>().Agent);
					item.Spawn(_agent.Get<HumanAgentData>().Agent);
				}

				inv.Spawn();
			}

			AgentAction turnIdleAction = _agent.Get<HumanAgentData>().Combat.SpecificCombat.GetMovementAnim(MovementAction.Stop);
			_agent.PlayAction(0, turnIdleAction);
		}

		private void ItemHovered(Control sender)
		{
			var dto = (EpicItemTreeDesignNodeDto) sender.Tag;

			var designNode = dto.Element;
			if (designNode == null)
				return;

			var item = Items.GetInstanceFromBlueprint(designNode?.ItemKey);
			// For one-handed or two-handed melee weapons, the equipped weapon is removed first so
			// the hovered weapon takes its place.
			if (item.Blueprint.Type == ItemBlueprintType.MeleeOneHand || item.Blueprint.Type == ItemBlueprintType.MeleeTwoHand)
			{
				_agent.Get<HumanAgentData>().Inventory.WeaponEquipped?.RemoveFromInventory(_agent.Get<HumanAgentData>().Inventory);
			}

			_agent.Get<HumanAgentData>().Inventory.AddItem(item, true);
			List<ArmorSlot> slots = new List<ArmorSlot>()
			{
				ArmorSlot.ChestPiece,
				ArmorSlot.Gauntlet,
				ArmorSlot.Greaves,
				ArmorSlot.Helmet
			};

			// Only chest, gauntlet, greaves and helmet pieces are respawned; the cloth body part
			// is refreshed separately below.
			foreach (var armorPiece in _agent.Get<HumanAgentData>().Inventory.Armor.Where(a => slots.Contains(a.Key)))
			{
				armorPiece.Value?.Despawn();
				armorPiece.Value?.Spawn();
			}

			_agent.Get<HumanAgentData>().AgentBodyParts[BodyParts.Cloth].Despawn(_agent.Get<HumanAgentData>().Agent);
			_agent.Get<HumanAgentData>().AgentBodyParts[BodyParts.Cloth].Spawn(_agent.Get<HumanAgentData>().Agent);

			AgentAction turnIdleAction = _agent.Get<HumanAgentData>().Combat.SpecificCombat.GetMovementAnim(MovementAction.Stop);
			_agent.PlayAction(0, turnIdleAction);
		}

		void ItemSelected(Control sender)
		{
			var dto = ((EpicItemTreeDesignNodeDto)sender.Tag);
			var designNode = dto.Element;


			// A node without an Element leaves SelectedItem null, which hides the attributes and
			// makes EquipItem return false.
			SelectedItem = designNode?.ItemKey;
			SelectedItemButton = sender;

			ShowItemStats(SelectedItem);
		}

		void ShowItemStats(string item)
		{
			SelectedItem = item;

			if (item == null)
			{
				_attributes.Visible = false;
				return;
			}

			_attributes.Visible = true;
			// The attributes control displays the blueprint of the chosen key.
			_attributes.DataSource = Items.BlueprintByKey(item);
		}

		private bool CancelButton(bool execute, object data)
		{
			// When execute is false, the handler returns true without acting.
			if (!execute)
				return true;

			TheEpic.Self.GuiWindow.ChangeMenu(null);
			return true;
		}

		private bool OKButton(bool execute, object data)
		{
			if (!execute)
				return true;

			// Only OK sends the working loadout to the epic data; Cancel closes the menu and sends
			// nothing.
			TheEpic.Self.Data.UpdateTroopLoadout(_newLoadout);

			TheEpic.Self.GuiWindow.ChangeMenu(null);
			return true;
		}

		public override void Recreate()
		{
			this.AutoSize(false);
			this.OnDockChanged();
			Invalidate();
			// Zoom is disabled while the designer is open; Destroy enables it again.
			TheEpic.Self.Camera.AllowZoom(false);
		}

		public override void Destroy()
		{
			TheEpic.Self.Camera.SetNear(10f);

			BattleEvent.GameFrameStarted(UpdateView, false);
			// Clearing _agent after removing it makes later UpdateView calls skip all positioning.
			_agent?.Get<HumanAgentData>().Remove();
			_agent = null;

			TheEpic.Self.Camera.AllowZoom(true);

		}
	}
}
