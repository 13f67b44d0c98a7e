// Stand-in for Prime31's Android plug-ins (Facebook, Etcetera): prints what it is asked and keeps it for tests.
using System;

namespace Prime31 {

	public static class FacebookAndroid {

		public static int initCount;

		public static void init(bool printKeyHash = true) {
			initCount++;
			Console.WriteLine("FacebookAndroid.init(" + printKeyHash + ")");
		}
	}

	public static class EtceteraAndroid {

		public static int reviewPrompts;
		public static string lastReviewTitle, lastReviewMessage;

		public static void askForReview(int launchesUntilPrompt, int hoursUntilFirstPrompt, int hoursBetweenPrompts, string title, string message, bool isAmazonAppStore) {
			// Counts every call; the launch and hour thresholds that gate the plug-in's prompt are
			// ignored.
			reviewPrompts++;
			lastReviewTitle = title;
			lastReviewMessage = message;
			Console.WriteLine("EtceteraAndroid.askForReview(" + launchesUntilPrompt + ", " + hoursUntilFirstPrompt + ", " + hoursBetweenPrompts + ", \"" + title + "\", \"" + message + "\", " + isAmazonAppStore + ")");
		}
	}
}
