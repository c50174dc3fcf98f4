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
            ["RENLELOR.Features.MainMenu.SocialPanel"] = new[] { "RENLELOR.Features.MainMenu.Profiles.ProfilePanelController" },
            ["RENLELOR.Features.Loading.LoadingWorldProgressScreen"] = new[] { "RENLELOR.Features.Loading.LoadingWorldProgressController" },
            ["RENLELOR.Features.MainMenu.WorldDetailWindow"] = new[] { "RENLELOR.Features.MainMenu.WorldDetailController" },
            ["RENLELOR.Features.MainMenu.AvatarDetailWindow"] = new[] { "RENLELOR.Features.MainMenu.Avatars.AvatarDetailController" },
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

        static Type[] SafeTypes()
        {
            try { return SceneBuilder.Game.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); }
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
        static GameObject MakePrefab(SceneBuilder scene, GameObject parent, Type element, IEnumerable<Type> controllers, int depth = 0)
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
                    var local = go.GetComponent(f.FieldType);
                    if (local == null && !f.FieldType.IsAbstract && depth < 2)
                        local = MakePrefab(scene, go, f.FieldType, Enumerable.Empty<Type>(), depth + 1).GetComponent(f.FieldType);
                    if (local != null) f.SetValue(c, local);
                }
                scene.Fill(c, 1);
            }
            return go;
        }

        /// <summary>
        /// UI objects and controls as Unity's UI menu makes them: a RectTransform on each, a button with its Image and label, a toggle with its background,
        /// checkmark and label, an input field with its text and placeholder, a dropdown with its caption and template,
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
                if (input.textComponent == null) input.textComponent = Child<TMPro.TextMeshProUGUI>(input, "Text");
                if (input.placeholder == null) input.placeholder = Child<TMPro.TextMeshProUGUI>(input, "Placeholder");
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

        /// <summary>Serialized fields of the project's own component types.</summary>
        static IEnumerable<FieldInfo> OwnReferences(Type type)
        {
            for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField))) && f.FieldType.Assembly == SceneBuilder.Game
                        && typeof(Component).IsAssignableFrom(f.FieldType) && !f.FieldType.IsInterface)
                        yield return f;
        }
    }
}
