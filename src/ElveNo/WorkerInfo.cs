/*
 * A worker's type paired with its data string, held by value.
 */
namespace ElveNo
{
    public struct WorkerInfo
    {
        public WorkerType WorkerType;
        public string WorkerData;
    }
}
