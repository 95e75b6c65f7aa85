using System;
using System.IO;

namespace Example
{
	/// <summary>
	/// The start: plays Unity's part. It launches the game from scene 0 (the splash) on the stand-in,
	/// then takes input lines (from standard input, or from the file named as the argument), runs
	/// them, and writes what the game logged and shows after each. At the end of the input the app
	/// is paused and quits, as a player leaving it; the save stays in the PlayerPrefs file, so a
	/// second run continues the game.
	/// </summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			TextReader input = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
			var session = new Session(Console.Out);
			session.Launch();
			string line;
			while ((line = input.ReadLine()) != null)
				session.Execute(line);
			session.End();
			return 0;
		}
	}
}
