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
	/// The progression jobs (issue 9): tech, rank, alchemy, prestige, achievements and stats, each
	/// played from the start's input lines, then the rules they rest on.
	/// </summary>
	[Collection("Engine")]
	public class ProgressionTests
	{
		static void Run(TestGame t, params string[] lines)
		{
			foreach (var line in lines)
				t.Session.Execute(line);
		}

		static float Res(int i) { return Game.Instance.Resources[i].Amount; }
		static string Texts() { return string.Join("\n", Session.VisibleTexts()); }
		static TechItem Tech(string name) { return Game.Instance.Technology.Items.First(i => i.name == name); }
		static Upgrade.StateData State { get { return Game.Instance.Technology.State; } }

		static void NoExceptions(TestGame t)
		{
			Assert.DoesNotContain(t.Session.AllLogs, l => l.StartsWith("[exception]") || l.StartsWith("[error]"));
		}

		// Merges towers on the first stage until `count` more merges are made: a tower equal to the
		// lowest one shown is dropped into a free slot (as the developer panel's SpawnTower does),
		// and the player drags equal towers onto each other.
		static void Merge(TestGame t, int count)
		{
			var stage = (SSlotted)t.Game.Earth.Stages[0];
			var cam = Scene.Instance.CameraManager.MainCamera;
			int goal = t.Game.Stats.MergeCount.Total + count;
			for (int i = 0; i < 4 * count && t.Game.Stats.MergeCount.Total < goal; i++)
			{
				while (Scene.Instance.CameraManager.HasOverlays)
					t.Session.Wait(0.5f);
				// The merchant stands in front of the middle column, so a drag starts from a side one.
				var pair = stage.Towers.GroupBy(x => x.Type).FirstOrDefault(g => g.Count() >= 2)?
					.OrderByDescending(x => Mathf.Abs(cam.WorldToScreenPoint(x.transform.position).x - Screen.width / 2f)).ToArray();
				if (pair == null)
				{
					t.Game.ForceSpawnTower(stage.Towers.Count == 0 ? 0 : stage.Towers.Min(x => x.Type.TowerId));
					t.Session.Wait(0.1f);
					continue;
				}
				Vector3 a = cam.WorldToScreenPoint(pair[0].transform.position), b = cam.WorldToScreenPoint(pair[1].transform.position);
				t.Session.Drag(a.x, a.y, b.x, b.y);
				t.Session.Wait(1f);
			}
			Assert.Equal(goal, t.Game.Stats.MergeCount.Total);
		}

		// Castle levels, as the developer panel's SpawnTower 18 gives them; the castle's income pays
		// for the rest.
		static void LevelCastle(TestGame t, int levels)
		{
			for (int i = 0; i < levels; i++)
			{
				t.Game.ForceSpawnTower(18);
				t.Session.Wait(4f);
			}
		}

		//////////////////////////////////////////////////////////////////////////
		// Jobs

		[Fact]
		public void Tech_ResearchAppliesItsUpgrade_StopsWhenMaxed_AndAnUnaffordableOneOpensTheOffers()
		{
			using var t = TestGame.Start();
			var crateDrop = Tech("CrateDrop");
			Run(t, "wait 4", "click UITab[TAB_Upgrades].ToggleSelf", "wait 1", "click UITechItem[CrateDrop].Purchase", "wait 1");
			Assert.Equal(10f, State.BoxInterval);
			Assert.Equal(600f, Res(0));
			Assert.Contains("Level 1/6", Texts());

			// Level 2 costs 1600: the insufficient-funds dialog, whose button opens the offers.
			Run(t, "click UITechItem[CrateDrop].Purchase", "wait 1");
			Assert.Equal(1, crateDrop.PurchaseCount);
			Assert.True(t.Game.DialogBoxes.DLG_InsufficientResource.IsActive);
			Run(t, "click DLG_ActionBox.ShowAction", "wait 1");
			Assert.True(t.Game.WorldUI.TAB_Offers.IsActive);

			// An offer bought with gems from a code.
			Run(t, "click UITTech[TAB_Offers].Input_CheckCode HOWORCWARD", "click DLG_MessageBox.Hide", "click UITechItem[SecretCodes].Purchase");
			Assert.Equal(40f, Res(1));
			Assert.Equal(1, State.UnlockedCodes);

			// Castle income pays for the other five levels, each later one making crates 20% faster;
			// the maxed item takes no more.
			LevelCastle(t, 1);
			Run(t, "click UITab[TAB_Upgrades].ToggleSelf", "wait 1");
			for (int i = 0; i < 6; i++)
				Run(t, "click UITechItem[CrateDrop].Purchase");
			Assert.Equal(6, crateDrop.PurchaseCount);
			Assert.Equal(10f * Mathf.Pow(0.8f, 5), State.BoxInterval, 3);
			Assert.Contains("最大", Texts());
			NoExceptions(t);
		}

		[Fact]
		public void Rank_MergesRaiseXP_TheLevelUpShowsTheBanner_AndAPickAppliesItsCharacter()
		{
			using var t = TestGame.Start();
			var rank = t.Game.Rank;
			// A fresh game starts at 0.85 of rank 1, with nothing to spend.
			Run(t, "wait 4");
			Assert.Equal(0, rank.CurrentLevel);
			Assert.Equal(0, rank.GetUnspentBonusCount());
			// The tutorial's crate, tapped open, and merges.
			var box = t.Game.Earth.Stages[0].Boxes.Single();
			var p = Scene.Instance.CameraManager.MainCamera.WorldToScreenPoint(box.transform.position);
			t.Session.Tap(p.x, p.y);
			Assert.Equal(0.85f + Game.LevelXP_CrateOpened, rank.LevelF, 5);
			Merge(t, 23);
			Assert.Equal(0.85f + Game.LevelXP_CrateOpened + 23 * Game.LevelXP_TowerMerged, rank.LevelF, 4);
			Assert.Equal(0, rank.CurrentLevel);
			Merge(t, 1);
			Assert.Equal(1, rank.CurrentLevel);
			Assert.True(t.Game.Action.Overlay_LevelUp.IsActive);

			Run(t, "wait 5", "click UIWorld.OpenLevel", "wait 2");
			Assert.Contains("Unspent 1", Texts());
			// The line of level 1 offers Terratus and Knight; the Knight's card is picked.
			var line = Session.AllComponents(typeof(UIRankLine)).Cast<UIRankLine>().First(l => l.gameObject.activeInHierarchy && l.Level == 0);
			Assert.Equal("Knight", line.Bonuses[1].Character.Name);
			line.Bonuses[1].Select();
			t.Session.Wait(0.3f);
			// While the cards dim, the spent point still shows, and the marker shows the pick.
			Assert.Contains("Unspent 1", Texts());
			Assert.True(line.Selection.gameObject.activeSelf);
			t.Session.Wait(1f);
			Assert.Contains("Unspent 0", Texts());
			Assert.Equal(0.95f, State.TowerCostFactor, 4);
			NoExceptions(t);
		}

		[Fact]
		public void Alchemy_MeltingGemsUpgradesALaboratoryItem()
		{
			using var t = TestGame.Start();
			var lab = t.Game.Technology.Laboratory;
			Run(t, "wait 4", "click UITab[TAB_Upgrades].ToggleSelf", "wait 1", "click UITechItem[CrateDrop].Purchase", "click UITTech[TAB_Offers].Input_CheckCode HOWORCWARD", "click DLG_MessageBox.Hide",
				"click UITab[TAB_Stats].ToggleSelf", "wait 1", "click UITAlchemy.SelectMode Mode2", "click UITAlchemy.BeginLevel", "wait 5");
			// The strongest melt costs 1 gem at level 0 and gives crate speed 5% or 30%.
			Assert.Equal(49f, Res(1));
			Assert.Equal(1, lab.Level);
			Assert.Contains(lab.Items[0].Factor, new[] { 1.05f, 1.3f });
			Assert.Equal(10f / lab.Items[0].Factor, State.BoxInterval, 4);
			// The next melt upgrades idle collection.
			Assert.Contains(lab.Items[1].Name, Texts());
			NoExceptions(t);
		}

		[Fact]
		public void Prestige_TurnsScrapsIntoGems_AndResetsTheRound()
		{
			using var t = TestGame.Start();
			var g = t.Game;
			var castle = (SCastle)g.Earth.Stages[3];
			Run(t, "wait 4");
			LevelCastle(t, 3);
			Run(t, "click UIWorld.Prestige", "wait 1");
			Assert.Contains("城堡等级: 3 / 4", Texts());
			Run(t, "click DLG_MessageBox.Hide");
			LevelCastle(t, 1);
			// Away and back: the egg hatches at castle level 4.
			Run(t, "click UIWorld.DeltaStage -1", "wait 3", "click UIWorld.DeltaStage 1", "wait 3");
			Assert.True(castle.Castle.Hatched && castle.Dragon.gameObject.activeSelf);
			// A tower on the next stage, for the prestige to clear.
			g.ForceSpawnTower(6);
			Run(t, "click UIWorld.SetStage 3", "wait 3");

			Run(t, "click UIWorld.Prestige", "wait 1");
			Assert.True(g.DialogBoxes.DLG_Prestige.IsActive);
			float scraps = Res(0), income = g.EstimateIncomePerSecond();
			Run(t, "click DLG_Prestige.Accept");
			string said = "";
			for (int i = 0; i < 30; i++)
			{
				Run(t, "wait 0.5");
				said += t.Session.Status();
				Run(t, "click DialogManager.OnPointerDown", "click DialogManager.OnPointerDown");
			}
			Assert.Contains("Everything you built turns to gems.", said);
			Assert.Contains("Build again, stronger.", said);
			Assert.Contains("A new age begins.", said);
			Assert.False(g.Action.Overlay_Prestige.IsActive);

			// Gems ((log10 scraps - 5)^2 + 5), from the scraps at the 4 s mark of the sequence.
			Assert.InRange(Res(1), g.GetPrestigeGemConversion(scraps), g.GetPrestigeGemConversion(scraps + 8 * income));
			Assert.Equal(1000f, Res(0));
			Assert.Equal(1, g.Stats.PrestigeCount);
			Assert.Equal(0, g.Stats.CastleLevel);
			Assert.Equal(0, g.Stats.MaxTowerLevel);
			Assert.All(g.Earth.Stages, s => Assert.Empty(s.Towers));
			// The rank keeps its whole levels and drops the fraction.
			Assert.Equal(0f, g.Rank.LevelF);
			Assert.True(g.WorldUI.BTN_Tavern.gameObject.activeInHierarchy);
			Assert.False(castle.Castle.Hatched);

			// The castle of the new round has no dragon.
			LevelCastle(t, 1);
			Assert.Same(castle, g.Earth.Stage);
			Assert.False(castle.Dragon.gameObject.activeSelf);
			NoExceptions(t);
		}

		[Fact]
		public void Achievements_ProgressPopsUpTheBar_AndClaimingPaysGems()
		{
			using var t = TestGame.Start();
			Run(t, "wait 4");
			Merge(t, 10);
			var bar = t.Game.GameUI.AchievementBarUI;
			Assert.True(bar.Activated);
			Assert.Equal("Merges", bar.Achievement.Title);
			Assert.Contains("Merge 10 times.", Texts());
			Assert.Contains("Stars 1/12", Texts());

			Run(t, "click UIAchievementBar.ClickOpen", "wait 1");
			Assert.True(t.Game.GameUI.AchievementsUI.IsActive);
			Run(t, "click UIAchievementItem[Merges].Claim", "wait 2");
			Assert.Equal(1f, Res(1));
			Run(t, "click UIAchievementItem[Merges].Claim", "wait 1");
			Assert.Equal(1f, Res(1));
			NoExceptions(t);
		}

		[Fact]
		public void Stats_TheDialogShowsCountsAndTimes()
		{
			using var t = TestGame.Start();
			Run(t, "wait 4", "click UITab[TAB_Shop].ToggleSelf", "wait 1", "click UIShopItem[Peasant].Purchase", "click UITab[TAB_Shop].ToggleSelf", "wait 65");
			Merge(t, 2);
			Run(t, "wait 5", "click GUIManagerCF.SendBack", "wait 1", "click Button[BTN_Stats].onClick", "wait 1");
			var texts = Texts();
			Assert.Contains("Merges 2", texts);
			Assert.Contains("Buys 1", texts);
			Assert.Contains("Prestiges 0", texts);
			Assert.Matches(@"Time 01m \d\ds", texts);
			NoExceptions(t);
		}

		//////////////////////////////////////////////////////////////////////////
		// Rules

		static Upgrade MakeUpgrade(string commands)
		{
			var upgrade = new GameObject("upgrade").AddComponent<Upgrade>();
			upgrade.Commands = commands;
			upgrade.ImpulseCommands = "";
			return upgrade;
		}

		[Fact]
		public void Tech_EachLevelCostsTheFactorMore_AndRequirementsHoldItBack()
		{
			using var t = TestGame.Start();
			var g = t.Game;
			var drop = Tech("CrateDrop");
			// 100 scraps times 4 per level, from the first; the later upgrade from level 2 on; none
			// past the last level.
			Assert.Equal(new[] { 400f, 1600f, 6400f, 25600f, 102400f, 409600f }, Enumerable.Range(0, 6).Select(i => drop.GetLevelData(i).Cost.Amount));
			Assert.Equal(new[] { "CrateDrop", "CrateDropFaster", "CrateDropFaster" }, new[] { 0, 1, 5 }.Select(i => drop.GetLevelData(i).Upgrade.Name));
			Assert.False(g.CanAfford(drop.GetLevelData(6).Cost));

			var needs = new TechItem.RequirementData { Parent = drop, TowerId = 2, RequiredStates = new string[0] };
			Assert.False(g.RequirementsMet(needs));
			g.Technology.Purchase(drop);
			Assert.False(g.RequirementsMet(needs));
			g.ForceSpawnTower(2);
			Assert.True(g.RequirementsMet(needs));
			// A later playthrough or tutorial step holds it back; past that playthrough the tower
			// level no longer counts.
			Assert.False(g.RequirementsMet(new TechItem.RequirementData { PrestiegeId = 1 }));
			Assert.False(g.RequirementsMet(new TechItem.RequirementData { CoordinatorId = 200 }));
			g.Prestige();
			Assert.True(g.RequirementsMet(new TechItem.RequirementData { TowerId = 5 }));
			Assert.False(g.RequirementsMet(new TechItem.RequirementData { PrestiegeId = 1, TowerId = 5 }));
		}

		[Fact]
		public void Tech_StateIsBuiltInOrder_DefaultsItemsLaboratoryThenRank()
		{
			using var t = TestGame.Start();
			var g = t.Game;
			var tech = g.Technology;
			g.Resources[0].Amount = 1e6f;
			Assert.Equal(10f, State.IdleCollectDuration);
			// "=10" then "*=0.8": the second level works on the first.
			tech.Purchase(Tech("CrateDrop"));
			tech.Purchase(Tech("CrateDrop"));
			tech.Purchase(Tech("BattleIncome"));
			tech.Purchase(Tech("BattleIncome"));
			Assert.Equal(8f, State.BoxInterval, 4);
			Assert.Equal(2.25f, State.StandardIncomeFactor, 4);
			// The laboratory divides the interval and scales income; the rank's picks come after.
			tech.Laboratory_LevelUpgrade(0, 0.25f);
			tech.Laboratory_LevelUpgrade(2, 0.3f);
			g.IncreaseLevel(1.5f);
			g.Rank.SelectBonusId(0, 1);
			g.Rank.SelectBonusId(1, 0);
			Assert.Equal(8f / 1.25f * 0.95f, State.BoxInterval, 4);
			Assert.Equal(2.25f * 1.3f * 1.1f, State.StandardIncomeFactor, 4);
			// The idle income factor is the one the idle payout reads.
			tech.Add(MakeUpgrade("IdleIncomeFactor*=1.5"));
			Assert.Equal(1.5f, State.IdleIncomeFactor, 4);
		}

		[Fact]
		public void Rank_LevelsCommitWhole_AndAFreshAndAReloadedGameAgreeOnUnspentPoints()
		{
			string prefs = Path.Combine(Path.GetTempPath(), "progression-" + Guid.NewGuid().ToString("N") + ".json");
			RankLevel Launch()
			{
				Scenes.NewProcess();
				PlayerPrefs.FilePath = prefs;
				new Session(TextWriter.Null).Launch();
				return Game.Instance.Rank;
			}
			try
			{
				var rank = Launch();
				Game.Instance.IncreaseLevel(0.1f);
				Assert.Equal((0, 0), (rank.CurrentLevel, rank.GetUnspentBonusCount()));
				Scene.Instance.SaveGame();
				rank = Launch();
				Assert.Equal(0.95f, rank.LevelF, 4);
				Assert.Equal((0, 0), (rank.CurrentLevel, rank.GetUnspentBonusCount()));

				// 2.45: two whole levels, two points and the third rank name.
				Game.Instance.IncreaseLevel(1.5f);
				Assert.Equal((2, 2), (rank.CurrentLevel, rank.GetUnspentBonusCount()));
				Assert.Equal("Baron", rank.GetRankName());
				rank.SelectBonusId(0, 3);
				Assert.Equal((1, 1, 0), (rank.GetUnspentBonusCount(), rank.ComputeBonusC(3), rank.ComputeBonusC(0)));
				Scene.Instance.SaveGame();
				rank = Launch();
				Assert.Equal((2, 1, 3), (rank.CurrentLevel, rank.GetUnspentBonusCount(), rank.GetBonusId(0)));
				Assert.Equal(5f, Game.Instance.Technology.State.IdleCollectDuration - 10f, 4);
			}
			finally
			{
				Engine.Reset();
				PlayerPrefs.FilePath = null;
				File.Delete(prefs);
			}
		}

		[Fact]
		public void Prestige_GemsGrowWithTheSquareOfTheScrapDigits_AndEachAsksOneCastleLevelMore()
		{
			using var t = TestGame.Start();
			var g = t.Game;
			g.Technology.Add(MakeUpgrade("PrestigeDiamondFactor*=2\nStartingScrap=5000"));
			Assert.Equal(new[] { 10f, 10f, 28f, 60f }, new[] { 1e3f, 1e5f, 1e8f, 1e10f }.Select(s => (float)Math.Round(g.GetPrestigeGemConversion(s), 3)));
			g.Technology.Purchase(Tech("CrateDrop"));
			for (int p = 0; p < 8; p++)
			{
				int need = Math.Min(10, 4 + p);
				Assert.Equal(need, g.GetRequiredCastleLevel());
				for (int c = 0; c < need; c++)
				{
					Assert.False(g.CanPrestige());
					g.ForceSpawnTower(18);
				}
				Assert.True(g.CanPrestige());
				g.Resources[0].Amount = 1e8f;
				g.Resources[1].Amount = 0f;
				g.Prestige();
				Assert.Equal(28f, Res(1), 3);
				Assert.Equal(5000f, Res(0));
				Assert.Equal(0, g.Stats.CastleLevel);
			}
			// Research survives the prestiges.
			Assert.Equal(1, Tech("CrateDrop").PurchaseCount);
			Assert.Equal(8, g.Stats.PrestigeCount);
		}

		[Fact]
		public void Achievements_TiersFillBetweenValues_AndClaimsPayTheTriangleOfTiers()
		{
			using var t = TestGame.Start();
			var merges = t.Game.Achievements.Achievements.First(a => a.Title == "Merges");
			void Merged(int n)
			{
				for (int i = 0; i < n; i++)
					t.Game.Stats.NotifyTowerMerged(null, null);
				Engine.Step();
			}
			Run(t, "wait 1", "click UIAchievements.NavigateToSelf");
			// 10, 100, 1000: 55 merges is half way into the second tier.
			Merged(55);
			Assert.Equal(1.5f, merges.Progress, 4);
			Assert.Contains("[TAB_Achievements] 150%\n", Texts() + "\n");
			Run(t, "click UIAchievementItem[Merges].Claim");
			Assert.Equal(1f, Res(1));
			Merged(45);
			Assert.Equal(2, merges.GetUnclaimed());
			Merged(900);
			Assert.True(merges.IsComplete);
			Assert.Equal(5, merges.GetUnclaimed());
			Run(t, "click UIAchievementItem[Merges].Claim");
			Assert.Equal(6f, Res(1));
			Assert.Equal(0, merges.GetUnclaimed());
			Assert.Equal(3, t.Game.Achievements.GetStarCount());
		}
	}
}
