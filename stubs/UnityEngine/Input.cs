/*
 * Stand-in for the engine's legacy input: Input.GetKeyDown reads the same keyboard as the Input
 * System stand-in, and KeyCode names the keys a setting may hold.
 */
namespace UnityEngine
{
    public enum KeyCode
    {
        None, Backspace, Tab, Return, Escape, Space,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        Insert, Home, End, PageUp, PageDown,
    }

    public static class Input
    {
        /// <summary>True in the frame the key went down; KeyCode.F5 is the Input System key f5.</summary>
        public static bool GetKeyDown(KeyCode key)
        {
            var n = key.ToString();
            n = key == KeyCode.Return ? "enter" : n.StartsWith("Alpha") ? "digit" + n.Substring(5) : char.ToLowerInvariant(n[0]) + n.Substring(1);
            return InputSystem.Keyboard.current[n].wasPressedThisFrame;
        }
    }
}
