/*
 * Shared position offsets and rotations for the left, right, centre and bottom windows. Both
 * rotations are identity, and the centre and bottom windows share the same x offset.
 */
using UnityEngine;
namespace TORREBEX.UI.Features.Common
{
    public static class WindowConstConfig
    {
        public static readonly Quaternion LeftWindowRotation = Quaternion.Euler(0f, 0f, 0f);
        public static readonly Quaternion RightWindowRotation = Quaternion.Euler(0f, 0f, 0f);
        public static readonly Vector3 CenterWindowTrans = new Vector3(-112f, 0f, 0f);
        public static readonly Vector3 LeftWindowTrans = new Vector3(-1035f, 0f, 0f);
        public static readonly Vector3 RightWindowTrans = new Vector3(917f, 0f, 0f);
        public static readonly Vector3 BottomWindowTrans = new Vector3(-112f, -478f, 0f);
    }
}
