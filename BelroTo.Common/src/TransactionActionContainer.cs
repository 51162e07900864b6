/*
 * Closes the generic container over transaction action types and their argument payloads.
 */
using Newtonsoft.Json;

namespace BelroTo.Common
{
	[JsonObject(MemberSerialization.OptIn)]
	public class TransactionActionContainer : AbstractGenericDtoContainer<TransactionActionType, AbstractTransactionActionArguments>
	{
	}
}
