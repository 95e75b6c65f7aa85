using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using Xunit;

namespace GameTests
{
	/// <summary>
	/// The board: crates, buying, moving, merging, stages, income, castle and birds, played through
	/// the start's scene with its input lines (touches at the board's screen points, and the
	/// handlers its buttons call).
	/// </summary>
	[Collection("Engine")]
	public class BoardTests
	{
		// A fresh game past its welcome: the tutorial's first crate waits in the first row, the
		// only row shown yet.
		static TestGame Start()
		{
			var t = TestGame.Start();
			t.Session.Execute("wait 5");
			return t;
		}

		static SSlotted Keep(TestGame t) { return (SSlotted)t.Game.Earth.Stages[0]; }
		static float Scraps(TestGame t) { return t.Game.Resources[0].Amount; }
		static float Gems(TestGame t) { return t.Game.Resources[1].Amount; }

		// The screen point of an object on the board, as the input lines take it.
		static string At(Component c, float dx = 0f, float dy = 0f)
		{
			var p = Scene.Instance.CameraManager.MainCamera.WorldToScreenPoint(c.transform.position);
			return (p.x + dx).ToString("0", CultureInfo.InvariantCulture) + " " + (p.y + dy).ToString("0", CultureInfo.InvariantCulture);
		}

		static void Run(TestGame t, params string[] lines)
		{
			foreach (var line in lines)
				t.Session.Execute(line);
		}

		// A tower as the developer panel's spawn button makes it (its stage is shown).
		static ETower Spawn(TestGame t, int id)
		{
			var tower = t.Game.ForceSpawnTower(id);
			Engine.Step();
			return tower;
		}

		// Buys a tech item as its list entry's button does, with the scraps or gems it costs.
		static void Research(TestGame t, string name, int times = 1)
		{
			var item = t.Game.Technology.GetComponentsInChildren<TechItem>(true).First(i => i.name == name);
			for (int i = 0; i < times; i++)
			{
				t.Game.Resources[(int)item.GetLevelData().Cost.ResourceId - 1].Amount += item.GetLevelData().Cost.Amount;
				Assert.True(t.Game.Technology.Purchase(item));
			}
			Engine.Step();
		}

		// The shop tab opened, as its button does.
		static UITShop Shop(TestGame t)
		{
			var shop = t.Game.WorldUI.TAB_Shop;
			shop.NavigateToSelf();
			Engine.Step();
			return shop;
		}

		static string[] Types(Stage stage) { return stage.Towers.Select(x => x.Type.name).OrderBy(n => n).ToArray(); }

		//////////////////////////////////////////////////////////////////////////
		// Crates

		[Fact]
		public void TapOnACrate_OpensItIntoATower()
		{
			using var t = Start();
			var box = Keep(t).Boxes.Single();
			var slot = Keep(t).TryGetSlotForEntity(box);

			Run(t, "tap " + At(box), "wait 1");

			Assert.Equal("Peasant", ((ETower)slot.BoundItem).Type.name);
			Assert.Equal(1, t.Game.Stats.CrateOpenCount.Total);
		}

		// Issue 16: on the back rows a tap at a base point hits the entity in front, so `show` gives a
		// point each crate and tower takes.
		[Fact]
		public void ShowsAPointATapReaches_ForEachCrateAndTowerOnEveryRow()
		{
			using var t = Start();
			var stage = Keep(t);
			// No bird flies over the board to take a tap meant for what lies below.
			t.Game.Earth.PhoenixManager.enabled = false;
			foreach (var slot in t.Game.Coordinator.Tutorial.Slots0.Concat(t.Game.Coordinator.Tutorial.Slots1))
				slot.gameObject.SetActive(true);
			while (stage.BoxSpawner.CreateBox() != null) { }
			Run(t, "wait 2");
			Func<string, string[]> points = what => System.Text.RegularExpressions.Regex.Matches(t.Session.Show(), what + " @(\\d+),(\\d+)")
				.Select(m => m.Groups[1].Value + " " + m.Groups[2].Value).ToArray();

			// Front row first: each tap at the nearest crate's point, as `show` gives it then (towers
			// stand in front of the crates behind).
			Func<string[], string[]> frontFirst = ps => ps.OrderBy(p => int.Parse(p.Split(' ')[1])).ToArray();
			for (int i = 0; i < 9 && points("crate").Length > 0; i++)
				Run(t, "tap " + frontFirst(points("crate"))[0], "wait 1");
			Assert.Equal(9, t.Game.Stats.CrateOpenCount.Total);
			// Equal towers in the middle column's two back rows (`show` lists the stage's towers in turn).
			Func<int, string> tower = slot => points("Peasant")[stage.Towers.IndexOf((ETower)stage.Slots[slot].BoundItem)];
			Run(t, "drag " + tower(7) + " " + tower(4), "wait 1");
			Assert.Equal(1, t.Game.Stats.MergeCount.Total);
		}

