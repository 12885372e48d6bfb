// Stand-in for Unity.Collections' NativeSlice (headless): a window onto a NativeArray's shared storage.
using System;

namespace Unity.Collections
{
    public struct NativeSlice<T> where T : struct
    {
        private readonly T[] m_Array;
        private readonly int m_Start;
        private readonly int m_Length;

        public NativeSlice(NativeArray<T> array, int start, int length)
        {
            if (start < 0 || length < 0 || start + length > array.Length)
            {
                throw new ArgumentException("Slice [" + start + ", " + (start + length) + ") is outside the array of length " + array.Length);
            }
            // The slice keeps its own reference, so ToArray still works after the NativeArray is
            // disposed, where Unity throws.
            m_Array = array.m_Array;
            m_Start = start;
            m_Length = length;
        }

        public T[] ToArray()
        {
            T[] result = new T[m_Length];
            Array.Copy(m_Array, m_Start, result, 0, m_Length);
            return result;
        }
    }
}
