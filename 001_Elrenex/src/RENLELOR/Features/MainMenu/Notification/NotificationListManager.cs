/*
 * Drives the notification list, which holds one scroller collection per notification category and
 * shows the one picked by the menu toggles. Initialize stores the action handler, makes the first
 * collection active, loads every category through the scheduler one after another, and then fills
 * the active list. LoadData reads the cached items for the active category from the data manager,
 * sorts them and reloads the scroller while keeping its scroll position, with the loading
 * animation shown while it works. Scrolling to the end starts a delayed fetch of the next page.
 * GetNumberOfCells and GetCellView give cell counts and views for the active list, and take a flag
 * that picks all items or only unread ones.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EnhancedUI.EnhancedScroller;
using TORREBEX.UI.Features.Commonn;
using LottiePlugin.UI;
using Elrenex._App.Shared.Datas.Notification;
using Elrenex.Core.Ioc;
using Elrenex.Features.Client.Notifications;
using Elrenex.Service.Notification;
using Elrenex.Shared.WebSocket.Notifications;
using RENLELOR.Features.MainMenu.Notifications;
using RENLELOR.Features.MainMenu.Panels;
using UnityEngine;
using VContainer;

namespace RENLELOR.Features.MainMenu.Notification
{
    [Injectable(Scope.CLIENT_ROOT)]
    public class NotificationListManager : MonoBehaviour
    {
        [Header("Notification Menus")]
        [SerializeField] private List<NotificationMenuItem> notificationMenuList = new();

        [Header("Notification UI references")]   
        [SerializeField] private LoadingCellView loadingCellPrefab;
        /// <summary>
        /// Indexed by (int)NotificationType in OnChangeSection and UpdateNotificationList, so the
        /// list order must match the enum values; a type whose value is 1 uses the second entry.
        /// </summary>
        [SerializeField] List<EnhancedScrollerCollection> scrollerCollections;

        [Header("Other UI references")] 
        [SerializeField] private AnimatedImage _animatedLoading;
        [SerializeField] private GameObject _objLoading;
  
        [Inject] private NotificationScheduler _notificationScheduler;
        [Inject] private NotificationDataManager _notificationDataManager;

        /// <summary>
        /// Set by AttachPanel; registering and unregistering scroller events both do nothing while
        /// this is null.
        /// </summary>
        private IEnhancedScrollerDelegate _panelDelegate;
        /// <summary>
        /// The collection currently on screen; most methods read it, and it is null only when
        /// scrollerCollections is empty.
        /// </summary>
        private EnhancedScrollerCollection _activeScroller;
        
        /// <summary>
        /// Every cell, including the loading cell, reports this height.
        /// </summary>
        private const float CellHeight = 88f;
        private const string LoadingText = "Loading...";
        private Coroutine _renderLottieAnimationCoroutine;

        private NotificationActionHandler _notificationActionHandler = null;
        
        #region Lifecycle
        /// <summary>
        /// Being async void, callers cannot await it; any exception is logged. Every category is
        /// loaded before LoadData so the first list shown already has cached data.
        /// </summary>
        public async void Initialize(NotificationActionHandler notificationActionHandler)
        {
            try
            {
                _notificationActionHandler = notificationActionHandler; 
                // FirstOrDefault yields null for an empty list; LoadData then only stops the
                // loading animation.
                _activeScroller = scrollerCollections.FirstOrDefault();
                await LoadAllCategoriesAsync();
                LoadData();
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Only detaches scroller delegates and scroll events; menu listeners are removed
        /// separately through UnregisterMenuListeners.
        /// </summary>
        public void Cleanup()
        {
            UnregisterScrollerEvents();
        }
        
        /// <summary>
        /// Resets LoadingNew on every collection so reaching the end can trigger paging again after
        /// re-enabling, and clears the existing cell views.
        /// </summary>
        private void OnDisable()
        {
            _animatedLoading?.Stop();
            _objLoading?.SetActive(false);
        
            if (scrollerCollections != null)
            {
                foreach (EnhancedScrollerCollection scrollerItem in scrollerCollections)
                {
                    if (scrollerItem != null && scrollerItem.scrollerList != null)
                    {
                        scrollerItem.LoadingNew = false;
                        scrollerItem.scrollerList.ClearAll();
                    }
                }
            }
        }
        #endregion

        #region EnhancedScroller Infinity Scroll
        /// <summary>
        /// Scroll-end paging only starts after this call, because ScrollerScrolled is subscribed
        /// here along with the delegate.
        /// </summary>
        public void AttachPanel(IEnhancedScrollerDelegate panelDelegate)
        {
            _panelDelegate = panelDelegate;
            RegisterScrollerEvents();
        }

        private void RegisterScrollerEvents()
        {
            if (_panelDelegate == null) return;

            foreach (EnhancedScrollerCollection scroller in scrollerCollections)
            {
                scroller.scrollerList.Delegate = _panelDelegate;
                scroller.scrollerList.scrollerScrolled += ScrollerScrolled;
            }
        }

        private void UnregisterScrollerEvents()
        {
            if (_panelDelegate == null) return;

            foreach (EnhancedScrollerCollection scroller in scrollerCollections)
            {
                scroller.scrollerList.Delegate = null;
                scroller.scrollerList.scrollerScrolled -= ScrollerScrolled;
            }
        }
        #endregion

        #region Menu management
        /// <summary>
        /// Each menu item reports its on/off state and notification type to OnChangeSection.
        /// </summary>
        public void RegisterMenuListeners()
        {
            if (notificationMenuList.Count <= 0) return;
            
            foreach (NotificationMenuItem clickItem in notificationMenuList)
            {
                clickItem.RegisterListener(OnChangeSection);
            }
        }

        public void UnregisterMenuListeners()
        {
            if (notificationMenuList.Count <= 0) return;
            
            foreach (NotificationMenuItem clickItem in notificationMenuList)
            {
                clickItem.UnRegisterListener(OnChangeSection);
            }
        }
        
        /// <summary>
        /// Ignores toggles turning off. For a toggle turning on, it turns off every other
        /// collection, makes the one at the type's index active, and refreshes from cached data
        /// without fetching.
        /// </summary>
        private void OnChangeSection(bool isOn, NotificationMenuItem.NotificationType notificationType)
        {
            if (!isOn) return;
            
            foreach (var scrollerItem in scrollerCollections)
            {
                if(scrollerItem.notificationType != notificationType)
                    scrollerItem.TurnOff();
            }
            
            _activeScroller = scrollerCollections[(int)notificationType];
            
            LoadData();
        }
        #endregion

        #region Data management
        /// <summary>
        /// indexPage goes to the scheduler only when needLoadMore is true; the default call just
        /// re-reads cached data. Any exception ends the method silently.
        /// </summary>
        public async void LoadData(int indexPage = 20, bool needLoadMore = false)
        {
            try
            {
                PlayAnimatedLoading();

                // Taken before the fetch, so the fetch and the list update use the same category;
                // it is null when there is no active collection.
                string category = _activeScroller?.GetTypeString();
                if (needLoadMore)
                {
                    bool success = await _notificationScheduler.LoadNotificationsByCategory(indexPage, category);
                    // A failed fetch leaves the list as it was and only hides the loading overlay.
                    if (!success)
                    {
                        // When the overlay is showing it is hidden after a short delay, otherwise
                        // at once.
                        if(_objLoading.activeInHierarchy)
                            StartCoroutine(StopAnimatedLoadingWithDelay());
                        else
                            StopAnimatedLoadingImmediate();
                        
                        return;
                    }
                }

                if (_activeScroller == null)
                {
                    if(_objLoading.activeInHierarchy)
                        StartCoroutine(StopAnimatedLoadingWithDelay());
                    else
                        StopAnimatedLoadingImmediate();
                    
                    return;
                }

                //Update data
                UpdateNotificationList(_activeScroller.notificationType, category);
                
                _activeScroller.TurnOn();

                // ReloadData(0f) moves back to the start, so the old position is saved and put
                // back and the list does not jump to the top after a page is added.
                var listPosition = _activeScroller.scrollerList.ScrollPosition;
                _activeScroller.scrollerList.ReloadData(0f);
                _activeScroller.scrollerList.ScrollPosition = listPosition;

                if(_objLoading.activeInHierarchy)
                    StartCoroutine(StopAnimatedLoadingWithDelay());
                else
                    StopAnimatedLoadingImmediate();
            }
            catch (Exception ex)
            {
                // ignored
            }
        }

        /// <summary>
        /// Copies the category's cached items and its more-data flag into the collection for the
        /// given type, then passes that list to the sort.
        /// </summary>
        private void UpdateNotificationList(NotificationMenuItem.NotificationType type, string category)
        {
            var scroller = scrollerCollections[(int)type];
            
            scroller.listAllNotificationDatas = _notificationDataManager.GetNotificationsByService(category);
            scroller.hasMoreData = _notificationDataManager.GetHasMoreNotificationsByService(category);
            
            NotificationServiceClient.SortNotificationItemsByCreatedAtDescending(scroller.listAllNotificationDatas);
        }
        #endregion

        #region Loading process
        /// <summary>
        /// Awaits each category in turn with that collection's PageCount. An exception stops the
        /// remaining categories and is swallowed.
        /// </summary>
        private async Task LoadAllCategoriesAsync()
        {
            if (scrollerCollections == null) return;

            try
            {
                foreach (EnhancedScrollerCollection scroller in scrollerCollections)
                {
                    await _notificationScheduler.LoadNotificationsByCategory(
                        scroller.PageCount, scroller.GetTypeString());
                }
            }
            catch (Exception ex)
            {
                // ignored
            }
        }
        #endregion
        
        #region Lifecycle Feature
        /// <summary>
        /// Reloads without restoring the scroll position, unlike LoadData.
        /// </summary>
        public void ReloadActiveScroller()
        {
            try
            {
                _activeScroller?.scrollerList?.ReloadData();
            }
            catch (Exception ex)
            {
                // ignored
            }
        }
        
        public void ClearScroller()
        {
            _activeScroller?.scrollerList?.ClearAll();
        }

        /// <summary>
        /// Skips null items and empty ids; for example items [A unread, B read, null, C unread with
        /// empty id] give [A]. Returns an empty list when there is no active collection.
        /// </summary>
        public List<string> GetListIDUnreadActive()
        {
            if (_activeScroller == null)
                return new List<string>();
            
            return _activeScroller.listAllNotificationDatas
                .Where(n => n != null && !n.isRead)
                .Select(n => n.notificationId)
                .Where(id => !string.IsNullOrEmpty(id))
                .ToList();
        }
        #endregion

        #region Infinity Scroller Delegate
        /// <summary>
        /// Returns 0 for any scroller other than the active list. In all-items mode with
        /// hasMoreData one extra cell is added for the loading indicator, so 20 items give 21
        /// cells.
        /// </summary>
        public int GetNumberOfCells(EnhancedScroller scroller, bool isAllDisplay)
        {
            if (scroller != _activeScroller.scrollerList) return 0;

            var dataList = isAllDisplay
                ? _activeScroller.listAllNotificationDatas
                : _activeScroller.GetListUnread(); ;
            
            if (dataList == null)
                return 0;

            int cellCount = dataList.Count;

            if (_activeScroller.hasMoreData && isAllDisplay)
            {
                cellCount += 1;
            }
            
            return cellCount;
        }

        public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
        {
            return CellHeight;
        }

        /// <summary>
        /// The loading cell is returned only for an index at or past PageCount that equals the item
        /// count, which is the extra cell from GetNumberOfCells. For example, with PageCount 20 and
        /// 20 items, index 20 is the loading cell.
        /// </summary>
        public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex, bool displayAll)
        {
            if (dataIndex >= _activeScroller.PageCount )
            {
                if (dataIndex == _activeScroller.listAllNotificationDatas.Count)
                {
                    if (scroller.GetCellView(loadingCellPrefab) is LoadingCellView loadingCell)
                    {
                        loadingCell.name = LoadingText;
                        return loadingCell;
                    }
                }
            }

            if (scroller == _activeScroller.scrollerList)
            {
                NotificationData notificationData = null;

                if (displayAll)
                {
                    notificationData = _activeScroller.listAllNotificationDatas[dataIndex];
                }
                else
                {
                    var unreadList = _activeScroller.GetListUnread();
                    if (unreadList != null)
                        notificationData = unreadList[dataIndex];
                }

                // Recycles or creates a view from the active collection's prefab, and returns null
                // if that view is not a NotificationCellView.
                if (scroller.GetCellView(_activeScroller.cellViewPrefab) is not NotificationCellView notificationCell)
                    return null;

                // The handler is assigned before SetData so the cell has it when its data arrives.
                notificationCell.NotificationActionHandler = _notificationActionHandler;
                // Data of any other type, or null, leaves the recycled cell without new data.
                switch (notificationData)
                {
                    case WorldInviteData worldInviteData:
                        notificationCell.SetData(dataIndex, worldInviteData);
                        break;
                    
                    case AvatarInviteData avatarInviteData:
                        notificationCell.SetData(dataIndex, avatarInviteData);
                        break;
                    
                    case FriendInviteInfo friendInviteInfo:
                        notificationCell.SetData(dataIndex, friendInviteInfo);
                        break;
                }

                return notificationCell;
            }

            return null;
        }
        #endregion
        
        #region Processing UI
        /// <summary>
        /// Waits 2 seconds, then rounds the current count up to a whole number of pages and fetches
        /// that many. For example 23 items with page size 20 give (23+19)/20*20 = 40, and 40 items
        /// stay at 40.
        /// </summary>
        private IEnumerator DelayLoadDataCoroutine()
        {
            yield return new WaitForSeconds(2f);
            
            int currentCount = _activeScroller.listAllNotificationDatas.Count;
            int pageSize = _activeScroller.PageCount;
            int count = ((currentCount + pageSize - 1) / pageSize) * pageSize;

            LoadData(count, true);

            // LoadData is async void, so the flag is cleared once the load has started, not when
            // it finishes.
            _activeScroller.LoadingNew = false;
        }
        
        // Play Animated Loading with null checks
        private void PlayAnimatedLoading()
        {
            try
            {
                _objLoading?.SetActive(true);
                
                // The animation plays only when the overlay is really visible; if playing throws,
                // the overlay is hidden again.
                if (_objLoading != null && _objLoading.gameObject.activeInHierarchy)
                {
                    _animatedLoading.Play();
                }
            }
            catch (Exception)
            {
                // Fallback if animation fails
                _objLoading?.SetActive(false);
            }
        }

        // Stop Animated Loading with delay
        private IEnumerator StopAnimatedLoadingWithDelay(float delay = 0.5f)
        {
            yield return new WaitForSeconds(delay);
            
            try
            {
                _animatedLoading?.Stop();
                _objLoading?.SetActive(false);
            }
            catch (Exception)
            {
                _objLoading?.SetActive(false);
            }
        }

        // Stop Animated Loading immediately
        private void StopAnimatedLoadingImmediate()
        {
            try
            {
                _animatedLoading?.Stop();
                _objLoading?.SetActive(false);
            }
            catch (Exception)
            {
                _objLoading?.SetActive(false);
            }
        }

        /// <summary>
        /// Fires once the scroller reaches its end (normalized position 1). LoadingNew keeps more
        /// than one delayed load from starting, and the load always targets the active collection.
        /// </summary>
        private void ScrollerScrolled(EnhancedScroller scroller, Vector2 val, float scrollPosition)
        {
            if (scroller.NormalizedScrollPosition >= 1f && !_activeScroller.LoadingNew)
            {
                _activeScroller.LoadingNew = true;
                StartCoroutine(DelayLoadDataCoroutine());
            }
        }
        #endregion
    }
}
