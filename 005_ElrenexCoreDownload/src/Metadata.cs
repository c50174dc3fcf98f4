/*
 * Holds a download's total size, an optional segment count and a set of segment indices, which
 * starts empty and ignores duplicate entries.
 */
using System.Collections.Generic;
namespace Elrenex.Core.Download
{
    public class Metadata
    {
        public long TotalSize { get; set; }
        public HashSet<int> CompletedSegments { get; set; } = new HashSet<int>();
        public int? SegmentCount { get; set; }

        public Metadata(long totalSize, int? segmentCount)
        {
            TotalSize = totalSize;
            SegmentCount = segmentCount;
        }
    }
}
