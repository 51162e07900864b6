/*
 * Abstract base for engine asset wrappers, adding identity data on top of ScriptingObject's native
 * handle: a path, a GUID, a reference flag and metadata lookup by key. Each property queries the
 * engine on every access through Ptr, as do the accessors of subclasses such as AgentAction and
 * Animation.
 */
using System;
using System.Runtime.CompilerServices;

namespace BelroTo.Sdk.Internals
{
    public abstract class Asset : ScriptingObject
    {
        [MethodImpl(MethodImplOptions.InternalCall)] private static extern bool INTL_IsReference(IntPtr ptr);
        [MethodImpl(MethodImplOptions.InternalCall)] private static extern string INTL_GetPath(IntPtr ptr);
        [MethodImpl(MethodImplOptions.InternalCall)] private static extern Guid INTL_GetGuid(IntPtr ptr);
        [MethodImpl(MethodImplOptions.InternalCall)] private static extern string INTL_GetMetadata(IntPtr ptr, string key);

        public Asset()
        {
        }

        internal Asset(IntPtr ptr) : base(ptr)
        {
        }

        public string GetMetadata(string key)
        {
            return INTL_GetMetadata(Ptr, key);
        }

        public bool IsReference
        {
            get { return INTL_IsReference(Ptr); }
        }

        public string Path
        {
            get { return INTL_GetPath(Ptr); }
        }

        public Guid Guid
        {
            get { return INTL_GetGuid(Ptr); }
        }
    }
}
