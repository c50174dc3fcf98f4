/*
 * Base behaviour for UI elements that tracks a show/hide lifecycle and wires sound and keyboard
 * handling onto the controls beneath it. Initialize marks the element initialized, raises OnInit,
 * then scans child buttons, toggles and TMP input fields, tagging them and attaching click-sound
 * listeners. Show and Hide switch the GameObject's active state and CurrentState and raise OnShow
 * or OnHide. ShowAsync and HideAsync wrap them with a per-transition cancellation token and
 * re-select this object in the EventSystem late in the frame. The listener dictionaries remember
 * each attached delegate so RemoveAllListener can detach exactly those.
 */
using Cysharp.Threading.Tasks;
using TORREBEX.UI.Management;
using Elrenex.Core;
using Elrenex.Core.Ioc;
using Elrenex.Core.ElrenexApiSdk;
using Elrenex.Core.Settings.Sound;
using Elrenex.Features.Client.Runner;
using RENLELOR.Features.Avatar;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityWeld.Binding;
using VContainer;

namespace TORREBEX.UI
{
    [Binding]
    [Injectable(Scope.CLIENT_ROOT)]
    public abstract class UIBase : MonoBehaviour
    {
        /// <summary>
        /// Filled by the container through [Inject]; the listener code null-checks _screenManager
        /// and _renderSoundController, so those two may be left unset.
        /// </summary>
        [Inject] protected WindowManager _windowManager;
        [Inject] protected PopupManager _popupManager;
        [Inject] protected ScreenManager _screenManager;
        [Inject] protected PanelManager _panelManager;
        [Inject] protected ElrenexApi _elrenexApi;
        [Inject] protected ClientRunner _clientRunner;
        [Inject] protected AvatarModelPreviewController _avatarModelPreview;
        [Inject] protected Elrenex._App.Features.CLIENT.Render.RenderSoundController _renderSoundController;
        [Inject] protected Elrenex.Shared.Network.Player.HapticManager _hapticManager;

        /// <summary>
        /// Set to Initialized, Showing, Hiding or Inactive by the methods below; ShowAsync does
        /// nothing while Showing, and HideAsync does nothing while Inactive or Hiding.
        /// </summary>
        public UIState CurrentState { get; protected set; }
        public event Action OnInit;
        public event Action OnShow;
        public event Action OnUpdate;
        public event Action OnHide;
        public event Action OnDestroy;

        /// <summary>
        /// Token source for the transition in progress; BeginTransition cancels and disposes it
        /// before creating the next, so only the latest transition's token stays uncancelled.
        /// </summary>
        private CancellationTokenSource _transitionCts;
        private Task _currentTransitionTask;

        private List<Button> _buttons = new List<Button>();
        private List<Toggle> _toggles = new List<Toggle>();
        private List<TMP_InputField> _inputs = new List<TMP_InputField>();
        /// <summary>
        /// Tag written onto controls by EnsureUiTag; Unity throws when assigning a tag not defined
        /// in the project's tag list, so this name must exist there.
        /// </summary>
        protected string UiTag = "UIHoverable";

        /// <summary>
        /// Each control maps to the exact delegate added to it, because RemoveListener only matches
        /// the same delegate instance and a fresh lambda could not detach it later.
        /// </summary>
        private readonly Dictionary<Button, UnityEngine.Events.UnityAction> _buttonListeners = new Dictionary<Button, UnityEngine.Events.UnityAction>();
        private readonly Dictionary<Toggle, UnityEngine.Events.UnityAction<bool>> _toggleListeners = new Dictionary<Toggle, UnityEngine.Events.UnityAction<bool>>();
        private readonly Dictionary<TMP_InputField, UnityEngine.Events.UnityAction<string>> _inputSelectListeners = new Dictionary<TMP_InputField, UnityEngine.Events.UnityAction<string>>();
        /// <summary>
        /// OnInit is raised before the controls are scanned. Calling again rescans; old listeners
        /// are detached first, so a control gets one set of listeners from this element rather than
        /// two.
        /// </summary>
        public virtual void Initialize()
        {
            CurrentState = UIState.Initialized;
            OnInit?.Invoke();
            SetupUIElements();
        }

