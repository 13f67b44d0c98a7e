/*
 * Runs a console session against a Player kept in a data folder under the user's home, or the one
 * given by --data. It echoes each input line and prints Do's non-empty result until "quit" or end
 * of input.
 */
using System;
using System.IO;

public static class Program
{
	public static int Main(string[] args)
	{
		string data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".puzzleputt");
		// The loop stops one short of the end so args[i + 1] always exists, and a later --data
		// overrides an earlier one.
		for (int i = 0; i < args.Length - 1; i++)
			if (args[i] == "--data") data = args[i + 1];
		Directory.CreateDirectory(data);

		Player player = new Player(data);
		Console.WriteLine(player.Show(true));
		string line;
		while ((line = Console.ReadLine()) != null) {
			if (line.Trim() == "quit") break;
			Console.WriteLine("> " + line);
			string output = player.Do(line);
			if (output.Length > 0) Console.WriteLine(output);
		}
		return 0;
	}
}