		[Fact]
		public void CrateTimer_DropsCratesIntoFreeSlots_OncePerInterval()
		{
			using var t = Start();
			var stage = Keep(t);
			Run(t, "wait 15");
			Assert.Single(stage.Boxes);

			// Crate delivery research: the first crate a second later, then one every 10 s while
			// a slot is free.
			Research(t, "CrateDrop");
			Assert.Equal(10f, t.Game.Technology.State.BoxInterval);
			Run(t, "wait 1.5");
			Assert.Equal(2, stage.Boxes.Count);
			Run(t, "wait 8");
			Assert.Equal(2, stage.Boxes.Count);
			Run(t, "wait 2");
			Assert.Equal(3, stage.Boxes.Count);
			Run(t, "wait 25");
			Assert.Equal(3, stage.Boxes.Count);
			Assert.All(stage.Boxes, b => Assert.NotNull(stage.TryGetSlotForEntity(b)));
			Assert.DoesNotContain(stage.Slots, s => s.Available);

			// A second level makes it 20 % faster.
			Research(t, "CrateDrop");
			Assert.Equal(8f, t.Game.Technology.State.BoxInterval);
		}

		[Fact]
		public void SwipeAcrossCrates_OpensAsManyAsTheUpgradeAllows()
		{
			using var t = Start();
			var stage = Keep(t);
			stage.BoxSpawner.CreateBox();
			stage.BoxSpawner.CreateBox();
			Run(t, "wait 1");
			var row = stage.Slots.Take(3).ToArray();
			string swipe = "drag " + At(row[0]) + " " + At(row[2]);

			// Without the upgrade a swipe opens none.
			Run(t, swipe, "wait 1");
			Assert.Empty(stage.Towers);

			Research(t, "CrateSweep", 2);
			Run(t, swipe, "wait 1");
			Assert.Equal(new[] { "Peasant", "Peasant" }, Types(stage));
			Assert.IsType<EBox>(row[2].BoundItem);
		}

		//////////////////////////////////////////////////////////////////////////
		// Shop

		[Fact]
		public void ShopBuysWithScraps_AndEachPurchaseCostsMore()
		{
			using var t = Start();
			var item = Shop(t).GetItem(0);
			Assert.Equal(1000f, Scraps(t));

			// The first tap on an entry unlocks it; reading that back leaves the type's state.
			Assert.False(t.Game.Stats.GetTowerUnlocked(item.Item));
			item.Unlock();
			t.Game.Stats.Towers[0].State |= 0x2;
			Assert.True(t.Game.Stats.GetTowerUnlocked(item.Item));
			Assert.Equal(3, t.Game.Stats.Towers[0].State);

			item.Purchase();
			Assert.Equal(900f, Scraps(t));
			item.Purchase();
			Assert.Equal(785f, Scraps(t), 2);
			Assert.Equal(new[] { "Peasant", "Peasant" }, Types(Keep(t)));
			Assert.Equal(2, t.Game.Stats.Towers[0].BuyCount_Standard);

			// Cost = base x 1.15 per earlier purchase x the tower cost factor.
			Research(t, "CheapTowers");
			Assert.Equal(132f * 0.9f, t.Game.Earth.Stages[0].TowerTypes.Towers[0].GetStandardCost(2).Amount, 2);
			Assert.Equal(100f * 3.5f * 0.9f, t.Game.Earth.Stages[0].TowerTypes.Towers[1].GetStandardCost(0).Amount, 2);

			// No free slot: nothing is taken.
			float before = Scraps(t);
			item.Purchase();
			Assert.Equal(before, Scraps(t));
			Assert.True(t.Game.DialogBoxes.DLG_GenericMessage.IsActive);
		}

