using System;
using UnityEngine;

namespace Elrenex._App.Core.Shared.USER_HOME.Scripts
{
    /// <summary>
    /// Raises onPortalPlayerEnter when an object on the Player layer enters this object's trigger
    /// collider.
    /// </summary>
    public class PortalTrigger : MonoBehaviour
    {
        // Event trigger to notify external listeners when the player enters
        public Action onPortalPlayerEnter;
        private void OnTriggerEnter(Collider other)
        {
            // Only objects on the "Player" layer open the portal; other colliders passing through
            // are ignored.
            if (other.gameObject.layer == LayerMask.NameToLayer("Player"))
            {
                Debug.Log(
                    $"[PortalTrigger] Player entered portal '{other.gameObject.name}'", other.gameObject);
                // Invoke custom event
                onPortalPlayerEnter?.Invoke();
            }
        }
    }
}
