/*
 * Creates, reuses, hides and destroys full screens, and runs an on-screen keyboard for text
 * fields. Show<T> first reuses a showing screen of the same type, then a pooled instance from
 * UIManagerBase, and only then instantiates a registered prefab. Hide<T> returns a screen to the
 * pool, while Destroy<T> and DestroyAll remove instances and drain pools. The keyboard path keeps
 * _keyboardScreen, _curentInputField and a cached close handler in step. It places the keyboard
 * relative to the first visible screen that is neither a keyboard nor a notification. Prefabs can
 * only be instantiated once Start has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TORREBEX.UI.Components;
using RENLELOR.Features.Notification;
using Elrenex.Core.Log;
using UnityEngine;
using TMPro;
using Elrenex._App.Features.CLIENT.TORREBEX_KEYBOARD.Scripts;
using Elrenex._App.Core.UI;
using Screen = TORREBEX.UI.Components.Screen;

namespace TORREBEX.UI.Management
{
    /// <summary>
    /// The base Awake builds the pool container and starts periodic pool cleanup before Start
    /// registers prefabs here.
    /// </summary>
    public class ScreenManager : UIManagerBase<Screen>
    {
        public event Action OnChangeMainMenu;
        [SerializeField] private List<GameObject> screenPrefabsList;

        /// <summary>
        /// Keyed by the runtime type of each prefab's Screen component, and Show&lt;T&gt; looks up
        /// typeof(T) exactly, so a prefab is found only through its own concrete type.
        /// </summary>
        private Dictionary<Type, GameObject> screenPrefabs = new();
        /// <summary>
        /// Screens shown and not yet hidden or destroyed; every lookup below searches it in
        /// insertion order and takes the first match.
        /// </summary>
        private List<Screen> activeScreens = new();
        private WindowManager windowManager;
        private Transform _cameraTransform;
        private KeyboardScreen _keyboardScreen;
        /// <summary>
        /// The input field the keyboard is currently bound to; it is cleared together with
        /// _keyboardScreen whenever the keyboard is hidden or destroyed.
        /// </summary>
        public TMP_InputField _curentInputField;
        /// <summary>
        /// Cached once so the same delegate instance can be removed and added again, which keeps at
        /// most one subscription per keyboard instance.
        /// </summary>
        private EventHandler _keyboardClosedHandler;

        private void Start()
        {
            var headsetRef = HardwareComponentReferences.Instance;
            // If the hardware references are missing, the method returns before RegisterPrefabs,
            // so screenPrefabs stays empty and Show<T> can only serve active or pooled screens.
            if (headsetRef == null || headsetRef.HeadFollow == null)
            {
                LogHelper.LogError("AvatarComponentReferences or HeadFollow not found!");
                return;
            }

            _cameraTransform = headsetRef.HeadFollow;
            windowManager = FindObjectOfType<WindowManager>();
            RegisterPrefabs();
        }

        private void RegisterPrefabs()
        {
            foreach (var prefab in screenPrefabsList)
            {
                var screen = prefab.GetComponent<Screen>();
                if (screen != null)
                {
                    // A later prefab with the same Screen type overwrites the earlier one.
                    screenPrefabs[screen.GetType()] = prefab;
                }
            }
        }

        public async Task<T> Show<T>(bool forceNew = false, ScreenConfig config = null) where T : Screen
        {
            // Only a screen in the Showing state counts as existing; one that is tracked but in
            // another state is not reused here.
            var existingScreen = activeScreens.Find(s => s is T && s.CurrentState == UIState.Showing);
            if (existingScreen != null && !forceNew)
            {
                // The config is applied before ShowAsync is awaited again on the screen that is
                // already showing.
                if (config != null)
                {
                    existingScreen.ApplyConfig(config);
                }

                await existingScreen.ShowAsync();
                return existingScreen as T;
            }

            T screen;
            // forceNew skips both reuse paths and always instantiates a fresh copy from the
            // prefab.
            if (!forceNew && TryDequeueFromPool(typeof(T), out var dequeued))
            {
                screen = dequeued as T;
            }
            else
            {
                if (!screenPrefabs.TryGetValue(typeof(T), out var prefab))
                    throw new Exception($"No prefab registered for {typeof(T)}");

                // New instances are parented under this manager, and Initialize runs once per new
                // instance; pooled instances skip it.
                var instance = Instantiate(prefab, transform);
                screen = instance.GetComponent<T>();
                screen.Initialize();
            }

            if (config != null)
            {
                screen.ApplyConfig(config);
            }

            // The screen is added before ShowAsync is awaited, so GetScreen and Hide<T> can
            // already find it while its show is running.
            activeScreens.Add(screen);
            await screen.ShowAsync();
            return screen;
        }

        public async Task Hide<T>() where T : Screen
        {
            // Takes the first tracked screen of type T in any state and pools it under typeof(T)
            // rather than its runtime type, so Hide<BaseType>() files a derived screen in the base
            // type's queue.
            var screen = activeScreens.Find(s => s is T);
            if (screen != null)
            {
                await screen.HideAsync();
                activeScreens.Remove(screen);
                EnqueueToPool(typeof(T), screen);
            }
        }

        public async Task HideAllChildren<T>() where T : Screen
        {
            var screen = activeScreens.Find(s => s is T);
            if (screen != null)
            {
                // Iterates over a copy so that changes to ChildWindows during the awaited hides
                // cannot break the loop; only windows still Showing are passed to the
                // WindowManager found in Start.
                foreach (var window in screen.ChildWindows.ToArray())
                {
                    if (window.CurrentState == UIState.Showing)
                    {
                        await windowManager.HideAsync(window.GetType(), screen);
                    }
                }
            }
        }

        public T GetScreen<T>() where T : Screen
        {
            var screen = activeScreens.Find(s => s is T);
            if (screen == null)
            {
                LogHelper.LogWarning($"[ScreenManager] No active screen of type {typeof(T).Name} found.");
                return null;
            }

            return screen as T;
        }
        /// <summary>
        /// Returns the first tracked screen whose GameObject is active, skipping notification and
        /// keyboard screens; the keyboard code uses it as the anchor for placement.
        /// </summary>
        public GameObject GetScreen()
        {
            var screen = activeScreens.Find(s => s.gameObject.activeSelf && !(s is NotificationScreen) && !(s is KeyboardScreen));
            if (screen == null)
            {
                LogHelper.LogWarning($"[ScreenManager] No active screen of Name found.");
                return null;
            }
            return screen?.gameObject;
        }

        public async Task Destroy<T>() where T : Screen
        {
            // Copied to a list because the loop removes entries from activeScreens.
            var screensToDestroy = activeScreens.Where(s => s is T).ToList();
            foreach (var screen in screensToDestroy)
            {
                await screen.HideAsync();
                activeScreens.Remove(screen);
                Destroy(screen.gameObject);
            }

            // Pooled instances of the type are destroyed and the queue is dropped, so the next
            // Show<T> must instantiate from the prefab.
            if (elementPool.TryGetValue(typeof(T), out var pool))
            {
                while (pool.Count > 0)
                {
                    Destroy(pool.Dequeue().gameObject);
                }

                elementPool.Remove(typeof(T));
            }

            // Uses an exact type comparison; destroying keyboard screens also clears the bound
            // field, so the next keyboard request starts over.
            if (typeof(T) == typeof(KeyboardScreen))
            {
                _keyboardScreen = null;
                _curentInputField = null;
            }
        }

        public async Task DestroyAll()
        {
            var screensToDestroy = activeScreens.ToList();
            foreach (var screen in screensToDestroy)
            {
                await screen.HideAsync();
                Destroy(screen.gameObject);
            }

            activeScreens.Clear();

            foreach (var pool in elementPool.Values)
            {
                while (pool.Count > 0)
                {
                    Destroy(pool.Dequeue().gameObject);
                }
            }

            elementPool.Clear();
            _keyboardScreen = null;
            _curentInputField = null;
        }

        public List<Screen> ActiveScreens => activeScreens;
        /// <summary>
        /// On a Windows player no keyboard is shown and any open one is hidden instead; uiBase is
        /// not read. Because the method is async void, callers cannot await the keyboard appearing.
        /// </summary>
        public async void ShowKeyboardScreen(TMP_InputField inputField, KeyboardScreen.TypeKeyboard typeKeyboard, UIBase uiBase = null)
        {
            if (Application.platform == RuntimePlatform.WindowsPlayer)
            {
                await HideUIKeyboardScreenInternal();
                return;
            }
            ShowKeyboardScreenAndroidLegacy(inputField, typeKeyboard);
        }
        private async void ShowKeyboardScreenAndroidLegacy(TMP_InputField inputField, KeyboardScreen.TypeKeyboard typeKeyboard)
        {
            // A repeat request for the field the keyboard is already bound to does nothing.
            if (_keyboardScreen != null && _curentInputField != null && _curentInputField == inputField)
            {
                return;
            }

            // Switching fields starts hiding the old keyboard without awaiting it. Its field
            // resets run before its first await, so both fields are already null when Show runs
            // below.
            if (_curentInputField != inputField && _curentInputField != null)
            {
                HideUIKeyboardScreen();
            }

            // The input field reaches the keyboard as config data, and a uniform scale is applied
            // through the same config.
            var config = new ScreenConfig()
                .GetBuilder()
                .WithData(inputField)
                .WithScale(new Vector3(0.0002f, 0.0002f, 0.0002f))
                .Build();

            _keyboardScreen = await Show<KeyboardScreen>(false, config);
            _keyboardScreen.Setup(typeKeyboard);
            var screen = GetScreen();
            // Places the keyboard 0.1 units against the anchor screen's forward direction and 0.45
            // below its height, then pitches it 20 degrees about its local x axis; with no anchor
            // the placement is skipped with a warning.
            DisplayUIFacingCamera(screen?.transform, _keyboardScreen.gameObject, -0.1f, new Vector3(20, 0, 0), -0.45f);
            _curentInputField = inputField;

            // Removing the handler before adding it keeps a reused keyboard instance from getting
            // a second subscription.
            _keyboardClosedHandler ??= OnKeyboardClosed;
            _keyboardScreen.OnClosed -= _keyboardClosedHandler;
            _keyboardScreen.OnClosed += _keyboardClosedHandler;
        }


        /// <summary>
        /// Applies the placement again with larger offsets (0.2 back, 0.5 down); does nothing on a
        /// Windows player or when no keyboard is open.
        /// </summary>
        public void ShowKeyboardScreenFacing()
        {
            if (_keyboardScreen != null && Application.platform != RuntimePlatform.WindowsPlayer)
            {
                DisplayUIFacingCamera(GetScreen()?.transform, _keyboardScreen.gameObject, -0.2f, new Vector3(20, 0, 0), -0.5f);
            }
        }

        public async void HideUIKeyboardScreen()
        {
            await HideUIKeyboardScreenInternal();
        }

        private async Task HideUIKeyboardScreenInternal()
        {
            // Unsubscribing first means a later OnClosed from this instance no longer calls back
            // into this manager.
            if (_keyboardScreen != null && _keyboardClosedHandler != null)
            {
                _keyboardScreen.OnClosed -= _keyboardClosedHandler;
            }

            // The fields are cleared before the await, so HasKeyboardScreen reports false at once
            // even while HideAsync is still running.
            _keyboardScreen = null;
            _curentInputField = null;
            await this.Hide<KeyboardScreen>();
        }

        /// <summary>
        /// Raised by the keyboard itself and routed through the same hide path as an explicit
        /// close.
        /// </summary>
        private void OnKeyboardClosed(object sender, EventArgs e)
        {
            HideUIKeyboardScreen();
        }

        /// <summary>
        /// Only the root's yaw sets the base orientation, so the root's pitch and roll are ignored
        /// before rotate is applied. Example: a root at (0, 1.5, 2) facing +z, with distance -0.1
        /// and high -0.45, gives (0, 1.05, 1.9).
        /// </summary>
        void DisplayUIFacingCamera(Transform rootTransform, GameObject targetObject, float distance, Vector3 rotate, float high = 0)
        {
            if (rootTransform == null || targetObject == null)
            {
                LogHelper.LogWarning("[ScreenManager] DisplayUIFacingCamera skipped due to null transform/object.");
                return;
            }

            Vector3 position = rootTransform.position + rootTransform.forward * distance;
            position.y = rootTransform.position.y + high;
            targetObject.transform.position = position;
            targetObject.transform.rotation = Quaternion.Euler(0f, rootTransform.eulerAngles.y, 0f);
            targetObject.transform.Rotate(rotate, Space.Self);
        }
        /// <summary>
        /// Prefers Camera.main when one exists and falls back to the head transform captured in
        /// Start.
        /// </summary>
        public void DisplayUIFacingCamera(GameObject targetObject, float distance = 1f)
        {
            if (targetObject == null)
            {
                LogHelper.LogError("TargetObject is null!");
                return;
            }

            // Sử dụng camera động
            Transform activeCameraTransform = _cameraTransform;
            if (Camera.main != null)
            {
                activeCameraTransform = Camera.main.transform;
            }
            if (activeCameraTransform == null)
            {
                LogHelper.LogError("activeCameraTransform is null!");
                return;
            }

            // Height is reset to camera level, so a tilted camera shortens the horizontal
            // distance: looking 30 degrees down with distance 1 puts the object about 0.87 ahead
            // at eye height.
            Vector3 spawnPosition = activeCameraTransform.position + activeCameraTransform.forward * distance;
            targetObject.transform.position = new Vector3(spawnPosition.x, activeCameraTransform.position.y, spawnPosition.z);
            targetObject.transform.rotation = Quaternion.Euler(0f, activeCameraTransform.eulerAngles.y, 0f);
        }

        /// <summary>
        /// Uses the same placement as above, but against the loading camera and 0.15 above its eye
        /// level.
        /// </summary>
        public void DisplayUIFacingLoadingCamera(GameObject targetObject, float distance = 1f)
        {
            if (targetObject == null)
            {
                LogHelper.LogError("TargetObject is null!");
                return;
            }

            // Sử dụng camera động
            Transform activeCameraTransform = HardwareComponentReferences.Instance.LoadingCamera.transform;
            if (activeCameraTransform == null)
            {
                LogHelper.LogError("activeCameraTransform is null!");
                return;
            }

            Vector3 spawnPosition = activeCameraTransform.position + activeCameraTransform.forward * distance;
            targetObject.transform.position = new Vector3(spawnPosition.x, activeCameraTransform.position.y + 0.15f, spawnPosition.z);
            targetObject.transform.rotation = Quaternion.Euler(0f, activeCameraTransform.eulerAngles.y, 0f);
        }

        public bool HasKeyboardScreen()
        {
            // Always false on a Windows player, which matches ShowKeyboardScreen never opening a
            // keyboard there.
            return Application.platform != RuntimePlatform.WindowsPlayer && _keyboardScreen != null;
        }
        
        public void OnChangeMainMenuHandler()
        {
            // Lets other code raise OnChangeMainMenu; with no subscribers nothing happens.
            OnChangeMainMenu?.Invoke();
        }
    }
}
