// Stand-in for UnityEngine.AnimationCurve and UnityEngine.Keyframe (cubic Hermite between keys, clamped outside).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Imitates the engine's keyframe curve. Keys are kept sorted by time. Evaluate returns the
    /// first or last value outside the key range and blends neighbouring keys with a cubic Hermite
    /// spline, with tangents scaled by the gap between the keys. Wrap modes and weighted tangents,
    /// which the engine supports, are not modelled, so times outside the range always clamp.
    /// </summary>
    [Serializable]
    public struct Keyframe
    {
        [SerializeField] private float m_Time;
        [SerializeField] private float m_Value;
        [SerializeField] private float m_InTangent;
        [SerializeField] private float m_OutTangent;

        public Keyframe(float time, float value) : this(time, value, 0f, 0f)
        {
        }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            m_Time = time;
            m_Value = value;
            m_InTangent = inTangent;
            m_OutTangent = outTangent;
        }

        public float time { get => m_Time; set => m_Time = value; }
        public float value { get => m_Value; set => m_Value = value; }
        public float inTangent { get => m_InTangent; set => m_InTangent = value; }
        public float outTangent { get => m_OutTangent; set => m_OutTangent = value; }
    }

    [Serializable]
    public class AnimationCurve
    {
        [SerializeField] private Keyframe[] m_Curve;

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }

        public AnimationCurve()
        {
            m_Curve = new Keyframe[0];
        }

        public Keyframe[] keys
        {
            get { return (Keyframe[])Curve.Clone(); }
            set
            {
                List<Keyframe> list = new List<Keyframe>(value ?? new Keyframe[0]);
                list.Sort((a, b) => a.time.CompareTo(b.time));
                m_Curve = list.ToArray();
            }
        }

        private Keyframe[] Curve => m_Curve ?? (m_Curve = new Keyframe[0]);

        public int length => Curve.Length;
        public Keyframe this[int index] => Curve[index];

        public float Evaluate(float time)
        {
            Keyframe[] k = Curve;
            if (k.Length == 0)
                return 0f;
            if (k.Length == 1 || time <= k[0].time)
                return k[0].value;
            if (time >= k[k.Length - 1].time)
                return k[k.Length - 1].value;
            int hi = 1;
            while (k[hi].time < time)
                hi++;
            Keyframe lhs = k[hi - 1], rhs = k[hi];
            float dx = rhs.time - lhs.time;
            if (dx <= 0f)
                return rhs.value;
            if (float.IsInfinity(lhs.outTangent) || float.IsInfinity(rhs.inTangent))
                return lhs.value;
            float t = (time - lhs.time) / dx;
            float m1 = lhs.outTangent * dx, m2 = rhs.inTangent * dx;
            float t2 = t * t, t3 = t2 * t;
            float a = 2f * t3 - 3f * t2 + 1f, b = t3 - 2f * t2 + t, c = t3 - t2, d = -2f * t3 + 3f * t2;
            return a * lhs.value + b * m1 + c * m2 + d * rhs.value;
        }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd)
                return new AnimationCurve(new Keyframe(timeStart, valueStart));
            float tangent = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, tangent), new Keyframe(timeEnd, valueEnd, tangent, 0f));
        }
    }
}
