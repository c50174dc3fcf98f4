/*
 * Each frame copies the world scale of a source transform onto this object's local scale, and logs
 * an error in Awake when no source is assigned.
 */
using Elrenex.Core.Log;
using UnityEngine;

namespace Elrenex._App.Shared.InteractionSystem
{
    public class MirrorCollider : MonoBehaviour
    {
        [SerializeField]
        private Transform sourceCollider;

        private void Awake()
        {
            if (sourceCollider == null)
            {
                LogHelper.LogError("Mirror Transform Target is not assigned.");
                return;
            }
        }

        public void Update()
        {
            // Using lossyScale as localScale matches the source's world size only when this
            // object's parent has unit scale.
            transform.localScale = sourceCollider.lossyScale;
        }


        private void CopyBoxColliderProperties(BoxCollider source, BoxCollider target)
        {
            // Copies only the box size; centre and other properties are left as they are.
            target.size = source.size;
        }

        private void CopySphereColliderProperties(SphereCollider source, SphereCollider target)
        {
            target.radius = source.radius;
        }

        private void CopyCapsuleColliderProperties(CapsuleCollider source, CapsuleCollider target)
        {
            target.radius = source.radius;
            target.height = source.height;
            target.direction = source.direction;
        }
    }
}
