using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Elrenex.Shared.Datas
{
    /// <summary>
    /// The stage-light layout and timeline of an environment. Each may come as a JSON string or as
    /// an embedded JSON object; the source names where it came from (a URL or a file).
    /// </summary>
    [Serializable]
    public class StageLightSystemRuntimeData
    {
        public JToken layout;
        public string layoutSource;
        public JToken timeline;
        public string timelineSource;

        public static bool HasAnyData(StageLightSystemRuntimeData data)
        {
            return data != null && (data.TryGetLayoutJson(out _, out _) || data.TryGetTimelineJson(out _, out _));
        }

        public bool TryGetLayoutJson(out string json, out string source)
        {
            json = ToJson(layout);
            source = layoutSource;
            return json != null;
        }

        public bool TryGetTimelineJson(out string json, out string source)
        {
            json = ToJson(timeline);
            source = timelineSource;
            return json != null;
        }

        public void SetLayoutJsonPayload(string json, string source)
        {
            layout = json;
            layoutSource = source;
        }

        /// <summary>
        /// Takes from the other data what this one lacks.
        /// </summary>
        public void Merge(StageLightSystemRuntimeData other)
        {
            if (other == null)
                return;

            if (!TryGetLayoutJson(out _, out _) && other.TryGetLayoutJson(out var layoutJson, out var otherLayoutSource))
                SetLayoutJsonPayload(layoutJson, otherLayoutSource);

            if (!TryGetTimelineJson(out _, out _) && other.TryGetTimelineJson(out var timelineJson, out var otherTimelineSource))
            {
                timeline = timelineJson;
                timelineSource = otherTimelineSource;
            }
        }

        /// <summary>
        /// A copy whose layout and timeline are plain JSON strings; a missing source takes the
        /// given default.
        /// </summary>
        public StageLightSystemRuntimeData CreateResolvedCopy(string defaultSource)
        {
            var copy = new StageLightSystemRuntimeData
            {
                layoutSource = string.IsNullOrWhiteSpace(layoutSource) ? defaultSource : layoutSource,
                timelineSource = string.IsNullOrWhiteSpace(timelineSource) ? defaultSource : timelineSource
            };

            if (TryGetLayoutJson(out var layoutJson, out _))
                copy.layout = layoutJson;
            if (TryGetTimelineJson(out var timelineJson, out _))
                copy.timeline = timelineJson;
            return copy;
        }

        private static string ToJson(JToken token)
        {
            if (token == null || token.Type == JTokenType.Null)
                return null;

            var json = token.Type == JTokenType.String ? token.Value<string>() : token.ToString(Formatting.None);
            return string.IsNullOrWhiteSpace(json) ? null : json;
        }
    }
}
