using Elrenex.Core.Log;
using System;
using ReadyPlayerMe.Core;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Chịu trách nhiệm tải và gắn avatar Ready Player Me vào GameObject.
/// </summary>
public class LoadRpmAvatar : MonoBehaviour
{

    /// <summary>
    /// Tên hiển thị của avatar trong Unity Hierarchy.
    /// </summary>
    [Space]
    [SerializeField]
    private string avatarName = "MyAvatar";

    /// <summary>
    /// URL tải avatar từ Ready Player Me (GLTF/GLB).
    /// </summary>
    [SerializeField]
    private string avatarUrl;

    /// <summary>
    /// Transform tham chiếu vị trí và hướng khởi tạo avatar.
    /// </summary>
    [SerializeField]
    private Transform characterController;

    //Event triggered when the avatar finish loading
    public Action OnAvatarLoaded;
    
    //Current Instantiated Avatar
    private GameObject _crrAvatarGameObject;
    private GameObject _oldAvatarGameObject;

    /// <summary>
    /// Khởi tạo avatar tại Start.
    /// </summary>
    private void Start()
    {
        LoadAvatar();
    }

    /// <summary>
    /// Bắt đầu tải avatar từ URL.
    /// </summary>
    public void LoadAvatar(string url = null)
    {
        // Loading needs either the serialized URL or an argument; a non-null url argument replaces
        // the stored one for later reloads.
        if (string.IsNullOrEmpty(avatarUrl) && string.IsNullOrEmpty(url))
        {
            LogHelper.LogWarning("URL Not set");
            return;
        }

        if (url != null)
        {
            avatarUrl = url;
        }

        // The current avatar is remembered so it is destroyed only once the new one arrives; if a
        // load fails the old avatar stays.
        _oldAvatarGameObject = _crrAvatarGameObject;

        // A new loader is created and subscribed per call; overlapping calls overwrite
        // _oldAvatarGameObject, so the avatar from an earlier finished load may never be
        // destroyed.
        AvatarObjectLoader avatarLoader = new AvatarObjectLoader(true);
        avatarLoader.OnCompleted += AvatarLoaderOnOnCompleted;
        avatarLoader.LoadAvatar(avatarUrl);

    }

    private void AvatarLoaderOnOnCompleted(object sender, CompletionEventArgs e)
    {
        GameObject avatar = e.Avatar;
        if (avatar != null)
        {
            _crrAvatarGameObject = avatar;
            // Destroy on a null old avatar, as on the first load, does nothing.
            Destroy(_oldAvatarGameObject);
            //Invoke the Event
            OnAvatarLoaded?.Invoke();

            AvatarLoadedCallback(avatar);
        }

    }

    protected virtual void AvatarLoadedCallback(GameObject avatar)
    {
        LogHelper.Log("Avatar Loaded!");

        avatar.name = avatarName;

        //Set the position and rotation of the avatar to match the character controller
        if (characterController != null)
        {
            // Placed one unit below the controller, matching the controller's rotation.
            avatar.transform.position = characterController.position + Vector3.down;
            avatar.transform.rotation = characterController.rotation;
        }
    }

}
