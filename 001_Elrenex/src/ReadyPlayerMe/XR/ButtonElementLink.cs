/*
 * Serializable pair linking a UI button to a game object element.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ReadyPlayerMe.XR
{
    [System.Serializable]
    public struct ButtonElementLink
    {
        public Button button;
        public GameObject element;
    }
}
