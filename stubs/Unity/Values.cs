// Stands in for Unity's value types and static services: Vector2, Vector3, Quaternion, Color, Mathf, Random,
// Time, Screen, Application, Debug, Input, KeyCode. The on* events and *ForFrame methods are host hooks.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        internal static Vector3 Divide(Vector3 a, Vector3 b, Vector3 ifZero) =>
            new Vector3(b.x == 0 ? ifZero.x : a.x / b.x, b.y == 0 ? ifZero.y : a.y / b.y, b.z == 0 ? ifZero.z : a.z / b.z);
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        internal Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public static Quaternion identity => new Quaternion(0, 0, 0, 1);
        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
            a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
        internal static Quaternion AngleAxis(float angle, Vector3 axis)
        {
            float len = MathF.Sqrt(axis.x * axis.x + axis.y * axis.y + axis.z * axis.z);
            if (len == 0) return identity;
            float half = angle * MathF.PI / 360f, s = MathF.Sin(half) / len;
            return new Quaternion(axis.x * s, axis.y * s, axis.z * s, MathF.Cos(half));
        }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new Color(1, 1, 1, 1);
        public static Color gray => new Color(0.5f, 0.5f, 0.5f, 1);
    }

    public static class Mathf
    {
        public static float Abs(float f) => Math.Abs(f);
    }

    public static class Random
    {
        static System.Random generator = new System.Random();
        public static float value => (float)generator.NextDouble();
        public static int Range(int min, int max) => max <= min ? min : generator.Next(min, max);
        public static void InitState(int seed) => generator = new System.Random(seed);
    }

    public static class Time
    {
        internal static double now;
        public static float time => (float)now;
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float timeScale { get; set; } = 1f;

        internal static void Advance()
        {
            unscaledDeltaTime = Engine.FrameTime;
            deltaTime = Engine.FrameTime * timeScale;
            now += deltaTime;
        }
        internal static void Reset()
        {
            now = 0;
            deltaTime = unscaledDeltaTime = 0;
            timeScale = 1f;
        }
    }

    public static class Screen
    {
        public static int width { get; set; } = 640;
        /// <summary>
        /// Unity's Screen.width and height are read-only and report the real display. Here they are
        /// settable and start at 640×1136.
        /// </summary>
        public static int height { get; set; } = 1136;
    }

    public static class Application
    {
        public static event Action<string> onOpenURL;
        /// <summary>
        /// This is always false, whereas Unity gives true when running in the Editor.
        /// </summary>
        public static bool isEditor => false;
        public static void OpenURL(string url) => onOpenURL?.Invoke(url);
        internal static void Reset() => onOpenURL = null;
    }

    public static class Debug
    {
        /// <summary>
        /// Every message is discarded, whereas Unity writes it to the console.
        /// </summary>
        public static void Log(object message) { }
    }

    public enum KeyCode { UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276 }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), next = new HashSet<KeyCode>();
        static bool click, nextClick;

        public static bool GetKey(KeyCode key) => held.Contains(key);
        /// <summary>
        /// Only button 0 is ever reported, whereas Unity reports every mouse button.
        /// </summary>
        public static bool GetMouseButtonDown(int button) => button == 0 && click;
        public static void HoldKeyForFrame(KeyCode key) => next.Add(key);
        public static void ClickForFrame() => nextClick = true;

        internal static void BeginFrame()
        {
            held.UnionWith(next);
            next.Clear();
            click = nextClick;
            nextClick = false;
        }
        internal static void EndFrame()
        {
            held.Clear();
            click = false;
        }
        internal static void Reset()
        {
            EndFrame();
            next.Clear();
            nextClick = false;
        }
    }
}
