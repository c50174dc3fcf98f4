/*
 * Shows a mirror prefab in front of the player and blocks controller input through the injected
 * ClientRunner while the mirror is shown. The mirror is created once and reused across shows,
 * repositioned each time from _kccTransform, and destroyed on hide.
 */
using Elrenex.Core.Ioc;
using Elrenex.Features.Client.Runner;
using UnityEngine;
using VContainer;

namespace Elrenex.Features.Client.XR
{
    [Injectable(Scope.CLIENT_ROOT)]
    public class PlayerMirrorViewer : MonoBehaviour
    {
        [SerializeField] private GameObject _mirrorPrefab;
        [SerializeField] private Transform _kccTransform;

        [Inject, SerializeField] private ClientRunner _clientRunner;

        private GameObject _goMirror;

        private const float MIRROR_DISTANCE = 2.3f;
        private const float MIRROR_HEIGHT = 1.3f;

        private void Awake()
        {
            // Falls back to this object's own transform when no KCC transform is assigned.
            if (_kccTransform == null)
                _kccTransform = transform;
        }

        [ContextMenu("TestShowMirrorFaceOnly")]
        public void TestShowMirrorFaceOnly()
        {
            ShowMirror(true, true);
        }

        [ContextMenu("TestShowMirror")]
        public void TestShowMirror()
        {
            ShowMirror(true);
        }

        [ContextMenu("TestHideMirror")]
        public void TestHideMirror()
        {
            ShowMirror(false);
        }

        public void ShowMirror(bool isShow, bool isShowFaceOnly = false)
        {
            if (_clientRunner != null)
                _clientRunner.BlockPlayerInputFromController(isShow);

            if (isShow)
            {
                if (_goMirror == null)
                    _goMirror = Instantiate(_mirrorPrefab, transform, false);

                // Turns the mirror back toward the player. With the player at the origin facing
                // +z, the mirror is placed at (0, 1.3, 2.3) facing -z.
                _goMirror.transform.forward = -_kccTransform.forward;
                var avatarTransform = _goMirror.transform.GetChild(0).transform.GetChild(0);
                // Face-only mode shifts the avatar (the first child's first child) to x 1.4, y
                // 1.4, keeping its z; otherwise the avatar is centred.
                avatarTransform.localPosition = isShowFaceOnly ? new Vector3(1.4f, 1.4f, avatarTransform.localPosition.z) : Vector3.zero;

                var mirrorPos = _kccTransform.position + _kccTransform.forward * MIRROR_DISTANCE;
                mirrorPos.y += MIRROR_HEIGHT;
                _goMirror.transform.position = mirrorPos;
            }
            else
            {
                if (_goMirror != null)
                    Destroy(_goMirror);
            }
        }
    }
}
