/*
 * Login window that opens LoginPanel under its own transform on Start and exposes its background
 * RectTransform so child panels can resize it.
 */
using TORREBEX.UI.Components;
using Elrenex.Core.Ioc;
using UnityEngine;


namespace RENLELOR.Features.Login
{
    
    [Injectable(Scope.CLIENT_ROOT)]
    public class LoginWindow : Window
    {
        [SerializeField] private RectTransform _rectTransformBackGround;

        public RectTransform GetRectTransformBG()
        {
            return _rectTransformBackGround;
        }

        private void Start()
        {
            ShowLoginPanel();
        }

        private async void ShowLoginPanel()
        {
            await _panelManager.Show<LoginPanel>(transform);
        }
    }
}
