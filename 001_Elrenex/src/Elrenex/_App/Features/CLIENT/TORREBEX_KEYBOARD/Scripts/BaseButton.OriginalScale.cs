using UnityEngine;

namespace Elrenex._App.Features.CLIENT.TORREBEX_KEYBOARD.Scripts
{
    public abstract partial class BaseButton
    {
        /// <summary>
        /// The key's scale from the prefab; a press shrinks the key from it and a release restores it.
        /// </summary>
        protected Vector3 _originalScale;
    }
}
