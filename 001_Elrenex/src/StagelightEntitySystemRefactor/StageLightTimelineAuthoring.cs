/*
 * Turns a timeline JSON asset into stage-light cue data on an ECS entity, once at bake time
 * through the nested baker and again at runtime. At runtime the JSON is parsed by PushTimeline, or
 * already-parsed lists arrive through SetParsedTimelineJson or SetPreparedTimeline. These lists
 * are cached, and PublishCachedTimeline writes the performance profile, cue buffer, playback
 * component and source component to an entity that EnsureEntity creates or repairs in the default
 * injection world. Each publish bumps a version counter and stamps a playback start in ECS time,
 * while a separate clock in Time.timeAsDouble drives shader cues, which Update ticks every frame.
 * Update also republishes when the entity vanishes and can repush when the JSON changes; the stop
 * and cleanup paths hide beams or destroy the entity.
 */
using System;
using System.Collections.Generic;
using Elrenex._App.Core._Shared.STAGE_LIGHT_SYSTEM.StagelightEntitySystemRefactor.Runtime.Timeline;
using Elrenex.Features.Client.StageLight;
using Unity.Collections;
using Unity.Entities;
using Unity.Profiling;
using UnityEngine;
using VolumetricLightBeamEntity;
using Debug = UnityEngine.Debug;

