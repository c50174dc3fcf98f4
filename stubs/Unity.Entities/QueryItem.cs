// Part of the Unity.Entities stand-in: how one SystemAPI.Query type argument (RefRW, RefRO, DynamicBuffer, managed) is read.
using System;
using System.Reflection;

namespace Unity.Entities
{
    internal static class QueryItem<T>
    {
        public static readonly Type ComponentType;
        private static readonly Func<EntityManager, Entity, T> s_Get;

        static QueryItem()
        {
            Type t = typeof(T);
            string factory = null;
            if (t.IsGenericType)
            {
                var def = t.GetGenericTypeDefinition();
                if (def == typeof(RefRW<>)) factory = nameof(RefRWOf);
                else if (def == typeof(RefRO<>)) factory = nameof(RefROOf);
                else if (def == typeof(DynamicBuffer<>)) factory = nameof(BufferOf);
            }

            if (factory != null)
            {
                ComponentType = t.GetGenericArguments()[0];
                var m = typeof(QueryItem<T>).GetMethod(factory, BindingFlags.NonPublic | BindingFlags.Static).MakeGenericMethod(ComponentType);
                s_Get = (Func<EntityManager, Entity, T>)m.CreateDelegate(typeof(Func<EntityManager, Entity, T>));
            }
            else
            {
                ComponentType = t;
                s_Get = (em, e) => (T)em.GetStore(t, false).GetBoxed(e.Index);
            }
        }

        public static T Get(EntityManager em, Entity e) => s_Get(em, e);

        private static T RefRWOf<U>(EntityManager em, Entity e) where U : struct => (T)(object)em.GetRefRW<U>(e);
        private static T RefROOf<U>(EntityManager em, Entity e) where U : struct => (T)(object)em.GetRefRO<U>(e);
        private static T BufferOf<U>(EntityManager em, Entity e) where U : unmanaged, IBufferElementData => (T)(object)em.GetBuffer<U>(e);
    }
}
