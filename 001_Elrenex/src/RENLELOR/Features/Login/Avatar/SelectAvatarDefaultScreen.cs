/*
 * Shows a list of default avatars to pick from, hides the login and keyboard screens when it
 * appears, and goes back to login from its back button. Start parses an inline JSON array into
 * avatarList and turns up to 15 entries into bound view models in LstAvatarSelect. Clicking an
 * item shows a loading overlay, starts a loading animation after half a second and shows the
 * avatar's name. The overlay is hidden again when _avatarModelPreview reports a finished model
 * load, and the handler for that is attached and detached along with enabling and disabling.
 */
using System.Collections;
using System.Collections.Generic;
using LottiePlugin.UI;
using Newtonsoft.Json;
using TORREBEX.UI.Components;
using Elrenex._App.Features.CLIENT.TORREBEX_KEYBOARD.Scripts;
using Elrenex.Core.Foundation;
using Elrenex.Core.Ioc;
using Elrenex.Core.Log;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityWeld.Binding;
using Screen = TORREBEX.UI.Components.Screen;

namespace RENLELOR.Features.Login.Avatar
{
    /// <summary>
    /// [Binding] exposes the class and LstAvatarSelect to UnityWeld view bindings.
    /// </summary>
    [Binding]
    [Injectable(Scope.CLIENT_ROOT)]
    public class SelectAvatarDefaultScreen : Screen
    {
        /// <summary>
        /// Filled with the clicked item's AvatarName.
        /// </summary>
        [SerializeField] private TextMeshProUGUI _txtAvatarName;
        [SerializeField] private Button _btnBack;
        [SerializeField] private RawImage _avatarPreview;
        [SerializeField] private AnimatedImage _animatedLoading;
        [SerializeField] private GameObject _objLoading;
        /// <summary>
        /// Start replaces whatever is set in the Inspector with the parsed JSON list.
        /// </summary>
        [SerializeField] private List<AvatarData> avatarList = new List<AvatarData>();
        /// <summary>
        /// Items are appended, so the bound order follows avatarList.
        /// </summary>
        [Binding] public ObservableList<SelectAvatarDefaultItemViewModel> LstAvatarSelect { get; } = new();

        private SelectAvatarDefaultItem _currentlySelectedItem;

        /// <summary>
        /// False until Start has run; OnEnable reads it to avoid attaching the load handler twice.
        /// </summary>
        private bool _started;

        /// <summary>
        /// The render texture is taken from _avatarModelPreview here in Start. The load-complete
        /// handler is attached here first, detached in OnDisable and attached again in OnEnable
        /// after a re-enable.
        /// </summary>
        private void Start()
        {
            _started = true;
            // Shows the preview's render texture in the RawImage so the avatar model appears in
            // the UI.
            _avatarPreview.texture = _avatarModelPreview.GetRenderTextureAvatarPreview();
            //add event data fake
            TestGetAvatarDataFake();
            // Start runs only once, so the back-button listener is added a single time.
            _btnBack.onClick.AddListener(OnClickBackToLoginPanel);

            _avatarModelPreview.OnActionLoadRpmModelCompleted += OnReceiverLoadRpmModelComplete;
        }

        private void OnReceiverLoadRpmModelComplete()
        {
            // This only hides the overlay. A load that finishes while the screen is disabled is
            // not seen, because the handler is detached then.
            _objLoading.SetActive(false);
        }

        private void OnEnable()
        {
            // Both hides are async void calls made on every enable; OnEnable returns before they
            // complete.
            HideLoginScreen();
            HideKeyboardScreen();
            // On the first enable, OnEnable runs before Start and Start attaches the handler
            // itself. Without this check the handler would be attached twice, and OnDisable would
            // remove only one copy.
            if (_started)
            {
                _avatarModelPreview.OnActionLoadRpmModelCompleted += OnReceiverLoadRpmModelComplete;
            }
        }

        private void OnClickBackToLoginPanel()
        {
            ShowLoginPanel();
        }

        private async void ShowLoginPanel()
        {
            // Awaited inside an async void method, so the button click returns before the login
            // screen has finished showing.
            await _screenManager.Show<LoginScreen>(false);
        }

        private async void HideLoginScreen()
        {
             await _screenManager.Hide<LoginScreen>();
        }

        private async void HideKeyboardScreen()
        {
            await _screenManager.Hide<KeyboardScreen>();
        }

        private void SetupAvatarDefaultSelect()
        {
            // Clearing first lets this run again without duplicating items.
            LstAvatarSelect.Clear();
            // Caps the list at 15 items. The inline JSON has 21 entries, so only the first 15 in
            // array order become items.
            for (int i = 0; i < avatarList.Count && i < 15; i++)
            {
                SelectAvatarDefaultItemViewModel selectAvatarDefaultItemViewModel = new SelectAvatarDefaultItemViewModel(avatarList[i]);
                // Each view model reports its own click back to this screen.
                selectAvatarDefaultItemViewModel.OnClicked += OnReceiverClickedItem;

                LstAvatarSelect.Insert(LstAvatarSelect.Count, selectAvatarDefaultItemViewModel);
            }
        }

