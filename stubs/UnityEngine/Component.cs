// Stand-in for UnityEngine.Component: a part of a GameObject; its lookups go through the GameObject.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_GameObject;

        public GameObject gameObject => m_GameObject;
        public Transform transform => m_GameObject?.transform;
        public override string name { get => m_GameObject != null ? m_GameObject.name : base.name; set { if (m_GameObject != null) m_GameObject.name = value; else base.name = value; } }
        public string tag { get => m_GameObject.tag; set => m_GameObject.tag = value; }
        public bool CompareTag(string tag) => m_GameObject.CompareTag(tag);

        public T GetComponent<T>() => m_GameObject.GetComponent<T>();
        public Component GetComponent(Type type) => m_GameObject.GetComponent(type);
        public Component GetComponent(string type) => m_GameObject.GetComponent(type);
        public bool TryGetComponent<T>(out T component) => m_GameObject.TryGetComponent(out component);
        public bool TryGetComponent(Type type, out Component component) => m_GameObject.TryGetComponent(type, out component);
        public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();
        public Component[] GetComponents(Type type) => m_GameObject.GetComponents(type);
        public void GetComponents<T>(List<T> results) => m_GameObject.GetComponents(results);
        public T GetComponentInChildren<T>() => m_GameObject.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => m_GameObject.GetComponentInChildren<T>(includeInactive);
        public Component GetComponentInChildren(Type type, bool includeInactive = false) => m_GameObject.GetComponentInChildren(type, includeInactive);
        public T[] GetComponentsInChildren<T>() => m_GameObject.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => m_GameObject.GetComponentsInChildren<T>(includeInactive);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) => m_GameObject.GetComponentsInChildren(includeInactive, results);
        public void GetComponentsInChildren<T>(List<T> results) => m_GameObject.GetComponentsInChildren(results);
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => m_GameObject.GetComponentsInChildren(type, includeInactive);
        public T GetComponentInParent<T>() => m_GameObject.GetComponentInParent<T>();
        public T GetComponentInParent<T>(bool includeInactive) => m_GameObject.GetComponentInParent<T>(includeInactive);
        public Component GetComponentInParent(Type type, bool includeInactive = false) => m_GameObject.GetComponentInParent(type, includeInactive);
        public T[] GetComponentsInParent<T>() => m_GameObject.GetComponentsInParent<T>();
        public T[] GetComponentsInParent<T>(bool includeInactive) => m_GameObject.GetComponentsInParent<T>(includeInactive);
        public void GetComponentsInParent<T>(bool includeInactive, List<T> results) => m_GameObject.GetComponentsInParent(includeInactive, results);

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => m_GameObject.SendMessage(methodName, value, options);
        public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => m_GameObject.BroadcastMessage(methodName, parameter, options);
        public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => m_GameObject.SendMessageUpwards(methodName, value, options);
    }
}