		[Fact]
		public void ShopWithGems_AsksToConfirmTheFirstTimeOnly()
		{
			using var t = Start();
			var item = Shop(t).GetItem(0);
			t.Game.Resources[1].Amount = 10;
			var confirm = t.Game.DialogBoxes.DLG_GenericConfirmImg;
			confirm.ICO_Icon = new GameObject("ICO_Icon").AddComponent<UnityEngine.UI.Image>();

			item.PurchasePremium();
			Assert.True(confirm.IsActive);
			// The dialog shows the gem icon.
			Assert.Same(t.Game.GetResourceIcon(Currency.Premium), confirm.ICO_Icon.sprite);
			Assert.True(confirm.ICO_Icon.enabled);
			Assert.Equal(10f, Gems(t));
			confirm.Confirm();
			Assert.Equal(9f, Gems(t));
			Run(t, "wait 1");
			Assert.False(confirm.IsActive);

			item.PurchasePremium();
			Assert.False(confirm.IsActive);
			Assert.Equal(8f, Gems(t));
			Assert.Equal(2, Keep(t).Towers.Count);
			Assert.True(Scraps(t) >= 1000f);
		}

		[Fact]
		public void ShopWithoutEnoughScraps_OpensTheInsufficientFundsDialog()
		{
			using var t = Start();
			var item = Shop(t).GetItem(0);
			t.Game.Resources[0].Amount = 99;

			item.Purchase();

			Assert.True(t.Game.DialogBoxes.DLG_InsufficientResource.IsActive);
			Assert.Equal(99f, Scraps(t));
			Assert.Empty(Keep(t).Towers);
		}

		//////////////////////////////////////////////////////////////////////////
		// Moving and merging

		[Fact]
		public void DragShorterThanTheThreshold_IsATap()
		{
			using var t = Start();
			var box = Keep(t).Boxes.Single();
			var slot = Keep(t).TryGetSlotForEntity(box);

			Run(t, "drag " + At(box) + " " + At(box, 12f), "wait 1");

			Assert.IsType<ETower>(slot.BoundItem);
		}

		[Fact]
		public void DragOntoAnEmptySlot_MovesTheTower_AndOntoAnotherItem_PutsItBack()
		{
			using var t = Start();
			var stage = Keep(t);
			var a = Spawn(t, 0);
			var from = stage.TryGetSlotForEntity(a);
			var empty = stage.Slots.First(s => s.Available);

			Run(t, "drag " + At(a) + " " + At(empty), "wait 1");

			Assert.Same(a, empty.BoundItem);
			Assert.Null(from.BoundItem);

			// The row full: a crate or another type is no target.
			var archer = Spawn(t, 1);
			var box = stage.Boxes.Single();
			Run(t, "drag " + At(a) + " " + At(box), "wait 1");
			Run(t, "drag " + At(a) + " " + At(archer), "wait 1");
			Assert.Same(a, empty.BoundItem);
			Assert.Same(archer, from.BoundItem);
			Assert.Same(box, stage.TryGetSlotForEntity(box).BoundItem);
		}

		[Fact]
		public void DragOntoAnEqualTower_MergesThemIntoTheNextType_ShowingItOnce()
		{
			using var t = Start();
			var stage = Keep(t);
			var a = Spawn(t, 0);
			var b = Spawn(t, 0);
			var slot = stage.TryGetSlotForEntity(b);
			var overlay = t.Game.Action.Overlay_UnlockTower;

			Run(t, "drag " + At(a) + " " + At(b), "wait 1");

			Assert.Equal("Archer", ((ETower)slot.BoundItem).Type.name);
			Assert.Equal(new[] { "Archer" }, Types(stage));
			Assert.Equal(1, t.Game.Stats.MaxTowerLevel);
			Assert.Equal(1, t.Game.Stats.MergeCount.Total);
			// The unlock showcase for the new type, closed after four seconds.
			Assert.True(overlay.IsActive);
			Assert.Contains(Example.Session.VisibleTexts(), l => l.Contains("[Overlay_UnlockTower] Archer"));
			Run(t, "wait 5");
			Assert.False(overlay.IsActive);

			// Another Archer is no news; with no auto-merge the two Archers stay.
			var box = stage.Boxes.Single();
			Run(t, "tap " + At(box));
			a = Spawn(t, 0);
			b = stage.Towers.First(x => x != a && x.Type == a.Type);
			Run(t, "drag " + At(a) + " " + At(b), "wait 1");
			Assert.False(overlay.IsActive);
			Run(t, "wait 1");
			Assert.Equal(new[] { "Archer", "Archer" }, Types(stage));
		}

