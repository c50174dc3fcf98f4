// ============================================================
//  DemoRPMAvatarSpawner — GPU instanced animation demo
//
//  Auto test app:
//    - Loads a Ready Player Me avatar from a Resources Prefab
//    - Finds the Floor BoxCollider and picks random spawn
//      positions on its top face
//    - Hands the avatar and positions to GPUInstanceAnimComposer
//
//  Place a new GameObject somewhere in your test scene, add this
//  component, set Avatar Resource Name, point Floor (or Floor
//  Object Name) at a floor with a BoxCollider, and press Play.
// ============================================================

using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Elrenex._App.Features.SkiinedMeshGPUI
{
    /// <summary>
    /// Loads the avatar prefab and instantiates one copy. It checks the floor, then passes random
    /// top-face positions and display settings to the copy's GPUInstanceAnimComposer through
    /// Configure. After Start it only draws editor gizmos.
    /// </summary>
    public class DemoRPMAvatarSpawner : MonoBehaviour
    {
        [SerializeField]
        private string avatarResourceName = "RPMDefaultPreviewModel";
        [SerializeField]
        private GameObject floor;
        [SerializeField]
        private string floorObjectName = "Floor";
        [SerializeField]
        private int spawnCount = 1;
        [SerializeField]
        private float spawnEdgePadding = 0.6f;
        /// <summary>
        /// Height added above the floor face at each spawn point, kept between 0 and
        /// MaxSpawnSurfaceOffset both in the inspector and where it is used.
        /// </summary>
        [SerializeField]
        private float spawnSurfaceOffset = MaxSpawnSurfaceOffset;
        [SerializeField]
        private bool moveAlongPath = true;
        /// <summary>
        /// Forwarded unchanged to Configure.
        /// </summary>
        [SerializeField]
        private int samplesPerSecond = -1;
        [SerializeField]
        private Vector3 modelRotationOffsetEuler = Vector3.zero;
        [SerializeField]
        private float modelScale = 1f;
        [SerializeField]
        private bool debugSpawnPoints;
        [SerializeField]
        private bool drawSpawnGizmos = true;

        private const float MaxSpawnSurfaceOffset = 0.05f;
        private const float SpawnPointGizmoRadius = 0.2f;

        /// <summary>
        /// Copy of the most recent spawn positions, kept only so OnDrawGizmosSelected can draw
        /// them; cleared and refilled on each BuildRandomFloorSpawnPositions call.
        /// </summary>
        private readonly List<Vector3> m_LastSpawnPositions = new List<Vector3>();

        /// <summary>
        /// These are editor-time clamps. BuildRandomFloorSpawnPositions repeats the count, padding
        /// and offset clamps, so values that never passed through validation are still bounded.
        /// </summary>
        private void OnValidate()
        {
            spawnCount = Mathf.Max(1, spawnCount);
            spawnEdgePadding = Mathf.Max(0f, spawnEdgePadding);
            spawnSurfaceOffset = Mathf.Clamp(spawnSurfaceOffset, 0f, MaxSpawnSurfaceOffset);
            // Keeps the scale above zero; for example, 0 becomes 0.001.
            modelScale = Mathf.Max(0.001f, modelScale);
        }

        // ================================================================
        //  Start
        // ================================================================

        private void Start()
        {
            // ---- Resolve avatar template ----
            GameObject avatarPrefab = Resources.Load<GameObject>(avatarResourceName);

            // A missing prefab stops Start before any floor lookup or instantiation.
            if (avatarPrefab == null)
            {
                Debug.LogError("Could not load avatar prefab from Resources: " + avatarResourceName);
                return;
            }

            // TryResolveFloor logs its own error, so this branch only returns.
            if (!TryResolveFloor(out GameObject floorObject, out BoxCollider floorCollider))
                return;

            // The copy is placed at this component's position and rotation, and it is the object
            // handed to Configure along with the floor and positions.
            GameObject instance = Object.Instantiate(avatarPrefab, transform.position, transform.rotation);
            instance.name = avatarPrefab.name;

            GPUInstanceAnimComposer composer = instance.GetComponent<GPUInstanceAnimComposer>();

            // Reuses a composer already on the prefab, or adds one, so Configure always has a
            // target.
            if (composer == null)
                composer = instance.AddComponent<GPUInstanceAnimComposer>();

            composer.Configure(
                instance,
                floorObject,
                BuildRandomFloorSpawnPositions(floorCollider),
                moveAlongPath,
                samplesPerSecond,
                Quaternion.Euler(modelRotationOffsetEuler),
                modelScale);
        }

        /// <summary>
        /// Prefers the inspector reference and falls back to a scene search by name; on success the
        /// object is cached in floor so the selection gizmo can draw it.
        /// </summary>
        private bool TryResolveFloor(out GameObject floorObject, out BoxCollider floorCollider)
        {
            floorObject = floor != null
                ? floor
                : GameObject.Find(floorObjectName);

            floorCollider = floorObject != null
                ? floorObject.GetComponent<BoxCollider>()
                : null;

            if (floorObject == null)
            {
                Debug.LogError("Floor object not found: " + floorObjectName, this);
                return false;
            }

            if (floorCollider == null)
            {
                Debug.LogError(
                    "Floor object '" + floorObject.name + "' must have a BoxCollider.",
                    floorObject);
                return false;
            }

            floor = floorObject;
            return true;
        }

        // ================================================================
        //  Helpers
        // ================================================================

        private List<Vector3> BuildRandomFloorSpawnPositions(BoxCollider floorCollider)
        {
            // The count is clamped again here, so at least one position is always returned.
            int count = Mathf.Max(1, spawnCount);
            List<Vector3> spawnPositions = new List<Vector3>(count);
            m_LastSpawnPositions.Clear();

            Transform floorTransform = floorCollider.transform;

            // The collider center is in local space, so it is moved to world space before the axis
            // offsets are applied.
            Vector3 floorCenter = floorTransform.TransformPoint(floorCollider.center);
            Vector3[] axes = new Vector3[3];
            float[] halfExtents = new float[3];

            // Each call yields a unit world direction and the world half-length along it,
            // including scale; e.g. size.x 10 with a lossy x scale of 2 gives halfExtent 10.
            ResolveWorldAxis(floorTransform, Vector3.right, floorCollider.size.x, out axes[0], out halfExtents[0]);
            ResolveWorldAxis(floorTransform, Vector3.up, floorCollider.size.y, out axes[1], out halfExtents[1]);
            ResolveWorldAxis(floorTransform, Vector3.forward, floorCollider.size.z, out axes[2], out halfExtents[2]);

            // The box axis closest to world up, in either sign, is treated as the floor's
            // thickness, so a rotated box still yields its upward face.
            int topAxisIndex = ResolveTopFaceAxisIndex(axes);
            Vector3 topNormal = axes[topAxisIndex];

            // A rotated or negatively scaled box can make that axis point down; flipping it keeps
            // spawns on the upper face.
            if (Vector3.Dot(topNormal, Vector3.up) < 0f)
                topNormal = -topNormal;

            // The other two indices span the face; for topAxisIndex 1 they are 2 and 0.
            int axisAIndex = (topAxisIndex + 1) % 3;
            int axisBIndex = (topAxisIndex + 2) % 3;
            Vector3 axisA = axes[axisAIndex];
            Vector3 axisB = axes[axisBIndex];

            // Moves from the box center out to the top face by the half-thickness.
            Vector3 faceCenter = floorCenter + topNormal * halfExtents[topAxisIndex];
            float edgePadding = Mathf.Max(0f, spawnEdgePadding);
            // Padding shrinks the sampling rectangle, e.g. halfExtent 5 with padding 0.6 samples
            // within ±4.4; padding larger than a half-extent collapses that side to 0.
            float halfA = Mathf.Max(0f, halfExtents[axisAIndex] - edgePadding);
            float halfB = Mathf.Max(0f, halfExtents[axisBIndex] - edgePadding);
            float surfaceOffset = Mathf.Clamp(spawnSurfaceOffset, 0f, MaxSpawnSurfaceOffset);

            for (int i = 0; i < count; i++)
            {
                Vector3 candidate = faceCenter + axisA * Random.Range(-halfA, halfA) + axisB * Random.Range(-halfB, halfB);
                // Nudging 0.01 along the normal puts the candidate just outside the box, so
                // ClosestPoint snaps it onto the surface instead of returning an inside point
                // unchanged; the height offset is then added along world up, not along the face
                // normal.
                Vector3 spawnPosition = floorCollider.ClosestPoint(candidate + topNormal * 0.01f) + Vector3.up * surfaceOffset;
                spawnPositions.Add(spawnPosition);
                m_LastSpawnPositions.Add(spawnPosition);
            }

            if (debugSpawnPoints)
            {
                Debug.Log(
                    $"[DemoRPMAvatarSpawner] Spawned {spawnPositions.Count} avatars on floor '{floorCollider.name}'. " +
                    $"topAxis={topAxisIndex}, halfA={halfA:0.###}, halfB={halfB:0.###}, " +
                    $"padding={edgePadding:0.###}, surfaceOffset={surfaceOffset:0.###}.",
                    floorCollider);
            }

            return spawnPositions;
        }

        /// <summary>
        /// When the scaled axis is almost zero length, dividing by it would be unstable, so the
        /// direction comes from TransformDirection and halfExtent stays near zero.
        /// </summary>
        private static void ResolveWorldAxis(Transform source, Vector3 localAxis, float colliderSize, out Vector3 axis, out float halfExtent)
        {
            Vector3 scaledAxis = source.TransformVector(localAxis * colliderSize * 0.5f);
            halfExtent = scaledAxis.magnitude;
            axis = halfExtent > 0.0001f ? scaledAxis / halfExtent : source.TransformDirection(localAxis).normalized;
        }

        /// <summary>
        /// Ties keep the lower index, because only a strictly larger dot replaces the current best.
        /// </summary>
        private static int ResolveTopFaceAxisIndex(Vector3[] axes)
        {
            int bestIndex = 0;
            float bestUpDot = Mathf.Abs(Vector3.Dot(axes[0], Vector3.up));

            for (int i = 1; i < axes.Length; i++)
            {
                float upDot = Mathf.Abs(Vector3.Dot(axes[i], Vector3.up));

                if (upDot > bestUpDot)
                {
                    bestIndex = i;
                    bestUpDot = upDot;
                }
            }

            return bestIndex;
        }

        private void OnDrawGizmosSelected()
        {
            if (!drawSpawnGizmos)
                return;

            if (floor != null && floor.TryGetComponent(out BoxCollider floorCollider))
            {
                // The wire cube is drawn in the collider's local space, so that matrix is set and
                // then restored for the world-space spheres that follow.
                Matrix4x4 originalMatrix = Gizmos.matrix;
                Gizmos.color = Color.yellow;
                Gizmos.matrix = floorCollider.transform.localToWorldMatrix;
                Gizmos.DrawWireCube(floorCollider.center, floorCollider.size);
                Gizmos.matrix = originalMatrix;
            }

            Gizmos.color = Color.green;

            // The list is filled during Start, so spheres appear only once Start has run.
            for (int i = 0; i < m_LastSpawnPositions.Count; i++)
            {
                Gizmos.DrawSphere(m_LastSpawnPositions[i], SpawnPointGizmoRadius);
            }
        }
    }
}
