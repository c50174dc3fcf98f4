/*
 * Keeps one avatar instance under this object and changes its look in place. Awake clones the
 * default avatar, and LoadNewAvatar starts an AvatarObjectLoader whose completion hands the
 * downloaded avatar to AvatarMeshHelper.TransferMesh together with that instance, then destroys
 * the download. A spinning cube shows while a load is running and hides on success or failure.
 * From the second successful load on, the previous look's textures and meshes are destroyed before
 * the transfer. The URL of the last successful load is remembered, so a repeated request completes
 * at once without downloading.
 */
using System;
using Newtonsoft.Json;
using ReadyPlayerMe.Core;
using Elrenex.Core.Log;
using UnityEngine;
using DG.Tweening;
using UnityEngine.Rendering;

public class LoadRPMModel : MonoBehaviour
{
    [SerializeField] private GameObject _defaultAvatar;
    private GameObject _currentAvatar;
    [SerializeField] private string _avatarUrl;
    [SerializeField] private GameObject _loadingCube;
    private SkinnedMeshRenderer _skinnedMeshRenderer;
    private bool _isLoading;
    private AvatarObjectLoader _avatarLoader;
    public AvatarConfig _avatarConfig;
    [SerializeField] private Material toonMaterial;
    [SerializeField] private Shader newMaterialShader;
    
    [ContextMenu("Load new avatar via URL")]
    public void LoaNewAvatarViaURL()
    {
        LoadNewAvatar(_avatarUrl);
    }
    
    private void Awake()
    {
        // Passing false keeps the default avatar's local placement under this transform; this
        // clone is what every later load is transferred onto.
        _currentAvatar = Instantiate(_defaultAvatar, transform, false);
        _loadingCube.SetActive(false);
        // Only the first SkinnedMeshRenderer found is cached, so ShowLoading switches shadows on
        // that renderer alone.
        _skinnedMeshRenderer = _currentAvatar.GetComponentInChildren<SkinnedMeshRenderer>();
    }

    private bool _isFirstLoadDone = false;
    private string _currentAvatarUrl;

    public void LoadNewAvatar(string avatarUrl, Action onCompleted = null)
    {
        // The cache check runs before the URL checks, so even an empty or repeated URL can trigger
        // a cache clear.
        HandleCacheSizeAvatar();
        if (string.IsNullOrEmpty(avatarUrl))
        {
            Debug.LogError("Avatar URL is empty !!! ", gameObject);
            return;
        }
        // _currentAvatarUrl is set only on success, so a URL that failed or is still loading
        // passes this check and starts a new load.
        if (_currentAvatarUrl == avatarUrl)
        {
            Debug.Log($"Same avatar URL, skipping reload: {avatarUrl}");
            onCompleted?.Invoke();
            return;
        }
        
        // Dispose old loader before creating a new one
        if (_isLoading && _avatarLoader != null)
        {
            // _isLoading is driven by ShowLoading, so a loader still in flight is cancelled and
            // only the newest request proceeds.
            _avatarLoader.Cancel();
            _avatarLoader = null;
        }
        
        _avatarLoader = new AvatarObjectLoader(applyToonMaterial: true)
        {
            AvatarConfig = _avatarConfig
        };
        _avatarLoader.LoadAvatar(avatarUrl);
        _avatarLoader.OnCompleted += (sender, args) =>
        {
            _currentAvatarUrl = avatarUrl;
            OnModelLoaded(sender, args, onCompleted);
        };
        _avatarLoader.OnFailed += (sender, e) =>
        {
            OnLoadFailed(sender, e, avatarUrl);
            // The caller's callback runs on failure too, so it cannot tell success from failure.
            onCompleted?.Invoke();
        };
        
        ShowLoading(true);
    }

    private void HandleCacheSizeAvatar()
    {
        float cacheSizes = AvatarCache.GetCacheSizeInMb();
        // Clear cache if size exceeds 200MB
        if (cacheSizes >= 200f)
        {
            Debug.LogWarning($"Avatar cache size is too large, clearing cache... !!!");
            AvatarCache.Clear();
        }
    }

