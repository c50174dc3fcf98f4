// Stand-in for DOTween's hidden DOTweenComponent: steps the live tweens once a frame with the frame's delta time.
using UnityEngine;

namespace DG.Tweening.Core
{
    public class DOTweenComponent : MonoBehaviour
    {
        private void Update() => DOTween.ManualUpdate(Time.deltaTime, Time.unscaledDeltaTime);
    }
}
