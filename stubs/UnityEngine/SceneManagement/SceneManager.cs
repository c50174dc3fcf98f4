// Stand-in for UnityEngine.SceneManagement.SceneManager: loads and unloads scenes by name or index. Scenes are not
// written here, so a loaded scene holds what the host builds in it (sceneBuilding), else nothing; loading finishes in
// the next frame, and the first scene raises sceneLoaded at the first frame, as in Unity.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        static readonly List<SceneInfo> s_Scenes = new List<SceneInfo>();
        static int s_NextHandle = 1, s_Active;
        static SceneInfo s_DontDestroy;

        static string[] s_BuildScenes;
        static string s_FirstScene;

        /// <summary>The build settings' scene names by build index: as the host names them (SetBuildScenes), else env
        /// ELRENEX_BUILD_SCENES, comma-separated (the project's scenes are not written here, so the run says what
        /// they are called).</summary>
        static string[] BuildScenes => s_BuildScenes ?? (System.Environment.GetEnvironmentVariable("ELRENEX_BUILD_SCENES") ?? "")
            .Split(',', System.StringSplitOptions.RemoveEmptyEntries | System.StringSplitOptions.TrimEntries);

        /// <summary>Name of the scene the program starts in (env ELRENEX_SCENE, else as the host names it, else build
        /// scene 0, else "Main").</summary>
        static string FirstSceneName => System.Environment.GetEnvironmentVariable("ELRENEX_SCENE") is string s && s.Length > 0 ? s
            : s_FirstScene ?? (BuildScenes.Length > 0 ? BuildScenes[0] : "Main");

        /// <summary>The stand-in's own, for the host: names the build settings' scenes and the scene the program is
        /// in (until EngineLoop.Reset); the first scene, if made already, takes that name and index.</summary>
        public static void SetBuildScenes(string[] names, string firstScene)
        {
            s_BuildScenes = names;
            s_FirstScene = firstScene;
            // The scene is renamed only when it is the single scene and it is active, as after
            // EnsureFirstScene; once other scenes exist, nothing is changed.
            if (s_Scenes.Count == 1 && s_Scenes[0].handle == s_Active)
            {
                s_Scenes[0].name = FirstSceneName;
                s_Scenes[0].buildIndex = Math.Max(0, BuildSceneIndex(FirstSceneName));
                s_Scenes[0].path = $"Assets/Scenes/{FirstSceneName}.unity";
            }
        }

        /// <summary>The stand-in's own, for the host: scenes are not written here, so the host makes what a scene
        /// holds while it loads (objects made then go into it, and wake before sceneLoaded, as a scene's do).</summary>
        public static event UnityAction<Scene> sceneBuilding;

        static string BuildSceneName(int index) => index >= 0 && index < BuildScenes.Length ? BuildScenes[index] : $"Scene{index}";
        static int BuildSceneIndex(string name) => System.Array.IndexOf(BuildScenes, name);

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        internal static SceneInfo Find(int handle) => handle == s_DontDestroy?.handle ? s_DontDestroy : s_Scenes.FirstOrDefault(s => s.handle == handle);

        internal static void EnsureFirstScene()
        {
            if (s_Scenes.Count > 0) return;
            var first = New(FirstSceneName, Math.Max(0, BuildSceneIndex(FirstSceneName)));
            first.loaded = true;
            s_Active = first.handle;
        }

        internal static void RaiseFirstSceneLoaded()
        {
            EnsureFirstScene();
            try { sceneLoaded?.Invoke(GetActiveScene(), LoadSceneMode.Single); }
            catch (System.Exception e) { Debug.LogException(e); }
        }

        internal static void Reset()
        {
            s_Scenes.Clear();
            s_DontDestroy = null;
            s_Active = 0;
            s_BuildScenes = null;
            s_FirstScene = null;
            sceneBuilding = null;
        }

        static SceneInfo New(string name, int buildIndex)
        {
            var info = new SceneInfo { handle = s_NextHandle++, name = name, buildIndex = buildIndex, path = $"Assets/Scenes/{name}.unity" };
            s_Scenes.Add(info);
            return info;
        }

        internal static Scene DontDestroyOnLoadScene
        {
            get
            {
                s_DontDestroy ??= new SceneInfo { handle = s_NextHandle++, name = "DontDestroyOnLoad", buildIndex = -1, path = "", loaded = true };
                return new Scene(s_DontDestroy.handle);
            }
        }

        public static int sceneCount => s_Scenes.Count(s => s.loaded);
        public static int loadedSceneCount => sceneCount;
        public static int sceneCountInBuildSettings => Math.Max(BuildScenes.Length, s_Scenes.Count == 0 ? 1 : s_Scenes.Max(s => s.buildIndex) + 1);

        public static Scene GetActiveScene() { EnsureFirstScene(); return new Scene(s_Active); }
        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded) return false;
            var old = GetActiveScene();
            s_Active = scene.handle;
            if (old != scene) activeSceneChanged?.Invoke(old, scene);
            return true;
        }
        public static Scene GetSceneAt(int index) => new Scene(s_Scenes.Where(s => s.loaded).ElementAt(index).handle);
        public static Scene GetSceneByName(string name) => new Scene(s_Scenes.FirstOrDefault(s => s.loaded && (s.name == name || s.path == name))?.handle ?? 0);
        public static Scene GetSceneByPath(string scenePath) => GetSceneByName(scenePath);
        public static Scene GetSceneByBuildIndex(int buildIndex) => new Scene(s_Scenes.FirstOrDefault(s => s.loaded && s.buildIndex == buildIndex)?.handle ?? 0);
        /// <summary>
        /// Names need not be unique here, so a second scene of the same name is made, whereas Unity
        /// throws for a name already in use.
        /// </summary>
        public static Scene CreateScene(string sceneName)
        {
            var info = New(sceneName, -1);
            info.loaded = true;
            return new Scene(info.handle);
        }
        /// <summary>
        /// The parameters, and so localPhysicsMode, are ignored.
        /// </summary>
        public static Scene CreateScene(string sceneName, CreateSceneParameters parameters) => CreateScene(sceneName);

        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            if (go.transform.parent != null) { Debug.LogError("Gameobject is not a root in a scene"); return; }
            go.MoveToScene(scene);
        }

        public static void LoadScene(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode) => LoadSceneAsync(sceneName, mode);
        public static Scene LoadScene(string sceneName, LoadSceneParameters parameters) => Load(sceneName, -1, parameters.loadSceneMode).Item2;
        public static void LoadScene(int sceneBuildIndex) => LoadSceneAsync(sceneBuildIndex, LoadSceneMode.Single);
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) => LoadSceneAsync(sceneBuildIndex, mode);
        public static Scene LoadScene(int sceneBuildIndex, LoadSceneParameters parameters) => Load(null, sceneBuildIndex, parameters.loadSceneMode).Item2;
        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) => Load(sceneName, -1, mode).Item1;
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneParameters parameters) => Load(sceneName, -1, parameters.loadSceneMode).Item1;
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => LoadSceneAsync(sceneBuildIndex, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) => Load(null, sceneBuildIndex, mode).Item1;
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneParameters parameters) => Load(null, sceneBuildIndex, parameters.loadSceneMode).Item1;

        static (AsyncOperation, Scene) Load(string name, int index, LoadSceneMode mode)
        {
            EnsureFirstScene();
            // Unlike Unity, which refuses scenes absent from the build settings, any name loads
            // here. An unknown name reuses the index of a scene of that name, else takes one past
            // the highest: with no build scenes and only the first scene at 0, loading "Level"
            // gets index 1. An index out of range gets a made-up name, so index 5 with two build
            // scenes loads "Scene5".
            if (name == null) name = BuildSceneName(index);
            else if (BuildSceneIndex(name) >= 0) index = BuildSceneIndex(name);
            else index = s_Scenes.FirstOrDefault(s => s.name == name)?.buildIndex ?? (s_Scenes.Count(s => s.buildIndex >= 0) == 0 ? 0 : s_Scenes.Max(s => s.buildIndex) + 1);
            var info = New(name, index);
            AsyncOperation op = null;
            op = new AsyncOperation(() =>
            {
                if (!op.allowSceneActivation) { op.progress = 0.9f; return false; }
                Finish(info, mode);
                return true;
            });
            return (op, new Scene(info.handle));
        }

        static void Finish(SceneInfo info, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
                foreach (var s in s_Scenes.Where(s => s.loaded && s != info).ToList()) Unload(s);
            info.loaded = true;
            Time.s_LevelLoadTime = Time.s_Time;
            if (mode == LoadSceneMode.Single) SetActiveScene(new Scene(info.handle));
            if (sceneBuilding != null)
            {
                int active = s_Active;
                s_Active = info.handle;
                try { sceneBuilding(new Scene(info.handle)); }
                catch (Exception e) { Debug.LogException(e); }
                finally { if (Find(active)?.loaded == true) s_Active = active; }
            }
            sceneLoaded?.Invoke(new Scene(info.handle), mode);
        }

        static void Unload(SceneInfo info)
        {
            foreach (var go in new Scene(info.handle).GetRootGameObjects()) Lifecycle.DestroyNow(go);
            info.loaded = false;
            s_Scenes.Remove(info);
            sceneUnloaded?.Invoke(new Scene(info.handle));
        }

        public static AsyncOperation UnloadSceneAsync(Scene scene) => UnloadSceneAsync(scene, UnloadSceneOptions.None);
        public static AsyncOperation UnloadSceneAsync(Scene scene, UnloadSceneOptions options)
        {
            var info = scene.Info;
            if (info == null || !info.loaded) return null;
            // Unity refuses to unload the last loaded scene, but here it goes ahead; options are
            // ignored.
            return new AsyncOperation(() =>
            {
                bool wasActive = info.handle == s_Active;
                Unload(info);
                if (wasActive && s_Scenes.Any(s => s.loaded)) SetActiveScene(new Scene(s_Scenes.First(s => s.loaded).handle));
                return true;
            });
        }
        public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));
        public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex) => UnloadSceneAsync(GetSceneByBuildIndex(sceneBuildIndex));
        public static AsyncOperation UnloadSceneAsync(string sceneName, UnloadSceneOptions options) => UnloadSceneAsync(GetSceneByName(sceneName), options);
        public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex, UnloadSceneOptions options) => UnloadSceneAsync(GetSceneByBuildIndex(sceneBuildIndex), options);
        public static bool UnloadScene(Scene scene) { var info = scene.Info; if (info == null || !info.loaded) return false; Unload(info); return true; }
        public static bool UnloadScene(string sceneName) => UnloadScene(GetSceneByName(sceneName));
    }
}
