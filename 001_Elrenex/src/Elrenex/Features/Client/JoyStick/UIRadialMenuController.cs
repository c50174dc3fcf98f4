/*
 * Drives an in-game radial joystick menu built from a config asset. The first Setup call indexes
 * the configured menus by type and instantiates the radial menu prefab under this object; every
 * Setup call then selects a menu and rebuilds its buttons. Each press comes back through
 * OnclickButton and is routed first by the current menu type to a per-menu handler, then by button
 * id to an action. Home actions switch the menu type and rebuild the buttons. The other actions
 * send emojis or expression animations over the network, toggle mirror flags, open the main menu
 * panel, or close the menu through the callbacks given to Setup.
 */
using System;
using System.Collections.Generic;
using Elrenex.Core.Ioc;
using Elrenex.Core.Log;
using Elrenex.Features.Client.Managers;
using Elrenex.Features.Server.Sync;
using Elrenex.Shared.DataStorage;
using Elrenex.Shared.VContainer;
using UnityEngine;
using UnityEngine.Serialization;
using VContainer;

namespace Elrenex.Features.Client.JoyStick
{
    [Injectable(Scope.CLIENT_ROOT)]
    public class UIRadialMenuController : MonoBehaviour
    {
        [Header("CONFIG DATA")]
        [SerializeField] private UIJoystickConfig _uiJoystickConfig;

        [Header("PREFABS")]
        [SerializeField] private GameObject _joystickPrefabs;

        /// <summary>
        /// Menu data keyed by menu type, filled once from the config asset. The entries are shared
        /// objects, so button-count changes made through them persist for later visits to that
        /// menu.
        /// </summary>
        private Dictionary<JoystickMenuType, UIJoystickData> _joystickDict = new Dictionary<JoystickMenuType, UIJoystickData>();
        private JoystickMenuType _currentJoystickMenuType = JoystickMenuType.None;
        private UltimateRadialMenu _ultimateRadialMenu;
        /// <summary>
        /// Routes a press to a per-menu handler by the menu type that is current when the press
        /// arrives. Every SetCurrentJoystickMenu call builds it again.
        /// </summary>
        private Dictionary<JoystickMenuType, Action<int, string>> _functionUIJoystickMainMenu;
        /// <summary>
        /// Button-id tables for the home, tools and options menus. The ids are the buttonId values
        /// carried by the registered buttons, and an id with no entry is ignored.
        /// </summary>
        private Dictionary<int, Action<string>> _functionUIHomeMenu;
        private Dictionary<int, Action<string>> _functionUIToolsMenu;
        private Dictionary<int, Action<string>> _functionUIOptionsMenu;
        private Action<JoystickMenuType> onGetCurrentJoystickMenuType;
        private Action onDissable;
        private InputDevicesButtonManager _inputDevicesButtonManager;

        private bool _isInit = false;

        [Inject] private ClientDataStorage _clientDataStorage;
        /// <summary>
        /// Mirror flags flipped by the options menu. Each toggle resets the other flag to true, so
        /// starting from both true they are never both false at once.
        /// </summary>
        private bool _statusMirror = true;
        private bool _statusFaceMirror = true;
        public string key;

        /// <summary>
        /// Must run before any other member touches the menu, because _ultimateRadialMenu is null
        /// until the first call. Only that first call loads the config and instantiates the prefab;
        /// later calls reuse both, switch the menu, and replace the callbacks and the manager.
        /// </summary>
        public void Setup(JoystickMenuType joystickMenuType, Action<JoystickMenuType> callbackGetCurrentJoystickMenuType, Action DissableJoystickMenu, InputDevicesButtonManager inputDevicesButtonManager)
        {
            if (_ultimateRadialMenu == null)
            {
                LoadConfigDataJoystickMenu();
                
                // The prefab's root object must carry an UltimateRadialMenu component, or
                // GetComponent returns null and the rebuild that follows cannot register buttons.
                _ultimateRadialMenu = Instantiate(_joystickPrefabs, transform).GetComponent<UltimateRadialMenu>();
            }
            SetCurrentJoystickMenu(joystickMenuType);
            onGetCurrentJoystickMenuType = callbackGetCurrentJoystickMenuType;
            onDissable = DissableJoystickMenu;
            _inputDevicesButtonManager = inputDevicesButtonManager;
        }

        /// <summary>
        /// Reports the menu type that is current when the object is disabled to the callback given
        /// in Setup. Nothing is reported before Setup has run.
        /// </summary>
        private void OnDisable()
        {
            onGetCurrentJoystickMenuType?.Invoke(_currentJoystickMenuType);
        }