        /// <summary>
        /// Only Position, Rotation, Scale and IsVisible are read; the other UIConfig values are not
        /// applied here.
        /// </summary>
        public virtual void ApplyConfig(UIConfig config)
        {
            // All four values are applied as given; IsVisible false deactivates the object.
            transform.localPosition = config.Position;
            transform.localRotation = config.Rotation;
            transform.localScale = config.Scale;
            gameObject.SetActive(config.IsVisible);
        }
        /// <summary>
        /// The object is activated before OnShow fires, so handlers run on an active hierarchy.
        /// </summary>
        public virtual void Show()
        {
            this.gameObject.SetActive(true);
            CurrentState = UIState.Showing;
            OnShow?.Invoke();
        }
        /// <summary>
        /// OnHide fires while the object is still active; Hiding is only observable by those
        /// handlers, since the same call ends in Inactive.
        /// </summary>
        public virtual void Hide()
        {
            CurrentState = UIState.Hiding;
            OnHide?.Invoke();
            this.gameObject.SetActive(false);
            CurrentState = UIState.Inactive;
        }
        /// <summary>
        /// Any exception from Cancel, such as one thrown by a callback registered on the token, is
        /// discarded so the source is still disposed and both fields are cleared.
        /// </summary>
        protected void CancelInFlightTransition()
        {
            try { _transitionCts?.Cancel(); } catch { }
            _transitionCts?.Dispose();
            _transitionCts = null;
            _currentTransitionTask = null;
        }
        /// <summary>
        /// Starting a transition cancels the token of any earlier one; for example, HideAsync
        /// called while ShowAsync is awaiting leaves ShowAsync holding a cancelled token.
        /// </summary>
        protected CancellationToken BeginTransition()
        {
            CancelInFlightTransition();
            _transitionCts = new CancellationTokenSource();
            return _transitionCts.Token;
        }
        public virtual async Task ShowAsync()
        {
            // Repeated calls while already showing return at once without touching the selection.
            if (CurrentState == UIState.Showing) return;

            var token = BeginTransition();

            Show();
            await SetSelected(this.gameObject);

            await Task.Yield();
            if (token.IsCancellationRequested) return;
        }

        /// <summary>
        /// Waits for the LastUpdate phase of the player loop, then clears and sets the selection;
        /// clearing first gives go a fresh selection even when it was already selected. Returns
        /// quietly when no EventSystem exists.
        /// </summary>
        private async UniTask SetSelected(GameObject go)
        {
            await UniTask.Yield(PlayerLoopTiming.LastUpdate);
            if (EventSystem.current == null) return;

            EventSystem.current.SetSelectedGameObject(null);
            EventSystem.current.SetSelectedGameObject(go);
        }

        public virtual async Task HideAsync()
        {
            // Returns when already hidden or being hidden, so OnHide is not raised a second time.
            if (CurrentState is UIState.Inactive or UIState.Hiding) return;

            var token = BeginTransition();

            Hide();

            await SetSelected(this.gameObject);

            _currentTransitionTask = Task.CompletedTask;
            try
            {
                await _currentTransitionTask;
            }
            catch (OperationCanceledException)
            {
            }


            if (token.IsCancellationRequested) return;
        }

