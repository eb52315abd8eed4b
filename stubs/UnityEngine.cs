// Stand-in for the Unity engine (UnityEngine): scene objects with a hierarchy, components,
// the lifecycle messages, Invoke on a clock that Time.Advance moves, and the small value types
// the game's scripts call. It is not Unity; the start (example/) plays the host's part with it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        string objectName;

        public virtual string name
        {
            get { return objectName; }
            set { objectName = value; }
        }

        /// <summary>
        /// Copies the original's object with its children; fields of the copies that point inside
        /// the copied hierarchy point at the copies. The copy is named "NAME(Clone)", its children
        /// keep their names. Active copies run OnEnable.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            // Only a component can be the original: a GameObject passed here fails this cast with
            // InvalidCastException, where Unity also copies GameObjects.
            GameObject source = ((Component)(Object)original).gameObject;
            var map = new Dictionary<Object, Object>();
            GameObject copy = CloneTree(source, parent, map);
            copy.name = source.name + "(Clone)";
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Key is Component)
                    CopyFields(pair.Key, pair.Value, map);
            }
            copy.EnableTree();
            return (T)map[original];
        }

        static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name);
            copy.transform.parent = parent;
            copy.SetActiveQuietly(source.activeSelf);
            map[source] = copy;
            map[source.transform] = copy.transform;
            foreach (Component component in source.components)
            {
                if (!(component is Transform))
                    map[component] = copy.AddComponent(component.GetType());
            }
            for (int i = 0; i < source.transform.childCount; i++)
                CloneTree(source.transform.GetChild(i).gameObject, copy.transform, map);
            return copy;
        }

        static void CopyFields(Object source, Object copy, Dictionary<Object, Object> map)
        {
            // Only public instance fields are copied, where Unity also copies private fields
            // marked SerializeField; no Awake runs on the copies either, unlike Unity.
            foreach (FieldInfo field in source.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
                field.SetValue(copy, Remap(field.GetValue(source), map));
        }

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value is Object obj)
                return map.TryGetValue(obj, out Object copy) ? copy : obj;
            return value;
        }

        /// <summary>
        /// The object and its children leave the scene and their invokes stop.
        /// </summary>
        public static void Destroy(Object obj)
        {
            // Only a GameObject is accepted, since a component fails this cast. It leaves at once
            // and gets no OnDisable or OnDestroy, and unlike Unity's destroyed objects it never
            // compares equal to null afterwards.
            GameObject gameObject = (GameObject)obj;
            gameObject.transform.parent = null;
            gameObject.DestroyTree();
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        bool active = true;

        public GameObject(string name)
        {
            this.name = name;
            // Every object gets a RectTransform, where Unity gives a plain Transform to objects
            // outside a canvas.
            components.Add(new RectTransform { gameObject = this });
        }

        public Transform transform
        {
            get { return (Transform)components[0]; }
        }

        public bool activeSelf
        {
            get { return active; }
        }

        /// <summary>
        /// Turning an inactive object on runs OnEnable of its MonoBehaviours.
        /// </summary>
        public void SetActive(bool value)
        {
            // Unlike Unity, turning off sends no OnDisable, and turning on sends OnEnable to this
            // object alone, not to its active children.
            bool enabling = value && !active;
            active = value;
            if (enabling)
                SendMessage("OnEnable");
        }

        internal void SetActiveQuietly(bool value)
        {
            active = value;
        }

        internal void EnableTree()
        {
            if (!active)
                return;
            SendMessage("OnEnable");
            for (int i = 0; i < transform.childCount; i++)
                transform.GetChild(i).gameObject.EnableTree();
        }

        internal void DestroyTree()
        {
            foreach (Component component in components)
            {
                if (component is MonoBehaviour behaviour)
                    Time.Cancel(behaviour, null);
            }
            for (int i = 0; i < transform.childCount; i++)
                transform.GetChild(i).gameObject.DestroyTree();
        }

        /// <summary>
        /// No lifecycle call: the host runs Awake, OnEnable and Start as a scene load does.
        /// </summary>
        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (Component component in components)
            {
                if (component is T found)
                    return found;
            }
            return default(T);
        }

        /// <summary>
        /// Calls the named method, private ones too, on every MonoBehaviour of this object.
        /// </summary>
        public void SendMessage(string methodName)
        {
            // A method that no component has is skipped silently, where Unity's default options
            // log an error.
            foreach (Component component in components.ToArray())
            {
                if (component is MonoBehaviour behaviour)
                    behaviour.Call(methodName);
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        public override string name
        {
            get { return gameObject.name; }
            set { gameObject.name = value; }
        }
    }

    public class Transform : Component
    {
        Transform parentTransform;
        readonly List<Transform> children = new List<Transform>();
        public Quaternion rotation;

        public Transform parent
        {
            get { return parentTransform; }
            set
            {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                parentTransform?.children.Add(this);
            }
        }

        public int childCount
        {
            get { return children.Count; }
        }

        public Transform GetChild(int index)
        {
            return children[index];
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta = new Vector2(100, 100);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition;
    }

    public class MonoBehaviour : Component
    {
        public void Invoke(string methodName, float time)
        {
            Time.Schedule(this, methodName, time, 0);
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            Time.Schedule(this, methodName, time, repeatRate);
        }

        public void CancelInvoke(string methodName)
        {
            Time.Cancel(this, methodName);
        }

        /// <summary>
        /// Runs a parameterless method by name; an exception in it is logged and play goes on.
        /// False when there is no such method.
        /// </summary>
        internal bool Call(string methodName)
        {
            for (Type type = GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
            {
                MethodInfo method = type.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public
                    | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (method == null)
                    continue;
                try
                {
                    method.Invoke(this, null);
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException);
                }
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// The stand-in clock: nothing moves it but Advance, which runs what falls due in time order.
    /// </summary>
    public static class Time
    {
        class Scheduled
        {
            public MonoBehaviour target;
            public string method;
            public double due, repeat;
            public long order;
        }

        static readonly List<Scheduled> schedule = new List<Scheduled>();
        static double now;
        static long order;

        internal static void Schedule(MonoBehaviour target, string method, double delay, double repeat)
        {
            schedule.Add(new Scheduled { target = target, method = method, due = now + delay, repeat = repeat, order = order++ });
        }

        internal static void Cancel(MonoBehaviour target, string method)
        {
            schedule.RemoveAll(s => s.target == target && (method == null || s.method == method));
        }

        public static void Advance(float seconds)
        {
            double end = now + seconds;
            while (true)
            {
                Scheduled next = null;
                foreach (Scheduled s in schedule)
                {
                    if (s.due <= end + 1e-6 && (next == null || s.due < next.due || (s.due == next.due && s.order < next.order)))
                        next = s;
                }
                if (next == null)
                    break;
                now = Math.Max(now, next.due);
                if (next.repeat > 0)
                {
                    next.due += next.repeat;
                    next.order = order++;
                }
                else
                {
                    schedule.Remove(next);
                }
                if (!next.target.Call(next.method))
                    Console.Error.WriteLine("Trying to Invoke method: " + next.target.GetType().Name + "." + next.method + " couldn't be called.");
            }
            now = end;
        }

        /// <summary>
        /// A new scene: the clock back at zero with nothing scheduled.
        /// </summary>
        public static void Reset()
        {
            schedule.Clear();
            now = 0;
        }
    }

    public static class Random
    {
        static System.Random generator = new System.Random();

        /// <summary>
        /// In [0, 1], 1 included.
        /// </summary>
        public static float value
        {
            get { return generator.Next((1 << 24) + 1) / (float)(1 << 24); }
        }

        /// <summary>
        /// An int in [min, max), max excluded.
        /// </summary>
        public static int Range(int min, int max)
        {
            return generator.Next(min, max);
        }

        public static void InitState(int seed)
        {
            generator = new System.Random(seed);
        }
    }

    public static class Mathf
    {
        public const float Rad2Deg = (float)(180 / Math.PI);

        public static float Atan2(float y, float x)
        {
            return (float)Math.Atan2(y, x);
        }

        public static int FloorToInt(float f)
        {
            return (int)Math.Floor(f);
        }
    }

    [Serializable]
    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public float magnitude
        {
            get { return (float)Math.Sqrt(x * x + y * y); }
        }

        public static Vector2 operator -(Vector2 a, Vector2 b)
        {
            return new Vector2(a.x - b.x, a.y - b.y);
        }

        public static implicit operator Vector2(Vector3 v)
        {
            return new Vector2(v.x, v.y);
        }
    }

    [Serializable]
    public struct Vector3
    {
        /// <summary>
        /// No z field: the constructor drops z, unlike Unity's Vector3.
        /// </summary>
        public float x, y;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
        }
    }

    /// <summary>
    /// Nothing here rotates.
    /// </summary>
    public struct Quaternion
    {
        /// <summary>
        /// The angles are ignored and the default value returned, where Unity builds the rotation.
        /// </summary>
        public static Quaternion Euler(float x, float y, float z)
        {
            return new Quaternion();
        }
    }

    [Serializable]
    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color black
        {
            get { return new Color(0, 0, 0); }
        }

        public static Color white
        {
            get { return new Color(1, 1, 1); }
        }
    }

    public class Sprite : Object
    {
    }

    public class AudioSource : Component
    {
        public bool mute;
    }

    public static class Screen
    {
        public static int height
        {
            // Fixed at 1920, where Unity reports the real screen height.
            get { return 1920; }
        }
    }

    public enum RuntimePlatform
    {
        LinuxPlayer
    }

    public static class Application
    {
        static string dataPath = Path.GetFullPath("save");

        /// <summary>
        /// Set by the host; not raised by anything but Quit.
        /// </summary>
        public static bool quitRequested;

        /// <summary>
        /// The host sets it; the folder is made when missing.
        /// </summary>
        public static string persistentDataPath
        {
            get
            {
                Directory.CreateDirectory(dataPath);
                return dataPath;
            }
            set { dataPath = Path.GetFullPath(value); }
        }

        public static string version
        {
            // Fixed at 1.0, where Unity gives the version set for the build.
            get { return "1.0"; }
        }

        public static RuntimePlatform platform
        {
            get { return RuntimePlatform.LinuxPlayer; }
        }

        public static void Quit()
        {
            // Nothing closes and only the flag is raised, where Unity ends the player.
            quitRequested = true;
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogException(Exception exception)
        {
            Console.Error.WriteLine(exception);
        }
    }

    /// <summary>
    /// Forwards to the active platform (Play Games once it is activated).
    /// </summary>
    public static class Social
    {
        /// <summary>
        /// Null until Play Games is activated, so any call below made before that throws
        /// NullReferenceException, where Unity falls back to a local platform.
        /// </summary>
        public static SocialPlatforms.ISocialPlatform Active { get; set; }

        public static SocialPlatforms.ILocalUser localUser
        {
            get { return Active.localUser; }
        }

        public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            Active.ReportProgress(achievementID, progress, callback);
        }

        public static void ReportScore(long score, string board, Action<bool> callback)
        {
            Active.ReportScore(score, board, callback);
        }

        public static void ShowAchievementsUI()
        {
            Active.ShowAchievementsUI();
        }

        public static void ShowLeaderboardUI()
        {
            Active.ShowLeaderboardUI();
        }
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        void Authenticate(Action<bool> callback);
    }

    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
        void ReportProgress(string achievementID, double progress, Action<bool> callback);
        void ReportScore(long score, string board, Action<bool> callback);
        void ShowAchievementsUI();
        void ShowLeaderboardUI();
    }
}

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// Menu.cs imports this namespace; nothing in it is called.
    /// </summary>
    public static class SceneManager
    {
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem
    {
        /// <summary>
        /// Always present here, where Unity gives null with no EventSystem in the scene;
        /// pixelDragThreshold starts at 0, not Unity's 10.
        /// </summary>
        public static EventSystem current { get; } = new EventSystem();
        public int pixelDragThreshold;
    }
}
