// Stand-in for Fusion KCC addon's EnvironmentProcessor: the gravity, speed and jump settings a KCC moves with.
using UnityEngine;

namespace Fusion.Addons.KCC
{
    public class EnvironmentProcessor : KCCProcessor
    {
        public Vector3 Gravity = new Vector3(0f, -9.81f, 0f);
        public float KinematicSpeed = 8f;
        public float JumpMultiplier = 1f;
    }
}
