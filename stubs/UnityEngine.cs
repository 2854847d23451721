// Stand-in for the Unity engine, which cannot run here: only the members that the game's scripts,
// the start program and the tests call, plus a frame runner (Engine) that does the engine's loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        public virtual string name { get; set; }

        /// <summary>
        /// Only this conversion sees destruction in this stub: a destroyed object still compares
        /// unequal to null with ==, while Unity makes == null true for it too.
        /// </summary>
        public static implicit operator bool(Object mObject) => mObject != null && !mObject.destroyed;

        public static T Instantiate<T>(T original) where T : Object
        {
            GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject clone = CloneTree(source, map);
            clone.name = source.name + "(Clone)";
            // References that lead inside the cloned hierarchy point at the clones.
            foreach (Component copy in map.Values.OfType<Component>())
            {
                for (Type t = copy.GetType(); t != typeof(Component); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.GetValue(copy) is Object value && map.TryGetValue(value, out Object target))
                        {
                            f.SetValue(copy, target);
                        }
                    }
                }
            }
            // Awake runs on every cloned behaviour, even under inactive objects, while Unity runs
            // it only on active ones.
            foreach (MonoBehaviour behaviour in map.Values.OfType<MonoBehaviour>())
            {
                behaviour.Call("Awake");
            }
            return original is GameObject ? (T)(Object)clone : (T)map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            GameObject clone = new GameObject(source.name);
            clone.active = source.active;
            clone.transform.localPosition = source.transform.localPosition;
            clone.transform.localScale = source.transform.localScale;
            map[source] = clone;
            map[source.transform] = clone.transform;
            foreach (Component component in source.components.Where(c => !(c is Transform)))
            {
                // MemberwiseClone lets the copy share lists and arrays with the original, while
                // Unity gives the clone its own copies of serialized fields.
                Component copy = component.Copy();
                copy.gameObject = clone;
                clone.components.Add(copy);
                map[component] = copy;
            }
            foreach (Transform child in source.transform.children)
            {
                CloneTree(child.gameObject, map).transform.SetParent(clone.transform, false);
            }
            return clone;
        }

        public static void Destroy(Object mObject)
        {
            Engine.pendingDestroys.Add(mObject);
        }

        public static void DestroyImmediate(Object mObject)
        {
            if (!mObject)
            {
                return;
            }
            mObject.destroyed = true;
            if (mObject is GameObject gameObject)
            {
                gameObject.transform.SetParent(null, false);
                Engine.objects.Remove(gameObject);
                foreach (Component component in gameObject.components)
                {
                    component.destroyed = true;
                }
                foreach (Transform child in gameObject.transform.children.ToList())
                {
                    DestroyImmediate(child.gameObject);
                }
            }
            else if (mObject is Component component)
            {
                component.gameObject.components.Remove(component);
            }
        }
    }

    public class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        internal bool active = true;
        public Transform transform { get; }

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            Engine.objects.Add(this);
        }

        public GameObject gameObject => this;
        public bool activeSelf => active;
        internal bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            // Only the flag changes in this stub; Unity also calls OnEnable, OnDisable and a
            // pending Awake.
            active = value;
        }

        public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            components.Add(component);
            if (component is MonoBehaviour behaviour && activeInHierarchy)
            {
                behaviour.Call("Awake");
            }
            return component;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
        internal Component Copy() => (Component)MemberwiseClone();
    }

    public class Transform : Component
    {
        internal List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Vector3 localScale = new Vector3(1f, 1f, 1f);
        public Transform parent { get; private set; }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        /// <summary>
        /// Only offsets are added, with no parent rotation or scale, unlike Unity's full transform.
        /// </summary>
        public Vector3 position
        {
            get => parent == null ? localPosition : parent.position + localPosition;
            set => localPosition = parent == null ? value : value - parent.position;
        }

        public void SetParent(Transform mParent, bool worldPositionStays = true)
        {
            Vector3 world = position;
            parent?.children.Remove(this);
            parent = mParent;
            parent?.children.Add(this);
            if (worldPositionStays)
            {
                position = world;
            }
        }
    }

    public class MonoBehaviour : Component
    {
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        internal bool started;

        internal void Call(string method)
        {
            (Type, string) key = (GetType(), method);
            if (!methods.TryGetValue(key, out MethodInfo info))
            {
                methods[key] = info = GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
            }
            info?.Invoke(this, null);
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine { routine = routine, owner = this };
            coroutine.Step();
            return coroutine;
        }
    }

    public class Coroutine
    {
        internal IEnumerator routine;
        internal MonoBehaviour owner;
        internal float resumeTime = -1f;
        internal int resumeFrame;

        internal void Step()
        {
            Engine.coroutines.Remove(this);
            // A coroutine here stops only when its owner is destroyed, while Unity also stops it
            // when the object is deactivated.
            if (!owner || !routine.MoveNext())
            {
                return;
            }
            // Any yield other than WaitForSeconds resumes next frame, including a yielded
            // Coroutine, which Unity would wait for to finish.
            resumeTime = routine.Current is WaitForSeconds wait ? Time.time + wait.seconds : -1f;
            resumeFrame = Engine.frameCount + 1;
            Engine.coroutines.Add(this);
        }
    }

    public class WaitForSeconds
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    /// <summary>The engine's loop, which only this stand-in has: one call runs one frame.</summary>
    public static class Engine
    {
        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<Coroutine> coroutines = new List<Coroutine>();
        internal static List<Object> pendingDestroys = new List<Object>();
        internal static int frameCount;
        static bool tapped;

        /// <summary>A tap on the screen: Input.GetMouseButtonDown(0) is true during the next frame.</summary>
        public static void Tap() { tapped = true; }

        public static void RunFrame(float deltaTime)
        {
            frameCount++;
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            Input.mouseDown = tapped;
            tapped = false;
            List<MonoBehaviour> behaviours = objects.Where(o => o.activeInHierarchy)
                .SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList();
            foreach (MonoBehaviour behaviour in behaviours.Where(b => !b.started))
            {
                behaviour.started = true;
                behaviour.Call("Start");
            }
            foreach (MonoBehaviour behaviour in behaviours.Where(b => b))
            {
                // LateUpdate and FixedUpdate are never called, and there is no physics, so a
                // Rigidbody does not move as in Unity.
                behaviour.Call("Update");
            }
            foreach (Coroutine coroutine in coroutines.ToList())
            {
                if (coroutine.resumeTime < 0 ? frameCount >= coroutine.resumeFrame : Time.time >= coroutine.resumeTime)
                {
                    coroutine.Step();
                }
            }
            DG.Tweening.DOTween.Step(deltaTime);
            foreach (Object dead in pendingDestroys.ToList())
            {
                Object.DestroyImmediate(dead);
            }
            pendingDestroys.Clear();
            Input.mouseDown = false;
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
    }

    public static class Input
    {
        internal static bool mouseDown;
        public static bool GetMouseButtonDown(int button) => button == 0 && mouseDown;
    }

    public static class Mathf
    {
        public static float Abs(float f) => Math.Abs(f);
        public static int FloorToInt(float f) => (int)Math.Floor(f);
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();
        public static float Range(float min, float max) => min + (float)random.NextDouble() * (max - min);
        public static int Range(int min, int max) => random.Next(min, max);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z = 0f) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color red => new Color(1f, 0f, 0f);
        public static Color white => new Color(1f, 1f, 1f);
        public static Color yellow => new Color(1f, 0.92f, 0.016f);
    }

    public class Texture : Object { }
    public class AudioClip : Object { }
    public class Camera : Component { }
    public class Rigidbody : Component { }
    public class BoxCollider : Component { }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        /// <summary>
        /// isPlaying stays true forever in this stub, while in Unity it turns false once the
        /// particles end.
        /// </summary>
        public void Play() { isPlaying = true; }
    }

    /// <summary>A sound device that plays nothing aloud: it keeps its state and what was played.</summary>
    public class AudioSource : Component
    {
        public AudioClip clip;
        public bool loop;
        public bool isPlaying { get; private set; }
        public List<AudioClip> played = new List<AudioClip>();

        public void Play() { isPlaying = true; played.Add(clip); }
        public void Stop() { isPlaying = false; }
        public void Pause() { isPlaying = false; }
        /// <summary>
        /// Never turns false when a clip would end, and UnPause reports playing whenever a clip is
        /// set, even after Stop, while Unity resumes only a paused source.
        /// </summary>
        public void UnPause() { isPlaying = clip != null; }
        public void PlayOneShot(AudioClip mClip, float volumeScale) { played.Add(mClip); }
    }

    public static class Resources
    {
        /// <summary>The art is not in this repository: a blank placeholder named after the path.</summary>
        public static T Load<T>(string path) where T : Object, new()
        {
            // Never returns null, unlike Unity when no asset exists at the path.
            T asset = new T();
            if (asset is Component component)
            {
                component.gameObject = new GameObject(path);
                component.gameObject.components.Add(component);
            }
            else
            {
                asset.name = path;
            }
            return asset;
        }

        public static void UnloadAsset(Object assetToUnload) { }
    }

    public static class Application
    {
        public static string persistentDataPath
        {
            get
            {
                string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "ArcadeRunner");
                Directory.CreateDirectory(path);
                return path;
            }
        }
    }

    /// <summary>Saved in PlayerPrefs.txt (lines key=value) in the data folder, written by Save().</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;
        static string path;

        static Dictionary<string, string> Values
        {
            get
            {
                string file = Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");
                if (values == null || path != file)
                {
                    path = file;
                    values = File.Exists(file) ? File.ReadAllLines(file).Where(l => l.Contains('='))
                        .ToDictionary(l => l.Substring(0, l.IndexOf('=')), l => l.Substring(l.IndexOf('=') + 1)) : new Dictionary<string, string>();
                }
                return values;
            }
        }

        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out string v) && int.TryParse(v, out int i) ? i : defaultValue;
        public static void SetInt(string key, int value) { Values[key] = value.ToString(); }
        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out string v) ? v : defaultValue;
        public static void SetString(string key, string value) { Values[key] = value; }
        /// <summary>
        /// Nothing reaches the file without Save, while Unity also writes PlayerPrefs when the
        /// application quits.
        /// </summary>
        public static void Save()
        {
            Dictionary<string, string> saved = Values;
            File.WriteAllLines(path, saved.Select(p => p.Key + "=" + p.Value));
        }
    }

    /// <summary>The platform's sign-in and leaderboard service: nobody is signed in here.</summary>
    public static class Social
    {
        public static LocalUser localUser = new LocalUser();
        public static void ReportScore(long score, string board, Action<bool> callback) { callback(false); }
    }

    public class LocalUser
    {
        public bool authenticated => false;
        public string userName => string.Empty;
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;
    }

    public static class SceneManager
    {
        static Scene active;
        public static Scene GetActiveScene() => active;

        /// <summary>Loading a scene destroys the objects of the one before.</summary>
        public static void LoadScene(string sceneName)
        {
            foreach (GameObject gameObject in Engine.objects.ToList())
            {
                Object.DestroyImmediate(gameObject);
            }
            Engine.coroutines.Clear();
            Engine.pendingDestroys.Clear();
            DG.Tweening.DOTween.tweens.Clear();
            active = new Scene { name = sceneName };
        }
    }
}

namespace UnityEngine.UI
{
    public class Text : Component
    {
        public string text = string.Empty;
        public Color color;
    }

    public class Image : Component
    {
        public Color color;
    }

    public class InputField : Component
    {
        public string text = string.Empty;
        public SubmitEvent onEndEdit = new SubmitEvent();

        public class SubmitEvent
        {
            readonly List<Action<string>> listeners = new List<Action<string>>();
            public void AddListener(Action<string> call) { listeners.Add(call); }
            public void Invoke(string value) { listeners.ForEach(l => l(value)); }
        }
    }
}
