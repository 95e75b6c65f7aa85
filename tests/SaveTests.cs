using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using Example;
using UnityEngine;
using Xunit;

namespace GameTests
{
	/// <summary>
	/// Save and load through Persistence: a game is played, saved, and the start is run again on the
	/// same PlayerPrefs file, as its second run does.
	/// </summary>
	[Collection("Engine")]
	public class SaveTests : IDisposable
	{
		readonly TestGame first = TestGame.Start();
		Session session;

		public void Dispose()
		{
			session?.Dispose();
			first.Dispose();
		}

		// A second run of the start on the same PlayerPrefs file.
		Game Relaunch()
		{
			session?.Dispose();
			Scenes.NewProcess();
			session = new Session(TextWriter.Null);
			session.Launch();
			return Game.Instance;
		}

		static string Saved(string key = Persistence.PPKey_Save) => PlayerPrefs.GetString(key, "");

		static void Store(string key, byte[] data)
		{
			PlayerPrefs.SetString(key, Convert.ToBase64String(data));
			PlayerPrefs.Save();
		}

		// The save as a newer version of the game writes it (the version byte leads the stream).
		static byte[] Newer(byte[] data)
		{
			var newer = (byte[])data.Clone();
			newer[0] = Game.SerialVersion + 1;
			return newer;
		}

		static TechItem Tech(Technology tech, string name) => tech.Items.First(i => i.name == name);

		// Towers from a crate, a bought one and one on a free-placement stage, tech and tavern
		// purchases, a bribe and a bar level, a rank pick and quest charge, then a few seconds of play.
		static Game Play(Game g)
		{
			g.Resources[0].Amount = 1e6f;
			g.Resources[1].Amount = 500f;
			g.Resources[2].Amount = 300f;
			var st = (SSlotted)g.Earth.Stages[0];
			foreach (var box in st.Boxes.ToArray())
				box.NotifyTapped(default);
			st.CreateTower(st.TowerTypes.Towers[2], Currency.Standard, st.TryGetSlotRandomAvailable());
			g.ForceSpawnTower(7).transform.localPosition = new Vector3(1.5f, 0f, -2.25f);
			g.Technology.Purchase(Tech(g.Technology, "BattleIncome"));
			g.Technology.Purchase(Tech(g.Technology, "BattleIncome"));
			g.Technology.Purchase(Tech(g.Technology, "DoubleCrate"));
			g.Tavern.Technology.Purchase(Tech(g.Tavern.Technology, "Ale"));
			g.Tavern.PerformBribe(null);
			g.Tavern.UpgradeBar();
			g.IncreaseLevel(2.5f);
			g.Rank.SelectBonusId(0, 2);
			g.Quest.DeliverCharge(0.4f);
			Engine.Run(2f);
			return g;
		}

		static string Snapshot(Game g)
		{
			var s = g.Stats;
			var slots = ((SSlotted)g.Earth.Stages[0]).Slots.Select(sl => sl.BoundItem is ETower t ? t.Type.name : sl.BoundItem is EBox ? "crate" : "-");
			var towers = g.Earth.Stages.Skip(1).SelectMany(st => st.Towers).Select(t => t.Type.name + t.transform.localPosition);
			var tech = g.Technology.Items.Concat(g.Tavern.Technology.Items).Select(i => i.name + i.PurchaseCount);
			return $"res {g.Resources[0].Amount} {g.Resources[1].Amount} {g.Resources[2].Amount}\nslots {string.Join(",", slots)}\ntowers {string.Join(",", towers)}\n"
				+ $"tech {string.Join(",", tech)}\nstate {g.Technology.State.StandardIncomeFactor} {g.Technology.State.DoubleCrateChance} {g.Tavern.Technology.State.StandardIncomeFactor}\n"
				+ $"rank {g.Rank.LevelF} {g.Rank.LevelI} {string.Join(",", g.Rank.LevelChoices.Select(c => c.BonusId))}\n"
				+ $"stats {s.CrateOpenCount.Total} {s.Resources[0].Total} {string.Join(",", s.Towers.Select(t => t.BuyCount_StandardTotal))} {s.MaxTowerLevel} {(int)s.ActiveGameTime.TotalSeconds} {s.GameEpoch:s}\n"
				+ $"tutorial {g.Coordinator.TutorialId} tavern {g.Tavern.BribeCount} {g.Tavern.Technology.Bar} quest {g.Quest.Charge:0.00} time {g.UpdateTime:s}";
		}

		static void AssertFresh(Game g)
		{
			Assert.Empty(g.Earth.Stages.SelectMany(st => st.Towers));
			Assert.All(g.Technology.Items, i => Assert.Equal(0, i.PurchaseCount));
			Assert.Equal(0, g.Tavern.BribeCount);
			Assert.Equal(0.85f, g.Rank.LevelF);
		}

		[Fact]
		public void PlayedGame_SavedAndLoadedByASecondRun_ComesBackTheSame()
		{
			var g = Play(first.Game);
			// The clock is held (update time ahead, time scale 0) so the load's catch-up adds nothing.
			g.UpdateTime = DateTime.UtcNow.AddMinutes(10);
			first.Scene.SaveGame();
			string before = Snapshot(g);

			Scenes.NewProcess();
			Time.timeScale = 0f;
			Scenes.Launch();
			for (int i = 0; i < 100 && !(Game.Instance != null && Game.Instance.IsLoaded()); i++)
				Engine.Step();
			Assert.NotSame(g, Game.Instance);
			Assert.Equal(before, Snapshot(Game.Instance));
		}

