// Part of the Unity.Entities stand-in: runs an IJobEntity's Execute over matching entities by reflection, writing ref parameters back.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Unity.Entities
{
    internal static class JobEntityRunner
    {
        private enum ParamKind { Entity, EntityIndex, ChunkIndex, Value, Ref, RefRW, RefRO, Buffer, Managed }

        private sealed class Param
        {
            public ParamKind Kind;
            public Type ComponentType;
            public MethodInfo Factory;
        }

        private sealed class Plan
        {
            public MethodInfo Execute;
            public Param[] Params;
            public EntityQueryDesc Desc;
        }

        private static readonly ConcurrentDictionary<Type, Plan> s_Plans = new ConcurrentDictionary<Type, Plan>();

        private static Plan GetPlan(Type jobType) => s_Plans.GetOrAdd(jobType, Build);

        private static Plan Build(Type jobType)
        {
            var execute = jobType.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .First(m => m.Name == "Execute");
            var all = new List<ComponentType>();
            var ps = new List<Param>();
            foreach (var p in execute.GetParameters())
            {
                Type t = p.ParameterType.IsByRef ? p.ParameterType.GetElementType() : p.ParameterType;
                var param = new Param();
                if (t == typeof(Entity)) param.Kind = ParamKind.Entity;
                else if (t == typeof(int) && p.GetCustomAttribute<EntityIndexInQueryAttribute>() != null) param.Kind = ParamKind.EntityIndex;
                else if (t == typeof(int) && p.GetCustomAttribute<ChunkIndexInQueryAttribute>() != null) param.Kind = ParamKind.ChunkIndex;
                else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(RefRW<>)) { param.Kind = ParamKind.RefRW; param.ComponentType = t.GetGenericArguments()[0]; }
                else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(RefRO<>)) { param.Kind = ParamKind.RefRO; param.ComponentType = t.GetGenericArguments()[0]; }
                else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(DynamicBuffer<>)) { param.Kind = ParamKind.Buffer; param.ComponentType = t.GetGenericArguments()[0]; }
                else if (!t.IsValueType) { param.Kind = ParamKind.Managed; param.ComponentType = t; }
                else { param.Kind = p.ParameterType.IsByRef ? ParamKind.Ref : ParamKind.Value; param.ComponentType = t; }

                if (param.Kind == ParamKind.RefRW || param.Kind == ParamKind.RefRO || param.Kind == ParamKind.Buffer)
                    param.Factory = typeof(JobEntityRunner).GetMethod(param.Kind.ToString(), BindingFlags.NonPublic | BindingFlags.Static).MakeGenericMethod(param.ComponentType);
                if (param.ComponentType != null) all.Add(ComponentType.ReadWrite(param.ComponentType));
                ps.Add(param);
            }

            // Only WithAll and WithNone attributes on the job type are read, so the other query
            // attributes Unity honours on a job, such as WithAny or WithOptions, add no condition
            // here.
            foreach (var a in jobType.GetCustomAttributes<WithAllAttribute>()) all.AddRange(a.Types.Select(ComponentType.ReadOnly));
            var none = jobType.GetCustomAttributes<WithNoneAttribute>().SelectMany(a => a.Types).Select(ComponentType.Exclude).ToArray();
            return new Plan { Execute = execute, Params = ps.ToArray(), Desc = new EntityQueryDesc { All = all.ToArray(), None = none } };
        }

        private static object RefRW<T>(EntityManager em, Entity e) where T : struct => em.GetRefRW<T>(e);
        private static object RefRO<T>(EntityManager em, Entity e) where T : struct => em.GetRefRO<T>(e);
        private static object Buffer<T>(EntityManager em, Entity e) where T : unmanaged, IBufferElementData => em.GetBuffer<T>(e);

        public static void Run(object job, EntityQuery query)
        {
            var state = SystemState.Current;
            if (query == null && state == null)
                throw new InvalidOperationException("An IJobEntity was scheduled outside a system update and without a query.");
            var plan = GetPlan(job.GetType());
            EntityManager em = query?.Manager ?? state.EntityManager;
            var own = em.CreateEntityQuery(plan.Desc);
            var entities = own.Collect();
            // A passed query only narrows the entities implied by Execute's parameters and
            // attributes, unlike Unity, where the passed query replaces that implied query.
            if (query != null)
            {
                var filter = new HashSet<Entity>(query.Collect());
                entities = entities.Where(filter.Contains).ToList();
            }

            var args = new object[plan.Params.Length];
            int entityIndex = 0;
            foreach (var e in entities)
            {
                for (int i = 0; i < plan.Params.Length; i++)
                {
                    var p = plan.Params[i];
                    switch (p.Kind)
                    {
                        case ParamKind.Entity: args[i] = e; break;
                        case ParamKind.EntityIndex: args[i] = entityIndex; break;
                        // The chunk index is always 0 here, unlike Unity, which passes the index
                        // of the chunk that holds the entity.
                        case ParamKind.ChunkIndex: args[i] = 0; break;
                        case ParamKind.RefRW:
                        case ParamKind.RefRO:
                        case ParamKind.Buffer: args[i] = p.Factory.Invoke(null, new object[] { em, e }); break;
                        default: args[i] = em.GetStore(p.ComponentType, false).GetBoxed(e.Index); break;
                    }
                }

                try
                {
                    plan.Execute.Invoke(job, args);
                }
                catch (TargetInvocationException tie) when (tie.InnerException != null)
                {
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(tie.InnerException).Throw();
                }

                for (int i = 0; i < plan.Params.Length; i++)
                    if (plan.Params[i].Kind == ParamKind.Ref)
                        em.GetStore(plan.Params[i].ComponentType, false).SetBoxed(e.Index, args[i]);
                entityIndex++;
            }
        }
    }
}
