/*
 * Builds standalone copies of colliders found under given roots as children of this object, so the
 * copies keep working independently of the source objects. Each collider found under a root is
 * filtered by CanProxy, converted into a RuntimeColliderData snapshot in world space, and rebuilt
 * on a new GameObject that is parented here. When configured, the source collider is disabled and
 * its object becomes a cleanup candidate, and CleanupSourceObjectsIfSafe then destroys candidates
 * that hold nothing but disabled, proxied colliders. Three collections tie this together: proxied
 * collider IDs prevent duplicate proxies, recorded source states let Clear re-enable the sources,
 * and the candidate set feeds cleanup.
 */
using System.Collections.Generic;
using Elrenex.Features.Server.Sync.ChildComponent;
using Elrenex.GPUInstancing;
using UnityEngine;

namespace Elrenex._App.Shared.IN_GAME_DATA.Scripts.Environments
{
    public sealed class EnvironmentColliderProxyRuntime : MonoBehaviour
    {
        /// <summary>
        /// Decides how MeshColliders are handled: left unproxied, replaced by a world-aligned box
        /// around their bounds, or copied as a mesh collider.
        /// </summary>
        public enum MeshColliderProxyMode
        {
            KeepSource = 0,
            ProxyAsBoundsBox = 1,
            ProxyAsMesh = 2
        }

        private enum RuntimeColliderType
        {
            Box = 0,
            Sphere = 1,
            Capsule = 2,
            Mesh = 3
        }

        /// <summary>
        /// When false, source and proxy colliders stay active side by side and no source object is
        /// ever queued for destruction.
        /// </summary>
        [SerializeField] private bool _disableSourceCollidersAfterProxyBuild = false;
        [SerializeField] private bool _includeTriggerColliders = false;
        [SerializeField] private bool _skipRigidbodies = true;
        [SerializeField] private bool _skipGrabbables = true;
        /// <summary>
        /// Has an effect only together with _disableSourceCollidersAfterProxyBuild, since only
        /// disabled sources become candidates.
        /// </summary>
        [SerializeField] private bool _destroySourceObjectsAfterProxyBuild = false;
        [SerializeField] private MeshColliderProxyMode _meshColliderMode = MeshColliderProxyMode.KeepSource;

        /// <summary>
        /// Keyed by collider instance ID and filled only when sources are disabled, so Clear
        /// restores exactly those colliders.
        /// </summary>
        private readonly Dictionary<int, SourceColliderState> _sourceStates = new();
        /// <summary>
        /// Instance IDs of colliders that have a proxy; also consulted by cleanup to confirm every
        /// collider on an object was replaced.
        /// </summary>
        private readonly HashSet<int> _proxiedColliderIds = new();
        /// <summary>
        /// Entries stay until the object is destroyed or Clear runs, so blocked candidates are
        /// retried on later cleanup calls.
        /// </summary>
        private readonly HashSet<GameObject> _sourceObjectCleanupCandidates = new();

        public void RebuildFromRoots(IEnumerable<GameObject> roots)
        {
            // Clearing first removes earlier proxies and re-enables their sources before the new
            // pass.
            Clear();
            AddFromRoots(roots);
        }

        public void AddFromRoots(IEnumerable<GameObject> roots)
        {
            if (roots == null)
            {
                return;
            }

            foreach (var root in roots)
            {
                AddFromRoot(root);
            }
        }

        public void AddFromRoot(GameObject root)
        {
            if (root == null)
            {
                return;
            }

            // Includes inactive children, but CanProxy then drops any collider whose object is not
            // active in the hierarchy.
            var colliders = root.GetComponentsInChildren<Collider>(true);
            for (var i = 0; i < colliders.Length; i++)
            {
                TryCreateProxy(colliders[i]);
            }

            // Runs after every root, so candidates blocked earlier get another check each time.
            CleanupSourceObjectsIfSafe();
        }

        public void Clear()
        {
            foreach (var sourceState in _sourceStates.Values)
            {
                if (sourceState.Collider != null)
                {
                    // CanProxy admits only enabled colliders, so the recorded state is true and
                    // this re-enables the sources.
                    sourceState.Collider.enabled = sourceState.WasEnabled;
                }
            }

            _sourceStates.Clear();
            _proxiedColliderIds.Clear();
            _sourceObjectCleanupCandidates.Clear();

            // Destroys every child of this object, including any that were not made by this
            // component.
            for (var i = transform.childCount - 1; i >= 0; i--)
            {
                var child = transform.GetChild(i);
                if (child != null)
                {
                    Destroy(child.gameObject);
                }
            }
        }