		[Fact]
		public void MergeOfFragmentedTowers_FliesTheNamedPieces_AndSkipsUnnamedOnes()
		{
			using var t = Start();
			var stage = Keep(t);
			TowerType peasant = stage.TowerTypes.Towers[0], archer = stage.TowerTypes.Towers[1];
			// Baked fragment data: each tower has a named and an unnamed piece, in opposite order.
			BakedFragmentDataShared.Item Piece(string name) { return new BakedFragmentDataShared.Item { Name = name, Scale = Vector3.one, Rotation = Quaternion.identity }; }
			peasant.BakedFragmentShared.Items = new[] { Piece("Roof"), Piece(null) };
			archer.BakedFragmentShared.Items = new[] { Piece(null), Piece("Roof") };
			archer.Prefab.BakedFragmentData.Parents = new[] { archer.Prefab.transform, archer.Prefab.transform };
			var roof = new GameObject("Roof").AddComponent<TowerFragment>();
			roof.MeshFilter = roof.gameObject.AddComponent<MeshFilter>();
			roof.MeshRenderer = roof.gameObject.AddComponent<MeshRenderer>();
			t.Game.Action.Anim_Merge.Fragments.Add(roof);
			var a = Spawn(t, 0);
			var b = Spawn(t, 0);
			a.BakedFragmentData.Parents = new[] { a.transform, a.transform };
			b.BakedFragmentData.Parents = new[] { b.transform, b.transform };

			Run(t, "drag " + At(a) + " " + At(b), "wait 0.2");
			Assert.Contains(t.Game.Action.Anim_Merge.transform.parent.GetComponentsInChildren<TowerFragment>(), f => f.name.StartsWith("Roof") && f.gameObject.activeSelf);
			Run(t, "wait 2");

			Assert.Equal(new[] { "Archer" }, Types(stage));
			Assert.DoesNotContain(t.Session.AllLogs, l => l.StartsWith("[exception]"));
		}

		[Fact]
		public void AutoMerge_ChainsTheResultIntoAnEqualTower_OnceUpgraded()
		{
			using var t = Start();
			var stage = Keep(t);
			Research(t, "AutoMerge");
			Run(t, "tap " + At(stage.Boxes.Single()));
			Spawn(t, 1);
			var a = Spawn(t, 0);
			var b = stage.Towers.First(x => x != a && x.Type == a.Type);

			Run(t, "drag " + At(a) + " " + At(b), "wait 1");

			Assert.Equal(new[] { "Crossbow" }, Types(stage));
			Assert.Equal(2, t.Game.Stats.MergeCount.Total);
		}

		[Fact]
		public void MergingTheLastTypeOfAStage_GivesTheNextStagesFirst_ShownThere()
		{
			using var t = Start();
			var earth = t.Game.Earth;
			var a = Spawn(t, 5);
			var b = Spawn(t, 5);

			Run(t, "drag " + At(a) + " " + At(b), "wait 7");

			Assert.Empty(Keep(t).Towers);
			Assert.Equal(new[] { "Knight" }, Types(earth.Stages[1]));
			Assert.Equal(1, earth.StageId);
			Assert.Equal(6, t.Game.Stats.MaxTowerLevel);
		}

		[Fact]
		public void MergeResult_IsTheNextType_ThenTheNextStagesFirst_ThenTheCastle()
		{
			using var t = Start();
			var cases = new[] { (Spawn(t, 4), "Trebuchet", 0), (Spawn(t, 5), "Knight", 1), (Spawn(t, 11), "Cannon", 2), (Spawn(t, 17), null, 3) };
			foreach (var (tower, type, stage) in cases)
			{
				var result = tower.GetMergeResult(tower);
				Assert.Equal(type, result.Type == null ? null : result.Type.name);
				Assert.Same(t.Game.Earth.Stages[stage], result.Stage);
				Assert.Equal(tower.Stage != result.Stage, result.IsNextStage);
			}
		}

		//////////////////////////////////////////////////////////////////////////
		// Details, stages

		[Fact]
		public void HoldOnATower_OpensItsDetails_AsDoesTheShopsHelpButton()
		{
			using var t = Start();
			var a = Spawn(t, 1);
			var dialog = t.Game.DialogBoxes.DLG_TowerDetails;

			Run(t, "hold " + At(a));

			Assert.True(dialog.IsActive);
			Assert.Contains(Example.Session.VisibleTexts(), l => l.Contains("[DLG_TowerDetails] Archer"));
			Assert.Single(Keep(t).Towers);

			dialog.Hide();
			Run(t, "wait 1");
			Shop(t).GetItem(0).ShowHelp();
			Run(t, "wait 1");
			Assert.True(dialog.IsActive);
			Assert.Contains(Example.Session.VisibleTexts(), l => l.Contains("[DLG_TowerDetails] Peasant"));
		}

