// Stand-in for the Unity engine (UnityEngine): time, randomness, the log, the application, player
// preferences, resources, web requests, the screen and the device's orientation.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine {
    public static class Time {
        public static float deltaTime;
        public static float time;
    }

    public static class Random {
        static readonly System.Random random = new System.Random();
        public static int Range(int min, int max) { return random.Next(min, max); }
    }

    public static class Debug {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogWarning(object message) { Console.WriteLine("warning: " + message); }
        public static void LogError(object message) { Console.WriteLine("error: " + message); }
    }

    public enum SystemLanguage { Chinese, ChineseSimplified, ChineseTraditional, English }

    public static class Application {
        /// <summary>The app's data folder; the host sets it.</summary>
        public static string persistentDataPath = Path.Combine(AppContext.BaseDirectory, "data");
        public static string dataPath = AppContext.BaseDirectory;
        /// <summary>
        /// Any culture that is not Chinese gives English, where Unity reports the device's own
        /// language.
        /// </summary>
        public static SystemLanguage systemLanguage { get { return CultureInfo.CurrentCulture.Name.StartsWith("zh") ? SystemLanguage.Chinese : SystemLanguage.English; } }
        /// <summary>
        /// Only logs the link, and nothing is opened, unlike Unity.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }
    }

    /// <summary>Kept in a file in the data folder, read again when the folder changes.</summary>
    public static class PlayerPrefs {
        static Dictionary<string, string> values;
        static string folder;

        static Dictionary<string, string> prefs {
            get {
                if (folder != Application.persistentDataPath) {
                    folder = Application.persistentDataPath;
                    var file = Path.Combine(folder, "prefs.txt");
                    values = File.Exists(file) ? File.ReadAllLines(file).Select(l => l.Split('\t', 2)).ToDictionary(p => p[0], p => p[1]) : new Dictionary<string, string>();
                }
                return values;
            }
        }

        public static int GetInt(string key) { return prefs.TryGetValue(key, out var v) ? int.Parse(v) : 0; }
        public static void SetInt(string key, int value) { prefs[key] = value.ToString(); }
        public static string GetString(string key) { return prefs.TryGetValue(key, out var v) ? v : string.Empty; }
        public static void SetString(string key, string value) { prefs[key] = value; }
        /// <summary>
        /// Only this writes the file, so values set without a Save are lost when the program ends,
        /// whereas Unity also saves them on quit.
        /// </summary>
        public static void Save() {
            var all = prefs;
            Directory.CreateDirectory(folder);
            File.WriteAllLines(Path.Combine(folder, "prefs.txt"), all.Select(p => p.Key + "\t" + p.Value));
        }
    }

    public class TextAsset : Object {
        public string text;
    }

    /// <summary>Reads name.txt from the Resources folder beside the program.</summary>
    public static class Resources {
        public static T Load<T>(string name) where T : Object {
            var file = Path.Combine(AppContext.BaseDirectory, "Resources", name + ".txt");
            return File.Exists(file) ? (T)(Object)new TextAsset { name = name, text = File.ReadAllText(file) } : null;
        }
    }

    public class WWWForm {
        internal Dictionary<string, string> fields = new Dictionary<string, string>();
    }

    /// <summary>http and https through HttpClient, which honours http_proxy; any other scheme fails at once.</summary>
    public class WWW {
        static readonly HttpClient client = new HttpClient();
        volatile bool done;
        public byte[] bytes = new byte[0];
        public string error;
        public bool isDone { get { return done; } }
        public string text { get { return Encoding.UTF8.GetString(bytes); } }

        public WWW(string url) : this(url, null) { }

        public WWW(string url, WWWForm form) {
            if (!url.StartsWith("http://") && !url.StartsWith("https://")) {
                error = "Unsupported URL: " + url;
                done = true;
                return;
            }
            Task.Run(async () => {
                try {
                    var response = form == null ? await client.GetAsync(url) : await client.PostAsync(url, new FormUrlEncodedContent(form.fields));
                    bytes = await response.Content.ReadAsByteArrayAsync();
                    if (!response.IsSuccessStatusCode) error = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
                catch (Exception ex) {
                    error = ex.Message;
                }
                done = true;
            });
        }
    }

    public enum ScreenOrientation { Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight }
    public enum DeviceOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, FaceUp, FaceDown }

    /// <summary>Values that the host sets.</summary>
    public static class Screen {
        public static float dpi = 160;
        public static ScreenOrientation orientation;
    }

    public static class Input {
        public static DeviceOrientation deviceOrientation = DeviceOrientation.Portrait;
    }

    public static class Handheld {
        /// <summary>
        /// Only logs the path, and no movie plays, unlike Unity.
        /// </summary>
        public static void PlayFullScreenMovie(string path) { Debug.Log("PlayFullScreenMovie: " + path); }
    }
}
