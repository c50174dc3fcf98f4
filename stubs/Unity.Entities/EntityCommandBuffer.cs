// Stand-in for Unity.Entities' EntityCommandBuffer: records structural changes and applies them on Playback.
using System;
using System.Collections.Generic;
using Unity.Collections;

namespace Unity.Entities
{
    public struct EntityCommandBuffer : IDisposable
    {
        private List<Action<EntityManager>> m_Commands;

        public EntityCommandBuffer(Allocator allocator) { m_Commands = new List<Action<EntityManager>>(); }

        public bool IsCreated => m_Commands != null;

        public void AddComponent<T>(Entity e, T component) where T : unmanaged, IComponentData => m_Commands.Add(em => em.AddComponentData(e, component));
        public void AddComponent<T>(Entity e) => m_Commands.Add(em => em.AddComponent<T>(e));
        public void SetComponent<T>(Entity e, T component) where T : unmanaged, IComponentData => m_Commands.Add(em => em.SetComponentData(e, component));
        public void RemoveComponent<T>(Entity e) => m_Commands.Add(em => em.RemoveComponent<T>(e));
        public void DestroyEntity(Entity e) => m_Commands.Add(em => em.DestroyEntity(e));

        /// <summary>
        /// The recorded commands are cleared after they run, so a second Playback silently does
        /// nothing; Unity's default single-playback buffer throws when it is played back twice.
        /// </summary>
        public void Playback(EntityManager manager)
        {
            foreach (var c in m_Commands) c(manager);
            m_Commands.Clear();
        }

        public void Dispose() => m_Commands = null;
    }
}