namespace StagelightEntitySystemRefactor
{
    /// <summary>
    /// Only one of these may sit on a GameObject, so each object owns at most one cue playback
    /// entity and one set of shader cue state.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class StageLightTimelineAuthoring : MonoBehaviour
    {
        /// <summary>
        /// Prefix of the publish-complete warning; the publish-skipped warning writes the same text
        /// inline.
        /// </summary>
        private const string DiagPrefix = "[STAGE_LIGHT_LIFECYCLE_DIAG]";

        /// <summary>
        /// The first marker wraps all of PublishCachedTimeline and the other three wrap its phases,
        /// so in the profiler the phase timings nest inside the publish timing.
        /// </summary>
        private static readonly ProfilerMarker s_PublishTimelineMarker = new ProfilerMarker( "Timeline.PublishCached" );
        private static readonly ProfilerMarker s_PushProfilesMarker = new ProfilerMarker( "Timeline.Publish.PushProfiles" );
        private static readonly ProfilerMarker s_UploadCueBufferMarker = new ProfilerMarker( "Timeline.Publish.UploadCueBuffer" );
        private static readonly ProfilerMarker s_SetPlaybackMarker = new ProfilerMarker( "Timeline.Publish.SetPlayback" );

#region baker

        /// <summary>
        /// Baker for scene conversion: it parses the JSON and gives the primary entity the profile,
        /// playback and source components plus a cue buffer, even when parsing fails.
        /// </summary>
        private sealed class StageLightTimelineBaker : Baker<StageLightTimelineAuthoring>
        {
            /// <summary>
            /// Scratch lists reused across Bake calls and cleared at the start of each one. Shader
            /// cues are parsed into the second list, but only the first list is copied onto the
            /// entity.
            /// </summary>
            private readonly List<StageLightCueElement> m_BakedCues = new List<StageLightCueElement>( 256 );
            private readonly List<StageLightShaderCueElement> m_BakedShaderCues = new List<StageLightShaderCueElement>( 32 );

            public override void Bake( StageLightTimelineAuthoring authoring )
            {
                var entity = GetEntity( TransformUsageFlags.None );
                // Registers the TextAsset as a bake dependency, so editing it triggers a rebake.
                DependsOn( authoring.timelineJson );

                // A missing asset becomes an empty string, which goes to TryParse and then to the
                // failure branch below.
                var json = authoring.timelineJson != null ? authoring.timelineJson.text : string.Empty;
                this.m_BakedCues.Clear();
                this.m_BakedShaderCues.Clear();

                // On parse failure the baker still adds the same component set, with playback
                // disabled, sourceHash 0, an empty cue buffer and version left at its default, so
                // the entity's layout matches the success path.
                if( ! StageLightTimelineJsonModel.TryParse( json, this.m_BakedCues, this.m_BakedShaderCues, out var sourceHash ) )
                {
                    AddComponent( entity, authoring.BuildPerformanceProfile() );
                    AddComponent( entity, new StageLightCuePlayback
                    {
                        enabled = 0,
                        resetWhenDisabled = authoring.resetWhenDisabled ? (byte)1 : (byte)0,
                        playbackStartTimeSec = 0f,
                    } );
                    AddComponent( entity, new StageLightCueSource
                    {
                        kind = StageLightCueSourceKind.TimelineJson,
                        sourceId = ToFixed64( string.IsNullOrWhiteSpace( authoring.sourceId ) ? authoring.name : authoring.sourceId ),
                        sourceHash = 0,
                    } );
                    AddBuffer<StageLightCueElement>( entity );
                    return;
                }

                AddComponent( entity, authoring.BuildPerformanceProfile() );
                // Unlike the failure branch, the success branch starts at version 1 and follows
                // the inspector's enabledPlayback flag. The start time is left at 0, since the
                // baker has no runtime clock.
                AddComponent( entity, new StageLightCuePlayback
                {
                    enabled = authoring.enabledPlayback ? (byte)1 : (byte)0,
                    resetWhenDisabled = authoring.resetWhenDisabled ? (byte)1 : (byte)0,
                    version = 1,
                    playbackStartTimeSec = 0f,
                } );
                AddComponent( entity, new StageLightCueSource
                {
                    kind = StageLightCueSourceKind.TimelineJson,
                    sourceId = ToFixed64( string.IsNullOrWhiteSpace( authoring.sourceId ) ? authoring.name : authoring.sourceId ),
                    sourceHash = sourceHash,
                } );

                // The buffer is filled element by element from the scratch list in parse order.
                var buffer = AddBuffer<StageLightCueElement>( entity );
                for( var i = 0; i < this.m_BakedCues.Count; i++ )
                {
                    buffer.Add( this.m_BakedCues[i] );
                }
            }
        }

#endregion

        /// <summary>
        /// Asset read by PushTimeline, by the baker and by the change check in Update. The Set*
        /// methods replace it together with the parsed data.
        /// </summary>
        [Header( "Timeline" )]
        public TextAsset timelineJson;
        /// <summary>
        /// Written into StageLightCueSource through ToFixed64; when blank, the GameObject name is
        /// used instead.
        /// </summary>
        public string sourceId = "timeline_json";

        [Header( "Shape Profile" )]
        public LightBeamConfigSettings lightBeamConfigSettings;
        public string lightBeamConfigEnvironmentId;

        [Header( "Playback" )]
        public bool enabledPlayback = true;
        public bool resetWhenDisabled = true;
        /// <summary>
        /// When true, Update reads and hashes the JSON text every frame and calls PushTimeline when
        /// the asset or its text differs from the cached values.
        /// </summary>
        public bool pushWhenJsonChanges;
        /// <summary>
        /// When true, every OnEnable reparses the current asset and publishes it.
        /// </summary>
        public bool pushOnEnable = true;

        [Header( "Shader Timeline" )]
        public bool controlShaderTimeline = true;
        /// <summary>
        /// Resolved lazily when blank: first from this GameObject, then, if
        /// autoFindShaderEnvironmentController is set, by a scene-wide search that includes
        /// inactive objects. The resolved value is stored back into this field.
        /// </summary>
        public Elrenex.GPUInstancing.VFX_EnvironmentController shaderEnvironmentController;
        public bool autoFindShaderEnvironmentController = true;

#region performance

        /// <summary>
        /// When false, the published profile carries only enabled = 0 and every other profile field
        /// keeps its default.
        /// </summary>
        [Header( "Performance" )]
        public bool pushPerformanceProfile = true;
        public bool preferIndirectRendering = true;
        public bool suppressLegacyRenderer = true;
        public bool skipRuntimeMeshSyncForIndirectCompatibility = true;
        public bool adaptiveBudget = true;
        public bool validateTimelineLayoutTargets;

        [Header( "Frame Pacing" )]
        [Min( -1f )]
        public int targetFrameRate = 72;
        public bool autoMatchAndroidVrRefreshRate = true;
        [Range( 30, 144 )]
        public int androidVrFallbackTargetFrameRate = 72;
        public bool applyAndroidVrFoveatedRendering = true;
        [Range( 0f, 1f )]
        public float androidVrFoveatedRenderingLevel = 1f;
        [Min( 0 )]
        public int vSyncCount;
        [Header( "Beam Budget" )]
        [Min( 0 )]
        public int maxVisibleBeams = 1400;
        /// <summary>
        /// Int field with a float Min attribute; the profile builder raises it to at least 32.
        /// </summary>
        [Min( 32f )]
        public int adaptiveMinVisibleBeams = 384;
        [Range( 0.05f, 1f )]
        public float distanceCullScale = 0.28f;
        [Min( 1f )]
        public float distanceCullMin = 30f;
        /// <summary>
        /// The profile raises this to at least the raw distanceCullMin; for example, a min of 50
        /// and a max of 40 publish a max of 50.
        /// </summary>
        [Min( 1f )]
        public float distanceCullMax = 120f;
        [Min( 0f )]
        public float minProjectedRadiusPx = 2.2f;
        [Range( 0.1f, 1f )]
        public float adaptiveHighMotionVisibleBudgetScale = 0.65f;
        [Range( 0.1f, 1f )]
        public float adaptiveHighMotionDistanceScale = 0.75f;
        [Range( 0.01f, 1f )]
        public float adaptiveMotionLerp = 0.25f;
        [Min( 0.01f )]
        public float adaptivePosThreshold = 0.12f;
        [Min( 0.1f )]
        public float adaptiveRotThresholdDeg = 1.5f;
        public BeamShaderQualityTier qualityTier = BeamShaderQualityTier.MobileVrDense;
        [Range( 0.35f, 1f )]
        public float geometryRadiusScale = 0.82f;
        [Min( 0f )]
        public float fragmentClipThreshold;

#endregion

        /// <summary>
        /// Cue lists are either owned by this component or borrowed from a caller, as
        /// m_UsingBorrowedParsedTimelineLists records. Owned lists are cleared in place, while
        /// borrowed lists are swapped for new lists instead, so the caller's data is never cleared.
        /// </summary>
        private List<StageLightCueElement> m_Cues = new List<StageLightCueElement>( 64 );
        private List<StageLightShaderCueElement> m_ShaderCues = new List<StageLightShaderCueElement>( 32 );
        /// <summary>
        /// Shader cue hashes that were in their active window on the previous tick; a cue with
        /// triggerOnEnter fires only when its hash is missing here.
        /// </summary>
        private readonly HashSet<int> m_ActiveShaderCueHashes = new HashSet<int>();
        /// <summary>
        /// Scratch set filled during a tick and then copied into the active set.
        /// </summary>
        private readonly HashSet<int> m_NextActiveShaderCueHashes = new HashSet<int>();

        private Entity m_Entity = Entity.Null;
        private EntityManager m_EntityManager;
        private World m_World;
        /// <summary>
        /// Incremented on every publish, disable and stop so that readers of StageLightCuePlayback
        /// can see a change; as a ushort it wraps from 65535 to 0.
        /// </summary>
        private ushort m_Version;
        /// <summary>
        /// Shader cue clock origin in Time.timeAsDouble seconds. It is a different time base from
        /// playbackStartTimeSec, which uses ECS world time.
        /// </summary>
        private double m_ShaderPlaybackStartTimeSec;
        /// <summary>
        /// Offset applied on the next non-preserving publish; the setters clamp it to 0 or more.
        /// </summary>
        private float m_InitialPlaybackTimeSec;
        /// <summary>
        /// Asset instance id and text hash compared by HasTimelineJsonChanged to detect edits.
        /// </summary>
        private int m_CachedTimelineTextAssetId;
        private int m_CachedTimelineTextHash;
        /// <summary>
        /// Hash of the cached timeline; it is written into StageLightCueSource and compared by
        /// ShouldUploadCueBuffer to skip redundant buffer copies.
        /// </summary>
        private int m_ParsedTimelineSourceHash;
        private bool m_LoggedMissingShaderEnvironmentController;

        /// <summary>
        /// Re-entrancy guard around the recovery publish in Update.
        /// </summary>
        private bool m_RecoveringMissingPlaybackEntity;

        /// <summary>
        /// True once a timeline with cues is cached. It gates publishing and the missing-entity
        /// recovery in Update.
        /// </summary>
        private bool m_HasParsedTimelineCache;
        /// <summary>
        /// True while the shader clock belongs to enabled playback, which lets a preserving publish
        /// continue from the current elapsed time instead of restarting.
        /// </summary>
        private bool m_HasPlaybackClock;
        private bool m_UsingBorrowedParsedTimelineLists;
        /// <summary>
        /// Set only by a prepared timeline whose CueArray is created and non-empty; while set,
        /// publish does not copy m_Cues into the entity buffer.
        /// </summary>
        private bool m_UsePreparedCueRegistry;
        /// <summary>
        /// Remembers the last successful shape profile push, keyed by settings instance id and
        /// normalized environment id.
        /// </summary>
        private bool m_HasPushedShapeProfiles;
        private int m_LastPushedShapeProfileSettingsId;
        private string m_LastPushedShapeProfileEnvironmentId;

#region monobehaviour

        /// <summary>
        /// Parses the current asset and publishes it. Parse failure only logs a warning.
        /// </summary>
        private void OnEnable()
        {
            if( this.pushOnEnable )
            {
                this.PushTimeline();
            }
        }

        /// <summary>
        /// EnsureEntity can create a fresh entity or strip Disabled here, so disabling still leaves
        /// a playback entity that holds a disabled state. The cue buffer and source are left as
        /// they are.
        /// </summary>
        private void OnDisable()
        {
            if( ! this.EnsureEntity() )
            {
                return;
            }

            // Clearing the active set means shader cues with triggerOnEnter fire again after the
            // next publish.
            this.m_ActiveShaderCueHashes.Clear();
            this.m_NextActiveShaderCueHashes.Clear();
            this.m_Version++;
            this.m_EntityManager.SetComponentData( this.m_Entity, new StageLightCuePlayback
            {
                enabled = 0,
                resetWhenDisabled = this.resetWhenDisabled ? (byte)1 : (byte)0,
                version = this.m_Version,
                playbackStartTimeSec = 0f,
            } );

        }

        /// <summary>
        /// Replaces the asset and drops the cached parse, including the shape profile memory, so
        /// the next push reparses and re-pushes profiles. It publishes right away only in play mode
        /// on an active, enabled component; otherwise OnEnable or a later PushTimeline publishes.
        /// </summary>
        public void SetTimelineJson( TextAsset timeline, string sourceIdOverride = null, bool startPlayback = true, bool pushNow = true, float initialPlaybackTimeSec = 0f )
        {
            this.timelineJson = timeline;
            this.InvalidateParsedTimelineCache();
            if( ! string.IsNullOrWhiteSpace( sourceIdOverride ) )
            {
                // A blank override keeps the current sourceId; a non-blank one is trimmed before
                // it is stored.
                this.sourceId = sourceIdOverride.Trim();
            }
            this.enabledPlayback = startPlayback;
            // Negative start offsets clamp to zero; for example, -2 becomes 0.
            this.m_InitialPlaybackTimeSec = Mathf.Max( 0f, initialPlaybackTimeSec );
            if( pushNow && Application.isPlaying && this.isActiveAndEnabled )
            {
                this.PushTimeline();
            }
        }

        /// <summary>
        /// Installs a timeline parsed elsewhere. With borrowParsedLists the caller's lists are kept
        /// by reference, so later edits by the caller show up here; otherwise their contents are
        /// copied. Unlike SetTimelineJson, it publishes without checking isActiveAndEnabled and
        /// keeps the shape profile push memory.
        /// </summary>
        public void SetParsedTimelineJson(
            TextAsset timeline,
            string sourceIdOverride,
            List<StageLightCueElement> parsedCues,
            List<StageLightShaderCueElement> parsedShaderCues,
            int parsedSourceHash,
            bool startPlayback = true,
            bool pushNow = true,
            float initialPlaybackTimeSec = 0f,
            bool borrowParsedLists = false )
        {
            this.timelineJson = timeline;
            if( ! string.IsNullOrWhiteSpace( sourceIdOverride ) )
            {
                this.sourceId = sourceIdOverride.Trim();
            }

            this.enabledPlayback = startPlayback;
            this.m_InitialPlaybackTimeSec = Mathf.Max( 0f, initialPlaybackTimeSec );
            // Caching also resets the playback clock, so the publish below starts from
            // m_InitialPlaybackTimeSec.
            this.CacheParsedTimeline( parsedCues, parsedShaderCues, parsedSourceHash, borrowParsedLists );

            if( pushNow && Application.isPlaying )
            {
                this.PublishCachedTimeline( preservePlaybackElapsed: false );
            }
        }

        /// <summary>
        /// Installs a prepared timeline whose lists are always borrowed. A non-empty CueArray
        /// switches publish to skip the cue buffer upload. A null argument returns before any field
        /// changes.
        /// </summary>
        public void SetPreparedTimeline(
            TextAsset timeline,
            string sourceIdOverride,
            StageLightPreparedTimeline preparedTimeline,
            bool startPlayback = true,
            bool pushNow = true,
            float initialPlaybackTimeSec = 0f )
        {
            if( preparedTimeline == null )
            {
                return;
            }

            this.timelineJson = timeline;
            if( ! string.IsNullOrWhiteSpace( sourceIdOverride ) )
            {
                this.sourceId = sourceIdOverride.Trim();
            }

            this.enabledPlayback = startPlayback;
            this.m_InitialPlaybackTimeSec = Mathf.Max( 0f, initialPlaybackTimeSec );
            this.CachePreparedTimeline( preparedTimeline );

            if( pushNow && Application.isPlaying )
            {
                this.PublishCachedTimeline( preservePlaybackElapsed: false );
            }
        }

        /// <summary>
        /// Stops playback in stages: shader effects are stopped first, so they halt even when no
        /// ECS world exists. Then a disabled playback state is written with resetWhenDisabled
        /// forced to 0, and visible beams are hidden directly. The cached timeline is kept, but
        /// enabledPlayback is now false, so Update will not recover it.
        /// </summary>
        public void StopTimelinePlayback()
        {
            this.enabledPlayback = false;
            this.m_InitialPlaybackTimeSec = 0f;
            this.m_ActiveShaderCueHashes.Clear();
            this.m_NextActiveShaderCueHashes.Clear();
            this.StopShaderTimelineEffects();
            if( ! this.EnsureEntity() )
            {
                return;
            }

            this.m_Version++;
            this.m_EntityManager.SetComponentData( this.m_Entity, new StageLightCuePlayback
            {
                enabled = 0,
                resetWhenDisabled = 0,
                version = this.m_Version,
                playbackStartTimeSec = 0f,
            } );
            this.HideStageLightBeamEffects();
        }

        /// <summary>
        /// Tears down runtime state, destroying the entity only while its world is alive and the
        /// entity still exists. Clearing m_World means the next EnsureEntity treats the default
        /// world as new and resets the shape profile flag. m_Version is kept, so version numbers
        /// continue after a later publish.
        /// </summary>
        public void CleanupRuntime()
        {
            this.enabledPlayback = false;
            this.m_InitialPlaybackTimeSec = 0f;
            this.ResetParsedTimelineLists();
            this.m_ActiveShaderCueHashes.Clear();
            this.m_NextActiveShaderCueHashes.Clear();
            this.StopShaderTimelineEffects();

            if( this.m_World != null && this.m_World.IsCreated && this.m_Entity != Entity.Null && this.m_EntityManager.Exists( this.m_Entity ) )
            {
                this.m_EntityManager.DestroyEntity( this.m_Entity );
            }

            this.m_Entity = Entity.Null;
            this.m_EntityManager = default;
            this.m_World = null;
            this.m_CachedTimelineTextAssetId = 0;
            this.m_CachedTimelineTextHash = 0;
            this.m_ParsedTimelineSourceHash = 0;
            this.m_LoggedMissingShaderEnvironmentController = false;
            this.m_HasParsedTimelineCache = false;
            this.m_HasPlaybackClock = false;
            this.m_UsePreparedCueRegistry = false;
        }

        /// <summary>
        /// Per-frame driver, active only in play mode. It first recovers a lost entity, then
        /// handles JSON changes, then ticks shader cues.
        /// </summary>
        private void Update()
        {
            if( ! Application.isPlaying )
            {
                return;
            }

            // If the entity has been destroyed, disabled or stripped, the cached timeline is
            // republished with its elapsed time preserved. The frame then ends early, so no shader
            // tick runs on that frame.
            if( this.enabledPlayback && this.m_HasParsedTimelineCache && ! this.HasValidPlaybackEntity() )
            {
                if( ! this.m_RecoveringMissingPlaybackEntity )
                {
                    this.m_RecoveringMissingPlaybackEntity = true;
                    this.PublishCachedTimeline( preservePlaybackElapsed: true );
                    this.m_RecoveringMissingPlaybackEntity = false;
                }
                return;
            }

            // This check parses nothing until the hash or asset differs; PushTimeline updates the
            // cached hash before parsing, so invalid JSON is not retried every frame.
            if( this.pushWhenJsonChanges && this.HasTimelineJsonChanged() )
            {
                this.PushTimeline();
            }

            if( this.enabledPlayback )
            {
                this.TickShaderTimeline();
            }
        }

        /// <summary>
        /// Valid means the entity belongs to the current default world, still exists, carries
        /// playback, source, profile and cue buffer, and has no Disabled tag.
        /// </summary>
        private bool HasValidPlaybackEntity()
        {
            var world = World.DefaultGameObjectInjectionWorld;
            if( world == null || ! world.IsCreated || this.m_World != world || this.m_Entity == Entity.Null || ! this.m_EntityManager.Exists( this.m_Entity ) )
            {
                return false;
            }

            var hasPlayback = this.m_EntityManager.HasComponent<StageLightCuePlayback>( this.m_Entity );
            var hasSource = this.m_EntityManager.HasComponent<StageLightCueSource>( this.m_Entity );
            var hasProfile = this.m_EntityManager.HasComponent<StageLightPerformanceProfile>( this.m_Entity );
            var hasCues = this.m_EntityManager.HasBuffer<StageLightCueElement>( this.m_Entity );
            var disabled = this.m_EntityManager.HasComponent<Disabled>( this.m_Entity );
            return hasPlayback && hasSource && hasProfile && hasCues && ! disabled;
        }

#endregion

        /// <summary>
        /// Reparses the assigned JSON into owned lists and publishes it from the configured start
        /// offset. On empty or invalid JSON it logs a warning and returns without publishing.
        /// </summary>
        [ContextMenu( "StagelightEntitySystemRefactor/Push Timeline JSON" )]
        public void PushTimeline()
        {
            // A borrowed list is swapped for a new owned one first, so the Clear calls below
            // cannot empty a caller's list.
            this.EnsureOwnedParsedTimelineLists();
            this.m_Cues.Clear();
            this.m_ShaderCues.Clear();
            var json = this.timelineJson != null ? this.timelineJson.text : string.Empty;
            this.UpdateTimelineJsonHashCache( json );
            if( ! StageLightTimelineJsonModel.TryParse( json, this.m_Cues, this.m_ShaderCues, out var sourceHash ) )
            {
                Debug.LogWarning( "[StagelightEntitySystemRefactor/Timeline] Timeline json is empty or invalid. source=" + this.GetDebugSourceId() + " bytes=" + json.Length );
                return;
            }

            this.m_ParsedTimelineSourceHash = sourceHash;
            this.m_HasParsedTimelineCache = true;
            this.PublishCachedTimeline( preservePlaybackElapsed: false );
        }

        /// <summary>
        /// Writes the cached timeline to the entity: shape profiles, performance profile, cue
        /// buffer when needed, playback state, then source. With preservePlaybackElapsed and a live
        /// clock, elapsed time carries over; otherwise playback restarts at
        /// m_InitialPlaybackTimeSec.
        /// </summary>
        private void PublishCachedTimeline( bool preservePlaybackElapsed )
        {
            using var _ = s_PublishTimelineMarker.Auto();
            // EnsureEntity runs before the cache check, so a world entity is created or repaired
            // even when the publish is then skipped.
            var ensuredEntity = this.EnsureEntity();
            if( ! this.m_HasParsedTimelineCache || ! ensuredEntity )
            {
                Debug.LogWarning(
                    "[STAGE_LIGHT_LIFECYCLE_DIAG] TimelineAuthoring.Publish skipped "
                    + $"object={this.name} hasCache={this.m_HasParsedTimelineCache} ensuredEntity={ensuredEntity} "
                    + $"cues={this.m_Cues.Count} shaderCues={this.m_ShaderCues.Count} "
                    + $"source={this.GetDebugSourceId()} hash={this.m_ParsedTimelineSourceHash}");
                return;
            }

            {
                using var pushProfiles = s_PushProfilesMarker.Auto();
                this.TryPushShapeProfilesIfNeeded();
            }

            {
                var profile = this.BuildPerformanceProfile();
                AddOrSet( this.m_EntityManager, this.m_Entity, profile );
            }

            if( this.validateTimelineLayoutTargets )
            {
                this.LogMissingLayoutTargets( this.m_Cues, this.GetDebugSourceId() );
            }

            // ResizeUninitialized is safe here because every slot up to the new length is
            // overwritten just below.
            if( ! this.m_UsePreparedCueRegistry && this.ShouldUploadCueBuffer() )
            {
                using var uploadBuffer = s_UploadCueBufferMarker.Auto();
                var buffer = this.m_EntityManager.GetBuffer<StageLightCueElement>( this.m_Entity );
                buffer.ResizeUninitialized( this.m_Cues.Count );
                for( var i = 0; i < this.m_Cues.Count; i++ )
                {
                    buffer[i] = this.m_Cues[i];
                }
            }

            this.m_Version++;
            float playbackElapsedSec;
            int cueBufferLen;
            {
                using var playbackMarker = s_SetPlaybackMarker.Auto();
                var nowSec = this.GetCurrentEcsElapsedTimeSec();
                // For example, with a shader clock start of 10.0 and Time.timeAsDouble at 14.5, a
                // preserving publish keeps 4.5 seconds of elapsed time.
                playbackElapsedSec = preservePlaybackElapsed && this.m_HasPlaybackClock
                    ? Mathf.Max( 0f, (float)( Time.timeAsDouble - this.m_ShaderPlaybackStartTimeSec ) )
                    : this.m_InitialPlaybackTimeSec;
                // Start time is expressed in ECS elapsed time; with ECS time at 100 and 4.5
                // seconds elapsed, playback starts at 95.5. Disabled playback writes 0.
                var playbackStartTimeSec = this.enabledPlayback
                    ? this.ResolvePlaybackStartTimeSec( nowSec, playbackElapsedSec )
                    : 0f;
                this.m_EntityManager.SetComponentData( this.m_Entity, new StageLightCuePlayback
                {
                    enabled = this.enabledPlayback ? (byte)1 : (byte)0,
                    resetWhenDisabled = this.resetWhenDisabled ? (byte)1 : (byte)0,
                    version = this.m_Version,
                    playbackStartTimeSec = playbackStartTimeSec,
                } );
            }

            // The source hash is written after the buffer upload, so on the next publish
            // ShouldUploadCueBuffer compares against the timeline now held in the buffer.
            AddOrSet( this.m_EntityManager, this.m_Entity, new StageLightCueSource
            {
                kind = StageLightCueSourceKind.TimelineJson,
                sourceId = ToFixed64( string.IsNullOrWhiteSpace( this.sourceId ) ? this.name : this.sourceId ),
                sourceHash = this.m_ParsedTimelineSourceHash,
            } );

            // A non-preserving publish re-bases the shader clock; for example, with Time at 20 and
            // a 3 second offset, the clock starts at 17, so shader cues read 3 seconds elapsed.
            if( ! preservePlaybackElapsed || ! this.m_HasPlaybackClock )
            {
                this.m_ShaderPlaybackStartTimeSec = Time.timeAsDouble - playbackElapsedSec;
            }
            // The clock counts as valid only while playback is enabled, so a later preserving
            // publish after a disabled one restarts instead.
            this.m_HasPlaybackClock = this.enabledPlayback;
            this.m_ActiveShaderCueHashes.Clear();
            this.m_NextActiveShaderCueHashes.Clear();
            // The controller is resolved when shader cues exist, so a missing controller is found
            // here rather than only on the first tick.
            if( this.m_ShaderCues.Count > 0 )
            {
                this.EnsureShaderEnvironmentController();
            }

            // Used only in the log; -1 means the entity has no cue buffer.
            cueBufferLen = this.m_EntityManager.HasBuffer<StageLightCueElement>( this.m_Entity )
                ? this.m_EntityManager.GetBuffer<StageLightCueElement>( this.m_Entity, isReadOnly: true ).Length
                : -1;

            Debug.LogWarning(
                $"{DiagPrefix} TimelineAuthoring.Publish complete "
                + $"object={this.name} entity={this.m_Entity.Index}:{this.m_Entity.Version} "
                + $"enabled={this.enabledPlayback} preserveElapsed={preservePlaybackElapsed} "
                + $"playbackElapsed={playbackElapsedSec:F3} "
                + $"source={this.GetDebugSourceId()} hash={this.m_ParsedTimelineSourceHash} version={this.m_Version} "
                + $"cues={this.m_Cues.Count} shaderCues={this.m_ShaderCues.Count} "
                + $"useRegistry={this.m_UsePreparedCueRegistry} cueBufferLen={cueBufferLen} "
                + $"hasPlaybackClock={this.m_HasPlaybackClock}");
        }

        /// <summary>
        /// Evaluates every enabled shader cue against the shader clock and sends the cues inside
        /// their window to the controller. Cues outside their window get no call on that tick.
        /// </summary>
        private void TickShaderTimeline()
        {
            if(  ! this.controlShaderTimeline || this.m_ShaderCues.Count == 0 )
            {
                return;
            }

            var controller = this.EnsureShaderEnvironmentController();
            if( controller == null )
            {
                return;
            }

            var elapsed = (float)( Time.timeAsDouble - this.m_ShaderPlaybackStartTimeSec );
            this.m_NextActiveShaderCueHashes.Clear();
            for( var i = 0; i < this.m_ShaderCues.Count; i++ )
            {
                var cue = this.m_ShaderCues[i];
                if( cue.enabled == 0 || ! TryGetShaderCueNormalizedTime( cue, elapsed, out var normalizedTime, out var loopCycle ) )
                {
                    continue;
                }

                // Looping cues get a hash per cycle, computed as cueHash ^ (loopCycle * 397), so
                // triggerOnEnter fires again at each repeat. Cycle 0 keeps the plain cueHash, and
                // cycle 2 uses cueHash ^ 794.
                var cueHash = cue.loop != 0 ? cue.cueHash ^ loopCycle * 397 : cue.cueHash;
                this.m_NextActiveShaderCueHashes.Add( cueHash );
                // A trigger is sent only on the first tick a hash is active; later ticks of the
                // same window or cycle send trigger = false.
                var trigger = cue.triggerOnEnter != 0 && ! this.m_ActiveShaderCueHashes.Contains( cueHash );
                var applyIntensity = cue.applyIntensity != 0;
                var intensity = ResolveShaderCueIntensity( cue, normalizedTime );
                controller.ApplyTimelineShaderCue(
                    cue.key.ToString(),
                    cue.mode,
                    cue.color.ToString(),
                    cue.intensity.ToString(),
                    cue.speed,
                    intensity,
                    trigger,
                    applyIntensity );
            }

            // Swaps in this tick's active set, so a cue that leaves its window can trigger again
            // when it re-enters.
            this.m_ActiveShaderCueHashes.Clear();
            foreach( var hash in this.m_NextActiveShaderCueHashes )
            {
                this.m_ActiveShaderCueHashes.Add( hash );
            }
        }

        /// <summary>
        /// Returns the assigned controller, or resolves one from this GameObject and then, if
        /// allowed, from the scene including inactive objects. The result is stored in the public
        /// field, so later ticks skip the search. Can return null.
        /// </summary>
        private Elrenex.GPUInstancing.VFX_EnvironmentController EnsureShaderEnvironmentController()
        {
            if( this.shaderEnvironmentController != null )
            {
                return this.shaderEnvironmentController;
            }

            this.shaderEnvironmentController = this.GetComponent<Elrenex.GPUInstancing.VFX_EnvironmentController>();
            if( this.shaderEnvironmentController == null && this.autoFindShaderEnvironmentController )
            {
                this.shaderEnvironmentController = FindObjectOfType<Elrenex.GPUInstancing.VFX_EnvironmentController>( true );
            }

            if( this.shaderEnvironmentController == null && ! this.m_LoggedMissingShaderEnvironmentController )
            {
                this.m_LoggedMissingShaderEnvironmentController = true;
            }

            return this.shaderEnvironmentController;
        }

        /// <summary>
        /// Uses the same lookup order as EnsureShaderEnvironmentController and stores the result,
        /// then tells the controller to stop all timeline shader effects. Nothing happens when
        /// shader control is off or no controller is found.
        /// </summary>
        private void StopShaderTimelineEffects()
        {
            if( ! this.controlShaderTimeline )
            {
                return;
            }

            var controller = this.shaderEnvironmentController;
            if( controller == null )
            {
                controller = this.GetComponent<Elrenex.GPUInstancing.VFX_EnvironmentController>();
            }
            if( controller == null && this.autoFindShaderEnvironmentController )
            {
                controller = FindObjectOfType<Elrenex.GPUInstancing.VFX_EnvironmentController>( true );
            }
            this.shaderEnvironmentController = controller;
            if( controller != null )
            {
                controller.StopAllTimelineShaderEffects();
            }
        }

        /// <summary>
        /// Maps elapsed seconds to a position in the cue's window. Durations under 0.01 s are
        /// raised to 0.01. Without looping, for start 2, duration 4 and elapsed 3, local time is 1,
        /// which gives 0.25; the end is inclusive, so local 4 gives 1.
        /// </summary>
        private static bool TryGetShaderCueNormalizedTime( in StageLightShaderCueElement cue, float elapsedSec, out float normalizedTime, out int loopCycle )
        {
            normalizedTime = 0f;
            loopCycle = 0;
            var duration = Mathf.Max( 0.01f, cue.durationSec );
            var localSec = elapsedSec - cue.startTimeSec + cue.timeOffsetSec;
            // When looping, a cue is rejected only when elapsed is before its start and its offset
            // leaves local time negative. For elapsed 11, start 2 and duration 4, local time is 9,
            // which gives cycle 2 and normalized time 0.25.
            if( cue.loop != 0 )
            {
                if( elapsedSec < cue.startTimeSec && localSec < 0f )
                {
                    return false;
                }

                // A negative local time, possible through a negative offset, clamps the cycle to
                // 0, while Repeat wraps the time forward; for local -1 and duration 4, it becomes
                // 3, which gives 0.75.
                loopCycle = Mathf.Max( 0, Mathf.FloorToInt( localSec / duration ) );
                localSec = Mathf.Repeat( localSec, duration );
                normalizedTime = Mathf.Clamp01( localSec / duration );
                return true;
            }

            if( localSec < 0f || localSec > duration )
            {
                return false;
            }

            normalizedTime = Mathf.Clamp01( localSec / duration );
            return true;
        }

        /// <summary>
        /// Maps normalized time to an intensity between a floor clamped at 0 and a ceiling where
        /// values of 0 or less count as 1 and which is never below the floor. For example, min 0.2
        /// and max 0 give a range of 0.2 to 1.
        /// </summary>
        private static float ResolveShaderCueIntensity( in StageLightShaderCueElement cue, float normalizedTime )
        {
            var minIntensity = Mathf.Max( 0f, cue.minIntensity );
            var maxIntensity = Mathf.Max( minIntensity, cue.maxIntensity <= 0f ? 1f : cue.maxIntensity );
            switch( cue.intensityEffect )
            {
                case StageLightIntensityEffect.SpectrumBased:
                    // Uses live beat detector intensity when the factory chain is present; without
                    // it, the cue sits at maximum intensity.
                    var beatDetector = LightGroupFactory.Instance?.AdvancedBeatController?.BeatDetector;
                    if( beatDetector != null )
                    {
                        var audioAmplitude = Mathf.Clamp01( beatDetector.Intensity );
                        return Mathf.Lerp( minIntensity, maxIntensity, audioAmplitude );
                    }
                    return maxIntensity;
                case StageLightIntensityEffect.PingPongIntensity:
                    // Rises to max at normalized 0.5 and falls back: 0.25 and 0.75 both map to the
                    // midpoint of the range.
                    return Mathf.Lerp( minIntensity, maxIntensity, Mathf.PingPong( normalizedTime * 2f, 1f ) );
                case StageLightIntensityEffect.Alternating:
                    // Four on/off cycles per cue window: normalized 0.1 gives 0.8 and is on, while
                    // 0.2 gives 1.6 and is off.
                    return Mathf.Repeat( normalizedTime * 8f, 2f ) < 1f ? maxIntensity : minIntensity;
                case StageLightIntensityEffect.WaveIntensity:
                    // One full sine cycle per window, starting at the midpoint, reaching max at
                    // 0.25 and min at 0.75.
                    return Mathf.Lerp( minIntensity, maxIntensity, ( Mathf.Sin( normalizedTime * Mathf.PI * 2f ) + 1f ) * 0.5f );
                case StageLightIntensityEffect.Lerp:
                    return Mathf.Lerp( minIntensity, maxIntensity, Mathf.Clamp01( normalizedTime ) );
                default:
                    return maxIntensity;
            }
        }

        /// <summary>
        /// Reads and hashes the whole asset text on each call; a changed instance id or a changed
        /// text hash both count as a change.
        /// </summary>
        private bool HasTimelineJsonChanged()
        {
            var assetId = this.timelineJson != null ? this.timelineJson.GetInstanceID() : 0;
            var hash = StageLightTimelineJsonModel.Fnv1a( this.timelineJson != null ? this.timelineJson.text : string.Empty );
            return assetId != this.m_CachedTimelineTextAssetId || hash != this.m_CachedTimelineTextHash;
        }

        /// <summary>
        /// Called before parsing, so the cache reflects the text that was tried, whether parsing
        /// succeeds or not.
        /// </summary>
        private void UpdateTimelineJsonHashCache( string json )
        {
            this.m_CachedTimelineTextAssetId = this.timelineJson != null ? this.timelineJson.GetInstanceID() : 0;
            this.m_CachedTimelineTextHash = StageLightTimelineJsonModel.Fnv1a( json ?? string.Empty );
        }

        /// <summary>
        /// Returns false only when no live default world exists. On a world switch the old handle
        /// is dropped and the shape profile flag is reset, because both belong to the previous
        /// world.
        /// </summary>
        private bool EnsureEntity()
        {
            var world = World.DefaultGameObjectInjectionWorld;
            if( world == null || ! world.IsCreated )
            {
                return false;
            }

            if( this.m_World != world )
            {
                this.m_World = world;
                this.m_EntityManager = world.EntityManager;
                this.m_Entity = Entity.Null;
                this.m_HasPushedShapeProfiles = false;
            }

            // A surviving entity is repaired in place: Disabled is removed and any missing
            // component or buffer is added with default values, which publish then overwrites.
            if( this.m_Entity != Entity.Null && this.m_EntityManager.Exists( this.m_Entity ) )
            {
                if( this.m_EntityManager.HasComponent<Disabled>( this.m_Entity ) )
                {
                    this.m_EntityManager.RemoveComponent<Disabled>( this.m_Entity );
                }
                if( ! this.m_EntityManager.HasComponent<StageLightCuePlayback>( this.m_Entity ) )
                {
                    this.m_EntityManager.AddComponent<StageLightCuePlayback>( this.m_Entity );
                }
                if( ! this.m_EntityManager.HasComponent<StageLightCueSource>( this.m_Entity ) )
                {
                    this.m_EntityManager.AddComponent<StageLightCueSource>( this.m_Entity );
                }
                if( ! this.m_EntityManager.HasComponent<StageLightPerformanceProfile>( this.m_Entity ) )
                {
                    this.m_EntityManager.AddComponent<StageLightPerformanceProfile>( this.m_Entity );
                }
                if( ! this.m_EntityManager.HasBuffer<StageLightCueElement>( this.m_Entity ) )
                {
                    this.m_EntityManager.AddBuffer<StageLightCueElement>( this.m_Entity );
                }
                return true;
            }

            // Otherwise a new entity is created with the full component set and a fixed debug
            // name.
            this.m_Entity = this.m_EntityManager.CreateEntity(
                typeof( StageLightCuePlayback ),
                typeof( StageLightCueSource ),
                typeof( StageLightPerformanceProfile ) );
            this.m_EntityManager.AddBuffer<StageLightCueElement>( this.m_Entity );
            this.m_EntityManager.SetName( this.m_Entity, "StageLightTimelineCuePlayback" );
            return true;
        }

        /// <summary>
        /// Prefers the cached world's clock, falls back to the default world's clock, and returns 0
        /// when neither is live.
        /// </summary>
        private double GetCurrentEcsElapsedTimeSec()
        {
            if( this.m_World != null && this.m_World.IsCreated )
            {
                return this.m_World.Time.ElapsedTime;
            }

            var world = World.DefaultGameObjectInjectionWorld;
            if( world != null && world.IsCreated )
            {
                return world.Time.ElapsedTime;
            }

            return 0d;
        }

        /// <summary>
        /// Derives the ECS start time as now minus elapsed. When a positive elapsed time lands
        /// exactly on 0, for example with now 5 and elapsed 5, it returns double.Epsilon, which
        /// keeps the start away from 0, the value that disabled and stopped states write.
        /// </summary>
        private double ResolvePlaybackStartTimeSec( double nowSec, float playbackElapsedSec )
        {
            var startTimeSec = nowSec - playbackElapsedSec;

            if( playbackElapsedSec > 0f && startTimeSec == 0d )
            {
                return double.Epsilon;
            }

            return startTimeSec;
        }

        /// <summary>
        /// Drops the cached timeline and all flags derived from it, including the shape profile
        /// memory, so the next publish re-pushes profiles.
        /// </summary>
        private void InvalidateParsedTimelineCache()
        {
            this.ResetParsedTimelineLists();
            this.m_ParsedTimelineSourceHash = 0;
            this.m_HasParsedTimelineCache = false;
            this.m_HasPlaybackClock = false;
            this.m_UsePreparedCueRegistry = false;
            this.m_HasPushedShapeProfiles = false;
            this.m_LastPushedShapeProfileSettingsId = 0;
            this.m_LastPushedShapeProfileEnvironmentId = null;
        }

        /// <summary>
        /// Skips the copy only when the entity already has a source and a buffer, the source hash
        /// matches the cached hash, and the buffer length equals the cue count. Otherwise it
        /// uploads.
        /// </summary>
        private bool ShouldUploadCueBuffer()
        {
            if( ! this.m_EntityManager.HasComponent<StageLightCueSource>( this.m_Entity ) || ! this.m_EntityManager.HasBuffer<StageLightCueElement>( this.m_Entity ) )
            {
                return true;
            }

            var source = this.m_EntityManager.GetComponentData<StageLightCueSource>( this.m_Entity );
            if( source.sourceHash != this.m_ParsedTimelineSourceHash )
            {
                return true;
            }

            var cueBuffer = this.m_EntityManager.GetBuffer<StageLightCueElement>( this.m_Entity, isReadOnly: true );
            return cueBuffer.Length != this.m_Cues.Count;
        }

        /// <summary>
        /// A failed push leaves the memory untouched, so the push is retried on the next publish.
        /// The raw environment id is passed to the utility, while the comparison uses its trimmed
        /// form.
        /// </summary>
        private void TryPushShapeProfilesIfNeeded()
        {
            var settingsInstanceId = this.lightBeamConfigSettings != null ? this.lightBeamConfigSettings.GetInstanceID() : 0;
            var normalizedEnvironmentId = NormalizeId( this.lightBeamConfigEnvironmentId );
            if( this.m_HasPushedShapeProfiles
                && this.m_LastPushedShapeProfileSettingsId == settingsInstanceId
                && string.Equals( this.m_LastPushedShapeProfileEnvironmentId, normalizedEnvironmentId, StringComparison.Ordinal ) )
            {
                return;
            }

            if( ! StageLightShapeProfileConfigUtility.TryPushProfiles( this.m_EntityManager, this.lightBeamConfigSettings, this.lightBeamConfigEnvironmentId, true ) )
            {
                return;
            }

            this.m_HasPushedShapeProfiles = true;
            this.m_LastPushedShapeProfileSettingsId = settingsInstanceId;
            this.m_LastPushedShapeProfileEnvironmentId = normalizedEnvironmentId;
        }

        /// <summary>
        /// Sets effectVisible to 0 on every bound beam that is currently visible and marks its
        /// visibility and GPU payload as dirty for later processing. Beams already hidden are left
        /// alone. The query and the temp array are disposed in finally blocks.
        /// </summary>
        private void HideStageLightBeamEffects()
        {
            if( this.m_World == null || ! this.m_World.IsCreated )
            {
                return;
            }

            var query = this.m_EntityManager.CreateEntityQuery( new EntityQueryDesc
            {
                All = new ComponentType[]
                {
                    ComponentType.ReadOnly<StageLightBeamBinding>(),
                    ComponentType.ReadWrite<BeamEffectVisibilityState>(),
                    ComponentType.ReadWrite<BeamDirtyState>(),
                },
            } );

            try
            {
                if( query.IsEmptyIgnoreFilter )
                {
                    return;
                }

                // SetComponentData below makes no structural change, so iterating this snapshot
                // array while writing is sound.
                var entities = query.ToEntityArray( Allocator.Temp );
                try
                {
                    for( var i = 0; i < entities.Length; i++ )
                    {
                        var entity = entities[i];
                        var visibility = this.m_EntityManager.GetComponentData<BeamEffectVisibilityState>( entity );
                        if( visibility.effectVisible == 0 )
                        {
                            continue;
                        }

                        var dirty = this.m_EntityManager.GetComponentData<BeamDirtyState>( entity );
                        visibility.effectVisible = 0;
                        dirty.flags |= BeamDirtyFlags.Visibility | BeamDirtyFlags.GpuPayload;
                        this.m_EntityManager.SetComponentData( entity, visibility );
                        this.m_EntityManager.SetComponentData( entity, dirty );
                    }
                }
                finally
                {
                    entities.Dispose();
                }
            }
            finally
            {
                query.Dispose();
            }
        }

        /// <summary>
        /// Borrowing keeps the caller's lists, with null replaced by new empty lists; copying fills
        /// owned lists. The cache counts as present only if at least one cue of either kind exists,
        /// so an empty timeline makes publish skip.
        /// </summary>
        private void CacheParsedTimeline( List<StageLightCueElement> parsedCues, List<StageLightShaderCueElement> parsedShaderCues, int parsedSourceHash, bool borrowParsedLists )
        {
            if( borrowParsedLists )
            {
                this.m_Cues = parsedCues ?? new List<StageLightCueElement>( 0 );
                this.m_ShaderCues = parsedShaderCues ?? new List<StageLightShaderCueElement>( 0 );
                this.m_UsingBorrowedParsedTimelineLists = true;
            }
            else
            {
                this.EnsureOwnedParsedTimelineLists();
                this.m_Cues.Clear();
                this.m_ShaderCues.Clear();
                if( parsedCues != null )
                {
                    this.m_Cues.AddRange( parsedCues );
                }

                if( parsedShaderCues != null )
                {
                    this.m_ShaderCues.AddRange( parsedShaderCues );
                }
            }

            this.m_ParsedTimelineSourceHash = parsedSourceHash;
            this.m_HasParsedTimelineCache = this.m_Cues.Count > 0 || this.m_ShaderCues.Count > 0;
            this.m_HasPlaybackClock = false;
            this.m_UsePreparedCueRegistry = false;
            // The cached text hash takes the parsed source hash here, not a hash of the asset
            // text.
            this.m_CachedTimelineTextAssetId = this.timelineJson != null ? this.timelineJson.GetInstanceID() : 0;
            this.m_CachedTimelineTextHash = parsedSourceHash;
        }

        /// <summary>
        /// Always borrows the prepared lists, with nulls replaced by empty lists. The cue registry
        /// path is chosen only when CueArray is created and non-empty.
        /// </summary>
        private void CachePreparedTimeline( StageLightPreparedTimeline preparedTimeline )
        {
            this.m_Cues = preparedTimeline.Cues ?? new List<StageLightCueElement>( 0 );
            this.m_ShaderCues = preparedTimeline.ShaderCues ?? new List<StageLightShaderCueElement>( 0 );
            this.m_UsingBorrowedParsedTimelineLists = true;
            this.m_ParsedTimelineSourceHash = preparedTimeline.SourceHash;
            this.m_HasParsedTimelineCache = this.m_Cues.Count > 0 || this.m_ShaderCues.Count > 0;
            this.m_HasPlaybackClock = false;
            this.m_UsePreparedCueRegistry = preparedTimeline.CueArray.IsCreated && preparedTimeline.CueArray.Length > 0;
            this.m_CachedTimelineTextAssetId = this.timelineJson != null ? this.timelineJson.GetInstanceID() : 0;
            this.m_CachedTimelineTextHash = preparedTimeline.SourceHash;
        }

        /// <summary>
        /// Borrowed lists are replaced with new owned lists, so the caller's data is untouched;
        /// owned lists are cleared in place.
        /// </summary>
        private void ResetParsedTimelineLists()
        {
            if( this.m_UsingBorrowedParsedTimelineLists )
            {
                this.m_Cues = new List<StageLightCueElement>( 64 );
                this.m_ShaderCues = new List<StageLightShaderCueElement>( 32 );
                this.m_UsingBorrowedParsedTimelineLists = false;
                return;
            }

            this.m_Cues.Clear();
            this.m_ShaderCues.Clear();
        }

        /// <summary>
        /// Replaces borrowed lists with new owned ones; when the lists are already owned, it does
        /// nothing.
        /// </summary>
        private void EnsureOwnedParsedTimelineLists()
        {
            if( ! this.m_UsingBorrowedParsedTimelineLists )
            {
                return;
            }

            this.m_Cues = new List<StageLightCueElement>( 64 );
            this.m_ShaderCues = new List<StageLightShaderCueElement>( 32 );
            this.m_UsingBorrowedParsedTimelineLists = false;
        }

        /// <summary>
        /// Snapshots the inspector settings into an ECS profile with byte flags, clamping each
        /// value to the same bounds its inspector attribute shows, except targetFrameRate, which
        /// passes through unchanged.
        /// </summary>
        private StageLightPerformanceProfile BuildPerformanceProfile()
        {
            if( ! this.pushPerformanceProfile )
            {
                return new StageLightPerformanceProfile { enabled = 0 };
            }

            return new StageLightPerformanceProfile
            {
                enabled = 1,
                preferIndirectRendering = this.preferIndirectRendering ? (byte)1 : (byte)0,
                suppressLegacyRenderer = this.suppressLegacyRenderer ? (byte)1 : (byte)0,
                skipRuntimeMeshSyncForIndirectCompatibility = this.skipRuntimeMeshSyncForIndirectCompatibility ? (byte)1 : (byte)0,
                adaptiveBudget = this.adaptiveBudget ? (byte)1 : (byte)0,
                autoMatchAndroidVrRefreshRate = this.autoMatchAndroidVrRefreshRate ? (byte)1 : (byte)0,
                applyAndroidVrFoveatedRendering = this.applyAndroidVrFoveatedRendering ? (byte)1 : (byte)0,
                targetFrameRate = this.targetFrameRate,
                vSyncCount = Mathf.Max( 0, this.vSyncCount ),
                androidVrFallbackTargetFrameRate = Mathf.Clamp( this.androidVrFallbackTargetFrameRate, 30, 144 ),
                androidVrFoveatedRenderingLevel = Mathf.Clamp01( this.androidVrFoveatedRenderingLevel ),
                maxVisibleBeams = Mathf.Max( 0, this.maxVisibleBeams ),
                adaptiveMinVisibleBeams = Mathf.Max( 32, this.adaptiveMinVisibleBeams ),
                distanceCullScale = Mathf.Max( 0.05f, this.distanceCullScale ),
                distanceCullMin = Mathf.Max( 1f, this.distanceCullMin ),
                distanceCullMax = Mathf.Max( this.distanceCullMin, this.distanceCullMax ),
                minProjectedRadiusPx = Mathf.Max( 0f, this.minProjectedRadiusPx ),
                adaptiveHighMotionVisibleBudgetScale = Mathf.Clamp( this.adaptiveHighMotionVisibleBudgetScale, 0.1f, 1f ),
                adaptiveHighMotionDistanceScale = Mathf.Clamp( this.adaptiveHighMotionDistanceScale, 0.1f, 1f ),
                adaptiveMotionLerp = Mathf.Clamp( this.adaptiveMotionLerp, 0.01f, 1f ),
                adaptivePosThreshold = Mathf.Max( 0.01f, this.adaptivePosThreshold ),
                adaptiveRotThresholdDeg = Mathf.Max( 0.1f, this.adaptiveRotThresholdDeg ),
                qualityTier = this.qualityTier,
                fragmentClipThreshold = Mathf.Max( 0f, this.fragmentClipThreshold ),
                geometryRadiusScale = Mathf.Clamp( this.geometryRadiusScale, 0.35f, 1f ),
            };
        }

        /// <summary>
        /// Writes data whether or not the component is already present; adding it is a structural
        /// change.
        /// </summary>
        private static void AddOrSet<T>( EntityManager em, Entity entity, in T data ) where T : unmanaged, IComponentData
        {
            if( em.HasComponent<T>( entity ) )
            {
                em.SetComponentData( entity, data );
            }
            else
            {
                em.AddComponentData( entity, data );
            }
        }

        /// <summary>
        /// Logs each cue whose layer id or layer/group pair is missing from the layout catalog.
        /// Each missing layer id and each missing pair is reported once. Cues with a blank layer id
        /// are skipped, and a blank group id is skipped once its layer is found. An empty catalog
        /// layer buffer logs nothing.
        /// </summary>
        private void LogMissingLayoutTargets( List<StageLightCueElement> cues, string debugSourceId )
        {
            if( cues == null || cues.Count == 0 || this.m_World == null || ! this.m_World.IsCreated )
            {
                return;
            }

            var query = this.m_EntityManager.CreateEntityQuery(
                ComponentType.ReadOnly<StageLightCatalogTag>(),
                ComponentType.ReadOnly<StageLightLayerElement>(),
                ComponentType.ReadOnly<StageLightGroupElement>() );

            try
            {
                if( query.IsEmptyIgnoreFilter )
                {
                    return;
                }

                // GetSingletonEntity expects exactly one catalog entity; the empty case has
                // already returned above.
                var catalogEntity = query.GetSingletonEntity();
                var layers = this.m_EntityManager.GetBuffer<StageLightLayerElement>( catalogEntity, true );
                var groups = this.m_EntityManager.GetBuffer<StageLightGroupElement>( catalogEntity, true );
                if( layers.Length == 0 )
                {
                    return;
                }

                var missingLayerIds = new HashSet<string>();
                var missingGroupIds = new HashSet<string>();
                for( var i = 0; i < cues.Count; i++ )
                {
                    var cue = cues[i];
                    var layerId = cue.targetLayerId.ToString();
                    var groupId = cue.targetGroupId.ToString();
                    if( string.IsNullOrWhiteSpace( layerId ) )
                    {
                        continue;
                    }

                    var layerIndex = FindLayerIndex( layers, layerId );
                    if( layerIndex < 0 )
                    {
                        if( missingLayerIds.Add( layerId ) )
                        {
                            Debug.LogError(
                                "[StagelightEntitySystemRefactor/Timeline] layerId does not exist in layoutStageLight. "
                                + $"source={debugSourceId} cueIndex={i} layerId={layerId}",
                                this );
                        }
                        continue;
                    }

                    if( string.IsNullOrWhiteSpace( groupId ) )
                    {
                        continue;
                    }

                    var layer = layers[layerIndex];
                    if( LayerContainsGroup( groups, layer, groupId ) )
                    {
                        continue;
                    }

                    var key = layerId + "/" + groupId;
                    if( missingGroupIds.Add( key ) )
                    {
                        Debug.LogError(
                            "[StagelightEntitySystemRefactor/Timeline] groupId does not exist in layoutStageLight layer. "
                            + $"source={debugSourceId} cueIndex={i} layerId={layerId} groupId={groupId}",
                            this );
                    }
                }
            }
            finally
            {
                query.Dispose();
            }
        }

        /// <summary>
        /// Linear search that returns the first layer whose id matches the trimmed id, or -1.
        /// </summary>
        private static int FindLayerIndex( DynamicBuffer<StageLightLayerElement> layers, string layerId )
        {
            for( var i = 0; i < layers.Length; i++ )
            {
                if( FixedStringEquals( layers[i].layerId, layerId ) )
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Scans the layer's group range, clipped to the buffer; for example, first index 4 and
        /// count 3 on a buffer of 6 check only indices 4 and 5.
        /// </summary>
        private static bool LayerContainsGroup( DynamicBuffer<StageLightGroupElement> groups, StageLightLayerElement layer, string groupId )
        {
            var end = Mathf.Min( groups.Length, layer.firstGroupIndex + layer.groupCount );
            for( var i = layer.firstGroupIndex; i < end; i++ )
            {
                if( FixedStringEquals( groups[i].groupId, groupId ) )
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Only the expected string is trimmed; the stored fixed string is compared as it is, with
        /// ordinal comparison.
        /// </summary>
        private static bool FixedStringEquals( FixedString64Bytes value, string expected )
        {
            return value.ToString().Equals( NormalizeId( expected ), StringComparison.Ordinal );
        }

        /// <summary>
        /// Blank or whitespace input becomes the empty string; anything else is trimmed.
        /// </summary>
        private static string NormalizeId( string value )
        {
            return string.IsNullOrWhiteSpace( value ) ? string.Empty : value.Trim();
        }

        /// <summary>
        /// Blank input gives an empty fixed string; otherwise the value is trimmed and cut to at
        /// most 60 UTF-8 bytes. For example, 70 ASCII characters become the first 60.
        /// </summary>
        private static FixedString64Bytes ToFixed64( string value )
        {
            if( string.IsNullOrWhiteSpace( value ) )
            {
                return default;
            }

            var normalized = value.Trim();
            // This leaves room in the 64-byte fixed string. Multi-byte UTF-8 text is cut further
            // until its encoded size fits.
            if( normalized.Length > 60 )
            {
                normalized = normalized.Substring( 0, 60 );
            }
            // Drops one character per pass; for example, 30 three-byte characters (90 bytes)
            // shrink to 20 characters, which is 60 bytes.
            while( System.Text.Encoding.UTF8.GetByteCount( normalized ) > 60 )
            {
                var cut = normalized.Length - 1;
                // If the last character is the low half of a surrogate pair, the cut removes both
                // halves together, so no lone high surrogate is left.
                if( cut > 0 && char.IsLowSurrogate( normalized[cut] ) )
                {
                    cut--;
                }
                normalized = normalized.Substring( 0, cut );
            }

            return new FixedString64Bytes( normalized );
        }

        /// <summary>
        /// Fallback order for log labels: sourceId as written, then the asset name, then the
        /// GameObject name. Unlike the fixed-string path, it uses the asset name before the object
        /// name.
        /// </summary>
        private string GetDebugSourceId()
        {
            if( ! string.IsNullOrWhiteSpace( this.sourceId ) )
            {
                return this.sourceId;
            }

            if( this.timelineJson != null && ! string.IsNullOrWhiteSpace( this.timelineJson.name ) )
            {
                return this.timelineJson.name;
            }

            return this.name;
        }
    }
}
