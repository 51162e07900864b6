using System;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
	/// <summary>
	/// Sends an item blueprint as its type, preset name and parts (part machine ids with their
	/// numbers), then the blueprint's own data (PutCustomNetmsg). The receiver rebuilds it the way
	/// Items builds a preset.
	/// </summary>
	internal class ItemBlueprintNetworkElement : AbstractNetworkElement<AbstractItemBlueprint>
	{
		public ItemBlueprintNetworkElement(AbstractNetmsgAction action) : base(action) { }

		public override void MessagePut(Message message, AbstractItemBlueprint value)
		{
			message.PutInt((int) value.Type);
			message.PutString(value.MachineName ?? "");
			message.PutInt(value.Parts.Count);
			foreach (var part in value.Parts)
			{
				message.PutInt((int) part.Key);
				message.PutInt(part.Value.Item1.MachineId);
				message.PutInt(part.Value.Item2);
			}
			value.PutCustomNetmsg(message);
		}

		public override void MessageGet(Message message, Player sender)
		{
			var blueprint = ((ItemBlueprintType) message.TakeInt()).CreateBlueprint();
			blueprint.MachineName = message.TakeString();
			var count = message.TakeInt();
			for (var i = 0; i < count; i++)
			{
				var slot = (ItemPartEnum) message.TakeInt();
				var part = Items.PartById(message.TakeInt());
				blueprint.Parts[slot] = Tuple.Create(part, message.TakeInt());
			}
			blueprint.GetCustomNetmsg(message);
			blueprint.CalculateItemStats();
			Value = blueprint;
		}
	}
}
