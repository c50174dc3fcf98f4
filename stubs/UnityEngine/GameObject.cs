// Stand-in for UnityEngine.GameObject: holds its components and its active state; drives the components' life cycle.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> s_All = new List<GameObject>();
        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_ActiveSelf = true;
        internal int m_SceneHandle;
        string m_Tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, null) { }

        public GameObject(string name, params Type[] components)
        {
            EngineLoop.Boot();
            this.name = name;
            bool rect = components != null && components.Contains(typeof(RectTransform));
            var t = rect ? new RectTransform() : new Transform();
            t.m_GameObject = this;
            m_Components.Add(t);
            s_All.Add(this);
            MoveToScene(SceneManager.GetActiveScene());
            if (components != null)
                using (Lifecycle.Batch())
                    foreach (var c in components)
                        if (c != typeof(RectTransform) && c != typeof(Transform)) AddComponent(c);
        }

        public Transform transform => (Transform)m_Components[0];
        public GameObject gameObject => this;
        public Scene scene => new Scene(transform.root.gameObject.m_SceneHandle);
        /// <summary>
        /// Any int is kept; Unity allows only layers 0 to 31 and reports an error otherwise.
        /// </summary>
        public int layer { get; set; }
        public bool isStatic { get; set; }
        /// <summary>
        /// Any tag is accepted and compared as plain text; Unity throws when setting or searching
        /// for a tag not defined in its tag list, and logs an error from CompareTag for one.
        /// </summary>
        public string tag { get => m_Tag; set => m_Tag = string.IsNullOrEmpty(value) ? "Untagged" : value; }
        public bool CompareTag(string tag) => m_Tag == tag;
        public bool activeSelf => m_ActiveSelf;
        public bool activeInHierarchy => !m_Destroyed && m_ActiveSelf && (transform.m_Parent == null || transform.m_Parent.gameObject.activeInHierarchy);

        internal void MoveToScene(Scene s)
        {
            m_SceneHandle = s.handle;
        }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value || m_Destroyed) return;
            bool was = activeInHierarchy;
            m_ActiveSelf = value;
            if (was != activeInHierarchy) Lifecycle.ActiveChanged(this, !was);
        }

        // ---- components ----
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (m_Destroyed) throw new MissingReferenceException("The object of type 'GameObject' has been destroyed but you are still trying to access it.");
            if (componentType == typeof(RectTransform) && !(transform is RectTransform))
            {
                var rt = new RectTransform();
                rt.TakeOver(transform);
                m_Components[0] = rt;
                return rt;
            }
            if (typeof(Transform).IsAssignableFrom(componentType)) return transform;
            if (Attribute.IsDefined(componentType, typeof(DisallowMultipleComponent), true) && GetComponent(componentType) != null)
                return null;
            using (Lifecycle.Batch())
            {
                foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                    foreach (var rt in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                        if (rt != null && GetComponent(rt) == null && !rt.IsAbstract) AddComponent(rt);
                var c = (Component)Activator.CreateInstance(componentType, true);
                c.m_GameObject = this;
                m_Components.Add(c);
                if (c is MonoBehaviour mb && activeInHierarchy) Lifecycle.Activate(mb);
                return c;
            }
        }

        internal Component FirstOf(Type type)
        {
            foreach (var c in m_Components)
                if (!c.m_Destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T GetComponent<T>() => (T)(object)FirstOf(typeof(T));
        public Component GetComponent(Type type) => FirstOf(type);
        public Component GetComponent(string type) => m_Components.FirstOrDefault(c => !c.m_Destroyed && c.GetType().Name == type);
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public bool TryGetComponent(Type type, out Component component) { component = FirstOf(type); return component != null; }
        public T[] GetComponents<T>() => m_Components.Where(c => !c.m_Destroyed && c is T).Cast<T>().ToArray();
        public Component[] GetComponents(Type type) => m_Components.Where(c => !c.m_Destroyed && type.IsInstanceOfType(c)).ToArray();
        public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(GetComponents<T>()); }

        internal IEnumerable<GameObject> SelfAndDescendants(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            yield return this;
            foreach (var child in transform.m_Children.ToArray())
                foreach (var g in child.gameObject.SelfAndDescendants(includeInactive))
                    yield return g;
        }

        internal IEnumerable<GameObject> SelfAndAncestors()
        {
            for (var t = transform; t != null; t = t.m_Parent) yield return t.gameObject;
        }

        public Component GetComponentInChildren(Type type, bool includeInactive = false)
            => SelfAndDescendants(includeInactive).Select(g => g.FirstOf(type)).FirstOrDefault(c => c != null);
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => SelfAndDescendants(includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray();
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(GetComponentsInChildren<T>(includeInactive)); }
        public void GetComponentsInChildren<T>(List<T> results) => GetComponentsInChildren(false, results);
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => SelfAndDescendants(includeInactive).SelectMany(g => g.GetComponents(type)).ToArray();

        public Component GetComponentInParent(Type type, bool includeInactive = false)
            => SelfAndAncestors().Where(g => includeInactive || g.activeInHierarchy).Select(g => g.FirstOf(type)).FirstOrDefault(c => c != null);
        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive) => (T)(object)GetComponentInParent(typeof(T), includeInactive);
        public T[] GetComponentsInParent<T>() => GetComponentsInParent<T>(false);
        public T[] GetComponentsInParent<T>(bool includeInactive) => SelfAndAncestors().Where(g => includeInactive || g.activeInHierarchy).SelectMany(g => g.GetComponents<T>()).ToArray();
        public void GetComponentsInParent<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(GetComponentsInParent<T>(includeInactive)); }

        // ---- find ----
        public static GameObject Find(string name)
        {
            if (name == null) return null;
            if (name.Contains("/"))
            {
                var path = name.TrimStart('/');
                var first = path.Split('/')[0];
                foreach (var root in s_All.Where(g => !g.m_Destroyed && g.transform.m_Parent == null && g.activeInHierarchy && g.name == first).ToArray())
                {
                    var t = path.Length == first.Length ? root.transform : root.transform.Find(path.Substring(first.Length + 1));
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            return s_All.FirstOrDefault(g => !g.m_Destroyed && g.activeInHierarchy && g.name == name);
        }

        public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);
        public static GameObject FindGameObjectWithTag(string tag) => s_All.FirstOrDefault(g => !g.m_Destroyed && g.activeInHierarchy && g.m_Tag == tag);
        public static GameObject[] FindGameObjectsWithTag(string tag) => s_All.Where(g => !g.m_Destroyed && g.activeInHierarchy && g.m_Tag == tag).ToArray();

        // ---- messages ----
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
            => Lifecycle.SendMessage(new[] { this }, methodName, value);
        /// <summary>
        /// No message method passes options on, so RequireReceiver never reports a missing
        /// receiver; Unity logs an error when nothing handles the message.
        /// </summary>
        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);
        public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
            => Lifecycle.SendMessage(SelfAndDescendants(false), methodName, parameter);
        public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
            => Lifecycle.SendMessage(SelfAndAncestors(), methodName, value);

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>();
            go.AddComponent<MeshRenderer>();
            // Cylinder gets a MeshCollider here, while Unity gives its cylinder a CapsuleCollider;
            // no built-in mesh or material is assigned, unlike Unity.
            if (type == PrimitiveType.Sphere) go.AddComponent<SphereCollider>();
            else if (type == PrimitiveType.Capsule) go.AddComponent<CapsuleCollider>();
            else if (type == PrimitiveType.Cube) go.AddComponent<BoxCollider>();
            else go.AddComponent<MeshCollider>();
            return go;
        }
    }
}
