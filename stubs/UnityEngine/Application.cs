// Stand-in for UnityEngine's Application (an Android device), PlayerPrefs (a file in persistentDataPath), Debug, LayerMask, SystemInfo and WWW.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text.Json;

namespace UnityEngine {

	public enum RuntimePlatform { IPhonePlayer = 8, Android = 11 }

	public static class Application {

		public static string persistentDataPath { get; internal set; }
		public static string streamingAssetsPath { get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); } }
		public static string loadedLevelName { get; internal set; } = "";
		public static bool isEditor { get { return false; } }
		/// <summary>
		/// This is always Android here, unlike Unity, which reports the platform it runs on.
		/// </summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		public static int targetFrameRate { get; set; } = -1;

		public static void LoadLevel(string name) { Engine.LoadLevel(name); }

		/// <summary>
		/// This only prints the URL, where Unity opens it.
		/// </summary>
		public static void OpenURL(string url) { Console.Out.WriteLine("Application.OpenURL: " + url); }

		public static void Quit() {
			PlayerPrefs.Save();
			Console.Out.WriteLine("Application.Quit");
		}
	}

	public static class PlayerPrefs {

		class Store {
			public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
			public Dictionary<string, float> floats { get; set; } = new Dictionary<string, float>();
			public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
		}

		static Store s = new Store();

		static string file { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }

		internal static void Load() { s = File.Exists(file) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(file)) : new Store(); }

		public static void Save() {
			if (Application.persistentDataPath == null) return;
			Directory.CreateDirectory(Application.persistentDataPath);
			File.WriteAllText(file, JsonSerializer.Serialize(s));
		}

		public static bool HasKey(string key) { return s.ints.ContainsKey(key) || s.floats.ContainsKey(key) || s.strings.ContainsKey(key); }

		public static void DeleteKey(string key) {
			s.ints.Remove(key);
			s.floats.Remove(key);
			s.strings.Remove(key);
		}

		public static int GetInt(string key, int defaultValue = 0) { int v; return s.ints.TryGetValue(key, out v) ? v : defaultValue; }
		public static float GetFloat(string key, float defaultValue = 0) { float v; return s.floats.TryGetValue(key, out v) ? v : defaultValue; }
		public static string GetString(string key, string defaultValue = "") { string v; return s.strings.TryGetValue(key, out v) ? v : defaultValue; }

		public static void SetInt(string key, int value) { DeleteKey(key); s.ints[key] = value; }
		public static void SetFloat(string key, float value) { DeleteKey(key); s.floats[key] = value; }
		public static void SetString(string key, string value) { DeleteKey(key); s.strings[key] = value ?? ""; }
	}

	public static class Debug {
		public static void Log(object message) { Console.Out.WriteLine(message); }
		public static void LogWarning(object message) { Console.Out.WriteLine("Warning: " + message); }
		public static void LogError(object message) { Console.Out.WriteLine("Error: " + message); }

		public static void LogException(Exception exception) {
			Engine.errors.Add(exception);
			Console.Out.WriteLine("Exception: " + exception);
		}
	}

	public struct LayerMask {

		static Dictionary<string, int> layers;

		public static int NameToLayer(string layerName) {
			int n;
			// An unknown name gets the next number from 8 up, unlike Unity, which returns -1 for
			// an undefined layer.
			if (!layers.TryGetValue(layerName, out n)) layers[layerName] = n = Math.Max(8, layers.Count + 3);
			return n;
		}

		internal static void Reset() {
			layers = new Dictionary<string, int> { { "Default", 0 }, { "TransparentFX", 1 }, { "Ignore Raycast", 2 }, { "Water", 4 }, { "UI", 5 } };
		}
	}

	public static class SystemInfo {
		/// <summary>
		/// This is a fixed value here, where Unity gives one per device.
		/// </summary>
		public static string deviceUniqueIdentifier { get { return "headless-device-0001"; } }
	}

	public class WWW {

		static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

		public string text { get; private set; } = "";
		public string error { get; private set; }
		public bool isDone { get; private set; }

		public WWW(string url) : this(url, null) {}

		/// <summary>
		/// The request finishes inside the constructor, so isDone is already true, unlike Unity's
		/// WWW, which loads in the background.
		/// </summary>
		public WWW(string url, byte[] postData) {
			try {
				Uri uri = new Uri(url);
				if (uri.IsFile) text = File.ReadAllText(uri.LocalPath);
				else {
					HttpRequestMessage request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, uri);
					if (postData != null) request.Content = new ByteArrayContent(postData);
					HttpResponseMessage response = http.Send(request);
					text = new StreamReader(response.Content.ReadAsStream()).ReadToEnd();
					if (!response.IsSuccessStatusCode) error = (int)response.StatusCode + " " + response.ReasonPhrase;
				}
			} catch (Exception e) {
				error = e.Message;
			}
			isDone = true;
		}

		public void Dispose() {}
	}

}
