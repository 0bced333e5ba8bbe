/*
 * Stand-in for Unity's Input System package, which is not served anywhere: the current keyboard,
 * whose keys report the presses that the host makes through UnityEngine.Engine.
 */
namespace UnityEngine.InputSystem
{
    public enum Key { None, A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z }

    public sealed class Keyboard
    {
        /// <summary>
        /// The keyboard in use, or null when there is none; the host sets it.
        /// </summary>
        public static Keyboard current;

        public KeyControl this[Key key] => new KeyControl { key = key };
    }

    public sealed class KeyControl
    {
        internal Key key;

        public bool wasPressedThisFrame => Engine.IsPressed(key.ToString());
    }
}
