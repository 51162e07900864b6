/*
 * Item instances travel as their id, their blueprint and the spawned flag, and are read back in
 * the same order. The received blueprint's CreateInstance builds the instance, so its concrete
 * type follows the blueprint.
 */
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
	internal class ItemInstanceNetworkElement : AbstractNetworkElement<AbstractItemInstance>
	{
		/// <summary>
		/// Shared by every element, and its Value is taken right after each read.
		/// </summary>
		private static ItemBlueprintNetworkElement _blueprintNetworkElement = new ItemBlueprintNetworkElement(null);
		public ItemInstanceNetworkElement(AbstractNetmsgAction action) : base(action) { }

		public override void MessagePut(Message message, AbstractItemInstance value)
		{
			message.PutInt(value.InstanceId);
			_blueprintNetworkElement.MessagePut(message, value.Blueprint);
			message.PutBool(value.Spawned);
		}

		public override void MessageGet(Message message, Player sender)
		{
			int instanceId = message.TakeInt();
			_blueprintNetworkElement.MessageGet(message, sender);
			var bp = _blueprintNetworkElement.Value;
			Value = bp.CreateInstance();
			Value.InstanceId = instanceId;
			Value.Spawned = message.TakeBool();
		}
	}
}
