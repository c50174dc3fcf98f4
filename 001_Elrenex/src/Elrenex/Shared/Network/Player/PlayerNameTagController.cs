/*
 * Shows a player's name as text above the avatar's head bone and turns it toward the main camera.
 * Awake puts the tag on the hidden-mesh layer and clears the text. UpdateNameTag sets the text
 * and, when shown, moves the tag to a visible layer and turns on the per-frame positioning in
 * Update.
 */
using RootMotion.FinalIK;
using TMPro;
using UnityEngine;

namespace Elrenex.Shared.Network.Player
{
    public class PlayerNameTagController : MonoBehaviour
    {
        [SerializeField] private GameObject objNameTag;
        [SerializeField] private GameObject canvasObject;
        [SerializeField] TextMeshProUGUI txtNameTag;
        [SerializeField] private VRIK vrik;
        [SerializeField] Animator _animator;

        bool isShowTagName = false;

        private void Awake()
        {
            // Sets the layers only when objNameTag is assigned; canvasObject is set in the same
            // statement.
            if(objNameTag != null)
            {
                canvasObject.layer = objNameTag.layer = LayerMask.NameToLayer("HiddenMesh");
            }

            txtNameTag.text = string.Empty;
        }

        void Update()
        {
            if (isShowTagName)
            {
                UpdateNameTagPosition();
            }
        }

        public void UpdateNameTag(string playerName, bool isShow = true)
        {
            // Passing false stops the position updates but does not move the tag back to the
            // hidden layer.
            isShowTagName = isShow;
            if (isShow)
            {
                canvasObject.layer = objNameTag.layer = LayerMask.NameToLayer("PlayerNameTag");
            }
            if(txtNameTag != null)
            {
                txtNameTag.text = playerName;
            }
        }

        private void UpdateNameTagPosition()
        {
            if (txtNameTag != null && _animator != null)
            {
                var headbone = _animator.GetBoneTransform(HumanBodyBones.Head);

                var headPosition = headbone.position;

                // Places the tag 0.4 units above the animator's head bone.
                txtNameTag.transform.position = headPosition + new Vector3(0, 0.4f, 0); ;

                if (Camera.main != null)
                {
                    // Points the text's forward direction away from the camera, which is how
                    // world-space UI text faces a viewer.
                    txtNameTag.transform.rotation = Quaternion.LookRotation(txtNameTag.transform.position - Camera.main.transform.position);
                }
            }
        }

        public void UpdateNameTagSize(float size)
        {
            if(txtNameTag != null)
            {
                txtNameTag.fontSize = size;
            }
        }
    }
}
