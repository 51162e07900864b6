/*
 * Static lookup of assets by path or GUID, where the generic parameter is passed to the engine as
 * a Type and the returned Asset is cast to T. TryGet and Get differ only in the allowNull flag
 * they pass, true and false respectively.
 */
using System;
using System.Runtime.CompilerServices;

namespace BelroTo.Sdk.Internals
{
    static public class Assets
    {
        [MethodImpl(MethodImplOptions.InternalCall)] private static extern Asset INTL_GetFromPath(Type type, string path, bool allowNull);
        [MethodImpl(MethodImplOptions.InternalCall)] private static extern Asset INTL_GetFromGuid(Type type, Guid guid, bool allowNull);
        [MethodImpl(MethodImplOptions.InternalCall)] private static extern object INTL_GetMany(Type type, string path, bool recursive);
        [MethodImpl(MethodImplOptions.InternalCall)] private static extern Asset INTL_CreateCopy(IntPtr assetPtr);

        #region Static Methods

        static public T TryGet<T>(string path) where T : Asset
        {
            if (path == null) throw new ArgumentNullException(nameof(path));
            // The cast to T yields null for a null result and throws InvalidCastException if the
            // engine returns an asset of another type.
            return (T)INTL_GetFromPath(typeof(T), path, true);
        }

        static public T TryGet<T>(Guid guid) where T : Asset
        {
            return (T)INTL_GetFromGuid(typeof(T), guid, true);
        }

        /// <returns>Return may be null.</returns>
        static public Asset TryGet(Guid guid)
        {
            // Passes no type, so the result stays an untyped Asset.
            return INTL_GetFromGuid(null, guid, true);
        }
        
        static public T Get<T>(string path) where T : Asset
        {
            if (path == null) throw new ArgumentNullException(nameof(path));
            return (T)INTL_GetFromPath(typeof(T), path, false);
        }

        static public T Get<T>(Guid guid) where T : Asset
        {
            return (T)INTL_GetFromGuid(typeof(T), guid, false);
        }

        static public T[] GetMany<T>(string path = "/", bool recursive = true) where T : Asset
        {
            if (path == null) throw new ArgumentNullException(nameof(path));
            // Searches from "/" recursively by default; the engine's result object is cast to T[].
            return (T[])INTL_GetMany(typeof(T), path, recursive);
        }

        static public T GetCopy<T>(T asset) where T : Asset
        {
            T copy = (T)INTL_CreateCopy(asset.GetPtrOrThrow());
            // A null copy from the engine surfaces as NotImplementedException instead of being
            // returned.
            return (copy == null) ? throw new NotImplementedException() : copy;
        }

        #endregion Static Methods
    }
}
