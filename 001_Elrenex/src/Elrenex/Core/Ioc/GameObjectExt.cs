/*
 * Creates a child GameObject named after T, adds T to it, and injects the new component through
 * the parent's Injector if the parent has one. The child is activated only after injection, so T's
 * Awake sees its injected members.
 */
using Elrenex.Core.GameObjectManager;
using UnityEngine;

namespace Elrenex.Core.Ioc
{
    public static class GameObjectExt
    {
        public static T AddComponentWithInjector<T>(this GameObject go) where T : MonoBehaviour
        {
            var childGameObject = new GameObject(typeof(T).Name);
            // Unity defers Awake on an inactive object until it is activated, which is why
            // activation waits until after Inject.
            childGameObject.SetActive(false);
            childGameObject.transform.SetParent(go.transform, false);
            var component = childGameObject.AddComponent<T>();
            Injector parentInjector = go.GetComponent<Injector>();
            if (parentInjector != null)
            {
                parentInjector.Inject(component);
            }

            childGameObject.SetActive(true);
            return component;
        }
    }
}
