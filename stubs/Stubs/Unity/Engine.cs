// Stand-in for UnityEngine's object model and frame loop (Unity can't be had here): objects,
// components, behaviours with their Awake/Start/Update messages, deferred Destroy, scenes and time.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum HideFlags { None = 0, DontSave = 52, HideAndDontSave = 61 }

    public class Object
    {
        static int lastId;
        readonly int id = ++lastId;
        string objectName = "";
        internal bool destroyed;

        public virtual string name { get => objectName; set => objectName = value; }
        public HideFlags hideFlags { get; set; }
        public int GetInstanceID() => id;
        public override string ToString() => name;
        public override bool Equals(object other) => other is Object o && this == o;
        public override int GetHashCode() => id;

        /// <summary>A destroyed object compares equal to null and reads false, as in Unity.</summary>
        static bool Dead(Object o) => o is null || o.destroyed;
        public static implicit operator bool(Object o) => !Dead(o);
        public static bool operator ==(Object a, Object b) => Dead(a) ? Dead(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);

        /// <summary>
        /// Destruction is carried out only at the end of a Step whose time has reached the delay,
        /// so a Destroy called between Steps takes effect at the end of the next Step; Unity
        /// carries out a zero-delay Destroy at the end of the current frame.
        /// </summary>
        public static void Destroy(Object obj, float t = 0f) => Engine.Doom(obj, t);
        public static void DontDestroyOnLoad(Object target) =>
            ((target as Component)?.gameObject ?? (GameObject)target).sceneHandle = Engine.KeptScene;
    }

    public struct Scene
    {
        internal int handle;
        public bool IsValid() => handle != 0 && (handle == Engine.KeptScene || handle == Engine.scene);
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new();
        internal int sceneHandle = Engine.scene;
        bool active = true;

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            transform.gameObject = this;
            this.components.Add(transform);
            Engine.objects.Add(this);
            foreach (var type in components.Where(t => t != typeof(RectTransform)))
                AddComponent(type);
        }

        public Transform transform { get; }
        public int layer { get; set; }
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (!transform.parent || transform.parent.gameObject.activeInHierarchy);
        public Scene scene => new() { handle = transform.root.gameObject.sceneHandle };
        /// <summary>
        /// Only the flag changes: activating sends no Awake or OnEnable at once as Unity does, so a
        /// behaviour added while inactive first gets Awake in the next Step, and deactivating sends
        /// no OnDisable.
        /// </summary>
        public void SetActive(bool value) => active = value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>Awake runs at once when the object is active, else when it first is.</summary>
        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            components.Add(component);
            if (component is MonoBehaviour behaviour)
            {
                Engine.behaviours.Add(behaviour);
                if (activeInHierarchy)
                    Engine.Awake(behaviour);
            }
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public virtual Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T GetComponentInParent<T>()
        {
            for (var t = transform; t; t = t.parent)
            {
                var found = t.GetComponent<T>();
                if (found != null)
                    return found;
            }
            return default;
        }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;
    }

    public static class Time
    {
        public static float time { get; internal set; }
        /// <summary>
        /// There is no Time.timeScale here, so deltaTime always equals unscaledDeltaTime and time
        /// equals unscaledTime; in Unity the scaled values follow timeScale.
        /// </summary>
        public static float deltaTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    /// <summary>The stand-in's own entry for the host program: frames and scene loads.</summary>
    public static class Engine
    {
        internal const int KeptScene = -1;
        internal static int scene = 1;
        internal static readonly List<GameObject> objects = new();
        internal static readonly List<MonoBehaviour> behaviours = new();
        static readonly List<(Object obj, float at)> doomed = new();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new();

        /// <summary>Every live GameObject, in creation order.</summary>
        public static IReadOnlyList<GameObject> Objects => objects;

        /// <summary>
        /// One frame: time advances, Start runs once for each new enabled behaviour of an active
        /// object, then Update on every one, then the frame's due Destroy calls are carried out.
        /// </summary>
        public static void Step(float dt)
        {
            Time.frameCount++;
            Time.deltaTime = Time.unscaledDeltaTime = dt;
            Time.time += dt;
            Time.unscaledTime += dt;

            // Only Awake, Start and Update are sent; Unity also sends FixedUpdate, LateUpdate and
            // OnEnable, which have no counterpart here.
            var live = behaviours.Where(b => b.enabled && b.gameObject.activeInHierarchy).ToList();
            foreach (var b in live.Where(b => !b.started))
            {
                Awake(b);
                b.started = true;
                Send(b, "Start");
            }
            foreach (var b in live.Where(b => !b.destroyed))
                Send(b, "Update");

            foreach (var entry in doomed.Where(d => d.at <= Time.time).ToList())
            {
                doomed.Remove(entry);
                Kill(entry.obj);
            }
        }

        /// <summary>A new scene: every object not kept by DontDestroyOnLoad is destroyed.</summary>
        public static void LoadScene()
        {
            foreach (var go in objects.Where(o => !o.transform.parent && o.sceneHandle != KeptScene).ToList())
                Kill(go);
            scene++;
        }

        internal static void Awake(MonoBehaviour b)
        {
            if (b.awoken)
                return;
            b.awoken = true;
            Send(b, "Awake");
        }

        internal static void Doom(Object obj, float t) => doomed.Add((obj, Time.time + t));

        /// <summary>Messages are found by name, public or not, as Unity does; an exception is logged.</summary>
        static void Send(MonoBehaviour b, string message)
        {
            var key = (b.GetType(), message);
            if (!messages.TryGetValue(key, out var method))
            {
                for (var t = b.GetType(); method == null && t != null; t = t.BaseType)
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic
                                                  | BindingFlags.DeclaredOnly, Type.EmptyTypes);
                messages[key] = method;
            }
            try
            {
                method?.Invoke(b, null);
            }
            catch (TargetInvocationException ex)
            {
                Console.WriteLine($"[Error  : Unity] {ex.InnerException}");
            }
        }

        /// <summary>
        /// No OnDestroy message is sent to a destroyed behaviour, unlike Unity, which sends
        /// OnDestroy to behaviours of objects that had been active.
        /// </summary>
        static void Kill(Object obj)
        {
            if (!obj)
                return;
            if (obj is GameObject go)
            {
                foreach (var child in go.transform.children.ToList())
                    Kill(child.gameObject);
                go.transform.SetParent(null, false);
                foreach (var c in go.components.ToList())
                    Kill(c);
                objects.Remove(go);
            }
            else if (obj is Component c)
            {
                c.gameObject.components.Remove(c);
                behaviours.Remove(c as MonoBehaviour);
            }
            obj.destroyed = true;
        }
    }
}
