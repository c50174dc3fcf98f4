/*
 * Turns a stage-light layout JSON string into a flat list of beam spawn items, and into a cleaned
 * layout object that can be exported again. TryParseLayout reads the version envelope and sends
 * version 1 text through a migration into the component model. Other text goes to the current
 * parser, which splits by shape: a root "data" object holds layers that refer to groups and groups
 * that refer to scene objects, while a root "layers" array holds layers → components → groups →
 * lights. The build pass emits one spawn item per beam light and writes cleaned ids, counts,
 * shapes and transforms back into the layout model. A shared sequence counter, passed by ref,
 * numbers items across the whole file, and FNV-1a string hashes are combined by multiply-xor into
 * the identity keys.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Unity.Collections;
using Unity.Mathematics;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace StagelightEntitySystemRefactor
{
    // Pure parsing/model boundary for Builder Group Light.
    //
    // Runtime JSON layouts are group-first:
    // layers[] -> components[] -> groups[] -> lights[].
    //
    // Only component.type == 0 "beam" currently creates beam entities. Shader components
    // still validate fields and resolve materials, but do not spawn shader presentation yet.
    public static class BuilderGroupLightJsonModel
    {
        /// <summary>
        /// Set on layouts migrated from version 1, and used as the version of a scene-object layout
        /// whose root has no "version" field.
        /// </summary>
        private const int CurrentLayoutVersion = 3;
        /// <summary>
        /// Display name given to the single beam component that the v1 migration builds for each
        /// layer that had groups.
        /// </summary>
        private const string MigratedBeamComponentName = "Migrated Beam Component";

        /// <summary>
        /// Clears the caller's list first, so it ends up holding only this parse's items. The hash
        /// is taken over the raw text before any check, so identical strings always give identical
        /// hashes, even when parsing fails. It returns true when the build pass counts at least one
        /// layer or component, and that count includes shader components and shader scene objects.
        /// A true result can therefore come with an empty result list.
        /// </summary>
        public static bool TryParseLayout(string json, List<BuilderGroupLightSpawnItem> result,
            out StageLightLayoutData layout, out int layoutHash)
        {
            layout = null;
            // Null or empty text hashes to 0, but whitespace-only text gets a real hash before the
            // rejection below.
            layoutHash = Fnv1a(json);
            result.Clear();

            if (string.IsNullOrWhiteSpace(json))
            {
                Debug.LogWarning("[VLBE/BuilderGroupLight] Layout json is empty.");
                return false;
            }

            // A missing "version" field reads as 0, so such text skips the legacy reader and goes
            // straight to the current parser.
            if (!TryReadVersion(json, out var version))
                return false;

            // The legacy v1 reader runs first when the envelope reports version 1. The current
            // parser is tried for other versions, or when that reader fails.
            if (version != 1 || !TryParseLegacyLayout(json, out layout))
            {
                if (!TryParseCurrentLayout(json, out layout))
                {
                    Debug.LogWarning(
                        $"[VLBE/BuilderGroupLight] Failed to parse layout version={version} as current layout.");
                    return false;
                }
            }

            // A scene-object layout whose "data" has no "layers" array still parses, with an empty
            // list, and is rejected here.
            if (layout == null || layout.layers == null || layout.layers.Count == 0)
            {
                Debug.LogWarning("[VLBE/BuilderGroupLight] Layout has no layers.");
                return false;
            }

            return BuildSpawnItemsFromLayout(layout, result) > 0;
        }

        /// <summary>
        /// Runs the full parse only for its side effects, which are the ids, counts and transforms
        /// written back into the layout, and discards the spawn items. The layout is returned even
        /// when the method returns false, as long as parsing got that far.
        /// </summary>
        public static bool TryBuildExportLayout(string json, out StageLightLayoutData layout)
        {
            var validationResult = new List<BuilderGroupLightSpawnItem>();
            return TryParseLayout(json, validationResult, out layout, out _);
        }

        /// <summary>
        /// FNV-1a over UTF-16 chars, using the standard 32-bit offset basis and prime. For ASCII
        /// text it matches byte-wise FNV-1a: "a" gives 0xE40C292C, which comes out negative as an
        /// int.
        /// </summary>
        public static int Fnv1a(string text)
        {
            if (string.IsNullOrEmpty(text))
                return 0;

            unchecked
            {
                const uint prime = 16777619u;
                uint hash = 2166136261u;
                for (var i = 0; i < text.Length; i++)
                {
                    // Each char is XORed in whole, so a char above 255 mixes all 16 bits at once
                    // instead of one byte at a time.
                    hash ^= text[i];
                    hash *= prime;
                }

                return (int)hash;
            }
        }

        // Group-first legacy layer key (for backward compat / layer-level migration).
        public static int ComputeStableKey(string layerId, string groupId, string lightId, float3 position)
        {
            // Fnv1a of an empty string is 0, so this gives the same key as the five-argument form
            // called with a null or empty componentId.
            return ComputeStableKey(layerId, string.Empty, groupId, lightId, position);
        }

        // Canonical group-first key. Independent of CHILD/JUNCTION order in current component.groups.
        public static int ComputeStableKey(string layerId, string componentId, string groupId, string lightId,
            float3 position)
        {
            unchecked
            {
                // Each part is folded in as h = h * 31 ^ part, starting from 17. The key depends
                // only on ids and position, never on list indexes, so reordering groups or lights
                // keeps every key.
                var h = 17;
                AddHash(ref h, Fnv1a(layerId));
                AddHash(ref h, Fnv1a(componentId));
                AddHash(ref h, Fnv1a(groupId));
                AddHash(ref h, Fnv1a(lightId));
                // Coordinates enter by their raw float bits, so positions must be bit-identical to
                // give the same key.
                AddHash(ref h, position.x);
                AddHash(ref h, position.y);
                AddHash(ref h, position.z);
                return h;
            }
        }

        private static bool TryReadVersion(string json, out int version)
        {
            version = 0;
            try
            {
                // Only the version field is read here. The full body is parsed later by whichever
                // reader the version selects.
                var envelope = JsonUtility.FromJson<StageLightLayoutVersionJson>(json);
                if (envelope == null)
                {
                    Debug.LogWarning("[VLBE/BuilderGroupLight] Invalid layout json: missing version envelope.");
                    return false;
                }

                version = envelope.version;
                return true;
            }
            catch (Exception e)
            {
                Debug.LogWarning($"[VLBE/BuilderGroupLight] Invalid layout json: {e.Message}");
                return false;
            }
        }

        private static bool TryParseCurrentLayout(string json, out StageLightLayoutData layout)
        {
            layout = null;
            try
            {
                var root = JObject.Parse(json);
                // A root "data" object marks the scene-object format, which is read by hand with
                // Newtonsoft and bypasses JsonUtility completely.
                if (root["data"] is JObject dataObject)
                {
                    layout = ParseSceneObjectLayout(root, dataObject);
                    return layout != null;
                }

                // The JSON is rewritten first so that JsonUtility can map shader targets and key
                // fields onto the model types.
                var normalizedJson = NormalizeCurrentLayoutJson(root);
                layout = JsonUtility.FromJson<StageLightLayoutData>(normalizedJson);
                // Copies sceneBounds between the root and "data" when only one of them is present,
                // then fills in the missing bounds representation.
                NormalizeLayoutBounds(layout);
                return layout != null;
            }
            catch (Exception e)
            {
                Debug.LogWarning($"[VLBE/BuilderGroupLight] Invalid current layout json: {e.Message}");
                return false;
            }
        }

        // JsonUtility is stricter than Newtonsoft for polymorphic switchers. Shader
        // targets arrive as string[], but current shader component models use targets[].
        private static string NormalizeCurrentLayoutJson(string json)
        {
            var root = JObject.Parse(json);
            return NormalizeCurrentLayoutJson(root);
        }

        /// <summary>
        /// Only shader components are changed: their key and materialName both get the same trimmed
        /// value, and string targets become objects with a "name" field. Layers or components that
        /// are not JSON objects are left in the text unchanged. A root without a "layers" array is
        /// just re-serialized.
        /// </summary>
        private static string NormalizeCurrentLayoutJson(JObject root)
        {
            if (!(root["layers"] is JArray layers))
                return root.ToString(Newtonsoft.Json.Formatting.None);

            for (var i = 0; i < layers.Count; i++)
            {
                if (!(layers[i] is JObject layer) || !(layer["components"] is JArray components))
                    continue;

                for (var j = 0; j < components.Count; j++)
                {
                    if (!(components[j] is JObject component))
                        continue;

                    // A missing or null "type" becomes -1, so such components are left untouched
                    // here.
                    var componentType = component.Value<int?>("type") ?? -1;
                    if (componentType != (int)StageLightComponentType.Shader)
                        continue;

                    // "key" wins over "materialName". When both are blank, neither field is
                    // written.
                    var materialName = FirstNonEmpty(
                        component.Value<string>("key"),
                        component.Value<string>("materialName"));
                    if (!string.IsNullOrWhiteSpace(materialName))
                    {
                        component["key"] = materialName.Trim();
                        component["materialName"] = materialName.Trim();
                    }

                    if (!(component["targets"] is JArray targets) || targets.Count == 0)
                        continue;
                    // Only the first element's type is checked. If it is a string, the whole array
                    // is treated as names, and arrays that already hold objects pass through
                    // unchanged.
                    if (targets[0].Type != JTokenType.String)
                        continue;

                    // Blank names are dropped and the rest trimmed. For example, ["Front", " ",
                    // "Rear "] becomes [{"name":"Front"},{"name":"Rear"}].
                    var normalizedTargets = new JArray();
                    for (var k = 0; k < targets.Count; k++)
                    {
                        var name = targets[k]?.Value<string>();
                        if (string.IsNullOrWhiteSpace(name))
                            continue;

                        normalizedTargets.Add(new JObject
                        {
                            ["name"] = name.Trim()
                        });
                    }

                    component["targets"] = normalizedTargets;
                }
            }

            return root.ToString(Newtonsoft.Json.Formatting.None);
        }

        private static StageLightLayoutData ParseSceneObjectLayout(JObject root, JObject dataObject)
        {
            var layout = new StageLightLayoutData();
            // Layer, group and scene-object lists are created even when the JSON lacks them, which
            // is what IsSceneObjectLayout later relies on.
            layout.version = root.Value<int?>("version") ?? CurrentLayoutVersion;
            layout.data = new StageLightLayoutPayloadData();
            layout.layers = new List<StageLightLayerData>();
            layout.groups = new List<StageLightSceneGroupData>();
            layout.sceneObjects = new List<StageLightSceneObjectData>();
            // data.layers, data.groups and data.sceneObjects are the same list instances as the
            // root fields, so later write-backs show through both paths.
            layout.data.layers = layout.layers;
            layout.data.groups = layout.groups;
            layout.data.sceneObjects = layout.sceneObjects;
            // Missing "sceneBounds" yields null bounds. NormalizeBounds does nothing with null.
            layout.sceneBounds = ParseBounds(dataObject["sceneBounds"] as JObject);
            NormalizeBounds(layout.sceneBounds);
            layout.data.sceneBounds = layout.sceneBounds;

            if (dataObject["layers"] is JArray layersArray)
            {
                for (var i = 0; i < layersArray.Count; i++)
                {
                    if (!(layersArray[i] is JObject layerToken))
                        continue;

                    // Scene-format layers carry group id references and an always-empty component
                    // list. A missing "type" becomes -1, which ValidateLayerType will warn about.
                    layout.layers.Add(new StageLightLayerData
                    {
                        id = layerToken.Value<string>("id"),
                        type = layerToken.Value<int?>("type") ?? -1,
                        groups = ParseStringArray(layerToken["groups"] as JArray),
                        components = new List<StageLightComponentData>()
                    });
                }
            }

            if (dataObject["groups"] is JArray groupsArray)
            {
                for (var i = 0; i < groupsArray.Count; i++)
                {
                    if (!(groupsArray[i] is JObject groupToken))
                        continue;

                    layout.groups.Add(new StageLightSceneGroupData
                    {
                        id = groupToken.Value<string>("id"),
                        children = ParseStringArray(groupToken["children"] as JArray)
                    });
                }
            }

            if (dataObject["sceneObjects"] is JArray sceneObjectsArray)
            {
                for (var i = 0; i < sceneObjectsArray.Count; i++)
                {
                    if (!(sceneObjectsArray[i] is JObject sceneObjectToken))
                        continue;

                    // Defaults: beamCount 1, shape 0, which maps to Unknown. "key" falls back to
                    // "materialName", and then to an empty string. A missing transform object
                    // stays null and is replaced by default values when the object is emitted.
                    layout.sceneObjects.Add(new StageLightSceneObjectData
                    {
                        id = sceneObjectToken.Value<string>("id"),
                        type = sceneObjectToken.Value<string>("type"),
                        key = FirstNonEmpty(
                            sceneObjectToken.Value<string>("key"),
                            sceneObjectToken.Value<string>("materialName")),
                        beamCount = sceneObjectToken.Value<int?>("beamCount") ?? 1,
                        shape = sceneObjectToken.Value<int?>("shape") ?? 0,
                        position = ParseVector3(sceneObjectToken["position"] as JObject),
                        rotation = ParseQuaternion(sceneObjectToken["rotation"] as JObject),
                        scale = ParseVector3(sceneObjectToken["scale"] as JObject)
                    });
                }
            }

            return layout;
        }

        /// <summary>
        /// Each of dancefloor, center and extents is read independently, and any missing part is
        /// filled in from the others by NormalizeBounds.
        /// </summary>
        private static StageLightBoundsData ParseBounds(JObject boundsObject)
        {
            if (boundsObject == null)
                return null;

            var bounds = new StageLightBoundsData
            {
                dancefloor = ParseDancefloorBounds(boundsObject["dancefloor"] as JObject),
                center = ParseVector3(boundsObject["center"] as JObject),
                extents = ParseVector3(boundsObject["extents"] as JObject)
            };

            NormalizeBounds(bounds);
            return bounds;
        }

        /// <summary>
        /// Gives null when none of the three axes is a usable array, so NormalizeBounds can rebuild
        /// the ranges from center and extents. If at least one axis exists, the missing ones become
        /// [0, 0].
        /// </summary>
        private static StageLightDancefloorBoundsData ParseDancefloorBounds(JObject dancefloorObject)
        {
            if (dancefloorObject == null)
                return null;

            var x = ParseRange(dancefloorObject["x"]);
            var y = ParseRange(dancefloorObject["y"]);
            var z = ParseRange(dancefloorObject["z"]);

            if (x == null && y == null && z == null)
                return null;

            return new StageLightDancefloorBoundsData
            {
                x = x ?? ZeroRange(),
                y = y ?? ZeroRange(),
                z = z ?? ZeroRange()
            };
        }

        /// <summary>
        /// Takes at most the first two entries. A single entry is doubled, so [5] gives [5, 5], and
        /// a null entry reads as 0. An empty array or a non-array gives null.
        /// </summary>
        private static float[] ParseRange(JToken token)
        {
            if (!(token is JArray array) || array.Count == 0)
                return null;

            var range = new[]
            {
                array[0].Value<float?>() ?? 0f,
                array.Count > 1 ? array[1].Value<float?>() ?? 0f : array[0].Value<float?>() ?? 0f
            };

            return range;
        }

        private static void NormalizeLayoutBounds(StageLightLayoutData layout)
        {
            if (layout == null)
                return;

            // Only the root sceneBounds is normalized. When the root and "data" both carry bounds
            // as separate objects, the "data" copy is kept as read.
            if (layout.sceneBounds == null && layout.data?.sceneBounds != null)
                layout.sceneBounds = layout.data.sceneBounds;

            if (layout.data != null && layout.data.sceneBounds == null && layout.sceneBounds != null)
                layout.data.sceneBounds = layout.sceneBounds;

            NormalizeBounds(layout.sceneBounds);
        }

        /// <summary>
        /// The two representations fill each other in. With center 2 and extent 3 on an axis, the
        /// range is [-1, 5]. With range [-1, 5], the center is 2 and the extent is 3. When both are
        /// present, neither overrides the other.
        /// </summary>
        private static void NormalizeBounds(StageLightBoundsData bounds)
        {
            if (bounds == null)
                return;

            if (bounds.dancefloor == null && bounds.center != null && bounds.extents != null)
            {
                bounds.dancefloor = new StageLightDancefloorBoundsData
                {
                    x = CenterExtentsToRange(bounds.center.x, bounds.extents.x),
                    y = CenterExtentsToRange(bounds.center.y, bounds.extents.y),
                    z = CenterExtentsToRange(bounds.center.z, bounds.extents.z)
                };
                // The derived ranges are already two-element and consistent with center and
                // extents, so the range-first branch below has nothing left to fill.
                return;
            }

            if (bounds.dancefloor != null)
            {
                EnsureRange(ref bounds.dancefloor.x);
                EnsureRange(ref bounds.dancefloor.y);
                EnsureRange(ref bounds.dancefloor.z);

                if (bounds.center == null)
                {
                    bounds.center = new StageLightVector3Data
                    {
                        x = RangeCenter(bounds.dancefloor.x),
                        y = RangeCenter(bounds.dancefloor.y),
                        z = RangeCenter(bounds.dancefloor.z)
                    };
                }

                if (bounds.extents == null)
                {
                    bounds.extents = new StageLightVector3Data
                    {
                        x = RangeExtent(bounds.dancefloor.x),
                        y = RangeExtent(bounds.dancefloor.y),
                        z = RangeExtent(bounds.dancefloor.z)
                    };
                }
            }
        }

        private static float[] CenterExtentsToRange(float center, float extent)
        {
            return new[]
            {
                center - extent,
                center + extent
            };
        }

        /// <summary>
        /// Null or empty becomes [0, 0], and one element is doubled. Arrays longer than two are
        /// kept, and only their first two entries are ever read.
        /// </summary>
        private static void EnsureRange(ref float[] range)
        {
            if (range == null || range.Length == 0)
            {
                range = ZeroRange();
                return;
            }

            if (range.Length == 1)
                range = new[] { range[0], range[0] };
        }

        /// <summary>
        /// The ref parameter is a local copy here, so the padding only affects this calculation and
        /// never the stored array.
        /// </summary>
        private static float RangeCenter(float[] range)
        {
            EnsureRange(ref range);
            return (range[0] + range[1]) * 0.5f;
        }

        /// <summary>
        /// The absolute value makes a reversed range give the same extent: [5, -1] still gives 3.
        /// </summary>
        private static float RangeExtent(float[] range)
        {
            EnsureRange(ref range);
            return math.abs(range[1] - range[0]) * 0.5f;
        }

        private static float[] ZeroRange()
        {
            return new[] { 0f, 0f };
        }

        /// <summary>
        /// Non-null even for a missing array. Blank entries are dropped and the rest trimmed, so
        /// list positions can differ from those in the JSON.
        /// </summary>
        private static List<string> ParseStringArray(JArray array)
        {
            var result = new List<string>();
            if (array == null)
                return result;

            for (var i = 0; i < array.Count; i++)
            {
                var value = array[i]?.Value<string>();
                if (!string.IsNullOrWhiteSpace(value))
                    result.Add(value.Trim());
            }

            return result;
        }

        private static StageLightVector3Data ParseVector3(JObject value)
        {
            if (value == null)
                return null;

            return new StageLightVector3Data
            {
                x = value.Value<float?>("x") ?? 0f,
                y = value.Value<float?>("y") ?? 0f,
                z = value.Value<float?>("z") ?? 0f
            };
        }

        /// <summary>
        /// A missing w defaults to 1, so an empty rotation object reads as the identity quaternion.
        /// </summary>
        private static StageLightQuaternionData ParseQuaternion(JObject value)
        {
            if (value == null)
                return null;

            return new StageLightQuaternionData
            {
                x = value.Value<float?>("x") ?? 0f,
                y = value.Value<float?>("y") ?? 0f,
                z = value.Value<float?>("z") ?? 0f,
                w = value.Value<float?>("w") ?? 1f
            };
        }

        /// <summary>
        /// Deserialized with JsonUtility into the v1 shape, then rebuilt as a current layout with
        /// no "data" payload. That keeps IsSceneObjectLayout false, so the component path builds
        /// the items.
        /// </summary>
        private static bool TryParseLegacyLayout(string json, out StageLightLayoutData layout)
        {
            layout = null;
            StageLightLegacyLayoutData legacy;
            try
            {
                legacy = JsonUtility.FromJson<StageLightLegacyLayoutData>(json);
            }
            catch (Exception e)
            {
                Debug.LogWarning($"[VLBE/BuilderGroupLight] Invalid v1 layout json: {e.Message}");
                return false;
            }

            if (legacy == null || legacy.layers == null)
            {
                Debug.LogWarning("[VLBE/BuilderGroupLight] Invalid v1 layout json: layers missing.");
                return false;
            }

            layout = new StageLightLayoutData
            {
                version = CurrentLayoutVersion,
                layers = new List<StageLightLayerData>(legacy.layers.Count)
            };

            for (var i = 0; i < legacy.layers.Count; i++)
            {
                var legacyLayer = legacy.layers[i];
                // Null layers are skipped, but later layers keep their original index i in
                // generated ids such as "lyr_2".
                if (legacyLayer == null)
                    continue;

                // The generated fallback id is used both as the layer id and as the seed of the
                // component id.
                var layerId = SanitizeId(legacyLayer.id, "lyr", i);
                var layer = new StageLightLayerData
                {
                    id = layerId,
                    type = legacyLayer.type,
                    components = new List<StageLightComponentData>()
                };

                // The v1 group list is reused by reference as the component's groups. Layers
                // without groups end up with no components and are warned about during the build
                // pass.
                if (legacyLayer.groups != null && legacyLayer.groups.Count > 0)
                {
                    layer.components.Add(new StageLightComponentData
                    {
                        id = GenerateStableComponentId(layerId, i),
                        type = (int)StageLightComponentType.Beam,
                        name = MigratedBeamComponentName,
                        groups = legacyLayer.groups
                    });
                }

                layout.layers.Add(layer);
            }

            Debug.Log("[VLBE/BuilderGroupLight] Migrated layout version 1 to version 3 component model at runtime.");
            return true;
        }

        /// <summary>
        /// Walks layers, then components, in file order. It returns how many components produced at
        /// least one beam item or passed shader validation, and not how many groups or lights were
        /// emitted.
        /// </summary>
        private static int BuildSpawnItemsFromLayout(StageLightLayoutData layout, List<BuilderGroupLightSpawnItem> result)
        {
            if (IsSceneObjectLayout(layout))
                return BuildSpawnItemsFromSceneObjectLayout(layout, result);

            // Shared by ref with TryAppendBeamComponent, so sequence indexes run without gaps
            // across all layers and components.
            var sequence = 0;     // flat order across beam groups in file order
            var beamGroupCount = 0;

            for (var layerIndex = 0; layerIndex < layout.layers.Count; layerIndex++)
            {
                var layer = layout.layers[layerIndex];
                if (layer == null)
                {
                    Debug.LogWarning($"[VLBE/BuilderGroupLight] Layer at index={layerIndex} is null.");
                    continue;
                }

                var layerId = SanitizeId(layer.id, "lyr", layerIndex);
                // The cleaned id is written back so exported layouts and hashes agree with the
                // spawn items.
                layer.id = layerId;
                // Only logs. A layer with an unexpected type is still processed.
                ValidateLayerType(layer.type, layerId, layerIndex);

                if (layer.components == null || layer.components.Count == 0)
                {
                    Debug.LogWarning($"[VLBE/BuilderGroupLight] Layer id={layerId} has no components.");
                    continue;
                }

                var layerHash = Fnv1a(layerId);
                // Counts emitted beam groups across every beam component in this layer, so group
                // indexes stay unique within the layer.
                var beamGroupIndexInLayer = 0;

                for (var compIndex = 0; compIndex < layer.components.Count; compIndex++)
                {
                    var component = layer.components[compIndex];
                    if (component == null)
                    {
                        Debug.LogWarning($"[VLBE/BuilderGroupLight] Layer id={layerId} has null component at index={compIndex}.");
                        continue;
                    }

                    // Cleaned and written back even when the type check below then skips this
                    // component.
                    var componentId = SanitizeId(component.id, "cmp", compIndex);
                    component.id = componentId;

                    if (!IsValidComponentType(component.type))
                    {
                        Debug.LogWarning($"[VLBE/BuilderGroupLight] Unsupported component.type={component.type} " +
                                         $"layerId={layerId} componentId={componentId}. Expected 0=Beam or 1=Shader.");
                        continue;
                    }

                    var componentType = (StageLightComponentType)component.type;

                    if (componentType == StageLightComponentType.Beam)
                    {
                        if (TryAppendBeamComponent(layer, layerIndex, layerHash, component, compIndex,
                                result, ref beamGroupIndexInLayer, ref sequence))
                        {
                            beamGroupCount++;
                        }
                    }
                    else
                    {
                        // Shader components add to the count but create no spawn items.
                        if (ValidateShaderComponent(layerId, component, compIndex))
                            beamGroupCount++;
                    }
                }
            }

            return beamGroupCount;
        }

        /// <summary>
        /// True for layouts built by ParseSceneObjectLayout, which always sets all four fields.
        /// Legacy migrations leave data null and so go down the component path.
        /// </summary>
        private static bool IsSceneObjectLayout(StageLightLayoutData layout)
        {
            return layout != null &&
                   layout.sceneObjects != null &&
                   layout.groups != null &&
                   layout.layers != null &&
                   layout.data != null;
        }

        /// <summary>
        /// Builds id lookups, then walks layer → group reference → child object in order, emitting
        /// one item per beam child. It returns the number of layers that had at least one beam or
        /// shader child. Shader checks run afterwards over every indexed scene object, including
        /// objects that no layer reaches.
        /// </summary>
        private static int BuildSpawnItemsFromSceneObjectLayout(StageLightLayoutData layout,
            List<BuilderGroupLightSpawnItem> result)
        {
            var groupsById = new Dictionary<string, StageLightSceneGroupData>(StringComparer.Ordinal);
            var objectsById = new Dictionary<string, StageLightSceneObjectData>(StringComparer.Ordinal);
            for (var i = 0; i < layout.groups.Count; i++)
            {
                var group = layout.groups[i];
                // Groups and objects with blank ids cannot be referenced and are left out. For
                // duplicate ids, the later entry overwrites the earlier one in the lookup.
                if (group == null || string.IsNullOrWhiteSpace(group.id))
                    continue;

                group.id = SanitizeId(group.id, "grp", i);
                groupsById[group.id] = group;
            }

            for (var i = 0; i < layout.sceneObjects.Count; i++)
            {
                var sceneObject = layout.sceneObjects[i];
                if (sceneObject == null || string.IsNullOrWhiteSpace(sceneObject.id))
                    continue;

                sceneObject.id = sceneObject.id.Trim();
                objectsById[sceneObject.id] = sceneObject;
            }

            var sequence = 0;
            var beamGroupCount = 0;
            for (var layerIndex = 0; layerIndex < layout.layers.Count; layerIndex++)
            {
                var layer = layout.layers[layerIndex];
                if (layer == null)
                    continue;

                var layerId = SanitizeId(layer.id, "lyr", layerIndex);
                layer.id = layerId;
                ValidateLayerType(layer.type, layerId, layerIndex);
                if (layer.groups == null || layer.groups.Count == 0)
                {
                    Debug.LogWarning($"[VLBE/BuilderGroupLight] Layer id={layerId} has no group refs.");
                    continue;
                }

                var layerHash = Fnv1a(layerId);
                var beamGroupIndexInLayer = 0;
                var layerGroupIndex = 0;
                var layerItemCount = 0;
                for (var groupRefIndex = 0; groupRefIndex < layer.groups.Count; groupRefIndex++)
                {
                    // A blank reference becomes "grp_<index>" and resolves only if some group
                    // literally has that id.
                    var groupId = SanitizeId(layer.groups[groupRefIndex], "grp", groupRefIndex);
                    layer.groups[groupRefIndex] = groupId;
                    if (!groupsById.TryGetValue(groupId, out var group))
                    {
                        Debug.LogWarning($"[VLBE/BuilderGroupLight] Layer id={layerId} references missing group id={groupId}.");
                        continue;
                    }

                    var layerHasBeamChild = false;
                    if (group.children != null)
                    {
                        var beamGroupIndexInChildren = 0;
                        for (var childIndex = 0; childIndex < group.children.Count; childIndex++)
                        {
                            var childId = group.children[childIndex]?.Trim();
                            if (string.IsNullOrWhiteSpace(childId))
                                continue;

                            if (!objectsById.TryGetValue(childId, out var sceneObject))
                            {
                                Debug.LogWarning($"[VLBE/BuilderGroupLight] Group id={groupId} references missing sceneObject id={childId}.");
                                continue;
                            }

                            // The type match is case-insensitive. The position in the children
                            // list, counting skipped entries, becomes lightIndex, while
                            // beamIndexInGroup counts only emitted beams.
                            if (IsBeamSceneObject(sceneObject))
                            {
                                // A scene object listed under several groups is emitted once per
                                // group, each time with a different groupId and so a different
                                // stable key.
                                AppendBeamSceneObject(layer, layerIndex, layerHash, groupId, childIndex,
                                    layerGroupIndex, beamGroupIndexInChildren, sceneObject, result, ref sequence);
                                beamGroupIndexInChildren++;
                                layerHasBeamChild = true;
                                layerItemCount++;
                                continue;
                            }

                            if (IsShaderSceneObject(sceneObject))
                                layerItemCount++;
                        }

                        // Groups with only shader or missing children do not use up a group index
                        // in the layer.
                        if (layerHasBeamChild)
                            layerGroupIndex++;
                    }
                }

                // A layer counts once, however many items it produced.
                if (layerItemCount > 0)
                    beamGroupCount++;
            }

            ValidateSceneShaderObjects(layout, objectsById);
            return beamGroupCount;
        }

        /// <summary>
        /// Scene-format version of TryAppendBeamComponent. It builds one spawn item from a scene
        /// object under a fixed component id and index 0, then writes the cleaned values back into
        /// the object. Because of that write-back, repeat visits through other groups see values
        /// that are already clean.
        /// </summary>
        private static void AppendBeamSceneObject(StageLightLayerData layer,
            int layerIndex, int layerHash, string groupId, int lightIndex, int groupIndexInLayer,
            int beamIndexInGroup, StageLightSceneObjectData sceneObject, List<BuilderGroupLightSpawnItem> result,
            ref int sequence)
        {
            // Scene-format beams have no component of their own, so this constant stands in the
            // component id, key and hashes.
            const string componentId = "cmp_scene_beam";
            var layerId = layer.id;
            // A beamCount of zero or less is raised to 1. More than one beam selects MultiBeam.
            var beamCount = math.max(1, sceneObject.beamCount);
            var typeLight = beamCount > 1 ? StageLightLightType.MultiBeam : StageLightLightType.SingleBeam;
            var shape = ToStageLightBeamShape(sceneObject.shape);
            var position = ToFloat3(sceneObject.position);
            var rotation = NormalizeQuaternion(ToQuaternion(sceneObject.rotation));
            var scale = SanitizeScale(ToScale(sceneObject.scale));
            var stableKey = ComputeStableKey(layerId, componentId, groupId, sceneObject.id, position);

            result.Add(new BuilderGroupLightSpawnItem
            {
                sequenceIndex = sequence,
                layerIndex = layerIndex,
                componentIndex = 0,
                groupIndex = groupIndexInLayer,
                lightIndex = lightIndex,
                layerId = new FixedString64Bytes(layerId),
                layerType = layer.type,
                componentId = new FixedString64Bytes(componentId),
                componentType = (int)StageLightComponentType.Beam,
                groupId = new FixedString64Bytes(groupId),
                lightId = new FixedString64Bytes(sceneObject.id),
                beamCount = beamCount,
                typeLight = typeLight,
                shape = shape,
                position = position,
                rotation = rotation,
                scale = scale,
                stableKey = stableKey,
                layerHash = layerHash,
                componentHash = ComputeComponentHash(layerId, componentId),
                groupHash = ComputeGroupHash(layerId, componentId, groupId),
                groupIdHash = Fnv1a(groupId),
                lightHash = Fnv1a(sceneObject.id),
                beamIndexInGroup = beamIndexInGroup
            });

            sceneObject.beamCount = beamCount;
            sceneObject.shape = (byte)shape;
            sceneObject.position = new StageLightVector3Data(position);
            sceneObject.rotation = new StageLightQuaternionData(rotation);
            sceneObject.scale = new StageLightVector3Data(scale);
            // Advanced only after the item is added, so the first item gets index 0.
            sequence++;
        }

        /// <summary>
        /// Only logs. It normalizes each shader object's key and warns when the key is blank or no
        /// loaded Material has that name. It does not affect the returned count.
        /// </summary>
        private static void ValidateSceneShaderObjects(StageLightLayoutData layout,
            Dictionary<string, StageLightSceneObjectData> objectsById)
        {
            var shaderCount = 0;
            foreach (var sceneObject in objectsById.Values)
            {
                if (!IsShaderSceneObject(sceneObject))
                    continue;

                shaderCount++;
                // FirstNonEmpty returns an empty string, never null, when both fields are blank,
                // so Trim is always safe here.
                sceneObject.key = FirstNonEmpty(sceneObject.key, sceneObject.materialName).Trim();
                if (string.IsNullOrWhiteSpace(sceneObject.key))
                {
                    Debug.LogWarning($"[VLBE/BuilderGroupLight] Shader sceneObject must contain key. id={sceneObject.id}");
                    continue;
                }

                if (!TryResolveMaterial(sceneObject.key, out _))
                {
                    Debug.LogWarning($"[VLBE/BuilderGroupLight] Shader sceneObject parsed but material was not found: " +
                                     $"id={sceneObject.id} key={sceneObject.key}");
                }
            }
        }

        private static bool IsBeamSceneObject(StageLightSceneObjectData sceneObject)
        {
            return sceneObject != null && string.Equals(sceneObject.type, "beam", StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsShaderSceneObject(StageLightSceneObjectData sceneObject)
        {
            return sceneObject != null && string.Equals(sceneObject.type, "shader", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Emits one item per non-null light in every non-empty group, and returns true if any
        /// light was emitted. beamGroupIndexInLayer advances only for groups that emitted, and is
        /// shared with later beam components in the same layer.
        /// </summary>
        private static bool TryAppendBeamComponent(StageLightLayerData layer, int layerIndex, int layerHash,
            StageLightComponentData component, int componentIndex,
            List<BuilderGroupLightSpawnItem> result, ref int beamGroupIndexInLayer, ref int sequence)
        {
            if (component.groups == null || component.groups.Count == 0)
            {
                Debug.LogWarning($"[VLBE/BuilderGroupLight] Beam component must contain groups. " +
                                 $"layerId={layer.id} componentId={component.id}");
                return false;
            }

            var componentId = component.id;
            var componentHash = ComputeComponentHash(layer.id, componentId);
            var emittedBeamGroups = 0;
            for (var groupIndex = 0; groupIndex < component.groups.Count; groupIndex++)
            {
                var group = component.groups[groupIndex];
                if (group == null || group.lights == null || group.lights.Count == 0)
                {
                    Debug.LogWarning($"[VLBE/BuilderGroupLight] Beam group is empty. " +
                                     $"layerId={layer.id} componentId={componentId} groupIndex={groupIndex}");
                    continue;
                }

                var groupId = SanitizeId(group.id, "grp", groupIndex);
                var groupHash = ComputeGroupHash(layer.id, componentId, groupId);
                // The index is taken before this group's lights are emitted, so every light in the
                // group shares it.
                var groupIndexInLayer = beamGroupIndexInLayer;
                var beamIndexInGroup = 0;
                var emittedBeamsInGroup = 0;

                for (var lightIndex = 0; lightIndex < group.lights.Count; lightIndex++)
                {
                    var light = group.lights[lightIndex];
                    if (light == null)
                    {
                        Debug.LogWarning($"[VLBE/BuilderGroupLight] Light is null. " +
                                         $"layerId={layer.id} componentId={componentId} groupId={groupId} lightIndex={lightIndex}");
                        continue;
                    }

                    // Each derived value is computed once and used both for the spawn item and for
                    // the write-back below, so the exported layout matches the spawned entity.
                    var lightId = SanitizeId(light.id, "lgt", lightIndex);
                    var beamCount = math.max(1, light.beamCount);
                    // For example, beamCount 0 becomes 1 and SingleBeam, and beamCount 4 stays 4
                    // and becomes MultiBeam.
                    var typeLight = beamCount > 1 ? StageLightLightType.MultiBeam : StageLightLightType.SingleBeam;
                    var shape = ToStageLightBeamShape(light.shape);
                    var position = ToFloat3(light.position);
                    var rotation = NormalizeQuaternion(ToQuaternion(light.rotation));
                    var scale = SanitizeScale(ToScale(light.scale));
                    var stableKey = ComputeStableKey(layer.id, componentId, groupId, lightId, position);
                    var groupIdHash = Fnv1a(groupId);

                    // Writing back makes the layout returned by TryBuildExportLayout carry cleaned
                    // ids, normalized rotations, defaulted scales and the computed stable keys.
                    light.id = lightId;
                    light.beamCount = beamCount;
                    light.shape = (byte)shape;
                    light.position = new StageLightVector3Data(position);
                    light.rotation = new StageLightQuaternionData(rotation);
                    light.scale = new StageLightVector3Data(scale);
                    light.typeLight = typeLight.ToString();
                    light.stableKey = stableKey;

                    result.Add(new BuilderGroupLightSpawnItem
                    {
                        sequenceIndex = sequence,
                        layerIndex = layerIndex,
                        componentIndex = componentIndex,
                        groupIndex = groupIndexInLayer,
                        lightIndex = lightIndex,
                        layerId = new FixedString64Bytes(layer.id),
                        layerType = layer.type,
                        componentId = new FixedString64Bytes(componentId),
                        componentType = (int)StageLightComponentType.Beam,
                        groupId = new FixedString64Bytes(groupId),
                        lightId = new FixedString64Bytes(lightId),
                        beamCount = beamCount,
                        typeLight = typeLight,
                        shape = shape,
                        position = position,
                        rotation = rotation,
                        scale = scale,
                        stableKey = stableKey,
                        layerHash = layerHash,
                        componentHash = componentHash,
                        groupHash = groupHash,
                        groupIdHash = groupIdHash,
                        lightHash = Fnv1a(lightId),
                        beamIndexInGroup = beamIndexInGroup
                    });
                    sequence++;
                    beamIndexInGroup++;
                    // This counts emitted lights, not groups. Only its being above zero matters
                    // for the return value.
                    emittedBeamGroups++;
                    emittedBeamsInGroup++;
                }

                // Empty groups skipped above keep their original id. Only groups that were walked
                // get the cleaned id.
                group.id = groupId;
                if (emittedBeamsInGroup > 0)
                    beamGroupIndexInLayer++;
            }

            return emittedBeamGroups > 0;
        }

        /// <summary>
        /// Shader components validate key + targets and optionally resolve Material for logging.
        /// </summary>
        private static bool ValidateShaderComponent(string layerId, StageLightComponentData component, int componentIndex)
        {
            // The key falls back to materialName. Both fields are set to the same trimmed value,
            // so later code can read either one.
            var materialName = FirstNonEmpty(component.key, component.materialName);
            if (string.IsNullOrWhiteSpace(materialName))
            {
                Debug.LogWarning($"[VLBE/BuilderGroupLight] Shader component must contain key. " +
                                 $"layerId={layerId} componentId={component.id} componentIndex={componentIndex}");
                return false;
            }

            materialName = materialName.Trim();
            component.key = materialName;
            component.materialName = materialName;

            // A component with no targets but its own name or transform is turned into one target
            // built from those fields. The target is named after the component, or after the
            // material when the name is blank.
            if ((component.targets == null || component.targets.Count == 0) &&
                HasLegacyShaderTransform(component))
            {
                component.targets = new List<StageLightShaderTargetData>
                {
                    new StageLightShaderTargetData
                    {
                        name = string.IsNullOrWhiteSpace(component.name) ? component.materialName : component.name.Trim(),
                        position = component.position,
                        rotation = component.rotation,
                        scale = component.scale
                    }
                };
            }

            if (component.targets == null || component.targets.Count == 0)
            {
                Debug.LogWarning($"[VLBE/BuilderGroupLight] Shader component must contain targets. " +
                                 $"layerId={layerId} componentId={component.id} materialName={component.materialName}");
                return false;
            }

            var validTargetCount = 0;
            for (var targetIndex = 0; targetIndex < component.targets.Count; targetIndex++)
            {
                var target = component.targets[targetIndex];
                if (target == null)
                {
                    Debug.LogWarning($"[VLBE/BuilderGroupLight] Shader target is null. " +
                                     $"layerId={layerId} componentId={component.id} targetIndex={targetIndex}");
                    continue;
                }

                // Unnamed targets become "target_<index>". Missing transforms default to the
                // origin, identity rotation and unit scale. Null targets are skipped but stay in
                // the list.
                target.name = string.IsNullOrWhiteSpace(target.name)
                    ? $"target_{targetIndex}"
                    : target.name.Trim();
                target.position = target.position ?? new StageLightVector3Data(float3.zero);
                target.rotation = target.rotation ?? new StageLightQuaternionData(quaternion.identity);
                target.scale = target.scale ?? new StageLightVector3Data(new float3(1f, 1f, 1f));
                validTargetCount++;
            }

            if (validTargetCount == 0)
            {
                Debug.LogWarning($"[VLBE/BuilderGroupLight] Shader component has no valid targets. " +
                                 $"layerId={layerId} componentId={component.id} materialName={component.materialName}");
                return false;
            }

            // A missing Material only logs. A component with a key and at least one valid target
            // still counts as valid.
            if (!TryResolveMaterial(component.materialName, out _))
            {
                Debug.LogWarning($"[VLBE/BuilderGroupLight] Shader component parsed but material was not found: " +
                                 $"layerId={layerId} componentId={component.id} materialName={component.materialName} " +
                                 $"targets={validTargetCount}");
            }

            return true;
        }

        private static bool HasLegacyShaderTransform(StageLightComponentData component)
        {
            return !string.IsNullOrWhiteSpace(component.name) ||
                   component.position != null ||
                   component.rotation != null ||
                   component.scale != null;
        }

        /// <summary>
        /// Returns the first value that is not null or whitespace, untrimmed, so callers trim it
        /// themselves.
        /// </summary>
        private static string FirstNonEmpty(params string[] values)
        {
            if (values == null)
                return string.Empty;

            for (var i = 0; i < values.Length; i++)
            {
                if (!string.IsNullOrWhiteSpace(values[i]))
                    return values[i];
            }

            return string.Empty;
        }

        /// <summary>
        /// Scans every loaded Material object on each call, and takes the first whose name matches
        /// the trimmed name exactly and case-sensitively.
        /// </summary>
        private static bool TryResolveMaterial(string materialName, out Material material)
        {
            material = null;
            if (string.IsNullOrWhiteSpace(materialName))
                return false;

            var materials = Resources.FindObjectsOfTypeAll<Material>();
            for (var i = 0; i < materials.Length; i++)
            {
                var candidate = materials[i];
                if (candidate != null && string.Equals(candidate.name, materialName.Trim(), StringComparison.Ordinal))
                {
                    material = candidate;
                    return true;
                }
            }

            return false;
        }

        private static void ValidateLayerType(int value, string layerId, int layerIndex)
        {
            if (value == (int)StageLightLayerType.Background ||
                value == (int)StageLightLayerType.Structure ||
                value == (int)StageLightLayerType.Kinetic)
            {
                return;
            }

            Debug.LogWarning($"[VLBE/BuilderGroupLight] Unsupported layer.type={value} " +
                             $"layerId={layerId} layerIndex={layerIndex}. " +
                             $"Expected 0=Background, 1=Structure, 2=Kinetic.");
        }

        private static bool IsValidComponentType(int value)
        {
            return value == (int)StageLightComponentType.Beam ||
                   value == (int)StageLightComponentType.Shader;
        }

        private static int ComputeComponentHash(string layerId, string componentId)
        {
            unchecked
            {
                var h = 17;
                AddHash(ref h, Fnv1a(layerId));
                AddHash(ref h, Fnv1a(componentId));
                return h;
            }
        }

        private static int ComputeGroupHash(string layerId, string componentId, string groupId)
        {
            unchecked
            {
                var h = 17;
                AddHash(ref h, Fnv1a(layerId));
                AddHash(ref h, Fnv1a(componentId));
                AddHash(ref h, Fnv1a(groupId));
                return h;
            }
        }

        /// <summary>
        /// A non-blank id is trimmed. A blank one becomes prefix and index, so ("", "grp", 3) gives
        /// "grp_3".
        /// </summary>
        private static string SanitizeId(string id, string prefix, int index)
        {
            if (!string.IsNullOrWhiteSpace(id))
                return id.Trim();

            return $"{prefix}_{index}";
        }

        // "cmp_" + 8 hex of the FNV hash of the layer id (or "layer_{index}" when the id is empty).
        private static string GenerateStableComponentId(string layerId, int layerIndex)
        {
            var seed = (uint)Fnv1a(string.IsNullOrWhiteSpace(layerId) ? $"layer_{layerIndex}" : layerId.Trim());
            return $"cmp_{seed:x8}";
        }

        private static float3 ToFloat3(StageLightVector3Data value)
        {
            if (value == null)
                return float3.zero;

            return new float3(value.x, value.y, value.z);
        }

        /// <summary>
        /// A null scale means unit scale. Missing axes inside a present object arrive as 0, and
        /// SanitizeScale turns them into 1.
        /// </summary>
        private static float3 ToScale(StageLightVector3Data value)
        {
            if (value == null)
                return new float3(1f, 1f, 1f); // default scale

            return new float3(value.x, value.y, value.z);
        }

        private static quaternion ToQuaternion(StageLightQuaternionData value)
        {
            if (value == null)
                return quaternion.identity;

            return new quaternion(value.x, value.y, value.z, value.w);
        }

        /// <summary>
        /// Values 1 to 3 map to named shapes. Everything else, including the parser default 0, maps
        /// to Unknown.
        /// </summary>
        private static StageLightBeamShape ToStageLightBeamShape(int value)
        {
            switch (value)
            {
                case 1:
                    return StageLightBeamShape.Normal;
                case 2:
                    return StageLightBeamShape.LaserRay;
                case 3:
                    return StageLightBeamShape.LaserScanner;
                default:
                    return StageLightBeamShape.Unknown;
            }
        }

        /// <summary>
        /// Near-zero quaternions, such as all-zero input, become identity, and others are scaled to
        /// unit length. For example, (0, 0, 0, 2) becomes (0, 0, 0, 1).
        /// </summary>
        private static quaternion NormalizeQuaternion(quaternion q)
        {
            var lengthSq = math.lengthsq(q.value);
            const float epsilon = 1e-8f;
            if (lengthSq <= epsilon)
                return quaternion.identity;

            return new quaternion(q.value / math.sqrt(lengthSq));
        }

        /// <summary>
        /// Each axis with magnitude below 0.0001 is replaced by 1, and signs are kept. For example,
        /// (0, -2, 0.00005) becomes (1, -2, 1).
        /// </summary>
        private static float3 SanitizeScale(float3 scale)
        {
            const float minAbsScale = 0.0001f;
            if (math.abs(scale.x) < minAbsScale)
                scale.x = 1f;
            if (math.abs(scale.y) < minAbsScale)
                scale.y = 1f;
            if (math.abs(scale.z) < minAbsScale)
                scale.z = 1f;

            return scale;
        }

        private static void AddHash(ref int h, int value)
        {
            unchecked
            {
                const int mul = 31;
                // Multiplication binds tighter than XOR, so this is (h * 31) ^ value, wrapping on
                // overflow. Starting from 17 with value 0 gives 527.
                h = h * mul ^ value;
            }
        }

        private static void AddHash(ref int h, float value)
        {
            unchecked
            {
                const int mul = 31;
                // Mixes the exact IEEE bit pattern, so 0 and -0, or two NaNs with different bits,
                // give different hashes.
                h = h * mul ^ (int)math.asuint(value);
            }
        }
    }
}
