
/*
 * Log levels stored as int values 0 to 4. The aliases below share those values, so Fatal is
 * identical to Error, Debug to Dev, and Trace to DevTrace.
 */
namespace BelroTo.Sdk.Internals
{
	public enum LogType : int
	{
		Info = 0,
		Warning = 1,
		Error = 2,
		Dev = 3,
		DevTrace = 4,

		// Other spellings callers use
		Message = Info,
		Normal = Info,
		NORMAL = Info,
		Information = Info,
		Std = Info,
		Logic = Info,
		Fatal = Error,
		Debug = Dev,
		Trace = DevTrace,
	}
}
