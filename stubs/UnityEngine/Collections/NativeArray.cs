// Stand-in for Unity.Collections' NativeArray (headless): a managed array shared by every copy of the struct.
using System;

namespace Unity.Collections
{
    public struct NativeArray<T> : IDisposable where T : struct
    {
        internal T[] m_Array;

        public NativeArray(int length, Allocator allocator, NativeArrayOptions options = NativeArrayOptions.ClearMemory)
        {
            if (length < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(length), "Length must be >= 0");
            }
            // The allocator and options are ignored: memory is always zeroed, even for
            // UninitializedMemory.
            m_Array = new T[length];
        }

        public int Length
        {
            get { return m_Array != null ? m_Array.Length : 0; }
        }

        public bool IsCreated
        {
            get { return m_Array != null; }
        }

        public T this[int index]
        {
            get { return Storage()[index]; }
            set { Storage()[index] = value; }
        }

        private T[] Storage()
        {
            if (m_Array == null)
            {
                throw new ObjectDisposedException("The NativeArray has been deallocated, it is not allowed to access it");
            }
            return m_Array;
        }

        public void Dispose()
        {
            if (m_Array == null)
            {
                throw new ObjectDisposedException("The NativeArray is already disposed or was never created");
            }
            // Only this copy is cleared; other copies still reach the array, whereas Unity's
            // safety checks make them throw.
            m_Array = null;
        }
    }
}
