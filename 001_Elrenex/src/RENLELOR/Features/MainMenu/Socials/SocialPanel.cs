/*
 * Panel subtype that only exposes its Inspector-assigned ProfilePanelController through a
 * read-only property.
 */
using TORREBEX.UI.Components;
using RENLELOR.Features.MainMenu.Profiles;
using UnityEngine;

namespace RENLELOR.Features.MainMenu.Socials
{
    public class SocialPanel : Panel
    {
        [SerializeField] ProfilePanelController _profilePanelController;
        public ProfilePanelController ProfilePanelController => _profilePanelController;

    }
}
