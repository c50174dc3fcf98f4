// Stand-in for Unity.Entities' DefaultWorldInitialization: builds the default World the way Unity's automatic bootstrap does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Unity.Entities
{
    public static class DefaultWorldInitialization
    {
        /// <summary>
        /// Creates a World with the three root groups and every system type of the loaded assemblies that has no
        /// [DisableAutoCreation] and whose [WorldSystemFilter] (if any) includes Default; each goes into the group
        /// its [UpdateInGroup] names (SimulationSystemGroup otherwise), and the groups are sorted.
        /// </summary>
        public static World Initialize(string defaultWorldName, bool editorWorld = false)
        {
            // The editorWorld argument is ignored, so Default filtering is always used; Unity
            // filters on Editor flags for an editor world. Unlike Unity, this stub also never adds
            // the world to the player loop.
            var world = new World(defaultWorldName);
            World.DefaultGameObjectInjectionWorld = world;
            AddSystemsToRootLevelSystemGroups(world, GetAllSystems(WorldSystemFilterFlags.Default));
            return world;
        }

        /// <summary>
        /// requireExecuteAlways is ignored here; in Unity, passing true keeps only systems marked
        /// [ExecuteAlways].
        /// </summary>
        public static IReadOnlyList<Type> GetAllSystems(WorldSystemFilterFlags filterFlags, bool requireExecuteAlways = false)
        {
            var result = new List<Type>();
            string stubs = typeof(World).Assembly.GetName().Name;
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (asm != typeof(World).Assembly && !asm.GetReferencedAssemblies().Any(r => r.Name == stubs)) continue;
                if (asm.GetCustomAttribute<DisableAutoCreationAttribute>() != null) continue;
                Type[] types;
                try { types = asm.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (var t in types)
                {
                    if (t.IsAbstract || t.ContainsGenericParameters) continue;
                    bool isManaged = typeof(ComponentSystemBase).IsAssignableFrom(t) && t.IsClass;
                    bool isUnmanaged = t.IsValueType && typeof(ISystem).IsAssignableFrom(t);
                    if (!isManaged && !isUnmanaged) continue;
                    if (t.GetCustomAttribute<DisableAutoCreationAttribute>(false) != null) continue;
                    if (t == typeof(InitializationSystemGroup) || t == typeof(SimulationSystemGroup) || t == typeof(PresentationSystemGroup) || t == typeof(UnmanagedSystem)) continue;
                    var filter = t.GetCustomAttribute<WorldSystemFilterAttribute>();
                    if (filter != null && (filter.FilterFlags & filterFlags) == 0) continue;
                    result.Add(t);
                }
            }

            return result;
        }

        public static void AddSystemsToRootLevelSystemGroups(World world, IEnumerable<Type> systemTypes)
        {
            var init = world.GetOrCreateSystemManaged<InitializationSystemGroup>();
            var sim = world.GetOrCreateSystemManaged<SimulationSystemGroup>();
            var pres = world.GetOrCreateSystemManaged<PresentationSystemGroup>();
            var types = systemTypes.ToList();
            var created = new List<ComponentSystemBase>();
            foreach (var t in types)
            {
                try { created.Add(world.GetOrCreateSystemManaged(t)); }
                catch (Exception e) { UnityEngine.Debug.LogException(e); }
            }

            foreach (var system in created)
            {
                var attr = system.SystemType.GetCustomAttributes<UpdateInGroupAttribute>().FirstOrDefault();
                Type groupType = attr?.GroupType ?? typeof(SimulationSystemGroup);
                var group = world.GetExistingSystemManaged(groupType) as ComponentSystemGroup;
                if (group == null && typeof(ComponentSystemGroup).IsAssignableFrom(groupType))
                    group = (ComponentSystemGroup)world.GetOrCreateSystemManaged(groupType);
                (group ?? sim).AddSystemToUpdateList(system);
            }

            init.SortSystems();
            sim.SortSystems();
            pres.SortSystems();
        }
    }
}
