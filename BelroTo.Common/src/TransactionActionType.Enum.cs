/*
 * Two transaction actions: CreateProp has value 0 and RemoveProp has value 1.
 */
namespace BelroTo.Common {
	public enum TransactionActionType {
		CreateProp,
		RemoveProp
	}
}
