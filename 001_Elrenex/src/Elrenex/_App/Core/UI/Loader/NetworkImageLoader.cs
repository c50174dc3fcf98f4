using Elrenex.Core.JobManager;
using Cysharp.Threading.Tasks;
using System;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Rendering;
using UnityEngine.UI;

namespace Elrenex._App.Core.UI.Loader
{
/// <summary>
/// Optimized NetworkImageLoader with reduced memory allocations.
/// 
/// Key optimizations:
/// 1. Dynamic texture size - scales based on original image dimensions (max maxTextureDimension px)
/// 2. AsyncGPUReadback - avoids blocking main thread during GPU->CPU data transfer
/// 3. Size quantization - rounds sizes to multiples of 32 for better RenderTexture pool reuse
/// 
/// RenderTexture Pool: Uses Unity's built-in RenderTexture.GetTemporary() which maintains
/// an internal pool. RenderTextures with matching width/height/format/depth are automatically
/// reused from the pool when released via ReleaseTemporary().
/// </summary>
public class NetworkImageLoader : ImageLoader
{
    /// <summary>
    /// When true, loads run through one JobManager shared by every instance; when false, the
    /// download runs directly on this component.
    /// </summary>
    [SerializeField] private bool useJobManager = true;
    [SerializeField] private int maxTextureDimension = 1024;
    [Tooltip("Use AsyncGPUReadback to avoid blocking main thread. Requires Unity 2018.1+")]
    [SerializeField] private bool useAsyncGPUReadback = true;
    [Tooltip("Round texture dimensions for better RenderTexture pool reuse")]
    [SerializeField] private TextureSizeQuantization sizeQuantization = TextureSizeQuantization.MultipleOf32;

    [SerializeField] private string url;

    private string pendingUrl = null;
    private CancellationTokenSource _cancellationTokenSource;

    // Shared JobManager for all instances - created lazily on first use
    // All NetworkImageLoader instances share the same JobManager instead of
    // each image loader creating its own
    private static readonly System.Lazy<JobManager> SharedJobManager = new System.Lazy<JobManager>(() =>
    {
        // One lazily created JobManager for all instances, so the job pool is built on first use
        // rather than once per loader.
        return new Elrenex.Core.JobManager.JobManager(6, 3);
    });

    private Texture2D _texture;
    private Texture2D _resizedTexture;
    private Sprite _loaderSprite;

    public event Action OnImageLoaded;
    public event Action OnImageLoading;

    private bool _isLoading = false;
    private ImageAspectRatioHandler _cachedAspectHandler;

    /// <summary>
    /// Gets or sets whether to use JobManager for loading images
    /// </summary>
    public bool UseJobManager
    {
        get => useJobManager;
        set => useJobManager = value;
    }

    /// <summary>
    /// Gets or sets the maximum texture dimension (default: 1024px)
    /// </summary>
    public int MaxTextureDimension
    {
        get => maxTextureDimension;
        set => maxTextureDimension = Mathf.Max(1, value);
    }

    /// <summary>
    /// Checks if an image is currently being loaded
    /// </summary>
    public bool IsLoading => _isLoading;

    protected override void Awake()
    {
        base.Awake();
        _cachedAspectHandler = GetComponent<ImageAspectRatioHandler>();
    }

    public string Url
    {
        get => url;
        set
        {
            // Also reload when the value is unchanged but no image exists yet (e.g. reused from pool)
            if (url != value || (_resizedTexture == null && !_isLoading))
            {
                url = value;
                // An empty URL clears the image and drops any deferred URL instead of starting a
                // load.
                if (string.IsNullOrEmpty(url))
                {
                    ClearImage();
                    pendingUrl = null;
                    return;
                }
                // Inactive objects cannot run the async load, so the URL is parked in pendingUrl
                // and OnEnable loads it later.
                if (gameObject.activeInHierarchy)
                {
                    LoadImage();
                }
                else
                {
                    pendingUrl = url;
                    Debug.LogWarning($"GameObject '{gameObject.name}' is inactive. URL will be processed when active.");
                }
            }
        }
    }

    private void OnEnable()
    {
        if (!string.IsNullOrEmpty(pendingUrl))
        {
            LoadImage();
            pendingUrl = null;
        }
        else if (!string.IsNullOrEmpty(url) && _resizedTexture == null && !_isLoading)
        {
            // Was on but never loaded (assigned url then set inactive) – load when visible
            LoadImage();
        }
    }

