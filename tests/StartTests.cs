using System.Linq;
using System.Reflection;
using Example;
using UnityEngine;
using Xunit;

namespace GameTests
{
	[Collection("Engine")]
	public class StartTests
	{
		/// <summary>
		/// From the splash into a fresh game: the tutorial starts, its first crate arrives and its
		/// guide speaks, scraps are the starting amount, and nothing throws.
		/// </summary>
		[Fact]
		public void FreshGameRunsItsTutorial()
		{
			using var t = TestGame.Start();
			t.Session.Execute("wait 5");
			Assert.True(t.Scene.IsLoaded);
			Assert.True(t.Game.IsLoaded());
			Assert.True(t.Game.Coordinator.TutorialId > 0);
			Assert.Equal(1000f, t.Game.Resources[0].Amount);
			Assert.Contains("says: \"A crate has arrived!", t.Session.Status());
			Assert.DoesNotContain(t.Session.AllLogs, l => l.StartsWith("[exception]") || l.StartsWith("[error]"));
		}

		/// <summary>
		/// The splash preloads one step a frame: the game scene's load on its second frame, then
		/// the adverts, the store and sign-in on the fourth, fifth and sixth.
		/// </summary>
		[Fact]
		public void Splash_PreloadsOneStepPerFrame()
		{
			using var t = TestGame.Start();
			Scenes.NewProcess();
			Scenes.Launch();
			var store = typeof(PurchaseManager).GetField("attemptedInitialise", BindingFlags.Static | BindingFlags.NonPublic);
			var started = Enumerable.Range(1, 5).Select(frame => { Engine.Step(); return (bool)store.GetValue(null); }).ToArray();
			Assert.Equal(new[] { false, false, false, false, true }, started);
		}
	}
}
