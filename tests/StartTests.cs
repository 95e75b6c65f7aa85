using System.Linq;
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
	}
}
