// Stand-in for Unity.Entities' IJobEntity: a job whose Execute parameters name the components it runs over (run inline).
namespace Unity.Entities
{
    public interface IJobEntity
    {
    }
}
