using EnhancedUI.EnhancedScroller;
using TORREBEX.UI.Management;
using Elrenex.Core.Ioc;
using UnityEngine;
using UnityEngine.UI;
using VContainer;

namespace RENLELOR.Features.MainMenu.Notifications
{
    [Injectable(Scope.CLIENT_ROOT)]
    public class NotificationPanelController : MonoBehaviour, IEnhancedScrollerDelegate
    {
        [Header("UI Elements")] [SerializeField]
        private Button btnBackToHome;

        [SerializeField] private Button btnMaskAllAsRead;
        [SerializeField] private Toggle toggleShowAll;
        [SerializeField] private Toggle toggleUnread;
        private bool _isAllNotificationDisplay = true;
        [Inject] private ScreenManager _screenManager;
        private LeftWindow _leftWindow;

        [SerializeField] private RENLELOR.Features.MainMenu.Notification.NotificationListManager listManager;
        [SerializeField] private NotificationActionHandler actionHandler;
        [SerializeField] private PopupHelper popupHelper;

        /// <summary>
        /// Order matters: the list manager needs the handler and this panel as scroller delegate
        /// before menu listeners can fire.
        /// </summary>
        private void Start()
        {
            listManager.Initialize(actionHandler);
            listManager.AttachPanel(this);
            listManager.RegisterMenuListeners();
            RegisterUIEvent();
        }

        private void OnEnable()
        {
            // Runs only on the first enable, so the back button listener is added just once.
            if (_leftWindow == null)
            {
                _leftWindow = _screenManager.GetScreen<MainMenuScreen>().LeftWindow;

                btnBackToHome?.onClick.AddListener(() => { _leftWindow.ResetAllToHomeScreen(); });
            }

            // Reloads every time the panel is shown, so read changes made while hidden appear.
            listManager.ReloadActiveScroller();
        }


        private void OnDestroy()
        {
            UnregisterUIEvent();
            listManager.UnregisterMenuListeners();
            listManager.ClearScroller();
            listManager.Cleanup();
        }

        #region UI Panel Implement

        private void RegisterUIEvent()
        {
            // Set before the listener is added, so this initial value does not trigger a reload.
            toggleShowAll.isOn = true;
            toggleShowAll.onValueChanged.AddListener(OnShowAllToggleChangeValue);
            toggleUnread.onValueChanged.AddListener(OnUnReadToggleChangeValue);
            btnMaskAllAsRead.onClick.AddListener(OnClickMaskAllAsRead);
        }

        private void UnregisterUIEvent()
        {
            toggleShowAll.onValueChanged.RemoveAllListeners();
            toggleUnread.onValueChanged.RemoveAllListeners();
            btnMaskAllAsRead.onClick.RemoveListener(OnClickMaskAllAsRead);
        }

        #endregion

        #region EnhancedScroller Handlers

        /// <summary>
        /// This tells the scroller the number of cells that should have room allocated. This should be the length of your data array.
        /// </summary>
        public int GetNumberOfCells(EnhancedScroller scroller)
        {
            // The all/unread flag picks which list gives the cell count and the cell contents.
            return listManager.GetNumberOfCells(scroller, _isAllNotificationDisplay);
        }

        /// <summary>
        /// This tells the scroller what the size of a given cell will be. Cells can be any size and do not have
        /// to be uniform. For vertical scrollers the cell size will be the height. For horizontal scrollers the
        /// cell size will be the width.
        /// </summary>
        public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
        {
            return listManager.GetCellViewSize(scroller, dataIndex);
        }

        /// <summary>
        /// Gets the cell to be displayed. You can have numerous cell types, allowing variable cell sizes
        /// </summary>
        public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
        {
            return listManager.GetCellView(scroller, dataIndex, cellIndex, _isAllNotificationDisplay);
        }

        #endregion

        #region Tab Handlers

        /// <summary>
        /// Unread on means show-all off; both toggles write the same flag, so the last one changed
        /// wins.
        /// </summary>
        private void OnUnReadToggleChangeValue(bool isOn)
        {
            _isAllNotificationDisplay = !isOn;

            listManager.ReloadActiveScroller();
        }

        private void OnShowAllToggleChangeValue(bool isOn)
        {
            _isAllNotificationDisplay = isOn;
            listManager.ReloadActiveScroller();
        }

        /// <summary>
        /// The button is disabled during the bulk call to stop repeat requests, and re-enabled on
        /// success and on error.
        /// </summary>
        private async void OnClickMaskAllAsRead()
        {
            try
            {
                btnMaskAllAsRead.interactable = false;
                await actionHandler.MaskAllAsReadBulkAsync();
                btnMaskAllAsRead.interactable = true;
            }
            catch (System.Exception ex)
            {
                btnMaskAllAsRead.interactable = true;
            }
        }

        #endregion
    }
}
