// Stand-in for Unity's runtime services: Time, Application, Debug (to standard output), Input
// and Camera, whose values the host sets.
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        private static readonly Stopwatch sinceStartup = Stopwatch.StartNew();

        public static float time { get; internal set; }

        public static float deltaTime { get; internal set; } = 0.02f;

        public static float realtimeSinceStartup => (float)sinceStartup.Elapsed.TotalSeconds;
    }

    public static class Application
    {
        public static bool isPlaying { get; internal set; } = true;

        public static bool isEditor { get; internal set; }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogWarning(object message)
        {
            Console.WriteLine("Warning: " + message);
        }

        public static void LogError(object message)
        {
            Console.WriteLine("Error: " + message);
        }
    }

    public enum KeyCode
    {
        None, A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z, Space, Escape
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();

        public static Vector3 mousePosition { get; internal set; }

        /// <summary>
        /// True in the one frame in which the host presses the key.
        /// </summary>
        public static bool GetKeyDown(KeyCode key)
        {
            return keysDown.Contains(key);
        }
    }

    public class Camera : Behaviour
    {
        public static Camera main => Object.FindObjectOfType<Camera>();

        /// <summary>
        /// A screen unit is a world unit, counted from the camera's position.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return transform.position + position;
        }
    }
}
