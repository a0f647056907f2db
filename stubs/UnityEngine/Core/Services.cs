// Stand-in for the engine's services (UnityEngine): Time paced by the loop, Debug and Application
// printing to standard output, PlayerPrefs kept in a file in the data folder, Resources read from
// the Resources folder beside the program, Screen, Cursor, RenderSettings and the attributes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.Audio;

namespace UnityEngine
{
    public static class Time
    {
        public static float time, deltaTime, unscaledTime, unscaledDeltaTime, fixedTime;
        public static float timeScale = 1, fixedDeltaTime = 0.02f;
        public static int frameCount;
        static readonly DateTime start = DateTime.UtcNow;
        public static float realtimeSinceStartup => (float)(DateTime.UtcNow - start).TotalSeconds;

        internal static void Advance(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            unscaledTime += dt;
            deltaTime = dt * timeScale;
            time += deltaTime;
        }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        static void Write(LogType type, string message, string stackTrace)
        {
            var tag = type switch { LogType.Log => "[log]", LogType.Warning => "[warning]", _ => "[error]" };
            Console.WriteLine(stackTrace.Length > 0 ? $"{tag} {message}\n{stackTrace}" : $"{tag} {message}");
            Application.RaiseLog(message, stackTrace, type);
        }

        public static void Log(object message) => Write(LogType.Log, message?.ToString() ?? "Null", "");
        public static void LogWarning(object message) => Write(LogType.Warning, message?.ToString() ?? "Null", "");
        public static void LogError(object message) => Write(LogType.Error, message?.ToString() ?? "Null", "");
        public static void LogException(Exception e) => Write(LogType.Exception, $"{e.GetType().Name}: {e.Message}", e.StackTrace ?? "");
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        static bool raising;

        /// <summary>As the engine does, an exception in a log handler is printed and not logged again.</summary>
        internal static void RaiseLog(string message, string stackTrace, LogType type)
        {
            if (raising) return;
            raising = true;
            try { logMessageReceived?.Invoke(message, stackTrace, type); }
            catch (Exception e) { Console.WriteLine($"[error] {e.GetType().Name}: {e.Message}\n{e.StackTrace}"); }
            finally { raising = false; }
        }

        /// <summary>The data folder comes from the GAME_DATA environment variable (default: ./data).</summary>
        public static string persistentDataPath
        {
            get
            {
                var path = Environment.GetEnvironmentVariable("GAME_DATA") is { Length: > 0 } p ? p : Path.Combine(Environment.CurrentDirectory, "data");
                Directory.CreateDirectory(path);
                return Path.GetFullPath(path);
            }
        }

        /// <summary>
        /// This only prints the address; Unity's OpenURL hands it to the system to open.
        /// </summary>
        public static void OpenURL(string url) => Console.WriteLine($"[open-url] {url}");
        /// <summary>
        /// This only sets Engine.quitting; Unity's Application.Quit ends the running player.
        /// </summary>
        public static void Quit() => Engine.quitting = true;
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;
        static string FilePath => Path.Combine(Application.persistentDataPath, "playerprefs.txt");

        static Dictionary<string, object> Values
        {
            get
            {
                if (values != null) return values;
                values = new Dictionary<string, object>();
                if (File.Exists(FilePath))
                    foreach (var line in File.ReadAllLines(FilePath))
                    {
                        var parts = line.Split('\t', 3);
                        if (parts.Length < 3) continue;
                        var key = Uri.UnescapeDataString(parts[1]);
                        var text = Uri.UnescapeDataString(parts[2]);
                        values[key] = parts[0] switch
                        {
                            "int" => int.Parse(text, CultureInfo.InvariantCulture),
                            "float" => float.Parse(text, CultureInfo.InvariantCulture),
                            _ => text,
                        };
                    }
                return values;
            }
        }

        /// <summary>
        /// Every Set rewrites the whole file at once through a temporary file, whereas Unity keeps
        /// changes in memory until PlayerPrefs.Save is called or the application quits.
        /// </summary>
        static void Set(string key, object value)
        {
            Values[key] = value;
            var temp = FilePath + ".tmp";
            File.WriteAllLines(temp, values.Select(kv =>
                $"{(kv.Value is int ? "int" : kv.Value is float ? "float" : "string")}\t{Uri.EscapeDataString(kv.Key)}\t{Uri.EscapeDataString(Convert.ToString(kv.Value, CultureInfo.InvariantCulture))}"));
            File.Move(temp, FilePath, true);
        }

        static T Get<T>(string key, T fallback) => Values.TryGetValue(key, out var v) && v is T t ? t : fallback;

