// Stand-in for the maker's memory library (Lantedor.Memory): a pool of byte buffers that are handed back for reuse.
// Only the members that the plug-in uses, written from its calls.
using System;
using System.Collections.Generic;

namespace Lantedor.Memory
{
    /// <summary>
    /// A buffer taken from a <see cref="MemoryBufferPool"/>.
    /// </summary>
    public interface IBuffer
    {
        /// <summary>The bytes, at least <see cref="AllocatedSize"/> of them.</summary>
        Byte[] Data { get; }

        /// <summary>How many bytes were allocated.</summary>
        Int32 AllocatedSize { get; }

        /// <summary>How many bytes hold data.</summary>
        Int32 DataSize { get; set; }

        /// <summary>Where the data starts.</summary>
        Int32 DataOffset { get; set; }

        /// <summary>Time of the frame that the data belongs to.</summary>
        DateTime FrameTime { get; set; }

        /// <summary>Hands the buffer back to its pool.</summary>
        void Release();
    }

    /// <summary>
    /// A named pool of byte buffers.
    /// </summary>
    public sealed class MemoryBufferPool : IDisposable
    {
        private readonly String m_name;
        private readonly Stack<Byte[]> m_freeData = new Stack<Byte[]>();
        private Boolean m_isDisposed;

        /// <summary>Initializes a new instance of the <see cref="MemoryBufferPool"/> class.</summary>
        public MemoryBufferPool(String name)
        {
            m_name = name;
        }

        /// <summary>
        /// Gives a buffer of at least <paramref name="size"/> bytes, reusing a released one where it is large enough.
        /// </summary>
        public IBuffer GetBuffer(Int32 size, String owner)
        {
            lock (m_freeData)
            {
                if (m_isDisposed)
                {
                    throw new ObjectDisposedException(m_name);
                }

                Byte[] data = m_freeData.Count > 0 && m_freeData.Peek().Length >= size ? m_freeData.Pop() : new Byte[size];
                return new Buffer(this, data);
            }
        }

        /// <inheritdoc />
        public void Dispose()
        {
            lock (m_freeData)
            {
                m_isDisposed = true;
                m_freeData.Clear();
            }
        }

        private void Return(Byte[] data)
        {
            lock (m_freeData)
            {
                if (!m_isDisposed)
                {
                    m_freeData.Push(data);
                }
            }
        }

        private sealed class Buffer : IBuffer
        {
            private readonly MemoryBufferPool m_pool;
            private Boolean m_isReleased;

            public Buffer(MemoryBufferPool pool, Byte[] data)
            {
                m_pool = pool;
                Data = data;
            }

            public Byte[] Data { get; }

            public Int32 AllocatedSize => Data.Length;

            public Int32 DataSize { get; set; }

            public Int32 DataOffset { get; set; }

            public DateTime FrameTime { get; set; }

            public void Release()
            {
                if (!m_isReleased)
                {
                    m_isReleased = true;
                    m_pool.Return(Data);
                }
            }
        }
    }
}
