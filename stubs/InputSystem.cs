// Stand-in for Unity's Input System: a keyboard whose keys are pressed by a driver call.
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public enum Key { None, A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z }

    public class KeyControl
    {
        public bool wasPressedThisFrame { get; internal set; }
    }

    public class Keyboard
    {
        public static Keyboard current { get; set; }
        private readonly Dictionary<Key, KeyControl> keys = new Dictionary<Key, KeyControl>();

        public KeyControl this[Key key] => keys.TryGetValue(key, out var k) ? k : keys[key] = new KeyControl();

        // Driver: la tecla cuenta como pulsada en el próximo fotograma.
        public void Press(Key key) => this[key].wasPressedThisFrame = true;

        internal void EndFrame()
        {
            foreach (var k in keys.Values) k.wasPressedThisFrame = false;
        }
    }
}
