// Stand-in for Unity.Entities' SystemBase: a managed system with OnUpdate and a job dependency.
using Unity.Jobs;

namespace Unity.Entities
{
    public abstract class SystemBase : ComponentSystemBase
    {
        protected JobHandle Dependency
        {
            get => m_State.Dependency;
            set => m_State.Dependency = value;
        }

        protected abstract void OnUpdate();

        internal override void UpdateInternal() => OnUpdate();

        protected void CompleteDependency() { }
    }
}
