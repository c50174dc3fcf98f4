/*
 * Drives a DOTween rotation of a target transform between per-axis min and max angles, in one of
 * three modes chosen by flags: one linear turn from min to max, an endless back-and-forth swing,
 * or a chain of turns to random angles within the ranges. SetupRotateComponent copies the default
 * sync data into the fields, puts the target at its min angles and calls OnChangeStatus.
 * OnChangeStatus kills any running sequence before starting the mode the flags select. The setters
 * used as network callbacks only store values, which take effect the next time OnChangeStatus
 * runs, for example through the start, stop or reset events.
 */
using DG.Tweening;
using Elrenex.Core.Log;
using Elrenex.Features.Server.Sync.Data;
using UnityEngine;

namespace Elrenex.Features.Server.Sync.ChildComponent
{
    public class RotateComponentController : ChildComponentControllerBase
    {
        #region ChildComponent setup

        /// <summary>
        /// Each axis has its own min and max angle: min is the start pose and max the end pose in
        /// the fixed and loop modes, and together they bound the random picks.
        /// </summary>
        [SerializeField] private AngleOptions XOptions;
        [SerializeField] private AngleOptions YOptions;
        [SerializeField] private AngleOptions ZOptions;
        [SerializeField] private bool _isRandom;
        [SerializeField] private bool _isLoop;
        /// <summary>
        /// Degrees per second; every duration is the angle to cover divided by this value.
        /// </summary>
        [SerializeField] private float _speed;

        [SerializeField] private Transform _objectRotate;
        /// <summary>
        /// Kept so a reset can rerun setup with the values first given.
        /// </summary>
        private RotateComponentSyncData _rotateSyncDataDefault;
        /// <summary>
        /// The single running sequence: every start path assigns it and StopRotate kills it, so one
        /// rotation drives the target at a time.
        /// </summary>
        private Sequence _rotateSequence;

        #endregion

        #region Control

        public void OnChangeStatus()
        {
            Status = IsOn;
            if (IsOn)
            {
                // Killing first keeps a new sequence from fighting an old one over the same
                // transform.
                StopRotate();
                if (_isRandom)
                {
                    // Random takes priority over loop, and clearing the flag means that if random
                    // is later turned off, loop mode stays off until SetIsLoop sets it again.
                    _isLoop = false;
                    // The random chain first turns to the max angles; each completion after that
                    // picks a new target.
                    var vectorStop = new Vector3(XOptions.maxAngle, YOptions.maxAngle,
                        ZOptions.maxAngle);
                    StartRotateByRandom(vectorStop);
                }
                else if (_isLoop)
                {
                    StartRotateByLoop();
                }
                else
                {
                    StartRotate();
                }
            }
            else
            {
                StopRotate();
            }
        }

        public void SetupRotateComponent(Transform parent, RotateComponentSyncData rotateSyncDataDefault)
        {
            _rotateSyncDataDefault = rotateSyncDataDefault;
            IsOn = rotateSyncDataDefault.isOn;
            _isRandom = rotateSyncDataDefault.isRandom;
            _isLoop = rotateSyncDataDefault.isLoop;
            _speed = rotateSyncDataDefault.speed;
            _objectRotate = parent;
            // The start pose is set from the incoming data before the option fields are replaced.
            _objectRotate.localEulerAngles = new Vector3(rotateSyncDataDefault.xOptions.minAngle,
                rotateSyncDataDefault.yOptions.minAngle, rotateSyncDataDefault.zOptions.minAngle);
            XOptions = rotateSyncDataDefault.xOptions;
            YOptions = rotateSyncDataDefault.yOptions;
            ZOptions = rotateSyncDataDefault.zOptions;
            // Starts or stops rotation at once to match the default on state.
            OnChangeStatus();
        }

        private void StartRotate()
        {
            Vector3 vectorStart = new Vector3(XOptions.minAngle,
                YOptions.minAngle, ZOptions.minAngle);
            Vector3 vectorStop = new Vector3(XOptions.maxAngle,
                YOptions.maxAngle, ZOptions.maxAngle);

            // Snapping to min makes each start run the full min-to-max path and gives the duration
            // below a fixed starting pose.
            _objectRotate.localEulerAngles = vectorStart;
            // Quaternion.Angle is the shortest arc in degrees: min (0,0,0), max (0,90,0) and speed
            // 45 give 90 / 45 = 2 seconds.
            float duration = Quaternion.Angle(_objectRotate.localRotation, Quaternion.Euler(vectorStop)) / _speed;
            _rotateSequence = DOTween.Sequence();
            // This tween uses local rotation, the same space in which vectorStart was set.
            _rotateSequence.Append(_objectRotate.DOLocalRotateQuaternion(Quaternion.Euler(vectorStop), duration)
                .SetEase(Ease.Linear));
        }

        private void StopRotate()
        {
            _rotateSequence?.Kill();
        }

