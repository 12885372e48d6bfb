// Stand-in for Unity.Jobs' IJobParallelFor and JobHandle (headless): Schedule runs Execute for every index at once.
namespace Unity.Jobs
{
    public interface IJobParallelFor
    {
        void Execute(int index);
    }

    public struct JobHandle
    {
        public void Complete()
        {
        }
    }

    public static class IJobParallelForExtensions
    {
        /// <summary>Runs <c>Execute(i)</c> for i = 0 .. arrayLength-1 in order on the calling thread; the returned handle
        /// is already complete.</summary>
        public static JobHandle Schedule<T>(this T jobData, int arrayLength, int innerloopBatchCount, JobHandle dependsOn = default(JobHandle))
            where T : struct, IJobParallelFor
        {
            for (int i = 0; i < arrayLength; i++)
            {
                jobData.Execute(i);
            }
            return default(JobHandle);
        }
    }
}
