// Stand-in for Ready Player Me's EyeAnimationHandler: the blink component added to avatars.
using UnityEngine;

namespace ReadyPlayerMe.Core
{
    public class EyeAnimationHandler : MonoBehaviour { }
}
