// Stand-in for VContainer's scoped container: resolves its own registrations, else its parent's; Singleton objects
// live in the container that registered them, Scoped ones once per container, Transient ones anew each time.
// Classes are built through their [Inject] constructor (else the one with most parameters), then their [Inject]
// fields, properties and methods are filled.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace VContainer
{
    public sealed class Container : IObjectResolver
    {
        readonly Dictionary<Type, RegistrationBuilder> m_Map = new Dictionary<Type, RegistrationBuilder>();
        readonly List<RegistrationBuilder> m_Registrations;
        readonly Dictionary<RegistrationBuilder, object> m_Shared = new Dictionary<RegistrationBuilder, object>();
        readonly List<IDisposable> m_Disposables = new List<IDisposable>();
        readonly HashSet<Type> m_Building = new HashSet<Type>();

        public Container Parent { get; }
        public object ApplicationOrigin { get; }

        internal Container(List<RegistrationBuilder> registrations, Container parent, object origin)
        {
            m_Registrations = registrations.ToList();
            Parent = parent;
            ApplicationOrigin = origin;
            foreach (var r in m_Registrations)
                foreach (var t in r.ServiceTypes)
                    m_Map[t] = r;
        }

        internal void InjectRegisteredInstances()
        {
            foreach (var r in m_Registrations.Where(r => r.InjectInstance))
            {
                var instance = Get(r, this);
                Inject(instance);
            }
        }

        public object Resolve(Type type)
        {
            if (TryResolve(type, out var o)) return o;
            throw new VContainerException(type, $"No such registration of type: {type}");
        }

        /// <summary>
        /// The map keeps one registration per type, and when a type is registered twice the later
        /// one wins. This stub never builds IEnumerable&lt;T&gt; or IReadOnlyList&lt;T&gt; from
        /// several registrations, unlike VContainer, which resolves such collections of every
        /// registration of T.
        /// </summary>
        public bool TryResolve(Type type, out object resolved)
        {
            if (type == typeof(IObjectResolver)) { resolved = this; return true; }
            for (var c = this; c != null; c = c.Parent)
                if (c.m_Map.TryGetValue(type, out var r))
                {
                    resolved = r.Lifetime == Lifetime.Scoped ? Get(r, this) : c.Get(r, this);
                    return true;
                }
            resolved = null;
            return false;
        }

        object Get(RegistrationBuilder r, Container requester)
        {
            if (r.Lifetime == Lifetime.Transient) return Create(r, requester);
            if (m_Shared.TryGetValue(r, out var shared)) return shared;
            var o = r.HasInstance ? r.Instance : r.FindInstance != null ? r.FindInstance() : Create(r, this);
            m_Shared[r] = o;
            if (!r.HasInstance && r.FindInstance == null && o is IDisposable d) m_Disposables.Add(d);
            return o;
        }

        object Create(RegistrationBuilder r, Container scope)
        {
            if (r.Factory != null) return r.Factory(scope);
            var type = r.ImplementationType;
            if (typeof(UnityEngine.Component).IsAssignableFrom(type))
                throw new VContainerException(type, $"UnityEngine.Component:{type.Name} cannot be `new`");
            if (!m_Building.Add(type)) throw new VContainerException(type, $"Circular dependency detected! type: {type}");
            try
            {
                var ctors = type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                var ctor = ctors.FirstOrDefault(c => c.IsDefined(typeof(InjectAttribute), true))
                           ?? ctors.Where(c => c.IsPublic).OrderByDescending(c => c.GetParameters().Length).FirstOrDefault()
                           ?? ctors.OrderByDescending(c => c.GetParameters().Length).FirstOrDefault();
                if (ctor == null) throw new VContainerException(type, $"Type does not found injectable constructor, type: {type.Name}");
                var args = ctor.GetParameters().Select(p => Argument(p, r.Parameters, scope)).ToArray();
                object instance;
                try { instance = ctor.Invoke(args); }
                catch (TargetInvocationException e) { throw e.InnerException ?? e; }
                scope.Inject(instance, r.Parameters);
                return instance;
            }
            finally { m_Building.Remove(type); }
        }

        object Argument(ParameterInfo p, List<(string name, Type type, object value)> parameters, Container scope)
        {
            foreach (var (name, type, value) in parameters)
                if ((name != null && name == p.Name) || (type != null && type == p.ParameterType)) return value;
            if (scope.TryResolve(p.ParameterType, out var o)) return o;
            if (p.HasDefaultValue) return p.DefaultValue;
            throw new VContainerException(p.ParameterType, $"Failed to resolve {p.Member.DeclaringType} : No such registration of type: {p.ParameterType}");
        }

        public void Inject(object instance) => Inject(instance, null);

        void Inject(object instance, List<(string name, Type type, object value)> parameters)
        {
            if (instance == null) return;
            parameters ??= new List<(string, Type, object)>();
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            var chain = new List<Type>();
            for (var t = instance.GetType(); t != null && t != typeof(object); t = t.BaseType) chain.Insert(0, t);
            foreach (var t in chain)
            {
                foreach (var f in t.GetFields(flags))
                    if (f.IsDefined(typeof(InjectAttribute), true)) f.SetValue(instance, Value(f.FieldType, f.Name, parameters, t));
                foreach (var p in t.GetProperties(flags))
                    if (p.IsDefined(typeof(InjectAttribute), true))
                    {
                        var setter = p.GetSetMethod(true);
                        if (setter != null) setter.Invoke(instance, new[] { Value(p.PropertyType, p.Name, parameters, t) });
                        else t.GetField($"<{p.Name}>k__BackingField", flags)?.SetValue(instance, Value(p.PropertyType, p.Name, parameters, t));
                    }
                foreach (var m in t.GetMethods(flags))
                    if (m.IsDefined(typeof(InjectAttribute), true))
                    {
                        var args = m.GetParameters().Select(p => Argument(p, parameters, this)).ToArray();
                        try { m.Invoke(instance, args); }
                        catch (TargetInvocationException e) { throw e.InnerException ?? e; }
                    }
            }
        }

        object Value(Type type, string name, List<(string name, Type type, object value)> parameters, Type owner)
        {
            foreach (var (n, t, v) in parameters)
                if ((n != null && n == name) || (t != null && t == type)) return v;
            if (TryResolve(type, out var o)) return o;
            throw new VContainerException(type, $"Failed to resolve {owner} : No such registration of type: {type}");
        }

        public void Dispose()
        {
            foreach (var d in m_Disposables) d.Dispose();
            m_Disposables.Clear();
            m_Shared.Clear();
        }
    }
}
