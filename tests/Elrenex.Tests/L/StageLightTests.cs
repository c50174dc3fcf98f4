/*
 * Tests the stage-light and volumetric beam code against the default ECS World, driven by
 * EngineLoop.Tick at a fixed step of 1/60 s. Most tests reset the loop, build GameObjects with
 * authoring components, and tick a few frames so the systems run. They then read components,
 * buffers or singletons through the World's EntityManager. The two JSON constants are shared: the
 * layout feeds parsing, the runtime builder, the venue test and the debug tools. The timeline
 * feeds parsing and the runtime that StartTimeline starts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BuilderGroupLightRuntime;
using Elrenex.Core.Addressable;
using Elrenex.Core.Ioc;
using Elrenex.Features.Client.StageLight;
using Elrenex.GPUInstancing;
using Elrenex.Shared.Datas;
using Elrenex.Tests.C;
using Newtonsoft.Json.Linq;
using StagelightEntitySystemRefactor;
using Unity.Collections;
using Unity.Entities;
using UnityEngine;
using VContainer;
using VolumetricLightBeamEntity;
using Xunit;

namespace Elrenex.Tests.L
{
    /// <summary>J120: a stand-alone beam and its effect, bridge, legacy adapter and production profile; J122–J126 and J128: stage-light layout and timeline JSON, the default World's builder, catalog and
    /// cue systems, shape and performance profiles, downloaded timelines and material effect cues; J121: the beam pipeline on the venue's
    /// stage layout; J127: the light debug tools.</summary>
    public class StageLightTests
    {
        /// <summary>
        /// Every tick advances by this step, so Frames(60) moves the tick clock forward by one
        /// second.
        /// </summary>
        const float Frame = 1f / 60f;

        // Two lights in one group: a single beam on the left, a three-beam laser on the right.
        const string LayoutJson = @"{""version"":2,""layers"":[{""id"":""lyr_main"",""type"":1,""components"":[
            {""id"":""cmp_beams"",""type"":0,""groups"":[{""id"":""grp_truss"",""lights"":[
                {""id"":""light_left"",""beamCount"":1,""shape"":0,""position"":{""x"":-2,""y"":5,""z"":0},""rotation"":{""x"":0,""y"":0,""z"":0,""w"":1},""scale"":{""x"":1,""y"":1,""z"":1}},
                {""id"":""light_right"",""beamCount"":3,""shape"":1,""position"":{""x"":2,""y"":5,""z"":0},""rotation"":{""x"":0,""y"":0,""z"":0,""w"":1},""scale"":{""x"":1,""y"":1,""z"":1}}]}]}]}]}";

        // Cue A runs 0..0.5 s on the whole group, cue B 1..1.5 s on one light.
        const string TimelineJson = @"{""version"":1,""cues"":[
            {""id"":""a"",""startTime"":0,""duration"":0.5,""layerId"":""lyr_main"",""groupId"":""grp_truss"",
             ""groupColor"":{""type"":""StaticColor"",""start"":""#FF0000"",""end"":""#0000FF""}},
            {""id"":""b"",""startTime"":1,""duration"":0.5,""layerId"":""lyr_main"",""groupId"":""grp_truss"",""lightId"":""light_right"",
             ""lightIntensity"":{""start"":0.2,""end"":0.8}}]}";

        /// <summary>
        /// This is read on every use, so it always follows whichever default World is current after
        /// EngineLoop.Reset.
        /// </summary>
        static EntityManager Em => World.DefaultGameObjectInjectionWorld.EntityManager;

        // The runtime layout, then the timeline for song_1 started on it.
        static StageLightTimelineAuthoringRuntime StartTimeline()
        {
            // The reset comes first, so the layout and timeline start on a fresh loop.
            EngineLoop.Reset();
            var host = new GameObject("StageLightTimelineRuntime");
            host.AddComponent<Authoring>().BuildRuntimeLayout(LayoutJson, "venue_layout");
            var timeline = host.AddComponent<StageLightTimelineAuthoringRuntime>();
            // Two frames let the systems run on the new layout before the timeline is started
            // under the source id song_1.
            Frames(2);
            // This assert makes both J124 tests fail here if the timeline does not start.
            Assert.True(timeline.StartRuntimeTimeline(TimelineJson, "song_1", null, null));
            return timeline;
        }

        static void Frames(int n)
        {
            // n frames advance the clock by n/60 s. For example, 70 frames is about 1.17 s.
            for (int i = 0; i < n; i++) EngineLoop.Tick(Frame);
        }

        /// <summary>
        /// GetSingleton needs exactly one matching entity, so the test fails if the World holds
        /// none or several.
        /// </summary>
        static T Single<T>() where T : unmanaged, IComponentData => Em.CreateEntityQuery(ComponentType.ReadOnly<T>()).GetSingleton<T>();

        // A beam with its legacy adapter, under a rig that holds the effect bridge, on a fresh engine loop.
        static VolumeLightBeamAuthoring BeamUnderBridge(out VolumeLightBeamEffectManagerBridge bridge)
        {
            EngineLoop.Reset();
            var rig = new GameObject("BeamRig");
            bridge = rig.AddComponent<VolumeLightBeamEffectManagerBridge>();
            var beamObject = new GameObject("Beam");
            // The beam is parented under the object that holds the bridge, and J120 then expects
            // the bridge's targets to be exactly this beam.
            beamObject.transform.SetParent(rig.transform);
            var beam = beamObject.AddComponent<VolumeLightBeamAuthoring>();
            // The material is built from the URP beam shader, looked up by its name.
            beam.material = new Material(Shader.Find("Elrenex/VolumetricLightBeamEntity/URP"));
            beamObject.AddComponent<VolumeLightBeamLegacySDAdapter>();
            return beam;
        }

        [Fact]
        public void J120_beam_authoring_gives_a_beam_entity_that_its_effect_bridge_adapter_and_production_profile_reach()
        {
            // The effect authoring is added after the helper returns. The next asserts then expect
            // the entity to carry tag, cone and effect data already, before any frame is ticked.
            var beam = BeamUnderBridge(out var bridge);
            var beamObject = beam.gameObject;
            beamObject.AddComponent<VolumeLightBeamEffectAuthoring>();

            Assert.True(beam.TryGetRuntimeEntity(out Entity entity));
            Assert.True(Em.HasComponent<BeamTag>(entity) && Em.HasComponent<BeamCone>(entity) && Em.HasComponent<BeamEffectData>(entity));

            // A production bootstrap with a fresh profile. After one frame, the bridge must list
            // only this beam, and the beam's occlusion data must carry the profile's
            // occlusionUpdateEveryNFrames.
            var bootstrap = new GameObject("VLBE Bootstrap").AddComponent<VolumeLightBeamProductionBootstrap>();
            bootstrap.profile = ScriptableObject.CreateInstance<VolumeLightBeamProductionProfile>();
            Frames(1);
            Assert.Equal(new[] { beam }, bridge.targets);
            Assert.Equal(bootstrap.profile.occlusionUpdateEveryNFrames, Em.GetComponentData<BeamOcclusionData>(entity).updateEveryNFrames);

            // Sets inside 3 and outside 0.5 for every bridged beam, which are read back from
            // BeamPhotometry after one frame.
            bridge.SetIntensityAll(3f, 0.5f);
            Frames(1);
            var photometry = Em.GetComponentData<BeamPhotometry>(entity);
            Assert.Equal((3f, 0.5f), (photometry.intensityInside, photometry.intensityOutside));

            // Deactivating the GameObject must remove BeamTag from the entity right away, with no
            // frame in between.
            beamObject.SetActive(false);
            Assert.False(Em.HasComponent<BeamTag>(entity));
        }

        // J120: the bridge's colour is already linear and reaches the beam's flat linear colour unchanged.
        [Fact]
        public void J120_bridge_colour_reaches_the_beam_as_given()
        {
            var beam = BeamUnderBridge(out var bridge);
            // One frame passes before the colour is set, so the colour goes to a beam the systems
            // have already taken up.
            Frames(1);

            bridge.SetColorAll(new Color(0.25f, 0.5f, 0.75f, 1f));
            Frames(1);
            Assert.True(beam.TryGetRuntimeEntity(out Entity entity));
            // float4 equality is exact, so any conversion or rounding of the 0.25, 0.5 and 0.75
            // channels fails the test.
            Assert.Equal(new Unity.Mathematics.float4(0.25f, 0.5f, 0.75f, 1f), Em.GetComponentData<BeamPhotometry>(entity).colorFlatLinear);
        }

        [Fact]
        public void J122_layout_json_gives_one_spawn_item_per_light_and_malformed_json_is_rejected()
        {
            var items = new List<StagelightEntitySystemRefactor.BuilderGroupLightSpawnItem>();
            // items receives one spawn item per light, in layout order. hash is kept to compare it
            // with the moved layout below.
            Assert.True(BuilderGroupLightJsonModel.TryParseLayout(LayoutJson, items, out var layout, out int hash));

            Assert.Equal(new[] { "light_left", "light_right" }, items.Select(i => i.lightId.ToString()));
            // The beam counts 1 and 3 come straight from each light's beamCount.
            Assert.Equal(new[] { 1, 3 }, items.Select(i => i.beamCount));
            // light_right, with shape 1 and three beams, is expected to be MultiBeam.
            Assert.Equal(StageLightLightType.MultiBeam, items[1].typeLight);
            Assert.Equal("grp_truss", items[0].groupId.ToString());
            Assert.Equal(-2f, items[0].position.x);
            Assert.Equal("lyr_main", layout.layers[0].id);
            // The hash tells layouts apart: moving one light gives another.
            Assert.True(BuilderGroupLightJsonModel.TryParseLayout(LayoutJson.Replace("\"x\":-2", "\"x\":-3"), items, out _, out int movedHash));
            Assert.NotEqual(hash, movedHash);

            // Truncated JSON must be rejected and leave items empty. The list held two items from
            // the call above, so a failed parse also clears it.
            Assert.False(BuilderGroupLightJsonModel.TryParseLayout("{\"version\":2,\"layers\":[{", items, out _, out _));
            Assert.Empty(items);
        }

        [Fact]
        public void J123_runtime_layout_builds_beam_entities_and_the_catalog_in_the_default_world()
        {
            EngineLoop.Reset();
            var runtime = new GameObject("StageLightRuntime").AddComponent<Authoring>();

            Assert.True(runtime.BuildRuntimeLayout(LayoutJson, "venue_layout"));
            // Two lights with 1 + 3 beams give 2 spawn items and 4 beams.
            Assert.Equal(2, runtime.LastSpawnItemCount);
            Assert.Equal(4, runtime.LastBeamCount);
            // Three frames let the systems create the beam entities and the catalog singleton.
            Frames(3);

            var beams = Em.CreateEntityQuery(ComponentType.ReadOnly<BeamTag>(), ComponentType.ReadOnly<StageLightBeamBinding>())
                .ToEntityArray(Allocator.Temp).ToArray();
            Assert.Equal(4, beams.Length);
            var catalog = Single<StageLightCatalog>();
            // One layer, one group, two lights and four beams, as in the layout constant.
            Assert.Equal((1, 1, 2, 4), (catalog.layerCount, catalog.groupCount, catalog.lightCount, catalog.beamCount));
            var right = beams.Select(b => Em.GetComponentData<StageLightBeamBinding>(b)).Where(b => b.lightId.ToString() == "light_right").ToArray();
            Assert.Equal(3, right.Length);
            // Each of light_right's beams records its light's total of three beams.
            Assert.All(right, b => Assert.Equal(3, b.lightBeamCount));
            var left = beams.Select(b => Em.GetComponentData<StageLightBeamBinding>(b)).Single(b => b.lightId.ToString() == "light_left");
            // light_left sits at x = -2 and light_right at x = 2, so ordering by world X puts the
            // left beam before the right ones.
            Assert.True(left.groupWorldXOrderIndex < right[0].groupWorldXOrderIndex);
        }

        // J121: the client's venue builds the stage layout of its environment's STAGE_LIGHT_SYSTEM data (EnvironmentController), and the
        // Beam systems of the default World take its beams up: each gets its GPU payload and upload slot, and the beams are drawn.
        [Fact]
        public void J121_beam_systems_upload_and_draw_the_beams_of_the_venue_stage_layout() => InGameFixture.Play(ui =>
        {
            // The loader comes from the root container, so the finally block unloads the venue
            // catalog even when an assert fails.
            var loader = RootLifeTimeScope.Instance.Container.Resolve<MultiProjectAddressableLoader>();
            try
            {
                // A 16-byte Stage.unity registered under the alias venue is the file that the
                // environment's scene resource, key Stage and version venue, points at.
                File.WriteAllBytes(Path.Combine(ui.Folder, "Stage.unity"), new byte[16]);
                loader.RegisterCatalogAlias(ui.Folder, "venue");
                var stageLights = new StageLightSystemRuntimeData();
                stageLights.SetLayoutJsonPayload(LayoutJson, "venue_layout");
                // The room has no entities and one default environment, which carries the
                // stage-light data with the layout.
                InGameFixture.Loaded(new RoomLayoutData
                {
                    Entities = new List<EntityData>(),
                    Environments = new List<EnvironmentData>
                    {
                        new EnvironmentData { Id = "env-stage", IsDefault = true, Scene = new ResourceData { key = "Stage", version = "venue" }, Entities = new List<EntityData>(), stageLightSystemRuntimeData = stageLights }
                    }
                });
                // Polls until the upload runtime counts four active entities, one per beam of the
                // layout, and otherwise fails with the message "beams uploaded".
                ui.Until(() => BeamGpuUploadRuntime.activeEntityCount == 4, 10, "beams uploaded");

                var beams = Em.CreateEntityQuery(ComponentType.ReadOnly<BeamTag>(), ComponentType.ReadOnly<StageLightBeamBinding>()).ToEntityArray(Allocator.Temp).ToArray();
                Assert.Equal(4, beams.Length);
                // Four distinct non-negative upload indices mean that each beam holds its own
                // slot.
                Assert.Equal(4, beams.Select(b => Em.GetComponentData<BeamGpuUploadIndex>(b).value).Distinct().Count(i => i >= 0));
                // A positive coneData0.w is taken as the sign that the beam's payload was filled.
                Assert.All(beams, b => Assert.True(Em.GetComponentData<BeamGpuPayload>(b).coneData0.w > 0f));
                // The draw call counter must rise over one more frame, which shows the beams were
                // drawn.
                int draws = Graphics.DrawCallCount;
                ui.Frames(1);
                Assert.True(Graphics.DrawCallCount > draws);
            }
            finally
            {
                loader.UnloadAllCatalogs();
            }
        });

        [Fact]
        public void J124_timeline_json_is_parsed_pushed_and_its_active_cues_follow_the_clock()
        {
            var cues = new List<StageLightCueElement>();
            var shaderCues = new List<StageLightShaderCueElement>();
            // Both cues of the timeline land in cues, as the count below checks.
            Assert.True(StageLightTimelineJsonModel.TryParse(TimelineJson, cues, shaderCues, out _));
            Assert.Equal(2, cues.Count);
            Assert.Equal(StageLightColorEffect.StaticColor, cues[0].groupColorEffect);
            // The target light is stored as the Fnv1a hash of its id, not as the string.
            Assert.Equal(StageLightTimelineJsonModel.Fnv1a("light_right"), cues[1].targetLightIdHash);
            // JSON cut off inside a cue must be rejected.
            Assert.False(StageLightTimelineJsonModel.TryParse("{\"cues\":[{\"startTime\":", cues, shaderCues, out _));

            var timeline = StartTimeline();
            Assert.Equal(2, timeline.LastCueCount);

            // Ten frames, about 0.17 s, fall inside cue A's 0..0.5 s window, so one cue is active:
            // the static colour one.
            Frames(10);
            var set = Single<StageLightActiveCueSet>();
            Assert.Equal(1, set.activeCueCount);
            var entity = Em.CreateEntityQuery(ComponentType.ReadOnly<StageLightActiveCueSet>()).GetSingletonEntity();
            Assert.Equal(StageLightColorEffect.StaticColor, Em.GetBuffer<StageLightActiveCueElement>(entity)[0].cue.groupColorEffect);

            // Sixty more frames reach about 1.17 s, which is past cue A and inside cue B, the
            // intensity lerp.
            Frames(60);
            // The buffer is fetched again, not reused from before the frames ran.
            var later = Em.GetBuffer<StageLightActiveCueElement>(entity);
            Assert.Equal(1, later.Length);
            Assert.Equal(StageLightIntensityEffect.Lerp, later[0].cue.lightIntensityEffect);

            // Forty more frames reach about 1.83 s, past cue B's end at 1.5 s, so no cue is
            // active.
            Frames(40);
            Assert.Equal(0, Single<StageLightActiveCueSet>().activeCueCount);
        }

        // J124: cue B's light intensity follows its 0.2 to 0.8 lerp on light_right frame by frame; it does not stack on the last
        // frame's result.
        [Fact]
        public void J124_a_light_intensity_cue_follows_its_lerp_frame_by_frame()
        {
            StartTimeline();

            // These are the three beams of light_right, and the first one is read for them all.
            var right = Em.CreateEntityQuery(ComponentType.ReadOnly<StageLightBeamBinding>(), ComponentType.ReadOnly<StageLightResolvedBeamState>())
                .ToEntityArray(Allocator.Temp).ToArray().Where(b => Em.GetComponentData<StageLightBeamBinding>(b).lightId.ToString() == "light_right").ToArray();
            float Scale() => Em.GetComponentData<StageLightResolvedBeamState>(right[0]).intensityScale;
            // 70 frames is about 1.17 s, roughly a third of the way into cue B's 1..1.5 s window,
            // so the scale is expected between 0.2 and 0.8.
            Frames(70);
            float early = Scale();
            // Ten more frames, about 1.33 s, must give a scale no lower than early and still at
            // most 0.8, as a single lerp rising toward 0.8 would.
            Frames(10);
            Assert.InRange(early, 0.2f, 0.8f);
            Assert.InRange(Scale(), early, 0.8f);
        }

        [Fact]
        public void J125_shape_profiles_and_the_performance_profile_are_pushed()
        {
            EngineLoop.Reset();
            // One frame runs on the fresh loop before the profiles are pushed.
            Frames(1);
            var settings = ScriptableObject.CreateInstance<LightBeamConfigSettings>();
            // This config belongs to another environment. Only venue_a's two field properties must
            // appear after the push.
            settings.Configs.Add(new LightBeamConfig { environmentId = "other" });
            settings.Configs.Add(new LightBeamConfig
            {
                environmentId = "venue_a",
                fieldProperties =
                {
                    new FieldPropertiesLightBeamConfig { shapeBeamType = ShapeBeamType.Normal, spotAngle = 20f, fallOffEnd = 40f, coneRadiusStart = 0.1f, fresnelPow = 3f, localScale = Vector3.one },
                    new FieldPropertiesLightBeamConfig { shapeBeamType = ShapeBeamType.LazeRay, spotAngle = 1f, fallOffEnd = 90f, coneRadiusStart = 0.01f, fresnelPow = 8f, localScale = new Vector3(1f, 1f, 2f) }
                }
            });

            Assert.True(StageLightShapeProfileConfigUtility.TryPushProfiles(Em, settings, "venue_a"));
            var entity = Em.CreateEntityQuery(ComponentType.ReadOnly<StageLightShapeProfileConfigState>()).GetSingletonEntity();
            var state = Em.GetComponentData<StageLightShapeProfileConfigState>(entity);
            Assert.Equal("venue_a", state.environmentId.ToString());
            var profiles = Em.GetBuffer<StageLightShapeProfileElement>(entity).ToNativeArray(Allocator.Temp).ToArray();
            // ShapeBeamType Normal and LazeRay come out as StageLightBeamShape Normal and
            // LaserRay, in the order given.
            Assert.Equal(new[] { StageLightBeamShape.Normal, StageLightBeamShape.LaserRay }, profiles.Select(p => p.shape));
            Assert.Equal(90f, profiles[1].fallOffEnd);
            // Pushing the same settings again succeeds but must leave version unchanged.
            Assert.True(StageLightShapeProfileConfigUtility.TryPushProfiles(Em, settings, "venue_a"));
            Assert.Equal(state.version, Em.GetComponentData<StageLightShapeProfileConfigState>(entity).version);

            var profileEntity = Em.CreateEntity();
            // The minimum of 20 is above the maximum of 10. The asserts expect
            // RuntimeDistanceCullMax to be 20, the larger bound, not the 10 that was set as the
            // maximum.
            Em.AddComponentData(profileEntity, new StageLightPerformanceProfile
            {
                enabled = 1, maxVisibleBeams = 321, distanceCullMin = 20f, distanceCullMax = 10f, distanceCullScale = 0.5f,
                qualityTier = BeamShaderQualityTier.MobileVr, geometryRadiusScale = 1f
            });
            // One frame lets the render system read the profile entity, after which its static
            // limits show maxVisibleBeams as 321.
            Frames(1);
            Assert.Equal(321, BeamGpuIndirectRenderSystem.RuntimeMaxVisibleInstances);
            Assert.Equal(20f, BeamGpuIndirectRenderSystem.RuntimeDistanceCullMax);
        }

        [Fact]
        public void J126_downloaded_timelines_are_listed_and_the_newest_is_read()
        {
            string folder = StageLightDownloadedTimelineLibrary.GetPlayListsFolderPath();
            // The playlist folder is wiped first, so only the three files written here are found.
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
            Directory.CreateDirectory(Path.Combine(folder, "album"));
            File.WriteAllText(Path.Combine(folder, "old_song.json"), TimelineJson);
            // This file sits in a subfolder, and it must still be listed and read as the newest.
            File.WriteAllText(Path.Combine(folder, "album", "new_song.json"), "{\"version\":1,\"cues\":[]}");
            // The empty file must be left out: only new_song and old_song are expected, and count
            // is 2.
            File.WriteAllText(Path.Combine(folder, "empty.json"), "");
            // old_song is dated an hour back, so new_song is the newest by last write time.
            File.SetLastWriteTimeUtc(Path.Combine(folder, "old_song.json"), DateTime.UtcNow.AddHours(-1));

            var entries = new List<StageLightDownloadedTimelineEntry>();
            StageLightDownloadedTimelineLibrary.FindTimelineFiles(entries);
            // The entry names are the file names without .json. They are sorted here so the check
            // does not depend on the order they are found in.
            Assert.Equal(new[] { "new_song", "old_song" }, entries.Select(e => e.name).OrderBy(n => n));

            Assert.True(StageLightDownloadedTimelineLibrary.TryReadLatestTimelineJson(out string json, out string sourceId, out string path, out int count));
            Assert.Equal(2, count);
            Assert.EndsWith("new_song.json", path);
            Assert.Contains("cues", json);
            Assert.False(string.IsNullOrEmpty(sourceId));
        }

        // J127: the light debug tools, started as their debug scene holds them (no host scene does): the pure spawner lays its beams
        // out, the effect test sequence colours the stage layout's group, and the exporters write the beams' GPU payloads and (on
        // their own, some seconds after play) the catalog snapshot with the lights and the colour the sequence gave their beams.
        [Fact]
        public void J127_pure_spawner_test_sequence_and_exporters_of_the_light_debug_scene()
        {
            EngineLoop.Reset();
            string payloads = Path.Combine(Application.persistentDataPath, "VolumetricLightBeamEntitySnapshots", "beam_gpu_payloads.json");
            string snapshot = Path.Combine(Application.persistentDataPath, "StagelightEntitySystemRefactor", "stage_light_refactor_snapshot.json");
            // Earlier exports are deleted, so the files read below come from this run.
            foreach (var file in new[] { payloads, snapshot }.Where(File.Exists)) File.Delete(file);
            var prefabs = new GameObject("Prefabs");
            // The inactive parent keeps the source prefab's own beam out of the counts: the
            // payloads below are 6 spawned beams plus the 4 layout beams.
            prefabs.SetActive(false);
            var beamPrefab = new GameObject("Beam");
            beamPrefab.transform.SetParent(prefabs.transform);
            beamPrefab.AddComponent<VolumeLightBeamAuthoring>();

            var debug = new GameObject("StageLightDebug");
            // The components are configured while the object is inactive, so they already have
            // their settings when activation starts them.
            debug.SetActive(false);
            var spawner = debug.AddComponent<VolumetricLightBeamEntityPureSpawner>();
            (spawner.sourcePrefab, spawner.beamCount, spawner.columns) = (beamPrefab, 6, 3);
            var sequence = debug.AddComponent<StageLightEffectTestSequenceAuthoring>();
            sequence.targetLayerId = "lyr_main";
            sequence.listTargetGroups.Add("grp_truss");
            // A single test step that gives the targeted group a static red colour.
            sequence.listData.Add(new StageLightEffectTestSequenceAuthoring.DataTest { groupColor = { effect = StageLightEffectTestSequenceAuthoring.GroupColorEffectMode.StaticColor, start = Color.red } });
            debug.AddComponent<StageLightDebugExport>();
            var payloadExport = debug.AddComponent<BeamGpuPayloadJsonExporter>();
            debug.SetActive(true);
            // This is the layout whose layer lyr_main and group grp_truss the sequence targets.
            new GameObject("StageLayout").AddComponent<Authoring>().BuildRuntimeLayout(LayoutJson, "debug_layout");
            // 300 frames, or five seconds of tick time, give the snapshot exporter time to write
            // its file on its own.
            Frames(5 * 60);

            Assert.Equal(6, Em.CreateEntityQuery(ComponentType.ReadOnly<BeamPureSpawnedTag>()).CalculateEntityCount());
            payloadExport.ExportAllBeamGpuPayloads();
            // Six pure-spawned beams plus the layout's four beams.
            Assert.Equal(6 + 4, (int)JObject.Parse(File.ReadAllText(payloads))["payloadCount"]);
            var lights = JObject.Parse(File.ReadAllText(snapshot)).SelectTokens("layers[*].groups[*].lights[*]").ToArray();
            Assert.Equal(new[] { "light_left", "light_right" }, lights.Select(l => (string)l["lightId"]));
            // Every layout beam's colour must be owned by the group and be red, with r at 1 and g
            // at 0.
            Assert.All(lights.SelectMany(l => l["beams"]), b => Assert.Equal(("Group", 1f, 0f), ((string)b["colorOwner"], (float)b["colorLinear"]["r"], (float)b["colorLinear"]["g"])));
        }

        [Fact]
        public void J128_material_effect_cue_sets_the_handler_properties_on_registered_renderers()
        {
            EngineLoop.Reset();
            var material = new Material(Shader.Find("Custom/Kelp")) { name = "MI_Kelp" };
            // The handler properties start at zero and black, so each assert below sees a value
            // that the cue wrote.
            foreach (var p in new[] { "_Mode", "_GlowCutoff", "_SpeedGradien" }) material.SetFloat(p, 0f);
            material.SetColor("_lighColor", Color.black);
            var renderer = new GameObject("Kelp").AddComponent<MeshRenderer>();
            renderer.sharedMaterials = new[] { material };
            var vfx = new GameObject("Vfx").AddComponent<VFX_EnvironmentController>();

            // Renderers are registered under the material's name, and one renderer is counted.
            Assert.Equal(1, vfx.RegisterRendererTargets("MI_Kelp", new Renderer[] { renderer }));
            // The asserts below tie the arguments to properties: 2 goes to _Mode, #FF0000 to
            // _lighColor, and 0.75 to _GlowCutoff.
            Assert.True(vfx.ApplyTimelineShaderCue("MI_Kelp", 2, "#FF0000", null, 1.5f, 0.75f, true, true));

            Assert.Equal(2f, material.GetFloat(Shader.PropertyToID("_Mode")));
            Assert.Equal(Color.red, material.GetColor(Shader.PropertyToID("_lighColor")));
            Assert.Equal(0.75f, material.GetFloat(Shader.PropertyToID("_GlowCutoff")));
            // The 1.5 argument is written to _SpeedGradien with its sign flipped.
            Assert.Equal(-1.5f, material.GetFloat(Shader.PropertyToID("_SpeedGradien")));
            // A material name with no registered renderers makes the cue return false.
            Assert.False(vfx.ApplyTimelineShaderCue("No_Such_Material", 1, "#FFFFFF", null, 0f, 1f, true, true));
        }
    }
}
