/*
 * Serializable shapes for a resource lookup result: a success flag and file data holding ids, a
 * version, a storage key, a URL and file metadata such as name, size and MIME type. The outer type
 * is a MonoBehaviour and must sit on a GameObject. fileSize is an int, which caps it near 2 GiB.
 */
using UnityEngine;

namespace Elrenex.Core.Download
{
    [System.Serializable]
    public class ResourceDataDetail : MonoBehaviour
    {
        public bool success;
        public FileData data;
    }

    [System.Serializable]
    public class FileMetadata
    {
        public string fileName;
        public int fileSize;
        public string mimeType;
        public string originalName;
        public string storageMetadataId;
    }

    [System.Serializable]
    public class FileData
    {
        public string id;
        public string key;
        public int version;
        public string storageKey;
        public FileMetadata metadata;
        public string url;
    }
}