        /// <summary>
        /// Dictionary.Add throws if two config entries share a menu type, so each type may appear
        /// only once in uiJoystickDatas.
        /// </summary>
        void LoadConfigDataJoystickMenu()
        {
            foreach (var joystickData in _uiJoystickConfig.uiJoystickDatas)
            {
                _joystickDict.Add(joystickData.joystickMenuType, joystickData);
            }
        }

        /// <summary>
        /// The buttons are rebuilt for the new type first. DisableButtons runs last because it
        /// indexes into the freshly registered button list.
        /// </summary>
        private void SetCurrentJoystickMenu(JoystickMenuType joystickMenuType)
        {
            _currentJoystickMenuType = joystickMenuType;
            RegisterDummyRadialMenuButtons(_ultimateRadialMenu);
            RegisterFuntionsUIJoystick();
            DisableButtons();
        }

        private void SelectPrefabInProject()
        {
    
        }

        private void RegisterFuntionsUIJoystick()
        {
            _functionUIJoystickMainMenu = new Dictionary<JoystickMenuType, Action<int, string>>()
            {
                {JoystickMenuType.HOME, FunctionsHomeMenu},
                {JoystickMenuType.TOOLS, FunctionsToolsMenu},
                {JoystickMenuType.OPTIONS, FunctionsOptionsMenu},
                {JoystickMenuType.EXPRESSIONS, FunctionsExpressionsMenu},
                {JoystickMenuType.EMOJIS, FunctionsEmojisMenu}
            };

            _functionUIHomeMenu = new Dictionary<int, Action<string>>
            {
                {1, OnClickEmojis},
                {2, OnClickTools},
                {3, OnClickOptions},
                {4, OnClickExpressions}
            };

            _functionUIToolsMenu = new Dictionary<int, Action<string>>
            {
                {1, OnClickCameraFormMenuTools},
                {2, OnClickBackFormMenuTools},
                {3, OnClickSearchMenuTools}
            };
            
            _functionUIOptionsMenu = new Dictionary<int, Action<string>>
            {
                { 1, OnClickOSCFormMenuOptions },
                { 2, OnClickFaceMirrorFormMenuOptions },
                { 3, OnClickMirrorFormMenuOptions },
                { 4, OnClickCloseMenuFormMenuOptions },
                { 5, OnClickBackFormMenuOptions },
                { 6, OnClickDirectChatFormMenuOptions },
                { 7, OnClickNamePlatesFormMenuOptions },
                { 8, OnClickAvatarFormMenuOptions },
                { 9, OnClickMicOffFormMenuOptions },
            };
        }

        /// <summary>
        /// Shows one more configured button on the current menu, capped at the number of configured
        /// entries. With 6 entries and numberButton at 6 nothing happens; at 5 it becomes 6 and the
        /// menu is rebuilt.
        /// </summary>
        public void IncreaseRadialButtonCount()
        {
            if (GetUIJoystrickDataByKey(_currentJoystickMenuType).numberButton >= GetUIJoystrickDataByKey(_currentJoystickMenuType).buttonInforDatas.Count)
                return;
            GetUIJoystrickDataByKey(_currentJoystickMenuType).numberButton++;
            RegisterDummyRadialMenuButtons(_ultimateRadialMenu);
        }

        /// <summary>
        /// Keeps at least 2 buttons visible. At 2 the call returns; at 3 it drops to 2 and the menu
        /// is rebuilt.
        /// </summary>
        public void DecreaseRadialButtonCount()
        {
            if (GetUIJoystrickDataByKey(_currentJoystickMenuType).numberButton <= 2)
                return;
            GetUIJoystrickDataByKey(_currentJoystickMenuType).numberButton--;
            RegisterDummyRadialMenuButtons(_ultimateRadialMenu);
        }

        /// <summary>
        /// Replaces all buttons with the first numberButton entries of the current menu's data, in
        /// order, using the loop index as each button's slot. A menu type absent from the config
        /// gives null data here. IncreaseRadialButtonCount keeps numberButton within the entry
        /// count so the indexing stays in range.
        /// </summary>
        private void RegisterDummyRadialMenuButtons(UltimateRadialMenu radialMenu)
        {
            radialMenu.ClearMenu();
            UIJoystickData data = GetUIJoystrickDataByKey(_currentJoystickMenuType);

            for (var i = 0; i < data.numberButton; i++)
            {
                radialMenu.RegisterButton(OnclickButton, new UltimateRadialButtonInfo()
                {
                    name = data.buttonInforDatas[i].name, key = data.buttonInforDatas[i].key, id = data.buttonInforDatas[i].buttonId,
                    icon = data.buttonInforDatas[i].icon
                }, i);
                // Tags the menu with its type, which only happens when at least one button is
                // registered.
                radialMenu.JoystickMenuType = data.joystickMenuType;
            }

            radialMenu.Enable();
        }