        /// <summary>
        /// includeInactive is true, so controls under disabled children are wired too; the search
        /// also reaches controls inside any nested UIBase, which then carry listeners from both
        /// elements.
        /// </summary>
        private void SetupUIElements()
        {
            // Old delegates are detached before the lists are refilled, so a rescan does not leave
            // a second click-sound listener on a control.
            RemoveAllListener();
            _buttons.Clear();
            _toggles.Clear();
            _inputs.Clear();

            var btns = GetComponentsInChildren<Button>(true);
            var tgls = GetComponentsInChildren<Toggle>(true);
            var ins = GetComponentsInChildren<TMP_InputField>(true);

            _buttons.AddRange(btns);
            _toggles.AddRange(tgls);
            _inputs.AddRange(ins);

            foreach (var btn in _buttons)
            {
                EnsureUiTag(btn.gameObject);
                if (!_buttonListeners.ContainsKey(btn))
                {
                    // Plays the click sound, then closes an open on-screen keyboard unless the
                    // clicked button has a StateButton component, so such buttons can be pressed
                    // while the keyboard stays open.
                    UnityEngine.Events.UnityAction act = () =>
                    {
                        PlayClickSound();
                        if (_screenManager != null && _screenManager.HasKeyboardScreen())
                        {
                            if (btn.GetComponent<Elrenex._App.Features.CLIENT.TORREBEX_KEYBOARD.Scripts.StateButton>() == null)
                                _screenManager.HideUIKeyboardScreen();
                        }
                    };
                    _buttonListeners.Add(btn, act);
                    btn.onClick.AddListener(act);
                }
            }

            foreach (var tgl in _toggles)
            {
                // Toggles with no target graphic get neither the tag nor a listener.
                if (tgl.targetGraphic == null) continue;
                EnsureUiTag(tgl.targetGraphic.gameObject);
                if (!_toggleListeners.ContainsKey(tgl))
                {
                    // Sound plays only when the toggle turns on, but the keyboard closes on any
                    // change; a switch within a toggle group fires this twice, once off and once
                    // on, giving one sound.
                    UnityEngine.Events.UnityAction<bool> act = (isOn) =>
                    {
                        if (isOn) PlayClickSound();
                        if (_screenManager != null && _screenManager.HasKeyboardScreen())
                            _screenManager.HideUIKeyboardScreen();
                    };
                    _toggleListeners.Add(tgl, act);
                    tgl.onValueChanged.AddListener(act);
                }
            }

            foreach (var input in _inputs)
            {
                EnsureUiTag(input.gameObject);
                if (!_inputSelectListeners.ContainsKey(input))
                {
                    // The text that onSelect passes is ignored; selecting a field only plays the
                    // sound.
                    UnityEngine.Events.UnityAction<string> act = (_) => PlayClickSound();
                    _inputSelectListeners.Add(input, act);
                    input.onSelect.AddListener(act);
                }
            }
        }

        /// <summary>
        /// Keys that compare equal to null, as destroyed Unity objects do, are skipped, and each
        /// dictionary is emptied after its pass.
        /// </summary>
        public void RemoveAllListener()
        {
            if (_buttonListeners.Count > 0)
            {
                foreach (var kvp in _buttonListeners)
                {
                    if (kvp.Key != null)
                        kvp.Key.onClick.RemoveListener(kvp.Value);
                }
                _buttonListeners.Clear();
            }

            if (_toggleListeners.Count > 0)
            {
                foreach (var kvp in _toggleListeners)
                {
                    if (kvp.Key != null)
                        kvp.Key.onValueChanged.RemoveListener(kvp.Value);
                }
                _toggleListeners.Clear();
            }

            if (_inputSelectListeners.Count > 0)
            {
                foreach (var kvp in _inputSelectListeners)
                {
                    if (kvp.Key != null)
                        kvp.Key.onSelect.RemoveListener(kvp.Value);
                }
                _inputSelectListeners.Clear();
            }
        }

        /// <summary>
        /// If go already has the tag, nothing below it is checked; otherwise go and every
        /// descendant, inactive ones included, get the tag. Example: an untagged button with a text
        /// child tags both, while a tagged button with an untagged child leaves the child as it is.
        /// </summary>
        private void EnsureUiTag(GameObject go)
        {
            if (!go.CompareTag(UiTag))
            {
                var childs = go.GetComponentsInChildren<Transform>(true);
                for (int i = 0; i < childs.Length; i++)
                {
                    if (!childs[i].CompareTag(UiTag))
                        childs[i].gameObject.tag = UiTag;
                }
            }
        }

        private void PlayClickSound()
        {
            _renderSoundController?.PlaySoundUI(UISoundType.BTN_CLICK);
        }
    }
}
