/*
 * Runs one crafting action a set number of times for a character through an EpicCraftAiTask.
 * StartWorkingOn creates the task and runs the first step. Each later Update runs another step
 * until the counter reaches zero or the action can no longer be started, then hands control to the
 * character's next order. On the network the order is sent as the action id followed by the count.
 */
using BelroTo.Common;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Ai.Orders;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Ai.Tasks;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Server;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.Actions;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.SettingUp;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Ai.Orders
{
	internal class EpicCraftAiOrder : AbstractEpicAiOrder
	{
		public EpicCraftAiOrder()
		{
		}

		public override EpicAiOrderType Type => EpicAiOrderType.Craft;

		/// <summary>
		/// Steps still to run. It is reset from Count on each start and lowered by one after every
		/// server step of the task.
		/// </summary>
		private int _left;

		public CraftingAction Action { get; set; } = null!;

		public int Count { get; set; }

		public override void NetmsgPut(Message message)
		{
			message.PutInt(Action.Id);
			message.PutInt(Count);
		}

		public override void FromNetmsg(Message message, Player sender)
		{
			// Reads fields in the same order NetmsgPut writes them, so the two must change
			// together. The id indexes the shared CraftingActions table.
			Action = EpicTypesClasses.Self.CraftingActions[message.TakeInt()];
			Count = message.TakeInt();
		}

		public override bool IsSame(AbstractEpicAiOrder order)
		{
			return order is EpicCraftAiOrder ao && ao.Action == Action && ao.Count == Count;
		}

		public override void StartWorkingOn(EpicCharacter character)
		{
			// With Count 3, this call runs one step and leaves 2. The next two Updates bring it to
			// 0, and the Update after that passes on to the next order, so there are three steps
			// in all.
			_left = Count;
			character.CurrentAiTask = new EpicCraftAiTask {Action = Action};
			character.CurrentAiTask.UpdateServer(character);
			_left -= 1;
		}

		public override void Update(EpicCharacter character)
		{
			if (!IsFinished(character))
			{
				character.CurrentAiTask!.UpdateServer(character);
				_left -= 1;
				return;
			}

			character.AiSettings.ExecuteNextOrder(character);
		}

		public override string ToString()
		{
			return Action.MachineName;
		}

		public override bool IsFinished(EpicCharacter character)
		{
			// The order also ends early once the agent can no longer start the action, even if
			// steps remain.
			return _left == 0 || !Action.CanBeStartedByAgent(character);
		}

		public override AbstractOrderDto MapDto()
		{
			return new CraftOrderDto()
			{
				ActionId = Action.Id,
				Count = Count
			};
		}
	}
}
