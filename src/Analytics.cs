/*
 * Thin wrapper over Unity Analytics: Init starts the SDK, Track sends custom events, and
 * SanitiseLevelID folds user-made level ids into one bucket.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Cloud.Analytics;

public static class Analytics
{
	public static bool debug = false;
	
	public static void Init()
	{
		//Mini Golf Maestro
		UnityAnalytics.StartSDK("YOUR_UNITY_ANALYTICS_APP_ID");
	}
	
	public static void Track(string eventName, Dictionary<string,object> eventData = null)
	{
		if (eventData == null)
			eventData = new Dictionary<string, object>();

		if (Application.isEditor && debug)
		{
			var eventDataString = string.Empty;
			var comma = string.Empty;
			// With debug on in the editor, the pairs are also logged, e.g. "Tracked: X (hole=3,
			// par=4)".
			foreach (var key in eventData.Keys)
			{
				eventDataString += comma + key + "=" + eventData[key];
				comma = ", ";
			}
				
			Debug.Log("Tracked: " + eventName + " (" + eventDataString + ")");
		}
		UnityAnalytics.CustomEvent(eventName, eventData);
	}
	
	public static string SanitiseLevelID(string levelID)
	{
		// The check ignores case, so "UserLevel7" becomes "UserGenerated".
		if (levelID.ToLower().StartsWith("user"))
			return "UserGenerated";
		else
			return levelID;
	}
}
