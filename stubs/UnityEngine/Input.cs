// Stand-in for Unity's Input: keys, named axes, the mouse and touches, as the host
// (UnityStandIn.Engine) sets them for each frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None, A, C, D, I, J, K, L, P, R, S, W, X, Z,
        Space, Escape, UpArrow, DownArrow, LeftArrow, RightArrow
    }

    public enum TouchPhase { Began }

    public struct Touch
    {
        public Vector2 position;
        public TouchPhase phase;
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        internal static bool mouseButton, mouseDown;

        public static Vector3 mousePosition { get; internal set; }
        /// <summary>
        /// No touches are ever reported, unlike Unity on touch devices.
        /// </summary>
        public static Touch[] touches => new Touch[0];
        public static int touchCount => 0;

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static float GetAxis(string axis) => axes.TryGetValue(axis, out float v) ? v : 0f;
        /// <summary>
        /// Same as GetAxis here, unlike Unity, where GetAxis is smoothed and GetAxisRaw is not.
        /// </summary>
        public static float GetAxisRaw(string axis) => GetAxis(axis);
        public static bool GetMouseButton(int button) => button == 0 && mouseButton;
        public static bool GetMouseButtonDown(int button) => button == 0 && mouseDown;

        internal static void EndFrame()
        {
            down.Clear();
            mouseDown = false;
        }

        internal static void Clear()
        {
            held.Clear(); down.Clear(); axes.Clear();
            mouseButton = mouseDown = false;
            mousePosition = new Vector3();
        }
    }
}
