/*
 * Adds an inspector-editable offset for the world-name label over each portal.
 */
using UnityEngine;

namespace Elrenex._App.Core.Shared.USER_HOME.Scripts
{
    public partial class UserHomeWorldPortalFetcher
    {
        [Tooltip("Local position of the world name above each portal.")]
        public Vector3 textOffset = new Vector3(0f, 1.5f, 0f);
    }
}
