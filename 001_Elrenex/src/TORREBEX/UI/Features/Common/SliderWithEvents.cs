using System;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TORREBEX.UI.Features.Common
{
    /// <summary>
    /// A Slider that also tells when the pointer presses and releases it, so a seek bar can stop
    /// following playback while it is dragged.
    /// </summary>
    public class SliderWithEvents : Slider, IPointerDownHandler, IPointerUpHandler
    {
        public event Action OnSliderDown;
        public event Action OnSliderUp;

        public void OnPointerDown(PointerEventData eventData) => OnSliderDown?.Invoke();

        public void OnPointerUp(PointerEventData eventData) => OnSliderUp?.Invoke();
    }
}
