// Stand-in for the Unity engine (UnityEngine), which cannot be had here: only the members that src/
// and the start call. Script messages are sent by reflection as the engine sends them, and the start
// drives the frames through Engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Newtonsoft.Json;

namespace UnityEngine
{
    /// <summary>
    /// The engine's loop: the objects of the scene, frames and script messages.
    /// </summary>
    public static class Engine
    {
        internal static readonly List<GameObject> scene = new List<GameObject>();

        /// <summary>
        /// Forgets every object, as when an empty scene is loaded.
        /// </summary>
        public static void NewScene()
        {
            scene.Clear();
        }

        /// <summary>
        /// Runs Start once and then Update on every enabled script of an active object.
        /// </summary>
        public static void RunFrame()
        {
            MonoBehaviour[] live = scene.Where(go => go.activeSelf)
                .SelectMany(go => go.GetComponents<MonoBehaviour>())
                .Where(b => b.enabled)
                .ToArray();

            foreach (MonoBehaviour behaviour in live.Where(b => !b.started))
            {
                behaviour.started = true;
                Send(behaviour, "Start");
            }

            foreach (MonoBehaviour behaviour in live)
            {
                if (behaviour.gameObject.activeSelf && behaviour.enabled)
                    Send(behaviour, "Update");
            }
        }

        /// <summary>
        /// Calls the script's message method, if it has one; an exception is logged and the rest goes on.
        /// </summary>
        internal static void Send(MonoBehaviour behaviour, string message)
        {
            MethodInfo method = behaviour.GetType().GetMethod(message,
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);

            try
            {
                method?.Invoke(behaviour, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }
    }

    public class Object
    {
        public virtual string name { get; set; }

        /// <summary>
        /// Takes the object and its children out of the scene at once.
        /// </summary>
        public static void Destroy(Object obj)
        {
            // Unlike Unity, which destroys at the end of the frame and also takes single
            // components, this stub removes a GameObject from the scene at once, sends no
            // OnDisable or OnDestroy, and ignores any other object.
            if (obj is GameObject go)
            {
                go.transform.SetParent(null);

                foreach (Transform t in go.GetComponentsInChildren<Transform>(true))
                    Engine.scene.Remove(t.gameObject);
            }
        }

        /// <summary>
        /// Copies the original with its children and scripts, points references inside it at the copies,
        /// then activates the copy so its scripts are awoken and enabled.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            Dictionary<Object, Object> copies = new Dictionary<Object, Object>();
            GameObject copy = Copy(original, copies);

            foreach (KeyValuePair<Object, Object> pair in copies)
            {
                for (Type type = pair.Key.GetType(); pair.Key is MonoBehaviour && type != typeof(MonoBehaviour); type = type.BaseType)
                {
                    // Every writable instance field is copied, private and non-serialized ones
                    // too, unlike Unity, which carries over only serialized fields.
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (field.IsInitOnly)
                            continue;

                        object value = field.GetValue(pair.Key);
                        field.SetValue(pair.Value, value is Object o && copies.TryGetValue(o, out Object mapped) ? mapped : value);
                    }
                }
            }

            copy.transform.SetParent(parent);

            foreach (KeyValuePair<Object, Object> pair in copies)
            {
                // The root copy is always activated, even when the original is inactive, unlike
                // Unity, where a clone keeps the original's active flag; the inactive
                // exportListing prefab therefore yields active listings.
                if (pair.Key is GameObject source && (source.activeSelf || source == original))
                    ((GameObject)pair.Value).SetActive(true);
            }

            return copy;
        }

        private static GameObject Copy(GameObject source, Dictionary<Object, Object> copies)
        {
            GameObject copy = new GameObject(source.name);
            copy.SetActive(false);
            copies[source] = copy;
            copies[source.transform] = copy.transform;

            foreach (Component component in source.GetComponents<Component>())
            {
                if (!(component is Transform))
                    copies[component] = copy.AddComponent(component.GetType());
            }

            foreach (Transform child in source.transform)
                Copy(child.gameObject, copies).transform.SetParent(copy.transform);

            return copy;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return Engine.scene.Where(go => go.activeSelf)
                .Select(go => go.GetComponent<T>())
                .FirstOrDefault(c => c != null);
        }
    }

    public class GameObject : Object
    {
        private readonly List<Component> components = new List<Component>();

        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = (Transform)AddComponent(typeof(Transform));
            Engine.scene.Add(this);
        }

        /// <summary>
        /// Activating sends Awake (the first time) and OnEnable to the scripts; deactivating sends OnDisable.
        /// </summary>
        public void SetActive(bool value)
        {
            if (activeSelf == value)
                return;

            activeSelf = value;

            // Only this object's own scripts get messages, unlike Unity, where activating or
            // deactivating a parent also wakes or disables the scripts of its active children.
            foreach (MonoBehaviour behaviour in GetComponents<MonoBehaviour>())
            {
                if (value)
                    Wake(behaviour);
                else if (behaviour.awoken && behaviour.enabled)
                    Engine.Send(behaviour, "OnDisable");
            }
        }