        private void TryCreateProxy(Collider source)
        {
            if (!CanProxy(source))
            {
                return;
            }

            var sourceId = source.GetInstanceID();
            // HashSet.Add returns false for an ID already seen, so a collider reachable from
            // overlapping roots gets one proxy.
            if (!_proxiedColliderIds.Add(sourceId))
            {
                return;
            }

            if (!TryExtractColliderData(source, out var colliderData))
            {
                // Removing the ID on failure lets a later pass try this collider again.
                _proxiedColliderIds.Remove(sourceId);
                return;
            }

            // The instance ID suffix keeps names distinct when several sources share a name.
            var proxyObject = new GameObject($"ColliderProxy_{source.gameObject.name}_{sourceId}");
            proxyObject.layer = colliderData.Layer;
            proxyObject.tag = source.gameObject.tag;

            // The proxy is posed in world space before it has a parent, and the parenting that
            // follows keeps that world pose.
            if (!TryApplyColliderData(proxyObject, colliderData))
            {
                Destroy(proxyObject);
                _proxiedColliderIds.Remove(sourceId);
                return;
            }
            // keep transform on the collider object
            proxyObject.transform.SetParent(transform, true);

            if (_disableSourceCollidersAfterProxyBuild)
            {
                // The state is captured before disabling so Clear can put it back.
                _sourceStates[sourceId] = new SourceColliderState(source, source.enabled);
                source.enabled = false;
                _sourceObjectCleanupCandidates.Add(source.gameObject);
            }
        }

        public void CleanupSourceObjectsIfSafe()
        {
            if (!_destroySourceObjectsAfterProxyBuild || _sourceObjectCleanupCandidates.Count == 0)
            {
                return;
            }

            var cleanupList = new List<GameObject>(_sourceObjectCleanupCandidates);
            // Sorts deepest first; GetHierarchyDepth gives 3 for a grandchild of a root and 1 for
            // the root, so the grandchild is checked before the root.
            cleanupList.Sort((left, right) => GetHierarchyDepth(right).CompareTo(GetHierarchyDepth(left)));

            for (var i = 0; i < cleanupList.Count; i++)
            {
                var candidate = cleanupList[i];
                if (!CanDestroySourceObject(candidate))
                {
                    continue;
                }

                Destroy(candidate);
                // Only destroyed objects leave the set; skipped ones remain candidates.
                _sourceObjectCleanupCandidates.Remove(candidate);
            }
        }

        private bool CanDestroySourceObject(GameObject candidate)
        {
            // This object itself, and any object that still has children, is never destroyed.
            if (candidate == null || candidate == gameObject || candidate.transform.childCount > 0)
            {
                return false;
            }

            // An ignore marker on the object or on any ancestor, inactive ones included, protects
            // it.
            if (candidate.GetComponentInParent<GPUInstancingIgnore>(true) != null)
            {
                return false;
            }

            if (_skipGrabbables && candidate.GetComponentInParent<GrabbableComponentController>(true) != null)
            {
                return false;
            }

            // A Rigidbody blocks destruction whatever _skipRigidbodies is set to.
            if (candidate.GetComponent<Rigidbody>() != null)
            {
                return false;
            }

            // Any component beyond Transform, MeshFilter, MeshRenderer, Collider and
            // ParticleSystemRenderer keeps the object.
            if (HasRuntimeBehaviour(candidate))
            {
                return false;
            }

            // An enabled renderer means the object is still visible, so it stays.
            var meshRenderer = candidate.GetComponent<MeshRenderer>();
            if (meshRenderer != null && meshRenderer.enabled)
            {
                return false;
            }

            var particleRenderer = candidate.GetComponent<ParticleSystemRenderer>();
            if (particleRenderer != null && particleRenderer.enabled)
            {
                return false;
            }

            var colliders = candidate.GetComponents<Collider>();
            // An object with no colliders was not queued for its collider alone, so it is kept.
            if (colliders.Length == 0)
            {
                return false;
            }

            // Every non-null collider on the object must be both disabled and proxied; one extra
            // collider or an enabled one keeps the object.
            for (var i = 0; i < colliders.Length; i++)
            {
                var collider = colliders[i];
                if (collider == null)
                {
                    continue;
                }

                if (collider.enabled)
                {
                    return false;
                }

                if (!_proxiedColliderIds.Contains(collider.GetInstanceID()))
                {
                    return false;
                }
            }

            return true;
        }

