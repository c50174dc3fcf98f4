// Stand-in for UnityEngine.PhysicsScene: the scene's physics queries (see PhysicsQuery).
namespace UnityEngine
{
    public struct PhysicsScene
    {
        public bool IsValid() => true;

        /// <summary>
        /// Does nothing here; Unity advances the scene's simulation by the step.
        /// </summary>
        public void Simulate(float step) { }

        public int OverlapCapsule(Vector3 point0, Vector3 point1, float radius, Collider[] results, int layerMask = Physics.AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            PhysicsQuery.OverlapCapsule(point0, point1, radius, results, layerMask, queryTriggerInteraction);

        public bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = Physics.DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            PhysicsQuery.SphereCast(origin, radius, direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

        /// <summary>
        /// Hits collider bounds, not exact shapes as Unity does.
        /// </summary>
        public bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = Physics.DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            PhysicsQuery.SphereCast(origin, 0f, direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
    }
}
