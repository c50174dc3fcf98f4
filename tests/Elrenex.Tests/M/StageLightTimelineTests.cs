/*
 * Checks that StageLightTimelineCache parses a timeline once and registers its cues under a source
 * hash. It also checks that the prepared cues survive a StageLightTimelineBinaryModel round trip.
 * Text that has no cues or is not JSON is refused.
 */
using System;
using System.Collections.Generic;
using Elrenex._App.Core._Shared.STAGE_LIGHT_SYSTEM.StagelightEntitySystemRefactor.Runtime.Timeline;
using StagelightEntitySystemRefactor;
using Xunit;

namespace Elrenex.Tests.M
{
    public sealed class StageLightTimelineTests
    {
        // J102: a venue timeline is prepared once (cues in priority order, registered for the ECS
        // systems) and survives the binary model; text that is not a timeline is refused.
        [Fact]
        public void TimelineIsPreparedRegisteredAndRoundTripsThroughTheBinaryModel()
        {
            // Cue b comes before cue a in the text, and the random note makes the text new to the
            // cache on every run.
            var json = "{\"cues\":[" +
                       "{\"id\":\"b\",\"priority\":2,\"startTime\":4.0,\"duration\":2.0,\"groupId\":\"g2\",\"targets\":[{\"groupId\":\"g2\"}]}," +
                       "{\"id\":\"a\",\"priority\":1,\"startTime\":1.5,\"duration\":1.0,\"groupId\":\"g1\",\"targets\":[{\"groupId\":\"g1\"}]}]," +
                       "\"note\":\"" + Guid.NewGuid() + "\"}";

            Assert.True(StageLightTimelineCache.TryPrepareFromJson(json, out var prepared));
            Assert.Equal(2, prepared.Cues.Count);
            // Cue a (priority 1, start 1.5) now precedes b (priority 2, start 4.0).
            Assert.Equal(new[] { 1.5f, 4.0f }, new[] { prepared.Cues[0].startTimeSec, prepared.Cues[1].startTimeSec });
            // The registry looks cues up by the prepared SourceHash.
            Assert.True(StageLightPreparedTimelineRegistry.TryGetCueArray(prepared.SourceHash, out var registered));
            Assert.Equal(2, registered.Length);

            // The same text is served from memory, not parsed again.
            Assert.True(StageLightTimelineCache.TryPrepareFromJson(json, out var again));
            // The second call returns the very same prepared instance.
            Assert.Same(prepared, again);

            var bytes = StageLightTimelineBinaryModel.Serialize(prepared.Cues, prepared.ShaderCues, prepared.SourceHash);
            var cues = new List<StageLightCueElement>();
            var shaderCues = new List<StageLightShaderCueElement>();
            // Loading restores the cues and the source hash that Serialize wrote.
            Assert.True(StageLightTimelineBinaryModel.TryLoad(bytes, cues, shaderCues, out var loadedHash));
            Assert.Equal(prepared.SourceHash, loadedHash);
            Assert.Equal(prepared.Cues[1].durationSec, cues[1].durationSec);
            // A ten-byte buffer is not a valid binary timeline and is refused.
            Assert.False(StageLightTimelineBinaryModel.TryLoad(new byte[10], cues, shaderCues, out _));

            // A timeline with an empty cue list is refused, just like text that is not JSON.
            Assert.False(StageLightTimelineCache.TryPrepareFromJson("{\"cues\":[]}", out _));
            Assert.False(StageLightTimelineCache.TryPrepareFromJson("not json", out _));
        }
    }
}
