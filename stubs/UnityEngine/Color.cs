// Stand-in for the Unity engine, written for this project (not Unity's code): Color, Gradient and Bounds.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }

        public static Color white { get { return new Color(1f, 1f, 1f, 1f); } }
        public static Color clear { get { return new Color(0f, 0f, 0f, 0f); } }

        public static Color LerpUnclamped(Color a, Color b, float t)
        {
            return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
        }

        public static Color operator +(Color a, Color b) { return new Color(a.r + b.r, a.g + b.g, a.b + b.b, a.a + b.a); }
        public static Color operator *(Color a, float d) { return new Color(a.r * d, a.g * d, a.b * d, a.a * d); }

        public static implicit operator Vector4(Color c) { return new Vector4(c.r, c.g, c.b, c.a); }
    }

    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;
    }

    // Evaluate blends linearly between the nearest keys around t; missing color keys give white, missing alpha keys give 1.
    [Serializable]
    public class Gradient
    {
        /// <summary>
        /// A new gradient starts here with no keys, so colorKeys.Length is 0, while Unity's new
        /// Gradient starts with white, opaque keys at both ends; Evaluate gives opaque white in
        /// both cases.
        /// </summary>
        public GradientColorKey[] colorKeys = new GradientColorKey[0];
        public GradientAlphaKey[] alphaKeys = new GradientAlphaKey[0];

        public Color Evaluate(float time)
        {
            if (float.IsNaN(time)) time = 0f;
            Color c = Color.white;
            if (colorKeys != null && colorKeys.Length > 0)
            {
                int lo = -1, hi = -1;
                for (int i = 0; i < colorKeys.Length; i++)
                {
                    float k = colorKeys[i].time;
                    if (k <= time && (lo < 0 || k >= colorKeys[lo].time)) lo = i;
                    if (k >= time && (hi < 0 || k < colorKeys[hi].time)) hi = i;
                }
                Color v;
                if (lo < 0) v = colorKeys[hi].color;
                else if (hi < 0) v = colorKeys[lo].color;
                else
                {
                    float span = colorKeys[hi].time - colorKeys[lo].time;
                    float t = span > 0f ? (time - colorKeys[lo].time) / span : 0f;
                    v = Color.LerpUnclamped(colorKeys[lo].color, colorKeys[hi].color, t);
                }
                c.r = v.r; c.g = v.g; c.b = v.b;
            }
            if (alphaKeys != null && alphaKeys.Length > 0)
            {
                int lo = -1, hi = -1;
                for (int i = 0; i < alphaKeys.Length; i++)
                {
                    float k = alphaKeys[i].time;
                    if (k <= time && (lo < 0 || k >= alphaKeys[lo].time)) lo = i;
                    if (k >= time && (hi < 0 || k < alphaKeys[hi].time)) hi = i;
                }
                if (lo < 0) c.a = alphaKeys[hi].alpha;
                else if (hi < 0) c.a = alphaKeys[lo].alpha;
                else
                {
                    float span = alphaKeys[hi].time - alphaKeys[lo].time;
                    float t = span > 0f ? (time - alphaKeys[lo].time) / span : 0f;
                    c.a = alphaKeys[lo].alpha + (alphaKeys[hi].alpha - alphaKeys[lo].alpha) * t;
                }
            }
            return c;
        }
    }

    [Serializable]
    public struct Bounds
    {
        private Vector3 m_Center;
        private Vector3 m_Extents;

        public Bounds(Vector3 center, Vector3 size) { m_Center = center; m_Extents = size * 0.5f; }

        public Vector3 extents { get { return m_Extents; } set { m_Extents = value; } }
        public Vector3 min { get { return m_Center - m_Extents; } set { SetMinMax(value, max); } }
        public Vector3 max { get { return m_Center + m_Extents; } set { SetMinMax(min, value); } }

        public void SetMinMax(Vector3 min, Vector3 max)
        {
            m_Extents = (max - min) * 0.5f;
            m_Center = min + m_Extents;
        }

        public void Expand(float amount) { m_Extents += new Vector3(amount, amount, amount) * 0.5f; }

        public bool Contains(Vector3 p)
        {
            Vector3 lo = min, hi = max;
            return p.x >= lo.x && p.x <= hi.x && p.y >= lo.y && p.y <= hi.y && p.z >= lo.z && p.z <= hi.z;
        }
    }
}
