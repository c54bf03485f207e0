// Stands in for Unity's asset and storage services: Resources (JSON data beside the assemblies, blank
// placeholders for missing art and sound), PlayerPrefs (a JSON file) and WWW (a real HTTP GET).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<(string, Type), Object> placeholders = new Dictionary<(string, Type), Object>();
        static readonly JsonSerializerSettings settings = new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace };

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

        public static Object Load(string path, Type systemTypeInstance)
        {
            string name = path?.Substring(path.LastIndexOf('/') + 1);
            if (typeof(ScriptableObject).IsAssignableFrom(systemTypeInstance))
            {
                string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".json");
                if (!File.Exists(file)) return null;
                var data = (Object)JsonConvert.DeserializeObject(File.ReadAllText(file), systemTypeInstance, settings);
                data.name = name;
                return data;
            }
            if (string.IsNullOrEmpty(path)) return null;
            // Any non-empty path asked for with a type other than ScriptableObject gives a blank
            // object, made once per path and type and then reused, where Unity gives null when no
            // asset is at the path.
            if (placeholders.TryGetValue((path, systemTypeInstance), out var made)) return made;
            if (systemTypeInstance == typeof(GameObject)) made = new GameObject(name, true);
            else if (typeof(Component).IsAssignableFrom(systemTypeInstance)) made = new GameObject(name, true).AddComponent(systemTypeInstance);
            else
            {
                made = (Object)Activator.CreateInstance(systemTypeInstance, true);
                made.name = name;
            }
            return placeholders[(path, systemTypeInstance)] = made;
        }

        /// <summary>
        /// Does nothing here, unlike Unity, which unloads unreferenced assets and returns an
        /// AsyncOperation.
        /// </summary>
        public static void UnloadUnusedAssets() { }

        internal static void Reset() => placeholders.Clear();
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, string> data;

        static string FilePath => Environment.GetEnvironmentVariable("PLAYERPREFS_FILE") is string f && f.Length > 0 ? f : "playerprefs.json";
        static Dictionary<string, string> Data => data ??= File.Exists(FilePath)
            ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FilePath)) ?? new Dictionary<string, string>()
            : new Dictionary<string, string>();

        public static string GetString(string key) => Data.TryGetValue(key, out var v) ? v : "";
        /// <summary>
        /// Each SetString and DeleteAll writes the whole file at once, unlike Unity, which keeps
        /// changes in memory until Save or quit.
        /// </summary>
        public static void SetString(string key, string value) { Data[key] = value; Save(); }
        public static bool HasKey(string key) => Data.ContainsKey(key);
        public static void DeleteAll() { Data.Clear(); Save(); }
        public static void Save() => File.WriteAllText(FilePath, JsonConvert.SerializeObject(Data));

        internal static void Reset() => data = null;
    }

    public class WWW
    {
        static readonly HttpClient http = new HttpClient();
        readonly Task request;
        string body, failure;

        public WWW(string url)
        {
            string redirect = Environment.GetEnvironmentVariable("WWW_REDIRECT");
            int eq = redirect?.IndexOf('=') ?? -1;
            if (eq > 0 && url.StartsWith(redirect.Substring(0, eq))) url = redirect.Substring(eq + 1) + url.Substring(eq);
            request = Task.Run(async () =>
            {
                try
                {
                    var response = await http.GetAsync(url);
                    if (response.IsSuccessStatusCode) body = await response.Content.ReadAsStringAsync();
                    else failure = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
                catch (Exception e) { failure = e.Message; }
            });
        }

        // Frames run faster than real time; while the download is in flight a poll lasts up to a frame.
        public bool isDone => request.Wait((int)(Engine.FrameTime * 1000));
        public string error => request.IsCompleted ? failure : null;
        public string text => request.IsCompleted ? body ?? "" : "";

        // The response is read whole in the constructor's task; nothing else is held.
        public void Dispose() { }
    }
}
