/*
 * Moves its GameObject around inside a hidden primitive shape. SetData builds the shape (a sphere,
 * a cube, or a flattened sphere for Area) at the given position, rotation and scale, and attaches
 * a MakeRandomPointOnMesh sampler to it. It then starts a coroutine that, on each physics step,
 * walks toward a sampled point and samples a new one on arrival. The coroutine is stored, so
 * disabling and re-enabling the object pauses and resumes it. Optionally, collisions reverse the
 * facing, with the Rigidbody's kinematic flag set to match.
 */
using System;
using System.Collections;
using Elrenex.Features.Server.Sync.Data;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Elrenex.Features.Server.Sync.ChildComponent
{
    [RequireComponent(typeof(Rigidbody))]
    public partial class ShapeSpaceMovementFollower : MonoBehaviour
    {
        /// <summary>
        /// When true, collisions flip the facing direction. It is set through
        /// SetIsChangeDirectionOnImpact, which also toggles kinematic.
        /// </summary>
        [SerializeField] private bool _isChangeDirectionOnImpact = false;

        /// <summary>
        /// True while a target point is being approached; cleared within 0.1 units, so the next
        /// step picks a new point.
        /// </summary>
        [SerializeField] private bool _isMoving = false;
            
        /// <summary>
        /// Kept so that OnDisable and OnEnable can stop and resume this same coroutine instance.
        /// </summary>
        private IEnumerator _moveCoroutine;

        private Rigidbody _rigid;


        [Header("Init in RUNTIME")]
        [SerializeField] private GameObject _goShape;
        [SerializeField] private MakeRandomPointOnMesh _randomPointOnMesh;


        private void Awake()
        {
            _rigid = GetComponent<Rigidbody>();
            // Gravity is off so the body does not fall; position is driven by the coroutine
            // instead.
            _rigid.useGravity = false;
            _rigid.isKinematic = false;
        }

        private void CreateMeshByShape(MovementType movementType, Vector3 position, Vector3 rotation, Vector3 scale)
        {
            DestroyCreatedMeshFilter();

            switch (movementType)
            {
                case MovementType.Sphere:
                    _goShape = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                    break;
                case MovementType.Box:
                    _goShape = GameObject.CreatePrimitive(PrimitiveType.Cube);
                    break;
                case MovementType.Area:
                    _goShape = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                    // Area is a sphere flattened to 0.0001 along z, giving a flat disc: a scale of
                    // (4,4,4) becomes (4,4,0.0001).
                    scale = new Vector3(scale.x, scale.y, 0.0001f);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(movementType), movementType, null);
            }

            if (_goShape == null)
            {
                return;
            }

            _goShape.TryGetComponent<Renderer>(out var mf);
            // The shape only supplies a mesh for sampling, so its renderer is hidden and its
            // collider removed.
            mf.enabled = false;

            _goShape.TryGetComponent<Collider>(out var colli);
            Destroy(colli);
        
            _goShape.transform.position = position;
            _goShape.transform.eulerAngles = rotation;
            _goShape.transform.localScale = scale;

            var mfMesh = _goShape.GetComponent<MeshFilter>();
            // Target points are sampled from this mesh filter, which carries the shape's position,
            // rotation and scale.
            _randomPointOnMesh = _goShape.AddComponent<MakeRandomPointOnMesh>();
            _randomPointOnMesh.SetMeshFilter(mfMesh);
        }

        private void DestroyCreatedMeshFilter()
        {
            if (_goShape != null)
            {
                Destroy(_goShape);
            }
        }

        private void OnDestroy()
        {
            DestroyCreatedMeshFilter();
        }

        public void SetIsChangeDirectionOnImpact(bool isChangeDirectionOnImpact)
        {
            _isChangeDirectionOnImpact = isChangeDirectionOnImpact;

            // Bouncing needs a non-kinematic body so that physics contacts raise OnCollisionEnter;
            // turning bouncing off makes the body kinematic.
            EnableRigidKinematic(!isChangeDirectionOnImpact);
        }

        public void EnableRigidKinematic(bool isKinematic)
        {
            _rigid.isKinematic = isKinematic;
        }

        private void OnEnable()
        {
            if (_moveCoroutine != null)
            {
                // Restarting the stored enumerator continues from its last yield rather than from
                // the beginning.
                StartCoroutine(_moveCoroutine);
            }
        }

        private void OnDisable()
        {
            if (_moveCoroutine != null)
            {
                StopCoroutine(_moveCoroutine);
            }
        }

        public void SetData(MovementComponentSyncData movementData, MovementType movementType)
        {
            CreateMeshByShape(movementType, movementData.shapeCenter, movementData.rotation, movementData.shapeScale);
            // Stops any running loop first, so only one coroutine moves the object.
            if (_moveCoroutine != null) StopCoroutine(_moveCoroutine);
            _moveCoroutine = MoveTargetInSideShape(movementData.speed);
            StartCoroutine(_moveCoroutine);
        }
        
        private IEnumerator MoveTargetInSideShape(float speed)
        {
            while (true)
            {
                // One movement step per physics step.
                yield return new WaitForFixedUpdate();

                if (!_isMoving)
                {
                    _randomPoint = _randomPointOnMesh.GetRandomPointOnMesh();
                    _isMoving = true;
                }

                if (Vector3.Distance(transform.position, _randomPoint) > 0.1f && _isMoving)
                {
                    var path = (_randomPoint - transform.position);
                    path.Normalize();
                    // Moves speed times Time.deltaTime per step: speed 2 with a deltaTime of 0.02
                    // moves 0.04 units. The move is applied directly to the transform rather than
                    // through the Rigidbody.
                    transform.position += path * speed * Time.deltaTime;
                    transform.forward = path;
                }
                else
                {
                    _isMoving = false;
                }
            }
        }

        public Vector3 GetRandomPointInsideScaledRotatedCube(Vector3 scale, Vector3 center, Quaternion rotation)
        {
            // Each axis is uniform in [-1, 1]. Scaling by half of scale below keeps points within
            // a cube of that size: scale (4,2,2) with x = 1 gives a local x of 2.
            float x = Random.Range(-1f, 1f);
            float y = Random.Range(-1f, 1f);
            float z = Random.Range(-1f, 1f);

            // Để lấy vị trí tương đối từ -1 đến 1 trong cube đã scale và rotation
            Vector3 localPoint = Vector3.Scale(new Vector3(x, y, z), scale) * 0.5f;

            // Rotate the local point based on the given rotation
            localPoint = rotation * localPoint;

            localPoint += center;

            return localPoint;
        }

        public Vector3 GetRandomPointInsideScaledRotatedSphere(Vector3 localScale, Vector3 center, Quaternion rotation)
        {
            // Points lie within radius 1 before being scaled by the full localScale, so a scale of
            // (2,2,2) reaches up to 2 from center.
            Vector3 point = Random.insideUnitSphere;
            point = Vector3.Scale(point, localScale);

            point = rotation * point;
            point += center;

            return point;
        }

        private void OnCollisionEnter(Collision other)
        {
            if (!_isChangeDirectionOnImpact)
            {
                return;
            }

            // Only the facing is reversed; position still comes from the movement loop.
            var dir = transform.forward;
            transform.forward = -dir;
        }
    }
}
