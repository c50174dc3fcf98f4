/*
 * Shows or hides the highlight by setting a serialized outline's width to 10 or 0.
 */
using Elrenex.QuickOutline.Scripts;
using UnityEngine;

namespace Elrenex._App.Shared.InteractionSystem
{
    public class HighlightActivate : HighlightBase
    {
        [SerializeField]
        OutlineCustom _outlineCustom;

        const int hideOutlineWidth = 0;
        const int showOutlineWidth = 10;
        
        
        protected override void SetHighlightActive(bool value)
        {
            _outlineCustom.OutlineWidth = value ? showOutlineWidth : hideOutlineWidth;
        }
    }
}
