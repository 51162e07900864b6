/*
 * Delegate that receives an exception and a ref bool, which handlers can set to mark the exception
 * handled.
 */
using System;

namespace BelroTo.Sdk.Internals
{
	public delegate void UnhandledExceptionEventHandler(Exception e, ref bool handled);
}
