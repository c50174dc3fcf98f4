/*
 * Serializable pair of a hand transform and a true hand position transform.
 */
using UnityEngine;

namespace ReadyPlayerMe.XR
{
    [System.Serializable]
    public struct HandTransformInputAction
    {
        public Transform handTransform;
        public Transform trueHandPosition;
    }
}
