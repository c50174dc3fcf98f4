// Stand-in for Unity.Entities' ComponentSystemGroup: updates its child systems in the order their attributes give.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Unity.Entities
{
    public abstract class ComponentSystemGroup : SystemBase
    {
        private readonly List<ComponentSystemBase> m_Systems = new List<ComponentSystemBase>();
        private bool m_NeedsSort;

        public IReadOnlyList<ComponentSystemBase> Systems => m_Systems;

        public void AddSystemToUpdateList(ComponentSystemBase system)
        {
            if (system == null || m_Systems.Contains(system)) return;
            m_Systems.Add(system);
            m_NeedsSort = true;
        }

        public void AddSystemToUpdateList(SystemHandle handle) => AddSystemToUpdateList(handle.m_System);

        /// <summary>
        /// Removal takes effect at once in this stub, even during an update; in Unity the system
        /// stays in the list until the group's next sort.
        /// </summary>
        public void RemoveSystemFromUpdateList(ComponentSystemBase system) => m_Systems.Remove(system);

        /// <summary>
        /// Orders children by name, then moves OrderFirst systems to the front and OrderLast systems to the back,
        /// then satisfies UpdateBefore / UpdateAfter between siblings (a stable topological sort).
        /// </summary>
        public void SortSystems()
        {
            m_NeedsSort = false;
            var byType = m_Systems.ToDictionary(s => s.SystemType);
            int Rank(ComponentSystemBase s)
            {
                var a = s.SystemType.GetCustomAttributes<UpdateInGroupAttribute>().FirstOrDefault(x => x.GroupType == GetType());
                return a == null ? 1 : a.OrderFirst ? 0 : a.OrderLast ? 2 : 1;
            }

            var initial = m_Systems.OrderBy(Rank).ThenBy(s => s.SystemType.FullName, StringComparer.Ordinal).ToList();
            var after = initial.ToDictionary(s => s, _ => new HashSet<ComponentSystemBase>());
            foreach (var s in initial)
            {
                foreach (var a in s.SystemType.GetCustomAttributes<UpdateAfterAttribute>())
                    if (byType.TryGetValue(a.SystemType, out var other) && other != s) after[s].Add(other);
                foreach (var b in s.SystemType.GetCustomAttributes<UpdateBeforeAttribute>())
                    if (byType.TryGetValue(b.SystemType, out var other) && other != s) after[other].Add(s);
            }

            var sorted = new List<ComponentSystemBase>();
            var done = new HashSet<ComponentSystemBase>();
            var visiting = new HashSet<ComponentSystemBase>();
            void Visit(ComponentSystemBase s)
            {
                if (done.Contains(s)) return;
                if (!visiting.Add(s))
                {
                    // A cycle only logs a warning here, and the systems are still added in visit
                    // order; Unity throws a CircularSystemDependencyException instead.
                    UnityEngine.Debug.LogWarning($"Found a cycle in the update order of {GetType().Name} at {s.SystemType.Name}.");
                    return;
                }

                foreach (var dep in initial.Where(x => after[s].Contains(x))) Visit(dep);
                visiting.Remove(s);
                done.Add(s);
                sorted.Add(s);
            }

            foreach (var s in initial) Visit(s);
            m_Systems.Clear();
            m_Systems.AddRange(sorted);
            foreach (var g in m_Systems.OfType<ComponentSystemGroup>()) g.SortSystems();
        }

        protected override void OnUpdate()
        {
            if (m_NeedsSort) SortSystems();
            foreach (var s in m_Systems.ToArray()) s.Update();
        }
    }
}
