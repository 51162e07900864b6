/*
 * Wraps a container widget whose state lives in native code. Each member forwards to an
 * internal-call function with this instance's Ptr handle, so the child list and framing flag are
 * read fresh on every access and nothing is cached here. Children are handed to native code as
 * their own handles, obtained through Extensions.GetPtrOrThrow.
 */
using System.Runtime.CompilerServices;

namespace BelroTo.Sdk.Internals {

    public class ContainerWidget : Widget {
        [MethodImpl(MethodImplOptions.InternalCall)]
        private extern static System.IntPtr INTL_Create(object o);
        [MethodImpl(MethodImplOptions.InternalCall)]
        private extern static bool INTL_GetFraming(System.IntPtr ptr);
        [MethodImpl(MethodImplOptions.InternalCall)]
        private extern static void INTL_SetFraming(System.IntPtr ptr, bool value);
        [MethodImpl(MethodImplOptions.InternalCall)]
        private extern static int INTL_GetWidgetCount(System.IntPtr ptr);
        [MethodImpl(MethodImplOptions.InternalCall)]
        private extern static Widget INTL_GetWidget(System.IntPtr ptr, int index);
        [MethodImpl(MethodImplOptions.InternalCall)]
        private extern static void INTL_AddWidget(System.IntPtr ptr, System.IntPtr widgetPtr);
        [MethodImpl(MethodImplOptions.InternalCall)]
        private extern static void INTL_RemoveWidget(System.IntPtr ptr, System.IntPtr widgetPtr);

        public ContainerWidget() { }

        internal ContainerWidget(System.IntPtr ptr) : base(ptr) { }

        /// <summary>
        /// Passes the managed object itself to native creation, which returns the new handle.
        /// </summary>
        internal override System.IntPtr Create() {
            return INTL_Create(this);
        }

        /// <summary>
        /// The index goes through unchecked, so its valid range is decided natively; use
        /// WidgetCount as the bound when iterating.
        /// </summary>
        public Widget GetWidget(int index) {
            return INTL_GetWidget(Ptr, index);
        }

        public void AddWidget(Widget widget) {
            INTL_AddWidget(Ptr, Extensions.GetPtrOrThrow(widget));
        }

        public void RemoveWidget(Widget widget) {
            INTL_RemoveWidget(Ptr, Extensions.GetPtrOrThrow(widget));
        }

        public int WidgetCount { get { return INTL_GetWidgetCount(Ptr); } }

        public bool Framing {
            get { return INTL_GetFraming(Ptr); }
            set { INTL_SetFraming(Ptr, value); }
        }
    }

}
