// Part of the Fusion stand-in (no Fusion type): reads a behaviour's [Networked] properties, as Fusion's weaver would.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Fusion
{
    internal static class NetworkedState
    {
        private const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        public static IEnumerable<PropertyInfo> Properties(Type type)
        {
            for (var t = type; t != null && t != typeof(NetworkBehaviour); t = t.BaseType)
            {
                foreach (var p in t.GetProperties(All))
                {
                    if (p.GetCustomAttribute<NetworkedAttribute>() != null && p.GetIndexParameters().Length == 0)
                    {
                        yield return p;
                    }
                }
            }
        }

        /// <summary>Gives each networked collection that has a backing field its storage, sized by [Capacity].</summary>
        public static void InitCollections(NetworkBehaviour behaviour)
        {
            foreach (var p in Properties(behaviour.GetType()))
            {
                var type = p.PropertyType;
                if (!type.IsGenericType) continue;
                var definition = type.GetGenericTypeDefinition();
                if (definition != typeof(NetworkArray<>) && definition != typeof(NetworkLinkedList<>) && definition != typeof(NetworkDictionary<,>)) continue;
                var field = p.DeclaringType.GetField($"<{p.Name}>k__BackingField", All);
                if (field == null) continue;
                var current = field.GetValue(behaviour);
                if (type.GetField("_items", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(current) != null) continue;
                int capacity = p.GetCustomAttribute<CapacityAttribute>()?.Length ?? 1;
                field.SetValue(behaviour, Activator.CreateInstance(type, capacity));
            }
        }

        public static object Snapshot(object value)
        {
            if (value is IEnumerable items && !(value is string))
            {
                return items.Cast<object>().ToArray();
            }
            return value;
        }

        public static bool Same(object a, object b)
        {
            if (a is object[] x && b is object[] y)
            {
                return x.Length == y.Length && x.Zip(y, Equals).All(e => e);
            }
            return Equals(a, b);
        }

        public static Dictionary<string, object> Read(NetworkBehaviour behaviour)
        {
            var values = new Dictionary<string, object>();
            foreach (var p in Properties(behaviour.GetType()))
            {
                if (!values.ContainsKey(p.Name) && p.GetMethod != null)
                {
                    values[p.Name] = Snapshot(p.GetValue(behaviour));
                }
            }
            return values;
        }

        /// <summary>Calls the [OnChangedRender] method of each property whose value differs from the last snapshot.</summary>
        public static void CallChangedRender(NetworkBehaviour behaviour, Dictionary<string, object> last)
        {
            foreach (var p in Properties(behaviour.GetType()))
            {
                var attribute = p.GetCustomAttribute<OnChangedRenderAttribute>();
                if (attribute == null || p.GetMethod == null) continue;
                var value = Snapshot(p.GetValue(behaviour));
                if (last.TryGetValue(p.Name, out var previous) && Same(previous, value)) continue;
                bool first = !last.ContainsKey(p.Name);
                last[p.Name] = value;
                if (first) continue;
                var method = FindMethod(behaviour.GetType(), attribute.MethodName);
                if (method == null) continue;
                method.Invoke(behaviour, method.GetParameters().Length == 0 ? null : new object[method.GetParameters().Length]);
            }
        }

        private static MethodInfo FindMethod(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var method = t.GetMethods(All).FirstOrDefault(m => m.Name == name);
                if (method != null) return method;
            }
            return null;
        }
    }
}
