/*
 * Static entry points for shape-versus-shape queries. Each one resolves both shapes to native
 * handles and hands them, with their transforms, to the native engine, returning its boolean
 * answer.
 */
using System.Runtime.CompilerServices;

namespace BelroTo.Sdk.Internals
{
	public class Physics
	{
		#region Internal

		[MethodImpl( MethodImplOptions.InternalCall )]
		private static extern bool INTL_QueryPenetration( System.IntPtr shape1Ptr, ref Transform transform1, System.IntPtr shape2Ptr, ref Transform transform2, out PenetrationQueryResult result );

		[MethodImpl( MethodImplOptions.InternalCall )]
		private static extern bool INTL_QueryOverlap( System.IntPtr shape1Ptr, ref Transform transform1, System.IntPtr shape2Ptr, ref Transform transform2);

		#endregion

		/// <summary>
		/// The transforms arrive by value, so passing them by ref leaves the caller's copies
		/// untouched. The result is filled in by the native call.
		/// </summary>
		public static bool QueryPenetration( Shape shape1, Transform transform1, Shape shape2, Transform transform2, out PenetrationQueryResult result )
		{
			return INTL_QueryPenetration( shape1.GetPtrOrThrow(), ref transform1, shape2.GetPtrOrThrow(), ref transform2, out result );
		}

		public static bool QueryOverlap( Shape shape1, Transform transform1, Shape shape2, Transform transform2 )
		{
			// Unlike penetration, this query reports only whether the shapes overlap, with no
			// result data.
			return INTL_QueryOverlap( shape1.GetPtrOrThrow(), ref transform1, shape2.GetPtrOrThrow(), ref transform2 );
		}

	}
}
