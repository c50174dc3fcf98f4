// Stand-in engine internals: the MonoBehaviour life cycle (Awake, OnEnable, Start, Update, LateUpdate, FixedUpdate,
// OnDisable, OnDestroy) as Unity runs it, with the messages found by reflection, also on base classes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Lifecycle
    {
        static readonly Dictionary<(Type, string), MethodInfo> s_Methods = new Dictionary<(Type, string), MethodInfo>();
        static readonly Dictionary<Type, int> s_Order = new Dictionary<Type, int>();
        internal static readonly List<MonoBehaviour> s_Live = new List<MonoBehaviour>();
        static readonly List<MonoBehaviour> s_Pending = new List<MonoBehaviour>();
        static bool s_LiveDirty, s_FocusSent;
        static int s_BatchDepth;
        static long s_Seq;

        internal static void Reset()
        {
            s_Live.Clear();
            s_Pending.Clear();
            s_BatchDepth = 0;
            s_FocusSent = false;
        }

        internal static MethodInfo Message(Type type, string name)
        {
            lock (s_Methods)
            {
                if (s_Methods.TryGetValue((type, name), out var found)) return found;
                MethodInfo m = null;
                for (var t = type; t != null && m == null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(object); t = t.BaseType)
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == 0 && !x.IsGenericMethodDefinition && !x.IsAbstract);
                s_Methods[(type, name)] = m;
                return m;
            }
        }

        internal static int Order(Type type)
        {
            if (!s_Order.TryGetValue(type, out var o))
            {
                var a = (DefaultExecutionOrder)Attribute.GetCustomAttribute(type, typeof(DefaultExecutionOrder), true);
                s_Order[type] = o = a?.order ?? 0;
            }
            return o;
        }

        /// <summary>Calls a message; an exception is logged, as Unity does. Returns what the method returned.</summary>
        internal static object Call(Object target, string message)
        {
            var m = Message(target.GetType(), message);
            if (m == null) return null;
            try { return m.Invoke(target, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, target); }
            catch (Exception e) { Debug.LogException(e, target); }
            return null;
        }

        sealed class BatchScope : IDisposable
        {
            public void Dispose()
            {
                if (--s_BatchDepth > 0) return;
                while (s_Pending.Count > 0)
                {
                    var list = s_Pending.OrderBy(b => Order(b.GetType())).ThenBy(b => b.m_Seq).ToList();
                    s_Pending.Clear();
                    foreach (var mb in list) Wake(mb);
                }
            }
        }

        /// <summary>Objects made inside a batch get Awake/OnEnable at its end, in [DefaultExecutionOrder] order.</summary>
        internal static IDisposable Batch()
        {
            s_BatchDepth++;
            return new BatchScope();
        }

        internal static void Activate(MonoBehaviour mb)
        {
            if (mb.m_Seq == 0) mb.m_Seq = ++s_Seq;
            if (s_BatchDepth > 0) { if (!s_Pending.Contains(mb)) s_Pending.Add(mb); return; }
            Wake(mb);
        }

        static void Wake(MonoBehaviour mb)
        {
            if (mb.m_Destroyed || mb.gameObject == null || !mb.gameObject.activeInHierarchy) return;
            if (!mb.m_Awoken)
            {
                mb.m_Awoken = true;
                s_Live.Add(mb);
                s_LiveDirty = true;
                Call(mb, "Awake");
                if (mb.m_Destroyed || !mb.gameObject.activeInHierarchy) return;
            }
            if (mb.m_Enabled && !mb.m_EnabledCalled)
            {
                mb.m_EnabledCalled = true;
                Call(mb, "OnEnable");
            }
        }

        static void Sleep(MonoBehaviour mb)
        {
            if (!mb.m_EnabledCalled) return;
            mb.m_EnabledCalled = false;
            Call(mb, "OnDisable");
        }

        internal static void EnabledChanged(MonoBehaviour mb)
        {
            if (mb.gameObject == null || !mb.gameObject.activeInHierarchy || mb.m_Destroyed) return;
            if (mb.m_Enabled) Activate(mb); else Sleep(mb);
        }

        internal static void ActiveChanged(GameObject go, bool nowActive)
        {
            if (nowActive)
            {
                using (Batch())
                    foreach (var g in go.SelfAndDescendants(false))
                        foreach (var c in g.m_Components.ToArray())
                            if (c is MonoBehaviour mb) Activate(mb);
            }
            else
            {
                foreach (var g in go.SelfAndDescendants(true))
                    foreach (var c in g.m_Components.ToArray())
                        if (c is MonoBehaviour mb) { Sleep(mb); Coroutine.Stop(mb, x => true); }
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.m_Destroyed) return;
            if (obj is GameObject go)
            {
                var all = go.SelfAndDescendants(true).ToList();
                if (go.activeInHierarchy)
                    foreach (var g in all)
                        foreach (var c in g.m_Components.ToArray())
                            if (c is MonoBehaviour mb) Sleep(mb);
                foreach (var g in all)
                    foreach (var c in g.m_Components.ToArray())
                        if (c is MonoBehaviour mb && mb.m_Awoken && !mb.m_Destroyed) { Call(mb, "OnDestroy"); }
                foreach (var g in all)
                {
                    foreach (var c in g.m_Components.ToArray()) Gone(c);
                    g.m_Destroyed = true;
                    GameObject.s_All.Remove(g);
                }
                go.transform.m_Parent?.m_Children.Remove(go.transform);
            }
            else if (obj is Component c)
            {
                if (c is Transform) { Debug.LogError("Destroying the transform component is not allowed."); return; }
                if (c is MonoBehaviour mb)
                {
                    Sleep(mb);
                    if (mb.m_Awoken) Call(mb, "OnDestroy");
                }
                Gone(c);
                c.gameObject?.m_Components.Remove(c);
            }
            else if (obj is ScriptableObject so)
            {
                Call(so, "OnDisable");
                Call(so, "OnDestroy");
                so.m_Destroyed = true;
                ScriptableObject.s_Live.Remove(so);
            }
            else obj.m_Destroyed = true;
        }

        static void Gone(Component c)
        {
            c.m_Destroyed = true;
            if (c is MonoBehaviour mb)
            {
                Coroutine.Stop(mb, x => true);
                EngineLoop.CancelInvoke(mb, null);
                s_Live.Remove(mb);
            }
        }

        static List<MonoBehaviour> Snapshot()
        {
            if (s_LiveDirty)
            {
                // Unity leaves the order of scripts with equal execution order undefined; here the
                // tie goes to the one first passed to Activate (lower m_Seq), and batched Awake
                // calls are ordered the same way.
                var sorted = s_Live.OrderBy(b => Order(b.GetType())).ThenBy(b => b.m_Seq).ToList();
                s_Live.Clear();
                s_Live.AddRange(sorted);
                s_LiveDirty = false;
            }
            return s_Live.ToList();
        }

        static bool Running(MonoBehaviour mb) => !mb.m_Destroyed && mb.m_EnabledCalled && mb.m_Enabled && mb.gameObject != null && mb.gameObject.activeInHierarchy;

        internal static void RunStarts()
        {
            foreach (var mb in Snapshot())
            {
                if (mb.m_Started || !Running(mb)) continue;
                mb.m_Started = true;
                var r = Call(mb, "Start");
                if (r is IEnumerator e && Running(mb)) Coroutine.Start(mb, e, null);
            }
        }

        internal static void Run(string message)
        {
            if (message != "LateUpdate") RunStarts();
            if (message == "Update" && !s_FocusSent)
            {
                // the application has the focus from its start: the scripts of the first frame are told once
                s_FocusSent = true;
                Broadcast("OnApplicationFocus", true);
            }
            foreach (var mb in Snapshot())
                if (mb.m_Started && Running(mb)) Call(mb, message);
        }

        internal static void Broadcast(string message, object arg)
        {
            foreach (var mb in Snapshot())
            {
                if (mb.m_Destroyed || mb.gameObject == null || !mb.gameObject.activeInHierarchy) continue;
                var m = MonoBehaviour.FindMethod(mb.GetType(), message);
                if (m == null) continue;
                try { m.Invoke(mb, m.GetParameters().Length == 0 ? null : new[] { arg }); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, mb); }
            }
        }

        internal static void SendMessage(IEnumerable<GameObject> targets, string methodName, object value)
        {
            foreach (var g in targets.ToList())
                foreach (var c in g.m_Components.ToArray())
                {
                    if (!(c is MonoBehaviour mb) || mb.m_Destroyed) continue;
                    var m = MonoBehaviour.FindMethod(mb.GetType(), methodName);
                    if (m == null) continue;
                    try { m.Invoke(mb, m.GetParameters().Length == 0 ? null : new[] { value }); }
                    catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, mb); }
                }
        }
    }
}
