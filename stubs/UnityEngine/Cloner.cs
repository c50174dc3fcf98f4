// Stand-in engine internals: Object.Instantiate. A GameObject is copied with its children and components; each
// component gets a copy of its serialized fields (public or [SerializeField]), references inside the copied hierarchy
// point at the copies; Awake/OnEnable run once the whole copy is made.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        static readonly HashSet<Type> s_EngineBases = new HashSet<Type>
        {
            typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform), typeof(RectTransform), typeof(GameObject), typeof(ScriptableObject)
        };

        internal static Object Clone(Object original, Transform parent, bool worldStays, Vector3? position, Quaternion? rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var srcGo = original as GameObject ?? (original as Component)?.gameObject;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            if (srcGo == null)
            {
                if (original is ScriptableObject so)
                {
                    var copy = (ScriptableObject)Activator.CreateInstance(so.GetType(), true);
                    CopyFields(so, copy, map, 0);
                    copy.name = so.name + "(Clone)";
                    Lifecycle.Call(copy, "Awake");
                    Lifecycle.Call(copy, "OnEnable");
                    return copy;
                }
                // Unity copies such an object in full; here it is a member-wise copy in which only
                // arrays, lists, sets and dictionaries held directly in fields get their own
                // copies, with their elements still shared.
                var plain = original.CloneShallow();
                for (var t = plain.GetType(); t != null && t != typeof(Object); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (!f.IsLiteral && !f.IsStatic && CopyCollection(f.GetValue(plain), out var own)) f.SetValue(plain, own);
                plain.name = original.name + "(Clone)";
                return plain;
            }

            using (Lifecycle.Batch())
            {
                var root = Build(srcGo, map);
                foreach (var pair in map.ToList())
                    if (pair.Key is Component sc && !(sc is Transform)) CopyFields(sc, (Component)pair.Value, map, 0);
                root.name = srcGo.name + "(Clone)";
                var t = root.transform;
                if (parent != null) t.SetParent(parent, false);
                if (position.HasValue) { t.position = position.Value; t.rotation = rotation.Value; }
                else if (parent != null && worldStays) { t.position = srcGo.transform.position; t.rotation = srcGo.transform.rotation; }
                foreach (var g in root.SelfAndDescendants(false))
                    foreach (var c in g.m_Components)
                        if (c is MonoBehaviour mb) Lifecycle.Activate(mb);
                return (Object)map[original];
            }
        }

        static GameObject Build(GameObject src, Dictionary<object, object> map)
        {
            var go = src.transform is RectTransform ? new GameObject(src.name, typeof(RectTransform)) : new GameObject(src.name);
            go.m_ActiveSelf = src.m_ActiveSelf;
            go.tag = src.tag;
            go.layer = src.layer;
            go.isStatic = src.isStatic;
            map[src] = go;
            var st = src.transform;
            var dt = go.transform;
            map[st] = dt;
            dt.localPosition = st.localPosition;
            dt.localRotation = st.localRotation;
            dt.localScale = st.localScale;
            if (st is RectTransform sr && dt is RectTransform dr)
            {
                dr.anchorMin = sr.anchorMin; dr.anchorMax = sr.anchorMax; dr.anchoredPosition = sr.anchoredPosition;
                dr.sizeDelta = sr.sizeDelta; dr.pivot = sr.pivot;
            }
            foreach (var c in src.m_Components)
            {
                if (c is Transform || c.m_Destroyed) continue;
                var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                nc.m_GameObject = go;
                if (c is Behaviour b) ((Behaviour)nc).m_Enabled = b.m_Enabled;
                go.m_Components.Add(nc);
                map[c] = nc;
            }
            foreach (var child in st.m_Children.ToArray())
            {
                var cgo = Build(child.gameObject, map);
                cgo.transform.m_Parent = dt;
                dt.m_Children.Add(cgo.transform);
            }
            return go;
        }

        static bool IsEngineType(Type t) => t.Assembly == typeof(Object).Assembly;

        static IEnumerable<FieldInfo> Fields(Type type)
        {
            for (var t = type; t != null && t != typeof(object) && !s_EngineBases.Contains(t); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    yield return f;
        }

        internal static bool IsSerialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsNotSerialized) return false;
            return f.IsPublic || f.IsDefined(typeof(SerializeField), true) || f.IsDefined(typeof(SerializeReference), true);
        }

        static void CopyFields(object src, object dst, Dictionary<object, object> map, int depth)
        {
            foreach (var f in Fields(src.GetType()))
            {
                bool engine = IsEngineType(f.DeclaringType);
                if (f.IsStatic || f.IsLiteral || f.IsNotSerialized) continue;
                if (!engine && !IsSerialized(f)) continue;
                var v = f.GetValue(src);
                if (CloneValue(v, f.FieldType, map, depth, engine, out var copy)) f.SetValue(dst, copy);
            }
        }

        static bool CloneValue(object v, Type declared, Dictionary<object, object> map, int depth, bool engine, out object copy)
        {
            copy = v;
            if (v == null) return true;
            if (v is Object o) { if (map.TryGetValue(o, out var m)) copy = m; return true; }
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || t.IsValueType) return true;
            if (v is Delegate) return engine;
            if (depth > 10) return false;
            if (v is Array arr)
            {
                var et = t.GetElementType();
                var na = Array.CreateInstance(et, arr.Length);
                for (int i = 0; i < arr.Length; i++)
                    if (CloneValue(arr.GetValue(i), et, map, depth + 1, engine, out var e)) na.SetValue(e, i);
                copy = na;
                return true;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var et = t.GetGenericArguments()[0];
                var nl = (IList)Activator.CreateInstance(t);
                foreach (var item in (IList)v)
                    nl.Add(CloneValue(item, et, map, depth + 1, engine, out var e) ? e : null);
                copy = nl;
                return true;
            }
            if (t.IsSerializable || t.IsDefined(typeof(SerializableAttribute), false))
            {
                object n;
                try { n = Activator.CreateInstance(t, true); } catch { n = RuntimeHelpers.GetUninitializedObject(t); }
                CopyFields(v, n, map, depth + 1);
                copy = n;
                return true;
            }
            if (engine && CopyCollection(v, out var own)) { copy = own; return true; }
            return engine;
        }

        /// <summary>A copy of a dictionary, set or list (its elements shared), so a copied object keeps its own.</summary>
        static bool CopyCollection(object v, out object copy)
        {
            copy = null;
            if (v == null || v is string) return false;
            var t = v.GetType();
            if (v is Array a) { copy = a.Clone(); return true; }
            if (!t.IsGenericType || !(v is IEnumerable) || !(v is IDictionary || v is IList || t.GetInterfaces().Any(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(ISet<>))))
                return false;
            try { copy = Activator.CreateInstance(t, v); return true; }
            catch (Exception) { return false; }
        }
    }
}
