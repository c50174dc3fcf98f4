/*
 * Moves a synced object's parent along a generated path. SetMovementData creates a standalone
 * SplineComputer and adds a SplineFollower to the parent, plus a ShapeSpaceMovementFollower for
 * every type except FixPoint. StartMove then resets the lap state. For FixPoint it fills the
 * spline with the path points and starts following after an optional wait; shape types are handed
 * to the shape follower instead. Start and stop both rerun StartMove after copying IsOn into the
 * data, and OnDespawned destroys the spline object and cancels a pending wait. A shared
 * cancellation token source lets each restart abandon the previous wait.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using Dreamteck.Splines;
using Fusion;
using Elrenex.Features.Server.Sync.Data;
using UnityEngine;

namespace Elrenex.Features.Server.Sync.ChildComponent
{
    public class MovementComponentController : ChildComponentControllerBase
    {
        private CancellationTokenSource _ctsFollowPath = new CancellationTokenSource();

        /// <summary>
        /// Counts the path ends reached since the last ResetData; OnEndReached compares this count
        /// against _targetLapCount.
        /// </summary>
        [SerializeField]
        private int _currentLapCount;

        [SerializeField]
        private ShapeSpaceMovementFollower _shapeSpaceMovementFollower;

        [SerializeField]
        private SplineComputer _spline;

        private SplineFollower _splineFollower;

        private int _targetLapCount;

        private MovementComponentSyncData _movementData;

        public void SetMovementData(MovementComponentSyncData movementData)
        {
            _movementData = movementData;

            // The spline lives on a new root object rather than under this hierarchy, so
            // OnDespawned destroys it separately.
            _spline = new GameObject("SplineComputer").AddComponent<SplineComputer>();
            _spline.sampleRate = _movementData.smoothPath;
            _splineFollower    = transform.parent.gameObject.AddComponent<SplineFollower>();
            _splineFollower.spline = _spline;
            _splineFollower.follow = false;

            var loopForever = _movementData.isLoopForever;
            var loopCount   = _movementData.loopCount;
            // At setup, Loop wrap needs both isLoopForever and a positive loopCount. StartFollow
            // sets the wrap again from the data before following begins.
            var isLoops     = loopForever && loopCount > 0;

            _splineFollower.wrapMode = isLoops ? SplineFollower.Wrap.Loop : SplineFollower.Wrap.Default;

            if (_movementData.movementType != (int)MovementType.FixPoint)
            {
                _shapeSpaceMovementFollower = transform.parent.gameObject.AddComponent<ShapeSpaceMovementFollower>();
            }
            
            StartMove(movementData);
        }

        private void ResetData()
        {
            // The old token source is cancelled before being replaced, so a wait already pending
            // from a previous start does not call follow.
            _ctsFollowPath?.Cancel();
            _ctsFollowPath?.Dispose();
            _ctsFollowPath      = new CancellationTokenSource();
            _currentLapCount = 0;
        }

        public void StartMove(MovementComponentSyncData movementData)
        {
            ResetData();
            
            // The shape follower was added to the same parent object as the SplineFollower, so it
            // is found there and enabled or disabled to match isOn.
            if (_splineFollower.TryGetComponent(out ShapeSpaceMovementFollower shapeMove))
            {
                shapeMove.enabled = movementData.isOn;
            }
            
            // When off, following stops and the method returns before IsOn is touched.
            if (!movementData.isOn)
            {
                _splineFollower.follow = false;
                return;
            }

            IsOn = true;

            // A negative movementType still leaves IsOn set to true but builds no path.
            if (movementData.movementType < 0)
            {
                return;
            }

            MovementType movementType = (MovementType)movementData.movementType;

            // The spline is recentred on shapeCenter and its points are cleared before every
            // start, so a restart does not keep the previous path.
            _spline.transform.localRotation = Quaternion.identity;
            _spline.transform.localPosition = movementData.shapeCenter;
            _spline.SetPoints(new SplinePoint[] { }, SplineComputer.Space.World);

            switch (movementType)
            {
                case MovementType.FixPoint:
                    MoveFixedPoint(movementData);
                    StartFollow(movementData);
                    break;
                case MovementType.Circle:
                case MovementType.Cube:
                case MovementType.Rectangle:
                    MovePointOnShapeSpace(movementData, movementType);
                    break;
                default:
                    // Any movementType value outside the four handled cases throws.
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void MovePointOnShapeSpace(MovementComponentSyncData movementData, MovementType movementType)
        {
            // Adding the parent's world position turns shapeCenter from an offset into a world
            // point.
            movementData.shapeCenter += transform.parent.position;
            _shapeSpaceMovementFollower.SetIsChangeDirectionOnImpact(movementData.isChangeDirectionOnImpact);
            _shapeSpaceMovementFollower.SetData(movementData, movementType);
        }

        /// <summary>
        /// StartMove calls this async void method without awaiting it. The handler is removed first
        /// so that a restart does not leave it subscribed twice. With timeWait 2 the method waits 2
        /// seconds; if ResetData cancels the token meanwhile, SuppressCancellationThrow returns
        /// true and the method exits without touching the follower.
        /// </summary>
        private async void StartFollow(MovementComponentSyncData movementData)
        {
            _splineFollower.onEndReached -= OnEndReached;

            if (movementData.timeWait > 0)
            {
                if (await UniTask.Delay(TimeSpan.FromSeconds(movementData.timeWait)).AttachExternalCancellation(_ctsFollowPath.Token).SuppressCancellationThrow())
                {
                    return;
                }
            }

            if (movementData.isLoopForever)
            {
                _splineFollower.wrapMode = SplineFollower.Wrap.Loop;
            }
            else if (movementData.loopCount > 0)
            {
                _splineFollower.wrapMode = SplineFollower.Wrap.Loop;
                // The handler is removed before each start and added once, so each lap counts
                // once. After loopCount ends, the wrap goes back to Default and the follower
                // stops at the end.
                _targetLapCount = movementData.loopCount;
                _splineFollower.onEndReached += OnEndReached;
            }
            else
            {
                _splineFollower.wrapMode = SplineFollower.Wrap.Default;
            }

            _splineFollower.follow      = true;
            _splineFollower.followSpeed = movementData.speed;
        }

        /// <summary>
        /// Trace with loopCount 2: the first two ends raise the count to 1 and then 2 while the
        /// path keeps looping. At the third end the count equals the target, so the wrap switches
        /// to Default and looping stops.
        /// </summary>
        private void OnEndReached(double percent)
        {
            if (_currentLapCount < _targetLapCount)
            {
                _currentLapCount++;
            }
            else
            {
                _splineFollower.wrapMode = SplineFollower.Wrap.Default;
            }
        }

        private void MoveFixedPoint(MovementComponentSyncData movementData)
        {
            var points = GetSplinePoint(movementData.path);
            _spline.SetPoints(points, SplineComputer.Space.Local);
        }

        /// <summary>
        /// Zero vectors are dropped, so [(1,0,0), (0,0,0), (2,0,0)] yields two spline points. Each
        /// kept point gets an up normal, size 1 and white color.
        /// </summary>
        private SplinePoint[] GetSplinePoint(NetworkArray<Vector3> points)
        {
            var result = new System.Collections.Generic.List<Vector3>();
            
            foreach (var point in points)
            {
                if(point!= Vector3.zero)
                    result.Add(point);
            }
            
            var pointsPoint = new SplinePoint[result.Count];
            
            for (int i = 0; i < result.Count; i++)
            {
                pointsPoint[i] = new SplinePoint { position = result[i], normal = Vector3.up, size = 1, color = Color.white };
            }
            
            return pointsPoint;
        }

        /// <summary>
        /// Only the token is cancelled here; it is not disposed. This stops a StartFollow wait that
        /// is still pending.
        /// </summary>
        public void OnDespawned()
        {
            if (_spline != null && _spline.gameObject != null)
            {
                Destroy(_spline.gameObject);
            }

            _ctsFollowPath?.Cancel();
        }

        /// <summary>
        /// Start and stop share this path: copying IsOn into the data lets StartMove either resume
        /// movement or halt it.
        /// </summary>
        protected override void OnStartComponent()
        {
            Core.Log.LogHelper.LogWarning("OnStartComponent " + this.GetType().Name, gameObject);
            _movementData.isOn = IsOn;
            StartMove(_movementData);
        }

        protected override void OnStopComponent()
        {
            Core.Log.LogHelper.LogWarning("OnStopComponent " + this.GetType().Name, gameObject);
            _movementData.isOn = IsOn;
            StartMove(_movementData);
        }

        protected override void OnResetComponentToDefault()
        {
            Core.Log.LogHelper.LogWarning("OnResetComponentToDefault " + this.GetType().Name, gameObject);
        }
    }
}