		[Fact]
		public void StagesChangeBySwipeAndButtons_WithinTheStagesUnlocked()
		{
			using var t = Start();
			var earth = t.Game.Earth;
			Spawn(t, 6);
			Run(t, "wait 6");
			Assert.Equal(1, t.Game.GetMaxStage());
			Assert.Equal(1, earth.StageId);

			// A quick upward swipe goes back a stage, a downward one forward, up to the last
			// unlocked.
			Run(t, "drag 100 300 100 700 0.15", "wait 2");
			Assert.Equal(0, earth.StageId);
			Run(t, "drag 100 700 100 300 0.15", "wait 2");
			Assert.Equal(1, earth.StageId);
			Run(t, "drag 100 700 100 300 0.15", "wait 2");
			Assert.Equal(1, earth.StageId);

			Assert.StartsWith("BTN_StageNext is not interactable", t.Session.Click(new[] { "Button[BTN_StageNext].onClick" }));
			Run(t, "click Button[BTN_StagePrev].onClick", "wait 2");
			Assert.Equal(0, earth.StageId);
			Run(t, "click Button[BTN_StageNext].onClick", "wait 2");
			Assert.Equal(1, earth.StageId);
		}

		//////////////////////////////////////////////////////////////////////////
		// Income, castle, birds

		// One tower on one stage: Peasant on the crate stage (enemies with hit points), Knight on
		// the elephants' stage (shots on a timer), Cannon at the boss (jittered shots), and the
		// castle at level 1 (attacks every 3 s).
		[Theory]
		[InlineData(0, 0.5f)]
		[InlineData(1, 364.5f)]
		[InlineData(2, 265720.5f)]
		[InlineData(3, 428000f)]
		public void EachSchedulerPaysItsRate_InShortStepsAndInOneLongStep(int stage, float rate)
		{
			using var t = Start();
			Spawn(t, 6 * stage);
			Run(t, "wait 8");
			Assert.Equal(rate, t.Game.EstimateIncomePerSecond(), 1);

			float before = Scraps(t);
			Run(t, "wait 30");
			Assert.InRange((Scraps(t) - before) / 30f, rate * 0.8f, rate * 1.2f);

			// A 300 s frame (a stall, or the clock moved on): every shot in it is paid.
			before = Scraps(t);
			t.Game.UpdateTime -= TimeSpan.FromSeconds(300);
			Engine.Step();
			Assert.InRange((Scraps(t) - before) / 300f, rate * 0.99f, rate * 1.01f);
		}

		// A tower held from attacking (as the ad tower's showcase holds it) earns nothing at the
		// boss, in a long step as in short ones.
		[Fact]
		public void ATowerNotAttacking_EarnsNothingAtTheBoss_EvenInALongStep()
		{
			using var t = Start();
			Spawn(t, 12).SetAttacking(false);
			Run(t, "wait 8");
			float before = Scraps(t);
			Run(t, "wait 10");
			t.Game.UpdateTime -= TimeSpan.FromSeconds(300);
			Engine.Step();
			Assert.Equal(before, Scraps(t));
		}

		// A slot counts the damage its tower deals and the enemies it kills: a goblin takes three
		// of the Peasant's shots, so kills are at most a third of the damage.
		[Fact]
		public void SlotStats_CountKillsOnlyForShotsThatKill()
		{
			using var t = Start();
			var tower = Spawn(t, 0);
			Run(t, "wait 40");
			var stats = Keep(t).TryGetSlotForEntity(tower).Stats;
			Assert.True(stats.Kills > 0, stats.Damage + " damage, " + stats.Kills + " kills");
			Assert.True(stats.Kills * 3 <= stats.Damage, stats.Damage + " damage, " + stats.Kills + " kills");
		}

		// A globe stage without a sphere collider stands its towers on flat ground (y = 0).
		[Fact]
		public void GlobeStageWithoutASphere_StandsItsTowersOnFlatGround()
		{
			using var t = Start();
			var go = new GameObject("Globe");
			go.SetActive(false);
			go.transform.SetParent(t.Game.Earth.transform, false);
			var globe = go.AddComponent<SGlobe>();
			globe.ExplosionPrefab = new GameObject("Explosion").transform;
			globe.Camera = go.AddComponent<Camera>();
			go.SetActive(true);
			var tower = globe.CreateTower(t.Game.Earth.Stages[0].TowerTypes.Towers[0], Currency.Free);
			tower.transform.localPosition = new Vector3(0f, 1f, 0f);
			Run(t, "wait 1");
			Assert.Equal(0f, tower.transform.localPosition.y, 2);
		}

