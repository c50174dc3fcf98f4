// Stand-in for UnityEngine.GeometryUtility: frustum planes from a camera's transform, field of view, aspect and clip planes.
namespace UnityEngine
{
    public static class GeometryUtility
    {
        /// <summary>Fills left, right, bottom, top, near, far planes; each normal points into the frustum.</summary>
        public static void CalculateFrustumPlanes(Camera camera, Plane[] planes)
        {
            // Planes come from the field of view and aspect only, so an orthographic or custom
            // projection still gets perspective planes here, unlike Unity, which uses the camera's
            // projection matrix.
            Transform t = camera.transform;
            Vector3 pos = t.position;
            Vector3 fwd = t.forward;
            Vector3 up = t.up;
            Vector3 right = t.right;
            float halfV = camera.fieldOfView * 0.5f * Mathf.Deg2Rad;
            float halfH = Mathf.Atan(Mathf.Tan(halfV) * camera.aspect);

            Vector3 leftN = Vector3.Cross(up, Quaternion.AngleAxis(-halfH * Mathf.Rad2Deg, up) * fwd).normalized;
            Vector3 rightN = Vector3.Cross(Quaternion.AngleAxis(halfH * Mathf.Rad2Deg, up) * fwd, up).normalized;
            Vector3 bottomN = Vector3.Cross(Quaternion.AngleAxis(halfV * Mathf.Rad2Deg, right) * fwd, right).normalized;
            Vector3 topN = Vector3.Cross(right, Quaternion.AngleAxis(-halfV * Mathf.Rad2Deg, right) * fwd).normalized;

            planes[0] = new Plane(leftN, pos);
            planes[1] = new Plane(rightN, pos);
            planes[2] = new Plane(bottomN, pos);
            planes[3] = new Plane(topN, pos);
            planes[4] = new Plane(fwd, pos + fwd * camera.nearClipPlane);
            planes[5] = new Plane(-fwd, pos + fwd * camera.farClipPlane);
        }

        public static Plane[] CalculateFrustumPlanes(Camera camera)
        {
            var planes = new Plane[6];
            CalculateFrustumPlanes(camera, planes);
            return planes;
        }
    }
}
