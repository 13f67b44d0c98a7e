/*
 * Wraps Everyplay replay capture so game code can start and stop recordings, tag them with hole
 * data and open playback, with each call doing nothing when capture is unavailable. Init must run
 * first: in the editor readiness is assumed, otherwise the ReadyForRecording callback sets the
 * shared ready flag and broadcasts EVENT_ACTIONREPLAY_READY. Public calls check IsSupported, most
 * also need readiness, and a recording flag keeps start and stop paired.
 */
using UnityEngine;
using System.Collections.Generic;
using com.draritec.lib;

public static class ActionReplay
{
	public const string EVENT_ACTIONREPLAY_READY = "EVENT_ACTIONREPLAY_READY";
	
	static bool forceEnabled = false;
	/// <summary>
	/// Changed only by the calls this class makes, so a second StartRecording or an unmatched
	/// StopRecording is ignored.
	/// </summary>
	static bool recording = false;
	public static bool everyplayRecordingReady = false;

	public static void Init()
	{
		if (Application.isEditor)
			everyplayRecordingReady = true;
		else
			Everyplay.ReadyForRecording += OnReadyForRecording;

		//Events, listen for god mode activation
		Events.Listen("devpanel_god_mode", OnGodMode);
	}

	public static void OnReadyForRecording(bool enabled)
	{
		if (!enabled)
			return;

		everyplayRecordingReady = true;
		Events.Send(EVENT_ACTIONREPLAY_READY);
	}
	
	public static void StartRecording()
	{
		if (!IsSupported())
			return;

		if (!everyplayRecordingReady)
			return;
		
		if (recording)
			return;

		recording = true;
		Everyplay.StartRecording();
	}

	public static void StopRecording()
	{
		if (!IsSupported())
			return;

		if (!everyplayRecordingReady)
			return;
		
		if (!recording)
			return;

		recording = false;
		Everyplay.StopRecording();
	}
	
	public static void SetMetaData(string courseName, int holeNum, int par, int shots, int stars)
	{
		if (!IsSupported())
			return;
		
		Everyplay.SetMetadata("course_name", courseName);
		Everyplay.SetMetadata("hole_name", holeNum);
		Everyplay.SetMetadata("par", par);
		Everyplay.SetMetadata("shots", shots);
		Everyplay.SetMetadata("stars", stars);
	}
	
	public static void ShowReplay()
	{
		if (!IsSupported())
			return;
		
		if (!everyplayRecordingReady)
			return;

		Analytics.Track("WatchActionReplay", new Dictionary<string, object>
		                {
			{"course", App.curLevel.GetMeta<string>("Course") },
			{"level", Analytics.SanitiseLevelID(App.curLevel.id) },
			{"hole", App.curHoleNum }
		});
		
		Everyplay.PlayLastRecording();
	}
	
	public static void WatchReplays()
	{
		if (!IsSupported())
			return;

		if (!everyplayRecordingReady)
			return;
		
		// The replay browser is not opened while a capture is running.
		if (recording)
			return;

		Analytics.Track("OpenReplayBrowser", null);

		Everyplay.ShowWithPath("/feed/game");
	}

	static void OnGodMode()
	{
		DevPanel.Log("Everyplay whitelist ignored");
		forceEnabled = true;
	}

	public static bool IsSupported()
	{
		//Return true in editor, as it does sometimes work for reference.
		if (Application.isEditor)
			return true;

		// God mode skips only the device whitelist, and Everyplay itself must still report
		// support.
		return (forceEnabled || Devices.SupportsEveryplay()) && Everyplay.IsSupported();
	}
}
