/*
 * Wraps a host-side widget that shows a Scene: Create hands the managed object itself to the host
 * and gets a handle back, and the Scene property reads and writes through that handle.
 */
using System.Runtime.CompilerServices;

namespace BelroTo.Sdk.Internals
{
    public class SceneWidget : Widget
    {
        /*
         * 
         * Internal Calls
         * 
         */
#region INTERNAL_CALLS
        [MethodImpl(MethodImplOptions.InternalCall)]
        private static extern System.IntPtr INTL_Create(object o);

        [MethodImpl(MethodImplOptions.InternalCall)]
        private static extern Scene INTL_GetScene(System.IntPtr ptr);

        [MethodImpl(MethodImplOptions.InternalCall)]
        private static extern void INTL_SetScene(System.IntPtr ptr, System.IntPtr modelPtr);
#endregion

        public SceneWidget() { }

        internal SceneWidget(System.IntPtr ptr) : base(ptr) { }

        internal override System.IntPtr Create()
		{
			return INTL_Create(this);
		}

        public Scene Scene
        {
            get => INTL_GetScene(Ptr);
            // The new scene goes through GetPtrOrNull, not the GetPtrOrThrow used elsewhere for
            // required arguments.
            set => INTL_SetScene(Ptr, value.GetPtrOrNull());
        }
    }
}
