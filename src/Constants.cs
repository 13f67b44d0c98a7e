/*
 * Shared event names and mode background colours, with the colours parsed from hex when the class
 * is first used.
 */
using com.draritec.lib;
using UnityEngine;

public static class Constants {

	public const string EVENT_MOLEHOLE_HIT = "EVENT_MOLEHOLE_HIT";
	public const string EVENT_MOLEHOLE_ANIM_COMPLETE = "EVENT_MOLEHOLE_ANIM_COMPLETE";
	/// <summary>
	/// Pig listens for these launch names by their literal strings, so changing a value here breaks
	/// that link.
	/// </summary>
	public const string EVENT_PIG_LAUNCH_1 = "PIG_LAUNCH_1";
	public const string EVENT_PIG_LAUNCH_2 = "PIG_LAUNCH_2";
	public const string EVENT_PIG_LAUNCH_3 = "PIG_LAUNCH_3";
	public const string EVENT_PIG_LAUNCH_COMPLETE = "EVENT_PIG_LAUNCH_COMPLETE";
	public const string EVENT_GAMESTATE_CHANGED = "EVENT_GAMESTATE_CHANGED";
	
	public static Color COLOUR_BG_EDIT = Colours.fromHex("72e0b1");
	public static Color COLOUR_BG_PLAY = Colours.fromHex("7ce2f8");
	public static Color COLOUR_BG_CREATE = Colours.fromHex("ff89bd");
}
