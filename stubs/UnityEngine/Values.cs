// Stand-in for the Unity engine (not Unity's code): value types, maths, random numbers and the log.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Vector3 here has only construction, addition, subtraction and Lerp; Unity's version has many
    /// more members.
    /// </summary>
    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }

        public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
        {
            return new Vector3(Mathf.Lerp(a.x, b.x, t), Mathf.Lerp(a.y, b.y, t), Mathf.Lerp(a.z, b.z, t));
        }
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public static Quaternion identity { get { return new Quaternion { w = 1f }; } }
    }

    public static class Mathf
    {
        public static float Lerp(float a, float b, float t) { return a + (b - a) * Math.Clamp(t, 0f, 1f); }
        public static float Floor(float f) { return MathF.Floor(f); }
        public static float Abs(float f) { return Math.Abs(f); }
    }

    public static class Random
    {
        static readonly System.Random rng = new System.Random();

        /// <summary>
        /// Whole number from min up to max, max excluded
        /// </summary>
        public static int Range(int min, int max) { return rng.Next(min, max); }
    }

    public static class Debug
    {
        /// <summary>
        /// Writes to standard output; Unity logs to its Console window and log file.
        /// </summary>
        public static void Log(object message) { Console.WriteLine(message); }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute
    {
        /// <summary>
        /// Ignores the header, which Unity draws above the field in the Inspector.
        /// </summary>
        public HeaderAttribute(string header) { }
    }
}