        private void OnclickButton(int buttonId, string key)
        {
            DetectorFuntionButton(_currentJoystickMenuType, buttonId, key);
        }

        /// <summary>
        /// Menu types with no handler entry, such as None, are ignored without any message.
        /// </summary>
        public void DetectorFuntionButton(JoystickMenuType joystickMenuType, int buttonId, string key)
        {
            if (_functionUIJoystickMainMenu.TryGetValue(joystickMenuType, out Action<int, string> function))
            {
                if (function != null)
                {
                    function.Invoke(buttonId, key);
                }
            }
        }

        /// <summary>
        /// Returns null instead of throwing when the type was not loaded from the config.
        /// </summary>
        private UIJoystickData GetUIJoystrickDataByKey(JoystickMenuType joystickMenuType)
        {
            _joystickDict.TryGetValue(joystickMenuType, out var data);
            return data;
        }

        /// <summary>
        /// The home actions only change _currentJoystickMenuType, so the rebuild that follows shows
        /// the chosen submenu; for example, id 2 switches to TOOLS and registers the tools buttons.
        /// DisableButtons then runs for the new type, even when the id matched nothing.
        /// </summary>
        private void FunctionsHomeMenu(int buttonId, string key)
        {
            if (_functionUIHomeMenu.TryGetValue(buttonId, out var function))
            {
                function?.Invoke(key);
                RegisterDummyRadialMenuButtons(_ultimateRadialMenu);
            }

            DisableButtons();
        }

        /// <summary>
        /// Acts only on the TOOLS and OPTIONS menus and touches fixed slots: slot 0 for tools, and
        /// slots 0, 5 and 6 for options. Those menus therefore need at least 1 and 7 registered
        /// buttons respectively, or the indexing goes out of range.
        /// </summary>
        private void DisableButtons()
        {
            if (_currentJoystickMenuType == JoystickMenuType.TOOLS)
            {
                _ultimateRadialMenu.UltimateRadialButtonList[0].buttonDisabled = false;
                _ultimateRadialMenu.UltimateRadialButtonList[0].OnDisable();
            }

            if (_currentJoystickMenuType == JoystickMenuType.OPTIONS)
            {
                _ultimateRadialMenu.UltimateRadialButtonList[0].buttonDisabled = false;
                _ultimateRadialMenu.UltimateRadialButtonList[0].OnDisable();
                _ultimateRadialMenu.UltimateRadialButtonList[5].buttonDisabled = false;
                _ultimateRadialMenu.UltimateRadialButtonList[5].OnDisable();
                _ultimateRadialMenu.UltimateRadialButtonList[6].buttonDisabled = false;
                _ultimateRadialMenu.UltimateRadialButtonList[6].OnDisable();
            }
        }

        private void OnClickExpressions(string key)
        {
            _currentJoystickMenuType = JoystickMenuType.EXPRESSIONS;
        }

        private void OnClickOptions(string key)
        {
            _currentJoystickMenuType = JoystickMenuType.OPTIONS;
        }

        private void OnClickTools(string key)
        {
            _currentJoystickMenuType = JoystickMenuType.TOOLS;
        }

        private void OnClickEmojis(string key)
        {
            _currentJoystickMenuType = JoystickMenuType.EMOJIS;
        }

        /// <summary>
        /// Inspector context-menu hook that sends the public key field as an emoji along the same
        /// path as button id 8. Any id other than 5 takes that path.
        /// </summary>
        [ContextMenu("Test Functions Emojis Menu")]
        public void TestFunctionsEmojisMenu()
        {
            FunctionsEmojisMenu(8, key);
        }

        /// <summary>
        /// Id 5 returns to the home menu and keeps the menu open. Every other id sends key as an
        /// emoji through the EmojiController of the PlayerRemoteController manager, then closes the
        /// menu through the Setup callback.
        /// </summary>
        private void FunctionsEmojisMenu(int buttonId, string key)
        {
            if (buttonId == 5)
            {
                _currentJoystickMenuType = JoystickMenuType.HOME;
                RegisterDummyRadialMenuButtons(_ultimateRadialMenu);
                return;
            }
            
            LogHelper.Log("FunctionsEmojisMenu: " + key);
            InGameLifeTimeScope.Instance.InGamePresenter.GetManager<PlayerRemoteController>().EmojiController.RPC_SendEmoji(key);
            onDissable?.Invoke();
        }

