/*
 * Wraps a native window as a container widget. Create gives the managed object to the engine and
 * gets back the native handle held as Ptr. Open, Close and the properties pass that handle to
 * internal calls. The engine reports opening, closing and resizing back through the private On*
 * methods, which raise the matching events.
 */
using System.Runtime.CompilerServices;

namespace BelroTo.Sdk.Internals {

    /// <summary>
    /// Top-level container the engine shows on screen; the native side calls the private On*
    /// methods when it opens, closes or resizes the window.
    /// </summary>
    public class Window : ContainerWidget {
        [MethodImpl(MethodImplOptions.InternalCall)]
        private extern static System.IntPtr INTL_Create(object o);
        [MethodImpl(MethodImplOptions.InternalCall)]
        private extern static void INTL_Open(System.IntPtr ptr);
        [MethodImpl(MethodImplOptions.InternalCall)]
        private extern static void INTL_Close(System.IntPtr ptr);
        [MethodImpl(MethodImplOptions.InternalCall)]
        private extern static bool INTL_GetOnTop(System.IntPtr ptr);
        [MethodImpl(MethodImplOptions.InternalCall)]
        private extern static bool INTL_GetSolid(System.IntPtr ptr);
        [MethodImpl(MethodImplOptions.InternalCall)]
        private extern static void INTL_SetSolid(System.IntPtr ptr, bool value);
        [MethodImpl(MethodImplOptions.InternalCall)]
        private extern static bool INTL_GetMouseEnabled(System.IntPtr ptr);
        [MethodImpl(MethodImplOptions.InternalCall)]
        private extern static void INTL_SetMouseEnabled(System.IntPtr ptr, bool value);

        public event VoidEventHandler Opened;
        public event VoidEventHandler Closed;
        public event VoidEventHandler Resized;

        public Window() { }

        internal Window(System.IntPtr ptr) : base(ptr) { }

        /// <summary>
        /// INTL_Create takes the managed object itself rather than a handle; it is the one call
        /// here that does, so the native side can reach this instance's On* methods.
        /// </summary>
        internal override System.IntPtr Create() {
            return INTL_Create(this);
        }

        /// <summary>
        /// Called from the native side. ?.Invoke reads the event field once, so a handler removed
        /// between the check and the call does not cause a null dereference.
        /// </summary>
        private void OnOpened() {
            Opened?.Invoke();
        }

        private void OnClosed() {
            Closed?.Invoke();
        }

        private void OnResized() {
            Resized?.Invoke();
        }

        /// <summary>
        /// Open and Close only forward Ptr; Opened and Closed are raised by the engine's callbacks,
        /// not directly by these methods.
        /// </summary>
        public void Open() {
            INTL_Open(Ptr);
        }

        public void Close() {
            INTL_Close(Ptr);
        }

        /// <summary>
        /// Whether no other window covers this one.
        /// </summary>
        public bool OnTop { get { return INTL_GetOnTop(Ptr); } }

        /// <summary>
        /// False for a see-through window laid over the world view.
        /// </summary>
        public bool IsSolid {
            // Each read asks the engine, with nothing cached here, so it returns whatever the
            // native window currently reports.
            get { return INTL_GetSolid(Ptr); }
            set { INTL_SetSolid(Ptr, value); }
        }

        public bool MouseEnabled {
            get { return INTL_GetMouseEnabled(Ptr); }
            set { INTL_SetMouseEnabled(Ptr, value); }
        }
    }

}
