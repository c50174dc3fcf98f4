// Stand-in for UnityEngine.AnimationCurve: keyframes evaluated with Hermite interpolation.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    [Serializable]
    public class AnimationCurve
    {
        [SerializeField] List<Keyframe> m_Keys = new List<Keyframe>();

        public AnimationCurve() { }
        public AnimationCurve(params Keyframe[] keys) { m_Keys.AddRange(keys); Sort(); }

        public Keyframe[] keys { get => m_Keys.ToArray(); set { m_Keys = new List<Keyframe>(value); Sort(); } }
        public int length => m_Keys.Count;
        public Keyframe this[int index] => m_Keys[index];
        public WrapMode preWrapMode { get; set; }
        public WrapMode postWrapMode { get; set; }

        void Sort() => m_Keys.Sort((a, b) => a.time.CompareTo(b.time));
        public int AddKey(float time, float value) => AddKey(new Keyframe(time, value));
        /// <summary>
        /// A key at a time that already has one is added beside it here, while Unity's AddKey adds
        /// nothing and returns -1.
        /// </summary>
        public int AddKey(Keyframe key) { m_Keys.Add(key); Sort(); return m_Keys.IndexOf(key); }
        public void RemoveKey(int index) => m_Keys.RemoveAt(index);
        public int MoveKey(int index, Keyframe key) { m_Keys[index] = key; Sort(); return m_Keys.IndexOf(key); }

        public float Evaluate(float time)
        {
            if (m_Keys.Count == 0) return 0f;
            // Before the first key and after the last, the value always clamps to that end key,
            // whatever preWrapMode and postWrapMode hold; Unity repeats the curve when those modes
            // are Loop or PingPong.
            if (time <= m_Keys[0].time) return m_Keys[0].value;
            var last = m_Keys[m_Keys.Count - 1];
            if (time >= last.time) return last.value;
            for (int i = 0; i < m_Keys.Count - 1; i++)
            {
                var a = m_Keys[i]; var b = m_Keys[i + 1];
                if (time > b.time) continue;
                float dt = b.time - a.time;
                if (dt <= 0f) return b.value;
                // inWeight and outWeight are never read, so every segment is a plain unweighted
                // Hermite curve, even where Unity would use weighted tangents.
                float t = (time - a.time) / dt, t2 = t * t, t3 = t2 * t;
                float h00 = 2 * t3 - 3 * t2 + 1, h10 = t3 - 2 * t2 + t, h01 = -2 * t3 + 3 * t2, h11 = t3 - t2;
                return h00 * a.value + h10 * dt * a.outTangent + h01 * b.value + h11 * dt * b.inTangent;
            }
            return last.value;
        }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            float tangent = timeEnd == timeStart ? 0f : (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, tangent), new Keyframe(timeEnd, valueEnd, tangent, 0f));
        }
        public static AnimationCurve Constant(float timeStart, float timeEnd, float value) => Linear(timeStart, value, timeEnd, value);
        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
            => new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, 0f), new Keyframe(timeEnd, valueEnd, 0f, 0f));
    }
}