        private static bool HasRuntimeBehaviour(GameObject candidate)
        {
            // Null entries are skipped rather than counted as behaviours.
            var components = candidate.GetComponents<Component>();
            for (var i = 0; i < components.Length; i++)
            {
                var component = components[i];
                if (component == null)
                {
                    continue;
                }

                if (component is Transform || component is MeshFilter || component is MeshRenderer ||
                    component is Collider || component is ParticleSystemRenderer)
                {
                    continue;
                }

                return true;
            }

            return false;
        }

        private static int GetHierarchyDepth(GameObject target)
        {
            // Counts the object and each ancestor: a root object gives 1, and a null target gives
            // 0.
            var depth = 0;
            var current = target != null ? target.transform : null;
            while (current != null)
            {
                depth++;
                current = current.parent;
            }

            return depth;
        }

        private bool CanProxy(Collider source)
        {
            // Disabled colliders and inactive objects are never proxied, so no source is recorded
            // as having been disabled.
            if (source == null || !source.enabled || !source.gameObject.activeInHierarchy)
            {
                return false;
            }

            if (source.GetComponentInParent<GPUInstancingIgnore>(true) != null)
            {
                return false;
            }

            if (!_includeTriggerColliders && source.isTrigger)
            {
                return false;
            }

            // attachedRigidbody also finds a Rigidbody on a parent object, so colliders of
            // compound bodies are skipped too.
            if (_skipRigidbodies && source.attachedRigidbody != null)
            {
                return false;
            }

            if (_skipGrabbables && source.GetComponentInParent<GrabbableComponentController>(true) != null)
            {
                return false;
            }

            // Walks from the collider up to the root; a player layer on any transform along the
            // way excludes it.
            var current = source.transform;
            while (current != null)
            {
                if (IsPlayerLayer(current.gameObject.layer))
                {
                    return false;
                }

                current = current.parent;
            }

            return true;
        }

        private bool TryExtractColliderData(Collider source, out RuntimeColliderData data)
        {
            // Common fields are filled first; the mesh case below starts from default again and
            // fills them itself.
            data = default;
            data.Source = source;
            data.Layer = source.gameObject.layer;
            data.IsTrigger = source.isTrigger;
            data.Material = source.sharedMaterial;

            switch (source)
            {
                case BoxCollider boxCollider:
                    data.Type = RuntimeColliderType.Box;
                    data.Position = boxCollider.transform.position;
                    data.Rotation = boxCollider.transform.rotation;
                    // World scale is captured because the proxy receives it as its local scale
                    // before it has a parent.
                    data.Scale = boxCollider.transform.lossyScale;
                    data.Center = boxCollider.center;
                    data.Size = boxCollider.size;
                    return true;
                case SphereCollider sphereCollider:
                    data.Type = RuntimeColliderType.Sphere;
                    data.Position = sphereCollider.transform.position;
                    data.Rotation = sphereCollider.transform.rotation;
                    data.Scale = sphereCollider.transform.lossyScale;
                    data.Center = sphereCollider.center;
                    data.Radius = sphereCollider.radius;
                    return true;
                case CapsuleCollider capsuleCollider:
                    data.Type = RuntimeColliderType.Capsule;
                    data.Position = capsuleCollider.transform.position;
                    data.Rotation = capsuleCollider.transform.rotation;
                    data.Scale = capsuleCollider.transform.lossyScale;
                    data.Center = capsuleCollider.center;
                    data.Radius = capsuleCollider.radius;
                    data.Height = capsuleCollider.height;
                    data.Direction = capsuleCollider.direction;
                    return true;
                case MeshCollider meshCollider:
                    return TryExtractMeshColliderData(meshCollider, out data);
                // Any other collider type is left as is and its ID is released by the caller.
                default:
                    return false;
            }
        }