        private static void Wake(MonoBehaviour behaviour)
        {
            if (!behaviour.awoken)
            {
                behaviour.awoken = true;
                Engine.Send(behaviour, "Awake");
            }

            if (behaviour.enabled)
                Engine.Send(behaviour, "OnEnable");
        }

        public Component AddComponent(Type type)
        {
            Component component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);

            if (activeSelf && component is MonoBehaviour behaviour)
                Wake(behaviour);

            return component;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public T[] GetComponents<T>()
        {
            return components.OfType<T>().ToArray();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> found = new List<T>();

            if (includeInactive || activeSelf)
            {
                found.AddRange(GetComponents<T>());

                foreach (Transform child in transform)
                    found.AddRange(child.gameObject.GetComponentsInChildren<T>(includeInactive));
            }

            return found.ToArray();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public override string name
        {
            get => gameObject.name;
            set => gameObject.name = value;
        }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.GetComponent<T>();

                if (found != null)
                    return found;
            }

            return default;
        }
    }

    public class Transform : Component, IEnumerable
    {
        private readonly List<Transform> children = new List<Transform>();

        public Transform parent { get; private set; }

        public void SetParent(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            parent?.children.Add(this);
        }

        public void SetSiblingIndex(int index)
        {
            parent.children.Remove(this);
            parent.children.Insert(Math.Min(index, parent.children.Count), this);
        }

        public int GetSiblingIndex() => parent == null ? 0 : parent.children.IndexOf(this);

        /// <summary>
        /// Walks a snapshot of the children, so a child destroyed inside the loop does not break it.
        /// </summary>
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// Setting this sends neither OnEnable nor OnDisable, unlike Unity, which sends them when a
        /// script on an active object is enabled or disabled.
        /// </summary>
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;

        /// <summary>
        /// Runs the coroutine to its end at once; WaitForSeconds really waits.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            try
            {
                Run(routine);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            return new Coroutine();
        }

        private static void Run(IEnumerator routine)
        {
            while (routine.MoveNext())
            {
                if (routine.Current is IEnumerator nested)
                    Run(nested);
                else if (routine.Current is WaitForSeconds wait)
                    Thread.Sleep(TimeSpan.FromSeconds(wait.seconds));
            }
        }
    }

    public class Coroutine
    {
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
        public static void LogException(Exception exception) => LogError(exception.GetType().Name + ": " + exception.Message);
    }

    public static class Application
    {
        /// <summary>
        /// Settable here so the start can point it at a folder; in Unity it is read-only.
        /// </summary>
        public static string persistentDataPath { get; set; }
    }

    /// <summary>
    /// Gives the prefabs that the start registered under their paths.
    /// </summary>
    public static class Resources
    {
        private static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        public static void Register(string path, Object asset) => assets[path] = asset;

        public static T Load<T>(string path) where T : Object
        {
            return assets.TryGetValue(path, out Object asset) ? asset as T : null;
        }
    }

    public static class Mathf
    {
        public static float Clamp01(float value) => Math.Clamp(value, 0f, 1f);
    }

    public static class Random
    {
        private static readonly System.Random random = new System.Random();

        /// <summary>
        /// NextDouble never reaches 1, so max is never returned, unlike Unity's float Range, which
        /// includes max.
        /// </summary>
        public static float Range(float min, float max) => min + (float)random.NextDouble() * (max - min);
    }

    public static class JsonUtility
    {
        /// <summary>
        /// Newtonsoft also reads top-level arrays such as the playlists index and maps properties,
        /// which Unity's JsonUtility does not.
        /// </summary>
        public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json);
        public static string ToJson(object obj) => JsonConvert.SerializeObject(obj);
    }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    public class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max) { }
    }

    public class SerializeField : Attribute
    {
    }

    public class AudioClip : Object
    {
    }

    /// <summary>
    /// A sound device stand-in: prints which source plays which clip at what time and pitch, and which stops.
    /// </summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool playOnAwake = true;
        public bool loop;
        public float pitch = 1f;

        private string Label => name + " source " + (Array.IndexOf(GetComponents<AudioSource>(), this) + 1);

        public void PlayScheduled(double time)
        {
            Debug.Log($"{Label} plays {clip.name} at {time} pitch {pitch}");
        }

        public void Stop()
        {
            Debug.Log(Label + " stops");
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent<T0>
    {
        private readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) => listeners.Add(call);

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> listener in listeners.ToArray())
                listener(arg0);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>
        /// Only logs the scene's name: the start keeps the objects it built.
        /// </summary>
        public static void LoadScene(string sceneName) => Debug.Log("Loading scene: " + sceneName);
    }
}
