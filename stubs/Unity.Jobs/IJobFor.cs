// Stand-in for Unity.Jobs' IJobFor: Execute(index) for each index, run inline by IJobForExtensions.
namespace Unity.Jobs
{
    public interface IJobFor
    {
        void Execute(int index);
    }
}
