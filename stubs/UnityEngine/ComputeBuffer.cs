// Stand-in for UnityEngine's ComputeBuffer (headless): holds a copy of the data set on it; no GPU.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class ComputeBuffer : IDisposable
    {
        private Array m_Data;

        public ComputeBuffer(int count, int stride)
        {
            this.count = count;
            this.stride = stride;
        }

        public int count { get; private set; }

        public int stride { get; private set; }

        public void SetData(Array data)
        {
            m_Data = (Array)data.Clone();
        }

        public void SetData<T>(List<T> data) where T : struct
        {
            m_Data = data.ToArray();
        }

        public void Release()
        {
            m_Data = null;
        }

        public void Dispose()
        {
            Release();
        }
    }
}
