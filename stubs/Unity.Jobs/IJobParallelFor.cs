// Stand-in for Unity.Jobs' IJobParallelFor: Execute(index) for each index, run inline by IJobParallelForExtensions.
namespace Unity.Jobs
{
    public interface IJobParallelFor
    {
        void Execute(int index);
    }
}
