/*
 * Stand-in for the Unity engine, which is not served anywhere. It keeps a plain scene of
 * GameObjects and their components, calls the scripts' Awake and Update by reflection, destroys at
 * the end of the frame and reads the old Input class. Engine holds the host's calls: run a frame,
 * press a key for the current frame and empty the scene.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
#pragma warning disable CS0660, CS0661 // Equals stays by reference, as == is for live objects.
    public class Object
    {
        internal bool destroyed;

        public virtual string name { get; set; }

        private static bool Alive(Object o) => !ReferenceEquals(o, null) && !o.destroyed;

        /// <summary>
        /// A destroyed object equals null, as in the engine.
        /// </summary>
        public static bool operator ==(Object a, Object b) => Alive(a) || Alive(b) ? ReferenceEquals(a, b) : true;
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => Alive(o);

        /// <summary>
        /// Takes a GameObject, with its components, or a component out of the scene at the end of
        /// the frame.
        /// </summary>
        public static void Destroy(Object obj, float t) => Engine.doomed.Add(obj);

        public static T[] FindObjectsByType<T>(FindObjectsSortMode mode) where T : Component =>
            Engine.scene.SelectMany(g => g.components).OfType<T>().ToArray();
    }

    public enum FindObjectsSortMode { None }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        public readonly Transform transform;

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            Engine.scene.Add(this);
        }

        /// <summary>
        /// Makes the component, then calls its Awake, as the engine does.
        /// </summary>
        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            Engine.Send(component, "Awake");
            return component;
        }

        public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();

        /// <summary>
        /// The first T on this object, then on each parent up the chain, or null.
        /// </summary>
        public T GetComponentInParent<T>() where T : Component
        {
            for (var t = transform; t != null; t = t.parent)
            {
                var found = t.GetComponent<T>();

                if (found != null)
                    return found;
            }

            return null;
        }
    }

    /// <summary>
    /// Its Awake and Update are the script's own private methods, which the engine calls.
    /// </summary>
    public class MonoBehaviour : Component { }

    public sealed class Transform : Component
    {
        /// <summary>
        /// A world position, set directly.
        /// </summary>
        public Vector3 position;
        public Transform parent;
        public Transform root => parent == null ? this : parent.root;
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static float Distance(Vector3 a, Vector3 b)
        {
            float dx = a.x - b.x, dy = a.y - b.y, dz = a.z - b.z;
            return MathF.Sqrt(dx * dx + dy * dy + dz * dz);
        }
    }

    public enum KeyCode { None, A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z }

    public static class Input
    {
        /// <summary>
        /// While true, the player settings have turned the old Input off and reading it throws.
        /// </summary>
        public static bool disabled;

        public static bool GetKeyDown(KeyCode key)
        {
            if (disabled)
                throw new InvalidOperationException("The old Input class is turned off in the player settings.");

            return Engine.IsPressed(key.ToString());
        }
    }

    /// <summary>
    /// The host's side of the engine: the scene, the keys pressed this frame and the frame loop.
    /// </summary>
    public static class Engine
    {
        internal static readonly List<GameObject> scene = new List<GameObject>();
        internal static readonly List<Object> doomed = new List<Object>();
        private static readonly HashSet<string> pressed = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        internal static void Send(Component component, string message)
        {
            component.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(component, null);
        }

        internal static bool IsPressed(string key) => pressed.Contains(key);

        /// <summary>
        /// Presses the named key for the current frame; both input systems see it.
        /// </summary>
        public static void Press(string key) => pressed.Add(key);

        /// <summary>
        /// Runs one frame: Update on every live behaviour, then the Destroys that are due, then the
        /// frame's key presses are cleared.
        /// </summary>
        public static void RunFrame()
        {
            foreach (var behaviour in scene.SelectMany(g => g.components).OfType<MonoBehaviour>().ToList())
                Send(behaviour, "Update");

            doomed.ForEach(Remove);
            doomed.Clear();
            pressed.Clear();
        }

        /// <summary>
        /// Empties the scene, as loading a new one does.
        /// </summary>
        public static void LoadEmptyScene()
        {
            scene.ToList().ForEach(Remove);
            doomed.Clear();
            pressed.Clear();
        }

        private static void Remove(Object obj)
        {
            obj.destroyed = true;

            if (obj is GameObject gameObject)
            {
                scene.Remove(gameObject);
                gameObject.components.ForEach(c => c.destroyed = true);
            }
            else if (obj is Component component)
                component.gameObject.components.Remove(component);
        }
    }
}