        private bool TryExtractMeshColliderData(MeshCollider meshCollider, out RuntimeColliderData data)
        {
            data = default;
            // KeepSource, or a MeshCollider without a mesh, yields no proxy, so the source stays
            // enabled.
            if (_meshColliderMode == MeshColliderProxyMode.KeepSource || meshCollider.sharedMesh == null)
            {
                return false;
            }

            data.Source = meshCollider;
            data.Layer = meshCollider.gameObject.layer;
            data.IsTrigger = meshCollider.isTrigger;
            data.Material = meshCollider.sharedMaterial;

            switch (_meshColliderMode)
            {
                case MeshColliderProxyMode.ProxyAsMesh:
                    data.Type = RuntimeColliderType.Mesh;
                    data.Position = meshCollider.transform.position;
                    data.Rotation = meshCollider.transform.rotation;
                    data.Scale = meshCollider.transform.lossyScale;
                    data.Mesh = meshCollider.sharedMesh;
                    data.Convex = meshCollider.convex;
                    data.CookingOptions = meshCollider.cookingOptions;
                    return true;
                case MeshColliderProxyMode.ProxyAsBoundsBox:
                    // Collider bounds are a world-space axis-aligned box: a 2×1×1 mesh turned 90°
                    // about Y gives a 1×1×2 box centred on the bounds, with no rotation and unit
                    // scale.
                    var bounds = meshCollider.bounds;
                    // A zero-size box would collide with nothing, so no proxy is made.
                    if (bounds.size == Vector3.zero)
                    {
                        return false;
                    }

                    data.Type = RuntimeColliderType.Box;
                    data.Position = bounds.center;
                    data.Rotation = Quaternion.identity;
                    data.Scale = Vector3.one;
                    data.Center = Vector3.zero;
                    data.Size = bounds.size;
                    return true;
                default:
                    return false;
            }
        }

        private static bool TryApplyColliderData(GameObject proxyObject, RuntimeColliderData data)
        {
            // Values are world-space because the object has no parent yet.
            proxyObject.transform.SetPositionAndRotation(data.Position, data.Rotation);
            proxyObject.transform.localScale = data.Scale;

            switch (data.Type)
            {
                case RuntimeColliderType.Box:
                    {
                        var collider = proxyObject.AddComponent<BoxCollider>();
                        collider.center = data.Center;
                        collider.size = data.Size;
                        ApplyCommonColliderData(collider, data);
                        return true;
                    }
                case RuntimeColliderType.Sphere:
                    {
                        var collider = proxyObject.AddComponent<SphereCollider>();
                        collider.center = data.Center;
                        collider.radius = data.Radius;
                        ApplyCommonColliderData(collider, data);
                        return true;
                    }
                case RuntimeColliderType.Capsule:
                    {
                        var collider = proxyObject.AddComponent<CapsuleCollider>();
                        collider.center = data.Center;
                        collider.radius = data.Radius;
                        collider.height = data.Height;
                        collider.direction = data.Direction;
                        ApplyCommonColliderData(collider, data);
                        return true;
                    }
                case RuntimeColliderType.Mesh:
                    {
                        var collider = proxyObject.AddComponent<MeshCollider>();
                        // Convex and cooking options are set before the mesh is assigned, so the
                        // mesh is cooked with those settings.
                        collider.convex = data.Convex;
                        collider.cookingOptions = data.CookingOptions;
                        collider.sharedMesh = data.Mesh;
                        ApplyCommonColliderData(collider, data);
                        return true;
                    }
                default:
                    return false;
            }
        }

        private static void ApplyCommonColliderData(Collider collider, RuntimeColliderData data)
        {
            collider.isTrigger = data.IsTrigger;
            // Trigger flag and physics material are copied for every shape.
            collider.sharedMaterial = data.Material;
        }

        private static bool IsPlayerLayer(int layer)
        {
            // NameToLayer returns -1 for an undefined name, which no object layer can equal, so
            // missing layers simply never match.
            return layer == LayerMask.NameToLayer("Player")
                   || layer == LayerMask.NameToLayer("LocalPlayer")
                   || layer == LayerMask.NameToLayer("PlayerHand")
                   || layer == LayerMask.NameToLayer("PlayerNameTag");
        }

        /// <summary>
        /// Snapshot of one source collider; which shape fields are used depends on Type.
        /// </summary>
        private struct RuntimeColliderData
        {
            public RuntimeColliderType Type;
            public Collider Source;
            public int Layer;
            public bool IsTrigger;
            public Vector3 Position;
            public Quaternion Rotation;
            public Vector3 Scale;
            public Vector3 Center;
            public Vector3 Size;
            public float Radius;
            public float Height;
            public int Direction;
            public PhysicsMaterial Material;
            public Mesh Mesh;
            public bool Convex;
            public MeshColliderCookingOptions CookingOptions;
        }

        /// <summary>
        /// Records a disabled source collider together with its enabled state before it was turned
        /// off, for Clear to restore.
        /// </summary>
        private readonly struct SourceColliderState
        {
            public readonly Collider Collider;
            public readonly bool WasEnabled;

            public SourceColliderState(Collider collider, bool wasEnabled)
            {
                Collider = collider;
                WasEnabled = wasEnabled;
            }
        }
    }
}
