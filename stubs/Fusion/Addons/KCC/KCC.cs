// Stand-in for Fusion KCC addon's KCC: a plain kinematic character mover (input direction times the environment's speed, plus dynamic velocity and external delta), no physics queries.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Fusion.Addons.KCC
{
    public class KCC : NetworkBehaviour
    {
        private readonly List<Action<KCC>> _onSpawn = new List<Action<KCC>>();
        private bool _manualUpdate;

        public KCCData Data { get; } = new KCCData();
        /// <summary>
        /// Fixed and render data are one shared object in this stub, unlike KCC, which keeps
        /// separate fixed and render data.
        /// </summary>
        public KCCData FixedData => Data;
        public KCCData RenderData => Data;
        public Transform Transform => transform;
        public bool IsSpawned { get; private set; }
        public Rigidbody Rigidbody => GetComponent<Rigidbody>();
        public Collider Collider => GetComponentInChildren<Collider>();

        public event Action<KCC, KCCCollision> OnCollisionEnter;
        public event Action<KCC, KCCCollision> OnCollisionExit;

        public override void Spawned()
        {
            Data.TargetPosition = Data.DesiredPosition = transform.position;
            Data.TransformRotation = transform.rotation;
            IsSpawned = true;
            foreach (var action in _onSpawn.ToArray()) action(this);
            _onSpawn.Clear();
        }

        public void InvokeOnSpawn(Action<KCC> action)
        {
            if (IsSpawned) action(this);
            else _onSpawn.Add(action);
        }

        public void SetManualUpdate(bool manualUpdate) => _manualUpdate = manualUpdate;

        public void SetPosition(Vector3 position)
        {
            transform.position = position;
            Data.TargetPosition = Data.DesiredPosition = position;
        }

        public void SetInputDirection(Vector3 direction, bool clampToNormalized = true)
        {
            Data.InputDirection = clampToNormalized && direction.sqrMagnitude > 1f ? direction.normalized : direction;
        }

        public void SetRadius(float radius) => Data.Radius = radius;
        public void SetKinematicVelocity(Vector3 velocity) => Data.KinematicVelocity = velocity;
        public void SetDynamicVelocity(Vector3 velocity) => Data.DynamicVelocity = velocity;
        public void SetExternalDelta(Vector3 delta) => Data.ExternalDelta = delta;
        public void SetHeight(float height) => Data.Height = height;
        public void Jump(Vector3 impulse) => Data.JumpImpulse += impulse;

        public void AddLookRotation(Vector2 delta)
        {
            Data.LookPitch = Mathf.Clamp(Data.LookPitch + delta.x, -90f, 90f);
            Data.LookYaw = Data.LookYaw + delta.y;
            Data.TransformRotation = Quaternion.Euler(0f, Data.LookYaw, 0f);
            transform.rotation = Data.TransformRotation;
        }

        public void SetLookRotation(Vector2 lookRotation)
        {
            Data.LookPitch = Mathf.Clamp(lookRotation.x, -90f, 90f);
            Data.LookYaw = lookRotation.y;
            Data.TransformRotation = Quaternion.Euler(0f, Data.LookYaw, 0f);
            transform.rotation = Data.TransformRotation;
        }

        public void SetLookRotation(Quaternion lookRotation)
        {
            var euler = lookRotation.eulerAngles;
            SetLookRotation(new Vector2(euler.x > 180f ? euler.x - 360f : euler.x, euler.y));
        }

        /// <summary>Processors implementing the stage interface T are not run while suppressed.</summary>
        public void SuppressProcessors<T>(bool suppress = true) { }

        public override void FixedUpdateNetwork()
        {
            if (!_manualUpdate) Step();
        }

        public void ManualFixedUpdate() => Step();

        /// <summary>
        /// Does nothing in this stub, unlike KCC, which runs its render update here.
        /// </summary>
        public void ManualRenderUpdate() { }

        /// <summary>One move: processors set gravity and speed, then the position advances by the velocities.</summary>
        private void Step()
        {
            float deltaTime = Runner != null ? Runner.DeltaTime : Time.deltaTime;
            float speed = 1f;
            // Only gravity setters and the environment's KinematicSpeed are read here, and no
            // other processor stage runs, unlike KCC's full processor pipeline.
            foreach (var processor in GetComponentsInChildren<KCCProcessor>())
            {
                if (processor is ISetGravity gravity) gravity.Execute(gravity, this, Data);
                if (processor is EnvironmentProcessor environment) speed = environment.KinematicSpeed;
            }
            if (Data.InputDirection != Vector3.zero) Data.KinematicVelocity = Data.InputDirection * speed;
            Data.DynamicVelocity += Data.JumpImpulse;
            Data.JumpImpulse = Vector3.zero;
            var delta = (Data.KinematicVelocity + Data.DynamicVelocity) * deltaTime + Data.ExternalDelta;
            Data.ExternalDelta = Vector3.zero;
            Data.RealVelocity = deltaTime > 0f ? delta / deltaTime : Vector3.zero;
            SetPosition(transform.position + delta);
        }

        internal void RaiseCollision(KCCCollision collision, bool enter)
        {
            if (enter) OnCollisionEnter?.Invoke(this, collision);
            else OnCollisionExit?.Invoke(this, collision);
        }

        // The stand-in has no interpolation or anti-jitter: a teleport is a plain position set.
        public void SetPosition(Vector3 position, bool teleport, bool allowAntiJitter) => SetPosition(position);
    }
}
