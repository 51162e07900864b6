/*
 * Lists the transaction action kinds and the argument payloads that go with them, each serialized
 * opt-in under one-letter JSON names.
 */
using Newtonsoft.Json;
using BelroTo.Common.Master.Dto.EpicNew;

namespace BelroTo.Common
{
	/// <summary>
	/// Json.NET writes enum values as numbers by default, so reordering or inserting members
	/// changes the values on the wire.
	/// </summary>
	public enum TransactionActionType
	{
		CreateProp,
		RemoveProp
	}

	[JsonObject(MemberSerialization.OptIn)]
	public abstract class AbstractTransactionActionArguments
	{
	}

	[JsonObject(MemberSerialization.OptIn)]
	public class TransactionIdArgument : AbstractTransactionActionArguments
	{
		[JsonProperty(PropertyName = "i")]
		public long Id { get; set; }
	}

	[JsonObject(MemberSerialization.OptIn)]
	public class TransactionPropObjectArgument : AbstractTransactionActionArguments
	{
		[JsonProperty(PropertyName = "o")]
		public PropObjectDto PropObject { get; set; }
	}
}
