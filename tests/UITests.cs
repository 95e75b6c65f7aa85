using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

namespace GameTests
{
	[Collection("Engine")]
	public class UITests
	{
		// The live entries of a tech tab's list, in list order.
		static UITechItem[] Listed(UITTech tab)
		{
			return tab.GetComponentsInChildren<UITechItem>().Where(i => i.Item != null).ToArray();
		}

		static UITechItem Entry(UITTech tab, string item)
		{
			return Listed(tab).First(i => i.Item.name == item);
		}

		[Fact]
		public void Navigation_OpensAPage_GoesBack_AndRevertsToEntry()
		{
			using var t = TestGame.Start();
			var root = t.Game.GameUI.Manager;
			var menu = ((GUIManagerCF)root).MenuUI;
			var world = t.Game.WorldUI;
			var tabs = world.TAB_Shop.Manager;

			menu.NavigateToSelf();
			Assert.Same(menu, root.Active);
			Assert.Same(t.Game.GameUI, root.LastActive);
			Assert.Equal(GUIManager.Navigation.Forward, root.LastNavigation);
			Engine.Run(0.2f);
			Assert.False(t.Game.GameUI.gameObject.activeSelf);
			// The tabs' manager is in the hidden game screen, so a tab does not open.
			Assert.False(world.TAB_Shop.AttemptNavigateToSelf());

			Assert.True(menu.SendBack());
			Assert.Same(t.Game.GameUI, root.Active);
			Assert.False(menu.IsActive);
			Assert.Equal(GUIManager.Navigation.Back, root.LastNavigation);

			// Tabs open over each other, go back one at a time, and revert to none.
			Assert.True(world.TAB_Shop.AttemptNavigateToSelf());
			world.TAB_Upgrades.NavigateToSelf();
			Assert.True(tabs.SendBack());
			Assert.Same(world.TAB_Shop, tabs.Active);
			world.TAB_Upgrades.NavigateToSelf();
			tabs.RevertToEntry();
			Assert.Null(tabs.Active);
			Assert.Equal(GUIManager.Navigation.None, tabs.LastNavigation);
			Assert.False(world.TAB_Shop.IsActive || world.TAB_Upgrades.IsActive);
			Assert.False(tabs.SendBack());
		}

		[Fact]
		public void Dialog_OverATab_ClosesFirstOnTheBackKey()
		{
			using var t = TestGame.Start();
			Engine.Run(4f); // the welcome sequence has ended
			var tab = t.Game.WorldUI.TAB_Upgrades;
			var dialog = t.Game.DialogBoxes.DLG_TechItem;
			tab.Button.Button.onClick.Invoke();
			Entry(tab, "CrateDrop").ShowHelp();
			Assert.True(dialog.IsActive && tab.IsActive);

			Input.PressKey(KeyCode.Escape);
			Engine.Step();
			Assert.False(dialog.IsActive);
			Assert.True(tab.IsActive);

			Input.PressKey(KeyCode.Escape);
			Engine.Step();
			Assert.False(tab.IsActive);
			Assert.Same(t.Game.GameUI, t.Game.GameUI.Manager.Active);
		}

		[Fact]
		public void PageLeft_SeesTheNextPageAsActive_WhenItDeactivates()
		{
			// UIGame and UITab decide in Deactivate from their manager's Active: the game screen
			// stays shown behind the menu for a moment, a tab closed to none stays to animate out,
			// and one switched from hides at once.
			using var t = TestGame.Start();
			((GUIManagerCF)t.Game.GameUI.Manager).MenuUI.NavigateToSelf();
			Assert.False(t.Game.GameUI.IsActive);
			Assert.True(t.Game.GameUI.gameObject.activeSelf);
			t.Game.GameUI.Manager.RevertToEntry();

			var shop = t.Game.WorldUI.TAB_Shop;
			var upgrades = t.Game.WorldUI.TAB_Upgrades;
			shop.NavigateToSelf();
			upgrades.NavigateToSelf();
			Assert.False(shop.gameObject.activeSelf);

			upgrades.Manager.RevertToEntry();
			Assert.False(upgrades.IsActive);
			Assert.True(upgrades.gameObject.activeSelf);
			Engine.Run(0.2f);
			Assert.False(upgrades.gameObject.activeSelf);
		}

		[Fact]
		public void Tab_WithoutAButton_OpensWithItsSound_WhileItsManagerHasAMarker()
		{
			using var t = TestGame.Start();
			Engine.Run(4f); // the welcome sequence has ended
			var rank = t.Game.WorldUI.TAB_Rank;
			var tabs = (GUITabManager)rank.Manager;
			tabs.SelectedMarker = new GameObject("Marker").AddComponent<RectTransform>();
			t.Session.Execute("click UIWorld.OpenLevel");
			Assert.True(rank.IsActive);
			Assert.True(tabs.TabOpen.Sources[0].isPlaying);
		}

		[Fact]
		public void Messages_AnIconPushedOutReturnsWhenASlotFrees()
		{
			using var t = TestGame.Start();
			var tray = t.Game.GameUI.MessagesUI;
			for (int i = 0; i < 3; i++)
				tray.ShowMessage(new MessageItem());
			Engine.Run(1f);
			var oldest = tray.Instances[2];
			tray.RemoveMessage(tray.Instances[1]);
			Engine.Run(0.3f);
			// A fourth pushes the oldest out while the removed one still hides; then its slot frees.
			tray.ShowMessage(new MessageItem());
			Engine.Run(1f);
			Assert.True(oldest.IsActive);
			Assert.Equal(Vector3.one, oldest.ItemUI.transform.localScale);
		}

		[Fact]
		public void StringifyTime_ShowsTheUnitsOfEachFormat()
		{
			Func<double, UIGame.TimeFormat, string> s = (seconds, format) => UIGame.StringifyTime(TimeSpan.FromSeconds(seconds), format);
			var tiny = UIGame.TimeFormat.TinySecondsPlus;
			Assert.Equal("05s", UIGame.StringifyTime(TimeSpan.FromSeconds(5)));
			Assert.Equal("01m 30s", s(90, tiny));
			Assert.Equal("2h 00m", s(7205, tiny));
			Assert.Equal("1y 35d", s(400 * 86400 + 7, tiny));
			Assert.Equal("3 hrs 02 min 05 sec", s(3 * 3600 + 125, UIGame.TimeFormat.SmallSecondsPlus));
			Assert.Equal("1 days 0 hours 00 minutes", s(86400 + 7, UIGame.TimeFormat.NormalSecondsPlus));
			Assert.Equal("1 hrs 05 sec", s(3605, UIGame.TimeFormat.SmallConcise));
			Assert.Equal("--", UIGame.StringifyTime(TimeSpan.MaxValue, tiny));
		}

		[Fact]
		public void TechList_OnReopening_DropsAnItemBoughtOut_AndKeepsTheOtherEntries()
		{
			using var t = TestGame.Start();
			var tab = t.Game.WorldUI.TAB_Offers;
			tab.NavigateToSelf();
			Engine.Run(0.5f); // the store's products are loaded for the listed in-app items
			var pack = Entry(tab, "StarterPack");
			var others = Listed(tab).Where(i => i != pack).ToArray();
			Assert.NotEmpty(others);

			UnityPurchasing.TestPurchasesSucceed = true;
			try { pack.Purchase(); }
			finally { UnityPurchasing.TestPurchasesSucceed = false; }
			tab.SendBack();
			tab.NavigateToSelf();
			Engine.Step();

			Assert.Equal(others, Listed(tab));
			Assert.True(pack == null);
		}
	}
}
