// Stand-in for Unity.Entities' Baker<TAuthoring>: editor-only SubScene baking; it compiles and writes into a World when run.
using UnityEngine;

namespace Unity.Entities
{
    public abstract class Baker<TAuthoring> where TAuthoring : Component
    {
        private EntityManager m_Manager;
        private Entity m_Entity;

        public abstract void Bake(TAuthoring authoring);

        /// <summary>Bakes one authoring component into a new entity of the given World (what SubScene import does).</summary>
        public Entity BakeInto(World world, TAuthoring authoring)
        {
            m_Manager = world.EntityManager;
            m_Entity = Entity.Null;
            Bake(authoring);
            return m_Entity;
        }

        /// <summary>
        /// The flags are ignored in this stub, so no transform components are added, unlike
        /// Unity.Entities baking.
        /// </summary>
        public Entity GetEntity(TransformUsageFlags flags)
        {
            if (m_Entity == Entity.Null) m_Entity = m_Manager.CreateEntity();
            return m_Entity;
        }

        public Entity CreateAdditionalEntity(TransformUsageFlags flags, bool bakingOnlyEntity = false, string entityName = "") => m_Manager.CreateEntity();

        /// <summary>
        /// This stub records no dependency, so nothing re-bakes when the object changes.
        /// </summary>
        public void DependsOn<T>(T dependency) where T : Object { }

        public void AddComponent<T>(Entity entity, in T component) where T : unmanaged, IComponentData => m_Manager.AddComponentData(entity, component);
        public void AddComponent<T>(Entity entity) => m_Manager.AddComponent<T>(entity);
        public void SetComponent<T>(Entity entity, in T component) where T : unmanaged, IComponentData => m_Manager.SetComponentData(entity, component);
        public DynamicBuffer<T> AddBuffer<T>(Entity entity) where T : unmanaged, IBufferElementData => m_Manager.AddBuffer<T>(entity);
        public void AddComponentObject<T>(Entity entity, T component) where T : class => m_Manager.AddComponentObject(entity, component);

        /// <summary>
        /// This stub always returns null, whereas Unity.Entities returns the component from the
        /// authoring GameObject.
        /// </summary>
        public T GetComponent<T>() where T : Component => null;
        public T GetComponent<T>(Component component) where T : Component => component != null ? component.GetComponent<T>() : null;
    }
}