		[Fact]
		public void NewerOrTruncatedSave_IsRefused_AndAFreshGameStarts()
		{
			Play(first.Game);
			first.Scene.SaveGame();
			byte[] data = Convert.FromBase64String(Saved());

			Store(Persistence.PPKey_Save, Newer(data));
			AssertFresh(Relaunch());
			Assert.Contains(session.AllLogs, l => l.Contains("refused"));

			Store(Persistence.PPKey_Save, data.Take(data.Length - 1).ToArray());
			AssertFresh(Relaunch());
			Assert.Contains(session.AllLogs, l => l.Contains("unreadable"));
		}

		[Fact]
		public void Restart_ClearsTheSave_ButKeepsThePurchaseCounts()
		{
			var g = first.Game;
			var item = Tech(g.Technology, "BattleIncome");
			item.PersistInPlayerPrefs = true;
			g.Resources[0].Amount = 1e5f;
			g.Technology.Purchase(item);
			g.Technology.Purchase(item);
			first.Scene.SaveGame();
			Assert.NotEqual("", Saved());

			// The settings' reset button.
			first.Session.Execute("click DLG_Settings.Reset");
			Assert.Equal("", Saved());
			Engine.Run(3f);
			Assert.NotSame(g, Game.Instance);
			AssertFresh(Game.Instance);
			Assert.Equal(2, PlayerPrefs.GetInt(TechItem.PPKey_PCount + item.FileId));
		}

		[Fact]
		public void TechBoughtMoreThan255Times_KeepsItsCountThroughASave()
		{
			var g = first.Game;
			var item = Tech(g.Technology, "ScrapCrate");
			g.Resources[1].Amount = 3000f;
			for (int i = 0; i < 300; i++)
				g.Technology.Purchase(item);
			first.Scene.SaveGame();
			Assert.Equal(300, item.PurchaseCount);
			Assert.Equal(300, Tech(Relaunch().Technology, "ScrapCrate").PurchaseCount);
		}

		// With cloud saving on, another device puts a played game's save in the cloud while the local
		// game goes on (other gems); turning the cloud on again opens the conflict dialog.
		[Theory]
		[InlineData("ConfirmLocal", false, true)]
		[InlineData("ConfirmCloud", true, true)]
		[InlineData("Hide", false, false)]
		public void CloudConflict_EachChoiceDoesWhatItsNameSays(string choice, bool cloudGame, bool cloudOn)
		{
			first.Scene.Persistence.CloudSave.AllowSave = true;
			var g = Play(first.Game);
			first.Scene.SaveGame();
			string cloud = Saved();
			float cloudGems = g.Resources[1].Amount;
			g.Resources[1].Amount = 7f;
			first.Scene.SaveGame();
			PlayerPrefs.SetString(CloudQuery_PP.EditorCloudKey, cloud);

			first.Scene.Persistence.TryLoadCloud(g, true);
			Engine.Run(2.6f);
			var dialog = (DLG_CloudConflict)first.Session.FindComponent("DLG_CloudConflict");
			Assert.True(dialog.IsActive);
			first.Session.Click(new[] { "DLG_CloudConflict." + choice });
			Engine.Run(3f);

			Assert.Equal(cloudGame, g != Game.Instance);
			Assert.Equal(cloudGame ? cloudGems : 7f, Game.Instance.Resources[1].Amount);
			Assert.Equal(cloudOn, Scene.Instance.Persistence.CloudSave.AllowSave);
			// With the cloud on, local and cloud saves agree; cancelled, the cloud save stays as it was.
			Assert.Equal(cloudOn ? Saved() : cloud, Saved(CloudQuery_PP.EditorCloudKey));
		}

		[Fact]
		public void CloudDialog_MarksTheSlotWhoseSaveCannotBeLoaded()
		{
			Play(first.Game);
			first.Scene.SaveGame();
			byte[] data = Convert.FromBase64String(Saved());
			first.Scene.Persistence.CloudSave.AllowSave = true;

			foreach (bool localBad in new[] { true, false })
			{
				Store(Persistence.PPKey_Save, localBad ? data.Take(data.Length / 2).ToArray() : data);
				Store(CloudQuery_PP.EditorCloudKey, localBad ? data : Newer(data));
				Relaunch();
				Engine.Run(2.6f);
				var dialog = (DLG_CloudConflict)session.FindComponent("DLG_CloudConflict");
				Assert.True(dialog.IsActive);
				Assert.Equal(localBad, dialog.IMG_LCorrupt.gameObject.activeSelf);
				Assert.Equal(!localBad, dialog.IMG_CCorrupt.gameObject.activeSelf);
			}

			// A cloud save that cannot be loaded is not taken: cloud saving goes off, the game stays.
			float gems = Game.Instance.Resources[1].Amount;
			session.Click(new[] { "DLG_CloudConflict.ConfirmCloud" });
			Engine.Run(1f);
			Assert.False(Scene.Instance.Persistence.CloudSave.AllowSave);
			Assert.Equal(gems, Game.Instance.Resources[1].Amount);
		}
	}
}
