/*
 * Keeps a process-wide map from a source hash to a prepared stage-light timeline, so code that
 * holds only the hash can fetch that timeline's cue array. Register and the lookup take the same
 * lock, and registering a second timeline under an existing hash replaces the first.
 */
using System.Collections.Generic;
using StagelightEntitySystemRefactor;
using Unity.Collections;

namespace Elrenex._App.Core._Shared.STAGE_LIGHT_SYSTEM.StagelightEntitySystemRefactor.Runtime.Timeline
{
    public static class StageLightPreparedTimelineRegistry
    {
        private static readonly object s_lock = new object();
        private static readonly Dictionary<int, StageLightPreparedTimeline> s_timelines = new();

        public static void Register(StageLightPreparedTimeline timeline)
        {
            // Hash 0 is refused here and in TryGetCueArray, so it never names an entry.
            if (timeline == null || timeline.SourceHash == 0)
            {
                return;
            }

            lock (s_lock)
            {
                s_timelines[timeline.SourceHash] = timeline;
            }
        }

        public static bool TryGetCueArray(int sourceHash, out NativeArray<StageLightCueElement> cues)
        {
            cues = default;
            if (sourceHash == 0)
            {
                return false;
            }

            lock (s_lock)
            {
                // A missing entry, an unallocated array or an empty array all count as not found.
                if (!s_timelines.TryGetValue(sourceHash, out var timeline) ||
                    !timeline.CueArray.IsCreated ||
                    timeline.CueArray.Length == 0)
                {
                    return false;
                }

                // The NativeArray struct shares the timeline's native buffer, and the lock covers
                // only this lookup, not later reads of the cues.
                cues = timeline.CueArray;
                return true;
            }
        }
    }
}
