/*
 * Wraps the popup and screen managers for the notification flows. It shows error alerts in the
 * center window, and a confirm dialog that, when accepted, runs a given action, hides the main
 * menu and shows the loading screen. ShowMainMenu reverses that screen change. The only state kept
 * is the handler of the latest confirm popup.
 */
using System;
using System.Threading.Tasks;
using TORREBEX.UI;
using TORREBEX.UI.Components;
using TORREBEX.UI.Management;
using Elrenex.Core.Ioc;
using RENLELOR.Features.Loading;
using RENLELOR.Features.Popups;
using UnityEngine;
using VContainer;

namespace RENLELOR.Features.MainMenu.Notifications
{
    [Injectable(Scope.CLIENT_ROOT)]
    public class PopupHelper : MonoBehaviour
    {
        [Inject] private PopupManager _popupManager;
        [Inject] private WindowManager _windowManager;
        [Inject] private ScreenManager _screenManager;
        
        /// <summary>
        /// Overwritten by each ShowConfirmAsync. The handler removes itself from the popup through
        /// this field, so it runs once per shown popup.
        /// </summary>
        private Action<bool> _currentConfirmHandler;
        
        public void Cleanup()
        {
        }

        public async Task ShowErrorAsync(string title, string message)
        {
            try
            {
                var _popupConfig = new AlertDialogConfig
                {
                    Type = AlertType.Error,
                    Title = title,
                    Message = message
                };
                
                await _popupManager.Show<AlertDialogPopup>(_windowManager.GetWindow<CenterWindow>().transform, false, _popupConfig);
            }
            catch (Exception ex)
            {
                // Failures are logged and not rethrown, so callers that show errors from inside
                // catch blocks do not throw again.
                Debug.LogError("Failed to show error popup.");
            }
        }

        public async Task ShowConfirmAsync(string message, Action confirmAction = null)
        {
            var _configPopup = new PopupConfig()
            {
                Message = message
            };
            var _popup = await _popupManager.Show<ConfirmPopup>(_windowManager.GetWindow<CenterWindow>().transform,false, _configPopup);
            var _popupConfirm = _popup; 
            try
            {
                // On confirm, confirmAction runs before the popup is hidden. Because it is a plain
                // Action, an async void target is not awaited and runs alongside the screen
                // change. Cancel only hides the popup.
                _currentConfirmHandler = async (isComfirm) =>
                {
                    if (_popupConfirm != null)
                    {
                        _popupConfirm.OnActionConfirm -= _currentConfirmHandler;
                    }
                    if(isComfirm)   
                        confirmAction?.Invoke();
                    
                    await _popupManager.Hide<ConfirmPopup>();
                    
                    if (isComfirm)
                    {
                        await _screenManager.Hide<MainMenuScreen>();
                        ShowLoadingScreen();
                        
                    }
                };
            }
            catch (Exception)
            {
                
            }

            // The handler is attached only after it is built, so it catches the first confirm or
            // cancel.
            _popupConfirm.OnActionConfirm += _currentConfirmHandler;
        }

        /// <summary>
        /// Async void and not awaited by the confirm handler. Errors are swallowed.
        /// </summary>
        private async void ShowLoadingScreen()
        {
            try
            {
                var _config = new ScreenConfig().GetBuilder()
                    .WithData("Welcome to the Loading!")
                    .WithScale(new Vector3(0.0008f, 0.0008f, 0.0008f))
                    .Build();
                    
                await _screenManager.Show<LoadingScreen>(false, _config);
            }
            catch (Exception ex)
            {
               
            }
        }

        /// <summary>
        /// Order: hide the loading screen, hide any confirm popup, then show the main menu. This
        /// reverses what the confirm handler did when a join fails.
        /// </summary>
        public async void ShowMainMenu()
        {
            try
            {
                await _screenManager.Hide<LoadingScreen>();
                await _popupManager.Hide<ConfirmPopup>();
                await _screenManager.Show<MainMenuScreen>();
            }
            catch (Exception ex)
            {
                
            }
            
        }
    }
}