    /// <summary>
    /// Public method to manually load the image
    /// </summary>
    public void LoadImage()
    {
        LoadImageInternal().Forget();
    }

    private async UniTaskVoid LoadImageInternal()
    {
        // Cancel any existing loading operation
        CancelLoading();

        // Each load gets a fresh token source, so CancelLoading only stops the request that is
        // currently in flight.
        _cancellationTokenSource = new CancellationTokenSource();
        var ownCts = _cancellationTokenSource;
        var cancellationToken = _cancellationTokenSource.Token;

        try
        {
            _isLoading = true;
            if (useJobManager)
            {
                // Use the shared JobManager so all image loaders reuse the same job pool
                var jobManager = SharedJobManager.Value;
                // A weak reference keeps the queued job from holding the loader alive; a destroyed
                // loader makes the job finish without loading anything.
                var weakThis = new System.WeakReference<NetworkImageLoader>(this);
                // The job runs on this loader's token rather than the job's own token, so
                // CancelLoading also stops work already inside the job.
                var capturedToken = cancellationToken; // Capture for closure
                var job = jobManager.CreateJob(
                    async (progress, token) =>
                    {
                        // Check WeakReference first to avoid accessing Unity operators if destroyed
                        if (weakThis.TryGetTarget(out var loader) && loader != null && !loader.Equals(null))
                        {
                            // Use captured token to allow proper cancellation
                            await loader.LoadImageAsync(capturedToken);
                        }
                        return "Job Completed!";
                    },
                    name: "NetworkImageLoader",
                    resourceKey: null,
                    maxAttempts: 0,
                    timeout: null
                );
                jobManager.EnqueueJob(job);
                // The wait stops on cancel even if the job is still running; the job then sees the
                // same cancelled token.
                while (!job.IsCompleted && !cancellationToken.IsCancellationRequested)
                {
                    await UniTask.Yield(cancellationToken);
                }
            }
            else
            {
                await LoadImageAsync(cancellationToken);
            }
        }
        catch (OperationCanceledException)
        {
            // Silent cancellation - don't show error
        }
        catch (Exception e)
        {
            // Errors that come after a cancel are not logged, so a superseded load never shows the
            // error state.
            if (!cancellationToken.IsCancellationRequested)
            {
                Debug.LogError($"[NetworkImageLoader] Error: {e.Message}");
                ShowError();
            }
        }
        finally
        {
            // This runs even after cancellation; only the load that still owns the current token
            // source clears the flag.
            if (ReferenceEquals(_cancellationTokenSource, ownCts))
            {
                _isLoading = false;
            }
        }
    }

    private void CancelLoading()
    {
        if (_cancellationTokenSource != null)
        {
            _cancellationTokenSource.Cancel();
            _cancellationTokenSource.Dispose();
            _cancellationTokenSource = null;
        }
        // The flag is cleared here as well, because the cancelled task's finally block may run
        // later.
        _isLoading = false;
    }

    /// <summary>
    /// Order matters: download, check the result, free the old textures, extract, resize, re-check
    /// the URL, then apply. The old image stays on screen until a successful download replaces it.
    /// </summary>
    private async Task LoadImageAsync(CancellationToken cancellationToken = default)
    {
        OnImageLoading?.Invoke();
        ShowLoading();

        if (!ValidateUrl())
        {
            return;
        }

        cancellationToken.ThrowIfCancellationRequested();

        // Capture URL at session start to prevent race conditions
        var requestedUrl = url;

        using (var webRequest = UnityWebRequestTexture.GetTexture(url))
        {
            // Download using Task-based async pattern to avoid blocking
            var downloadSuccess = await DownloadImageAsync(webRequest, cancellationToken);
            if (!downloadSuccess)
            {
                return;
            }

            // Validate result with thread-safety check
            if (!ValidateDownloadResult(webRequest, requestedUrl, cancellationToken))
            {
                return;
            }

            // Cleanup previous textures before creating new ones
            CleanupPreviousTextures();

            // Extract texture from download handler
            if (!ExtractAndValidateTexture(webRequest))
            {
                return;
            }

            // Always resize texture to ensure consistent texture source
            try
            {
                cancellationToken.ThrowIfCancellationRequested();

                // Optimized: Use dynamic texture size based on original image dimensions
                if (!await ResizeTextureAsync(cancellationToken))
                {
                    return;
                }

                // Cancel early if a newer request arrived
                cancellationToken.ThrowIfCancellationRequested();

                // Double-check URL hasn't changed after resize (race condition protection)
                if (!string.Equals(url, requestedUrl, StringComparison.Ordinal))
                {
                    // URL changed during resize, cleanup and exit
                    CleanupResizedTexture();
                    return;
                }

                // Final safety check before applying texture
                ApplyTextureToUI();
            }
            finally
            {
                // The full-size download is always freed; only the resized copy is kept for the
                // UI.
                DestroyOriginalTexture();
            }
        }
    }

