/*
 * Respawns a fresh set of objects for every run and routes their per-frame rotation either through
 * this component's Update or through one event of a LocalUpdateManager. Only one set and at most
 * one event subscription exist at a time, because each new run tears down the previous one first.
 */
using System;
using System.Collections.Generic;
using Elrenex.Shared.UpdateManager;
using UnityEngine;

namespace UpdateManagerTest
{
    /// <summary>
    /// Benchmark scene driver: spawns the requested number of UpdateBase objects and turns them
    /// each update, either from its own Update (DEFAULT, PARALLELIZED) or from one of the
    /// LocalUpdateManager tiers (HIGH, NORMAL, LOW).
    /// </summary>
    public class TestUpdateManager : MonoBehaviour
    {
        [SerializeField] private UpdateBase _prefab;
        [SerializeField] private LocalUpdateManager _localUpdateManager;
        [SerializeField] private float _degreesPerUpdate = 1f;

        /// <summary>
        /// Owns every spawned instance; they are parented to this transform and destroyed on the
        /// next run.
        /// </summary>
        private readonly List<UpdateBase> _spawned = new List<UpdateBase>();
        private UpdateType _updateType;

        /// <summary>
        /// Raised after each run is set up, with a text such as "500 objects, HIGH".
        /// </summary>
        public event Action<string> OnSetSpawnStatus;

        public IReadOnlyList<UpdateBase> Spawned => _spawned;

        /// <summary>
        /// Order matters: all manager handlers are removed and the old objects destroyed before the
        /// new ones spawn, so a tier change never leaves a second subscription. A count of 0 leaves
        /// an empty set.
        /// </summary>
        public void SetUpdateType(int count, UpdateType updateType)
        {
            Unsubscribe();
            foreach (var item in _spawned) Destroy(item.gameObject);
            _spawned.Clear();

            for (var i = 0; i < count; i++)
            {
                var item = Instantiate(_prefab, transform);
                // The lambda reads _degreesPerUpdate on every call, so inspector changes affect
                // objects that are already spawned.
                item.OnTransformUpdate = t => t.Rotate(0f, _degreesPerUpdate, 0f);
                _spawned.Add(item);
            }

            _updateType = updateType;
            // Without a manager, HIGH, NORMAL and LOW runs spawn objects that never turn.
            if (_localUpdateManager != null)
            {
                if (updateType == UpdateType.HIGH) _localUpdateManager.OnHighUpdate += UpdateAll;
                if (updateType == UpdateType.NORMAL) _localUpdateManager.OnNormalUpdate += UpdateAll;
                if (updateType == UpdateType.LOW) _localUpdateManager.OnLowUpdate += UpdateAll;
            }

            OnSetSpawnStatus?.Invoke($"{count} objects, {updateType}");
        }

        private void Update()
        {
            // DEFAULT and PARALLELIZED take the same path here, once per frame on the main thread.
            // The manager tiers are driven only by their events.
            if (_updateType == UpdateType.DEFAULT || _updateType == UpdateType.PARALLELIZED)
                UpdateAll();
        }

        /// <summary>
        /// Detaches the handlers so the manager does not call into a destroyed component.
        /// </summary>
        private void OnDestroy() => Unsubscribe();

        private void UpdateAll()
        {
            // Null-conditional invoke, so an item whose callback was cleared is simply skipped.
            foreach (var item in _spawned) item.OnTransformUpdate?.Invoke(item.transform);
        }

        /// <summary>
        /// Removes the handler from all three events whatever the current tier. Removing a delegate
        /// that was never added is a no-op for C# events.
        /// </summary>
        private void Unsubscribe()
        {
            if (_localUpdateManager == null) return;
            _localUpdateManager.OnHighUpdate -= UpdateAll;
            _localUpdateManager.OnNormalUpdate -= UpdateAll;
            _localUpdateManager.OnLowUpdate -= UpdateAll;
        }
    }
}
