// Stand-in for FinalIK's IKSolver: weights and the post-update hook; no bones are solved here.
using UnityEngine;

namespace RootMotion.FinalIK
{
    public class IKSolver
    {
        public delegate void UpdateDelegate();

        public class Point
        {
            public Transform transform;
        }

        public float IKPositionWeight = 1f;
        public UpdateDelegate OnPreUpdate;
        public UpdateDelegate OnPostUpdate;

        /// <summary>Runs one solver pass: the stand-in moves no bones, it raises the update hooks.</summary>
        public void Update()
        {
            OnPreUpdate?.Invoke();
            OnPostUpdate?.Invoke();
        }
    }
}
