using System;
using System.Runtime.CompilerServices;

namespace BelroTo.Sdk.Internals
{
    /// <summary>
    /// Base classes for objects that are just a pointer.
    /// IDisposable is implemented. Disposing the object will dispose the associated unmanaged memory.
    /// </summary>
    public abstract class PointerObject : IDisposable
    {
        private IntPtr _ptr = IntPtr.Zero;
        private bool _disposed = false;

        /// <summary>
        /// Allocates the underlying unmanaged object.
        /// </summary>
        internal abstract IntPtr Create();
        /// <summary>
        /// Frees the unmanaged object.
        /// </summary>
        internal abstract void Delete(IntPtr ptr);

        /// <summary>
        /// Create is called from the base constructor, so it runs before the derived constructor
        /// body and must not depend on state set there.
        /// </summary>
        internal PointerObject() { _ptr = Create(); }
        /// <summary>
        /// Adopts an existing handle without calling Create; Dispose will still free it through
        /// Delete.
        /// </summary>
        internal PointerObject(IntPtr ptr) { _ptr = ptr; }
        /// <summary>
        /// The disposing flag is not checked, so Delete may also run on the finalizer thread and
        /// must work there.
        /// </summary>
        ~PointerObject() { Dispose(false); }

        [Profiling(ProfilingMode.Exclude)] internal IntPtr Ptr {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { if (_disposed) throw new ObjectDisposedException(nameof(_ptr));
                 return _ptr;
            }

        }
        /// <summary>
        /// Gets whether the underlying unmanaged resource has been deallocated.
        /// </summary>
        public bool IsDisposed { [MethodImpl(MethodImplOptions.AggressiveInlining)] get { return _disposed; } }
        /// <summary>
        /// Releases the unmanged resource.
        /// </summary>
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Release function for IDisposable.
        /// </summary>
        /// <param name="disposing"></param>
        internal void Dispose(bool disposing)
        {
            if (_disposed) return;

            // A zero pointer, such as one never set, is marked disposed without calling Delete.
            if (_ptr != IntPtr.Zero) Delete(_ptr);
            // SetDisposed zeroes the pointer and sets the flag, so later Dispose calls and the
            // finalizer return early and Delete runs at most once.
            SetDisposed();
        }
        /// <summary>
        /// Sets the pointer of the object. Only allowed while no pointer is set.
        /// </summary>
        /// <param name="ptr">The underlying unmanaged object.</param>
        internal void SetPtr(IntPtr ptr)
        {
            if (_ptr != IntPtr.Zero) throw new InvalidOperationException();
            _ptr = ptr;
        }

        /// <summary>
        /// Sets the object as disposed, without freeing the underlying unmanaged memory.
        /// </summary>
        internal void SetDisposed() { _ptr = IntPtr.Zero; _disposed = true; GC.SuppressFinalize(this); }
        /// <summary>
        /// Checks whether 2 objects are pointing towards the same memory location.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [Profiling(ProfilingMode.Exclude)]
        public override bool Equals(object obj)
        {
            var other = obj as PointerObject;
            if (other == null) return false;

            // Equality follows the raw pointer, so disposed objects, which all hold zero, compare
            // equal to each other.
            return _ptr == other._ptr;
        }
        /// <summary>
        /// Checks whether 2 objects are pointing towards the same memory location.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [Profiling(ProfilingMode.Exclude)]
        public bool Equals(PointerObject other)
        {
            if (other == null) return false;

            return _ptr == other._ptr;
        }
        /// <summary>
        /// Gets the pointer to the memory location as an hashcode.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [Profiling(ProfilingMode.Exclude)]
        public override int GetHashCode()
        {
            // The hash changes when SetPtr or disposal changes the pointer.
            return _ptr.GetHashCode();
        }
        /// <summary>
        /// Gets the pointer as a string.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [Profiling(ProfilingMode.Exclude)]
        public override string ToString()
        {
            return _ptr.ToString();
        }
        /// <summary>
        /// Checks whether two objects are pointing towards the same memory location.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [Profiling(ProfilingMode.Exclude)]
        public static bool operator ==(PointerObject a, PointerObject b)
        {
            // Casting to object avoids recursing into this operator and handles two nulls or the
            // same instance.
            if ((object)a == (object)b) return true;

            if ((object)a == null || (object)b == null) return false;

            return a._ptr == b._ptr;
        }
        /// <summary>
        /// Checks whether two objects are pointing towards different memory locations.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [Profiling(ProfilingMode.Exclude)]
        public static bool operator !=(PointerObject a, PointerObject b)
        {
            return !(a == b);
        }
    }
}