    private void OnLoadFailed(object sender, FailureEventArgs e, string avatarUrl)
    {
        Debug.LogWarning($"Load avatar failed !!! {avatarUrl}\n {JsonConvert.SerializeObject(e)}");
        ShowLoading(false);
    }

    private void OnModelLoaded(object sender, CompletionEventArgs args, Action onCompleted)
    {
        ShowLoading(false);
        var newAvatar = args.Avatar;

        if (_currentAvatar != null)
        {
            AvatarAnimationHelper.SetupAnimator(args.Metadata, args.Avatar);

            // The first load leaves the default avatar's assets alone; every later load frees the
            // textures and meshes of the previously loaded look.
            if(_isFirstLoadDone)
                FreeOldAvatarResources();
            
            AvatarMeshHelper.TransferMesh(newAvatar, _currentAvatar);
            
            var skinnedMeshRenderers = _currentAvatar.GetComponentsInChildren<SkinnedMeshRenderer>();
            foreach (var skinnedMeshRenderer in skinnedMeshRenderers)
            {
                // Renderer.materials returns per-renderer material instances, so setting their
                // shader leaves the shared material assets unchanged.
                Material [] materials = skinnedMeshRenderer.materials;
                foreach (var material in materials)
                {
                    material.shader = newMaterialShader;
                }
            }
        }
        else
        {
            Debug.LogError("Default model is null !");
        }
        
        // The downloaded object is destroyed after the transfer, and _currentAvatar is the object
        // that is kept.
        Destroy(newAvatar);

        onCompleted?.Invoke();
        
        // This flag is set after the callback, so code run from onCompleted during the first load
        // still sees it as false.
        _isFirstLoadDone = true;
    }
    
    private void FreeOldAvatarResources()
    {
        // Access all SkinnedMeshRenderer components inside _currentAvatar
        SkinnedMeshRenderer[] renderers = _currentAvatar.GetComponentsInChildren<SkinnedMeshRenderer>();
        foreach (var r in renderers)
        {
            if (r.sharedMaterials != null)
            {
                foreach (var mat in r.sharedMaterials)
                {
                    if (mat == null) continue;

                    // Destroy material textures (PBR: albedo, normal, metallic, etc.)
                    string[] texNames = new string[] { "baseColorTexture", "normalTexture", "metallicRoughnessTexture", "emissiveTexture", "transmissionTexture", "occlusionTexture" };
                    foreach (var texName in texNames)
                    {
                        if (mat.HasProperty(texName))
                        {
                            var tex = mat.GetTexture(texName);
                            if (tex != null)
                            {
                                Destroy(tex);
                            }
                        }
                    }
                }

                // Destroy mesh
                if (r.sharedMesh != null)
                {
                    Destroy(r.sharedMesh);
                }
            }
        }
    }

    [ContextMenu("StreamToCamera")]
    public void StreamToCamera()
    {
        var streamConverterTo2D = GetComponent<StreamModelToTexture>();
        // Needs a StreamModelToTexture on this same GameObject, and passes it the kept avatar
        // instance rather than a downloaded one.
        streamConverterTo2D.SetModelGameObject(_currentAvatar);
    }

    private void ShowLoading(bool isShow)
    {
        _isLoading = isShow;
        Transform cubeTransform = _loadingCube.transform;
        _loadingCube.SetActive(isShow);
        _skinnedMeshRenderer.shadowCastingMode = isShow ? ShadowCastingMode.Off : ShadowCastingMode.On;
        // DOComplete finishes any running spin first so tweens do not stack; when showing, a new
        // spin of 10 loops of 0.8 s each, about 8 s in all, is started.
        cubeTransform.DOComplete();
        if (isShow)
            cubeTransform.DOLocalRotate(new Vector3(0, 360, 0), 0.8f, RotateMode.FastBeyond360)
                .SetLoops(10);
    }
    
    private void OnDestroy()
    {
        if (_avatarLoader != null)
        {
            _avatarLoader.Cancel();
        }
    }
}
