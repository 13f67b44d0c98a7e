// Stand-in for Unity Analytics (UnityEngine.Cloud.Analytics): prints each call and keeps the events for tests.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Cloud.Analytics {

	public enum AnalyticsResult { Ok, NotInitialized, AnalyticsDisabled, TooManyItems, SizeLimitReached, TooManyRequests, InvalidData, UnsupportedPlatform }

	public static class UnityAnalytics {
		public static string appId;
		public static readonly List<KeyValuePair<string, Dictionary<string, object>>> events = new List<KeyValuePair<string, Dictionary<string, object>>>();

		public static AnalyticsResult StartSDK(string appId) {
			UnityAnalytics.appId = appId;
			Console.WriteLine("UnityAnalytics.StartSDK(" + appId + ")");
			return AnalyticsResult.Ok;
		}

		/// <summary>
		/// Always returns Ok; Unity Analytics can refuse an event, for example with TooManyItems
		/// above ten parameters.
		/// </summary>
		public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData) {
			var data = eventData != null ? new Dictionary<string, object>(eventData) : new Dictionary<string, object>();
			events.Add(new KeyValuePair<string, Dictionary<string, object>>(customEventName, data));
			Console.WriteLine("UnityAnalytics.CustomEvent(" + customEventName + ": " + string.Join(", ", data.Select(kv => kv.Key + "=" + kv.Value)) + ")");
			return AnalyticsResult.Ok;
		}
	}
}
