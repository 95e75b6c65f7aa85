using System;
using System.IO;
using Example;
using UnityEngine;

namespace GameTests
{
	/// <summary>
	/// A game launched as the start launches it (Scenes.NewProcess, then Session.Launch: frames until
	/// the game scene is loaded), on a PlayerPrefs file of its own. Dispose drops the engine's objects
	/// and deletes the file.
	/// <code>using var t = TestGame.Start(); t.Game...; t.Session.Execute("click ...");</code>
	/// </summary>
	public sealed class TestGame : IDisposable
	{
		readonly string prefs = Path.Combine(Path.GetTempPath(), "testgame-" + Guid.NewGuid().ToString("N") + ".json");

		public readonly Session Session;
		public Game Game { get { return Game.Instance; } }
		public Scene Scene { get { return Scene.Instance; } }

		TestGame()
		{
			Scenes.NewProcess();
			PlayerPrefs.FilePath = prefs;
			Session = new Session(TextWriter.Null);
			Session.Launch();
		}

		public static TestGame Start()
		{
			return new TestGame();
		}

		public void Dispose()
		{
			Session.Dispose();
			Engine.Reset();
			PlayerPrefs.FilePath = null;
			File.Delete(prefs);
		}
	}
}