    private bool ValidateUrl()
    {
        if (string.IsNullOrEmpty(url))
        {
            Debug.LogError("[NetworkImageLoader] URL is null or empty.");
            ShowError();
            return false;
        }
        return true;
    }

    private async Task<bool> DownloadImageAsync(UnityWebRequest webRequest, CancellationToken cancellationToken)
    {
        var asyncOp = webRequest.SendWebRequest();

        // Poll instead of blocking with while(!isDone)
        while (!asyncOp.isDone)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                break;
            }
            await UniTask.Yield(); // Integrate with Task-based flow
        }

        return true;
    }

    private bool ValidateDownloadResult(UnityWebRequest webRequest, string requestedUrl, CancellationToken cancellationToken)
    {
        // Check cancellation first
        if (cancellationToken.IsCancellationRequested)
        {
            cancellationToken.ThrowIfCancellationRequested();
            return false;
        }

        // Thread-safety checks
        if (this == null) return false;
        // A newer URL makes this response stale, so it is dropped without showing an error.
        if (requestedUrl != url)
        {
            Debug.LogWarning($"[NetworkImageLoader] Request for '{requestedUrl}' was outdated.");
            return false;
        }

        if (webRequest.result != UnityWebRequest.Result.Success)
        {
            Debug.LogWarning($"[NetworkImageLoader] Error loading image: {webRequest.error}");
            ShowError();
            return false;
        }

        return true;
    }

    private bool ExtractAndValidateTexture(UnityWebRequest webRequest)
    {
        _texture = DownloadHandlerTexture.GetContent(webRequest);
        if (_texture == null)
        {
            Debug.LogError($"[NetworkImageLoader] Failed to get texture from URL '{url}'");
            ShowError();
            return false;
        }

        // Validate texture dimensions
        if (_texture.width <= 0 || _texture.height <= 0)
        {
            Debug.LogError($"[NetworkImageLoader] Invalid texture dimensions: {_texture.width}x{_texture.height}");
            // The extracted texture is destroyed here because the caller returns early and would
            // never destroy it.
            Destroy(_texture);
            _texture = null;
            ShowError();
            return false;
        }

        return true;
    }

    private async Task<bool> ResizeTextureAsync(CancellationToken cancellationToken)
    {
        var sessionUrl = url; // Capture for race condition check

        // OPTIMIZATION: Dynamic texture size based on original image dimensions
        // Scale so the longest side is at most maxTextureDimension
        var (width, height) = CalculateTargetSize(_texture.width, _texture.height);

        RenderTexture rt = null;
        try
        {
            // Use Unity's RenderTexture pool - GetTemporary automatically reuses from pool
            // if a matching RenderTexture (same width, height, format, depth) is available
            rt = RenderTexture.GetTemporary(width, height, 0, RenderTextureFormat.ARGB32);
            if (rt == null)
            {
                Debug.LogError($"[NetworkImageLoader] Failed to allocate RenderTexture ({width}x{height})");
                CleanupOnError();
                return false;
            }

            rt.filterMode = FilterMode.Bilinear;
            // Blit into the smaller target is what scales the image down, using bilinear
            // filtering.
            Graphics.Blit(_texture, rt);

            // OPTIMIZATION: Separate texture creation from pixel reading for async GPU readback
            _resizedTexture = new Texture2D(width, height, TextureFormat.RGBA32, false);
            _resizedTexture.filterMode = FilterMode.Bilinear;

            // OPTIMIZATION: Use AsyncGPUReadback to avoid blocking main thread
            if (!await ReadPixelsAsync(rt, width, height, cancellationToken))
            {
                return false;
            }
        }
        catch (OperationCanceledException)
        {
            CleanupResizedTexture();
            throw;
        }
        catch (Exception e)
        {
            Debug.LogError($"[NetworkImageLoader] Error processing texture: {e.Message}");
            CleanupOnError();
            return false;
        }
        finally
        {
            // Always reset RenderTexture state, even on exception/early return
            RenderTexture.active = null;
            // GetTemporary/ReleaseTemporary: RenderTextures are stored in per-dimension pools
            // When GetTemporary(width, height, depth, format) is called, Unity looks for a matching
            // pooled RenderTexture with the same width/height/format/depth and reuses it
            // This is the Unity-recommended pattern and efficiently reuses RenderTexture objects
            if (rt != null) RenderTexture.ReleaseTemporary(rt);
        }

        // Final safety check after async operation
        if (!string.Equals(url, sessionUrl, StringComparison.Ordinal))
        {
            CleanupResizedTexture();
            return false;
        }

        return true;
    }

    /// <summary>
    /// Calculates target texture size based on original dimensions and quantization settings.
    /// </summary>
    private (int width, int height) CalculateTargetSize(int originalWidth, int originalHeight)
    {
        int width, height;

        // If image is smaller than max dimension, use original size
        if (originalWidth <= maxTextureDimension && originalHeight <= maxTextureDimension)
        {
            width = originalWidth;
            height = originalHeight;
        }
        else
        {
            // Scale proportionally to fit within max dimension
            float ratio = (float)originalWidth / originalHeight;

            // Ties go to the portrait branch, so a 2000x2000 square becomes 1024x1024.
            if (originalWidth > originalHeight)
            {
                // Landscape: limit width
                width = maxTextureDimension;
                // Clamped to 1 so extreme aspect ratios never produce a zero-sized texture.
                height = Mathf.Max(1, Mathf.RoundToInt(maxTextureDimension / ratio));
            }
            else
            {
                // Portrait or square: limit height
                height = maxTextureDimension;
                width = Mathf.Max(1, Mathf.RoundToInt(maxTextureDimension * ratio));
            }
        }

        // Apply quantization for better RenderTexture pool hit rate
        width = QuantizeSize(width);
        height = QuantizeSize(height);

        // Ensure still within limits after quantization
        width = Mathf.Min(width, QuantizeSize(maxTextureDimension));
        height = Mathf.Min(height, QuantizeSize(maxTextureDimension));

        return (width, height);
    }

    /// <summary>
    /// Quantizes size to reduce number of distinct RenderTexture variants.
    /// Fewer unique sizes = better pool reuse.
    /// </summary>
    private int QuantizeSize(int size)
    {
        // Only quantize if size is meaningful
        if (size < 32 && sizeQuantization != TextureSizeQuantization.None)
        {
            return size;
        }

        switch (sizeQuantization)
        {
            case TextureSizeQuantization.MultipleOf32:
                // Integer round-up to the next multiple: 683 becomes 704, and 704 stays 704.
                return ((size + 31) / 32) * 32;
            case TextureSizeQuantization.MultipleOf64:
                return ((size + 63) / 64) * 64;
            case TextureSizeQuantization.PowerOfTwo:
                // Power-of-two mode can nearly double a side, for example 520 becomes 1024.
                return Mathf.NextPowerOfTwo(size);
            case TextureSizeQuantization.None:
            default:
                return size;
        }
    }

    /// <summary>
    /// Reads pixels from RenderTexture using either AsyncGPUReadback (non-blocking) or sync ReadPixels.
    /// </summary>
    private async Task<bool> ReadPixelsAsync(RenderTexture rt, int width, int height, CancellationToken cancellationToken)
    {
        // Falls back to the blocking ReadPixels path when the setting is off or the platform
        // cannot do async readback.
        if (useAsyncGPUReadback && SystemInfo.supportsAsyncGPUReadback)
        {
            return await ReadPixelsAsyncGPU(rt, cancellationToken);
        }
        else
        {
            ReadPixelsSync(rt, width, height);
            return true;
        }
    }

    private async Task<bool> ReadPixelsAsyncGPU(RenderTexture rt, CancellationToken cancellationToken)
    {
        bool readbackCompleted = false;
        bool readbackSuccess = false;

        // Capture target texture to validate in callback
        var targetTexture = _resizedTexture;

        // Request async readback - callback runs when GPU is done
        AsyncGPUReadback.Request(rt, 0, TextureFormat.RGBA32, request =>
        {
            if (!request.hasError && this != null && targetTexture != null && _resizedTexture == targetTexture)
            {
                // Apply data to our pre-created texture
                targetTexture.LoadRawTextureData(request.GetData<byte>());
                // Making the texture no longer readable frees its CPU copy; the pixels cannot be
                // read back afterwards.
                targetTexture.Apply(false, true); // updateMipmaps=false, makeNoLongerReadable=true
                readbackSuccess = true;
            }
            // Completion is set even on error or skip so the poll loop below always ends.
            readbackCompleted = true;
        });

        // Wait for readback to complete (non-blocking poll)
        while (!readbackCompleted)
        {
            // A cancel stops the wait but not the GPU request; its callback then sees a changed or
            // destroyed texture and skips writing.
            cancellationToken.ThrowIfCancellationRequested();
            await UniTask.Yield();
        }

        if (!readbackSuccess)
        {
            Debug.LogError($"[NetworkImageLoader] AsyncGPUReadback failed for URL '{url}'");
            CleanupOnError();
            return false;
        }

        return true;
    }

    private void ReadPixelsSync(RenderTexture rt, int width, int height)
    {
        RenderTexture.active = rt;
        _resizedTexture.ReadPixels(new Rect(0, 0, width, height), 0, 0);
        _resizedTexture.Apply(false, true); // Skip mipmaps, make readable=false to save memory
        RenderTexture.active = null;
    }

    private void ApplyTextureToUI()
    {
        // Additional safety check for concurrent destruction
        if (imageComponent != null)
        {
            // The sprite wraps the resized texture, so CleanupPreviousTextures clears the UI
            // before destroying both.
            _loaderSprite = Sprite.Create(_resizedTexture, new Rect(0, 0, _resizedTexture.width, _resizedTexture.height), new Vector2(0.5f, 0.5f));
            imageComponent.sprite = _loaderSprite;
        }
        else if (rawImageComponent != null)
        {
            rawImageComponent.texture = _resizedTexture;
        }

        // Update aspect ratio using cached component
        _cachedAspectHandler?.UpdateAspectRatio();

        OnImageLoaded?.Invoke();
    }

    private void DestroyOriginalTexture()
    {
        if (_texture != null)
        {
            Destroy(_texture);
            _texture = null;
        }
    }

    private void CleanupResizedTexture()
    {
        if (_resizedTexture != null)
        {
            Destroy(_resizedTexture);
            _resizedTexture = null;
        }
    }

    private void CleanupOnError()
    {
        CleanupResizedTexture();
        ShowError();
    }

    private void CleanupPreviousTextures()
    {
        if (_resizedTexture != null)
        {
            // Clear UI references BEFORE destroying textures/sprites
            if (imageComponent != null && imageComponent.sprite == _loaderSprite)
            {
                imageComponent.sprite = null;
            }
            if (rawImageComponent != null && rawImageComponent.texture == _resizedTexture)
            {
                rawImageComponent.texture = null;
            }

            Destroy(_resizedTexture);
            _resizedTexture = null;
        }
        if (_loaderSprite != null)
        {
            // Sprite already cleared from UI above
            Destroy(_loaderSprite);
            _loaderSprite = null;
        }

        if (_texture != null)
        {
            // _texture is the source and is never assigned to the UI
            Destroy(_texture);
            _texture = null;
        }
    }

    private void ClearImage()
    {
        if (imageComponent != null)
        {
            imageComponent.sprite = null;
        }
        if (rawImageComponent != null)
        {
            rawImageComponent.texture = null;
        }
        if (_texture != null)
        {
            Destroy(_texture);
            _texture = null;
        }
        if (_resizedTexture != null)
        {
            Destroy(_resizedTexture);
            _resizedTexture = null;
        }
        if (_loaderSprite != null)
        {
            Destroy(_loaderSprite);
            _loaderSprite = null;
        }
    }

    private void OnDisable()
    {
        CancelLoading();
        // The image is kept when only this object is disabled under an active parent, so
        // re-enabling shows it again without a reload.
        if (transform.parent == null || !transform.parent.gameObject.activeInHierarchy)
        {
            ClearImage();
        }
    }

    private void OnDestroy()
    {
        CancelLoading();
        ClearImage();
        // Clear event handlers to prevent memory leaks from captured references
        ClearEventHandlers();
    }

    private void ClearEventHandlers()
    {
        OnImageLoaded = null;
        OnImageLoading = null;
    }

    public void UnsubscribeAllEvents()
    {
        ClearEventHandlers();
    }
}
}
