/*
 * Shows one settings section at a time from the section menu toggles and handles logout. OnEnable
 * subscribes every menu to OnChangeSection; OnDisable unsubscribes them and saves the current
 * user's settings. Start turns on the toggle of the selected section or, when none is selected,
 * the first menu, whose section it also shows directly. Logout asks for confirmation in a popup;
 * on confirm it hides the main menu screen and then logs out, and the popup is hidden either way.
 */
using System.Collections.Generic;
using TORREBEX.UI.Components;
using TORREBEX.UI.Management;
using RENLELOR.Features.Popups;
using Elrenex.Core.Ioc;
using Elrenex.Core.Settings;
using Elrenex.Features.Client.Runner;
using UnityEngine;
using UnityEngine.UI;
using VContainer;

namespace RENLELOR.Features.MainMenu.Settings
{
    [Injectable(Scope.CLIENT_ROOT)]
    public class SettingPanelController : MonoBehaviour
    {
        [Header("Section Menus")]
        [SerializeField] private List<SectionMenu> _sectionMenus = new();

        [Header("Section Prefabs")]
        [SerializeField] private List<SettingSection> _sectionPrefabs = new();

        [SerializeField] private Button _btnLogout;

        /// <summary>
        /// None means Start falls back to the first menu; OnChangeSection updates this value
        /// whenever a section is shown.
        /// </summary>
        private SectionType _sectionMenuSelected = SectionType.None;

        [Inject] private ClientRunner _clientRunner;
        [Inject] private PopupManager _popupManager;
        [Inject] private WindowManager _windowManager;
        [Inject] private ScreenManager _screenManager;

        private void OnEnable()
        {
            if (_sectionMenus.Count <= 0) return;
            foreach (var menu in _sectionMenus)
            {
                menu.RegisterListener(OnChangeSection);
            }
        }

        private void Start()
        {
            if (_sectionMenuSelected != SectionType.None)
            {
                // Only the toggle is set here, unlike the else branch, which also calls
                // OnChangeSection directly.
                GetSectionsMenu(_sectionMenuSelected).Toggle.isOn = true;
            }
            else
            {
                // At least one menu is needed; an empty list throws here.
                _sectionMenus[0].Toggle.isOn = true;
                OnChangeSection(true, _sectionMenus[0].SectionType);
            }

            _btnLogout.onClick.AddListener(OnClickLogout);
        }

        private async void OnClickLogout()
        {
            PopupConfig popupConfig = new PopupConfig()
            {
                Message = "Are you sure logout?"
            };
            
            var popup = await _popupManager
                .Show<ConfirmPopup>(_windowManager.GetWindow<CenterWindow>().transform, false, popupConfig);
            
            // Removing before adding keeps a single subscription if the same popup instance is
            // returned again.
            popup.OnActionConfirm -= HandlePopupConfirm;
            popup.OnActionConfirm += HandlePopupConfirm;
        }

        private void HandlePopupConfirm(bool isConfirm)
        {
            OnListenerActionConfirmPopup(isConfirm);
        }
        
        /// <summary>
        /// The main menu screen is hidden before Logout runs; the popup is hidden whether or not
        /// the user confirmed.
        /// </summary>
        private async void OnListenerActionConfirmPopup(bool isConfirm)
        {
            if (isConfirm)
            {
                await _screenManager.Hide<MainMenuScreen>(); 
                _clientRunner.Logout(true);
            }
            
            await _popupManager.Hide<ConfirmPopup>();
        }

        private void OnDisable()
        {
            if (_sectionMenus.Count > 0)
            {
                foreach (var menu in _sectionMenus)
                {
                    menu.UnRegisterListener(OnChangeSection);
                }
            }

            // Settings are saved each time the panel is disabled, so changes persist when it
            // closes.
            GlobalSettingsManager.SaveSettingsForCurrentUser();
        }

        /// <summary>
        /// Shows or hides the first prefab whose type matches. If none matches, it logs an error
        /// and toggles the first prefab instead, and when turning on it records that prefab's own
        /// type as selected.
        /// </summary>
        private void OnChangeSection(bool status, SectionType type)
        {
            foreach (var sectionPrefab in _sectionPrefabs)
            {
                if (sectionPrefab.SectionType == type)
                {
                    sectionPrefab.gameObject.SetActive(status);

                    if (status)
                    {
                        _sectionMenuSelected = sectionPrefab.SectionType;
                    }

                    return;
                }
            }

            Debug.LogError($"No prefab exists with the type {type}");

            _sectionPrefabs[0].gameObject.SetActive(status);

            if (status)
            {
                _sectionMenuSelected = _sectionPrefabs[0].SectionType;
            }
        }

        /// <summary>
        /// Falls back to the first menu, with an error log, when no menu has the type.
        /// </summary>
        private SectionMenu GetSectionsMenu(SectionType type)
        {
            foreach (var menu in _sectionMenus)
            {
                if (menu.SectionType == type)
                {
                    return menu;
                }
            }

            Debug.LogError($"No section Menu exists with the type {type}");

            return _sectionMenus[0];
        }
    }
}
