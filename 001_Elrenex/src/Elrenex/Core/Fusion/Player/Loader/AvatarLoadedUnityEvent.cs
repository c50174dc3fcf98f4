/*
 * Concrete UnityEvent subclass that passes the loaded avatar GameObject to listeners, so it can be
 * declared as a field.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Elrenex.Core.Fusion.Player.Loader
{
    public class AvatarLoadedUnityEvent : UnityEvent<GameObject>
    {
    }
}
