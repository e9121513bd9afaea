// Stand-in for Unity written for this project: application, screen, logging, saved preferences and JSON.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine
{
    public static class Application
    {
        static string _persistentDataPath = Path.Combine(Path.GetTempPath(), "unity-standin", "persistent");
        static bool _pathMade;

        // Set by the host; the folder is created when first asked for.
        public static string persistentDataPath
        {
            get
            {
                if (!_pathMade && !string.IsNullOrEmpty(_persistentDataPath)) {
                    Directory.CreateDirectory(_persistentDataPath);
                    _pathMade = true;
                }
                return _persistentDataPath;
            }
            set
            {
                _persistentDataPath = value;
                _pathMade = false;
            }
        }

        public static string version { get; set; } = "1.0";
        public static bool isMobilePlatform { get; set; }
        public static int targetFrameRate { get; set; } = -1;

        // Set by Quit for the host to read.
        public static bool QuitRequested { get; set; }

        /// <summary>
        /// This only writes the URL to the console. Unity hands the URL to the system to open.
        /// </summary>
        public static void OpenURL(string url) => Console.WriteLine("OpenURL: " + url);
        /// <summary>
        /// Nothing stops here, and play goes on until the host reads the flag. Unity closes the
        /// player.
        /// </summary>
        public static void Quit() => QuitRequested = true;
    }

    public enum ScreenOrientation
    {
        LandscapeLeft = 3,
        AutoRotation = 5
    }

    public struct RefreshRate
    {
        public uint numerator;
        public uint denominator;
        public double value => denominator == 0 ? 0 : (double)numerator / denominator;
    }

    public struct Resolution
    {
        public int width;
        public int height;
        public RefreshRate refreshRateRatio;
    }

    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        public static bool fullScreen { get; set; } = true;
        public static Resolution currentResolution { get; set; } =
            new Resolution { width = 1920, height = 1080, refreshRateRatio = new RefreshRate { numerator = 60, denominator = 1 } };

        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
        public static bool autorotateToPortrait { get; set; } = true;
        public static bool autorotateToPortraitUpsideDown { get; set; } = true;
        public static bool autorotateToLandscapeLeft { get; set; } = true;
        public static bool autorotateToLandscapeRight { get; set; } = true;

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            // Width, height and fullScreen change at once. In Unity the switch happens at the end
            // of the frame, so the old values are read until then.
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }
    }

    public static class SystemInfo
    {
        /// <summary>
        /// This is the memory the .NET garbage collector reports as available, in megabytes, which
        /// can be less than the installed RAM that Unity reports.
        /// </summary>
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
        /// <summary>
        /// This is a fixed value, not the device's figure as in Unity.
        /// </summary>
        public static int graphicsMemorySize => 2048;
        public static int processorCount => Environment.ProcessorCount;
        /// <summary>
        /// This is a fixed value, not the processor's measured frequency as in Unity.
        /// </summary>
        public static int processorFrequency => 2400;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(Text(message));
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + Text(message));
        public static void LogError(object message) => Console.WriteLine("Error: " + Text(message));
        public static void LogException(Exception exception) => Console.WriteLine("Error: " + Text(exception));

        static string Text(object message) => message == null ? "Null" : message.ToString();
    }

    // Kept in "playerprefs.json" under Application.persistentDataPath, written on every change.
    public static class PlayerPrefs
    {
        const string FileName = "playerprefs.json";
        static readonly object _Lock = new object();
        static Dictionary<string, object> _Values;
        static string _LoadedFrom;

        public static int GetInt(string key, int defaultValue = 0)
        {
            lock (_Lock) return Values.TryGetValue(key, out var value) && value is int i ? i : defaultValue;
        }

        public static string GetString(string key, string defaultValue = "")
        {
            lock (_Lock) return Values.TryGetValue(key, out var value) && value is string s ? s : defaultValue;
        }

        public static bool HasKey(string key)
        {
            lock (_Lock) return Values.ContainsKey(key);
        }

        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value ?? "");

        /// <summary>
        /// Every set already writes the file, so this only rewrites it. Unity keeps changes in
        /// memory until Save or quit.
        /// </summary>
        public static void Save()
        {
            lock (_Lock) Write();
        }

        static void Set(string key, object value)
        {
            lock (_Lock) {
                Values[key] = value;
                Write();
            }
        }

        // Loaded on first use, and again whenever persistentDataPath has changed.
        static Dictionary<string, object> Values
        {
            get
            {
                var folder = Application.persistentDataPath;
                if (_Values != null && _LoadedFrom == folder) return _Values;
                _Values = new Dictionary<string, object>();
                _LoadedFrom = folder;
                var path = Path.Combine(folder, FileName);
                if (!File.Exists(path)) return _Values;
                try {
                    using var document = JsonDocument.Parse(File.ReadAllText(path));
                    foreach (var property in document.RootElement.EnumerateObject()) {
                        if (property.Value.ValueKind == JsonValueKind.String) _Values[property.Name] = property.Value.GetString();
                        else if (property.Value.ValueKind == JsonValueKind.Number && property.Value.TryGetInt32(out var i)) _Values[property.Name] = i;
                    }
                }
                catch (Exception e) when (e is JsonException || e is InvalidOperationException || e is IOException) {
                    Debug.LogWarning("PlayerPrefs: could not read " + path + ": " + e.Message);
                }
                return _Values;
            }
        }

        static void Write()
        {
            var values = Values;
            Directory.CreateDirectory(_LoadedFrom);
            var path = Path.Combine(_LoadedFrom, FileName);
            using (var stream = File.Create(path + ".tmp"))
            using (var writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping })) {
                writer.WriteStartObject();
                foreach (var pair in values) {
                    if (pair.Value is int i) writer.WriteNumber(pair.Key, i);
                    else writer.WriteString(pair.Key, (string)pair.Value);
                }
                writer.WriteEndObject();
            }
            File.Move(path + ".tmp", path, true);
        }
    }

    // Unity's rules: the public and [SerializeField] fields of [Serializable] types (properties ignored),
    // nested serializable types, arrays and lists, enums as numbers.
    public static class JsonUtility
    {
        static readonly JsonSerializerOptions _Options = MakeOptions(false);
        static readonly JsonSerializerOptions _PrettyOptions = MakeOptions(true);

        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            return JsonSerializer.Serialize(obj, obj.GetType(), prettyPrint ? _PrettyOptions : _Options);
        }

        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrWhiteSpace(json)) return default;
            return (T)JsonSerializer.Deserialize(json, typeof(T), _Options);
        }

        static JsonSerializerOptions MakeOptions(bool pretty)
        {
            var resolver = new DefaultJsonTypeInfoResolver();
            resolver.Modifiers.Add(UseFields);
            return new JsonSerializerOptions {
                IncludeFields = true,
                WriteIndented = pretty,
                IndentSize = 4,
                Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
                NumberHandling = JsonNumberHandling.AllowReadingFromString | JsonNumberHandling.AllowNamedFloatingPointLiterals,
                AllowTrailingCommas = true,
                ReadCommentHandling = JsonCommentHandling.Skip,
                TypeInfoResolver = resolver
            };
        }

        static void UseFields(JsonTypeInfo info)
        {
            if (info.Kind != JsonTypeInfoKind.Object) return;
            var type = info.Type;
            info.Properties.Clear();
            var chain = new List<Type>();
            for (var t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType) chain.Insert(0, t);
            var names = new HashSet<string>();
            foreach (var t in chain) {
                foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                    if (field.IsInitOnly || field.IsDefined(typeof(NonSerializedAttribute))) continue;
                    if (!field.IsPublic && !field.IsDefined(typeof(SerializeField))) continue;
                    if (!CanSerialize(field.FieldType) || !names.Add(field.Name)) continue;
                    var property = info.CreateJsonPropertyInfo(field.FieldType, field.Name);
                    var f = field;
                    property.Get = obj => Blank(f.GetValue(obj), f.FieldType);
                    property.Set = (obj, value) => f.SetValue(obj, value);
                    info.Properties.Add(property);
                }
            }
            if (type.IsValueType) {
                info.CreateObject = () => Activator.CreateInstance(type);
            }
            else if (!type.IsAbstract) {
                if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null) {
                    info.CreateObject = () => Activator.CreateInstance(type, true);
                }
                else {
                    info.CreateObject = () => RuntimeHelpers.GetUninitializedObject(type);
                }
            }
        }

        // Unity writes a missing string, array or list as an empty one.
        static object Blank(object value, Type type)
        {
            if (value != null) return value;
            if (type == typeof(string)) return "";
            if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(type);
            return null;
        }

        static bool CanSerialize(Type type)
        {
            if (type.IsArray) return type.GetArrayRank() == 1 && CanSerializeElement(type.GetElementType());
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return CanSerializeElement(type.GetGenericArguments()[0]);
            return CanSerializeElement(type);
        }

        static bool CanSerializeElement(Type type)
        {
            if (type.IsPrimitive || type.IsEnum || type == typeof(string)) return true;
            if (type.IsArray || type.IsInterface || type.IsAbstract || type.IsPointer || type.ContainsGenericParameters) return false;
            if (typeof(Object).IsAssignableFrom(type)) return false;
            if (type.Namespace != null && type.Namespace.StartsWith("System")) return false;
            return type.IsDefined(typeof(SerializableAttribute), false);
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : Attribute
    {
        public readonly string header;
        public HeaderAttribute(string header) { this.header = header; }
    }
}

namespace UnityEngine.Analytics
{
    public static class AnalyticsSessionInfo
    {
        static string _Id, _Folder;

        // One id per data folder, made once and kept in the file "userid" there.
        public static string userId
        {
            get
            {
                var folder = Application.persistentDataPath;
                if (_Id != null && _Folder == folder) return _Id;
                var path = Path.Combine(folder, "userid");
                var id = File.Exists(path) ? File.ReadAllText(path).Trim() : "";
                if (id.Length == 0) {
                    id = Guid.NewGuid().ToString("N");
                    File.WriteAllText(path, id);
                }
                _Id = id;
                _Folder = folder;
                return id;
            }
        }
    }
}
