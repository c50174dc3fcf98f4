/*
 * Avatar choice button that keeps a single selection across all instances through the static
 * _currentlySelectedItem and asks the preview controller to load the chosen model. Hovering shows
 * the highlight only on unselected items. Clicking deselects the previous item, marks this one and
 * loads the model from the URL text in _txtFileUrl.
 */
using DG.Tweening;
using RENLELOR.Features.Avatar;
using RENLELOR.Handler;
using Elrenex.Core.Ioc;
using Elrenex.Core.Log;
using Elrenex.Service.Avatar;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using VContainer;

namespace RENLELOR.Features.Login.Avatar
{
    [Injectable(Scope.CLIENT_ROOT)]
    public class SelectAvatarDefaultItem: MonoBehaviour
    {
        [SerializeField] private UIInteractionHandler _uiInteractionHandler;
        [SerializeField] private Image _imgSelected;
        [SerializeField] private Button _btnSelect;

        [SerializeField] private TextMeshProUGUI _txtFileUrl;

        [Inject] private AvatarModelPreviewController _avatarModelPreviewController;

        private bool _isSelected = false;
        /// <summary>
        /// Shared by every instance; holds the item whose highlight is locked on, or null.
        /// </summary>
        private static SelectAvatarDefaultItem? _currentlySelectedItem = null;

        private void Start()
        {
            _uiInteractionHandler.onPointerEnter += HandlePointerEnter;
            _uiInteractionHandler.onPointerExit += HandlePointerExit;
            _btnSelect.onClick.AddListener(OnClickSelectItem);
        }

        private void OnClickSelectItem()
        {
            // A second click on the selected item does nothing, so its model is not reloaded.
            if (_isSelected)
                return;

            if (_currentlySelectedItem != null && _currentlySelectedItem != this)
            {
                _currentlySelectedItem.Deselect();
            }

            Select();
            _currentlySelectedItem = this;

            // The model URL is read from the label's current text at click time.
            _avatarModelPreviewController.LoadModelAvatar(_txtFileUrl.text);
        }

        private void Select()
        {
            _isSelected = true;

            _imgSelected.enabled = true;
        }

        public void Deselect()
        {
            _isSelected = false;

            _imgSelected.enabled = false;
        }

        private void HandlePointerEnter(GameObject obj)
        {
            // Hover toggles only unselected items, so moving off the selected item keeps its
            // highlight on.
            if (!_isSelected)
            {
                _imgSelected.enabled = true;
            }
        }

        private void HandlePointerExit(GameObject obj)
        {
            if (!_isSelected)
            {
                _imgSelected.enabled = false;
            }
        }

        private void OnDestroy()
        {
            _uiInteractionHandler.onPointerEnter -= HandlePointerEnter;
            _uiInteractionHandler.onPointerExit -= HandlePointerExit;
            _btnSelect.onClick.RemoveListener(OnClickSelectItem);
            // Clearing the shared reference keeps a later click from calling Deselect on a
            // destroyed item.
            if (_currentlySelectedItem == this)
            {
                _currentlySelectedItem = null;
            }
        }
    }
}
