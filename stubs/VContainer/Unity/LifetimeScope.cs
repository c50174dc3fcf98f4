// Stand-in for VContainer.Unity.LifetimeScope: a MonoBehaviour whose Awake builds its container from Configure.
// Its parent is parentReference (an object, or the scope of the named type in the scene), else the scope marked
// IsRoot (VContainer's project-wide root); a scope whose parent has not been built yet waits for it.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace VContainer.Unity
{
    // Scopes build their containers before the scripts that are injected from them wake (Injector runs at -5000).
    [DefaultExecutionOrder(-5000)]
    public class LifetimeScope : MonoBehaviour, IDisposable
    {
        static readonly List<LifetimeScope> s_Waiting = new List<LifetimeScope>();

        [SerializeField] public ParentReference parentReference;
        [SerializeField] public bool autoRun = true;
        /// <summary>Scene objects whose components are injected once the container is built.</summary>
        [SerializeField] public List<GameObject> autoInjectGameObjects = new List<GameObject>();

        public IObjectResolver Container { get; private set; }
        public LifetimeScope Parent { get; private set; }
        public bool IsRoot { get; set; }

        protected virtual void Awake()
        {
            if (autoRun) Build();
        }

        protected virtual void OnDestroy() => DisposeCore();

        protected virtual void Configure(IContainerBuilder builder) { }

        public void Build()
        {
            Parent = FindParent();
            if (Parent != null && Parent.Container == null)
            {
                if (!s_Waiting.Contains(this)) s_Waiting.Add(this);
                return;
            }
            var builder = new ContainerBuilder { ApplicationOrigin = this };
            Configure(builder);
            builder.RegisterInstance<LifetimeScope>(this);
            Container = builder.BuildWith(Parent?.Container as Container);
            foreach (var go in autoInjectGameObjects.Where(g => g != null))
                foreach (var component in go.GetComponentsInChildren<MonoBehaviour>(true))
                    Container.Inject(component);
            foreach (var child in s_Waiting.Where(w => w.Parent == this).ToList())
            {
                s_Waiting.Remove(child);
                if (child != null) child.Build();
            }
        }

        LifetimeScope FindParent()
        {
            if (IsRoot) return null;
            if (parentReference.Object != null) return parentReference.Object;
            var all = FindObjectsOfType<LifetimeScope>(true).Where(s => s != this).ToArray();
            if (!string.IsNullOrEmpty(parentReference.TypeName))
                return all.FirstOrDefault(s => s.GetType().FullName == parentReference.TypeName || s.GetType().Name == parentReference.TypeName);
            return all.FirstOrDefault(s => s.IsRoot);
        }

        public void Dispose() => DisposeCore();

        public void DisposeCore()
        {
            s_Waiting.Remove(this);
            Container?.Dispose();
            Container = null;
        }
    }
}
