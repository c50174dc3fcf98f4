// Stand-in for Ready Player Me's FailureType.
namespace ReadyPlayerMe.Core
{
    public enum FailureType { None, UrlProcessError, ModelDownloadError, ModelImportError, AvatarProcessError }
}
