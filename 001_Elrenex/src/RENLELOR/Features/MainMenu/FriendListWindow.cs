/*
 * Fills a bindable list of online-friend view models from 20 generated Avatar records when the
 * window awakes, and hides the window when its close button is clicked. Clicking an entry restarts
 * a three-second coroutine that then calls HideSendInvitationPanel.
 */
using CLIENT.RENLELOR_Navigation.MainMenu;
using Elrenex.Core.Ioc;
using Elrenex.Api.User.Types;
using TORREBEX.UI.Components;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityWeld.Binding;

namespace RENLELOR.Features.MainMenu
{
    using Avatar = Elrenex.Api.User.Types.Avatar;
    [Injectable(Scope.CLIENT_ROOT)]
    [Binding]
    public class FriendListWindow : Window
    {
        [SerializeField] private Button _uiButtonClose;

        private List<Avatar> GenerateFriendOnlineFakeData()
        {
            // Tối thiểu 20 items, các trường mới tương thích
            var list = new List<Avatar>();
            // Fields derive from the index i: gender is 1 when i is a multiple of 3, otherwise 2
            // when i is even and 3 when odd (i=0 gives 1, i=1 gives 3, i=2 gives 2). price is
            // 100+10i (i=3 gives 130), and ratePoint cycles through 1 to 5.
            for (int i = 0; i < 20; i++)
            {
                var dto = new Avatar
                {
                    actived = (i % 2 == 0),
                    createdAt = DateTime.Now.AddDays(-i),
                    description = $"Description for online friend {i + 1}",
                    fileUrl = "/worlds/0fa8d70239dd417aa152c243a330cac9-0.jpg",
                    id = i + 1,
                    gender = (i % 3 == 0) ? 1 : (i % 2 == 0) ? 2 : 3,
                    isDefault = (i % 2 == 0),
                    isFree = (i % 2 == 0),
                    name = $"Friend {i + 1}",
                    price = 100 + i * 10,
                    ratePoint = (i % 5) + 1,
                    thumbnailUrl = $"https://picsum.photos/id/{40 + i}/800/800",
                    updatedAt = DateTime.Now.AddDays(-i),
                    userId = 100 + i,
                };
                list.Add(dto);
            }
            return list;
        }
        private void Awake()
        {
            _uiButtonClose.onClick.AddListener(OnClickCloseWindow);
            SetOnlineFriendData();
        }

        private async void OnClickCloseWindow()
        {
            await _windowManager.Hide<FriendListWindow>();
        }

        private void SetOnlineFriendData()
        {
            // The list is cleared first, so calling this again replaces the entries instead of
            // appending.
            OnlineFriendItems.Clear();

            var fakeData = GenerateFriendOnlineFakeData();

            foreach (var item in fakeData)
            {
                var onlineFriendItemViewModel = new OnlineFriendItemViewModel(item);
                onlineFriendItemViewModel.OnClickEntered += OnClickEnteredListener;

                // Inserting at Count appends, keeping the generated order in the bound list.
                OnlineFriendItems.Insert(OnlineFriendItems.Count, onlineFriendItemViewModel);
            }
        }

        private async void OnClickEnteredListener(OnlineFriendItemViewModel onlineFriendItemViewModel)
        {
            // Stopping all coroutines first means a second click within three seconds restarts the
            // wait instead of starting a parallel timer.
            StopAllCoroutines();
            StartCoroutine(WaitingCloseSendInvitationPanel());
        }

        private System.Collections.IEnumerator WaitingCloseSendInvitationPanel()
        {
            yield return new WaitForSeconds(3f);
            HideSendInvitationPanel();
        }

        private async void HideSendInvitationPanel()
        {
            
        }

        /// <summary>
        /// Marked as a binding so the view can follow additions and clears; it is created once and
        /// never reassigned.
        /// </summary>
        [Binding]
        public ObservableList<OnlineFriendItemViewModel> OnlineFriendItems { get; } = new ObservableList<OnlineFriendItemViewModel>();
    }
}
