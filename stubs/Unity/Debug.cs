// Stand-in for the Unity engine: Debug (printed to standard output and raised on
// Application.logMessageReceived), Application, and the asset loading of Resources and JsonUtility.
// Assets are the JSON files under <dataPath>/Resources, read by JsonUtility's rules; a field that
// refers to another asset holds that asset's Resources path.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public interface ILogger
    {
        void Log(LogType logType, object message);
    }

    public static class Debug
    {
        private static readonly object gate = new object();
        private static bool dispatching;

        public static ILogger unityLogger { get; } = new ConsoleLogger();

        public static void Log(object message) => Write(LogType.Log, message);
        /// <summary>
        /// The context object is dropped, as in every overload here; Unity uses it to link the
        /// message to that object in the Editor.
        /// </summary>
        public static void Log(object message, Object context) => Write(LogType.Log, message);
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogError(object message, Object context) => Write(LogType.Error, message);
        public static void LogException(Exception exception) => Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace);
        public static void LogException(Exception exception, Object context) => LogException(exception);

        private static void Write(LogType type, object message, string stackTrace = "")
        {
            string text = message?.ToString() ?? "Null";
            lock (gate)
            {
                Console.WriteLine(type == LogType.Log ? text : $"{type}: {text}");
                if (dispatching) return;
                dispatching = true;
                try { Application.Raise(text, stackTrace ?? "", type); }
                finally { dispatching = false; }
            }
        }

        private sealed class ConsoleLogger : ILogger
        {
            public void Log(LogType logType, object message) => Write(logType, message);
        }
    }

    public enum RuntimePlatform { LinuxPlayer }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        public static string dataPath => Engine.DataPath;
        /// <summary>
        /// The folder holding dataPath, unlike Unity, which gives a per-user folder outside the
        /// game's install.
        /// </summary>
        public static string persistentDataPath => Path.GetDirectoryName(Engine.DataPath);
        public static string unityVersion => "stand-in";
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        /// <summary>
        /// Fixed values: Unity's isPlaying is false in the Editor outside Play mode, and its
        /// platform reflects the real build.
        /// </summary>
        public static bool isPlaying => true;

        public static void Quit() => Engine.Quit();

        internal static void Raise(string condition, string stackTrace, LogType type) => logMessageReceived?.Invoke(condition, stackTrace, type);
    }

    public static class Resources
    {
        internal static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object Load(string path, Type type)
        {
            if (string.IsNullOrEmpty(path)) return null;
            // The cache is keyed by path alone, so a later Load of that path with another type
            // gets the first object, or null through the generic cast; Unity looks up by the asked
            // type.
            if (cache.TryGetValue(path, out Object cached)) return cached;
            string file = Path.Combine(Application.dataPath, "Resources", path + ".json");
            if (!File.Exists(file)) return null;
            JObject json = JObject.Parse(File.ReadAllText(file));
            Object asset;
            if (type == typeof(AudioClip))
            {
                float length = json.Value<float?>("length") ?? 1f;
                asset = AudioClip.Create(Path.GetFileName(path), (int)(length * AudioClip.AssetFrequency), 1, AudioClip.AssetFrequency, false);
            }
            else
            {
                asset = (Object)Activator.CreateInstance(type, true);
                JsonUtility.Populate(json, asset);
            }
            asset.name = Path.GetFileName(path);
            cache[path] = asset;
            Engine.SendMessage(asset, "OnEnable");
            return asset;
        }
    }

    public static class JsonUtility
    {
        public static T FromJson<T>(string json)
        {
            object target = Activator.CreateInstance(typeof(T), true);
            Populate(JObject.Parse(json), target);
            return (T)target;
        }

        internal static void Populate(JObject json, object target)
        {
            for (Type type = target.GetType(); type != null && type != typeof(object) && type != typeof(Object); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    bool serialized = field.IsPublic ? !field.IsDefined(typeof(NonSerializedAttribute)) : field.IsDefined(typeof(SerializeField));
                    if (!serialized || !json.TryGetValue(field.Name, out JToken token)) continue;
                    field.SetValue(target, Convert(token, field.FieldType));
                }
            }
        }

        private static object Convert(JToken token, Type type)
        {
            if (token.Type == JTokenType.Null) return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (typeof(Object).IsAssignableFrom(type)) return Resources.Load((string)token, type);
            if (type.IsEnum) return token.Type == JTokenType.String ? Enum.Parse(type, (string)token) : Enum.ToObject(type, (int)token);
            if (type == typeof(string) || type.IsPrimitive) return token.ToObject(type);
            if (type.IsArray)
            {
                Type element = type.GetElementType();
                JToken[] items = token.Children().ToArray();
                Array array = Array.CreateInstance(element, items.Length);
                for (int i = 0; i < items.Length; i++) array.SetValue(Convert(items[i], element), i);
                return array;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (JToken item in token.Children()) list.Add(Convert(item, type.GetGenericArguments()[0]));
                return list;
            }
            // Any class type is filled field by field, whereas Unity's JsonUtility skips fields
            // whose class lacks [Serializable].
            object value = Activator.CreateInstance(type, true);
            Populate((JObject)token, value);
            return value;
        }
    }
}
