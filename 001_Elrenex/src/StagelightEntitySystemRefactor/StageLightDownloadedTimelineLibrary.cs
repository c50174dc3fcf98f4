/*
 * Builds a newest-first list of the JSON timeline files stored under a downloads folder in Unity's
 * persistent data directory, and reads the first usable one. FindTimelineFiles scans the folder,
 * skips blank, missing or zero-length files, records each file's name, paths, modification time
 * and size, then sorts the list. TryReadLatestTimelineJson calls FindTimelineFiles and tries each
 * file in that order. Scan and read failures are logged as warnings instead of being thrown, so
 * callers only see an empty list or a false result.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace StagelightEntitySystemRefactor
{
    public static class StageLightDownloadedTimelineLibrary
    {
        private const string DownloadsFolderName = "Downloads";
        private const string PlayListsFolderName = "PlayLists";

        /// <summary>
        /// The result depends only on persistentDataPath, so each call returns the same folder on a
        /// given device.
        /// </summary>
        public static string GetPlayListsFolderPath()
        {
            return Path.Combine(UnityEngine.Application.persistentDataPath, DownloadsFolderName, PlayListsFolderName);
        }

        /// <summary>
        /// The list is filled in place. It is empty when the folder does not exist or the scan
        /// fails, and null throws before anything is touched.
        /// </summary>
        public static void FindTimelineFiles(List<StageLightDownloadedTimelineEntry> results, bool recursiveSearch = true)
        {
            if (results == null)
            {
                throw new ArgumentNullException(nameof(results));
            }

            // Clearing comes before the early returns, so stale entries from an earlier call never
            // survive a missing folder or a failed scan.
            results.Clear();

            string playListsPath = GetPlayListsFolderPath();
            if (!Directory.Exists(playListsPath))
            {
                return;
            }

            SearchOption searchOption = recursiveSearch ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
            string[] files;
            try
            {
                files = Directory.GetFiles(playListsPath, "*.json", searchOption);
            }
            catch (Exception exception)
            {
                UnityEngine.Debug.LogWarning("[StageLight/DownloadedTimeline] Failed to scan PlayLists. path=" + playListsPath + " error=" + exception.Message);
                return;
            }

            for (int i = 0; i < files.Length; i++)
            {
                string fullPath = files[i];
                if (string.IsNullOrWhiteSpace(fullPath))
                {
                    continue;
                }

                FileInfo fileInfo;
                try
                {
                    fileInfo = new FileInfo(fullPath);
                }
                catch
                {
                    continue;
                }

                // Empty files are dropped here, so every listed entry has at least one byte. A
                // file deleted between the scan and this check is dropped as well.
                if (!fileInfo.Exists || fileInfo.Length <= 0)
                {
                    continue;
                }

                string relativePath = MakeRelativePath(playListsPath, fileInfo.FullName);
                StageLightDownloadedTimelineEntry entry = new StageLightDownloadedTimelineEntry();
                entry.name = Path.GetFileNameWithoutExtension(fileInfo.Name);
                entry.fileName = fileInfo.Name;
                entry.fullPath = fileInfo.FullName;
                entry.relativePath = relativePath;
                entry.lastWriteTimeUtc = fileInfo.LastWriteTimeUtc;
                entry.bytes = fileInfo.Length;
                results.Add(entry);
            }

            // The order CompareTimelineEntries sets is what makes the read method pick the newest
            // file first.
            results.Sort(CompareTimelineEntries);
        }

        /// <summary>
        /// The out strings stay null when this returns false. fileCount counts every listed file,
        /// including ones that later turn out blank or unreadable.
        /// </summary>
        public static bool TryReadLatestTimelineJson(out string json, out string sourceId, out string fullPath, out int fileCount)
        {
            json = null;
            sourceId = null;
            fullPath = null;

            List<StageLightDownloadedTimelineEntry> entries = new List<StageLightDownloadedTimelineEntry>();
            FindTimelineFiles(entries);
            fileCount = entries.Count;

            for (int i = 0; i < entries.Count; i++)
            {
                StageLightDownloadedTimelineEntry entry = entries[i];
                try
                {
                    string text = File.ReadAllText(entry.fullPath);
                    if (string.IsNullOrWhiteSpace(text))
                    {
                        continue;
                    }

                    json = text;
                    // A file found at PlayLists/show/a.json gets the sourceId "show/a.json". The
                    // bare name is only a fallback for when the relative path is blank.
                    sourceId = string.IsNullOrWhiteSpace(entry.relativePath) ? entry.name : entry.relativePath;
                    fullPath = entry.fullPath;
                    return true;
                }
                catch (Exception exception)
                {
                    // A read failure moves on to the next-newest file, so one locked or corrupt
                    // file does not block older ones.
                    UnityEngine.Debug.LogWarning("[StageLight/DownloadedTimeline] Failed to read timeline. path=" + entry.fullPath + " error=" + exception.Message);
                }
            }

            return false;
        }

        /// <summary>
        /// Arguments are swapped in the time comparison to sort in descending order. Two files with
        /// equal times, "B.json" and "a.json", then fall back to a case-insensitive ascending order
        /// on their relative paths, which puts "a.json" first.
        /// </summary>
        private static int CompareTimelineEntries(StageLightDownloadedTimelineEntry a, StageLightDownloadedTimelineEntry b)
        {
            int compare = b.lastWriteTimeUtc.CompareTo(a.lastWriteTimeUtc);
            if (compare != 0)
            {
                return compare;
            }

            return string.Compare(a.relativePath, b.relativePath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns fullPath unchanged when either input is blank or the path does not start with
        /// the root.
        /// </summary>
        private static string MakeRelativePath(string root, string fullPath)
        {
            if (string.IsNullOrWhiteSpace(root) || string.IsNullOrWhiteSpace(fullPath))
            {
                return fullPath;
            }

            // The root's trailing separators are trimmed, so "…/PlayLists/" and "…/PlayLists" give
            // the same prefix. The leading separator left after Substring is then trimmed, which
            // turns "…/PlayLists/x/y.json" into "x/y.json".
            string normalizedRoot = Path.GetFullPath(root).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            string normalizedPath = Path.GetFullPath(fullPath);
            if (!normalizedPath.StartsWith(normalizedRoot, StringComparison.OrdinalIgnoreCase))
            {
                return fullPath;
            }

            return normalizedPath.Substring(normalizedRoot.Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        }
    }
}
