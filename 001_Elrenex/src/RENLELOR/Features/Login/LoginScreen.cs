/*
 * Login screen that opens LoginWindow on Start, hides SelectAvatarDefaultScreen each time it is
 * enabled and logs any data it receives.
 */
using TORREBEX.UI.Components;
using RENLELOR.Features.Login.Avatar;
using Elrenex.Core.Ioc;
using Elrenex.Core.Log;
using UnityEngine;
using Screen = TORREBEX.UI.Components.Screen;

namespace RENLELOR.Features.Login
{
    [Injectable(Scope.CLIENT_ROOT)]
    public class LoginScreen: Screen
    {
        protected override void OnDataReceived(object data)
        {
            base.OnDataReceived(data);
            LogHelper.Log($"data LoginScreen Received = {data}");
        }

        private async void Start()
        {
            await _windowManager.Show<LoginWindow>(false, null, this);
        }

        private async void OnEnable()
        {
            await _screenManager.Hide<SelectAvatarDefaultScreen>();
        }
        /// <summary>
        /// Editor context-menu helpers for hiding and showing LoginWindow by hand; the show call
        /// uses the same arguments as Start.
        /// </summary>
        [ContextMenu("TestHideLoginWindow")]
        public async void TestHideLoginWindow()
        {
            await _windowManager.Hide<LoginWindow>();
        }
        [ContextMenu("TestShowLoginWindow")]
        private async void TestShowLoginWindow()
        {
            await _windowManager.Show<LoginWindow>(false, null, this);
        }
    }
}
