/*
 * Runs the player assembly as a child dotnet process, writing newline-separated commands to its
 * stdin and returning its stdout. Each run gets a fresh temp data folder unless PlayerIn is given
 * one, so runs can share saved progress. Cmds builds command lists, and Step slices a transcript
 * by its echoed "> command" lines. Test parallelization is disabled for the assembly.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class Run
{
	public static readonly string[] firstHole = { "click BtnPlay", "click BaaginnersBasics/Unlocked/BtnPlayCourse", "click TutorialStart/Unlocked/BtnPlay" };

	public static string[] Cmds(params object[] parts)
	{
		// Flattens strings and string arrays in order; for example, Cmds(firstHole, "click
		// BtnPlay") gives four commands.
		return parts.SelectMany(p => p as string[] ?? new[] { (string)p }).ToArray();
	}

	// The output that the nth command line equal to cmd printed.
	public static string Step(string output, string cmd, int nth = 0)
	{
		// Output is split at each echoed "> " prompt; a chunk matches when its first line equals
		// cmd, and nth picks among repeats.
		return output.Split("\n> ").Where(s => s.Split('\n')[0] == cmd).ElementAt(nth) + "\n";
	}

	public static string NewData()
	{
		string data = Path.Combine(Path.GetTempPath(), "puzzleputt-test-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(data);
		return data;
	}

	public static string Player(params string[] commands)
	{
		return PlayerIn(NewData(), commands);
	}

	public static string PlayerIn(string data, params string[] commands)
	{
		var info = new ProcessStartInfo("dotnet", "exec \"" + typeof(Player).Assembly.Location + "\" --data \"" + data + "\"") {
			RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false
		};
		using (Process p = Process.Start(info)) {
			p.StandardInput.Write(string.Join("\n", commands) + "\n");
			// Closing stdin after all the commands tells the player its input has ended.
			p.StandardInput.Close();
			// Stderr is drained asynchronously while stdout is read, so neither pipe can fill and
			// stall the child.
			var error = p.StandardError.ReadToEndAsync();
			string output = p.StandardOutput.ReadToEnd();
			p.WaitForExit();
			Assert.True(p.ExitCode == 0, output + error.Result);
			Assert.DoesNotContain("Exception", output);
			return output;
		}
	}
}
