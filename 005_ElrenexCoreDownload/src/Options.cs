/*
 * Tuning settings for a segmented download. The defaults are 10 MiB per segment, at least one
 * segment, at most eight per server, 8 KiB buffers, resume enabled, MaxTryAgainOnFailover of 3 and
 * a 30-second timeout. SegmentCount and MaximumBytesPerSecond are null unless set.
 */
using System;
using System.Net.Http;

namespace Elrenex.Core.Download
{
    public class Options
    {
        public int? SegmentCount { get; set; }
        public long OptimalSegmentSize { get; set; } = 10 * 1024 * 1024;
        public int MinSegments { get; set; } = 1;
        public int MaxSegmentsPerServer { get; set; } = 8;
        public int BufferBlockSize { get; set; } = 8192;
        public long? MaximumBytesPerSecond { get; set; }
        public bool EnableResume { get; set; } = true;
        public int MaxTryAgainOnFailover { get; set; } = 3;
        public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(30);
        public Action<HttpRequestMessage> RequestConfiguration { get; set; }

        /// <summary>
        /// Copies all ten settings into a new instance; the RequestConfiguration delegate is shared
        /// by reference rather than duplicated.
        /// </summary>
        public Options Clone() => new Options
        {
            SegmentCount = SegmentCount,
            MaximumBytesPerSecond = MaximumBytesPerSecond,
            OptimalSegmentSize = OptimalSegmentSize,
            MinSegments = MinSegments,
            MaxSegmentsPerServer = MaxSegmentsPerServer,
            BufferBlockSize = BufferBlockSize,
            EnableResume = EnableResume,
            MaxTryAgainOnFailover = MaxTryAgainOnFailover,
            Timeout = Timeout,
            RequestConfiguration = RequestConfiguration
        };
    }
}
