/*
 * Empty Screen subclass for profile creation; all its behavior comes from the base.
 */
using TORREBEX.UI.Components;
using UnityEngine.XR;

namespace RENLELOR.Features.CreateProfile
{
    public class CreateProfileScreen : Screen
    {

    }
}