        public static int GetInt(string key, int defaultValue = 0) => Get(key, defaultValue);
        public static float GetFloat(string key, float defaultValue = 0) => Get(key, defaultValue);
        public static string GetString(string key, string defaultValue = "") => Get(key, defaultValue);
        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value);
        public static bool HasKey(string key) => Values.ContainsKey(key);
    }

    public class ScriptableObject : Object { }

    public class TextAsset : Object
    {
        public string text { get; }
        public TextAsset(string text) { this.text = text; }
    }

    /// <summary>Files under Resources/ beside the program: text files as TextAsset, `*.asset` files
    /// (lines of `field: value`) read into the ScriptableObject type asked for, a `.mixer` placeholder
    /// as AudioMixer; and prefabs that the host registers by path.</summary>
    public static class Resources
    {
        static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");
        static readonly Dictionary<string, Object> loaded = new();

        public static T Load<T>(string path) where T : Object => Load(path) as T;

        /// <summary>One asset a path, as the engine's: every load returns the same object.</summary>
        public static Object Load(string path)
        {
            var prefab = Engine.Prefab(path);
            if (prefab != null) return prefab;
            if (loaded.TryGetValue(path, out var asset)) return asset;
            var dir = Path.GetDirectoryName(Path.Combine(Root, path));
            if (!Directory.Exists(dir)) return null;
            var file = Directory.GetFiles(dir, Path.GetFileName(path) + ".*").FirstOrDefault();
            return file == null ? null : loaded[path] = Read(file, null);
        }

        public static Object[] LoadAll(string path, Type type)
        {
            var dir = Path.Combine(Root, path);
            if (!Directory.Exists(dir)) return new Object[0];
            return Directory.GetFiles(dir).OrderBy(f => f, StringComparer.Ordinal).Select(f => Read(f, type)).Where(o => o != null && type.IsInstanceOfType(o)).ToArray();
        }

        static Object Read(string file, Type type)
        {
            var name = Path.GetFileNameWithoutExtension(file);
            Object result;
            switch (Path.GetExtension(file))
            {
                case ".mixer": result = new AudioMixer(name); break;
                case ".asset":
                    if (type == null || !typeof(ScriptableObject).IsAssignableFrom(type)) return null;
                    result = (Object)Activator.CreateInstance(type);
                    foreach (var line in File.ReadAllLines(file))
                    {
                        int colon = line.IndexOf(':');
                        var field = colon < 0 ? null : type.GetField(line[..colon].Trim(), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                        if (field != null) field.SetValue(result, Convert.ChangeType(line[(colon + 1)..].Trim(), field.FieldType, CultureInfo.InvariantCulture));
                    }
                    break;
                default: result = new TextAsset(File.ReadAllText(file)); break;
            }
            result.name = name;
            return result;
        }
    }

    public static class Screen
    {
        public static int width = 1920, height = 1080;
        public static FullScreenMode fullScreenMode = FullScreenMode.FullScreenWindow;
        public static bool fullScreen => fullScreenMode != FullScreenMode.Windowed;
        /// <summary>
        /// A fixed list of four sizes is returned whatever the display, unlike Unity, which reports
        /// the modes the monitor supports.
        /// </summary>
        public static Resolution[] resolutions => new[] { (1280, 720), (1600, 900), (1920, 1080), (2560, 1440) }
            .Select(r => new Resolution { width = r.Item1, height = r.Item2 }).ToArray();

        public static void SetResolution(int w, int h, bool fullscreen)
        {
            width = w; height = h;
            if (fullscreen != fullScreen) fullScreenMode = fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed;
        }
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static CursorLockMode lockState;
        public static bool visible = true;
    }

    public static class RenderSettings
    {
        public static Color fogColor;
        public static float reflectionIntensity = 1, ambientIntensity = 1;
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    /// <summary>
    /// The min and max arguments are dropped, so they cannot be read back, unlike Unity's
    /// RangeAttribute, which keeps them as fields; HeaderAttribute above likewise drops its text.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)] public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class CreateAssetMenuAttribute : Attribute { public string fileName, menuName; }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)] public sealed class RequireComponent : Attribute { public RequireComponent(Type type) { } }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public int buildIndex { get; }
        public string name { get; }
        internal Scene(int buildIndex, string name) { this.buildIndex = buildIndex; this.name = name; }
    }

    public static class SceneManager
    {
        public static event Events.UnityAction<Scene, LoadSceneMode> sceneLoaded;
        internal static void RaiseSceneLoaded(Scene scene) => sceneLoaded?.Invoke(scene, LoadSceneMode.Single);
        public static Scene GetActiveScene() => Engine.activeScene;
        public static void LoadScene(int buildIndex) => Engine.LoadScene(buildIndex);
    }
}

namespace UnityEngine.Serialization
{
    // Launcher imports this namespace and uses nothing from it; the attribute keeps it in being.
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class FormerlySerializedAsAttribute : Attribute { public FormerlySerializedAsAttribute(string oldName) { } }
}
