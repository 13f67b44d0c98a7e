using UnityEngine;
using System;
using SimpleJSON;
using com.draritec;

namespace com.draritec.lib {
	/// <summary>
	/// A simple way of updating your data live from a web URL
	/// </summary>
	public class Updater {
		
		public byte[] postData;
		public bool silent;
		
		WWW request;
		Action<JSONNode> OnDataParsed;
		Action OnDataFailed;
		float afterMinutes;
		string updateURL = string.Empty;
		string safeJSON = string.Empty;
		bool testNoLiveUpdate = false;
		
		// Publics
		public JSONNode data { get; private set; }
		public bool isReady { get; private set; }
		/// <summary>
		/// Static and shared by every Updater; BeginSafeBoot must run before any Updater is built
		/// for it to apply.
		/// </summary>
		public static bool lastBootFailed = false;
		public string id { get; private set; }
		
		bool addCacheBuster = true;
		
		
		/// <summary>
		/// Constructor for the updater
		/// </summary>
		public Updater(string id, string updateURL, string defaultJSON, Action<JSONNode> onDataParsed, Action onDataFailed = null, bool addCacheBuster = true, byte[] postData = null, bool silent = false, bool testNoLiveUpdate = false) {
			// Test setting are always false outside the editor
			if (!Application.isEditor) testNoLiveUpdate = false;
			
			this.id = id;
			OnDataParsed = onDataParsed;
			OnDataFailed = onDataFailed;
			// Stored before the cache buster is added; the later += changes only the parameter, so
			// RepeatCheck starts from the bare URL.
			this.updateURL = updateURL;
			this.addCacheBuster = addCacheBuster;
			this.silent = silent;
			this.postData = postData;
			safeJSON = defaultJSON;
			this.testNoLiveUpdate = testNoLiveUpdate;
			
			// Build version check
			if (PlayerPrefs.GetString("UpdaterBuildVersion_" + id, string.Empty) != Build.majorMinorRevision) {
				if (!silent) DevPanel.Log("Updater(" + id+ "): New version of app, using default data");
				PlayerPrefs.SetString("UpdaterBuildVersion_"+id, Build.majorMinorRevision);
				PlayerPrefs.SetString("UpdaterJSON_"+id, defaultJSON);
				PlayerPrefs.Save();
			}
			
			// Boot safety detect
			if (lastBootFailed || testNoLiveUpdate) {
				if (!silent && lastBootFailed) DevPanel.Log("Updater(" + id+ "): Previous boot failed, using safe data");
				if (!silent && testNoLiveUpdate) DevPanel.Log("Updater(" + id+ "): Editor test mode, using built in data");
				PlayerPrefs.SetString("UpdaterJSON_"+id, safeJSON);
				PlayerPrefs.Save();
			}
			
			// Always send up saved (prefs) data - will always be at least safe data
			ProcessJSON();
			
			// Test mode stops after the cached data, with no request and no update listener.
			if (testNoLiveUpdate) return;
			
			// Add a cache buster?
			if (addCacheBuster) updateURL += "?r=" + Maths.RandomInt(100000, 999999);
			
			// Look for update after our synchronous steps
			if (!silent) DevPanel.Log("Updater(" + id+ "): Checking " + updateURL);
			Events.Listen("events_update", UpdaterOnUpdate);
			
			if (postData != null) {
				request = new WWW(updateURL, postData);
			} else {
				request = new WWW(updateURL);
			}
		}
		
		public void CheckNow() {
			Delays.Forget(RepeatCheck);
			// Starts a check only when no request is in flight.
			if (request == null) RepeatCheck();
		}
		
		public void CheckRepeatedly(float afterMinutes) {
			this.afterMinutes = afterMinutes;
			Delays.Forget(RepeatCheck);
			// Minutes become seconds, e.g. 5 gives 300; zero or less disables repeating.
			if (afterMinutes > 0) Delays.Invoke(RepeatCheck, 60 * afterMinutes, false, false, true);
		}
		
		void RepeatCheck() {
			if (testNoLiveUpdate) return;
			
			string url = updateURL;
			
			// Add a cache buster?
			if (addCacheBuster) url += "?r=" + Maths.RandomInt(100000, 999999);
			
			// Look for update after our synchronous steps
			if (!silent) DevPanel.Log("Updater(" + id+ "): Checking " + url);
			Events.Listen("events_update", UpdaterOnUpdate);
			
			if (postData != null) {
				request = new WWW(url, postData);
			} else {
				request = new WWW(url);
			}
			
			// Timed
			Delays.Forget(RepeatCheck);
			if (afterMinutes > 0) Delays.Invoke(RepeatCheck, 60 * afterMinutes, false, false, true);
		}
		
		void UpdaterOnUpdate () {
			// Not done?
			if (!request.isDone) return;
			
			// Stops polling once finished, so each request is handled once.
			Events.Forget("events_update", UpdaterOnUpdate);
			
			if (!string.IsNullOrEmpty(request.error)) {
				if (!silent) DevPanel.Log("Updater(" + id+ "): Error: " + request.error);
				if (!silent) DevPanel.Log("Updater(" + id+ "): Using previous cached data");
				if (OnDataFailed != null) OnDataFailed();
			} else {
				// Only a successful response replaces the stored JSON; on failure the previous
				// data is parsed again.
				PlayerPrefs.SetString("UpdaterJSON_"+id, request.text);
				PlayerPrefs.Save();
			}
			request.Dispose();
			request = null;
			
			Delays.Invoke(ProcessJSON, 1, false, false, true);
		}
		
		void ProcessJSON () {
			try {
				data = JSON.Parse(PlayerPrefs.GetString("UpdaterJSON_"+id));
			} catch (Exception e) {
				if (!silent) DevPanel.Log("Updater("+id+"): Parse error in JSON (" + e.Message + ")");
				// Text that JSON.Parse rejects with an exception falls back to the default JSON.
				data = JSON.Parse(safeJSON);
			}
			
			// Set before the callback, and the constructor always parses once, so isReady is true
			// once construction returns.
			isReady = true;
			
			if (OnDataParsed != null) OnDataParsed(data);
		}
		
		
		/// <summary>
		/// Call at the very start of your app to begin a system that detects crashing boots, at which point json updater will use defaults
		/// </summary>
		public static void BeginSafeBoot() {
			// A key still present at start means the previous run never reached EndSafeBoot, so it
			// counts as failed.
			if (PlayerPrefs.HasKey("Updater_SafeBootDetect")) lastBootFailed = true;
			PlayerPrefs.SetInt("Updater_SafeBootDetect", 1);
			PlayerPrefs.Save();
		}
		
		/// <summary>
		/// Call once your boot is complete and irs safe to use the most recently downloaded data
		/// </summary>
		public static void EndSafeBoot() {
			// Removing the key marks this boot as successful for the next run.
			PlayerPrefs.DeleteKey("Updater_SafeBootDetect");
			PlayerPrefs.Save();
		}
		
	}
}
