// Stand-in for the Unity engine: Input (pointer position and buttons, driven by the host through EngineHost.SetPointer/PressPointer/ReleasePointer).
namespace UnityEngine
{
    public static class Input
    {
        static readonly bool[] held = new bool[3];
        static readonly int[] downFrame = new int[3];

        public static Vector3 mousePosition { get; internal set; }

        public static bool GetMouseButton(int button) { return held[button]; }
        public static bool GetMouseButtonDown(int button) { return downFrame[button] == Time.frameCount; }

        // A press counts as "Down" during the next frame stepped.
        internal static void Press(int button) { held[button] = true; downFrame[button] = Time.frameCount + 1; }
        internal static void Release(int button) { held[button] = false; }

        internal static void Clear()
        {
            mousePosition = Vector3.zero;
            for (int i = 0; i < 3; i++) { held[i] = false; downFrame[i] = -1; }
        }
    }
}
