/*
 * Builds a list of stage-light timeline JSON files from a StreamingAssets subfolder, shows them in
 * a dropdown, and hands the selected one to EnvironmentManager to play or stop. Loading runs as a
 * coroutine. When the StreamingAssets path is a URL, it reads a manifest text file and fetches
 * each listed file with UnityWebRequest; otherwise it scans the folder on disk. Both paths feed
 * AddTimeline, which fills the shared timelines list; the list is then sorted by display name and
 * pushed into the dropdown. The button handlers and SetUiInteractable read the selected index, the
 * isLoading flag and the list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Elrenex._App.Core._Shared.WORLD_PLAYLIST.Scripts;
using Elrenex._App.Shared.IN_GAME_DATA.Scripts.Environments;
using TORREBEX.UI.Components;
using TMPro;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

using Elrenex.Core.Ioc;
using Application = UnityEngine.Application;

namespace Elrenex._App.Core.UI.MusicScreen
{
    [Injectable(Scope.CLIENT_ROOT)]
    public class MusicScreen : TORREBEX.UI.Components.Screen
    {
        // Single entry point for the Stage Light timeline. Discover the JSON files under
        // StreamingAssets and connect Dropdown > Play / Stop.
        private const string LogPrefix = "[MusicScreen/StageLightTimeline]";
        private const string DefaultTimelinePrefix = "timeline_";

        /// <summary>
        /// Set in Awake and cleared in OnDestroy only if it still points at this object, so an
        /// instance that has already replaced it is not wiped.
        /// </summary>
        public static MusicScreen Instance { get; private set; }

        /// <summary>
        /// Folder under StreamingAssets that is scanned or holds the manifest.
        /// NormalizeManifestRelativePath also puts it in front of manifest lines that lack it.
        /// </summary>
        [SerializeField] private string streamingAssetsSubfolder = "NCS";
        [SerializeField] private string manifestFileName = "manifest.txt";
        /// <summary>
        /// Files must start with this, ignoring case, to be listed, and it is stripped from the
        /// display name. A blank value accepts every .json file.
        /// </summary>
        [SerializeField] private string timelineFilePrefix = DefaultTimelinePrefix;
        [SerializeField] private bool loadOnEnable = true;

        [Header("UI")]
        [SerializeField] private TMP_Dropdown listMusticDropdown;
        [SerializeField] private Button playButton;
        [SerializeField] private Button stopButton;
        [SerializeField] private Button reloadButton;
        [SerializeField] private TMP_Text messageText;

        [Header("Stage Light Timeline")]
        [SerializeField] private EnvironmentManager environmentManager;
        /// <summary>
        /// Negative values are raised to 0 when playback starts.
        /// </summary>
        [SerializeField] private float playbackStartTimeSec = 0f;

        private readonly List<TimelineEntry> timelines = new List<TimelineEntry>();
        /// <summary>
        /// Handle of the running load, so RefreshTimelineList can stop it before starting another;
        /// the routine sets it back to null when it finishes.
        /// </summary>
        private Coroutine loadRoutine;
        /// <summary>
        /// Reset to 0 on each reload and clamped to the list size before use.
        /// </summary>
        private int selectedTimelineIndex = 0;
        private bool isLoading;

        private void Awake()
        {
            // Load timeline JSON from StreamingAssets, then forward playback to
            // EnvironmentManager.
            Instance = this;
            // Binding comes before registering so that listeners attach to children found by name
            // when the inspector fields are empty.
            BindUiReferences();
            RegisterUiEvents();
        }

        private void OnEnable()
        {
            if (loadOnEnable)
            {
                // Runs on every enable, so reopening the screen reloads the list.
                RefreshTimelineList();
            }
        }

        private void OnDestroy()
        {
            UnregisterUiEvents();

            if (loadRoutine != null)
            {
                StopCoroutine(loadRoutine);
                loadRoutine = null;
            }

            if (Instance == this)
            {
                Instance = null;
            }
        }

        public void RefreshTimelineList()
        {
            if (loadRoutine != null)
            {
                // Stopping the previous load first keeps two routines from both clearing and
                // appending to the same timelines list.
                StopCoroutine(loadRoutine);
            }

            loadRoutine = StartCoroutine(LoadTimelineListRoutine());
        }

        public void PlaySelectedTimeline()
        {
            if (!TryGetSelectedTimeline(out var timeline))
            {
                SetMessage("No timeline selected.");
                return;
            }

            if (!ResolveEnvironmentManager())
            {
                SetMessage("EnvironmentManager not found.");
                Debug.LogWarning($"{LogPrefix} Play rejected: EnvironmentManager not found.");
                return;
            }

            float startTimeSec = Mathf.Max(0f, playbackStartTimeSec);
            // SourceId is the file name without its extension, so it keeps the prefix that
            // DisplayName drops.
            bool started = environmentManager.SetTimeline(timeline.Json, startTimeSec, timeline.SourceId);
            // A false return from SetTimeline is reported to the user as the environment not being
            // ready.
            SetMessage(started ? "Playing timeline: " + timeline.DisplayName : "Environment is not ready.");
            Debug.Log($"{LogPrefix} Play result={started} sourceId={timeline.SourceId} startTime={startTimeSec:F3} file={timeline.FileName}");
        }

        public void StopStageLightTimeline()
        {
            if (!ResolveEnvironmentManager())
            {
                SetMessage("EnvironmentManager not found.");
                Debug.LogWarning($"{LogPrefix} Stop rejected: EnvironmentManager not found.");
                return;
            }

            environmentManager.StopStageLightTimeline();
            SetMessage("Stage light timeline stopped.");
            Debug.Log($"{LogPrefix} Stop");
        }

        private IEnumerator LoadTimelineListRoutine()
        {
            // The list is cleared and Play and the dropdown are disabled before the first yield,
            // so neither can act on a half-filled list.
            isLoading = true;
            timelines.Clear();
            selectedTimelineIndex = 0;
            SetUiInteractable();
            SetMessage("Loading timelines...");

            bool loaded;
            // The callback is the only way the nested routine hands back its result. loaded starts
            // false and stays false if the callback never runs.
            if (RequiresStreamingAssetsWebRequest())
            {
                loaded = false;
                yield return LoadTimelinesFromManifestRoutine(value =>
                {
                    loaded = value;
                });
            }
            else
            {
                loaded = LoadTimelinesFromDirectory();
            }

            // Order on screen is by display name ignoring case, not file or manifest order. For
            // example, timeline_B.json and timeline_a.json show as a, then B.
            timelines.Sort((left, right) => string.Compare(left.DisplayName, right.DisplayName, StringComparison.OrdinalIgnoreCase));
            PopulateDropdown();
            isLoading = false;
            SetUiInteractable();
            // Both the flag and the count must pass. A manifest holding only comment lines reports
            // "No timeline json found."
            SetMessage(loaded && timelines.Count > 0
                ? $"Loaded {timelines.Count} timeline(s)."
                : "No timeline json found.");
            loadRoutine = null;
        }

        private bool LoadTimelinesFromDirectory()
        {
            string folderPath = Path.Combine(Application.streamingAssetsPath, streamingAssetsSubfolder);
            if (!Directory.Exists(folderPath))
            {
                Debug.LogWarning($"[MusicScreen/StageLightTimeline] Timeline folder not found: {folderPath}");
                return false;
            }

            // Only the folder's top level is searched; subfolders are ignored.
            string[] filePaths = Directory.GetFiles(folderPath, "*.json", SearchOption.TopDirectoryOnly);
            for (int i = 0; i < filePaths.Length; i++)
            {
                string filePath = filePaths[i];
                string fileName = Path.GetFileName(filePath);
                if (!IsTimelineFileName(fileName))
                {
                    continue;
                }

                // A file that fails to read is logged and skipped, so the remaining files still
                // load.
                try
                {
                    string json = File.ReadAllText(filePath);
                    AddTimeline(fileName, filePath, json);
                }
                catch (Exception ex)
                {
                    Debug.LogWarning($"[MusicScreen/StageLightTimeline] Failed to read timeline file={fileName}: {ex.Message}");
                }
            }

            Debug.Log($"{LogPrefix} Directory scan path={folderPath} timelines={timelines.Count}");
            // Success means at least one timeline was added, not merely that the folder exists.
            return timelines.Count > 0;
        }

        private IEnumerator LoadTimelinesFromManifestRoutine(Action<bool> onComplete)
        {
            // The manifest lives at subfolder/manifestFileName relative to StreamingAssets; with
            // the defaults that is NCS/manifest.txt.
            string relativeManifestPath = CombineStreamingAssetsRelativePath(streamingAssetsSubfolder, manifestFileName);
            string manifestUri = BuildStreamingAssetsUri(relativeManifestPath);
            using (UnityWebRequest manifestRequest = UnityWebRequest.Get(manifestUri))
            {
                yield return manifestRequest.SendWebRequest();
                if (!IsRequestSuccess(manifestRequest))
                {
                    Debug.LogWarning($"[MusicScreen/StageLightTimeline] Failed to load manifest uri={manifestUri}: {manifestRequest.error}");
                    onComplete?.Invoke(false);
                    yield break;
                }

                string manifestText = manifestRequest.downloadHandler.text;
                // Splitting on both characters with RemoveEmptyEntries handles LF and CRLF endings
                // alike. Lines starting with # are treated as comments.
                string[] lines = manifestText.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < lines.Length; i++)
                {
                    string trimmed = lines[i].Trim();
                    if (string.IsNullOrWhiteSpace(trimmed) || trimmed.StartsWith("#", StringComparison.Ordinal))
                    {
                        continue;
                    }

                    // Backslashes become slashes so Path.GetFileName and the URI builder both see
                    // one separator style.
                    string normalizedLine = trimmed.Replace('\\', '/');
                    string fileName = Path.GetFileName(normalizedLine);
                    if (!IsTimelineFileName(fileName))
                    {
                        continue;
                    }

                    string timelineUri = BuildStreamingAssetsUri(NormalizeManifestRelativePath(normalizedLine));
                    // Files are fetched one after another, in manifest order. A file that fails is
                    // logged and skipped inside LoadTimelineJsonRoutine without stopping the loop.
                    yield return LoadTimelineJsonRoutine(timelineUri, fileName);
                }
            }

            Debug.Log($"{LogPrefix} Manifest scan uri={manifestUri} timelines={timelines.Count}");
            // As in the directory path, success means at least one timeline was added.
            onComplete?.Invoke(timelines.Count > 0);
        }

        private IEnumerator LoadTimelineJsonRoutine(string uri, string fileName)
        {
            using (UnityWebRequest request = UnityWebRequest.Get(uri))
            {
                yield return request.SendWebRequest();
                if (!IsRequestSuccess(request))
                {
                    Debug.LogWarning($"[MusicScreen/StageLightTimeline] Failed to load timeline uri={uri}: {request.error}");
                    yield break;
                }

                // The request URI is kept as the entry's source path.
                AddTimeline(fileName, uri, request.downloadHandler.text);
            }
        }

        private void AddTimeline(string fileName, string sourcePath, string json)
        {
            // Empty or whitespace-only content is dropped; the JSON itself is not parsed here.
            if (string.IsNullOrWhiteSpace(json))
            {
                Debug.LogWarning($"[MusicScreen/StageLightTimeline] Timeline json is empty file={fileName}");
                return;
            }

            // With the default prefix, timeline_Song.json gets the display name Song.
            string displayName = Path.GetFileNameWithoutExtension(fileName);
            if (!string.IsNullOrWhiteSpace(timelineFilePrefix) && displayName.StartsWith(timelineFilePrefix, StringComparison.OrdinalIgnoreCase))
            {
                displayName = displayName.Substring(timelineFilePrefix.Length);
            }

            timelines.Add(new TimelineEntry(displayName, fileName, sourcePath, json));
        }

        private void PopulateDropdown()
        {
            if (listMusticDropdown == null)
            {
                return;
            }

            listMusticDropdown.ClearOptions();
            List<string> options = new List<string>(timelines.Count);
            for (int i = 0; i < timelines.Count; i++)
            {
                options.Add(timelines[i].DisplayName);
            }

            listMusticDropdown.AddOptions(options);
            // The index is clamped because the list may have shrunk. Since each load resets it to
            // 0, the first entry is selected after a reload.
            listMusticDropdown.value = timelines.Count > 0
                ? Mathf.Clamp(selectedTimelineIndex, 0, timelines.Count - 1)
                : 0;
            listMusticDropdown.RefreshShownValue();
        }

        /// <summary>
        /// Each listener added here has a matching RemoveListener in UnregisterUiEvents, which
        /// OnDestroy calls.
        /// </summary>
        private void RegisterUiEvents()
        {
            if (listMusticDropdown != null)
            {
                listMusticDropdown.onValueChanged.AddListener(OnTimelineDropdownChanged);
            }

            if (playButton != null)
            {
                playButton.onClick.AddListener(PlaySelectedTimeline);
            }

            if (stopButton != null)
            {
                stopButton.onClick.AddListener(StopStageLightTimeline);
            }

            if (reloadButton != null)
            {
                reloadButton.onClick.AddListener(RefreshTimelineList);
            }
        }

        private void UnregisterUiEvents()
        {
            if (listMusticDropdown != null)
            {
                listMusticDropdown.onValueChanged.RemoveListener(OnTimelineDropdownChanged);
            }

            if (playButton != null)
            {
                playButton.onClick.RemoveListener(PlaySelectedTimeline);
            }

            if (stopButton != null)
            {
                stopButton.onClick.RemoveListener(StopStageLightTimeline);
            }

            if (reloadButton != null)
            {
                reloadButton.onClick.RemoveListener(RefreshTimelineList);
            }
        }

        private void OnTimelineDropdownChanged(int index)
        {
            selectedTimelineIndex = index;
        }

        private bool TryGetSelectedTimeline(out TimelineEntry timeline)
        {
            timeline = null;
            // An empty list returns false. Otherwise the stored index is clamped back into range;
            // for example, index 5 with 3 entries becomes 2.
            if (timelines.Count <= 0)
            {
                return false;
            }

            selectedTimelineIndex = Mathf.Clamp(selectedTimelineIndex, 0, timelines.Count - 1);
            timeline = timelines[selectedTimelineIndex];
            return timeline != null;
        }

        /// <summary>
        /// Searches the scene only when the field is unset, and caches whatever it finds for later
        /// calls.
        /// </summary>
        private bool ResolveEnvironmentManager()
        {
            if (environmentManager != null)
            {
                return true;
            }

            environmentManager = FindAnyObjectByType<EnvironmentManager>();
            return environmentManager != null;
        }

        private bool IsTimelineFileName(string fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName) || !fileName.EndsWith(".json", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            // The prefix match ignores case, so TIMELINE_x.json passes with the default prefix.
            return string.IsNullOrWhiteSpace(timelineFilePrefix)
                || fileName.StartsWith(timelineFilePrefix, StringComparison.OrdinalIgnoreCase);
        }

        private bool RequiresStreamingAssetsWebRequest()
        {
            // A scheme separator in the StreamingAssets path selects the
            // manifest-and-UnityWebRequest route instead of the file system.
            return Application.streamingAssetsPath.Contains("://");
        }

        private string NormalizeManifestRelativePath(string manifestLine)
        {
            // Lines are taken relative to the subfolder unless they already start with it. With
            // NCS, a.json becomes NCS/a.json, while NCS/a.json is left as is.
            string normalized = manifestLine.Replace('\\', '/').TrimStart('/');
            string prefix = streamingAssetsSubfolder.Replace('\\', '/').Trim('/');
            if (string.IsNullOrEmpty(prefix) || normalized.StartsWith(prefix + "/", StringComparison.OrdinalIgnoreCase))
            {
                return normalized;
            }

            return CombineStreamingAssetsRelativePath(prefix, normalized);
        }

        private static string CombineStreamingAssetsRelativePath(string left, string right)
        {
            // Slashes are trimmed from both sides so the join never doubles or drops one. When one
            // side is empty, the other is returned alone.
            string normalizedLeft = (left ?? string.Empty).Replace('\\', '/').Trim('/');
            string normalizedRight = (right ?? string.Empty).Replace('\\', '/').Trim('/');
            if (string.IsNullOrEmpty(normalizedLeft))
            {
                return normalizedRight;
            }

            if (string.IsNullOrEmpty(normalizedRight))
            {
                return normalizedLeft;
            }

            return normalizedLeft + "/" + normalizedRight;
        }

        private static string BuildStreamingAssetsUri(string relativePath)
        {
            string root = Application.streamingAssetsPath.Replace('\\', '/').TrimEnd('/');
            string normalized = (relativePath ?? string.Empty).Replace('\\', '/').TrimStart('/');
            if (root.Contains("://"))
            {
                return root + "/" + normalized;
            }

            string combined = Path.Combine(Application.streamingAssetsPath, normalized).Replace('\\', '/');
            return "file:///" + combined;
        }

        private static bool IsRequestSuccess(UnityWebRequest request)
        {
            // Any result other than Success, including connection and protocol errors, counts as a
            // failure.
            return request.result == UnityWebRequest.Result.Success;
        }

        /// <summary>
        /// Inspector references take priority. Children are searched by exact GameObject name only
        /// for fields left empty.
        /// </summary>
        private void BindUiReferences()
        {
            if (listMusticDropdown == null)
            {
                listMusticDropdown = FindChildComponentByName<TMP_Dropdown>("ListMustic");
            }

            if (playButton == null)
            {
                playButton = FindChildComponentByName<Button>("Play");
            }

            if (stopButton == null)
            {
                stopButton = FindChildComponentByName<Button>("Stop");
            }

            if (reloadButton == null)
            {
                // Tries a child named ReloadData first and falls back to Reload.
                reloadButton = FindChildComponentByName<Button>("ReloadData") ?? FindChildComponentByName<Button>("Reload");
            }

            if (messageText == null)
            {
                // Tries a child named Message first and falls back to Mesage.
                messageText = FindChildComponentByName<TMP_Text>("Message") ?? FindChildComponentByName<TMP_Text>("Mesage");
            }
        }

        private T FindChildComponentByName<T>(string objectName) where T : Component
        {
            // Inactive children are included. The first name match is returned, or null when there
            // is none.
            T[] components = GetComponentsInChildren<T>(true);
            for (int i = 0; i < components.Length; i++)
            {
                if (components[i].gameObject.name == objectName)
                {
                    return components[i];
                }
            }

            return null;
        }

        private void SetUiInteractable()
        {
            // Stop and Reload stay usable with an empty list, while Play and the dropdown also
            // need at least one timeline.
            bool hasTimeline = timelines.Count > 0;
            if (listMusticDropdown != null)
            {
                listMusticDropdown.interactable = !isLoading && hasTimeline;
            }

            if (playButton != null)
            {
                playButton.interactable = !isLoading && hasTimeline;
            }

            if (stopButton != null)
            {
                stopButton.interactable = !isLoading;
            }

            if (reloadButton != null)
            {
                reloadButton.interactable = !isLoading;
            }
        }

        private void SetMessage(string message)
        {
            if (messageText == null)
            {
                return;
            }

            messageText.text = message ?? string.Empty;
            // The label's GameObject is hidden whenever the message is blank.
            messageText.gameObject.SetActive(!string.IsNullOrWhiteSpace(messageText.text));
        }

        /// <summary>
        /// Read-only record for each loaded file. SourceId is the value passed to
        /// EnvironmentManager to identify the timeline.
        /// </summary>
        private sealed class TimelineEntry
        {
            public TimelineEntry(string displayName, string fileName, string sourcePath, string json)
            {
                DisplayName = displayName;
                FileName = fileName;
                SourcePath = sourcePath;
                Json = json;
                SourceId = Path.GetFileNameWithoutExtension(fileName);
            }

            public string DisplayName { get; }
            public string FileName { get; }
            public string SourcePath { get; }
            public string Json { get; }
            public string SourceId { get; }
        }
    }
}