        private void OnReceiverClickedItem(SelectAvatarDefaultItemViewModel avatarDefaultItem)
        {
            // The overlay stays up until OnReceiverLoadRpmModelComplete hides it; nothing in this
            // method starts a model load.
            _objLoading.SetActive(true);
            // Each click starts its own delayed Play, so several quick clicks queue several Play
            // calls.
            StartCoroutine(PlayAnimatedLoadingWithDelay(0.5f));
            _txtAvatarName.text = avatarDefaultItem.AvatarName;
        }

        private IEnumerator PlayAnimatedLoadingWithDelay(float delay)
        {
            yield return new WaitForSeconds(delay);
            // Coroutines stop when the GameObject is deactivated, so Play is skipped if the screen
            // goes inactive during the wait.
            _animatedLoading.Play();
        }

        private void OnDisable()
        {
            // Matches the attach in Start or OnEnable, so a disabled screen does not react to load
            // events.
            _avatarModelPreview.OnActionLoadRpmModelCompleted -= OnReceiverLoadRpmModelComplete;
        }

        /// <summary>
        /// Runs from Start: builds avatarList from an inline JSON array and then fills the bound
        /// list from it.
        /// </summary>
        private void TestGetAvatarDataFake()
        {
            string jsonData =
                                @"[
                                  {
                                    ""id"" : 1,
                                    ""avatar_name"" :""Avatar 1"",
                                    ""file_url"": ""https://models.readyplayer.me/667cd95d0f0bc383f8df1d65.glb"",
                                    ""thumbnail_url"": ""https://api.readyplayer.me/v1/avatars/667cd95d0f0bc383f8df1d65.png""
                                  },
                                  {
                                    ""id"" : 2,
                                    ""avatar_name"" :""Avatar 2"",
                                    ""file_url"": ""https://models.readyplayer.me/667cd9caf636bee47d5cbc7a.glb"",
                                    ""thumbnail_url"": ""https://api.readyplayer.me/v1/avatars/667cd9caf636bee47d5cbc7a.png""
                                  },
                                  {
                                    ""id"" : 3,
                                    ""avatar_name"" :""Avatar 3"",
                                    ""file_url"": ""https://models.readyplayer.me/667ce46c0f0bc383f8df4b79.glb"",
                                    ""thumbnail_url"": ""https://api.readyplayer.me/v1/avatars/667ce46c0f0bc383f8df4b79.png""
                                  },
                                  {
                                    ""id"" : 4,
                                    ""avatar_name"" :""Avatar 4"",
                                    ""file_url"": ""https://models.readyplayer.me/667cd351decc99af8e8fe13f.glb"",
                                    ""thumbnail_url"": ""https://api.readyplayer.me/v1/avatars/667bd9afa357b441c201d9f4.png""
                                  },
                                  {
                                    ""id"" : 5,
                                    ""avatar_name"" :""Avatar 5"",
                                    ""file_url"": ""https://models.readyplayer.me/667cdaf686ab8b02fb3652b6.glb"",
                                    ""thumbnail_url"": ""https://api.readyplayer.me/v1/avatars/667cdaf686ab8b02fb3652b6.png""
                                  },
                                  {
                                    ""id"" : 6,
                                    ""avatar_name"" :""Avatar 6"",
                                    ""file_url"": ""https://models.readyplayer.me/667cdc460f0bc383f8df29c5.glb"",
                                    ""thumbnail_url"": ""https://api.readyplayer.me/v1/avatars/667cdc460f0bc383f8df29c5.png""
                                  },
                                  {
                                    ""id"" : 7,
                                    ""avatar_name"" :""Avatar 7"",
                                    ""file_url"": ""https://models.readyplayer.me/667cddf7f636bee47d5cce90.glb"",
                                    ""thumbnail_url"": ""https://api.readyplayer.me/v1/avatars/667cddf7f636bee47d5cce90.png""
                                  },
                                  {
                                    ""id"" : 8,
                                    ""avatar_name"" :""Avatar 8"",
                                    ""file_url"": ""https://models.readyplayer.me/667cde405fbdba96d8bbe654.glb"",
                                    ""thumbnail_url"": ""https://api.readyplayer.me/v1/avatars/667cde405fbdba96d8bbe654.png""
                                  },
                                  {
                                    ""id"" : 9,
                                    ""avatar_name"" :""Avatar 9"",
                                    ""file_url"": ""https://models.readyplayer.me/667ce0f7f636bee47d5cdafb.glb"",
                                    ""thumbnail_url"": ""https://api.readyplayer.me/v1/avatars/667ce0f7f636bee47d5cdafb.png""
                                  },
                                  {
                                    ""id"" : 10,
                                    ""avatar_name"" :""Avatar 10"",
                                    ""file_url"": ""https://models.readyplayer.me/667ce2181b94e9b730f4aebb.glb"",
                                    ""thumbnail_url"": ""https://api.readyplayer.me/v1/avatars/667ce2181b94e9b730f4aebb.png""
                                  },
                                  {
                                    ""id"" : 11,
                                    ""avatar_name"" :""Avatar 11"",
                                    ""file_url"": ""https://models.readyplayer.me/667ce16d5fbdba96d8bbf41f.glb"",
                                    ""thumbnail_url"": ""https://api.readyplayer.me/v1/avatars/667ce16d5fbdba96d8bbf41f.png""
                                  },
                                  {
                                    ""id"" : 12,
                                    ""avatar_name"" :""Avatar 12"",
                                    ""file_url"": ""https://models.readyplayer.me/667ce5615b9b62b38a448271.glb"",
                                    ""thumbnail_url"": ""https://api.readyplayer.me/v1/avatars/667ce5615b9b62b38a448271.png""
                                  },
                                  {
                                    ""id"" : 13,
                                    ""avatar_name"" :""Avatar 13"",
                                    ""file_url"": ""https://models.readyplayer.me/667bd9afa357b441c201d9f4.glb"",
                                    ""thumbnail_url"": ""https://api.readyplayer.me/v1/avatars/667bd9afa357b441c201d9f4.png""
                                  },
                                  {
                                    ""id"" : 14,
                                    ""avatar_name"" :""Avatar 14"",
                                    ""file_url"": ""https://models.readyplayer.me/667bd858ab338d43c830652a.glb"",
                                    ""thumbnail_url"": ""https://api.readyplayer.me/v1/avatars/667bd858ab338d43c830652a.png""
                                  },
                                  {
                                    ""id"" : 15,
                                    ""avatar_name"" :""Avatar 15"",
                                    ""file_url"": ""https://models.readyplayer.me/66822c65cf0c40608a06d308.glb"",
                                    ""thumbnail_url"": ""https://api.readyplayer.me/v1/avatars/66822c65cf0c40608a06d308.png""
                                  },
                                  {
                                    ""id"" : 16,
                                    ""avatar_name"" :""Avatar 16"",
                                    ""file_url"": ""https://models.readyplayer.me/66822c65cf0c40608a06d308.glb"",
                                    ""thumbnail_url"": ""https://api.readyplayer.me/v1/avatars/66822c65cf0c40608a06d308.png""
                                  },
                                  {
                                    ""id"" : 17,
                                    ""avatar_name"" :""Avatar 17"",
                                    ""file_url"": ""https://models.readyplayer.me/667ce2ae86ab8b02fb3675ac.glb"",
                                    ""thumbnail_url"": ""https://api.readyplayer.me/v1/avatars/667ce2ae86ab8b02fb3675ac.png""
                                  },
                                  {
                                    ""id"" : 18,
                                    ""avatar_name"" :""Avatar 18"",
                                    ""file_url"": ""https://models.readyplayer.me/6682340986ab8b02fb4b9f9d.glb"",
                                    ""thumbnail_url"": ""https://api.readyplayer.me/v1/avatars/6682340986ab8b02fb4b9f9d.png""
                                  },
                                  {
                                    ""id"" : 19,
                                    ""avatar_name"" :""Avatar 19"",
                                    ""file_url"": ""https://models.readyplayer.me/6682340986ab8b02fb4b9f9d.glb"",
                                    ""thumbnail_url"": ""https://api.readyplayer.me/v1/avatars/6682340986ab8b02fb4b9f9d.png""
                                  },
                                  {
                                    ""id"" : 20,
                                    ""avatar_name"" :""Avatar 20"",
                                    ""file_url"": ""https://models.readyplayer.me/66821d285fbdba96d8d0dce0.glb"",
                                    ""thumbnail_url"": ""https://api.readyplayer.me/v1/avatars/66821d285fbdba96d8d0dce0.png""
                                  },
                                  {
                                    ""id"" : 21,
                                    ""avatar_name"" :""Avatar 21"",
                                    ""file_url"": ""https://models.readyplayer.me/667cdaf686ab8b02fb3652b6.glb"",
                                    ""thumbnail_url"": ""https://api.readyplayer.me/v1/avatars/667cdaf686ab8b02fb3652b6.png""
                                  }
                                ]";
            // JsonUtility cannot parse a top-level JSON array, so the array is wrapped in an
            // object whose key matches AvatarDataWrapper.avatars.
            string wrappedJson = "{\"avatars\":" + jsonData + "}";
            // JsonUtility fills only the AvatarData fields whose serialized names match the JSON
            // keys, and leaves the others at their default values.
            AvatarDataWrapper wrapper = JsonUtility.FromJson<AvatarDataWrapper>(wrappedJson);
            // Replaces any Inspector-assigned list with the parsed entries, in array order.
            avatarList = new List<AvatarData>(wrapper.avatars);
            // This must come after the parse, because SetupAvatarDefaultSelect reads avatarList.
            SetupAvatarDefaultSelect();
        }
    }

    /// <summary>
    /// [Serializable] and the public field let JsonUtility fill this holder, and the field name
    /// must stay avatars to match the wrapper key built in TestGetAvatarDataFake.
    /// </summary>
    [System.Serializable]
    public class AvatarDataWrapper
    {
        public AvatarData[] avatars;
    }
}
