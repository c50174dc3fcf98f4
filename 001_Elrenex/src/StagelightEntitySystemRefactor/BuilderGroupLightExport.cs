/*
 * Turns a layout JSON text asset into a pretty-printed layout contract and either writes it to
 * disk or returns it as a string. The source asset is found by ResolveLayoutJson and parsed by
 * BuilderGroupLightJsonModel.TryBuildExportLayout into StageLightLayoutData. JsonUtility then
 * serializes the result. ExportLayoutContractJson logs each outcome and writes the file under
 * Application.persistentDataPath. TryExportLayoutContractString follows the same path with no
 * logging or file access. The serializable classes below define the shape of the contract: layers,
 * bounds, groups and scene objects, plus vector and quaternion wrappers that hold plain floats.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Unity.Mathematics;

namespace StagelightEntitySystemRefactor
{
    [DisallowMultipleComponent]
    public sealed class BuilderGroupLightExport : MonoBehaviour
    {
        /// <summary>
        /// Used by BuildOutputPath when outputFileName is null, empty or whitespace.
        /// </summary>
        private const string DefaultOutputFileName = "stage_light_layout_contract.json";
        /// <summary>
        /// Subfolder under Application.persistentDataPath that holds every exported file; it is
        /// created on demand during export.
        /// </summary>
        private const string DefaultOutputDirectory = "VolumetricLightBeamEntitySnapshots";

        /// <summary>
        /// May be left unassigned: ResolveLayoutJson then looks for the component on the same
        /// GameObject and stores it here, so later calls reuse it.
        /// </summary>
        public BuilderGroupLightAuthoring builder;
        /// <summary>
        /// Takes precedence over the builder's own layoutJson whenever it is assigned.
        /// </summary>
        public TextAsset layoutJson;
        public string outputFileName = DefaultOutputFileName;

        /// <summary>
        /// The context menu runs this from the Inspector. On both failure paths it logs a warning
        /// and returns before creating any directory or file.
        /// </summary>
        [ContextMenu("BuilderGroupLight/Export Layout Contract JSON")]
        public void ExportLayoutContractJson()
        {
            TextAsset resolvedLayoutJson = ResolveLayoutJson();
            if (resolvedLayoutJson == null || string.IsNullOrWhiteSpace(resolvedLayoutJson.text))
            {
                Debug.LogWarning("[VLBE/BuilderGroupLight.Export] No layout json assigned.");
                return;
            }

            if (!BuilderGroupLightJsonModel.TryBuildExportLayout(resolvedLayoutJson.text, out StageLightLayoutData layout))
            {
                Debug.LogWarning("[VLBE/BuilderGroupLight.Export] Failed to parse layout json.");
                return;
            }

            // The second argument turns on pretty printing. JsonUtility writes only public or
            // [SerializeField] fields of [Serializable] types, which all the contract classes
            // below use.
            string json = JsonUtility.ToJson(layout, true);
            string fullPath = BuildOutputPath(outputFileName);
            string directory = Path.GetDirectoryName(fullPath);
            if (!string.IsNullOrWhiteSpace(directory))
            {
                // File.WriteAllText throws if the folder is missing, so it is created first;
                // CreateDirectory does nothing when the folder already exists.
                Directory.CreateDirectory(directory);
            }

            // Replaces any earlier export that has the same sanitized file name.
            File.WriteAllText(fullPath, json);
            Debug.Log($"[VLBE/BuilderGroupLight.Export] Exported layout contract to {fullPath}");
        }

        /// <summary>
        /// Returns false, with json left as an empty string, when no usable asset is found or
        /// parsing fails; it never writes to disk or logs.
        /// </summary>
        public bool TryExportLayoutContractString(out string json)
        {
            json = string.Empty;
            TextAsset resolvedLayoutJson = ResolveLayoutJson();
            if (resolvedLayoutJson == null || string.IsNullOrWhiteSpace(resolvedLayoutJson.text))
            {
                return false;
            }

            if (!BuilderGroupLightJsonModel.TryBuildExportLayout(resolvedLayoutJson.text, out StageLightLayoutData layout))
            {
                return false;
            }

            json = JsonUtility.ToJson(layout, true);
            return true;
        }

        /// <summary>
        /// An explicit layoutJson wins; otherwise the builder's asset is used. Returns null when
        /// neither exists, and both callers treat that as failure.
        /// </summary>
        private TextAsset ResolveLayoutJson()
        {
            if (layoutJson != null)
            {
                return layoutJson;
            }

            if (builder == null)
            {
                builder = GetComponent<BuilderGroupLightAuthoring>();
            }

            return builder != null ? builder.layoutJson : null;
        }

        /// <summary>
        /// Example: " a:b.json " is trimmed to "a:b.json", and on a platform where ':' is an
        /// invalid file-name character it becomes "a_b.json". Path separators are also replaced, so
        /// the name stays a single path segment.
        /// </summary>
        private static string BuildOutputPath(string fileName)
        {
            string safeFileName = string.IsNullOrWhiteSpace(fileName) ? DefaultOutputFileName : fileName.Trim();
            char[] invalidChars = Path.GetInvalidFileNameChars();
            for (int i = 0; i < invalidChars.Length; i++)
            {
                safeFileName = safeFileName.Replace(invalidChars[i], '_');
            }

            // Produces persistentDataPath/VolumetricLightBeamEntitySnapshots/<safeFileName>.
            return Path.Combine(Path.Combine(Application.persistentDataPath, DefaultOutputDirectory), safeFileName);
        }
    }

    /// <summary>
    /// Root object of the exported contract. The layers, bounds, groups and scene objects appear
    /// both directly on it and again inside data.
    /// </summary>
    [Serializable]
    public sealed class StageLightLayoutData
    {
        public int version;
        public StageLightLayoutPayloadData data;
        public List<StageLightLayerData> layers;
        public StageLightBoundsData sceneBounds;
        public List<StageLightSceneGroupData> groups;
        public List<StageLightSceneObjectData> sceneObjects;
    }

    [Serializable]
    public sealed class StageLightLayerData
    {
        public string id;
        public int type;
        public List<string> groups;
        public List<StageLightComponentData> components;
    }

    [Serializable]
    public sealed class StageLightLayoutPayloadData
    {
        public List<StageLightLayerData> layers;
        public StageLightBoundsData sceneBounds;
        public List<StageLightSceneGroupData> groups;
        public List<StageLightSceneObjectData> sceneObjects;
    }

    [Serializable]
    public sealed class StageLightBoundsData
    {
        public StageLightDancefloorBoundsData dancefloor;
        public StageLightVector3Data center;
        public StageLightVector3Data extents;
    }

    [Serializable]
    public sealed class StageLightDancefloorBoundsData
    {
        /// <summary>
        /// One float array per axis; the code fixes no length for these arrays.
        /// </summary>
        public float[] x;
        public float[] y;
        public float[] z;
    }

    [Serializable]
    public sealed class StageLightSceneGroupData
    {
        public string id;
        public List<string> children;
    }

    [Serializable]
    public sealed class StageLightSceneObjectData
    {
        public string id;
        public string type;
        public string key;
        public string materialName;
        public int beamCount;
        public int shape;
        public StageLightVector3Data position;
        public StageLightQuaternionData rotation;
        public StageLightVector3Data scale;
    }

    [Serializable]
    public sealed class StageLightComponentData
    {
        public string id;
        public int type;
        public string name;
        public List<StageLightGroupData> groups;
        public StageLightVector3Data position;
        public StageLightQuaternionData rotation;
        public StageLightVector3Data scale;
        public string key;
        public string materialName;
        public List<StageLightShaderTargetData> targets;
    }

    [Serializable]
    public sealed class StageLightShaderTargetData
    {
        public string name;
        public StageLightVector3Data position;
        public StageLightQuaternionData rotation;
        public StageLightVector3Data scale;
    }

    [Serializable]
    public sealed class StageLightGroupData
    {
        public string id;
        public List<StageLightData> lights;
    }

    [Serializable]
    public sealed class StageLightData
    {
        public string id;
        public int beamCount;
        public int shape;
        public StageLightVector3Data position;
        public StageLightQuaternionData rotation;
        public StageLightVector3Data scale;
        public string typeLight;
        public int stableKey;
    }

    [Serializable]
    public sealed class StageLightVector3Data
    {
        public float x;
        public float y;
        public float z;

        /// <summary>
        /// Declaring the float3 constructor removes the implicit parameterless one, so this keeps
        /// new StageLightVector3Data() available.
        /// </summary>
        public StageLightVector3Data()
        {
        }

        /// <summary>
        /// Copies the three components of a Unity.Mathematics float3 into plain fields that
        /// JsonUtility can serialize.
        /// </summary>
        public StageLightVector3Data(float3 value)
        {
            x = value.x;
            y = value.y;
            z = value.z;
        }
    }

    [Serializable]
    public sealed class StageLightQuaternionData
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public StageLightQuaternionData()
        {
        }

        /// <summary>
        /// A Unity.Mathematics quaternion keeps its components in a float4 named value; they are
        /// copied in x, y, z, w order.
        /// </summary>
        public StageLightQuaternionData(quaternion value)
        {
            x = value.value.x;
            y = value.value.y;
            z = value.value.z;
            w = value.value.w;
        }
    }

    [Serializable]
    internal sealed class StageLightLayoutVersionJson
    {
        public int version;
    }

    [Serializable]
    internal sealed class StageLightLegacyLayoutData
    {
        public int version;
        public List<StageLightLegacyLayerData> layers;
    }

    [Serializable]
    internal sealed class StageLightLegacyLayerData
    {
        public string id;
        public int type;
        public List<StageLightGroupData> groups;
    }
}