		[Fact]
		public void TowerIncomeFliesToTheCounter_AndItsPressShowsTheBreakdown()
		{
			using var t = Start();
			Spawn(t, 2);
			var zoomer = t.Game.Resources[0].Zoomer;
			int flying = 0;
			for (int i = 0; i < 30 * 20; i++)
			{
				Engine.Step();
				flying = Math.Max(flying, zoomer.GetComponentsInChildren<UnityEngine.UI.Image>().Length);
			}
			Assert.True(flying > 0);

			Research(t, "BattleIncome");
			Run(t, "click Button[BTN_Income].onClick", "wait 1");
			var texts = Example.Session.VisibleTexts();
			Assert.Contains("  [UIWorld] Base 5/s", texts);
			Assert.Contains("  [UIWorld] Other +50%", texts);
			Assert.Contains("  [UIWorld] Total 7/s", texts);
		}

		[Fact]
		public void CastleLevelsWithEachMergeIntoIt_AndItsEggHatchesAtLevelFour()
		{
			using var t = Start();
			var castle = (SCastle)t.Game.Earth.Stages[3];
			// Stage 2's towers stand where they are put; a drop near an equal one merges them.
			for (int level = 1; level <= 4; level++)
			{
				var a = Spawn(t, 17);
				Spawn(t, 17);
				Run(t, "wait 3");
				Run(t, "drag " + At(a) + " " + At(a, 40f, 20f), "wait 6");
				Assert.Empty(t.Game.Earth.Stages[2].Towers);
				Assert.Equal(3, t.Game.Earth.StageId);
				Assert.Equal(level, t.Game.Stats.CastleLevel);
				Assert.Equal(level.ToString(), castle.Castle.TXT_Level.text);
			}
			Assert.Equal(21, t.Game.Stats.MaxTowerLevel);
			Assert.Equal(4 * 1284000f / 3f, castle.EstimateIncomePerSecond(), 0);
			Assert.Equal(2, castle.GetComponentInChildren<DragonEgg>().StageId);

			// The dragon is out when the castle is next shown.
			Run(t, "click Button[BTN_StagePrev].onClick", "wait 2", "click Button[BTN_StageNext].onClick", "wait 2");
			Assert.True(castle.Castle.Hatched);
			Assert.True(castle.Dragon.gameObject.activeSelf);
		}

		[Fact]
		public void ABirdTapped_DropsItsBagOfGemsOrScraps()
		{
			using var t = Start();
			Phoenix bird = null;
			for (int i = 0; i < 30 * 25 && bird == null; i++)
			{
				Engine.Step();
				bird = Keep(t).GetComponentInChildren<Phoenix>();
			}
			Run(t, "wait 1");
			float scraps = Scraps(t), gems = Gems(t), bonus = bird.BonusFactor;

			Run(t, "tap " + At(bird), "wait 3");

			Assert.True(bird == null);
			Assert.True(Gems(t) - gems == Mathf.Ceil(0.5f * bonus) || Scraps(t) - scraps >= 1000f * bonus,
				"bonus " + bonus + ": " + (Scraps(t) - scraps) + " scraps, " + (Gems(t) - gems) + " gems");
		}

		[Fact]
		public void LuckyScraps_AMessageWithinTwoHours_PaysTwoMinutesOfIncome()
		{
			using var t = Start();
			Spawn(t, 2);
			var messages = t.Game.GameUI.MessagesUI;
			// Fast-forward, as the developer panel's: frames of 1/3 s at ten times the speed.
			Time.timeScale = 10f;
			for (int i = 0; i < 2200 && messages.Instances.Count == 0; i++)
				Engine.Step(1f / 3f);
			Time.timeScale = 1f;
			Assert.Single(messages.Instances);
			Run(t, "wait 1", "click UIMessageItem.Open");
			Assert.Contains(Example.Session.VisibleTexts(), l => l.Contains("[DLG_Message]") && l.Contains("540"));

			float before = Scraps(t);
			Run(t, "click DLG_Message.Hide", "wait 2");

			Assert.InRange(Scraps(t) - before, 540f, 560f);
			Assert.Empty(messages.Instances);
		}
	}
}
