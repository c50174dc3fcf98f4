/*
 * Splits one managed update into three callback tiers. OnHighUpdate fires on every update,
 * OnNormalUpdate every _normalFrameInterval updates, and OnLowUpdate every _lowFrameInterval
 * updates. The counter is checked before it is incremented, so all three tiers fire on the first
 * update.
 */
using System;
using Gilzoide.UpdateManager;
using UnityEngine;

namespace Elrenex.Shared.UpdateManager
{
    public class LocalUpdateManager : AManagedBehaviour, IUpdatable
    {
        [SerializeField] private float _normalFrameInterval = 3f;
        [SerializeField] private float _lowFrameInterval = 6f;

        /// <summary>
        /// Managed updates so far; advanced once per update after the tiers have run.
        /// </summary>
        private float _frameCount;
        
        public System.Action OnHighUpdate;
        public System.Action OnNormalUpdate;
        public System.Action OnLowUpdate;

        public void ManagedUpdate()
        {
            this.HandleUpdate();
        }

        private void HandleUpdate()
        {
            this.HandleHighUpdate();
            this.HandleNormalUpdate();
            this.HandleLowUpdate();
            this._frameCount++;
        }

        #region Private Functions

        private void HandleHighUpdate()
        {
            OnHighUpdate?.Invoke();
        }

        private void HandleNormalUpdate()
        {
            // Example with an interval of 3: counts 0, 3 and 6 fire. An interval of 0 makes the
            // float remainder NaN, which never equals 0, so the tier never fires.
            if (this._frameCount % this._normalFrameInterval == 0)
            {
                OnNormalUpdate?.Invoke();

            }
        }

        private void HandleLowUpdate()
        {
            if (this._frameCount % this._lowFrameInterval == 0)
            {
                OnLowUpdate?.Invoke();
            }
        }

        #endregion

    }
}
