using System;

namespace StagelightEntitySystemRefactor
{
    /// <summary>One downloaded timeline file: its name without extension, file name, paths, size and last write time.</summary>
    public class StageLightDownloadedTimelineEntry
    {
        public string name;
        public string fileName;
        public string fullPath;
        public string relativePath;
        public long bytes;
        public DateTime lastWriteTimeUtc;
    }
}
