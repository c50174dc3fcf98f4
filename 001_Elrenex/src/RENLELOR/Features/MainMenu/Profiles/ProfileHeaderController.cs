/*
 * An empty MonoBehaviour component with no fields or methods, so it adds no behaviour to its
 * GameObject.
 */
using UnityEngine;
using UnityWeld.Binding;
using VContainer;
using RENLELOR.Features.MainMenu;
using RENLELOR.Features;
using Elrenex.Core.Ioc;

namespace RENLELOR.Features.MainMenu.Profiles
{
    public class ProfileHeaderController : MonoBehaviour
    {
    }
}
