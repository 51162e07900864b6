/*
 * Wraps a texture asset held by the host runtime. Its size and its image and level counts are read
 * through the handle. Pixel bytes reach the host by pinning a managed array and passing its
 * address.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace BelroTo.Sdk.Internals
{
    public class Texture : Asset
    {
        /*
         * 
         * Internal Calls
         * 
         */
#region INTERNAL_CALLS
        [MethodImpl(MethodImplOptions.InternalCall)]
        private static extern Vector2Int INTL_GetSize(System.IntPtr ptr);

        [MethodImpl(MethodImplOptions.InternalCall)]
        private static extern int INTL_GetImageCount(System.IntPtr ptr);

        [MethodImpl(MethodImplOptions.InternalCall)]
        private static extern int INTL_GetLevelCount(System.IntPtr ptr);

        [MethodImpl(MethodImplOptions.InternalCall)]
        private static extern void INTL_Preload(System.IntPtr ptr);

        [MethodImpl(MethodImplOptions.InternalCall)]
        private static extern Texture INTL_CreateFromData(System.IntPtr data, int width, int height, bool writeable);

        [MethodImpl(MethodImplOptions.InternalCall)]
        private static extern void INTL_WriteWholeTexture(System.IntPtr ptr, System.IntPtr data);
#endregion

        public Texture() { }

        internal Texture(System.IntPtr ptr) : base(ptr) { }

        internal override System.IntPtr Create()
        {
            // Create throws, so a texture cannot be built by that route; CreateFromData returns
            // one from the host instead.
            throw new System.NotSupportedException();
        }

        public void Preload()
        {
            INTL_Preload(Ptr);
        }

        public static Texture CreateFromData(byte[] data, int width, int height, bool writeable)
        {
            // Pinning stops the garbage collector from moving the array while the host reads from
            // its address; the handle is freed straight after the call, and after that the address
            // must not be used.
            var handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            // Only the address, width and height are sent, so the length of data is not checked
            // against width and height here.
            var texture = INTL_CreateFromData(handle.AddrOfPinnedObject(), width, height, writeable);
            handle.Free();

            return texture;
        }

        public void WriteWholeTexture(byte[] data)
        {
            var handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            var ptr = handle.AddrOfPinnedObject();

            // As in CreateFromData, no length goes with the pointer, and the pin lasts only for
            // this call.
            INTL_WriteWholeTexture(Ptr, ptr);
            handle.Free();
        }

        public Vector2Int Size => INTL_GetSize(Ptr);

        public int ImageCount => INTL_GetImageCount(Ptr);

        public int LevelCount => INTL_GetLevelCount(Ptr);
    }
}
