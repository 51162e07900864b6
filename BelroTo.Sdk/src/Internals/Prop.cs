using System;
using System.Runtime.CompilerServices;

namespace BelroTo.Sdk.Internals
{
	/// <summary>
	/// Script-side handle to a world prop; members go through the native side by Id rather than a
	/// pointer.
	/// </summary>
	public class Prop : GameObject
	{
		/// <summary>
		/// Creates a new Prop for a Entity.
		/// </summary>
		/// <param name="entity">
		/// The entity that will be used for this prop.
		/// </param>
		/// <returns>The created Prop</returns>
		public static Prop FromEntity(Entity entity)
		{
			// GetPtrOrThrow makes a missing native entity fail here, before any native call.
			return INTL_FromEntity(entity.GetPtrOrThrow());
		}

		/// <summary>
		/// Removes this prop instance.
		/// </summary>
		/// <param name="keepEntity">
		/// True if the entity of this prop should be keeped, False if deleted.
		/// </param>
		public void Remove(bool keepEntity = false)
		{
			// With the default false the prop's entity is deleted along with it; pass true to keep
			// the entity in the world.
			INTL_Remove(Id, keepEntity);
		}

		public Transform Position {
			get {
				return INTL_GetPosition(Id);
			}
			set {
				// Position is a Transform passed by ref; the setter sends the value copy it
				// received.
				INTL_SetPosition(Id, ref value);
			}
		}

		public Blueprint Blueprint {
			get {
				return INTL_GetBlueprint(Id);
			}
		}

		public Entity Entity {
			get {
				return INTL_GetEntity(Id);
			}
		}

        #region Internal Wrappers
        [MethodImpl(MethodImplOptions.InternalCall)]
		static extern Prop INTL_FromEntity(IntPtr entityPtr);

        [MethodImpl(MethodImplOptions.InternalCall)]
		static extern void INTL_Remove(int propId, bool keepEntity);

        [MethodImpl(MethodImplOptions.InternalCall)]
        static extern string INTL_GetName(int propId);

        [MethodImpl(MethodImplOptions.InternalCall)]
        static extern Transform INTL_GetPosition(int propId);

        [MethodImpl(MethodImplOptions.InternalCall)]
        static extern void INTL_SetPosition(int propId, ref Transform transform);

        [MethodImpl(MethodImplOptions.InternalCall)]
        static extern Blueprint INTL_GetBlueprint(int propId);

        [MethodImpl(MethodImplOptions.InternalCall)]
        static extern Entity INTL_GetEntity(int propId);
        #endregion
    }
}
