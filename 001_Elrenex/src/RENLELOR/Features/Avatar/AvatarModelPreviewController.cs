/*
 * Drives an off-screen avatar preview whose camera and light stay off from Awake until a model has
 * loaded. LoadModelAvatar rewrites the model URL, raises the loading event and passes the URL to
 * the model loader. The loader's completion callback turns on the preview camera and raises the
 * completed event. The getters give other code the render texture, the model transform and the
 * camera.
 */
using ReadyPlayerMe.Core;
using UnityEngine;
using DG.Tweening;
using Elrenex.Features.Client.StageLight;
using System;

namespace RENLELOR.Features.Avatar
{
    public class AvatarModelPreviewController : MonoBehaviour
    {   
        [SerializeField] private RenderTexture _renderTextureAvatarPreview;
        [SerializeField] private Transform _avatarModelTransfrom;
        [SerializeField] private Camera _cameraPreview;
        [SerializeField] private LoadRPMModel _loadRpmModel;
        [SerializeField] private GameObject _lightPreview;
        
        public Action OnActionLoadRpmModelCompleted;
        public Action OnActionLoadingRpmModel;

        private void Awake()
        {
            // Starting with the camera and light off means nothing renders into the preview
            // texture before a model exists.
            EnablePreview(false);
        }

        public RenderTexture GetRenderTextureAvatarPreview()
        {
            return _renderTextureAvatarPreview;
        }
        
        public Transform GetAvatarModelTransform()
        {
            return _avatarModelTransfrom;
        }
        
        public Camera GetCameraAvatarPreview()
        {
            return _cameraPreview;
        }

        public void LoadModelAvatar(string fileUrl)
        {
            string modifiedAvatarUrl = ModifyAvatarUrl(fileUrl);
            OnActionLoadingRpmModel?.Invoke();
            // The callback turns on only the camera; the light keeps whatever state EnablePreview
            // last gave it.
            _loadRpmModel.LoadNewAvatar(modifiedAvatarUrl, ()=>
            {
                _cameraPreview.enabled = true;
                OnActionLoadRpmModelCompleted?.Invoke();
            });
            
        }

        public string ModifyAvatarUrl(string originalUrl)
        {
            // Example: ".../avatars/abc.glb" becomes ".../avatars-atlas/abc.glb". A URL without
            // that segment comes back unchanged, and a null URL throws here.
            return originalUrl.Replace("/avatars/", "/avatars-atlas/");
        }

        public void EnablePreview(bool isEnabled)
        {
            _cameraPreview.enabled = isEnabled;
            _lightPreview.SetActive(isEnabled);
        }
    }
}
