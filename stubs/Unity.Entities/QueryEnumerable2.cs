// Stand-in for the foreach query Unity generates for SystemAPI.Query<T1, T2>: walks matching entities, yielding its components.
using System.Collections;
using System.Collections.Generic;

namespace Unity.Entities
{
    public readonly struct QueryEnumerable<T1, T2> : IEnumerable<(T1, T2)>
    {
        private readonly QueryCore m_Core;

        internal QueryEnumerable(QueryCore core) { m_Core = core; }

        public QueryEnumerableWithEntity<T1, T2> WithEntityAccess() => new QueryEnumerableWithEntity<T1, T2>(m_Core);
        public QueryEnumerable<T1, T2> WithAll<U1>() => new QueryEnumerable<T1, T2>(m_Core.WithAll(typeof(U1)));
        public QueryEnumerable<T1, T2> WithAll<U1, U2>() => new QueryEnumerable<T1, T2>(m_Core.WithAll(typeof(U1), typeof(U2)));
        public QueryEnumerable<T1, T2> WithAll<U1, U2, U3>() => new QueryEnumerable<T1, T2>(m_Core.WithAll(typeof(U1), typeof(U2), typeof(U3)));
        public QueryEnumerable<T1, T2> WithNone<U1>() => new QueryEnumerable<T1, T2>(m_Core.WithNone(typeof(U1)));
        public QueryEnumerable<T1, T2> WithNone<U1, U2>() => new QueryEnumerable<T1, T2>(m_Core.WithNone(typeof(U1), typeof(U2)));
        public QueryEnumerable<T1, T2> WithNone<U1, U2, U3>() => new QueryEnumerable<T1, T2>(m_Core.WithNone(typeof(U1), typeof(U2), typeof(U3)));
        public QueryEnumerable<T1, T2> WithAny<U1>() => new QueryEnumerable<T1, T2>(m_Core.WithAny(typeof(U1)));
        public QueryEnumerable<T1, T2> WithAny<U1, U2>() => new QueryEnumerable<T1, T2>(m_Core.WithAny(typeof(U1), typeof(U2)));
        public QueryEnumerable<T1, T2> WithAny<U1, U2, U3>() => new QueryEnumerable<T1, T2>(m_Core.WithAny(typeof(U1), typeof(U2), typeof(U3)));
        public QueryEnumerable<T1, T2> WithAbsent<U1>() => new QueryEnumerable<T1, T2>(m_Core.WithNone(typeof(U1)));
        public QueryEnumerable<T1, T2> WithAbsent<U1, U2>() => new QueryEnumerable<T1, T2>(m_Core.WithNone(typeof(U1), typeof(U2)));
        public QueryEnumerable<T1, T2> WithAbsent<U1, U2, U3>() => new QueryEnumerable<T1, T2>(m_Core.WithNone(typeof(U1), typeof(U2), typeof(U3)));
        /// <summary>
        /// As WithNone, WithDisabled drops entities that have U1, where Unity keeps only those
        /// whose U1 is present and disabled.
        /// </summary>
        public QueryEnumerable<T1, T2> WithDisabled<U1>() => new QueryEnumerable<T1, T2>(m_Core.WithNone(typeof(U1)));
        public QueryEnumerable<T1, T2> WithDisabled<U1, U2>() => new QueryEnumerable<T1, T2>(m_Core.WithNone(typeof(U1), typeof(U2)));
        public QueryEnumerable<T1, T2> WithDisabled<U1, U2, U3>() => new QueryEnumerable<T1, T2>(m_Core.WithNone(typeof(U1), typeof(U2), typeof(U3)));
        /// <summary>
        /// Here WithPresent and WithChangeFilter leave the query as it was, while Unity requires U1
        /// to be present, or skips chunks whose U1 has not changed.
        /// </summary>
        public QueryEnumerable<T1, T2> WithPresent<U1>() => new QueryEnumerable<T1, T2>(m_Core.Same(typeof(U1)));
        public QueryEnumerable<T1, T2> WithPresent<U1, U2>() => new QueryEnumerable<T1, T2>(m_Core.Same(typeof(U1), typeof(U2)));
        public QueryEnumerable<T1, T2> WithPresent<U1, U2, U3>() => new QueryEnumerable<T1, T2>(m_Core.Same(typeof(U1), typeof(U2), typeof(U3)));
        public QueryEnumerable<T1, T2> WithChangeFilter<U1>() => new QueryEnumerable<T1, T2>(m_Core.Same(typeof(U1)));
        public QueryEnumerable<T1, T2> WithChangeFilter<U1, U2>() => new QueryEnumerable<T1, T2>(m_Core.Same(typeof(U1), typeof(U2)));
        public QueryEnumerable<T1, T2> WithChangeFilter<U1, U2, U3>() => new QueryEnumerable<T1, T2>(m_Core.Same(typeof(U1), typeof(U2), typeof(U3)));
        /// <summary>
        /// The options are dropped here, while Unity applies them, for instance to include disabled
        /// entities.
        /// </summary>
        public QueryEnumerable<T1, T2> WithOptions(EntityQueryOptions options) => this;

        public IEnumerator<(T1, T2)> GetEnumerator()
        {
            var em = m_Core.Manager;
            foreach (var e in m_Core.Entities())
                yield return (QueryItem<T1>.Get(em, e), QueryItem<T2>.Get(em, e));
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
