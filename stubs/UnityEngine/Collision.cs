// Stand-in for UnityEngine.Collision: the other collider of a contact and its contact points.
namespace UnityEngine
{
    public class Collision
    {
        public Collider collider { get; set; }
        public Rigidbody rigidbody => collider != null ? collider.attachedRigidbody : null;
        public ArticulationBody articulationBody => collider != null ? collider.attachedArticulationBody : null;
        /// <summary>
        /// This stub always returns the collider's own GameObject, whereas Unity's Collision gives
        /// the attached body's GameObject when there is one.
        /// </summary>
        public GameObject gameObject => collider != null ? collider.gameObject : null;
        public Transform transform => collider != null ? collider.transform : null;
        public Vector3 relativeVelocity { get; set; }
        public Vector3 impulse { get; set; }
        public ContactPoint[] contacts { get; set; } = new ContactPoint[0];
        public int contactCount => contacts.Length;
        public ContactPoint GetContact(int index) => contacts[index];
    }
}
