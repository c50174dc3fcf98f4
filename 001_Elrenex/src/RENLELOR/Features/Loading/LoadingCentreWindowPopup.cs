/*
 * An empty subclass of Popup that adds nothing to its behaviour.
 */
using TORREBEX.UI.Components;

namespace RENLELOR.Features.Loading
{
    public class LoadingCentreWindowPopup : Popup
    {
    }
}
