// Stand-in for UnityEngine's AnimationCurve, Keyframe and LayerMask: Hermite key curves and named physics layers.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Keyframe
    {
        public float time;
        public float value;
        public float inTangent;
        public float outTangent;

        public Keyframe(float time, float value)
        {
            this.time = time;
            this.value = value;
            inTangent = 0f;
            outTangent = 0f;
        }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }
    }

    [System.Serializable]
    public class AnimationCurve
    {
        private Keyframe[] _keys;

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys ?? new Keyframe[0];
        }

        public Keyframe[] keys
        {
            get => (Keyframe[])_keys.Clone();
            set
            {
                _keys = (Keyframe[])value.Clone();
                Array.Sort(_keys, (p, q) => p.time.CompareTo(q.time));
            }
        }

        public int length => _keys.Length;

        public Keyframe this[int index] => _keys[index];

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            float slope = timeEnd != timeStart ? (valueEnd - valueStart) / (timeEnd - timeStart) : 0f;
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, slope), new Keyframe(timeEnd, valueEnd, slope, 0f));
        }

        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            return new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));
        }

        public static AnimationCurve Constant(float timeStart, float timeEnd, float value)
        {
            return new AnimationCurve(new Keyframe(timeStart, value), new Keyframe(timeEnd, value));
        }

        /// <summary>
        /// Times before the first key or after the last give that end key's value, which matches
        /// Unity's default ClampForever wrapping. This stub has no preWrapMode or postWrapMode, and
        /// its keyframes carry no tangent weights, so Unity's other wrap modes and weighted
        /// tangents have no effect here.
        /// </summary>
        public float Evaluate(float time)
        {
            int n = _keys.Length;
            if (n == 0)
            {
                return 0f;
            }
            if (n == 1 || time <= _keys[0].time)
            {
                return _keys[0].value;
            }
            if (time >= _keys[n - 1].time)
            {
                return _keys[n - 1].value;
            }
            int i = 0;
            while (i < n - 2 && time > _keys[i + 1].time)
            {
                i++;
            }
            Keyframe k0 = _keys[i];
            Keyframe k1 = _keys[i + 1];
            float dt = k1.time - k0.time;
            if (dt <= 0f || float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent))
            {
                return k0.value;
            }
            float s = (time - k0.time) / dt;
            float s2 = s * s;
            float s3 = s2 * s;
            return (2f * s3 - 3f * s2 + 1f) * k0.value
                + (s3 - 2f * s2 + s) * dt * k0.outTangent
                + (-2f * s3 + 3f * s2) * k1.value
                + (s3 - s2) * dt * k1.inTangent;
        }
    }

    public struct LayerMask
    {
        private static readonly string[] _names = new string[32];
        private int _mask;

        static LayerMask()
        {
            // Layer names are fixed in this table rather than read, as Unity does, from the
            // project's Tags and Layers settings.
            _names[0] = "Default";
            _names[1] = "TransparentFX";
            _names[2] = "Ignore Raycast";
            _names[4] = "Water";
            _names[5] = "UI";
            _names[8] = "Projectile";
            _names[9] = "ProjectileFence";
            _names[10] = "OnlyPlayer";
        }

        public int value
        {
            get => _mask;
            set => _mask = value;
        }

        public static implicit operator int(LayerMask mask) => mask._mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { _mask = intVal };

        public static int NameToLayer(string layerName) => Array.IndexOf(_names, layerName);

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string name in layerNames)
            {
                int layer = NameToLayer(name);
                if (layer >= 0)
                {
                    mask |= 1 << layer;
                }
            }
            return mask;
        }
    }
}
