// Stand-in for Ready Player Me's AvatarObjectLoader: a valid .glb URL completes on the next frame with a plain avatar object (an Animator and one skinned "Renderer_Avatar" child); any other URL fails.
using System;
using UnityEngine;

namespace ReadyPlayerMe.Core
{
    public class AvatarObjectLoader
    {
        private bool _cancelled;

        public AvatarObjectLoader(bool applyToonMaterial = false)
        {
            ApplyToonMaterial = applyToonMaterial;
        }

        public bool ApplyToonMaterial { get; }
        public AvatarConfig AvatarConfig { get; set; }

        public event EventHandler<CompletionEventArgs> OnCompleted;
        public event EventHandler<FailureEventArgs> OnFailed;

        public void LoadAvatar(string url) => LoadAvatarAsync(url);

        public void LoadAvatarAsync(string url)
        {
            _cancelled = false;
            // Like the package, the result arrives later, on the main thread (the next frame), so handlers added right
            // after the call still hear it.
            UnitySynchronizationContext.Instance.Post(_ => Finish(url), null);
        }

        public void Cancel() => _cancelled = true;

        private void Finish(string url)
        {
            if (_cancelled) return;
            if (!Uri.TryCreate(url, UriKind.Absolute, out var uri) || !uri.AbsolutePath.EndsWith(".glb", StringComparison.OrdinalIgnoreCase))
            {
                OnFailed?.Invoke(this, new FailureEventArgs { Type = FailureType.UrlProcessError, Url = url, Message = $"Invalid avatar URL: {url}" });
                return;
            }

            var id = System.IO.Path.GetFileNameWithoutExtension(uri.AbsolutePath);
            var avatar = new GameObject(id);
            avatar.AddComponent<Animator>();
            var data = avatar.AddComponent<AvatarData>();
            data.AvatarId = id;
            var renderer = new GameObject("Renderer_Avatar");
            renderer.transform.SetParent(avatar.transform, false);
            renderer.AddComponent<SkinnedMeshRenderer>().sharedMesh = new Mesh { name = id };
            OnCompleted?.Invoke(this, new CompletionEventArgs { Avatar = avatar, Url = url, Metadata = data.AvatarMetadata });
        }
    }
}
