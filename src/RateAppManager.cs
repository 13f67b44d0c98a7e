using UnityEngine;
using com.draritec.lib;

/// <summary>
/// Handles the logic for asking for a rating at appropriate times (several times after opening the app, after a certain
/// amount of time has passed).
/// </summary>
public static class RateAppManager {

	private static int hoursBetweenPrompts = 48;
	private static int launchesBeforePrompts;
	private static string title;
	private static string message;

	public static void AskForRating() {
		// The strings are fetched on every call, so the current language applies; the English text
		// is the fallback.
		title = Translator.Str("RateTitle", "Enjoying Puzzle Putt?");
		message = Translator.Str("RateMessage", "Please leave us a rating!");
		Prime31.EtceteraAndroid.askForReview(launchesBeforePrompts, 0, hoursBetweenPrompts, title, message, false);
	}
}
