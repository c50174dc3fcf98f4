// Stand-in for UnityEngine.ParticleSystem: the main and emission settings and the play state; no
// particles are simulated. The modules write through to the system, as the engine's do.
namespace UnityEngine
{
    public partial class ParticleSystem : Component
    {
        internal MinMaxCurve m_StartLifetime = 5f, m_StartSpeed = 5f, m_StartSize = 1f, m_GravityModifier = 0f, m_StartDelay = 0f, m_RateOverTime = 10f;
        internal MinMaxGradient m_StartColor = Color.white;
        internal bool m_Loop = true;
        bool m_Playing;

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public bool isPlaying => m_Playing;
        public bool isStopped => !m_Playing;
        public bool isEmitting => m_Playing;

        public void Play() => Play(true);
        public void Play(bool withChildren) { m_Playing = true; if (withChildren) foreach (var c in GetComponentsInChildren<ParticleSystem>()) c.m_Playing = true; }
        public void Stop() => Stop(true);
        public void Stop(bool withChildren) { m_Playing = false; if (withChildren) foreach (var c in GetComponentsInChildren<ParticleSystem>()) c.m_Playing = false; }
        /// <summary>
        /// Pause is treated as a stop, so isStopped turns true; in Unity a paused system reports
        /// isPaused and is not stopped.
        /// </summary>
        public void Pause() => m_Playing = false;
        /// <summary>
        /// The stop behaviour is ignored; in Unity, StopEmittingAndClear also removes the live
        /// particles.
        /// </summary>
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior) => Stop(withChildren);
        /// <summary>
        /// Does nothing, since no particles are kept; Unity removes all live particles.
        /// </summary>
        public void Clear() { }

        public struct MainModule
        {
            readonly ParticleSystem m_System;
            internal MainModule(ParticleSystem system) { m_System = system; }

            public MinMaxCurve startLifetime { get => m_System.m_StartLifetime; set => m_System.m_StartLifetime = value; }
            public MinMaxCurve startSpeed { get => m_System.m_StartSpeed; set => m_System.m_StartSpeed = value; }
            public MinMaxCurve startSize { get => m_System.m_StartSize; set => m_System.m_StartSize = value; }
            public MinMaxCurve gravityModifier { get => m_System.m_GravityModifier; set => m_System.m_GravityModifier = value; }
            public MinMaxCurve startDelay { get => m_System.m_StartDelay; set => m_System.m_StartDelay = value; }
            public MinMaxGradient startColor { get => m_System.m_StartColor; set => m_System.m_StartColor = value; }
            public bool loop { get => m_System.m_Loop; set => m_System.m_Loop = value; }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem m_System;
            internal EmissionModule(ParticleSystem system) { m_System = system; }

            public MinMaxCurve rateOverTime { get => m_System.m_RateOverTime; set => m_System.m_RateOverTime = value; }
        }

        public struct MinMaxCurve
        {
            public float constant;
            public float constantMin;
            public float constantMax;

            public MinMaxCurve(float constant) { this.constant = constantMin = constantMax = constant; }
            public MinMaxCurve(float min, float max) { constant = max; constantMin = min; constantMax = max; }

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MinMaxGradient
        {
            public Color color;

            public MinMaxGradient(Color color) { this.color = color; }

            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }
    }
}
