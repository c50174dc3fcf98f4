// Part of the Unity.Entities stand-in: the component filter behind a SystemAPI.Query foreach.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Unity.Entities
{
    internal sealed class QueryCore
    {
        public readonly EntityManager Manager;
        private readonly Type[] m_All;
        private readonly Type[] m_None;
        private readonly Type[] m_Any;

        public QueryCore(EntityManager manager, params Type[] all) : this(manager, all, Array.Empty<Type>(), Array.Empty<Type>()) { }

        private QueryCore(EntityManager manager, Type[] all, Type[] none, Type[] any)
        {
            Manager = manager;
            m_All = all;
            m_None = none;
            m_Any = any;
        }

        public QueryCore WithAll(params Type[] types) => new QueryCore(Manager, m_All.Concat(types).ToArray(), m_None, m_Any);
        public QueryCore WithNone(params Type[] types) => new QueryCore(Manager, m_All, m_None.Concat(types).ToArray(), m_Any);
        public QueryCore WithAny(params Type[] types) => new QueryCore(Manager, m_All, m_None, m_Any.Concat(types).ToArray());
        public QueryCore Same(params Type[] types) => this;

        /// <summary>A snapshot of the matching entities, so the loop body may change structure safely.</summary>
        public List<Entity> Entities()
        {
            var desc = new EntityQueryDesc
            {
                All = m_All.Select(t => new ComponentType(t)).ToArray(),
                None = m_None.Select(ComponentType.Exclude).ToArray(),
                Any = m_Any.Select(t => new ComponentType(t)).ToArray()
            };
            return Manager.CreateEntityQuery(desc).Collect().Where(Manager.Exists).ToList();
        }
    }
}
