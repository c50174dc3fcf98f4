// Stand-in for Unity.Jobs' IJob: a job with one Execute, run inline by the IJobExtensions stand-in.
namespace Unity.Jobs
{
    public interface IJob
    {
        void Execute();
    }
}
