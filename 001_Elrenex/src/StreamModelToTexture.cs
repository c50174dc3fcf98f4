/*
 * Renders a given model into a RenderTexture through its own camera, which stays off until a model
 * arrives. Setting a model turns the camera on and replaces the 291x364 texture. It then points
 * the arm against the model's forward, and one frame later pulls the arm back to fit the model's
 * combined renderer bounds. SetAndGetCameraRenderTexture instead makes a separate 258x594 texture
 * that the caller keeps.
 */
using Elrenex.Core.Log;
using System.Collections;
using UnityEngine;

public class StreamModelToTexture : MonoBehaviour
{
    [SerializeField] private Camera _minnorCamera;
    [SerializeField] private Transform _cameraArm;

    [Header("Init int runtime")] [SerializeField]
    private RenderTexture _renderTexture;

    [SerializeField] private Transform _modelTransform;

    private void Awake()
    {
        _minnorCamera.enabled = false;
    }

    public void SetModelGameObject(GameObject goModel)
    {
        if (goModel != null)
        {
            _minnorCamera.enabled = true;
            _modelTransform = goModel.transform;
            SetCameraRenderTexture();
            SetupCameraArm(goModel);
        }
    }

    private void SetupCameraArm(GameObject goModel)
    {
        // The arm later sits at model position minus arm.forward times the distance, which is in
        // front of the model, facing its front.
        _cameraArm.forward = -goModel.transform.forward;
        LogHelper.Log($"[avatar] SetModelGameObject {goModel.name}, pos = {-goModel.transform.forward}");
        Transform modelTransform = goModel.transform;
        LogHelper.Log($"[avatar] Model position: {modelTransform.position}");
        var animator = goModel.GetComponent<Animator>();
        bool isAnimatorEnabled = (animator != null) && animator.enabled;
        if (isAnimatorEnabled) animator.enabled = false;
        // The coroutine waits one frame before measuring, so positioning happens on the next
        // frame.
        StartCoroutine(RecalculateBoundsAfterFrame(goModel, modelTransform)); 
        if (isAnimatorEnabled) animator.enabled = true;
    }

    private IEnumerator RecalculateBoundsAfterFrame(GameObject goModel, Transform modelTransform)
    {
        yield return null; // Chờ 1 frame
        // Starting from a zero-size box at the pivot keeps the pivot inside the bounds. With no
        // renderers the size stays zero, and so does the distance.
        Bounds combinedBounds = new(modelTransform.position, Vector3.zero);
        foreach (Renderer r in goModel.GetComponentsInChildren<Renderer>())
        {
            combinedBounds.Encapsulate(r.bounds);
            LogHelper.Log($"[avatar] Renderer: {r.name}, bounds: {r.bounds}");
        }
        
        float modelSize = combinedBounds.size.magnitude;
        LogHelper.Log($"[avatar] Recalculated model size: {modelSize}");
        // Uses a fixed 60-degree view: distance = size / (2·tan 30°) ≈ size / 1.155. For example,
        // a bounds diagonal of 1.8 gives about 1.56.
        float minDistance = modelSize / (2.0f * Mathf.Tan(0.5f * Mathf.Deg2Rad * 60.0f));
        LogHelper.Log($"[avatar] Minimum distance: {minDistance}");
        _cameraArm.position = modelTransform.position - _cameraArm.forward * minDistance;
        _minnorCamera.transform.LookAt(modelTransform);
    }

    private void SetCameraRenderTexture()
    {
        int widthTexture = 291;
        int heightTexture = 364;
        int depth = 16;
        RenderTextureFormat format = RenderTextureFormat.ARGB32;
        // Releases and destroys the previous texture before replacing it, so repeated model
        // changes do not pile up textures.
        if (_renderTexture != null)
        {
            _renderTexture.Release();
            Destroy(_renderTexture);
        }
        _renderTexture = new RenderTexture(widthTexture, heightTexture, depth, format);
        _renderTexture.Create();
        _minnorCamera.targetTexture = _renderTexture;
    }

    public RenderTexture GetCameraRenderTextureAvatar()
    {
        return _renderTexture;
    }

    public RenderTexture SetAndGetCameraRenderTexture()
    {
        int widthTexture = 258;
        int heightTexture = 594;
        int depth = 16;
        RenderTextureFormat format = RenderTextureFormat.ARGB32;
        // This texture is not stored in _renderTexture, so GetCameraRenderTextureAvatar keeps
        // returning the older one. SetCameraRenderTexture will not release it, so the caller owns
        // its cleanup.
        RenderTexture renderTexture = new(widthTexture, heightTexture, depth, format);
        renderTexture.Create();
        _minnorCamera.targetTexture = renderTexture;
        return renderTexture;
    }
}
