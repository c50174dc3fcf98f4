/*
 * Empty panel type for the login loading view.
 */
using TORREBEX.UI.Components;

namespace RENLELOR.Features.Loading
{
    public class LoginLoadingPanel : Panel
    {
    }
}
