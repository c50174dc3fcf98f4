/*
 * Toggles a target object while the pointer is over this UI element. Entering sets the target's
 * active state to enableOnHover, and exiting sets the opposite.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Elrenex._App.Core.UI.Handler
{
public class SpecialHoverActivator : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    /// <summary>
    /// When this is false, the target is hidden during hover and shown again on exit.
    /// </summary>
    [SerializeField] private bool enableOnHover = true;
    [SerializeField] private GameObject targetGameObject;

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (targetGameObject != null)
        {
            targetGameObject.SetActive(enableOnHover);
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (targetGameObject != null)
        {
            targetGameObject.SetActive(!enableOnHover);
        }
    }
}
}
