// Stand-in for the Unity engine: objects and components that live and die, and a frame driver.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum FindObjectsInactive { Exclude, Include }
    public enum FindObjectsSortMode { None, InstanceID }

    public class Object
    {
        internal static readonly List<Component> live = new List<Component>();

        /// <summary>
        /// The sortMode argument is ignored, and results follow creation order; Unity sorts by
        /// instance ID when asked to.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsInactive inactive, FindObjectsSortMode sortMode) where T : Object =>
            live.Where(c => c is T && (inactive == FindObjectsInactive.Include || c.gameObject.activeInHierarchy)).Cast<T>().ToArray();

        // Llama a un mensaje del motor (Awake, Update...) por su nombre, aunque sea privado.
        internal static void Send(Component c, string message) =>
            c.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, System.Type.EmptyTypes, null)?.Invoke(c, null);
    }

    public class GameObject : Object
    {
        private readonly List<Component> components = new List<Component>();
        public bool activeInHierarchy { get; private set; } = true;
        public Transform transform { get; } = new Transform();

        public T AddComponent<T>() where T : Component, new()
        {
            var c = new T { gameObject = this };
            components.Add(c);
            live.Add(c);
            // Awake is sent even to a component on an inactive object; Unity defers it until the
            // object first becomes active.
            Send(c, "Awake");
            if (activeInHierarchy) Send(c, "OnEnable");
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public void SetActive(bool value)
        {
            if (value == activeInHierarchy) return;
            activeInHierarchy = value;
            foreach (var c in components.ToArray()) Send(c, value ? "OnEnable" : "OnDisable");
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        // Sin jerarquía en el sustituto: el propio objeto es el único "padre".
        public T GetComponentInParent<T>() => GetComponent<T>();
    }

    public class MonoBehaviour : Component { }

    public class Transform
    {
        public Vector3 position;
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 up => new Vector3(0, 1, 0);
        public static float Distance(Vector3 a, Vector3 b) =>
            (float)System.Math.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y) + (a.z - b.z) * (a.z - b.z));
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public override string ToString() => $"({x}, {y}, {z})";
    }

    public struct Color
    {
        public float r, g, b;
        public Color(float r, float g, float b) { this.r = r; this.g = g; this.b = b; }
        public static Color red => new Color(1, 0, 0);
        public override string ToString() => $"RGB({r}, {g}, {b})";
    }

    // Driver: lo que el motor hace solo, fotograma a fotograma.
    public static class Engine
    {
        public static void RunFrame()
        {
            // Only FixedUpdate and Update are sent; Unity also sends Start, LateUpdate and other
            // messages.
            foreach (var message in new[] { "FixedUpdate", "Update" })
                foreach (var c in Object.live.ToArray())
                    if (c is MonoBehaviour && c.gameObject.activeInHierarchy) Object.Send(c, message);
            InputSystem.Keyboard.current?.EndFrame();
        }

        public static void UnloadScene()
        {
            foreach (var c in Object.live.ToArray())
                if (c.gameObject.activeInHierarchy) Object.Send(c, "OnDisable");
            // No OnDestroy is sent here, unlike a Unity scene unload.
            Object.live.Clear();
        }
    }
}
