// Stand-in for EnhancedScroller's ScrollerScrolledDelegate: told when the scroll position changes.
using UnityEngine;

namespace EnhancedUI.EnhancedScroller
{
    public delegate void ScrollerScrolledDelegate(EnhancedScroller scroller, Vector2 val, float scrollPosition);
}
