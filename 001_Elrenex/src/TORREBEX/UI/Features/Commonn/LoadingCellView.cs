/*
 * Empty EnhancedScroller cell view type; all its behaviour comes from the base class.
 */
using EnhancedUI.EnhancedScroller;
using TMPro;

namespace TORREBEX.UI.Features.Commonn
{
    public class LoadingCellView : EnhancedScrollerCellView
    {
        
    }
}