        /// <summary>
        /// Tools actions do not rebuild the buttons here; only the back action rebuilds, inside its
        /// own handler.
        /// </summary>
        private void FunctionsToolsMenu(int buttonId, string key)
        {
            if (_functionUIToolsMenu.TryGetValue(buttonId, out var function))
            {
                function?.Invoke(key);
            }
        }

        private void OnClickSearchMenuTools(string key)
        {
            LogHelper.Log("OnClickSearchMenuTools");
            _inputDevicesButtonManager.OnEnableMainMenuPanel();

            onDissable?.Invoke();
        }

        private void OnClickCameraFormMenuTools(string key)
        {
            LogHelper.Log("OnClickCameraFormMenuTools");
            onDissable?.Invoke();
        }

        private void OnClickBackFormMenuTools(string key)
        {
            _currentJoystickMenuType = JoystickMenuType.HOME;
            RegisterDummyRadialMenuButtons(_ultimateRadialMenu);
        }

        private void FunctionsOptionsMenu(int buttonId, string key)
        {
            if (_functionUIOptionsMenu.TryGetValue(buttonId, out var function))
            {
                function?.Invoke(key);
            }
        }
        
        private void OnClickDirectChatFormMenuOptions(string key)
        {
            LogHelper.Log("OnClickChatboxFormMenuOptions");
        }

        private void OnClickNamePlatesFormMenuOptions(string key)
        {
            LogHelper.Log("OnClickNamePlatesFormMenuOptions");
        }

        private void OnClickAvatarFormMenuOptions(string key)
        {
            LogHelper.Log("OnClickAvatarFormMenuOptions");
            _inputDevicesButtonManager.OnEnableMainMenuPanel();
            onDissable?.Invoke();
        }

        private void OnClickMicOffFormMenuOptions(string key)
        {
            LogHelper.Log("OnClickMicFormMenuOptions");
        }

        private void OnClickOSCFormMenuOptions(string key)
        {
            LogHelper.Log("OnClickOSCFormMenuOptions");
        }

        private void OnClickFaceMirrorFormMenuOptions(string key)
        {
            LogHelper.Log("[Mirror] OnClick Face Mirror");
            _statusMirror = true;
            _statusFaceMirror = !_statusFaceMirror;
            onDissable?.Invoke();
        }

        private void OnClickMirrorFormMenuOptions(string key)
        {
            LogHelper.Log("[Mirror] OnClick Mirror");
            _statusFaceMirror = true;
            _statusMirror = !_statusMirror;
            onDissable?.Invoke();
        }

        /// <summary>
        /// Resets the type to HOME without rebuilding the buttons, so a later OnDisable reports
        /// HOME, and hides the panel through the manager from Setup.
        /// </summary>
        private void OnClickCloseMenuFormMenuOptions(string key)
        {
            LogHelper.Log("OnClickCloseMenuFormMenuOptions");
            _currentJoystickMenuType = JoystickMenuType.HOME;
            _inputDevicesButtonManager.EnableJoystickMenuPanel(false);
        }

        private void OnClickBackFormMenuOptions(string key)
        {
            _currentJoystickMenuType = JoystickMenuType.HOME;
            RegisterDummyRadialMenuButtons(_ultimateRadialMenu);
        }


        /// <summary>
        /// Uses the same id-5 back rule as the emoji menu. Other ids play key as an animation on
        /// the local player's NetworkPlayerAnimationController through its RPC. Only the controller
        /// is null-checked, so LocalNetPlayer and its Visual must already be set, and the menu
        /// closes even when the controller is missing.
        /// </summary>
        private void FunctionsExpressionsMenu(int buttonId, string key)
        {
            if (buttonId == 5)
            {
                _currentJoystickMenuType = JoystickMenuType.HOME;
                RegisterDummyRadialMenuButtons(_ultimateRadialMenu);
                return;
            }
            LogHelper.Log("FunctionsEmojisMenu: " + key);
            
            var localPlayerController = _clientDataStorage.LocalNetPlayer;
            NetworkPlayerAnimationController netPlayerAnimationController = localPlayerController.Visual.networkPlayerAnimationController;
            
            if (netPlayerAnimationController != null)
            {
                netPlayerAnimationController.RPC_ShowEmojiAnimation(key);
            }
            onDissable?.Invoke();
        }
    }
}
