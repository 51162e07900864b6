using System;
using System.Runtime.CompilerServices;

namespace BelroTo.Sdk.Internals
{
    /// <summary>
    /// Managed batch of mesh renderer instances.
    /// </summary>
    public class MeshRenderBatch : IDisposable
    {
        private bool _disposed;

        /// <summary>
        /// Dispose releases whatever this holds, so replacing it after construction would leave the
        /// AddRef and Release calls unpaired.
        /// </summary>
        internal MeshRenderBatchData _data;

        /// <summary>
        /// Gets the number of instances in the batch.
        /// </summary>
        public int Count => _data.Instances.Length;

        internal MeshRenderBatch(MeshRenderBatchData data)
        {
            _data = data;
            ScriptingObject.AddRef(_data.MeshPtr, false);
            ScriptingObject.AddRef(_data.MaterialPtr, false);

            for (int i = 0; i < _data.Instances.Length; i++)
            {
                ScriptingObject.AddRef(_data.Instances[i].Animator, false);
            }
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="MeshRenderBatch"/> class.
        /// </summary>
        ~MeshRenderBatch()
        {
            Dispose(false);
        }

        /// <summary>
        /// Sets the value of the <see cref="MeshRenderInstanceData.Transform"/> variable for a specific instance in the batch.
        /// </summary>
        public void SetTransform(int index, Transform value)
        {
            // Callers get an ArgumentOutOfRangeException naming the index instead of an array
            // error.
            if (index < 0 || index >= Count)
                throw new ArgumentOutOfRangeException(nameof(index));

            _data.Instances[index].Transform = value;
        }

        /// <summary>
        /// Sets the value of the <see cref="MeshRenderInstanceData.Tint"/> variable for a specific instance in the batch.
        /// </summary>
        public void SetTint(int index, uint value)
        {
            if (index < 0 || index >= Count)
                throw new ArgumentOutOfRangeException(nameof(index));

            _data.Instances[index].Tint = value;
        }

        /// <summary>
        /// Sets the value of the <see cref="MeshRenderInstanceData.Data"/> variable for a specific instance in the batch.
        /// </summary>
        public void SetData(int index, Vector4 value)
        {
            if (index < 0 || index >= Count)
                throw new ArgumentOutOfRangeException(nameof(index));

            _data.Instances[index].Data = value;
        }

        /// <inheritdoc />
        public void Dispose()
        {
            Dispose(true);
            // The references are already released, so the finalizer has nothing left to do.
            GC.SuppressFinalize(this);
        }

        internal void Dispose(bool disposing)
        {
            // Stops a second release when Dispose is called again.
            if (_disposed)
                return;

            // Runs on both the Dispose and finalizer paths, because the garbage collector does not
            // release these native references; each Release matches one AddRef from the
            // constructor.
            ScriptingObject.Release(_data.MeshPtr, false);
            ScriptingObject.Release(_data.MaterialPtr, false);

            for (int i = 0; i < _data.Instances.Length; i++)
            {
                ScriptingObject.Release(_data.Instances[i].Animator, false);
            }

            _disposed = true;
        }
    }
}
