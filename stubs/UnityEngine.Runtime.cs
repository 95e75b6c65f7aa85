// Stand-in for UnityEngine's runtime services: Time, PlayerPrefs (kept in a file), Debug, Application, Screen, SystemInfo, QualitySettings and Resources (JSON files beside the program).
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace UnityEngine
{
	/// <summary>
	/// Advanced by the frame loop. The first frame runs at time 0; later frames add deltaTime (the
	/// step, at most maximumDeltaTime, times timeScale). Unscaled times ignore timeScale.
	/// </summary>
	public static class Time
	{
		static float levelLoadTime;

		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static float unscaledTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static float realtimeSinceStartup { get; private set; }
		public static float smoothDeltaTime { get; private set; }
		public static int frameCount { get; private set; }
		public static float timeScale { get; set; } = 1f;
		public static float maximumDeltaTime { get; set; } = 1f / 3f;
		public static float fixedDeltaTime { get; set; } = 0.02f;

		/// <summary>
		/// Time since the last scene loaded in single mode (or since the start).
		/// </summary>
		public static float timeSinceLevelLoad { get { return time - levelLoadTime; } }

		internal static void Advance(float dt)
		{
			frameCount++;
			unscaledDeltaTime = dt;
			deltaTime = Math.Min(dt, maximumDeltaTime) * timeScale;
			smoothDeltaTime = frameCount == 1 ? deltaTime : smoothDeltaTime + (deltaTime - smoothDeltaTime) * 0.2f;
			realtimeSinceStartup += dt;
			if (frameCount > 1)
			{
				time += deltaTime;
				unscaledTime += dt;
			}
		}

		internal static void MarkLevelLoad() { levelLoadTime = time; }

		internal static void Reset()
		{
			time = deltaTime = unscaledTime = unscaledDeltaTime = realtimeSinceStartup = smoothDeltaTime = levelLoadTime = 0f;
			frameCount = 0;
			timeScale = 1f;
			maximumDeltaTime = 1f / 3f;
			fixedDeltaTime = 0.02f;
		}
	}

	/// <summary>
	/// Kept in a JSON file, read on first use and written on every change and on Save, so a later run
	/// finds what an earlier one stored.
	/// </summary>
	public static class PlayerPrefs
	{
		sealed class Store
		{
			public Dictionary<string, int> Ints = new Dictionary<string, int>();
			public Dictionary<string, float> Floats = new Dictionary<string, float>();
			public Dictionary<string, string> Strings = new Dictionary<string, string>();
		}

		static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true, WriteIndented = true, NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals };
		static string filePath;
		static Store store;

		/// <summary>
		/// Not Unity API: where the prefs live. Defaults to the PLAYERPREFS_PATH environment variable,
		/// else playerprefs.json in the current directory. Setting it drops what was read.
		/// </summary>
		public static string FilePath
		{
			get
			{
				if (filePath != null) return filePath;
				string fromEnvironment = Environment.GetEnvironmentVariable("PLAYERPREFS_PATH");
				return string.IsNullOrEmpty(fromEnvironment) ? "playerprefs.json" : fromEnvironment;
			}
			set
			{
				filePath = value;
				store = null;
			}
		}

		static Store Data
		{
			get
			{
				if (store == null)
				{
					string path = Path.GetFullPath(FilePath);
					store = File.Exists(path) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(path), options) : new Store();
				}
				return store;
			}
		}

		internal static void ResetCache() { store = null; }

		static void Remove(string key)
		{
			Data.Ints.Remove(key);
			Data.Floats.Remove(key);
			Data.Strings.Remove(key);
		}

		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int defaultValue) { return Data.Ints.TryGetValue(key, out int v) ? v : defaultValue; }
		public static float GetFloat(string key) { return GetFloat(key, 0f); }
		public static float GetFloat(string key, float defaultValue) { return Data.Floats.TryGetValue(key, out float v) ? v : defaultValue; }
		public static string GetString(string key) { return GetString(key, ""); }
		public static string GetString(string key, string defaultValue) { return Data.Strings.TryGetValue(key, out string v) ? v : defaultValue; }

		public static void SetInt(string key, int value) { Remove(key); Data.Ints[key] = value; Save(); }
		public static void SetFloat(string key, float value) { Remove(key); Data.Floats[key] = value; Save(); }
		public static void SetString(string key, string value) { Remove(key); Data.Strings[key] = value; Save(); }

		public static bool HasKey(string key)
		{
			return Data.Ints.ContainsKey(key) || Data.Floats.ContainsKey(key) || Data.Strings.ContainsKey(key);
		}

		public static void DeleteKey(string key) { Remove(key); Save(); }

		public static void DeleteAll() { store = new Store(); Save(); }

		public static void Save()
		{
			string path = Path.GetFullPath(FilePath);
			string dir = Path.GetDirectoryName(path);
			if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
			File.WriteAllText(path, JsonSerializer.Serialize(Data, options));
		}
	}

	public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

	/// <summary>
	/// Every message goes to Application.logMessageReceived and nowhere else.
	/// </summary>
	public static class Debug
	{
		public static void Log(object message) { Application.CallLogCallback(Text(message), "", LogType.Log); }
		public static void LogWarning(object message) { Application.CallLogCallback(Text(message), "", LogType.Warning); }
		public static void LogError(object message) { Application.CallLogCallback(Text(message), "", LogType.Error); }

		public static void LogException(Exception exception)
		{
			Application.CallLogCallback(exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "", LogType.Exception);
		}

		static string Text(object message) { return message == null ? "Null" : message.ToString(); }
	}

	public enum RuntimePlatform { OSXPlayer = 1, IPhonePlayer = 8, Android = 11 }

	public enum SystemLanguage
	{
		Chinese = 6, English = 10, French = 14, German = 15, Japanese = 22, Korean = 23, Polish = 27, Russian = 30,
		ChineseSimplified = 40, ChineseTraditional = 41
	}

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		public static event LogCallback logMessageReceived;

		public static bool isPlaying { get { return true; } }

		/// <summary>
		/// The game is built for Android; settable for the start and tests.
		/// </summary>
		public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;

		/// <summary>
		/// Settable for the start and tests.
		/// </summary>
		public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;

		public static int targetFrameRate { get; set; } = -1;

		/// <summary>
		/// Not Unity API: every URL opened, in order, for the start to show.
		/// </summary>
		public static readonly List<string> OpenedURLs = new List<string>();

		public static void OpenURL(string url) { OpenedURLs.Add(url); }

		internal static void CallLogCallback(string condition, string stackTrace, LogType type)
		{
			logMessageReceived?.Invoke(condition, stackTrace, type);
		}
	}

	public static class Screen
	{
		public static int width { get; private set; } = 1080;
		public static int height { get; private set; } = 1920;
		public static float dpi { get { return 400f; } }

		public static void SetResolution(int width, int height, bool fullscreen)
		{
			Screen.width = width;
			Screen.height = height;
		}
	}

	public static class SystemInfo
	{
		public static string deviceModel { get { return "Stand-in device"; } }
	}

	/// <summary>
	/// The level starts from what Unity's player keeps under "UnityGraphicsQuality" in PlayerPrefs.
	/// </summary>
	public static class QualitySettings
	{
		static int? level;

		public static int vSyncCount { get; set; } = 1;

		public static int GetQualityLevel()
		{
			if (level == null) level = PlayerPrefs.GetInt("UnityGraphicsQuality", 0);
			return level.Value;
		}

		public static void SetQualityLevel(int index) { level = index; }

		internal static void Reset()
		{
			level = null;
			vSyncCount = 1;
		}
	}

	/// <summary>
	/// Load reads &lt;program folder&gt;/Resources/&lt;path&gt;.json into a new ScriptableObject of the type
	/// asked for: each top-level member sets the serialized field of that name. Null when there is no
	/// such file. A path loads once; later loads give the same object.
	/// </summary>
	public static class Resources
	{
		static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true, Converters = { new JsonStringEnumConverter() } };
		static readonly Dictionary<(string, Type), Object> loaded = new Dictionary<(string, Type), Object>();

		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

		public static Object Load(string path, Type systemTypeInstance)
		{
			if (loaded.TryGetValue((path, systemTypeInstance), out Object known) && known) return known;
			string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".json");
			if (!File.Exists(file) || !typeof(ScriptableObject).IsAssignableFrom(systemTypeInstance)) return null;

			ScriptableObject asset = ScriptableObject.CreateInstance(systemTypeInstance);
			using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file)))
			{
				foreach (JsonProperty member in doc.RootElement.EnumerateObject())
				{
					FieldInfo field = Array.Find(Serializer.Fields(systemTypeInstance), f => f.Name == member.Name);
					if (field != null) field.SetValue(asset, member.Value.Deserialize(field.FieldType, options));
				}
			}
			Serializer.Fill(asset);
			asset.name = Path.GetFileName(path);
			loaded[(path, systemTypeInstance)] = asset;
			return asset;
		}

		internal static void Reset() { loaded.Clear(); }
	}
}
