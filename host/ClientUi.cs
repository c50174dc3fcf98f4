using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Elrenex.Host
{
    /// <summary>
    /// The client's UI prefabs in their plainest form: every concrete screen, window, panel, popup and sheet in the
    /// build, with the controllers its prefab carries, in the prefab list of its TORREBEX manager. A prefab is an
    /// object under a root that is never activated (an asset is not in the scene); the managers instantiate it by type.
    /// </summary>
    public static class ClientUi
    {
        static readonly (string manager, string element, string list)[] Managers =
        {
            ("TORREBEX.UI.Management.ScreenManager", "TORREBEX.UI.Components.Screen", "screenPrefabsList"),
            ("TORREBEX.UI.Management.WindowManager", "TORREBEX.UI.Components.Window", "windowPrefabsList"),
            ("TORREBEX.UI.Management.PanelManager", "TORREBEX.UI.Components.Panel", "panelPrefabsList"),
            ("TORREBEX.UI.Management.PopupManager", "TORREBEX.UI.Components.Popup", "popupPrefabsList"),
            ("TORREBEX.UI.Management.SheetManager", "TORREBEX.UI.Components.Sheet", "sheetPrefabsList"),
        };

        /// <summary>Prefab controllers whose name is not the element's name with "Controller" (or "UI" before it).</summary>
        static readonly Dictionary<string, string[]> Controllers = new Dictionary<string, string[]>
        {
            ["RENLELOR.Features.MainMenu.Socials.SocialPanel"] = new[] { "RENLELOR.Features.MainMenu.Profiles.ProfilePanelController" },
            ["RENLELOR.Features.Loading.LoadingWorldProgressScreen"] = new[] { "RENLELOR.Features.Loading.LoadingWorldProgressController" },
            ["RENLELOR.Features.MainMenu.WorldDetailWindow"] = new[] { "RENLELOR.Features.MainMenu.WorldDetailController" },
            ["RENLELOR.Features.MainMenu.Avatars.AvatarDetailWindow"] = new[] { "RENLELOR.Features.MainMenu.Avatars.AvatarDetailController" },
            ["RENLELOR.Features.MainMenu.HomePanel"] = new[] { "RENLELOR.Features.MainMenu.Panels.HomePanelController" },
            ["RENLELOR.Features.MainMenu.WorldPanel"] = new[] { "RENLELOR.Features.MainMenu.Panels.WorldPanelController" },
            // The action handler finds its list manager and popup helper on its own object.
            ["RENLELOR.Features.MainMenu.Settings.NotificationPanel"] = new[]
            {
                "RENLELOR.Features.MainMenu.Notifications.NotificationPanelController", "RENLELOR.Features.MainMenu.Notification.NotificationListManager",
                "RENLELOR.Features.MainMenu.Notifications.NotificationActionHandler", "RENLELOR.Features.MainMenu.Notifications.PopupHelper"
            },
        };

        /// <summary>
        /// The project's cell-view class a controller's cell-view field holds (the field is typed as the scroller's base
        /// cell view; the controller casts what the scroller gives back to this class).
        /// </summary>
        static readonly Dictionary<string, string> CellViews = new Dictionary<string, string>
        {
            ["HomePanelController._categoriesCellViewPrefab"] = "HomeCategoriesCellView",
            ["HomePanelController._categoryListCellViewPrefab"] = "HomeCategoryListCellView",
            ["WorldPanelController._categoriesCellViewPrefab"] = "WorldCategoriesCellView",
            ["WorldPanelController._categoryListCellViewPrefab"] = "WorldCategoryListCellView",
            ["AvatarPanelController._categoriesCellViewPrefab"] = "AvatarCategoriesCellView",
            ["AvatarPanelController._categoryListCellViewPrefab"] = "AvatarCategoryListCellView",
            ["SearchResultPanelController._cellViewWolrdPrefab"] = "WorldCategoryListCellView",
            ["SearchResultPanelController._cellViewAvatarPrefab"] = "AvatarCategoryListCellView",
            ["SearchResultPanelController._cellViewUserPrefab"] = "FriendSearchCellView",
            ["InviteFriendPopupController._inviteFriendCellViewVerticalPrefab"] = "InviteFriendItemCellView",
            ["WorldPlayListPanelController._categoriesCellViewPrefab"] = "UI_WorldPlayListItemCellView",
            ["ProfilePanelController._avatarCategoriesCellViewPrefab"] = "AvatarCategoriesCellView",
            ["ProfilePanelController._avatarCategoryListCellViewPrefab"] = "AvatarCategoryListCellView",
            ["ProfilePanelController._worldCategoriesCellViewPrefab"] = "WorldCategoriesCellView",
            ["ProfilePanelController._worldCategoryListCellViewPrefab"] = "WorldCategoryListCellView",
            ["ProfilePanelController._friendCategoriesCellViewPrefab"] = "FriendCategoriesCellView",
            ["ProfilePanelController._profileCategoryListCellViewPrefab"] = "FriendCategoryListCellView",
            ["ProfilePanelController._headerCellViewPrefab"] = "ProfileHeaderCellView",
            ["ProfilePanelController._headerBlockedCellViewPrefab"] = "ProfileHeaderBlockedCellView",
            ["ProfilePanelController._headerBlockedUserCellViewPrefab"] = "ProfileHeaderBlockedUserCellView",
            ["EnhancedScrollerCollection.cellViewPrefab"] = "NotificationCellView",
        };

        /// <summary>
        /// Parts a prefab's component looks up or binds beyond its serialized references: children, option lists,
        /// toggle groups, the links its prefab makes between a control's event and a view model.
        /// </summary>
        static readonly Dictionary<string, Action<SceneBuilder, Component>> Parts = new Dictionary<string, Action<SceneBuilder, Component>>
        {
            // Seven tabs in each menu (LeftMenuTab order), each menu a toggle group.
            ["RENLELOR.Features.MainMenu.LeftWindow"] = (scene, c) =>
            {
                foreach (var (list, menu) in new[] { ("_normalToggles", "_normalMenu"), ("_smallToggles", "_smallMenu") })
                {
                    var holder = Get<GameObject>(c, menu);
                    var group = holder.AddComponent<UnityEngine.UI.ToggleGroup>();
                    var toggles = Get<List<UnityEngine.UI.Toggle>>(c, list);
                    foreach (var tab in new[] { "Home", "World", "Avatar", "Social", "Event", "More", "WorldPlaylist" })
                        toggles.Add(Toggle(holder, tab, group));
                }
            },
            // The unread count sits in its badge, which the window hides for 0; the search suggestions are a category panel,
            // hidden until the user types.
            ["RENLELOR.Features.MainMenu.BottomWindow"] = (scene, c) =>
            {
                InBadge(Get<TMPro.TextMeshProUGUI>(c, "_notificationCountText"));
                var suggestions = Get<GameObject>(c, "_panelSuggestion");
                suggestions.SetActive(false);
                var type = SceneBuilder.Find("TORREBEX.UI.Features.MainMenu.SearchCategoryPanel");
                SceneBuilder.AddInjector(suggestions, type);
                var panel = suggestions.AddComponent(type);
                SceneBuilder.Set(panel, "bottomWindow", c);
                SceneBuilder.Set(panel, "searchCategoryInputField", Get<TMPro.TMP_InputField>(c, "_inputFieldSearch"));
                scene.Fill(panel, 1);
            },
            ["RENLELOR.Features.Notification.NotificationScreen"] = (scene, c) => InBadge(Get<TMPro.TextMeshProUGUI>(c, "_notificationCountText")),
            // A picture loaded from the network shows in the Image beside its loader.
            ["Elrenex._App.Core.UI.Loader.NetworkImageLoader"] = (scene, c) => c.gameObject.AddComponent<UnityEngine.UI.Image>(),
            // A snooze row per notification category beside the all-notifications one.
            ["RENLELOR.Features.MainMenu.Settings.SettingNotificationSection"] = (scene, c) =>
            {
                var rows = (System.Collections.IList)Get<object>(c, "timerToggleManagers");
                var rowType = rows.GetType().GetGenericArguments()[0];
                foreach (var value in Enum.GetValues(rowType.GetField("Type").FieldType))
                {
                    if (value.ToString() is "ALL_TYPES" or "NONE") continue;
                    var row = Activator.CreateInstance(rowType);
                    rowType.GetField("Type").SetValue(row, value);
                    scene.Fill(row, 2, c);
                    rows.Add(row);
                }
            },
            // The track row is a toggle that highlights the playing song; its progress holds a slider.
            ["RENLELOR.Features.MainMenu.WorldPlayListPanel.UI_WorldPlayListItemCellView"] = (scene, c) =>
            {
                c.gameObject.AddComponent<UnityEngine.UI.Toggle>();
                Child<UnityEngine.UI.Slider>(Get<GameObject>(c, "_gobLoadingProgress").transform, "Slider");
            },
            // A scroller and a row prefab per category; a menu toggle per category, named by its type.
            ["RENLELOR.Features.MainMenu.Notification.NotificationListManager"] = (scene, c) =>
            {
                var menuType = SceneBuilder.Find("RENLELOR.Features.MainMenu.Notifications.NotificationMenuItem");
                var collectionType = SceneBuilder.Find("RENLELOR.Features.MainMenu.Notifications.EnhancedScrollerCollection");
                var cellType = CellViewOf(collectionType.GetField("cellViewPrefab"));
                var collections = (System.Collections.IList)Get<object>(c, "scrollerCollections");
                var menus = (System.Collections.IList)Get<object>(c, "notificationMenuList");
                var group = new GameObject("Menu", typeof(RectTransform)).AddComponent<UnityEngine.UI.ToggleGroup>();
                group.transform.SetParent(c.transform, false);
                foreach (var value in Enum.GetValues(menuType.GetNestedType("NotificationType")))
                {
                    if (value.ToString() == "NONE") continue;
                    var menu = Toggle(group.gameObject, value.ToString(), group).gameObject.AddComponent(menuType);
                    menus.Add(menu);
                    var collection = Activator.CreateInstance(collectionType);
                    scene.Fill(collection, 1);
                    collectionType.GetField("notificationType").SetValue(collection, value);
                    collectionType.GetField("scrollerList").SetValue(collection, Child<EnhancedUI.EnhancedScroller.EnhancedScroller>(c.transform, "Scroller " + value));
                    collectionType.GetField("cellViewPrefab").SetValue(collection, MakePrefab(scene, c.gameObject, cellType, Enumerable.Empty<Type>(), 1).GetComponent(cellType));
                    collections.Add(collection);
                }
            },
            // A section and its menu toggle per settings page; a menu reads its type from its name, a section's type is set on it.
            ["RENLELOR.Features.MainMenu.Settings.SettingPanelController"] = (scene, c) =>
            {
                var menus = (System.Collections.IList)Get<object>(c, "_sectionMenus");
                var sections = (System.Collections.IList)Get<object>(c, "_sectionPrefabs");
                var menuType = SceneBuilder.Find("RENLELOR.Features.MainMenu.Settings.SectionMenu");
                var group = new GameObject("Menu", typeof(RectTransform)).AddComponent<UnityEngine.UI.ToggleGroup>();
                group.transform.SetParent(c.transform, false);
                foreach (var (section, type) in SettingSections)
                {
                    var sectionType = SceneBuilder.Find("RENLELOR.Features.MainMenu.Settings." + section);
                    if (sectionType == null) continue;
                    var menuObject = Toggle(group.gameObject, type, group).gameObject;
                    var menu = menuObject.AddComponent(menuType);
                    SceneBuilder.Set(menu, "Toggle", menuObject.GetComponent<UnityEngine.UI.Toggle>());
                    menus.Add(menu);
                    var page = MakePrefab(scene, c.gameObject, sectionType, Enumerable.Empty<Type>(), 1);
                    var component = page.GetComponent(sectionType);
                    SceneBuilder.Set(component, "SectionType", Enum.Parse(menuType.GetField("SectionType").FieldType, type));
                    page.SetActive(false);
                    sections.Add(component);
                }
            },
            // Six slots for the device code; the language pair and the sign-in/code tab pair are toggle groups.
            ["RENLELOR.Features.Login.UILoginPanelController"] = (scene, c) =>
            {
                SceneBuilder.Set(c, "_codeTexts", Enumerable.Range(0, 6).Select(i => Child<TMPro.TextMeshProUGUI>(c.transform, "Code " + i)).ToArray());
                Group(c, "_enLangToggle", "_viLangToggle");
                Group(c, "_emailTabToggle", "_codeTabToggle");
            },
            // The message is a localized text; typing in the email field updates the submit button.
            ["RENLELOR.Features.Login.ForgotPasswordPanel"] = (scene, c) =>
            {
                Get<Component>(c, "_tmpMessageForgotPass").gameObject.AddComponent<Elrenex.Core.Localization.Runtime.LocalizedTextMeshPro>();
                Link(c.gameObject, Get<Component>(c, "_emailInputField"), "onValueChanged", c, "UpdateButtonState");
            },
            // The key layout: letter and digit keys with the function keys on the letter board, symbol keys on the other.
            ["Elrenex._App.Features.CLIENT.TORREBEX_KEYBOARD.Scripts.KeyboardScreen"] = (scene, c) =>
            {
                var letters = Get<GameObject>(c, "_letterKeys");
                foreach (var key in "1234567890qwertyuiopasdfghjklzxcvbnm") Key(letters, key.ToString(), null);
                foreach (var function in new[] { "Tab", "CapsLock", "Shift", "Backspace", "Enter", "Space", "Symbol", "Close" }) Key(letters, function, function);
                var symbols = Get<GameObject>(c, "_symbolKeys");
                foreach (var key in "@.-_!?#$%&*()+=/:;,'\"") Key(symbols, key.ToString(), null);
                foreach (var function in new[] { "ABC", "Shift", "Backspace", "Enter", "Space", "Close" }) Key(symbols, function, function);
            },
            // The profile header's Avatars, Worlds and Friends tabs.
            ["RENLELOR.Features.MainMenu.Profiles.ProfileHeaderCellView"] = (scene, c) => SceneBuilder.Set(c, "_tabToggles",
                new[] { "Avatars", "Worlds", "Friends" }.Select(tab => Child<UnityEngine.UI.Toggle>(c.transform, tab)).ToArray()),
            ["RENLELOR.Features.MainMenu.Avatars.AvatarPanelController"] = (scene, c) => Group(c, "_toggleExploreAvatar", "_toggleMyAvatar"),
            // Birth date and country choices; the calendar fills the day list it sits on; the form's controls reach the
            // view model through their bindings.
            ["RENLELOR.Features.CreateProfile.CreateProfileScreenController"] = (scene, c) =>
            {
                Options(Get<TMPro.TMP_Dropdown>(c, "dropdownDay"), Enumerable.Range(1, 31).Select(d => d.ToString()));
                Options(Get<TMPro.TMP_Dropdown>(c, "dropdownMonth"), Enumerable.Range(1, 12).Select(m => m.ToString()));
                Options(Get<TMPro.TMP_Dropdown>(c, "dropdownYear"), Enumerable.Range(1900, DateTime.Now.Year - 1899).Reverse().Select(y => y.ToString()));
                var calendar = Get<Component>(c, "universalCalendarDay");
                var day = Get<Component>(c, "dropdownDay").gameObject;
                SceneBuilder.Set(c, "universalCalendarDay", day.AddComponent(calendar.GetType()));
                UnityEngine.Object.DestroyImmediate(calendar.gameObject);
                var model = Get<Component>(c, "_profileEditViewModel");
                var countries = Get<ScriptableObject>(c, "_countryListSoData");
                var names = (List<string>)countries.GetType().GetField("countries").GetValue(countries);
                names.AddRange(System.Globalization.CultureInfo.GetCultures(System.Globalization.CultureTypes.SpecificCultures)
                    .Select(culture => { try { return new System.Globalization.RegionInfo(culture.Name).EnglishName; } catch (ArgumentException) { return null; } })
                    .Where(n => n != null).Distinct().OrderBy(n => n));
                SceneBuilder.Set(model, "_countryListSoData", countries);
                Link(c.gameObject, Get<Component>(c, "_inputFieldNickName"), "onValueChanged", model, "NickName");
                Link(c.gameObject, Get<Component>(c, "countryDropdown"), "onValueChanged", model, "Country");
                Link(c.gameObject, Get<Component>(c, "_btnSave"), "onClick", model, "Save");
            },
        };

        /// <summary>The settings pages and the section type each is set to, in the menu's order.</summary>
        static readonly (string section, string type)[] SettingSections =
        {
            ("SettingAudioVoiceSection", "AUDIO_VOID"), ("SettingAvatarSection", "AVATAR"), ("SettingGraphicsSection", "GRAPHICS"),
            ("SettingEnvironmentSection", "ENVIRONMENT"), ("SettingUISettingSection", "UI_SETTING"), ("SettingControlSection", "CONTROL"),
            ("SettingTrackingIKSection", "TRACKING_IK"), ("SettingAccessibilitySection", "ACCESSBILITY"),
            ("SettingNotificationSection", "NOTIFICATIONS"), ("SettingLocationSection", "LOCATION"),
        };

        /// <summary>The prefab object made for each element type, to look at or fill further.</summary>
        public static readonly Dictionary<Type, GameObject> Prefabs = new Dictionary<Type, GameObject>();

        public static void Build(SceneBuilder scene)
        {
            Prefabs.Clear();
            // The rig's references the screen manager places the UI against (HeadFollow, cameras).
            var rig = scene.Add(SceneBuilder.Find("HardwareComponentReferences"));
            // The main camera carries the UI camera as its first child; the loading screens render through it.
            if (rig?.GetType().GetProperty("MainCameraTransform")?.GetValue(rig) is Camera main)
                new GameObject("UI Camera", typeof(Camera)).transform.SetParent(main.transform, false);
            var root = new GameObject("UI prefabs");
            root.SetActive(false);
            Sounds(scene, root);
            DefaultAvatar(scene, root);
            var types = SafeTypes();
            foreach (var (managerName, elementName, listName) in Managers)
            {
                var managerType = SceneBuilder.Find(managerName);
                var elementType = SceneBuilder.Find(elementName);
                if (managerType == null || elementType == null) continue;
                var manager = scene.Add(managerType);
                var list = (List<GameObject>)managerType.GetField(listName, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(manager);
                foreach (var t in types.Where(t => elementType.IsAssignableFrom(t) && !t.IsAbstract && !t.ContainsGenericParameters))
                {
                    var prefab = MakePrefab(scene, root, t, ControllersOf(t, types));
                    // A screen is a world-space canvas; every element fades through its CanvasGroup.
                    if (elementName.EndsWith(".Screen") && prefab.GetComponent<Canvas>() == null) prefab.AddComponent<Canvas>();
                    if (prefab.GetComponent<CanvasGroup>() == null) prefab.AddComponent<CanvasGroup>();
                    CompleteControls(prefab);
                    Prefabs[t] = prefab;
                    list.Add(prefab);
                }
            }
        }

        /// <summary>
        /// The UI's sound assets: the scene's audio mixer holds a group for each channel the sounds manager names, the
        /// sound settings (one asset, shared with the settings manager) hold the audio-source prefab and a blank clip
        /// for each UI sound type, in that type's order.
        /// </summary>
        static void Sounds(SceneBuilder scene, GameObject root)
        {
            var sounds = scene.Get(SceneBuilder.Find("Elrenex.Features.Client.Managers.SoundsManager"));
            if (sounds == null) return;
            var mixer = Get<UnityEngine.Audio.AudioMixer>(sounds, "_audioMixer");
            foreach (string name in ((System.Collections.IDictionary)Get<object>(sounds, "_mixerNameByType")).Values)
                mixer.groups.Add(new UnityEngine.Audio.AudioMixerGroup { name = name, audioMixer = mixer });
            var settings = Get<ScriptableObject>(sounds, "_soundSettings");
            var global = scene.Get(SceneBuilder.Find("Elrenex.Core.Settings.GlobalSettingsManager"));
            if (global != null) SceneBuilder.Set(global, "_soundSettings", settings);
            var source = new GameObject("AudioSource");
            source.transform.SetParent(root.transform, false);
            SceneBuilder.Set(settings, "AudioSourcePrefab", source.AddComponent<AudioSource>());
            var clips = Get<List<AudioClip>>(settings, "AudioClips");
            foreach (var type in Enum.GetNames(SceneBuilder.Find("Elrenex.Core.Settings.Sound.UISoundType")))
                clips.Add(AudioClip.Create(type, 4410, 1, 44100, false));
        }

        /// <summary>
        /// The default avatar model (RPMDefaultModel): an Animator with its "Renderer_Avatar" skinned renderer, as a loaded
        /// avatar is; the preview shows it and moves loaded meshes onto it, and the in-game player loads it from Resources.
        /// </summary>
        static void DefaultAvatar(SceneBuilder scene, GameObject root)
        {
            var model = new GameObject("RPMDefaultModel", typeof(Animator));
            model.transform.SetParent(root.transform, false);
            new GameObject("Renderer_Avatar", typeof(SkinnedMeshRenderer)).transform.SetParent(model.transform, false);
            Resources.Register("RPMDefaultModel", model);
            var preview = scene.Get(SceneBuilder.Find("LoadRPMModel"));
            if (preview != null) SceneBuilder.Set(preview, "_defaultAvatar", model);
        }

        static Type[] _types;

        static Type[] SafeTypes()
        {
            if (_types != null) return _types;
            try { return _types = SceneBuilder.Game.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return _types = e.Types.Where(t => t != null).ToArray(); }
        }

        static IEnumerable<Type> ControllersOf(Type element, Type[] types)
        {
            var names = new HashSet<string> { element.Name + "Controller", "UI" + element.Name + "Controller" };
            foreach (var t in types)
                if (names.Contains(t.Name) && typeof(MonoBehaviour).IsAssignableFrom(t) && !t.IsAbstract && t.Namespace == element.Namespace)
                    yield return t;
            if (Controllers.TryGetValue(element.FullName, out var extra))
                foreach (var name in extra)
                {
                    var t = SceneBuilder.Find(name);
                    if (t != null) yield return t;
                }
        }

        /// <summary>
        /// One object with the element and its controllers. A reference to a project component that is not a scene
        /// object points at the prefab's own component of that type, else at a new child object holding one (as a
        /// cell-view or view-model child of a prefab); the rest is filled as the scene builder fills scene objects.
        /// </summary>
        static GameObject MakePrefab(SceneBuilder scene, GameObject parent, Type element, IEnumerable<Type> controllers, int depth = 0, int rowWidth = 0)
        {
            var go = new GameObject(element.Name);
            go.transform.SetParent(parent.transform, false);
            var added = new List<Component>();
            foreach (var t in new[] { element }.Concat(controllers))
            {
                if (go.GetComponent(t) != null) continue;
                SceneBuilder.AddInjector(go, t);
                added.Add(go.AddComponent(t));
            }
            foreach (var c in added)
            {
                foreach (var f in OwnReferences(c.GetType()))
                {
                    if (f.GetValue(c) as UnityEngine.Object != null || scene.Get(f.FieldType) != null) continue;
                    var type = CellViewOf(f) ?? f.FieldType;
                    var local = go.GetComponent(type);
                    if (local == null && !type.IsAbstract && depth < 2)
                        local = MakePrefab(scene, go, type, Enumerable.Empty<Type>(), depth + 1, RowWidth(c)).GetComponent(type);
                    if (local != null) f.SetValue(c, local);
                }
                // A list's cell view holds its row of item cells, as many as its controller puts in a row; the cells are
                // part of the cell view, each with its own parts.
                if (c is EnhancedUI.EnhancedScroller.EnhancedScrollerCellView && rowWidth > 0)
                    foreach (var f in SerializedArrays(c.GetType()))
                        f.SetValue(c, Row(f.FieldType.GetElementType(), rowWidth, i =>
                            MakePrefab(scene, go, f.FieldType.GetElementType(), Enumerable.Empty<Type>(), depth, rowWidth).GetComponent(f.FieldType.GetElementType())));
                // A cell prefab's identifier, by which the scroller recycles its copies.
                if (c is EnhancedUI.EnhancedScroller.EnhancedScrollerCellView cell) cell.cellIdentifier = element.Name;
                scene.Fill(c, 1);
                if (Parts.TryGetValue(c.GetType().FullName, out var parts)) parts(scene, c);
            }
            return go;
        }

        static Array Row(Type element, int count, Func<int, object> make)
        {
            var row = Array.CreateInstance(element, count);
            for (int i = 0; i < count; i++) row.SetValue(make(i), i);
            return row;
        }

        static Type CellViewOf(FieldInfo f) =>
            CellViews.TryGetValue(f.DeclaringType.Name + "." + f.Name, out var name)
                ? SafeTypes().FirstOrDefault(t => t.Name == name && typeof(EnhancedUI.EnhancedScroller.EnhancedScrollerCellView).IsAssignableFrom(t))
                : null;

        /// <summary>How many items the controller shows in a row of its list (its "PerRow" count), else 0.</summary>
        static int RowWidth(Component controller)
        {
            for (var t = controller.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (f.FieldType == typeof(int) && f.Name.EndsWith("PerRow", StringComparison.OrdinalIgnoreCase))
                        return (int)(f.IsLiteral ? f.GetRawConstantValue() : f.GetValue(f.IsStatic ? null : controller));
            return 0;
        }

        /// <summary>Empty serialized arrays of the project's own components (a cell view's item cells).</summary>
        static IEnumerable<FieldInfo> SerializedArrays(Type type)
        {
            for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (f.FieldType.IsArray && (f.IsPublic || f.IsDefined(typeof(SerializeField))) && f.FieldType.GetElementType().Assembly == SceneBuilder.Game
                        && typeof(MonoBehaviour).IsAssignableFrom(f.FieldType.GetElementType()) && !f.FieldType.GetElementType().IsAbstract)
                        yield return f;
        }

        /// <summary>
        /// UI objects and controls as Unity's UI menu makes them: a RectTransform on each, a button with its Image and label, a toggle with its background,
        /// checkmark and label, an input field with its text and placeholder in its text area, a dropdown with its caption and template,
        /// a slider with its fill and handle.
        /// </summary>
        static void CompleteControls(GameObject prefab)
        {
            // Every object of a UI prefab is a UI object, with a RectTransform.
            foreach (var go in prefab.GetComponentsInChildren<Transform>(true).Select(t => t.gameObject).ToList())
                if (!(go.transform is RectTransform)) go.AddComponent<RectTransform>();
            foreach (var button in prefab.GetComponentsInChildren<UnityEngine.UI.Button>(true))
            {
                if (button.targetGraphic == null) button.targetGraphic = button.GetComponent<UnityEngine.UI.Image>() ?? button.gameObject.AddComponent<UnityEngine.UI.Image>();
                if (button.GetComponentInChildren<TMPro.TextMeshProUGUI>(true) == null) Child<TMPro.TextMeshProUGUI>(button, "Text (TMP)");
            }
            foreach (var toggle in prefab.GetComponentsInChildren<UnityEngine.UI.Toggle>(true))
            {
                if (toggle.targetGraphic == null) toggle.targetGraphic = Child<UnityEngine.UI.Image>(toggle, "Background");
                if (toggle.graphic == null) toggle.graphic = Child<UnityEngine.UI.Image>(toggle, "Checkmark");
                if (toggle.GetComponentInChildren<TMPro.TextMeshProUGUI>(true) == null) Child<TMPro.TextMeshProUGUI>(toggle, "Label");
            }
            foreach (var input in prefab.GetComponentsInChildren<TMPro.TMP_InputField>(true))
            {
                // The texts sit in the field's "Text Area" viewport, as TextMesh Pro makes an input field.
                var area = input.transform.Find("Text Area") ?? Child<RectTransform>(input, "Text Area");
                if (input.textComponent == null) input.textComponent = Child<TMPro.TextMeshProUGUI>(area, "Text");
                if (input.placeholder == null) input.placeholder = Child<TMPro.TextMeshProUGUI>(area, "Placeholder");
                // A placeholder is a localized text; the panels set its key.
                if (input.placeholder.GetComponent<Elrenex.Core.Localization.Runtime.LocalizedTextMeshPro>() == null)
                    input.placeholder.gameObject.AddComponent<Elrenex.Core.Localization.Runtime.LocalizedTextMeshPro>();
            }
            foreach (var dropdown in prefab.GetComponentsInChildren<TMPro.TMP_Dropdown>(true))
            {
                if (dropdown.captionText == null) dropdown.captionText = Child<TMPro.TextMeshProUGUI>(dropdown, "Label");
                if (dropdown.template == null) dropdown.template = Child<RectTransform>(dropdown, "Template");
            }
            foreach (var slider in prefab.GetComponentsInChildren<UnityEngine.UI.Slider>(true))
            {
                if (slider.fillRect == null) slider.fillRect = Child<RectTransform>(slider, "Fill");
                if (slider.handleRect == null) slider.handleRect = Child<RectTransform>(slider, "Handle");
            }
        }

        static T Child<T>(Component parent, string name) where T : Component
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent.transform, false);
            return typeof(T) == typeof(RectTransform) ? (T)(Component)go.transform : go.AddComponent<T>();
        }

        static T Get<T>(object target, string field)
        {
            for (var t = target.GetType(); t != null; t = t.BaseType)
                if (t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly) is FieldInfo f)
                    return (T)f.GetValue(target);
            throw new MissingFieldException(target.GetType().Name, field);
        }

        static UnityEngine.UI.Toggle Toggle(GameObject parent, string name, UnityEngine.UI.ToggleGroup group)
        {
            var toggle = Child<UnityEngine.UI.Toggle>(parent.transform, name);
            toggle.group = group;
            return toggle;
        }

        /// <summary>Toggles that work as one group: they move under a common parent holding the ToggleGroup.</summary>
        static void Group(Component owner, params string[] fields)
        {
            var group = Child<UnityEngine.UI.ToggleGroup>(owner.transform, string.Join(" ", fields));
            foreach (var field in fields)
            {
                var toggle = Get<UnityEngine.UI.Toggle>(owner, field);
                toggle.transform.SetParent(group.transform, false);
                toggle.group = group;
            }
        }

        /// <summary>A text that sits in its own badge object, which the code shows or hides.</summary>
        static void InBadge(Component text)
        {
            var badge = new GameObject("Badge", typeof(RectTransform));
            badge.transform.SetParent(text.transform.parent, false);
            text.transform.SetParent(badge.transform, false);
        }

        /// <summary>A keyboard key: its highlight image first, then its label; a function key also says its function.</summary>
        static void Key(GameObject board, string label, string function)
        {
            var key = new GameObject(label, typeof(RectTransform));
            key.transform.SetParent(board.transform, false);
            Child<UnityEngine.UI.Image>(key.transform, "Highlight");
            Child<TMPro.TextMeshProUGUI>(key.transform, "Label").text = label;
            key.AddComponent<UnityEngine.UI.Button>();
            var state = key.AddComponent(SceneBuilder.Find("Elrenex._App.Features.CLIENT.TORREBEX_KEYBOARD.Scripts.StateButton"));
            var typeKey = state.GetType().GetField("typeKey", BindingFlags.Instance | BindingFlags.NonPublic);
            typeKey.SetValue(state, Enum.Parse(typeKey.FieldType, function == null ? "Value" : "Function"));
            if (function == null) return;
            var func = key.AddComponent(SceneBuilder.Find("Elrenex._App.Features.CLIENT.TORREBEX_KEYBOARD.Scripts.KeyboardKeyFunc"));
            var field = func.GetType().GetField("buttonFunction", BindingFlags.Instance | BindingFlags.NonPublic);
            field.SetValue(func, Enum.Parse(field.FieldType, function));
        }

        static void Options(TMPro.TMP_Dropdown dropdown, IEnumerable<string> options) => dropdown.AddOptions(options.ToList());

        /// <summary>A link the prefab makes from a control's event to a method or property of another component.</summary>
        static void Link(GameObject holder, Component source, string eventName, Component target, string member)
        {
            var link = holder.AddComponent<PrefabLink>();
            link.source = source;
            link.eventName = eventName;
            link.target = target;
            link.member = member;
        }

        /// <summary>Serialized fields of the project's own component types, and its lists' cell-view fields.</summary>
        static IEnumerable<FieldInfo> OwnReferences(Type type)
        {
            for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField))) && (f.FieldType.Assembly == SceneBuilder.Game || CellViewOf(f) != null)
                        && typeof(Component).IsAssignableFrom(f.FieldType) && !f.FieldType.IsInterface)
                        yield return f;
        }
    }

    /// <summary>
    /// A prefab's persistent event listener or UnityWeld binding from a control to a component: when the copy wakes,
    /// the source's event (onClick, onValueChanged) calls the target's method or sets its property with the value.
    /// </summary>
    public sealed class PrefabLink : MonoBehaviour
    {
        public Component source;
        public string eventName;
        public Component target;
        public string member;

        void Awake()
        {
            var ev = source.GetType().GetField(eventName)?.GetValue(source) ?? source.GetType().GetProperty(eventName)?.GetValue(source);
            var add = ev.GetType().GetMethod("AddListener");
            var action = add.GetParameters()[0].ParameterType;
            var listener = action.IsGenericType
                ? typeof(PrefabLink).GetMethod(nameof(Listener), BindingFlags.Instance | BindingFlags.NonPublic).MakeGenericMethod(action.GetGenericArguments()).Invoke(this, null)
                : (UnityEngine.Events.UnityAction)(() => Call(null));
            add.Invoke(ev, new[] { listener });
        }

        UnityEngine.Events.UnityAction<T> Listener<T>() => value => Call(value);

        void Call(object value)
        {
            var type = target.GetType();
            if (type.GetProperty(member) is PropertyInfo property) property.SetValue(target, value);
            else
            {
                var method = type.GetMethod(member, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                method.Invoke(target, method.GetParameters().Length == 0 ? null : new[] { value });
            }
        }
    }
}
