/*
 * A row entry for an event. It holds its container, a like button, three sprites for the normal,
 * hover and selected looks, and an EventItemViewModel, plus injected managers, API and service
 * clients. Other code can only read the view model.
 */
using TORREBEX.UI.Components;
using TORREBEX.UI.Features.MainMenu.Datas;
using TORREBEX.UI.Management;
using Elrenex.Core.Ioc;
using Elrenex.Core.ElrenexApiSdk;
using Elrenex.Service.Interaction;
using Elrenex.Shared.DataStorage;
using UnityEngine;
using UnityEngine.UI;
using VContainer;

namespace RENLELOR.Features.MainMenu.Panels
{
    [Injectable(Scope.CLIENT_ROOT)]
    public class EventItemRowCellView : MonoBehaviour
    {
        [SerializeField] private GameObject _container;
        [SerializeField] private Button _btnLikeAvatar;
        [SerializeField] private EventItemViewModel _eventItemViewModel;
        [SerializeField] private Sprite _spriteItemHover;
        [SerializeField] private Sprite _spriteItemSelected;
        [SerializeField] private Sprite _spriteItemNormal;
        [Inject] private WindowManager _windowManager;
        [Inject] private PopupManager _popupManager;
        [Inject] private ElrenexApi _elrenexApi;
        [Inject] private ClientDataStorage _clientDataStorage;
        [Inject] private InteractionServiceClient _interactionServiceClient;

        public EventItemViewModel EventItemViewModel
        {
            // The view model comes only from the serialized field, because there is no setter.
            get => _eventItemViewModel;
        }
    }
}
