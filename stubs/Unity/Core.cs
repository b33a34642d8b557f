// Stand-in for Unity's core services: PlayerPrefs, Resources, JsonUtility, Screen, Application,
// Time, Debug, Mathf, audio and scene management.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace UnityEngine
{
    // Kept in memory, written on Save under $XDG_CONFIG_HOME (else ~/.config) as Unity does on Linux.
    public static class PlayerPrefs
    {
        private static Dictionary<string, object> values;

        private static string FilePath => Path.Combine(
            Environment.GetEnvironmentVariable("XDG_CONFIG_HOME") is { Length: > 0 } config
                ? config
                : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config"),
            "unity3d", "Game", "prefs.json");

        private static Dictionary<string, object> Values => values ??= File.Exists(FilePath)
            ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath))
            : new Dictionary<string, object>();

        internal static void Reload() => values = null;

        public static bool HasKey(string key) => Values.ContainsKey(key);

        public static void DeleteKey(string key) => Values.Remove(key);

        public static void SetInt(string key, int value) => Values[key] = value;

        public static void SetFloat(string key, float value) => Values[key] = value;

        public static void SetString(string key, string value) => Values[key] = value;

        public static int GetInt(string key, int defaultValue = 0) =>
            Values.TryGetValue(key, out var v) ? Convert.ToInt32(v) : defaultValue;

        public static float GetFloat(string key, float defaultValue = 0f) =>
            Values.TryGetValue(key, out var v) ? Convert.ToSingle(v) : defaultValue;

        public static string GetString(string key, string defaultValue = "") =>
            Values.TryGetValue(key, out var v) ? Convert.ToString(v) : defaultValue;

        public static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values));
        }
    }

    public class TextAsset : Object
    {
        public TextAsset(string text) => this.text = text;

        public string text { get; }
    }

    // Reads Assets/Resources/<path>.* copied beside the built program.
    public static class Resources
    {
        public static T Load<T>(string path) where T : Object
        {
            var dir = Path.Combine(AppContext.BaseDirectory, "Assets", "Resources", Path.GetDirectoryName(path) ?? "");
            var file = Directory.Exists(dir) ? Directory.GetFiles(dir, Path.GetFileName(path) + ".*").FirstOrDefault() : null;
            return file == null ? null : new TextAsset(File.ReadAllText(file)) as T;
        }
    }

    public static class JsonUtility
    {
        public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json);
    }

    public enum FullScreenMode
    {
        ExclusiveFullScreen,
        FullScreenWindow,
        MaximizedWindow,
        Windowed
    }

    public enum TextAnchor
    {
        MiddleLeft,
        MiddleRight
    }

    // The player keeps its screen settings across runs, as Unity's player does in its prefs.
    public static class Screen
    {
        private const string ModeKey = "Screenmanager Fullscreen mode", WidthKey = "Screenmanager Width", HeightKey = "Screenmanager Height";

        public static FullScreenMode fullScreenMode;
        public static int width, height;

        static Screen() => Restore();

        public static void SetResolution(int w, int h, FullScreenMode mode)
        {
            width = w;
            height = h;
            fullScreenMode = mode;
        }

        internal static void Restore() => SetResolution(PlayerPrefs.GetInt(WidthKey, 1920), PlayerPrefs.GetInt(HeightKey, 1080),
            (FullScreenMode)PlayerPrefs.GetInt(ModeKey, (int)FullScreenMode.FullScreenWindow));

        internal static void Keep()
        {
            PlayerPrefs.SetInt(ModeKey, (int)fullScreenMode);
            PlayerPrefs.SetInt(WidthKey, width);
            PlayerPrefs.SetInt(HeightKey, height);
        }
    }

    public static class QualitySettings
    {
        public static int vSyncCount;
    }

    public static class Application
    {
        public static int targetFrameRate = -1;

        public static void OpenURL(string url) => Console.WriteLine("OpenURL " + url);

        public static void Quit() => Engine.QuitRequested = true;
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }

        public static float time { get; internal set; }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);

        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);

        public static void LogError(object message) => Console.WriteLine("Error: " + message);
    }

    public static class Mathf
    {
        public static float Clamp01(float v) => Math.Clamp(v, 0f, 1f);

        public static float Clamp(float v, float min, float max) => Math.Max(min, Math.Min(max, v));

        public static int Clamp(int v, int min, int max) => Math.Max(min, Math.Min(max, v));

        public static float Max(float a, float b) => Math.Max(a, b);

        public static int Max(int a, int b) => Math.Max(a, b);

        public static float Abs(float v) => Math.Abs(v);

        public static float Log10(float v) => MathF.Log10(v);

        public static int RoundToInt(float v) => (int)MathF.Round(v);
    }

    // An operation that a coroutine can yield: it waits while not done.
    public class AsyncOperation : IEnumerator
    {
        public virtual bool isDone => true;

        public object Current => null;

        public bool MoveNext() => !isDone;

        public void Reset() { }
    }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public bool loop, playOnAwake = true;
        public Audio.AudioMixerGroup outputAudioMixerGroup;

        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = clip != null;

        public void Stop() => isPlaying = false;
    }

    public static class AudioListener
    {
        public static float volume = 1f;
    }
}

namespace UnityEngine.Audio
{
    // No scene has a mixer; the type exists for the fields that may hold one.
    public class AudioMixer : Object
    {
        public AudioMixerGroup[] FindMatchingGroups(string subPath) => new AudioMixerGroup[0];

        public bool SetFloat(string name, float value) => false;
    }

    public class AudioMixerGroup : Object { }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single
    }

    public readonly struct Scene
    {
        public Scene(string name) => this.name = name;

        public string name { get; }
    }

    public static class SceneManager
    {
        internal static Scene active;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => active;

        // As in Unity, the load happens at the end of the frame.
        public static void LoadScene(string sceneName) => Engine.RequestScene(sceneName);

        internal static void RaiseLoaded() => sceneLoaded?.Invoke(active, LoadSceneMode.Single);
    }
}
