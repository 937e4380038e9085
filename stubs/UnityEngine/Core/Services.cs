// Stand-in for the engine services: ScriptableObject, Application, Debug, PlayerPrefs, Input, TextAsset and the script attributes.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Imitates engine services for code running outside the engine. ScriptableObject creation
    /// hands each new instance to Lifecycle for its Awake and OnEnable. Debug writes to the console
    /// and passes every message to Application.logMessageReceived. Input is fed by the host and
    /// latched once per frame in BeginFrame. Application.isPlaying and Quit share the quitting flag
    /// with PlayerLoop.
    /// </summary>
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        /// <summary>Creates the instance and calls its Awake and OnEnable, as the engine does.</summary>
        public static ScriptableObject CreateInstance(Type type)
        {
            if (type == null || !typeof(ScriptableObject).IsAssignableFrom(type) || type.IsAbstract)
            {
                Debug.LogError("Instance of " + type + " couldn't be created because it is not a concrete ScriptableObject type.");
                return null;
            }
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            Lifecycle.InitScriptableObject(so);
            return so;
        }
    }

    public enum LogType
    {
        Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4
    }

    public class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        /// <summary>True while the player loop is installed (PlayerLoop.Install / RunFrame).</summary>
        public static bool isPlaying { get; internal set; }
        /// <summary>
        /// The product name and version are fixed strings here, where the engine takes them from
        /// the project settings.
        /// </summary>
        public static string productName => "MapOperator";
        public static string version => "1.0";
        public static int targetFrameRate { get; set; } = -1;
        /// <summary>
        /// Both paths are subfolders of the system temp directory, created on every read, rather
        /// than the per-platform locations the engine uses.
        /// </summary>
        public static string persistentDataPath => Folder("persistent");
        public static string streamingAssetsPath => Folder("StreamingAssets");
        public static event Action quitting;

        /// <summary>Every Debug.Log* message, raised on the thread that logged it.</summary>
        public static event LogCallback logMessageReceived;

        private static string Folder(string name)
        {
            var path = Path.Combine(Path.GetTempPath(), productName, name);
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>Raises quitting and stops the player loop.</summary>
        public static void Quit()
        {
            // Only the first call raises quitting and clears isPlaying; later calls return at
            // once, and no process or window is closed as in a built engine player.
            if (PlayerLoop.s_Quitting) return;
            PlayerLoop.s_Quitting = true;
            quitting?.Invoke();
            isPlaying = false;
        }

        internal static void RaiseLog(string condition, string stackTrace, LogType type) => logMessageReceived?.Invoke(condition, stackTrace, type);
    }

    public class Debug
    {
        private static readonly object s_Lock = new object();
        public static void Log(object message) => Write(LogType.Log, message);
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogException(Exception exception) => Write(LogType.Exception, exception);

        private static void Write(LogType type, object message)
        {
            string text = message is Exception e ? e.GetType().Name + ": " + e.Message : message?.ToString() ?? "Null";
            string stack = message is Exception ex ? ex.ToString() : "";
            lock (s_Lock)
            {
                if (type == LogType.Log) Console.Out.WriteLine(text);
                else if (type == LogType.Warning) Console.Out.WriteLine("Warning: " + text);
                else Console.Error.WriteLine(type + ": " + (stack.Length > 0 ? stack : text));
            }
            // Handlers run on whichever thread logged, where the engine raises logMessageReceived
            // only on the main thread. The stack trace passed on is empty for everything but
            // exceptions, while the engine supplies one for every message.
            Application.RaiseLog(text, stack, type);
        }
    }

    /// <summary>In-memory preferences for the process.</summary>
    public class PlayerPrefs
    {
        private static readonly ConcurrentDictionary<string, object> s_Values = new ConcurrentDictionary<string, object>();
        public static bool HasKey(string key) => s_Values.ContainsKey(key);
        public static string GetString(string key, string defaultValue = "") => s_Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
    }

    /// <summary>
    /// Mouse input read by scripts. The host feeds it with SetMousePosition / SetMouseButton / AddMouseScroll between
    /// frames; presses and scrolls show in the next frame (Down/Up for that one frame).
    /// </summary>
    public class Input
    {
        private const int Buttons = 7;
        private static readonly bool[] s_Held = new bool[Buttons], s_Pressed = new bool[Buttons], s_Released = new bool[Buttons];
        private static readonly bool[] s_Down = new bool[Buttons], s_Up = new bool[Buttons], s_Current = new bool[Buttons];
        private static Vector2 s_PendingScroll;
        private static readonly object s_Lock = new object();
        public static Vector3 mousePosition { get; private set; }
        public static Vector2 mouseScrollDelta { get; private set; }
        public static bool GetMouseButton(int button) => s_Current[button];
        public static bool GetMouseButtonDown(int button) => s_Down[button];
        public static bool GetMouseButtonUp(int button) => s_Up[button];
        public static void SetMousePosition(Vector3 position) => mousePosition = position;

        public static void SetMouseButton(int button, bool pressed)
        {
            lock (s_Lock)
            {
                if (pressed && !s_Held[button]) s_Pressed[button] = true;
                if (!pressed && s_Held[button]) s_Released[button] = true;
                s_Held[button] = pressed;
            }
        }

        public static void AddMouseScroll(Vector2 delta)
        {
            lock (s_Lock) s_PendingScroll = new Vector2(s_PendingScroll.x + delta.x, s_PendingScroll.y + delta.y);
        }

        internal static void BeginFrame()
        {
            lock (s_Lock)
            {
                for (int i = 0; i < Buttons; i++)
                {
                    s_Down[i] = s_Pressed[i];
                    s_Up[i] = s_Released[i];
                    // If a press and a release both land between two frames, the button still
                    // reads as held for that one frame, alongside Down and Up.
                    s_Current[i] = s_Held[i] || s_Pressed[i];
                    s_Pressed[i] = s_Released[i] = false;
                }
                mouseScrollDelta = s_PendingScroll;
                s_PendingScroll = Vector2.zero;
            }
        }

        internal static void ResetState()
        {
            lock (s_Lock)
            {
                Array.Clear(s_Held);
                Array.Clear(s_Pressed);
                Array.Clear(s_Released);
                s_PendingScroll = Vector2.zero;
            }
            BeginFrame();
            mousePosition = Vector3.zero;
        }
    }

    public class TextAsset : Object
    {
        private readonly string m_Text;

        public TextAsset() : this("")
        {
        }

        public TextAsset(string text)
        {
            m_Text = text ?? "";
        }

        public string text => m_Text;
        public byte[] bytes => Encoding.UTF8.GetBytes(m_Text);
        public override string ToString() => text;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public abstract class PropertyAttribute : Attribute
    {
        public int order { get; set; }
    }

    public sealed class RangeAttribute : PropertyAttribute
    {
        public readonly float min, max;
        public RangeAttribute(float min, float max) => (this.min, this.max) = (min, max);
    }

    public class TooltipAttribute : PropertyAttribute
    {
        public readonly string tooltip;
        public TooltipAttribute(string tooltip) => this.tooltip = tooltip;
    }

    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = true)]
    public class HeaderAttribute : PropertyAttribute
    {
        public readonly string header;
        public HeaderAttribute(string header) => this.header = header;
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string menuName { get; set; }
        public string fileName { get; set; }
        public int order { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(Type requiredComponent) => m_Type0 = requiredComponent;
        public RequireComponent(Type requiredComponent, Type requiredComponent2) => (m_Type0, m_Type1) = (requiredComponent, requiredComponent2);

        public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3) =>
            (m_Type0, m_Type1, m_Type2) = (requiredComponent, requiredComponent2, requiredComponent3);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class HelpURLAttribute : Attribute
    {
        public HelpURLAttribute(string url) => URL = url;
        public string URL { get; }
    }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true, Inherited = false)]
    public class FormerlySerializedAsAttribute : Attribute
    {
        public FormerlySerializedAsAttribute(string oldName) => this.oldName = oldName;
        public string oldName { get; }
    }
}
