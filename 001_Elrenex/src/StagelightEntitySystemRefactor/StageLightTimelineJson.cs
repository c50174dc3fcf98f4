/*
 * Data classes that mirror the downloaded timeline JSON, with public fields whose names follow the
 * JSON keys. A root object holds a version and a list of cues. Each cue carries timing, flags,
 * layer/group/light identifiers, optional appearance blocks and two target lists. Plain targets
 * repeat the cue's selector and appearance fields, while shader targets address a component and
 * key. Colors, and most kinds, are carried as strings, and no validation or defaulting happens in
 * these types.
 */
using System;
using System.Collections.Generic;

namespace StagelightEntitySystemRefactor
{
    /// <summary>
    /// Nothing here checks version or requires cues to be present, so cues can be null when absent.
    /// </summary>
    [Serializable]
    public sealed class StageLightTimelineJson
    {
        public int version;
        public List<StageLightTimelineCueJson> cues;
    }

    /// <summary>
    /// Motion, color and intensity each appear in plain, group and light variants as separate
    /// fields. These types do not decide which variant wins when several are set.
    /// </summary>
    [Serializable]
    public sealed class StageLightTimelineCueJson
    {
        public string id;
        public bool disabled;
        public bool loop;
        public int priority;
        public float startTime;
        public float duration;
        public float timeOffset;
        public string layerId;
        public string groupId;
        public string lightId;
        public StageLightTimelineMotionJson motion;
        public StageLightTimelineMotionJson groupMotion;
        public StageLightTimelineLightMotionJson lightMotion;
        public StageLightTimelinePatternJson pattern;
        public StageLightTimelineShapeJson shape;
        public StageLightTimelineColorJson groupColor;
        public StageLightTimelineIntensityJson groupIntensity;
        public StageLightTimelineColorJson color;
        public StageLightTimelineColorJson lightColor;
        public StageLightTimelineIntensityJson intensity;
        public StageLightTimelineIntensityJson lightIntensity;
        /// <summary>
        /// The nullable type lets "not given" be kept apart from an explicit false, which a plain
        /// bool would default to.
        /// </summary>
        public bool? usePatternLight;
        /// <summary>
        /// Targets and shaderTargets are independent lists, and either can be null or empty on a
        /// cue.
        /// </summary>
        public List<StageLightTimelineTargetJson> targets;
        public StageLightTimelineShaderJson shader;
        public List<StageLightTimelineShaderTargetJson> shaderTargets;
    }

    /// <summary>
    /// Combines the cue-level selector and appearance fields with shader-addressing fields
    /// (componentId, key, mode, speed), so one target entry can carry either kind of data.
    /// </summary>
    [Serializable]
    public sealed class StageLightTimelineTargetJson
    {
        public string layerId;
        public string groupId;
        public string lightId;
        public StageLightTimelineMotionJson motion;
        public StageLightTimelineMotionJson groupMotion;
        public StageLightTimelineLightMotionJson lightMotion;
        public StageLightTimelinePatternJson pattern;
        public StageLightTimelineShapeJson shape;
        public StageLightTimelineColorJson groupColor;
        public StageLightTimelineIntensityJson groupIntensity;
        public StageLightTimelineColorJson color;
        public StageLightTimelineColorJson lightColor;
        public StageLightTimelineIntensityJson intensity;
        public StageLightTimelineIntensityJson lightIntensity;
        public bool? usePatternLight;
        public string componentId;
        public string targetName;
        public string key;
        public int mode;
        public float speed;
        public string shaderColor;
        public string shaderIntensity;
        public float shaderIntensityValue;
        /// <summary>
        /// The flag is paired with shaderIntensityValue because a float defaults to 0, and 0 alone
        /// cannot show whether a value was supplied.
        /// </summary>
        public bool hasShaderIntensityValue;
        public StageLightTimelineShaderJson shader;
    }

    /// <summary>
    /// Carries the shader-addressing fields of a target without the motion and color blocks, plus
    /// an optional intensity block.
    /// </summary>
    [Serializable]
    public sealed class StageLightTimelineShaderTargetJson
    {
        public string layerId;
        public string componentId;
        public string key;
        public string targetName;
        public int mode;
        public float speed;
        public string shaderColor;
        public string shaderIntensity;
        public float shaderIntensityValue;
        public bool hasShaderIntensityValue;
        public StageLightTimelineShaderJson shader;
        public StageLightTimelineIntensityJson intensity;
    }

    [Serializable]
    public sealed class StageLightTimelineShaderJson
    {
        public string type;
        public float speed;
        public bool triggerOnEnter;
    }

    [Serializable]
    public sealed class StageLightTimelineMotionJson
    {
        /// <summary>
        /// The motion kind is a free string. Which of the vector and radius fields it uses is not
        /// fixed here.
        /// </summary>
        public string type;
        public StageLightTimelineVector3Json start;
        public StageLightTimelineVector3Json end;
        public StageLightTimelineVector3Json angleA;
        public StageLightTimelineVector3Json angleB;
        public float radius;
    }

    /// <summary>
    /// Holds the same four vectors as the motion block but has no type or radius.
    /// </summary>
    [Serializable]
    public sealed class StageLightTimelineLightMotionJson
    {
        public StageLightTimelineVector3Json start;
        public StageLightTimelineVector3Json end;
        public StageLightTimelineVector3Json angleA;
        public StageLightTimelineVector3Json angleB;
    }

    [Serializable]
    public sealed class StageLightTimelinePatternJson
    {
        public string type;
        public float angleA;
        public float angleB;
        public float angleC;
        public float spreadDeg;
        public float radius;
    }

    [Serializable]
    public sealed class StageLightTimelineShapeJson
    {
        public string type;
    }

    /// <summary>
    /// Colors, the palette entries included, are stored as strings, so parsing them into color
    /// values is left to whatever reads this data.
    /// </summary>
    [Serializable]
    public sealed class StageLightTimelineColorJson
    {
        public string type;
        public bool UsedRandomPerBeams;
        public string start;
        public string end;
        public string colorA;
        public string colorB;
        public List<string> palette;
        public uint randomSeed;
    }

    [Serializable]
    public sealed class StageLightTimelineIntensityJson
    {
        public string type;
        public float start;
        public float end;
        /// <summary>
        /// These flags play the same role as hasShaderIntensityValue: they mark whether start and
        /// end were given, since either could legitimately be 0.
        /// </summary>
        public bool hasStart;
        public bool hasEnd;
        public float min;
        public float max;
    }

    /// <summary>
    /// Because this is a class, an unset vector field in the types above is null rather than
    /// (0,0,0), so readers must check it before use.
    /// </summary>
    [Serializable]
    public sealed class StageLightTimelineVector3Json
    {
        public float x;
        public float y;
        public float z;
    }
}