        private void StartRotateByRandom(Vector3 vectorStop)
        {
            // There is no snap to min here, so each leg starts from wherever the previous leg left
            // the transform.
            Vector3 vectorStart = vectorStop;
            // The duration is the arc from the current rotation to the target over speed, so
            // turning speed stays even whatever the leg length.
            float duration = Quaternion.Angle(_objectRotate.rotation, Quaternion.Euler(vectorStart)) / _speed;
            _rotateSequence = DOTween.Sequence();
            _rotateSequence.Append(_objectRotate.DOLocalRotateQuaternion(Quaternion.Euler(vectorStart), duration)
                .SetEase(Ease.Linear)
                .OnComplete(() =>
                {
                    // An axis whose min equals its max stays fixed; otherwise a value between them
                    // is drawn. For example, X 0..0 and Y 30..60 keep X at 0 and pick Y in
                    // between.
                    Vector3 vectorRandom = new Vector3(
                        (XOptions.minAngle == XOptions.maxAngle) ? XOptions.minAngle : Random.Range(XOptions.minAngle, XOptions.maxAngle),
                        (YOptions.minAngle == YOptions.maxAngle) ? YOptions.minAngle : Random.Range(YOptions.minAngle, YOptions.maxAngle),
                        (float)((ZOptions.minAngle == ZOptions.maxAngle) ? ZOptions.minAngle : Random.Range(ZOptions.minAngle, ZOptions.maxAngle))
                    );
                    // Starting the next leg from OnComplete replaces _rotateSequence, so
                    // StopRotate always kills the current leg and ends the chain.
                    StartRotateByRandom(vectorRandom);
                }));
        }

        private void StartRotateByLoop()
        {
            Vector3 vectorStart = new Vector3(XOptions.minAngle,
                YOptions.minAngle, ZOptions.minAngle);
            Vector3 vectorStop = new Vector3(XOptions.maxAngle,
                YOptions.maxAngle, ZOptions.maxAngle);
            // This measures the straight-line distance between the Euler vectors, not a quaternion
            // arc: min (0,0,0), max (0,90,0) and speed 30 give 3 seconds per leg.
            float duration = Vector3.Distance(vectorStart, vectorStop) / _speed;

            _objectRotate.localEulerAngles = vectorStart;
            // RotateMode.FastBeyond360 in the tween below lets spans over 360 degrees turn in full
            // instead of being cut to the shortest path.
            _rotateSequence = DOTween.Sequence();
            // SetRelative means the difference from min to max is added to the start angles, so
            // the swing runs from min to max. Loops of -1 with Yoyo repeat forward and back with
            // no end.
            _rotateSequence.Append(_objectRotate.DORotate(vectorStop - vectorStart, duration, RotateMode.FastBeyond360).SetRelative(true)
                .SetEase(Ease.Linear).SetLoops(-1, LoopType.Yoyo));
        }
        #endregion

        #region Network Sync Props Callback
        
        /// <summary>
        /// The setters only store values; a running sequence keeps its old settings until
        /// OnChangeStatus starts a new one.
        /// </summary>
        public void SetSpeed(float speed)
        {
            _speed = speed;
        }
        
        public void SetIsLoop(bool isLoop)
        {
            _isLoop = isLoop;
        }

        private void OnIsOnChanged()
        {
            OnChangeStatus();
        }
        
        public void SetIsRandom(bool isRandom)
        {
            _isRandom = isRandom;
        }
        
        public void SetIsOn(bool isOn)
        {
            // Changing IsOn alone neither starts nor stops rotation.
            IsOn = isOn;
        }
        #endregion

        #region Component Events

        protected override void OnStartComponent()
        {
            LogHelper.LogWarning("OnStartComponent " + GetType().Name, gameObject);
            // Start and stop both go through the same path, which reads IsOn, so the result
            // depends on IsOn and not on which event fired.
            OnIsOnChanged();
        }

        protected override void OnStopComponent()
        {
            Debug.LogWarning("OnStopComponent " + GetType().Name, gameObject);
            OnIsOnChanged();
        }

        protected override void OnResetComponentToDefault()
        {
            Debug.LogWarning("OnResetComponentToDefault " + GetType().Name, gameObject);
            // Setup already calls OnChangeStatus, and the call below runs it again; each run kills
            // the previous sequence first, so one rotation remains.
            SetupRotateComponent(_objectRotate, _rotateSyncDataDefault);
            OnIsOnChanged();
        }
        #endregion

        #region Test

        private void hah()
        {
            Vector3 vectorStop = new Vector3(
                (XOptions.minAngle == XOptions.maxAngle) ? XOptions.minAngle : Random.Range(XOptions.minAngle, XOptions.maxAngle),
                (YOptions.minAngle == YOptions.maxAngle) ? YOptions.minAngle : Random.Range(YOptions.minAngle, YOptions.maxAngle),
                (float)((ZOptions.minAngle == ZOptions.maxAngle) ? ZOptions.minAngle : Random.Range(ZOptions.minAngle, ZOptions.maxAngle))
            );
            StartRotateByRandom(vectorStop);
        }

        #endregion
    }
}
