// Stand-in for the Unity engine: the running player, its log and its JSON, resources and events.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        LinuxEditor,
        Android,
        IPhonePlayer,
        OSXPlayer,
        WebGLPlayer
    }

    /// <summary>
    /// Plays the editor unless the environment variable UNITY_PLATFORM names a player platform.
    /// </summary>
    public static class Application
    {
        /// <summary>
        /// Unity gives platform, isEditor, version, absoluteURL and persistentDataPath as read-only
        /// values of the running player. This stub lets each one be set, and chooses the platform
        /// from the environment.
        /// </summary>
        public static RuntimePlatform platform { get; set; } =
            Enum.TryParse(Environment.GetEnvironmentVariable("UNITY_PLATFORM"), out RuntimePlatform player) ? player : RuntimePlatform.LinuxEditor;
        public static bool isEditor { get; set; } = platform == RuntimePlatform.LinuxEditor;
        public static string version { get; set; } = "1.0";
        public static string absoluteURL { get; set; } = string.Empty;
        public static string persistentDataPath { get; set; } = Path.GetTempPath();
    }

    public static class Debug
    {
        /// <summary>
        /// Writes to standard output, whereas Unity's Debug.Log writes to the editor console and
        /// the player log.
        /// </summary>
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }
    }

    /// <summary>
    /// Public fields and [SerializeField] fields, no properties, enums as numbers.
    /// </summary>
    public static class JsonUtility
    {
        private static readonly JsonSerializerSettings settings = new JsonSerializerSettings { ContractResolver = new FieldResolver() };

        public static T FromJson<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json, settings);
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            JsonConvert.PopulateObject(json, objectToOverwrite, settings);
        }

        public static string ToJson(object obj)
        {
            return JsonConvert.SerializeObject(obj, settings);
        }

        private class FieldResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                return objectType.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .Where(f => f.IsPublic || f.IsDefined(typeof(SerializeField), false))
                    .Cast<MemberInfo>().ToList();
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty property = base.CreateProperty(member, memberSerialization);
                property.Readable = property.Writable = true;
                return property;
            }
        }
    }

    /// <summary>
    /// Reads Resources/NAME.asset beside the build: its "  _field: value" lines set the serialized
    /// fields of a new instance. No such file gives null.
    /// </summary>
    public static class Resources
    {
        public static T Load<T>(string path) where T : Object
        {
            return (T) Load(path, typeof(T));
        }

        public static Object Load(string path)
        {
            return Load(path, null);
        }

        private static Object Load(string path, Type type)
        {
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".asset");
            if (!File.Exists(file))
            {
                return null;
            }
            // Without a type, this stub can only build a ScriptableObject class named like the
            // path and throws when there is none. Unity loads whatever asset lies at the path.
            type = type ?? AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => a.GetReferencedAssemblies().Any(r => r.Name == "UnityEngine"))
                .SelectMany(a => a.GetTypes())
                .First(t => t.Name == path && typeof(ScriptableObject).IsAssignableFrom(t));
            Object asset = (Object) Activator.CreateInstance(type);
            foreach (string line in File.ReadAllLines(file))
            {
                Match match = Regex.Match(line, @"^  (\w+): ?(.*)$");
                FieldInfo field = match.Success ? type.GetField(match.Groups[1].Value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) : null;
                if (field == null)
                {
                    continue;
                }
                string value = match.Groups[2].Value.Trim();
                field.SetValue(asset, field.FieldType.IsEnum ? Enum.ToObject(field.FieldType, int.Parse(value))
                    : field.FieldType == typeof(bool) ? value == "1"
                    : Convert.ChangeType(value, field.FieldType, CultureInfo.InvariantCulture));
            }
            return asset;
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public class UnityEvent<T0>
    {
        private UnityAction<T0> _calls;

        public void AddListener(UnityAction<T0> call)
        {
            _calls += call;
        }

        public void Invoke(T0 arg0)
        {
            if (_calls != null) _calls(arg0);
        }
    }
}
