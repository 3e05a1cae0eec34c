// Stand-in for the Unity player's application services: Application, PlayerPrefs (a JSON file
// under persistentDataPath), Resources/TextAsset, Debug, Screen, SystemInfo, Social, Caching, the
// clipboard (GUIUtility/TextEditor), the Android Java bridge and UnityEngine.SceneManagement.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXPlayer = 1, IPhonePlayer = 8,
        Android = 11, LinuxPlayer = 13
    }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public enum SystemLanguage
    {
        Chinese, Danish, Dutch, English, Finnish, French, German, Italian, Japanese, Korean, Norwegian,
        Portuguese, Russian, Spanish, Swedish
    }

    public static class Application
    {
        static string Base => AppContext.BaseDirectory.TrimEnd('/', '\\');

        public static string persistentDataPath { get; internal set; } = Path.Combine(Base, "PersistentData");
        public static string streamingAssetsPath => Path.Combine(Base, "StreamingAssets");
        public static string dataPath => Base;
        /// <summary>
        /// Always LinuxPlayer in this stub, whatever machine runs it, unlike Unity, which reports
        /// the platform the game is actually running on.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static bool isEditor => false;
        public static bool runInBackground { get; set; }
        /// <summary>
        /// Always English in this stub, unlike Unity, which reports the language of the operating
        /// system.
        /// </summary>
        public static SystemLanguage systemLanguage => SystemLanguage.English;

        public static NetworkReachability internetReachability
            => EngineHost.InternetReachable ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable;

        // The stand-in browser: the last address opened, for tests.
        public static string LastOpenedURL { get; internal set; }

        /// <summary>
        /// In this stub the address is only recorded and printed; Unity hands it to the system's
        /// browser or URL handler.
        /// </summary>
        public static void OpenURL(string url)
        {
            LastOpenedURL = url;
            Console.WriteLine("OpenURL: " + url);
        }
    }

    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> s_Values = new Dictionary<string, object>();

        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        internal static void Load()
        {
            s_Values.Clear();
            if (!File.Exists(FilePath))
                return;
            using JsonDocument doc = JsonDocument.Parse(File.ReadAllText(FilePath));
            foreach (JsonProperty section in doc.RootElement.EnumerateObject())
            {
                foreach (JsonProperty p in section.Value.EnumerateObject())
                {
                    if (section.Name == "int")
                        s_Values[p.Name] = p.Value.GetInt32();
                    else if (section.Name == "float")
                        s_Values[p.Name] = p.Value.GetSingle();
                    else
                        s_Values[p.Name] = p.Value.GetString();
                }
            }
        }

        public static void Save()
        {
            Dictionary<string, Dictionary<string, object>> doc = new Dictionary<string, Dictionary<string, object>>
            {
                ["int"] = new Dictionary<string, object>(),
                ["float"] = new Dictionary<string, object>(),
                ["string"] = new Dictionary<string, object>(),
            };
            foreach (KeyValuePair<string, object> kv in s_Values)
                doc[kv.Value is int ? "int" : kv.Value is float ? "float" : "string"][kv.Key] = kv.Value;
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(doc));
        }

        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue) => s_Values.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
        public static void SetInt(string key, int value) => s_Values[key] = value;

        public static string GetString(string key, string defaultValue) => s_Values.TryGetValue(key, out object v) && v is string s ? s : defaultValue;
        public static void SetString(string key, string value) => s_Values[key] = value ?? "";
    }

    public class TextAsset : Object
    {
        readonly byte[] m_Bytes;

        public TextAsset() : this("") { }

        public TextAsset(string text)
        {
            m_Bytes = Encoding.UTF8.GetBytes(text ?? "");
        }

        internal TextAsset(byte[] bytes, string name)
        {
            m_Bytes = bytes;
            this.name = name;
        }

        public string text
        {
            get
            {
                int skip = m_Bytes.Length >= 3 && m_Bytes[0] == 0xEF && m_Bytes[1] == 0xBB && m_Bytes[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(m_Bytes, skip, m_Bytes.Length - skip);
            }
        }

        public override string ToString() => text;
    }

    public static class Resources
    {
        /// <summary>
        /// Looks only for .txt or .bytes files in a Resources folder beside the program and always
        /// returns a TextAsset; Unity's Resources.Load also loads other asset types from the built
        /// project.
        /// </summary>
        public static Object Load(string path)
        {
            string root = Path.Combine(AppContext.BaseDirectory, "Resources");
            foreach (string ext in new[] { ".txt", ".bytes" })
            {
                string file = Path.Combine(root, path + ext);
                if (File.Exists(file))
                    return new TextAsset(File.ReadAllBytes(file), Path.GetFileName(path));
            }
            return null;
        }

        /// <summary>
        /// Completes at once and frees nothing in this stub, whereas Unity unloads unreferenced
        /// assets asynchronously.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation { m_Done = true };
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message);
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
        public static void LogException(Exception exception) => Console.Error.WriteLine("Exception: " + exception);
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
    }

    public static class Screen
    {
        public static int width { get; internal set; } = 1280;
        public static int height { get; internal set; } = 800;
        public static bool fullScreen { get; set; }

        /// <summary>
        /// Fixed values in this stub; Unity reports the display's current mode and the modes it
        /// supports.
        /// </summary>
        public static Resolution currentResolution => new Resolution { width = 1920, height = 1080 };

        public static Resolution[] resolutions => new[]
        {
            new Resolution { width = 1280, height = 800 },
            new Resolution { width = 1920, height = 1080 },
        };

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            fullScreen = fullscreen;
            EngineHost.SetScreenSize(width, height);
        }
    }

    public static class SystemInfo
    {
        public static string operatingSystem => "Linux";
        public static int maxTextureSize => 8192;
        public static int systemMemorySize => 8192;
        // One fixed device; a test may give the process another.
        public static string deviceUniqueIdentifier { get; set; } = "0f1e2d3c4b5a69788796a5b4c3d2e1f0";
    }

    public static class Caching
    {
        /// <summary>
        /// Reports success without clearing anything in this stub, unlike Unity, which deletes its
        /// cached asset bundles.
        /// </summary>
        public static bool ClearCache() => true;
    }

    public static class Social
    {
        public static SocialPlatforms.ILocalUser localUser { get; } = new SocialPlatforms.LocalUser();
    }

    public static class GUIUtility
    {
        // The stand-in clipboard.
        public static string systemCopyBuffer { get; set; } = "";
    }

    public class TextEditor
    {
        public string text { get; set; } = "";

        public void Paste() => text += GUIUtility.systemCopyBuffer;
    }

    // No Java runtime here: calls are logged and answer the default value.
    public class AndroidJavaObject : IDisposable
    {
        readonly string m_ClassName;

        public AndroidJavaObject(string className, params object[] args) { m_ClassName = className; }

        public T Call<T>(string methodName, params object[] args)
        {
            Debug.Log("AndroidJava: " + m_ClassName + "." + methodName);
            return default;
        }

        public T GetStatic<T>(string fieldName)
        {
            if (typeof(T) == typeof(AndroidJavaObject))
                return (T)(object)new AndroidJavaObject(m_ClassName + "." + fieldName);
            return default;
        }

        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal bool m_Done;

        public virtual bool isDone => m_Done;
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        void Authenticate(Action<bool> callback);
    }

    // No game service on this machine: sign-in fails at once.
    internal sealed class LocalUser : ILocalUser
    {
        public void Authenticate(Action<bool> callback) => callback?.Invoke(false);
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene { name = EngineHost.s_ActiveScene };

        public static void RegisterScene(string name, Action build) => EngineHost.RegisterScene(name, build);

        public static void LoadScene(string sceneName) => LoadSceneAsync(sceneName);

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            AsyncOperation op = new AsyncOperation();
            EngineHost.s_PendingScene = sceneName;
            EngineHost.s_PendingOperation = op;
            return op;
        }
    }
}
