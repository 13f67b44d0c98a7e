// Stand-in for the Everyplay replay recorder plug-in: always supported and ready; prints what it is asked and keeps the state.
using System;
using System.Collections.Generic;

public static class Everyplay {

	public delegate void ReadyForRecordingDelegate(bool enabled);
	public delegate void RecordingStartedDelegate();
	public delegate void RecordingStoppedDelegate();

	public static bool isRecording;
	public static int recordings, playbacks;
	public static string lastShownPath;
	public static Dictionary<string,object> metadata = new Dictionary<string,object>();

	static ReadyForRecordingDelegate readyForRecording;

	public static event ReadyForRecordingDelegate ReadyForRecording {
		add {
			readyForRecording += value;
			value(true);
		}
		remove { readyForRecording -= value; }
	}

	public static event RecordingStartedDelegate RecordingStarted;
	public static event RecordingStoppedDelegate RecordingStopped;

	/// <summary>
	/// Fixed answers here; Everyplay itself answers these by device support and recording state.
	/// </summary>
	public static bool IsSupported() { return true; }
	public static bool IsReadyForRecording() { return true; }

	public static void StartRecording() {
		Console.WriteLine("Everyplay.StartRecording()");
		isRecording = true;
		if (RecordingStarted != null) RecordingStarted();
	}

	public static void StopRecording() {
		Console.WriteLine("Everyplay.StopRecording()");
		if (!isRecording) return;
		isRecording = false;
		recordings++;
		if (RecordingStopped != null) RecordingStopped();
	}

	public static void SetMetadata(string key, object val) {
		Console.WriteLine("Everyplay.SetMetadata(" + key + ", " + val + ")");
		metadata[key] = val;
	}

	public static void PlayLastRecording() {
		Console.WriteLine("Everyplay.PlayLastRecording()");
		playbacks++;
	}

	public static void ShowWithPath(string path) {
		Console.WriteLine("Everyplay.ShowWithPath(" + path + ")");
		lastShownPath = path;
	}
}
