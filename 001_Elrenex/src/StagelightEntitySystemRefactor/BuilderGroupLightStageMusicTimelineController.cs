/*
 * Drives a music-synchronised stage-light show from a Unity UI. It pairs each audio file with a
 * timeline_<name>.json file, taken from Resources or StreamingAssets, and lists the pairs in a
 * TMP_Dropdown. On Play it loads the clip, parses the timeline and hands the parsed cues to a
 * StageLightTimelineAuthoring while an AudioSource plays. Loading runs as a coroutine that refills
 * m_Musics, may swap the highest-versioned stage layout JSON into a BuilderGroupLightAuthoring,
 * then sorts and repopulates the dropdown. Playback waits until EnsurePlaybackRuntimeReady
 * confirms scene references, layout data, ECS catalog entities and the GPU beam renderer, and
 * ReadyState reports how far that chain has got. Coroutine handles and the loading and playback
 * flags are shared state that gates the buttons and keeps loads and plays from overlapping.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Elrenex._App.Core._Shared.STAGE_LIGHT_SYSTEM.StagelightEntitySystemRefactor.Runtime.Timeline;
using TMPro;
using Unity.Entities;
using Unity.Collections;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace StagelightEntitySystemRefactor
{
    /// <summary>
    /// Unity refuses to add a second copy of this component to the same GameObject.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class BuilderGroupLightStageMusicTimelineController : MonoBehaviour
    {
        /// <summary>
        /// These are scene object names that RefreshStageLightRuntimeReferences looks up. A
        /// component found under one of these names replaces any reference assigned in the
        /// inspector, and RuntimeTimelineObjectName is also the name given to a timeline object
        /// created at play time.
        /// </summary>
        private const string RuntimeBuilderObjectName = "VLBE Builder Group Light";
        private const string RuntimeTimelineObjectName = "StageLightRefactorRunner";

        [Header("UI")]
        [SerializeField] private TMP_Dropdown listMusticDropdown;
        [SerializeField] private Button playButton;
        [SerializeField] private Button stopButton;
        [SerializeField] private Button reloadButton;
        [SerializeField] private TMP_Text messageText;

        [Header("Playback")]
        [SerializeField] private AudioSource audioSource;
        [SerializeField] private StageLightTimelineAuthoring timelineAuthoring;
        [SerializeField] private BuilderGroupLightAuthoring layoutAuthoring;

        [Header("Resource Source")]
        [SerializeField] private ResourceSource resourceSource = ResourceSource.StreamingAssets;
        /// <summary>
        /// These subfolders are relative to Application.streamingAssetsPath. Slashes are trimmed
        /// from the ends, and a blank value means the StreamingAssets root itself.
        /// </summary>
        [SerializeField] private string musicStreamingAssetsSubfolder = "NCS";
        [SerializeField] private string timelineStreamingAssetsSubfolder = "NCS";
        [SerializeField] private string layoutStreamingAssetsSubfolder = "NCS";
        /// <summary>
        /// The manifest is only read on the web-request path and is looked up in the music
        /// subfolder. Each line names one file, relative to that subfolder or to the
        /// StreamingAssets root.
        /// </summary>
        [SerializeField] private string streamingAssetsManifestFileName = "manifest.txt";
        /// <summary>
        /// These names are used only when the manifest is missing or yields no entries. Names
        /// without a .mp3, .wav or .ogg extension are dropped.
        /// </summary>
        [SerializeField] private string[] streamingAssetsFallbackAudioFileNames = new string[]
        {
            "Audio_test.mp3",
            "epshy - THE OWLS_12M.mp3"
        };
        /// <summary>
        /// Resources.LoadAll paths. NormalizeResourcesPath trims whitespace and outer slashes and
        /// turns backslashes into forward slashes.
        /// </summary>
        [SerializeField] private string resourcesMusicPath = "StageLight/Musics";
        [SerializeField] private string resourcesTimelinePath = "StageLight/Timelines";
        [SerializeField] private string resourcesLayoutPath = "StageLight/Layouts";
        /// <summary>
        /// Layout files must be named prefix + integer, for example stage_light_layout_v12.json for
        /// version 12. A blank prefix falls back to the default shown here.
        /// </summary>
        [SerializeField] private string layoutFilePrefix = "stage_light_layout_v";
        /// <summary>
        /// Start() passes showLayoutReloadMessage=false, so only this flag decides whether the
        /// first load looks for a layout. Reloads check reloadStageLayoutOnReload instead.
        /// </summary>
        [SerializeField] private bool loadStageLayoutOnStart = true;
        [SerializeField] private bool reloadStageLayoutOnReload = true;
        /// <summary>
        /// When this is false, EnsureStageLayoutForPlayback returns true at once and skips every
        /// layout check.
        /// </summary>
        [SerializeField] private bool requireStageLayoutForPlayback = true;
        /// <summary>
        /// ConfigureRuntimeRigMode(true) clears both creation flags. Creating an AudioSource
        /// additionally needs m_StrictRuntimeRigBinding to be false.
        /// </summary>
        [SerializeField] private bool createRuntimeTimelineAuthoringIfMissing;
        [SerializeField] private bool createRuntimeAudioSourceIfMissing;
        /// <summary>
        /// When no text object is found, one is created under the first Canvas in the scene. With
        /// no Canvas, messages go to the log instead.
        /// </summary>
        [SerializeField] private bool createRuntimeMessageIfMissing = true;

        [Header("Dropdown Layout")]
        [SerializeField] private bool normalizeListMusticDropdownLayout = true;
        /// <summary>
        /// The template height used is at least three item heights. With these defaults it is
        /// max(420, 72 × 3 = 216) = 420.
        /// </summary>
        [SerializeField] private float dropdownTemplateHeight = 420f;
        [SerializeField] private float dropdownItemHeight = 72f;
        [SerializeField] private float dropdownItemSpacing = 4f;
        [SerializeField] private float dropdownCaptionFontSizeMin = 28f;
        [SerializeField] private float dropdownCaptionFontSizeMax = 55f;
        [SerializeField] private float dropdownItemFontSizeMin = 28f;
        [SerializeField] private float dropdownItemFontSizeMax = 42f;
        [SerializeField] private float dropdownScrollbarWidth = 28f;

        /// <summary>
        /// This list holds only entries that have timeline data. After sorting, its indices match
        /// the dropdown option indices one to one, which is why m_SelectedIndex can index it
        /// directly.
        /// </summary>
        private readonly List<MusicEntry> m_Musics = new List<MusicEntry>(16);
        /// <summary>
        /// Each string reads "music -&gt; expected timeline file". The list is rebuilt on every
        /// load, and BuildMissingTimelineMessage summarises it.
        /// </summary>
        private readonly List<string> m_MissingTimelineMessages = new List<string>(16);
        /// <summary>
        /// This list is reused by every TryValidateStageLayout call and cleared before each parse,
        /// so it holds only the latest layout's items.
        /// </summary>
        private readonly List<BuilderGroupLightSpawnItem> m_LayoutValidationScratch = new List<BuilderGroupLightSpawnItem>(1024);
        /// <summary>
        /// Keys are music names derived from "timeline_&lt;name&gt;" asset names. Lookups ignore
        /// case, so a timeline_songa asset pairs with a clip named SongA.
        /// </summary>
        private readonly Dictionary<string, TextAsset> m_ResourceTimelineLookup =
            new Dictionary<string, TextAsset>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Each handle is null whenever its coroutine is not running. Code throughout tests these
        /// handles, for example to refuse Play while a load is in progress, so every exit path of a
        /// routine resets its own handle.
        /// </summary>
        private Coroutine m_LoadRoutine;
        private Coroutine m_PlayRoutine;
        private Coroutine m_HideMessageRoutine;
        /// <summary>
        /// Holds the clip created from a downloaded file that the AudioSource is currently using.
        /// It is destroyed when replaced or in OnDestroy; clips from Resources are never stored
        /// here.
        /// </summary>
        private AudioClip m_DownloadedClip;
        /// <summary>
        /// The music name to reselect after a reload repopulates the dropdown. PopulateDropdown
        /// clears it once it has been used.
        /// </summary>
        private string m_PendingSelectedMusicName;
        private string m_LoadResourceErrorMessage;
        /// <summary>
        /// A value of -1 means nothing is selected. OnMusicSelected and PopulateDropdown keep it
        /// either inside m_Musics or at -1.
        /// </summary>
        private int m_SelectedIndex = -1;
        private bool m_IsLoading;
        private bool m_IsPlaybackActive;
        /// <summary>
        /// Set by OnReloadClicked when a song was selected. LoadResourceRoutine reads it once,
        /// resets it, and restarts playback only if the reload fully succeeded.
        /// </summary>
        private bool m_PlaySelectedAfterReload;
        /// <summary>
        /// This starts as true, so the scene-wide "any instance" fallbacks and the AudioSource
        /// creation stay off unless ConfigureRuntimeRigMode(false) is called.
        /// </summary>
        private bool m_StrictRuntimeRigBinding = true;

        /// <summary>
        /// ReadyState is compared with &gt;= and &lt;, so the enum's declared order is significant.
        /// IsReady is true both in ReadyToPlay and in Playing.
        /// </summary>
        public StageLightRuntimeReadyState ReadyState { get; private set; }
        public string LastReadyReason { get; private set; }
        public bool IsReady => ReadyState >= StageLightRuntimeReadyState.ReadyToPlay;

        /// <summary>
        /// Strict mode locks down every automatic behaviour. It always requires a layout, never
        /// loads or reloads layouts from files, and never creates timeline or audio components.
        /// Non-strict mode only records the flag and leaves the inspector values as they are.
        /// </summary>
        public void ConfigureRuntimeRigMode(bool strictBinding = true)
        {
            m_StrictRuntimeRigBinding = strictBinding;
            if (!strictBinding)
                return;

            requireStageLayoutForPlayback = true;
            loadStageLayoutOnStart = false;
            reloadStageLayoutOnReload = false;
            createRuntimeTimelineAuthoringIfMissing = false;
            createRuntimeAudioSourceIfMissing = false;
        }

        /// <summary>
        /// Always switches to strict mode first. A null argument keeps the existing reference
        /// instead of clearing it, and ReadyState is recomputed against the new references.
        /// </summary>
        public void BindRuntimeReferences(
            AudioSource runtimeAudioSource,
            StageLightTimelineAuthoring runtimeTimelineAuthoring,
            BuilderGroupLightAuthoring runtimeLayoutAuthoring)
        {
            ConfigureRuntimeRigMode(true);

            if (runtimeAudioSource != null)
                audioSource = runtimeAudioSource;
            if (runtimeTimelineAuthoring != null)
                timelineAuthoring = runtimeTimelineAuthoring;
            if (runtimeLayoutAuthoring != null)
                layoutAuthoring = runtimeLayoutAuthoring;
            UpdateReadyState();
        }

        private void Awake()
        {
            // References are bound before listeners are attached, because the AddListener calls
            // below need the buttons and dropdown that BindSceneReferences may find by name.
            BindSceneReferences();
            NormalizeListMusticDropdownLayout();

            if (listMusticDropdown != null)
                listMusticDropdown.onValueChanged.AddListener(OnMusicSelected);
            if (playButton != null)
                playButton.onClick.AddListener(OnPlayClicked);
            if (stopButton != null)
                stopButton.onClick.AddListener(OnStopClicked);
            if (reloadButton != null)
                reloadButton.onClick.AddListener(OnReloadClicked);

            if (audioSource != null)
            {
                // Disabling playOnAwake and stopping at once means audio only ever starts from
                // PlaySelectedRoutine.
                audioSource.playOnAwake = false;
                audioSource.Stop();
            }
        }

        private void Start()
        {
            // Resets the audio and timeline before the first load, so nothing plays while entries
            // are still being discovered.
            StopCurrentPlaybackEffects(false);
            m_LoadRoutine = StartCoroutine(LoadResourceRoutine(false, false));
        }

        /// <summary>
        /// Detects that a track has finished on its own. The check is skipped while
        /// PlaySelectedRoutine is still running, because inside that routine the source may not yet
        /// report isPlaying.
        /// </summary>
        private void Update()
        {
            if (!m_IsPlaybackActive || m_PlayRoutine != null || audioSource == null)
                return;

            // The clip must be non-null here because OnReloadClicked clears the clip. In that case
            // the stop has already happened there and is not repeated.
            if (audioSource.clip != null && !audioSource.isPlaying)
                StopCurrentPlaybackEffects(false);
        }

        private void OnDestroy()
        {
            if (listMusticDropdown != null)
                listMusticDropdown.onValueChanged.RemoveListener(OnMusicSelected);
            if (playButton != null)
                playButton.onClick.RemoveListener(OnPlayClicked);
            if (stopButton != null)
                stopButton.onClick.RemoveListener(OnStopClicked);
            if (reloadButton != null)
                reloadButton.onClick.RemoveListener(OnReloadClicked);
            // Only a downloaded clip is destroyed here. Clips from Resources belong to the asset
            // system and are never stored in m_DownloadedClip.
            if (m_DownloadedClip != null)
            {
                Destroy(m_DownloadedClip);
                m_DownloadedClip = null;
            }
        }

        /// <summary>
        /// Each reference is filled only if it is still null, so inspector assignments win. Lookups
        /// are tried in order: "ReloadData" then "Reload", and "Message" then "Mesage". The
        /// AudioSource is tried under "StageLightRefactorMusic", then on this object, then by
        /// creating one if allowed.
        /// </summary>
        private void BindSceneReferences()
        {
            if (listMusticDropdown == null)
                listMusticDropdown = FindComponentInControllerScope<TMP_Dropdown>("ListMustic");
            if (playButton == null)
                playButton = FindComponentInControllerScope<Button>("Play");
            if (stopButton == null)
                stopButton = FindComponentInControllerScope<Button>("Stop");
            if (reloadButton == null)
                reloadButton = FindComponentInControllerScope<Button>("ReloadData");
            if (reloadButton == null)
                reloadButton = FindComponentInControllerScope<Button>("Reload");
            if (messageText == null)
                messageText = FindComponentInControllerScope<TMP_Text>("Message");
            if (messageText == null)
                messageText = FindComponentInControllerScope<TMP_Text>("Mesage");
            if (messageText == null && createRuntimeMessageIfMissing)
                messageText = CreateRuntimeMessageText();

            if (audioSource == null)
                audioSource = FindComponentInControllerScope<AudioSource>("StageLightRefactorMusic");
            if (audioSource == null)
                audioSource = GetComponent<AudioSource>();
            if (audioSource == null && createRuntimeAudioSourceIfMissing && !m_StrictRuntimeRigBinding)
                audioSource = gameObject.AddComponent<AudioSource>();
            // An AudioSource on an inactive object cannot play, so its object is switched on here.
            if (audioSource != null && !audioSource.gameObject.activeSelf)
                audioSource.gameObject.SetActive(true);

            RefreshStageLightRuntimeReferences();
        }

        /// <summary>
        /// Unlike BindSceneReferences, a component found under the runtime object name replaces
        /// even an assigned reference. Picking the first instance of the type anywhere in the scene
        /// happens only in non-strict mode.
        /// </summary>
        private void RefreshStageLightRuntimeReferences()
        {
            var foundTimelineAuthoring = FindComponentByGameObjectName<StageLightTimelineAuthoring>(RuntimeTimelineObjectName);
            if (foundTimelineAuthoring != null)
                timelineAuthoring = foundTimelineAuthoring;
            else if (timelineAuthoring == null && !m_StrictRuntimeRigBinding)
                timelineAuthoring = FindFirstSceneComponent<StageLightTimelineAuthoring>();

            var foundLayoutAuthoring = FindComponentByGameObjectName<BuilderGroupLightAuthoring>(RuntimeBuilderObjectName);
            if (foundLayoutAuthoring != null)
                layoutAuthoring = foundLayoutAuthoring;
            else if (layoutAuthoring == null && !m_StrictRuntimeRigBinding)
                layoutAuthoring = FindFirstSceneComponent<BuilderGroupLightAuthoring>();
        }

        /// <summary>
        /// Start passes (false, false). The reload button passes (true, true), which shows the
        /// layout result and forces a layout reload even when the current one looks up to date.
        /// </summary>
        private IEnumerator LoadResourceRoutine(bool showLayoutReloadMessage, bool forceReloadData)
        {
            // While m_IsLoading is set, SetUiInteractable disables play, reload and the dropdown,
            // and OnPlayClicked refuses to start.
            m_IsLoading = true;
            SetUiInteractable();
            ShowMessage("Loading resource...", 0f);
            // Waits one frame so the loading message and the disabled buttons render before the
            // synchronous file loading below.
            yield return null;

            m_Musics.Clear();
            m_MissingTimelineMessages.Clear();
            m_ResourceTimelineLookup.Clear();
            m_LoadResourceErrorMessage = null;

            if (resourceSource == ResourceSource.Resources)
            {
                LoadResourcesEntries();
            }
            else
            {
                // A StreamingAssets path starting with "jar:", as on Android, cannot be listed
                // with System.IO, so that case reads the manifest through UnityWebRequest.
                if (ShouldUseStreamingAssetsWebRequest())
                    yield return LoadStreamingAssetsEntriesFromManifestRoutine();
                else
                    LoadStreamingAssetsEntries();
            }

            var layoutReloadResult = default(LayoutReloadResult);
            // A reload (showLayoutReloadMessage=true) checks reloadStageLayoutOnReload, and the
            // first load checks loadStageLayoutOnStart. If the check fails, layoutReloadResult
            // stays default with hasResult false.
            if ((showLayoutReloadMessage && reloadStageLayoutOnReload) ||
                (!showLayoutReloadMessage && loadStageLayoutOnStart))
            {
                layoutReloadResult = TryReloadLatestStageLayout(forceReloadData);
            }

            // Sorting ignores case, for example "alpha" before "Beta". It must happen before
            // PopulateDropdown so that dropdown indices match m_Musics.
            m_Musics.Sort((a, b) => string.Compare(a.Name, b.Name, StringComparison.OrdinalIgnoreCase));
            PopulateDropdown();

            m_IsLoading = false;
            m_LoadRoutine = null;
            SetUiInteractable();

            // Only the first matching message is shown, in priority order: a folder or manifest
            // error, a failed layout reload, missing timelines, no music at all, then the reload's
            // layout result. When none applies, the message is hidden.
            if (!string.IsNullOrWhiteSpace(m_LoadResourceErrorMessage))
                ShowMessage(m_LoadResourceErrorMessage, 7f);
            else if (layoutReloadResult.hasResult && !layoutReloadResult.success)
                ShowMessage(layoutReloadResult.message, 7f);
            else if (m_MissingTimelineMessages.Count > 0)
                ShowMessage(BuildMissingTimelineMessage(), 1f);
            else if (m_Musics.Count == 0)
                ShowMessage("No valid music/timeline found.", 5f);
            else if (showLayoutReloadMessage && layoutReloadResult.hasResult)
                ShowMessage(layoutReloadResult.message, layoutReloadResult.success ? 5f : 7f);
            else
                HideMessage();

            // Replay after a reload needs all of the following: a song was selected, there was no
            // resource error, the layout reload either did not run or succeeded, and at least one
            // song was found.
            bool playSelectedAfterReload =
                m_PlaySelectedAfterReload &&
                string.IsNullOrWhiteSpace(m_LoadResourceErrorMessage) &&
                (!layoutReloadResult.hasResult || layoutReloadResult.success) &&
                m_Musics.Count > 0;
            m_PlaySelectedAfterReload = false;

            if (playSelectedAfterReload)
            {
                Debug.Log("[StagelightEntitySystemRefactor/BuilderGroupLightStage] Reload completed. Reapplying the selected timeline.");
                // OnPlayClicked works on m_SelectedIndex, which PopulateDropdown has already
                // pointed back at the previously selected name when that name still exists.
                OnPlayClicked();
            }
        }

        /// <summary>
        /// Timelines are indexed before clips so each clip can look up its partner. For example, a
        /// TextAsset named timeline_SongA pairs with an AudioClip named SongA. Clips without a
        /// partner are only recorded as missing.
        /// </summary>
        private void LoadResourcesEntries()
        {
            var clips = Resources.LoadAll<AudioClip>(NormalizeResourcesPath(resourcesMusicPath));
            var timelines = Resources.LoadAll<TextAsset>(NormalizeResourcesPath(resourcesTimelinePath));
            for (int i = 0; i < timelines.Length; i++)
            {
                var timeline = timelines[i];
                if (timeline == null)
                    continue;

                // Assets not starting with "timeline_" map to an empty name and are skipped. If
                // two assets map to the same name, the later one overwrites the earlier.
                var musicName = TimelineAssetNameToMusicName(timeline.name);
                if (!string.IsNullOrWhiteSpace(musicName))
                    m_ResourceTimelineLookup[musicName] = timeline;
            }

            for (int i = 0; i < clips.Length; i++)
            {
                var clip = clips[i];
                if (clip == null)
                    continue;

                var entry = new MusicEntry
                {
                    Name = clip.name,
                    AudioClip = clip,
                    ExpectedTimelineFileName = GetExpectedTimelineFileName(clip.name),
                    TimelineJson = TryGetResourceTimelineJson(clip.name),
                    ResourceTimelineAsset = TryGetResourceTimelineAsset(clip.name)
                };

                if (!entry.HasTimeline)
                    AddMissingTimeline(entry.Name, entry.ExpectedTimelineFileName);
                else
                    m_Musics.Add(entry);
            }
        }

        /// <summary>
        /// Lists the music folder directly with System.IO. Each audio file's timeline is expected
        /// at &lt;timelineFolder&gt;/timeline_&lt;name&gt;.json, so the music name must match
        /// exactly apart from the prefix and the .json extension.
        /// </summary>
        private void LoadStreamingAssetsEntries()
        {
            var musicFolder = GetStreamingAssetsFolderPath(musicStreamingAssetsSubfolder);
            var timelineFolder = GetStreamingAssetsFolderPath(timelineStreamingAssetsSubfolder);
            // A missing music folder sets m_LoadResourceErrorMessage, which outranks every other
            // message in LoadResourceRoutine and also blocks replay after a reload.
            if (!Directory.Exists(musicFolder))
            {
                m_LoadResourceErrorMessage = "Music folder not found: " + musicFolder;
                Debug.LogWarning("[StagelightEntitySystemRefactor/BuilderGroupLightStage] " + m_LoadResourceErrorMessage);
                return;
            }

            // Only the top level of the music folder is listed. The extension filter below decides
            // which files count as audio.
            var files = Directory.GetFiles(musicFolder);
            for (int i = 0; i < files.Length; i++)
            {
                var filePath = files[i];
                if (!IsSupportedAudioFile(filePath))
                    continue;

                var musicName = Path.GetFileNameWithoutExtension(filePath);
                var expectedTimelineFileName = GetExpectedTimelineFileName(musicName);
                var timelinePath = Path.Combine(timelineFolder, expectedTimelineFileName);

                string timelineJson = null;
                if (File.Exists(timelinePath))
                {
                    // A timeline that exists but cannot be read is logged and then treated like a
                    // missing one, because timelineJson stays null.
                    try
                    {
                        timelineJson = File.ReadAllText(timelinePath);
                    }
                    catch (Exception e)
                    {
                        Debug.LogWarning("[StagelightEntitySystemRefactor/BuilderGroupLightStage] Failed to read timeline: " + timelinePath + ". " + e.Message);
                    }
                }

                var entry = new MusicEntry
                {
                    Name = musicName,
                    AudioPath = filePath,
                    ExpectedTimelineFileName = expectedTimelineFileName,
                    TimelineJson = timelineJson,
                    TimelinePath = timelinePath
                };

                if (!entry.HasTimeline)
                    AddMissingTimeline(entry.Name, entry.ExpectedTimelineFileName);
                else
                    m_Musics.Add(entry);
            }
        }

        /// <summary>
        /// This is the web-request version of LoadStreamingAssetsEntries. Audio and timeline files
        /// are known only from the manifest lines or the fallback names, and each timeline text is
        /// fetched with its own request.
        /// </summary>
        private IEnumerator LoadStreamingAssetsEntriesFromManifestRoutine()
        {
            var manifestEntries = new List<string>(16);
            var manifestPath = GetStreamingAssetsFilePath(musicStreamingAssetsSubfolder, streamingAssetsManifestFileName);
            string manifestText = null;
            // The manifest text is delivered through the callback. If the request fails,
            // manifestText stays null and the fallback names are used.
            yield return LoadStreamingAssetText(
                manifestPath,
                false,
                text => manifestText = text);

            if (!string.IsNullOrWhiteSpace(manifestText))
                AddStreamingAssetsManifestEntries(manifestText, manifestEntries);

            // The fallback names fill in only when the manifest produced nothing, for example when
            // it was missing, empty or all comments.
            if (manifestEntries.Count == 0)
                AddStreamingAssetsFallbackAudioEntries(manifestEntries);

            if (manifestEntries.Count == 0)
            {
                m_LoadResourceErrorMessage = "StreamingAssets manifest not found or empty: " + manifestPath;
                Debug.LogWarning("[StagelightEntitySystemRefactor/BuilderGroupLightStage] " + m_LoadResourceErrorMessage);
                yield break;
            }

            // Each manifest entry is checked in turn, and entries that are not audio, such as
            // timeline JSON lines, are skipped here. They serve only as lookup targets for
            // FindManifestEntryByFileName.
            for (int i = 0; i < manifestEntries.Count; i++)
            {
                var audioEntry = manifestEntries[i];
                if (!IsSupportedAudioFile(audioEntry))
                    continue;

                var musicName = Path.GetFileNameWithoutExtension(audioEntry);
                var expectedTimelineFileName = GetExpectedTimelineFileName(musicName);
                // When the manifest lists "Timelines/timeline_SongA.json", that relative path is
                // used. Otherwise the expected name is assumed to be in the timeline subfolder.
                var timelineEntry = FindManifestEntryByFileName(manifestEntries, expectedTimelineFileName);
                var timelinePath = GetStreamingAssetsFilePath(
                    timelineStreamingAssetsSubfolder,
                    string.IsNullOrWhiteSpace(timelineEntry) ? expectedTimelineFileName : timelineEntry);

                string timelineJson = null;
                // A failed request is not logged, because logFailure is false. timelineJson then
                // stays null and the song is reported as a missing timeline.
                yield return LoadStreamingAssetText(
                    timelinePath,
                    false,
                    text => timelineJson = text);

                var entry = new MusicEntry
                {
                    Name = musicName,
                    AudioPath = GetStreamingAssetsFilePath(musicStreamingAssetsSubfolder, audioEntry),
                    ExpectedTimelineFileName = expectedTimelineFileName,
                    TimelineJson = timelineJson,
                    TimelinePath = timelinePath
                };

                if (!entry.HasTimeline)
                    AddMissingTimeline(entry.Name, entry.ExpectedTimelineFileName);
                else
                    m_Musics.Add(entry);
            }
        }

        /// <summary>
        /// Normalises each configured fallback name and adds only supported audio files, ignoring
        /// duplicates regardless of case.
        /// </summary>
        private void AddStreamingAssetsFallbackAudioEntries(List<string> manifestEntries)
        {
            if (streamingAssetsFallbackAudioFileNames == null)
                return;

            for (int i = 0; i < streamingAssetsFallbackAudioFileNames.Length; i++)
            {
                var normalizedEntry = NormalizeStreamingAssetsRelativePath(streamingAssetsFallbackAudioFileNames[i]);
                if (string.IsNullOrWhiteSpace(normalizedEntry) ||
                    !IsSupportedAudioFile(normalizedEntry))
                {
                    continue;
                }

                AddUniqueManifestEntry(manifestEntries, normalizedEntry);
            }
        }

        /// <summary>
        /// onLoaded is invoked only on success. A blank path or a failed request leaves the
        /// caller's variable untouched, which callers rely on to detect a missing file.
        /// </summary>
        private static IEnumerator LoadStreamingAssetText(
            string path,
            bool logFailure,
            Action<string> onLoaded)
        {
            if (string.IsNullOrWhiteSpace(path))
                yield break;

            // The using block disposes the request after the body has run, including when the
            // coroutine is stopped part-way.
            using (var request = UnityWebRequest.Get(ToFileUri(path)))
            {
                yield return request.SendWebRequest();
                if (request.result == UnityWebRequest.Result.Success)
                {
                    onLoaded?.Invoke(request.downloadHandler.text);
                }
                else if (logFailure)
                {
                    Debug.LogWarning(
                        "[StagelightEntitySystemRefactor/BuilderGroupLightStage] Failed to load StreamingAssets text: " +
                        path + ". " + request.error);
                }
            }
        }

        /// <summary>
        /// Parses one entry per line. Blank lines and lines starting with "#" are skipped, and text
        /// after a "#" is cut off, so "SongA.mp3  # intro" becomes "SongA.mp3".
        /// </summary>
        private static void AddStreamingAssetsManifestEntries(string manifestText, List<string> manifestEntries)
        {
            if (string.IsNullOrWhiteSpace(manifestText) || manifestEntries == null)
                return;

            var lines = manifestText.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < lines.Length; i++)
            {
                var line = lines[i].Trim();
                if (line.Length == 0 || line.StartsWith("#", StringComparison.Ordinal))
                    continue;

                int commentIndex = line.IndexOf('#');
                if (commentIndex >= 0)
                    line = line.Substring(0, commentIndex).Trim();

                var entry = NormalizeStreamingAssetsRelativePath(line);
                // Unity .meta files never count as manifest entries, even when they are listed.
                if (entry.Length == 0 || entry.EndsWith(".meta", StringComparison.OrdinalIgnoreCase))
                    continue;

                AddUniqueManifestEntry(manifestEntries, entry);
            }
        }

        /// <summary>
        /// Duplicates are compared without regard to case, so "SongA.mp3" and "songa.MP3" are
        /// stored only once, and the first spelling is kept.
        /// </summary>
        private static void AddUniqueManifestEntry(List<string> manifestEntries, string entry)
        {
            if (manifestEntries == null || string.IsNullOrWhiteSpace(entry))
                return;

            for (int i = 0; i < manifestEntries.Count; i++)
            {
                if (string.Equals(manifestEntries[i], entry, StringComparison.OrdinalIgnoreCase))
                    return;
            }

            manifestEntries.Add(entry);
        }

        /// <summary>
        /// Compares only the file-name part of each entry. "x/timeline_A.json" matches
        /// "timeline_A.json", and the full relative entry is returned.
        /// </summary>
        private static string FindManifestEntryByFileName(List<string> manifestEntries, string fileName)
        {
            if (manifestEntries == null || string.IsNullOrWhiteSpace(fileName))
                return null;

            for (int i = 0; i < manifestEntries.Count; i++)
            {
                var entry = manifestEntries[i];
                if (string.Equals(Path.GetFileName(entry), fileName, StringComparison.OrdinalIgnoreCase))
                    return entry;
            }

            return null;
        }

        private void AddMissingTimeline(string musicName, string timelineFileName)
        {
            var message = musicName + " -> " + timelineFileName;
            m_MissingTimelineMessages.Add(message);
        }

        /// <summary>
        /// Shows the first missing pair plus a count of the others. With three misses the result is
        /// "Missing timeline: A -&gt; timeline_A.json (+2)".
        /// </summary>
        private string BuildMissingTimelineMessage()
        {
            if (m_MissingTimelineMessages.Count == 0)
                return string.Empty;

            if (m_MissingTimelineMessages.Count == 1)
                return "Missing timeline: " + m_MissingTimelineMessages[0];

            return "Missing timeline: " + m_MissingTimelineMessages[0] + " (+" + (m_MissingTimelineMessages.Count - 1) + ")";
        }

        /// <summary>
        /// Every return sets hasResult to true. success is set only when the layout is already
        /// current or has been applied, and message always explains the outcome.
        /// </summary>
        private LayoutReloadResult TryReloadLatestStageLayout(bool forceReloadData)
        {
            var result = new LayoutReloadResult { hasResult = true };
            if (layoutAuthoring == null)
            {
                result.message = "Stage layout authoring not found.";
                Debug.LogWarning("[StagelightEntitySystemRefactor/BuilderGroupLightStage] BuilderGroupLightAuthoring was not found.");
                return result;
            }

            StageLayoutEntry latest;
            // When not forcing, the layout already assigned also competes as a candidate. In that
            // case it can be picked as latest and then found "up to date" below.
            if (!TryFindLatestStageLayout(!forceReloadData, out latest))
            {
                result.message = GetLayoutPrefix() + "*.json not found.";
                Debug.LogWarning("[StagelightEntitySystemRefactor/BuilderGroupLightStage] Stage layout file not found. pattern=" + GetLayoutPrefix() + "*.json");
                return result;
            }

            // If nothing is assigned, the version stays -1 and the hash stays 0, so any file with
            // a parsable version goes on to validation.
            int currentLayoutVersion = -1;
            int currentLayoutHash = 0;
            string currentLayoutName = string.Empty;
            if (layoutAuthoring.layoutJson != null)
            {
                currentLayoutName = layoutAuthoring.layoutJson.name;
                TryParseLayoutVersion(currentLayoutName, out currentLayoutVersion);
                currentLayoutHash = BuilderGroupLightJsonModel.Fnv1a(layoutAuthoring.layoutJson.text ?? string.Empty);
            }

            // Never downgrades unless forced. For example, with v5 assigned and v4 as the newest
            // file, the method reports success and changes nothing.
            if (!forceReloadData && currentLayoutVersion > latest.Version)
            {
                result.success = true;
                result.message = "Stage layout already newer: " + currentLayoutName;
                return result;
            }

            // If the version and content hash both match, nothing is applied. A file with the same
            // version but edited content still reloads.
            if (!forceReloadData && currentLayoutVersion == latest.Version && currentLayoutHash == latest.Hash)
            {
                result.success = true;
                result.message = "Stage layout already up to date: " + latest.Name;
                return result;
            }

            int spawnItemCount;
            int beamCount;
            // The JSON is parsed before it is handed to the authoring, so a broken file leaves the
            // current layout in place.
            if (!TryValidateStageLayout(latest, out spawnItemCount, out beamCount))
            {
                result.message = "Failed to parse stage layout: " + latest.Name;
                return result;
            }

            // A StreamingAssets file has no asset, so a TextAsset is built from its text and named
            // after the file. Naming it this way lets TryParseLayoutVersion read the version from
            // the assigned layout on the next load.
            TextAsset layoutAsset = latest.Asset != null ? latest.Asset : new TextAsset(latest.Json);
            if (latest.Asset == null)
                layoutAsset.name = latest.Name;

            if (!layoutAuthoring.SetLayoutJson(layoutAsset, true))
            {
                result.message = "Failed to apply stage layout: " + latest.Name;
                return result;
            }

            result.success = true;
            result.message = "Reload " + latest.Name + " successfully. items=" + spawnItemCount + " beams=" + beamCount;
            Debug.Log("[StagelightEntitySystemRefactor/BuilderGroupLightStage] " + result.message);
            return result;
        }

        /// <summary>
        /// Picks the candidate with the highest version. Resources mode scans resourcesLayoutPath.
        /// StreamingAssets mode scans the layout subfolder and then the StreamingAssets root, so a
        /// root file with a higher version wins over the subfolder.
        /// </summary>
        private bool TryFindLatestStageLayout(bool includeCurrentAssignedLayout, out StageLayoutEntry latest)
        {
            latest = null;
            if (resourceSource == ResourceSource.Resources)
            {
                var layouts = Resources.LoadAll<TextAsset>(NormalizeResourcesPath(resourcesLayoutPath));
                for (int i = 0; i < layouts.Length; i++)
                {
                    var layout = layouts[i];
                    if (layout == null)
                        continue;

                    TryAcceptStageLayoutCandidate(layout.name, layout.text, layout, null, 0L, ref latest);
                }

                if (includeCurrentAssignedLayout)
                    TryAcceptCurrentAssignedStageLayout(ref latest);

                return latest != null;
            }

            var streamingAssetsFolder = GetStreamingAssetsFolderPath(layoutStreamingAssetsSubfolder);
            CollectStreamingStageLayouts(streamingAssetsFolder, ref latest);

            var rootAssetsFolder = Application.streamingAssetsPath;
            // When the subfolder resolves to the root itself, the second scan is skipped so files
            // are not counted twice.
            if (!string.Equals(streamingAssetsFolder, rootAssetsFolder, StringComparison.OrdinalIgnoreCase))
                CollectStreamingStageLayouts(rootAssetsFolder, ref latest);

            if (includeCurrentAssignedLayout)
                TryAcceptCurrentAssignedStageLayout(ref latest);

            return latest != null;
        }

        /// <summary>
        /// Adds the layout already on the authoring as a candidate. Its asset name must still
        /// follow the prefix + version pattern to be accepted.
        /// </summary>
        private void TryAcceptCurrentAssignedStageLayout(ref StageLayoutEntry latest)
        {
            if (layoutAuthoring == null || layoutAuthoring.layoutJson == null)
                return;

            var currentAsset = layoutAuthoring.layoutJson;
            TryAcceptStageLayoutCandidate(currentAsset.name, currentAsset.text, currentAsset, null, 0L, ref latest);
        }

        /// <summary>
        /// Scans only the top level of the folder for prefix*.json. A folder that cannot be scanned
        /// or a file that cannot be read is logged and skipped rather than failing the whole
        /// search.
        /// </summary>
        private void CollectStreamingStageLayouts(string folder, ref StageLayoutEntry latest)
        {
            if (string.IsNullOrWhiteSpace(folder) || !Directory.Exists(folder))
                return;

            string[] files;
            try
            {
                files = Directory.GetFiles(folder, GetLayoutPrefix() + "*.json", SearchOption.TopDirectoryOnly);
            }
            catch (Exception e)
            {
                Debug.LogWarning("[StagelightEntitySystemRefactor/BuilderGroupLightStage] Failed to scan layout folder: " + folder + ". " + e.Message);
                return;
            }

            for (int i = 0; i < files.Length; i++)
            {
                var path = files[i];
                string json;
                try
                {
                    json = File.ReadAllText(path);
                }
                catch (Exception e)
                {
                    Debug.LogWarning("[StagelightEntitySystemRefactor/BuilderGroupLightStage] Failed to read layout: " + path + ". " + e.Message);
                    continue;
                }

                // The last-write time only breaks ties between equal versions. If it cannot be
                // read it becomes 0, which never beats an existing candidate of the same version.
                long writeTicks = 0L;
                try
                {
                    writeTicks = File.GetLastWriteTimeUtc(path).Ticks;
                }
                catch
                {
                    writeTicks = 0L;
                }

                TryAcceptStageLayoutCandidate(
                    Path.GetFileNameWithoutExtension(path),
                    json,
                    null,
                    path,
                    writeTicks,
                    ref latest);
            }
        }

        /// <summary>
        /// A candidate replaces latest only if its version is higher, or equal with a strictly
        /// later write time. Resources assets and the assigned asset pass 0, so among them the
        /// first one seen at a given version is kept. Names without a valid version and blank JSON
        /// are rejected.
        /// </summary>
        private bool TryAcceptStageLayoutCandidate(
            string assetName,
            string json,
            TextAsset asset,
            string path,
            long writeTicks,
            ref StageLayoutEntry latest)
        {
            int version;
            if (!TryParseLayoutVersion(assetName, out version))
                return false;

            if (string.IsNullOrWhiteSpace(json))
                return false;

            // The hash is stored so TryReloadLatestStageLayout can compare it with the hash of the
            // assigned layout's text.
            int hash = BuilderGroupLightJsonModel.Fnv1a(json);
            if (latest != null)
            {
                if (version < latest.Version)
                    return false;

                if (version == latest.Version && writeTicks <= latest.WriteTicks)
                    return false;
            }

            latest = new StageLayoutEntry
            {
                Name = Path.GetFileNameWithoutExtension(assetName),
                Version = version,
                Json = json,
                Hash = hash,
                Asset = asset,
                Path = path,
                WriteTicks = writeTicks
            };
            return true;
        }

        /// <summary>
        /// Counts items and beams for the success message. Each item counts as at least one beam,
        /// so items with beamCount 0 and 3 give a total of 4.
        /// </summary>
        private bool TryValidateStageLayout(StageLayoutEntry entry, out int spawnItemCount, out int beamCount)
        {
            spawnItemCount = 0;
            beamCount = 0;

            m_LayoutValidationScratch.Clear();
            StageLightLayoutData layout;
            int totalBeamCount;
            if (!BuilderGroupLightJsonModel.TryParseLayout(entry.Json, m_LayoutValidationScratch, out layout, out totalBeamCount))
                return false;

            spawnItemCount = m_LayoutValidationScratch.Count;
            for (int i = 0; i < m_LayoutValidationScratch.Count; i++)
                beamCount += Math.Max(1, m_LayoutValidationScratch[i].beamCount);

            return true;
        }

        /// <summary>
        /// Rebuilds the options from m_Musics in order and restores the selection. With no songs,
        /// the dropdown is disabled and m_SelectedIndex becomes -1.
        /// </summary>
        private void PopulateDropdown()
        {
            if (listMusticDropdown == null)
            {
                Debug.LogWarning("[StagelightEntitySystemRefactor/BuilderGroupLightStage] TMP_Dropdown 'ListMustic' was not found.");
                return;
            }

            listMusticDropdown.ClearOptions();
            // The layout is normalised before and after AddOptions, so the template and item
            // settings also cover the option state TMP_Dropdown builds.
            NormalizeListMusticDropdownLayout();
            var options = new List<TMP_Dropdown.OptionData>(m_Musics.Count);
            for (int i = 0; i < m_Musics.Count; i++)
                options.Add(new TMP_Dropdown.OptionData(m_Musics[i].Name));

            listMusticDropdown.AddOptions(options);
            listMusticDropdown.interactable = m_Musics.Count > 0;

            m_SelectedIndex = ResolveDropdownSelectionIndex();
            if (m_SelectedIndex >= 0)
            {
                // SetValueWithoutNotify does not raise onValueChanged, which is why
                // m_SelectedIndex is assigned directly above instead of through OnMusicSelected.
                listMusticDropdown.SetValueWithoutNotify(m_SelectedIndex);
                listMusticDropdown.RefreshShownValue();
            }

            m_PendingSelectedMusicName = null;
            NormalizeListMusticDropdownLayout();
            SetUiInteractable();
        }

        /// <summary>
        /// Returns the index of the pending name, compared without regard to case, or 0 when that
        /// name is gone or none was pending. It returns -1 only for an empty list.
        /// </summary>
        private int ResolveDropdownSelectionIndex()
        {
            if (m_Musics.Count == 0)
                return -1;

            if (!string.IsNullOrWhiteSpace(m_PendingSelectedMusicName))
            {
                for (int i = 0; i < m_Musics.Count; i++)
                {
                    if (string.Equals(m_Musics[i].Name, m_PendingSelectedMusicName, StringComparison.OrdinalIgnoreCase))
                        return i;
                }
            }

            return 0;
        }

        /// <summary>
        /// Forces a readable, vertically scrolling dropdown: minimum heights, auto-sized text with
        /// ellipsis, a fixed-height item, and a content rect sized by a layout group. Missing parts
        /// are skipped one by one instead of aborting the whole pass.
        /// </summary>
        private void NormalizeListMusticDropdownLayout()
        {
            if (!normalizeListMusticDropdownLayout || listMusticDropdown == null)
                return;

            var dropdownRect = listMusticDropdown.GetComponent<RectTransform>();
            if (dropdownRect != null)
            {
                // The dropdown never gets shorter than the item height plus 24, with a floor of
                // 96. With the default 72 that is max(96, 96) = 96. It is only ever enlarged,
                // never shrunk.
                float minDropdownHeight = Mathf.Max(dropdownItemHeight + 24f, 96f);
                if (dropdownRect.rect.height < minDropdownHeight)
                    dropdownRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, minDropdownHeight);
            }

            ConfigureCaptionText(listMusticDropdown.captionText);

            var template = listMusticDropdown.template;
            if (template == null)
                return;

            ConfigureTemplateRect(template);

            var scrollRect = template.GetComponent<ScrollRect>();
            // Uses the ScrollRect's own references when present, and otherwise looks for
            // descendants named "Viewport" and "Content".
            var viewport = scrollRect != null && scrollRect.viewport != null
                ? scrollRect.viewport
                : FindChildRect(template, "Viewport");
            var content = scrollRect != null && scrollRect.content != null
                ? scrollRect.content
                : FindChildRect(template, "Content");

            ConfigureViewportRect(viewport, scrollRect);
            ConfigureContentRect(content);

            var item = content != null ? FindChildRect(content, "Item") : null;
            ConfigureItemRect(item);
            ConfigureItemLabelText(listMusticDropdown.itemText);

            if (scrollRect != null)
            {
                scrollRect.viewport = viewport;
                scrollRect.content = content;
                scrollRect.horizontal = false;
                scrollRect.vertical = true;
                scrollRect.movementType = ScrollRect.MovementType.Clamped;
                scrollRect.inertia = true;
                // One wheel step scrolls about one item. With the default 72, max(25, 72) = 72.
                scrollRect.scrollSensitivity = Mathf.Max(25f, dropdownItemHeight);
                if (scrollRect.verticalScrollbar == null)
                    scrollRect.verticalScrollbar = template.GetComponentInChildren<Scrollbar>(true);
            }

            // Rebuilding at once applies the new sizes in this frame, instead of waiting for the
            // next layout pass.
            if (content != null)
                LayoutRebuilder.ForceRebuildLayoutImmediate(content);
            LayoutRebuilder.ForceRebuildLayoutImmediate(template);
        }

        private void ConfigureCaptionText(TMP_Text text)
        {
            if (text == null)
                return;

            text.enableAutoSizing = true;
            // The minimum is clamped to at least 1, and the maximum never drops below the minimum.
            // With min 60 and max 55, both become 60.
            text.fontSizeMin = Mathf.Max(1f, dropdownCaptionFontSizeMin);
            text.fontSizeMax = Mathf.Max(text.fontSizeMin, dropdownCaptionFontSizeMax);
            text.textWrappingMode = TextWrappingModes.NoWrap;
            text.overflowMode = TextOverflowModes.Ellipsis;
            text.alignment = TextAlignmentOptions.MidlineLeft;
            text.margin = new Vector4(12f, 0f, 12f, 0f);
            text.raycastTarget = false;

            var rect = text.rectTransform;
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.offsetMin = new Vector2(24f, 0f);
            // The caption stretches over the dropdown, inset 24 units on the left and 120 on the
            // right.
            rect.offsetMax = new Vector2(-120f, 0f);
        }

        private void ConfigureTemplateRect(RectTransform template)
        {
            template.anchorMin = new Vector2(0f, 0f);
            template.anchorMax = new Vector2(1f, 0f);
            template.pivot = new Vector2(0.5f, 1f);
            template.anchoredPosition = new Vector2(0f, -6f);
            // The popup hangs from the bottom edge of the dropdown, 6 units below it, at full
            // dropdown width.
            template.sizeDelta = new Vector2(0f, Mathf.Max(dropdownTemplateHeight, dropdownItemHeight * 3f));
        }

        private void ConfigureViewportRect(RectTransform viewport, ScrollRect scrollRect)
        {
            if (viewport == null)
                return;

            // Space for the scrollbar is reserved on the right only when the ScrollRect has a
            // scrollbar. Otherwise the viewport fills the template.
            float rightOffset = scrollRect != null && scrollRect.verticalScrollbar != null
                ? Mathf.Max(0f, dropdownScrollbarWidth)
                : 0f;
            viewport.anchorMin = Vector2.zero;
            viewport.anchorMax = Vector2.one;
            viewport.offsetMin = Vector2.zero;
            viewport.offsetMax = new Vector2(-rightOffset, 0f);
        }

        private void ConfigureContentRect(RectTransform content)
        {
            if (content == null)
                return;

            content.anchorMin = new Vector2(0f, 1f);
            content.anchorMax = new Vector2(1f, 1f);
            content.pivot = new Vector2(0.5f, 1f);
            content.anchoredPosition = Vector2.zero;
            // The width comes from the stretched anchors. The height is kept here and is then
            // driven by the ContentSizeFitter below.
            content.sizeDelta = new Vector2(0f, content.sizeDelta.y);

            // The VerticalLayoutGroup stacks the items at their preferred heights with no forced
            // expansion. The ContentSizeFitter then grows the content to the total, so the list
            // scrolls inside the viewport.
            var layout = GetOrAdd<VerticalLayoutGroup>(content.gameObject);
            layout.padding = new RectOffset(0, 0, 4, 4);
            layout.spacing = Mathf.Max(0f, dropdownItemSpacing);
            layout.childAlignment = TextAnchor.UpperLeft;
            layout.childControlWidth = true;
            layout.childControlHeight = true;
            layout.childForceExpandWidth = true;
            layout.childForceExpandHeight = false;

            var fitter = GetOrAdd<ContentSizeFitter>(content.gameObject);
            fitter.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
            fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
        }

        private void ConfigureItemRect(RectTransform item)
        {
            if (item == null)
                return;

            item.anchorMin = new Vector2(0f, 1f);
            item.anchorMax = new Vector2(1f, 1f);
            item.pivot = new Vector2(0.5f, 1f);
            // Items are at least 40 units tall, whatever dropdownItemHeight is set to.
            item.sizeDelta = new Vector2(0f, Mathf.Max(40f, dropdownItemHeight));

            var itemLayout = GetOrAdd<LayoutElement>(item.gameObject);
            itemLayout.ignoreLayout = false;
            itemLayout.minHeight = Mathf.Max(40f, dropdownItemHeight);
            itemLayout.preferredHeight = Mathf.Max(40f, dropdownItemHeight);
            itemLayout.flexibleHeight = 0f;

            var background = FindChildRect(item, "Item Background");
            if (background != null)
            {
                background.anchorMin = Vector2.zero;
                background.anchorMax = Vector2.one;
                background.offsetMin = Vector2.zero;
                background.offsetMax = Vector2.zero;
            }

            var check = FindChildRect(item, "Item Checkmark");
            if (check != null)
            {
                check.anchorMin = new Vector2(0f, 0.5f);
                check.anchorMax = new Vector2(0f, 0.5f);
                check.pivot = new Vector2(0.5f, 0.5f);
                // The checkmark is centred 34 units from the left edge. The item label starts at
                // 72, which keeps the two from overlapping.
                check.anchoredPosition = new Vector2(34f, 0f);
                check.sizeDelta = new Vector2(32f, 32f);
            }
        }

        private void ConfigureItemLabelText(TMP_Text text)
        {
            if (text == null)
                return;

            text.enableAutoSizing = true;
            text.fontSizeMin = Mathf.Max(1f, dropdownItemFontSizeMin);
            text.fontSizeMax = Mathf.Max(text.fontSizeMin, dropdownItemFontSizeMax);
            text.textWrappingMode = TextWrappingModes.NoWrap;
            text.overflowMode = TextOverflowModes.Ellipsis;
            text.alignment = TextAlignmentOptions.MidlineLeft;
            text.margin = new Vector4(12f, 0f, 12f, 0f);
            text.raycastTarget = false;

            var rect = text.rectTransform;
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.offsetMin = new Vector2(72f, 0f);
            rect.offsetMax = new Vector2(-16f, 0f);
        }

        /// <summary>
        /// Any index outside m_Musics becomes -1, and Play is then disabled through
        /// SetUiInteractable.
        /// </summary>
        private void OnMusicSelected(int index)
        {
            m_SelectedIndex = index >= 0 && index < m_Musics.Count ? index : -1;
            SetUiInteractable();
        }

        /// <summary>
        /// Checks happen in order: loading in progress, selection, timeline data, then runtime
        /// readiness. Only after all pass is the current playback stopped and a new
        /// PlaySelectedRoutine started.
        /// </summary>
        private void OnPlayClicked()
        {
            if (m_IsLoading || m_LoadRoutine != null)
            {
                ShowMessage("Loading resource...", 0f);
                return;
            }

            MusicEntry entry;
            if (!TryGetSelectedMusic(out entry))
            {
                StopCurrentPlaybackEffects(false);
                ShowMessage("No music selected.", 5f);
                return;
            }

            if (!entry.HasTimeline)
            {
                StopCurrentPlaybackEffects(false);
                ShowMessage("Timeline not found for: " + entry.Name, 5f);
                return;
            }

            string playbackErrorMessage;
            // This check comes before StopCurrentPlaybackEffects, so a failed readiness check
            // leaves any current playback running.
            if (!EnsurePlaybackRuntimeReady(out playbackErrorMessage))
            {
                ShowMessage(playbackErrorMessage, 5f);
                Debug.LogWarning("[StagelightEntitySystemRefactor/BuilderGroupLightStage] " + playbackErrorMessage);
                return;
            }

            StopCurrentPlaybackEffects(false);
            m_PlayRoutine = StartCoroutine(PlaySelectedRoutine(entry));
        }

        /// <summary>
        /// Rebinds scene references and then makes sure the timeline and layout objects are active
        /// and have data. It succeeds only when ReadyState reaches ReadyToPlay. The first failing
        /// step supplies errorMessage.
        /// </summary>
        private bool EnsurePlaybackRuntimeReady(out string errorMessage)
        {
            errorMessage = null;
            BindSceneReferences();

            if (audioSource == null)
            {
                errorMessage = "AudioSource not found.";
                return false;
            }

            if (!EnsureTimelineAuthoringForPlayback(out errorMessage))
                return false;
            if (!EnsureStageLayoutForPlayback(out errorMessage))
                return false;

            UpdateReadyState();
            if (ReadyState < StageLightRuntimeReadyState.ReadyToPlay)
            {
                errorMessage = string.IsNullOrWhiteSpace(LastReadyReason)
                    ? "Loading stage light..."
                    : LastReadyReason;
                return false;
            }

            return true;
        }

        /// <summary>
        /// LastReadyReason is null exactly when EvaluateReadyState returns ReadyToPlay or Playing.
        /// </summary>
        private void UpdateReadyState()
        {
            LastReadyReason = null;
            string reason;
            ReadyState = EvaluateReadyState(out reason);
            LastReadyReason = reason;
        }

        /// <summary>
        /// Walks the dependency chain in order and returns the last stage that was reached before
        /// the first unmet requirement, along with a reason. For example, a layout with JSON but no
        /// catalog entities yet gives LayoutBuilt.
        /// </summary>
        private StageLightRuntimeReadyState EvaluateReadyState(out string reason)
        {
            reason = null;

            if (layoutAuthoring == null)
            {
                reason = "Loading stage light... missing layout authoring.";
                return StageLightRuntimeReadyState.None;
            }

            if (!layoutAuthoring.gameObject.activeInHierarchy)
            {
                reason = "Loading stage light... layout runtime inactive.";
                return StageLightRuntimeReadyState.LayoutAuthoringCreated;
            }

            if (layoutAuthoring.layoutJson == null || string.IsNullOrWhiteSpace(layoutAuthoring.layoutJson.text))
            {
                reason = "Loading stage light... missing layout json.";
                return StageLightRuntimeReadyState.LayoutAuthoringCreated;
            }

            var catalogBeamCount = GetCatalogBeamCount();
            var beamBindingCount = GetBeamBindingCount();
            // Catalog data and beam bindings must both exist as ECS entities. Having a layout JSON
            // alone is not enough.
            if (catalogBeamCount <= 0 || beamBindingCount <= 0)
            {
                reason =
                    "Loading stage light... catalog not ready. " +
                    "catalogBeamCount=" + catalogBeamCount + " beamBindingCount=" + beamBindingCount;
                return StageLightRuntimeReadyState.LayoutBuilt;
            }

            if (timelineAuthoring == null)
            {
                reason = "Loading stage light... missing timeline authoring.";
                return StageLightRuntimeReadyState.CatalogReady;
            }

            if (!timelineAuthoring.isActiveAndEnabled)
            {
                reason = "Loading stage light... timeline runtime inactive.";
                return StageLightRuntimeReadyState.TimelineAuthoringBound;
            }

            if (audioSource == null)
            {
                reason = "Loading stage light... missing audio source.";
                return StageLightRuntimeReadyState.TimelineLoaded;
            }

            // The GPU effects switch and the renderer's running state both report AudioLoaded when
            // they fail, and they differ only in the reason text.
            if (!VolumetricLightBeamEntity.BeamGpuIndirectRenderSystem.ShouldUseGpuStageLightEffects())
            {
                reason = "Loading stage light... GPU stage-light effects disabled.";
                return StageLightRuntimeReadyState.AudioLoaded;
            }

            if (!VolumetricLightBeamEntity.BeamGpuIndirectRenderSystem.IsRunning)
            {
                reason = "Loading stage light... indirect renderer not running.";
                return StageLightRuntimeReadyState.AudioLoaded;
            }

            if (!m_IsPlaybackActive)
                return StageLightRuntimeReadyState.ReadyToPlay;

            return StageLightRuntimeReadyState.Playing;
        }

        /// <summary>
        /// Sums beamCount over every StageLightCatalog entity in the default world, and returns 0
        /// when there is no world. The Temp array and the query are disposed by the using blocks.
        /// </summary>
        private static int GetCatalogBeamCount()
        {
            var world = World.DefaultGameObjectInjectionWorld;
            if (world == null || !world.IsCreated)
                return 0;

            var entityManager = world.EntityManager;
            using (var query = entityManager.CreateEntityQuery(
                       ComponentType.ReadOnly<StageLightCatalogTag>(),
                       ComponentType.ReadOnly<StageLightCatalog>()))
            using (var catalogs = query.ToComponentDataArray<StageLightCatalog>(Allocator.Temp))
            {
                int total = 0;
                for (int i = 0; i < catalogs.Length; i++)
                    total += catalogs[i].beamCount;
                return total;
            }
        }

        /// <summary>
        /// Counts the StageLightBeamBinding entities in the default world, and returns 0 when there
        /// is no world.
        /// </summary>
        private static int GetBeamBindingCount()
        {
            var world = World.DefaultGameObjectInjectionWorld;
            if (world == null || !world.IsCreated)
                return 0;

            var entityManager = world.EntityManager;
            using (var query = entityManager.CreateEntityQuery(ComponentType.ReadOnly<StageLightBeamBinding>()))
                return query.CalculateEntityCount();
        }

        /// <summary>
        /// Refreshes the reference and, if allowed, creates a timeline object. Any object or
        /// component it finds switched off is switched on again. It fails if the component still is
        /// not active and enabled, for example because a parent is inactive.
        /// </summary>
        private bool EnsureTimelineAuthoringForPlayback(out string errorMessage)
        {
            errorMessage = null;
            RefreshStageLightRuntimeReferences();
            if (timelineAuthoring == null && createRuntimeTimelineAuthoringIfMissing)
            {
                var timelineObject = new GameObject(RuntimeTimelineObjectName);
                // The object stays inactive while the component is added, so the push and playback
                // flags are set before the component is first enabled.
                timelineObject.SetActive(false);

                timelineAuthoring = timelineObject.AddComponent<StageLightTimelineAuthoring>();
                timelineAuthoring.pushOnEnable = false;
                timelineAuthoring.pushWhenJsonChanges = false;
                timelineAuthoring.enabledPlayback = false;

                timelineObject.SetActive(true);
            }

            if (timelineAuthoring == null)
            {
                errorMessage = "Timeline authoring not found.";
                return false;
            }

            if (!timelineAuthoring.gameObject.activeSelf)
                timelineAuthoring.gameObject.SetActive(true);
            if (!timelineAuthoring.enabled)
                timelineAuthoring.enabled = true;
            // Activating the object itself does not help when an ancestor is inactive. That case
            // shows up here.
            if (!timelineAuthoring.isActiveAndEnabled)
            {
                errorMessage = "Timeline runtime is inactive.";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Makes sure the layout authoring is active and holds layout JSON. Only in non-strict mode
        /// does it try loading the newest layout file, without forcing, when the JSON is missing.
        /// </summary>
        private bool EnsureStageLayoutForPlayback(out string errorMessage)
        {
            errorMessage = null;
            if (!requireStageLayoutForPlayback)
                return true;

            RefreshStageLightRuntimeReferences();
            if (layoutAuthoring == null)
            {
                errorMessage = "Stage layout authoring not found.";
                return false;
            }

            if (!layoutAuthoring.gameObject.activeSelf)
                layoutAuthoring.gameObject.SetActive(true);
            if (!layoutAuthoring.enabled)
                layoutAuthoring.enabled = true;
            if (!layoutAuthoring.gameObject.activeInHierarchy)
            {
                errorMessage = "Stage layout runtime is inactive.";
                return false;
            }

            // Existing JSON text is accepted as is. No version or content check is made here.
            if (layoutAuthoring.layoutJson != null && !string.IsNullOrWhiteSpace(layoutAuthoring.layoutJson.text))
                return true;

            // Strict mode never loads layouts from files, so missing data must be supplied by
            // whoever bound the runtime references.
            if (m_StrictRuntimeRigBinding)
            {
                errorMessage = "Stage layout data not ready.";
                return false;
            }

            var reloadResult = TryReloadLatestStageLayout(false);
            if (reloadResult.success &&
                layoutAuthoring.layoutJson != null &&
                !string.IsNullOrWhiteSpace(layoutAuthoring.layoutJson.text))
            {
                return true;
            }

            // The reload's own message is preferred, because it names the exact problem, such as a
            // missing file or a parse failure.
            errorMessage = !string.IsNullOrWhiteSpace(reloadResult.message)
                ? reloadResult.message
                : "Stage layout data not ready.";
            return false;
        }

        /// <summary>
        /// Loads the clip if needed, prepares the timeline, binds both, and starts audio. Every
        /// exit path clears m_PlayRoutine, because Update and OnPlayClicked read that handle.
        /// </summary>
        private IEnumerator PlaySelectedRoutine(MusicEntry entry)
        {
            // Waits one frame after StopCurrentPlaybackEffects before the new track starts.
            yield return null;

            AudioClip clip;
            if (entry.AudioClip != null)
            {
                clip = entry.AudioClip;
            }
            else
            {
                // StreamingAssets entries have only a path, so the audio is downloaded from a file
                // URI. The AudioType is chosen from the file extension.
                using (var request = UnityWebRequestMultimedia.GetAudioClip(ToFileUri(entry.AudioPath), GetAudioType(entry.AudioPath)))
                {
                    yield return request.SendWebRequest();
                    if (request.result != UnityWebRequest.Result.Success)
                    {
                        ShowMessage("Failed to load music: " + entry.Name, 5f);
                        Debug.LogWarning("[StagelightEntitySystemRefactor/BuilderGroupLightStage] Failed to load audio '" + entry.AudioPath + "': " + request.error);
                        m_PlayRoutine = null;
                        yield break;
                    }

                    clip = DownloadHandlerAudioClip.GetContent(request);
                }
            }

            if (clip == null)
            {
                ShowMessage("Failed to load music: " + entry.Name, 5f);
                m_PlayRoutine = null;
                yield break;
            }

            bool timelinePrepared = false;
            // The timeline may be baked on a worker thread, so this step can take several frames.
            // The result comes back through the callback.
            yield return PrepareTimelineRoutine(entry, value => timelinePrepared = value);
            if (!timelinePrepared)
            {
                ShowMessage("Timeline is empty: " + entry.ExpectedTimelineFileName, 5f);
                Debug.LogWarning("[StagelightEntitySystemRefactor/BuilderGroupLightStage] Timeline is empty for music '" + entry.Name + "'. source=" + entry.GetTimelineDebugSource());
                // A clip downloaded for this attempt is destroyed, because nothing else will own
                // it. Resources clips and the clip currently playing are kept.
                if (entry.AudioClip == null && clip != m_DownloadedClip)
                    Destroy(clip);
                m_PlayRoutine = null;
                yield break;
            }

            audioSource.Stop();
            audioSource.clip = clip;
            // The previously downloaded clip is released only after the source has switched to the
            // new clip.
            if (m_DownloadedClip != null && m_DownloadedClip != clip)
                Destroy(m_DownloadedClip);
            // Only downloaded clips are tracked, so a later play or OnDestroy frees exactly one of
            // them.
            m_DownloadedClip = entry.AudioClip != null ? null : clip;
            audioSource.time = 0f;

            var parsedTimelineSourceId = entry.TimelineSourceId;
            // Passes the entry's already parsed cue lists and hash, together with its source id
            // and its Resources asset, which is null for StreamingAssets entries.
            timelineAuthoring.SetParsedTimelineJson(
                entry.ResourceTimelineAsset,
                parsedTimelineSourceId,
                entry.ParsedCues,
                entry.ParsedShaderCues,
                entry.TimelineHash,
                true,
                true,
                0f,
                false);
            Debug.Log(
                "[StagelightEntitySystemRefactor/BuilderGroupLightStage] Playback bound. " +
                "music=" + entry.Name + " timeline=" + parsedTimelineSourceId +
                " timelineObject=" + GetScenePath(timelineAuthoring) +
                " layoutObject=" + GetScenePath(layoutAuthoring) +
                " " +
                "source=" + entry.GetTimelineDebugSource() + " bytes=" + entry.TimelineJsonLength + " " +
                "cues=" + entry.ParsedCues.Count + " shaderCues=" + entry.ParsedShaderCues.Count);
            audioSource.Play();
            // Waits one frame before checking isPlaying, giving the source a frame to start.
            yield return null;

            if (!audioSource.isPlaying)
            {
                // stopPlayRoutine is false because this code is running inside m_PlayRoutine
                // itself. The handle is cleared by hand just after.
                StopCurrentPlaybackEffects(false, false);
                ShowMessage("Failed to play music: " + entry.Name, 5f);
                Debug.LogWarning("[StagelightEntitySystemRefactor/BuilderGroupLightStage] AudioSource failed to play '" + entry.Name + "'.");
                m_PlayRoutine = null;
                yield break;
            }

            // From here on, Update watches for the track ending, and ReadyState reports Playing.
            m_IsPlaybackActive = true;
            UpdateReadyState();
            HideMessage();
            m_PlayRoutine = null;
        }

        /// <summary>
        /// During a load, the loading message is left visible. Otherwise the message is hidden.
        /// </summary>
        private void OnStopClicked()
        {
            StopCurrentPlaybackEffects(!m_IsLoading);
        }

        /// <summary>
        /// Remembers the selected song, stops playback, cancels any load in progress and starts a
        /// forced reload. When the reload succeeds, the same song plays again.
        /// </summary>
        private void OnReloadClicked()
        {
            ShowMessage("Loading resource...", 0f);

            string selectedName = null;
            MusicEntry selected;
            if (TryGetSelectedMusic(out selected))
                selectedName = selected.Name;

            m_PlaySelectedAfterReload = !string.IsNullOrWhiteSpace(selectedName);
            StopCurrentPlaybackEffects(false);

            if (m_LoadRoutine != null)
            {
                // Stopping the old load keeps two loads from clearing and refilling m_Musics at
                // the same time.
                StopCoroutine(m_LoadRoutine);
                m_LoadRoutine = null;
            }

            // Clearing the clip releases the source's hold on it. Update also ignores a source
            // with no clip.
            if (audioSource != null)
                audioSource.clip = null;

            m_PendingSelectedMusicName = selectedName;
            m_LoadRoutine = StartCoroutine(LoadResourceRoutine(true, true));
        }

        /// <summary>
        /// The Stop button stays usable during a load only while playback is active. Play also
        /// needs a valid selection.
        /// </summary>
        private void SetUiInteractable()
        {
            bool hasSelection = m_SelectedIndex >= 0 && m_SelectedIndex < m_Musics.Count;

            if (listMusticDropdown != null)
                listMusticDropdown.interactable = !m_IsLoading && m_Musics.Count > 0;
            if (playButton != null)
                playButton.interactable = !m_IsLoading && hasSelection;
            if (stopButton != null)
                stopButton.interactable = !m_IsLoading || m_IsPlaybackActive;
            if (reloadButton != null)
                reloadButton.interactable = !m_IsLoading;
        }

        /// <summary>
        /// Stops the play routine unless told not to, marks playback inactive, and stops both the
        /// audio and the timeline. It is safe to call with nothing playing.
        /// </summary>
        private void StopCurrentPlaybackEffects(bool hideMessage, bool stopPlayRoutine = true)
        {
            if (stopPlayRoutine && m_PlayRoutine != null)
            {
                StopCoroutine(m_PlayRoutine);
                m_PlayRoutine = null;
            }

            m_IsPlaybackActive = false;

            if (audioSource != null)
                audioSource.Stop();

            if (timelineAuthoring != null)
                timelineAuthoring.StopTimelinePlayback();

            if (hideMessage && !m_IsLoading)
                HideMessage();
        }

        /// <summary>
        /// A duration of 0 or less keeps the message until HideMessage or another ShowMessage. Any
        /// pending auto-hide is cancelled first, so only the newest message's timer runs.
        /// </summary>
        public void ShowMessage(string message, float duration = 5f)
        {
            if (messageText == null)
            {
                Debug.LogWarning("[StagelightEntitySystemRefactor/BuilderGroupLightStage] " + message);
                return;
            }

            if (m_HideMessageRoutine != null)
            {
                StopCoroutine(m_HideMessageRoutine);
                m_HideMessageRoutine = null;
            }

            messageText.gameObject.SetActive(true);
            messageText.text = message;

            if (duration > 0f)
                m_HideMessageRoutine = StartCoroutine(HideMessageAfter(duration));
        }

        public void HideMessage()
        {
            if (m_HideMessageRoutine != null)
            {
                StopCoroutine(m_HideMessageRoutine);
                m_HideMessageRoutine = null;
            }

            if (messageText == null)
                return;

            messageText.text = string.Empty;
            messageText.gameObject.SetActive(false);
        }

        /// <summary>
        /// The handle is cleared before HideMessage, so HideMessage does not stop the coroutine it
        /// is running in.
        /// </summary>
        private IEnumerator HideMessageAfter(float duration)
        {
            yield return new WaitForSeconds(duration);
            m_HideMessageRoutine = null;
            HideMessage();
        }

        /// <summary>
        /// Returns false for an index outside m_Musics, which can happen after a reload shrinks the
        /// list.
        /// </summary>
        private bool TryGetSelectedMusic(out MusicEntry entry)
        {
            entry = null;
            if (m_SelectedIndex < 0 || m_SelectedIndex >= m_Musics.Count)
                return false;

            entry = m_Musics[m_SelectedIndex];
            return entry != null;
        }

        /// <summary>
        /// Reads the timeline text from the Resources lookup. The result is null when the music has
        /// no timeline asset.
        /// </summary>
        private string TryGetResourceTimelineJson(string musicName)
        {
            var asset = TryGetResourceTimelineAsset(musicName);
            return asset != null ? asset.text : null;
        }

        private TextAsset TryGetResourceTimelineAsset(string musicName)
        {
            TextAsset result;
            m_ResourceTimelineLookup.TryGetValue(musicName, out result);
            return result;
        }

        /// <summary>
        /// "timeline_SongA" becomes "SongA". A name without the prefix, checked without regard to
        /// case, gives an empty string.
        /// </summary>
        private static string TimelineAssetNameToMusicName(string timelineAssetName)
        {
            if (string.IsNullOrWhiteSpace(timelineAssetName))
                return string.Empty;

            const string prefix = "timeline_";
            if (!timelineAssetName.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                return string.Empty;

            return timelineAssetName.Substring(prefix.Length);
        }

        /// <summary>
        /// The result must match the file name exactly, apart from case where the file system or
        /// the lookups ignore it. "SongA" becomes "timeline_SongA.json".
        /// </summary>
        private static string GetExpectedTimelineFileName(string musicName)
        {
            return "timeline_" + musicName + ".json";
        }

        /// <summary>
        /// Tries the cheapest source first. It reuses an earlier parse, then a pre-baked sidecar
        /// blob, then the shared cache keyed by the JSON hash. Next it tries a worker-thread bake
        /// followed by a cache load, and finally a main-thread parse. Each fallback clears the cue
        /// lists before filling them again.
        /// </summary>
        private IEnumerator PrepareTimelineRoutine(
            MusicEntry entry,
            Action<bool> onPrepared)
        {
            if (entry == null)
            {
                onPrepared?.Invoke(false);
                yield break;
            }

            // An entry is parsed at most once per load. Reloads build new entries, so an edited
            // timeline is read again after Reload.
            if (entry.IsTimelineParsed)
            {
                onPrepared?.Invoke(true);
                yield break;
            }

            // A Resources asset's current text wins over the TimelineJson copied when the entry
            // was built.
            var timelineJson = entry.ResourceTimelineAsset != null ? entry.ResourceTimelineAsset.text : entry.TimelineJson;
            if (string.IsNullOrWhiteSpace(timelineJson))
            {
                onPrepared?.Invoke(false);
                yield break;
            }

            entry.ParsedCues.Clear();
            entry.ParsedShaderCues.Clear();

            if (TryLoadBakedTimelineBlob(entry, timelineJson))
            {
                onPrepared?.Invoke(true);
                yield break;
            }

            if (StageLightTimelineCache.IsReady)
            {
                // The same hash keys the cache lookup before the bake and after it, so a
                // successful bake is loaded straight back into this entry's lists.
                var cachedHash = StageLightTimelineJsonModel.Fnv1a(timelineJson);
                if (StageLightTimelineCache.TryLoad(cachedHash, entry.ParsedCues, entry.ParsedShaderCues))
                {
                    MarkTimelineParsed(entry, timelineJson, cachedHash);
                    onPrepared?.Invoke(true);
                    yield break;
                }

                // Bake off the main thread so heavy timelines don't hitch the frame.
                var bakeTask = Task.Run(() =>
                {
                    int parsedHash;
                    var baked = StageLightTimelineCache.TryBakeFromJson(timelineJson, out parsedHash);
                    return baked;
                });
                // Polls once per frame, so the main thread keeps rendering while the bake runs.
                while (!bakeTask.IsCompleted)
                    yield return null;

                if (bakeTask.IsFaulted)
                {
                    Debug.LogWarning(
                        "[StagelightEntitySystemRefactor/BuilderGroupLightStage] Off-thread timeline bake failed, " +
                        "falling back to main-thread parse. music=" + entry.Name +
                        " error=" + bakeTask.Exception?.GetBaseException().Message);
                }
                else if (bakeTask.Result &&
                    StageLightTimelineCache.TryLoad(cachedHash, entry.ParsedCues, entry.ParsedShaderCues))
                {
                    MarkTimelineParsed(entry, timelineJson, cachedHash);
                    onPrepared?.Invoke(true);
                    yield break;
                }

                // Cache miss: fall through to the main-thread parser.
                entry.ParsedCues.Clear();
                entry.ParsedShaderCues.Clear();
            }

            // This runs when no cache is ready, or when the cache could not supply the data.
            int parsedHashMainThread;
            var ok = StageLightTimelineJsonModel.TryParse(
                timelineJson, entry.ParsedCues, entry.ParsedShaderCues, out parsedHashMainThread);
            if (!ok)
            {
                Debug.LogError(
                    "[StagelightEntitySystemRefactor/BuilderGroupLightStage] Failed to parse reloaded timeline. " +
                    "music=" + entry.Name + " " +
                    "source=" + entry.GetTimelineDebugSource() + " bytes=" + timelineJson.Length);
                onPrepared?.Invoke(false);
                yield break;
            }

            MarkTimelineParsed(entry, timelineJson, parsedHashMainThread);
            onPrepared?.Invoke(true);
        }

        /// <summary>
        /// The source id is the Resources asset name when there is one, and otherwise the expected
        /// file name without .json, for example timeline_SongA.
        /// </summary>
        private void MarkTimelineParsed(MusicEntry entry, string json, int sourceHash)
        {
            entry.TimelineHash = sourceHash;
            entry.TimelineJsonLength = json.Length;
            entry.TimelineSourceId = entry.ResourceTimelineAsset != null
                ? entry.ResourceTimelineAsset.name
                : Path.GetFileNameWithoutExtension(entry.ExpectedTimelineFileName);
            entry.IsTimelineParsed = true;
        }

        /// <summary>
        /// The blob sits next to the timeline JSON with the binary model's extension. Resources
        /// entries have no TimelinePath, so they never use a blob.
        /// </summary>
        private bool TryLoadBakedTimelineBlob(MusicEntry entry, string json)
        {
            if (entry == null || string.IsNullOrWhiteSpace(entry.TimelinePath))
                return false;

            string blobPath;
            try
            {
                blobPath = Path.ChangeExtension(entry.TimelinePath, StageLightTimelineBinaryModel.FileExtension);
            }
            catch
            {
                return false;
            }

            if (string.IsNullOrEmpty(blobPath) || !File.Exists(blobPath))
                return false;

            byte[] bytes;
            try
            {
                bytes = File.ReadAllBytes(blobPath);
            }
            catch (Exception e)
            {
                Debug.LogWarning(
                    "[StagelightEntitySystemRefactor/BuilderGroupLightStage] Failed to read timeline blob '" +
                    blobPath + "': " + e.Message);
                return false;
            }

            int blobHash;
            // Partial data from a failed blob read is cleared, so the later parse steps start from
            // empty lists.
            if (!StageLightTimelineBinaryModel.TryLoad(
                    bytes,
                    entry.ParsedCues,
                    entry.ParsedShaderCues,
                    out blobHash))
            {
                entry.ParsedCues.Clear();
                entry.ParsedShaderCues.Clear();
                return false;
            }

            // A stale blob (JSON changed but its sidecar was not rebaked) is ignored.
            var jsonHash = StageLightTimelineJsonModel.Fnv1a(json);
            if (blobHash != jsonHash)
            {
                entry.ParsedCues.Clear();
                entry.ParsedShaderCues.Clear();
                return false;
            }

            entry.TimelineHash = blobHash;
            entry.TimelineJsonLength = json.Length;
            entry.TimelineSourceId = entry.ResourceTimelineAsset != null
                ? entry.ResourceTimelineAsset.name
                : Path.GetFileNameWithoutExtension(entry.ExpectedTimelineFileName);
            entry.IsTimelineParsed = true;

            Debug.Log(
                "[StagelightEntitySystemRefactor/BuilderGroupLightStage] Loaded pre-baked timeline blob. " +
                "music=" + entry.Name + " " +
                "cues=" + entry.ParsedCues.Count + " shaderCues=" + entry.ParsedShaderCues.Count +
                " blobBytes=" + bytes.Length);
            return true;
        }

        /// <summary>
        /// Describes one selectable song. It holds either an AudioClip from Resources or an
        /// AudioPath to download, plus the timeline source and its cached parse results, which are
        /// filled on first play.
        /// </summary>
        private sealed class MusicEntry
        {
            public string Name;
            public string AudioPath;
            public string ExpectedTimelineFileName;
            public string TimelineJson;
            public string TimelinePath;
            public AudioClip AudioClip;
            public TextAsset ResourceTimelineAsset;
            public int TimelineHash;
            public int TimelineJsonLength;
            public string TimelineSourceId;
            public bool IsTimelineParsed;

            /// <summary>
            /// These lists are filled and cleared in place by the timeline loaders. Their
            /// capacities are only initial sizes.
            /// </summary>
            public readonly List<StageLightCueElement> ParsedCues = new List<StageLightCueElement>(256);
            public readonly List<StageLightShaderCueElement> ParsedShaderCues = new List<StageLightShaderCueElement>(32);

            /// <summary>
            /// Either inline JSON text or a Resources asset counts as having a timeline. Whether it
            /// parses is checked only at play time.
            /// </summary>
            public bool HasTimeline => !string.IsNullOrWhiteSpace(TimelineJson) || ResourceTimelineAsset != null;

            /// <summary>
            /// Used in log lines. It prefers the file path, then the Resources asset, then the
            /// expected file name.
            /// </summary>
            public string GetTimelineDebugSource()
            {
                if (!string.IsNullOrWhiteSpace(TimelinePath))
                    return TimelinePath;
                if (ResourceTimelineAsset != null)
                    return "Resources/" + ResourceTimelineAsset.name;
                return ExpectedTimelineFileName ?? string.Empty;
            }
        }

        /// <summary>
        /// One layout candidate. Asset is set only for Resources assets and the assigned layout.
        /// Path and WriteTicks are set only for StreamingAssets files.
        /// </summary>
        private sealed class StageLayoutEntry
        {
            public string Name;
            public int Version;
            public string Json;
            public int Hash;
            public TextAsset Asset;
            public string Path;
            public long WriteTicks;
        }

        private string GetLayoutPrefix()
        {
            return !string.IsNullOrWhiteSpace(layoutFilePrefix)
                ? layoutFilePrefix.Trim()
                : "stage_light_layout_v";
        }

        /// <summary>
        /// "stage_light_layout_v12.json" gives 12. A name without the prefix, or with non-integer
        /// text after it such as "_v12b", returns false with version set to -1 or 0.
        /// </summary>
        private bool TryParseLayoutVersion(string assetName, out int version)
        {
            version = -1;
            if (string.IsNullOrWhiteSpace(assetName))
                return false;

            var name = Path.GetFileNameWithoutExtension(assetName.Trim());
            var prefix = GetLayoutPrefix();
            if (!name.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                return false;

            var versionText = name.Substring(prefix.Length);
            return int.TryParse(versionText, out version);
        }

        private enum ResourceSource
        {
            StreamingAssets,
            Resources
        }

        private struct LayoutReloadResult
        {
            public bool hasResult;
            public bool success;
            public string message;
        }

        /// <summary>
        /// "/StageLight\Musics/ " becomes "StageLight/Musics".
        /// </summary>
        private static string NormalizeResourcesPath(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
                return string.Empty;

            return path.Trim().Trim('/').Replace("\\", "/");
        }

        /// <summary>
        /// Application.streamingAssetsPath starts with "jar:" when the data lives inside an
        /// archive, as on Android. System.IO cannot list or read such paths.
        /// </summary>
        private static bool ShouldUseStreamingAssetsWebRequest()
        {
            return Application.streamingAssetsPath.StartsWith("jar:", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// A blank subfolder gives the StreamingAssets root with forward slashes. Otherwise the
        /// result is root + "/" + the normalised subfolder.
        /// </summary>
        private static string GetStreamingAssetsFolderPath(string subfolder)
        {
            var normalized = NormalizeStreamingAssetsRelativePath(subfolder);
            if (!string.IsNullOrEmpty(normalized))
                return CombineStreamingAssetsPath(Application.streamingAssetsPath, normalized);

            return Application.streamingAssetsPath.Replace("\\", "/");
        }

        /// <summary>
        /// A bare name goes into the subfolder: ("NCS", "a.mp3") gives &lt;root&gt;/NCS/a.mp3. An
        /// entry that contains a slash is taken as relative to the root: "NCS/a.mp3" gives
        /// &lt;root&gt;/NCS/a.mp3 and "Other/b.json" gives &lt;root&gt;/Other/b.json.
        /// </summary>
        private static string GetStreamingAssetsFilePath(string subfolder, string fileNameOrRelativePath)
        {
            var normalizedFile = NormalizeStreamingAssetsRelativePath(fileNameOrRelativePath);
            if (string.IsNullOrEmpty(normalizedFile))
                return GetStreamingAssetsFolderPath(subfolder);

            var normalizedSubfolder = NormalizeStreamingAssetsRelativePath(subfolder);
            if (normalizedFile.Contains("/") ||
                (!string.IsNullOrEmpty(normalizedSubfolder) &&
                 normalizedFile.StartsWith(normalizedSubfolder + "/", StringComparison.OrdinalIgnoreCase)))
            {
                return CombineStreamingAssetsPath(Application.streamingAssetsPath, normalizedFile);
            }

            return CombineStreamingAssetsPath(GetStreamingAssetsFolderPath(subfolder), normalizedFile);
        }

        /// <summary>
        /// Trims whitespace and slashes of either kind from both ends and turns backslashes into
        /// forward slashes. Blank input gives an empty string.
        /// </summary>
        private static string NormalizeStreamingAssetsRelativePath(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
                return string.Empty;

            return path.Trim().Trim('/', '\\').Replace("\\", "/");
        }

        /// <summary>
        /// Joins two parts with exactly one forward slash. When one side is blank, the other is
        /// returned unchanged.
        /// </summary>
        private static string CombineStreamingAssetsPath(string root, string relativePath)
        {
            var normalizedRoot = string.IsNullOrWhiteSpace(root)
                ? string.Empty
                : root.Trim().TrimEnd('/', '\\').Replace("\\", "/");
            var normalizedRelativePath = NormalizeStreamingAssetsRelativePath(relativePath);

            if (string.IsNullOrEmpty(normalizedRoot))
                return normalizedRelativePath;
            if (string.IsNullOrEmpty(normalizedRelativePath))
                return normalizedRoot;

            return normalizedRoot + "/" + normalizedRelativePath;
        }

        /// <summary>
        /// Extensions are compared after lowering case, so ".MP3" is accepted too.
        /// </summary>
        private static bool IsSupportedAudioFile(string path)
        {
            var extension = Path.GetExtension(path).ToLowerInvariant();
            return extension == ".mp3" || extension == ".wav" || extension == ".ogg";
        }

        /// <summary>
        /// Any extension other than .wav and .ogg is decoded as MPEG.
        /// </summary>
        private static AudioType GetAudioType(string path)
        {
            var extension = Path.GetExtension(path).ToLowerInvariant();
            switch (extension)
            {
                case ".wav": return AudioType.WAV;
                case ".ogg": return AudioType.OGGVORBIS;
                default: return AudioType.MPEG;
            }
        }

        private static string ToFileUri(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
                return string.Empty;

            var normalized = path.Replace("\\", "/");
            return new Uri(normalized).AbsoluteUri;
        }

        /// <summary>
        /// Returns the existing component so repeated normalisation passes never add duplicates.
        /// </summary>
        private static T GetOrAdd<T>(GameObject target) where T : Component
        {
            var component = target.GetComponent<T>();
            return component != null ? component : target.AddComponent<T>();
        }

        private static RectTransform FindChildRect(Transform root, string childName)
        {
            var child = FindChildRecursive(root, childName);
            return child != null ? child as RectTransform : null;
        }

        /// <summary>
        /// Searches depth-first in child order and returns the first descendant whose name matches
        /// exactly, with case counting. The root itself is never matched.
        /// </summary>
        private static Transform FindChildRecursive(Transform root, string childName)
        {
            if (root == null || string.IsNullOrWhiteSpace(childName))
                return null;

            for (int i = 0; i < root.childCount; i++)
            {
                var child = root.GetChild(i);
                if (string.Equals(child.name, childName, StringComparison.Ordinal))
                    return child;

                var nested = FindChildRecursive(child, childName);
                if (nested != null)
                    return nested;
            }

            return null;
        }

        /// <summary>
        /// Looks first at this object, then its descendants, then the whole scene. Controls under
        /// the controller therefore win over objects with the same name elsewhere.
        /// </summary>
        private T FindComponentInControllerScope<T>(string objectName) where T : Component
        {
            if (!string.IsNullOrWhiteSpace(objectName))
            {
                if (string.Equals(gameObject.name, objectName, StringComparison.Ordinal))
                {
                    var ownComponent = GetComponent<T>();
                    if (ownComponent != null)
                        return ownComponent;
                }

                var descendant = FindChildRecursive(transform, objectName);
                if (descendant != null)
                {
                    var descendantComponent = descendant.GetComponent<T>();
                    if (descendantComponent != null)
                        return descendantComponent;
                }
            }

            return FindComponentByGameObjectName<T>(objectName);
        }

        /// <summary>
        /// Inactive objects are included, but objects outside a valid scene, such as prefab assets,
        /// are ignored. The first active match is returned, and otherwise the first inactive one.
        /// </summary>
        private static T FindComponentByGameObjectName<T>(string objectName) where T : Component
        {
            var components = UnityEngine.Object.FindObjectsByType<T>(FindObjectsInactive.Include, FindObjectsSortMode.None);
            T fallback = null;
            for (int i = 0; i < components.Length; i++)
            {
                var component = components[i];
                if (component == null || !component.gameObject.scene.IsValid())
                    continue;
                if (!string.Equals(component.gameObject.name, objectName, StringComparison.Ordinal))
                    continue;

                if (component.gameObject.activeInHierarchy)
                    return component;
                if (fallback == null)
                    fallback = component;
            }

            return fallback;
        }

        /// <summary>
        /// Builds a "Root/Child/Leaf" path for log messages, or "&lt;null&gt;" when the component
        /// is missing.
        /// </summary>
        private static string GetScenePath(Component component)
        {
            if (component == null)
                return "<null>";

            var transform = component.transform;
            var path = transform.name;
            while (transform.parent != null)
            {
                transform = transform.parent;
                path = transform.name + "/" + path;
            }

            return path;
        }

        /// <summary>
        /// Returns the first instance of the type found in a loaded scene, active or not. The order
        /// among several instances is not defined, because FindObjectsSortMode.None is used.
        /// </summary>
        private static T FindFirstSceneComponent<T>() where T : Component
        {
            var components = UnityEngine.Object.FindObjectsByType<T>(FindObjectsInactive.Include, FindObjectsSortMode.None);
            for (int i = 0; i < components.Length; i++)
            {
                var component = components[i];
                if (component != null &&
                    component.gameObject != null &&
                    component.gameObject.scene.IsValid())
                {
                    return component;
                }
            }

            return null;
        }

        /// <summary>
        /// Places a centred white label 210 units above the bottom of the first Canvas found,
        /// including inactive ones. It returns null when there is no Canvas. The label starts
        /// inactive, and ShowMessage activates it.
        /// </summary>
        private static TMP_Text CreateRuntimeMessageText()
        {
            var canvas = UnityEngine.Object.FindFirstObjectByType<Canvas>(FindObjectsInactive.Include);
            if (canvas == null)
                return null;

            var go = new GameObject("Message", typeof(RectTransform), typeof(CanvasRenderer), typeof(TextMeshProUGUI));
            go.transform.SetParent(canvas.transform, false);

            var rect = (RectTransform)go.transform;
            rect.anchorMin = new Vector2(0.5f, 0f);
            rect.anchorMax = new Vector2(0.5f, 0f);
            rect.pivot = new Vector2(0.5f, 0f);
            rect.anchoredPosition = new Vector2(0f, 210f);
            rect.sizeDelta = new Vector2(1100f, 80f);

            var text = go.GetComponent<TextMeshProUGUI>();
            text.alignment = TextAlignmentOptions.Center;
            text.fontSize = 34f;
            text.color = Color.white;
            text.raycastTarget = false;
            go.SetActive(false);

            return text;
        }
    }
}
