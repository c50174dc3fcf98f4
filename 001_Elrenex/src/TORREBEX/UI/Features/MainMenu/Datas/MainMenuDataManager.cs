/*
 * Gives one place to reach the avatar, world, profile and event panel data controllers, each held
 * in a serialized private field and exposed through a getter-only property.
 */
using UnityEngine;

namespace TORREBEX.UI.Features.MainMenu.Datas
{
    public class MainMenuDataManager : MonoBehaviour
    {
        /// <summary>
        /// Nothing here assigns these fields, so they get their values only through Unity
        /// serialization, such as an inspector reference.
        /// </summary>
        [SerializeField] private AvatarPanelDataController _avatarPanelDataController;
        [SerializeField] private WorldPanelDataController _worldPanelDataController;
        [SerializeField] private ProfilePanelDataController _profilePanelDataController;
        [SerializeField] private EventPanelDataController _eventPanelDataController;

        public AvatarPanelDataController AvatarPanelDataController
        {
            get => _avatarPanelDataController;
        }
        public WorldPanelDataController WorldPanelDataController
        {
            get => _worldPanelDataController;
        }
        public ProfilePanelDataController ProfilePanelDataController
        {
            get => _profilePanelDataController;
        }
        public EventPanelDataController EventPanelDataController
        {
            get => _eventPanelDataController;
        }
    }
}
