/*
 * Binds one notification row of a recycled scroller to its NotificationItemViewModel and forwards
 * the row's clicks to a NotificationActionHandler. The handler must be assigned through the
 * write-only property before any event fires, because every callback dereferences it. Read, delete
 * and select events are wired once per enable cycle. Each SetData overload records the row index,
 * attaches handlers specific to its notification type, and then pushes the payload into the view
 * model for display.
 */
using RENLELOR.Features.MainMenu.Notifications;
using EnhancedUI.EnhancedScroller;
using Elrenex.Features.Client.Notifications;
using System;
using UnityEngine;
using UnityEngine.UI;
using Elrenex.Shared.WebSocket.Notifications;

namespace RENLELOR.Features.MainMenu.Panels
{
    public class NotificationCellView : EnhancedScrollerCellView
    {
        /// <summary>
        /// Position of the item in the scroller's data source. Every SetData overload sets it, and
        /// outside code can only read it.
        /// </summary>
        public int DataIndex { get; private set; }
        [SerializeField] private NotificationItemViewModel viewModel;
        private NotificationActionHandler _notificationActionHandler;

        public NotificationActionHandler NotificationActionHandler
        {
            set => _notificationActionHandler = value;
        }

        /// <summary>
        /// These subscriptions are paired with OnDisable, so a hidden or recycled cell stops
        /// forwarding clicks.
        /// </summary>
        private void OnEnable()
        {
            viewModel.MarkedAsRead += OnMarkedAsReadClicked;
            viewModel.DeleteNotification += OnDeleteClicked;
            viewModel.Selected += OnSelected;
        }

        private void OnDisable()
        {
            viewModel.MarkedAsRead -= OnMarkedAsReadClicked;
            viewModel.DeleteNotification -= OnDeleteClicked;
            viewModel.Selected -= OnSelected;
        }

        /// <summary>
        /// Selecting the row and pressing mark-as-read send the same read request. The returned
        /// task is discarded, so its outcome is not observed here.
        /// </summary>
        void OnSelected()
        {
            _ = _notificationActionHandler.ReadNotificationAsync(viewModel.NotificationData);
        }
        
        void OnDeleteClicked()
        {
            _notificationActionHandler.DeleteNotificationAsync(viewModel.NotificationData);
        }

        void OnMarkedAsReadClicked()
        {
            _ = _notificationActionHandler.ReadNotificationAsync(viewModel.NotificationData);
        }
        
        public void SetData(int index, FriendInviteInfo friendData)
        {
            DataIndex = index;

            // Each call adds another handler. Handlers from earlier bindings are dropped only when
            // the view model's OnDisable sets Accepted, Rejected, Joined and DeleteEvent to null.
            // The lambda runs synchronously up to its await, so the button is already disabled
            // when the view model's Invoke returns.
            viewModel.Accepted += async (btnAccept) =>
            {
                try
                {
                    btnAccept.interactable = false;
                    await _notificationActionHandler.HandleFriendAcceptAsync(friendData);
                    btnAccept.interactable = true;
                }
                catch
                {
                    // Re-enabling the button on failure lets the user retry. The exception itself
                    // is discarded.
                    btnAccept.interactable = true;
                }
            };
            
            viewModel.Rejected += async (btnAccept) =>
            {
                try
                {
                    btnAccept.interactable = false;
                    await _notificationActionHandler.HandleFriendRejectAsync(friendData);
                    btnAccept.interactable = true;
                }
                catch
                {
                    btnAccept.interactable = true;
                }
            };
            viewModel.SetData(friendData);
        }

        /// <summary>
        /// Only records the index and displays the avatar invite. No button handlers are attached
        /// for this type.
        /// </summary>
        public void SetData(int index, AvatarInviteData avatarData, Action callback = null)
        {
            DataIndex = index;
            viewModel.SetData(avatarData);
        }

        public void SetData(int index, WorldInviteData worldData)
        {
            DataIndex = index;

            // Uses the same disable, await, re-enable pattern as the friend handlers, here for
            // joining or declining a world invite.
            viewModel.Joined += async (buttonJoin) =>
            {
                try
                {
                    buttonJoin.interactable = false;
                    await _notificationActionHandler.HandleJoinWorldAsync(worldData);
                    buttonJoin.interactable = true;
                }
                catch
                {
                    buttonJoin.interactable = true;
                }
            };
            
            viewModel.DeleteEvent += async (buttonDeleteEvent) =>
            {
                try
                {
                    buttonDeleteEvent.interactable = false;
                    await _notificationActionHandler.HandleDeclineWorldAsync(worldData);
                    buttonDeleteEvent.interactable = true;
                }
                catch
                {
                    buttonDeleteEvent.interactable = true;
                }
            };
            viewModel.SetData(worldData);
        }

        public void SetData(int index, MatchFoundData foundData, bool isRead, Action callback = null)
        {
            DataIndex = index;
            Debug.Log($"[Noti] SetData AvatarInviteData");
        }
    }
}
