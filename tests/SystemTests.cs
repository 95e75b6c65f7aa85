using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Example;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace GameTests
{
	/// <summary>
	/// The system jobs (issue 12): save, cloud, settings, menu and back key, tutorial, conversations,
	/// messages, codes, developer mode, language and power save, each played from the start's input
	/// lines, then the rules they rest on.
	/// </summary>
	[Collection("Engine")]
	public class SystemTests
	{
		static void Run(TestGame t, params string[] lines)
		{
			foreach (var line in lines)
				t.Session.Execute(line);
		}

		static float Res(TestGame t, int i) { return t.Game.Resources[i].Amount; }
		static string Texts() { return string.Join("\n", Session.VisibleTexts()); }
		static SSlotted Stage0(TestGame t) { return (SSlotted)t.Game.Earth.Stages[0]; }

		// Where a tower or crate shows on screen: near its top, so one behind another is reached.
		static Vector3 Screen(Component c) { return Scene.Instance.CameraManager.MainCamera.WorldToScreenPoint(c.transform.position + Vector3.up * 0.7f); }
		static void TapOn(TestGame t, Component c) { var p = Screen(c); t.Session.Tap(p.x, p.y); }
		static void DragOnto(TestGame t, Component a, Component b) { var p = Screen(a); var q = Screen(b); t.Session.Drag(p.x, p.y, q.x, q.y); }

		// Frames until the condition holds (at most `seconds`).
		static void WaitFor(TestGame t, Func<bool> condition, float seconds = 20f)
		{
			for (float s = 0; s < seconds && !condition(); s += 0.5f)
				Run(t, "wait 0.5");
			Assert.True(condition(), t.Session.Status());
		}

		// Waits for the speech bubble to say `text`; with `dismiss`, taps it until it is gone.
		static void Says(TestGame t, string text, bool dismiss = false)
		{
			WaitFor(t, () => t.Session.Status().Contains("says: \"" + text));
			for (int i = 0; dismiss && i < 10 && t.Session.Status().Contains("says: \"" + text); i++)
				Run(t, "click DialogManager.OnPointerDown", "wait 0.5");
		}

		// The device's back key, pressed for one frame, then `seconds` of frames.
		static void Back(float seconds)
		{
			Input.PressKey(KeyCode.Escape);
			Engine.Step();
			Engine.Run(seconds);
		}

		// A second run of the start on the same PlayerPrefs file: the player leaves the first (it is
		// paused and quits), and launches the app again.
		static void Relaunch(TestGame t)
		{
			t.Session.End();
			Scenes.NewProcess();
			t.Session.Launch();
		}

		// A game saved at a tutorial step in an earlier run, loaded by the next.
		static void LoadAtStep(TestGame t, int step)
		{
			typeof(Coordinator).GetField("tutorialId", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(t.Game.Coordinator, (short)step);
			Relaunch(t);
		}

		// A game whose tutorial was finished in an earlier run (its saved step is the end).
		static void FinishTutorial(TestGame t)
		{
			LoadAtStep(t, Coordinator.TutorialFinishId);
			Run(t, "wait 4");
		}

		// Opens crates and merges equal towers on the first stage until done() holds; speech is
		// tapped away first.
		static void Play(TestGame t, Func<bool> done)
		{
			for (int i = 0; i < 300 && !done(); i++)
			{
				var stage = Stage0(t);
				var box = stage.Boxes.FirstOrDefault(b => !b.IsOpened);
				var pair = stage.Towers.GroupBy(x => x.Type).FirstOrDefault(g => g.Count() >= 2);
				if (t.Session.Status().Contains("says:"))
					Run(t, "click DialogManager.OnPointerDown");
				else if (pair != null)
					DragOnto(t, pair.First(), pair.Last());
				else if (box != null)
					TapOn(t, box);
				Run(t, "wait 1");
			}
			Assert.True(done(), t.Session.Status());
		}

		// Taps on the settings' toggles by their index: 0 screen shake, 1 banner ads, 2 notifications,
		// 3 power save.
		static void Toggles(TestGame t, params int[] ids)
		{
			string[] names = { "ScreenShake", "BannerAds", "Notifications", "PowerSave" };
			foreach (int id in ids)
				Run(t, "click DLG_Settings." + names[id] + "_Changed true");
		}

		// Notes each tutorial step the game passes, frame by frame.
		class StepWatch : MonoBehaviour
		{
			public readonly List<int> Steps = new List<int>();
			public void Update() { int id = Game.Instance.Coordinator.TutorialId; if (!Steps.Contains(id)) Steps.Add(id); }
		}

		//////////////////////////////////////////////////////////////////////////
		// Jobs

		[Fact]
		public void Tutorial_FromAFreshGameToItsEnd_WithItsHandAndBubbles()
		{
			// One fixed draw of the crates' slots and towers, so the drags below meet the same board.
			UnityEngine.Random.InitState(7);
			using var t = TestGame.Start();
			var world = t.Game.WorldUI;
			var coord = t.Game.Coordinator;
			var steps = new GameObject("StepWatch").AddComponent<StepWatch>().Steps;
			Func<string> status = t.Session.Status;

			Says(t, "A crate has arrived!");
			Assert.Contains("hand press: Crate", status());
			Assert.False(world.TAB_Shop.Button.Button.interactable);
			TapOn(t, Stage0(t).Boxes[0]);
			Says(t, "A tower!", true);
			Says(t, "Open the shop");
			Assert.Contains("hand press: BTN_Shop", status());
			Run(t, "click Button[BTN_Shop].onClick");
			Says(t, "Buy a tower");
			Assert.Contains("hand press: TXT_Cost", status());
			Run(t, "click UIShopItem[Peasant].Purchase");
			Says(t, "Well done. Close the shop.");
			Run(t, "click Button[BTN_Shop].onClick");
			Says(t, "Drag one tower");
			Assert.Contains("hand drag: Peasant(Clone), Peasant(Clone)", status());
			DragOnto(t, Stage0(t).Towers[0], Stage0(t).Towers[1]);

			Says(t, "Research brings crates", true);
			Says(t, "Open the upgrades.");
			Run(t, "click Button[BTN_Upgrades].onClick");
			Says(t, "Research crate delivery.");
			Run(t, "click UITechItem[CrateDrop].Purchase");
			Says(t, "Close the upgrades.");
			Run(t, "click Button[BTN_Upgrades].onClick");

			// Crates now drop; a level-2 tower reveals the second row, the first rank the third.
			Play(t, () => t.Game.Stats.MaxTowerLevel >= 2);
			WaitFor(t, () => coord.Tutorial.Slots0.All(s => s.gameObject.activeSelf));
			Play(t, () => t.Game.Rank.LevelF >= 1f);
			Says(t, "You rose in rank!");
			Run(t, "click Button[BTN_Rank].onClick");
			Says(t, "Choose a bonus.");
			Run(t, "click UIRankBonus#0.Select");
			Assert.Equal(0, t.Game.Rank.GetUnspentBonusCount());
			Says(t, "Your bonus is active.");
			Run(t, "click UIRank.SendBack");
			WaitFor(t, () => coord.Tutorial.Slots1.All(s => s.gameObject.activeSelf));

			// Stage 1 opens with a level-6 tower (two level-5 towers from the developer panel).
			Run(t, "click UITTech[TAB_Offers].Input_CheckCode DVLMD", "wait 1");
			Func<ETower[]> fives = () => Stage0(t).Towers.Where(x => x.Type.TowerId == 5).ToArray();
			for (int i = 0; i < 10 && fives().Length < 2; i++)
				if (Stage0(t).Slots.Any(x => x.Available))
					Run(t, "click UIDVLMD.SpawnTower 5", "wait 0.5");
				else
					Play(t, () => Stage0(t).Slots.Any(x => x.Available));
			DragOnto(t, fives()[0], fives()[1]);
			WaitFor(t, () => { if (t.Session.Status().Contains("says:") && !t.Session.Status().Contains("A new land")) Run(t, "click DialogManager.OnPointerDown"); return t.Session.Status().Contains("A new land!"); });
			Assert.Equal(1, t.Game.Earth.StageId);
			Run(t, "click Button[BTN_StagePrev].onClick");
			WaitFor(t, () => coord.TutorialId == Coordinator.TutorialFinishId);
			Assert.True(new UITab[] { world.TAB_Shop, world.TAB_Upgrades, world.TAB_Stats, world.TAB_Offers }.All(tab => tab.Button.Button.interactable));
			// The steps in their order: box and shop, tech, merge hint, rows, rank, stage 1, end.
			Assert.Equal(new[] { 5, 14, 15, 20, 25, 30, 35, 40, 50, 200 }, steps.Where(s => s > 0));
			Assert.DoesNotContain(t.Session.AllLogs, l => l.StartsWith("[exception]"));
		}

		// Issue 16: tech items listed under the closed upgrades tab (a save at step 15) know their tab.
		[Fact]
		public void Tutorial_LoadedAtTheUpgradesStep_RunsWithTheTabClosed()
		{
			using var t = TestGame.Start();
			LoadAtStep(t, 15);
			Says(t, "Open the upgrades.", true);
			Run(t, "wait 2");
			Assert.False(t.Game.WorldUI.TAB_Upgrades.IsActive);
			Assert.DoesNotContain(t.Session.AllLogs, l => l.StartsWith("[exception]"));
		}

		[Fact]
		public void SavePoints_ATowerBoughtAndLeavingTheAppSaveTheGame()
		{
			using var t = TestGame.Start();
			Says(t, "A crate has arrived!");
			TapOn(t, Stage0(t).Boxes[0]);
			Says(t, "A tower!", true);
			Says(t, "Open the shop");
			PlayerPrefs.DeleteKey(Persistence.PPKey_Save);
			Run(t, "click Button[BTN_Shop].onClick", "wait 1", "click UIShopItem[Peasant].Purchase", "wait 0.1");
			// A tower bought is a save point.
			Assert.True(PlayerPrefs.HasKey(Persistence.PPKey_Save));
			Run(t, "wait 5");

			// Leaving the app saves again (a second run's load: SaveTests).
			PlayerPrefs.DeleteKey(Persistence.PPKey_Save);
			Engine.SendApplicationPause(true);
			Assert.True(PlayerPrefs.HasKey(Persistence.PPKey_Save));
			Engine.SendApplicationPause(false);
		}

		[Fact]
		public void Cloud_FromTheSettingsAndTheMenu_StopsAtTheSignIn_AndTheSettingsToggleTurnsItOff()
		{
			using var t = TestGame.Start();
			var persistence = t.Scene.Persistence;
			Run(t, "wait 4", "click GUIManagerCF.SendBack", "wait 1", "click UIMenu.OpenCloud", "wait 3",
				"click DLG_Settings.Show", "wait 1", "click DLG_Settings.CloudSave_Click", "wait 3");
			// Nobody is signed in to Google Play: neither button gets past the sign-in.
			Assert.False(GPGames._IsLoggedIn);
			Assert.False(persistence.CloudSave.AllowSave);
			Assert.False(persistence.DLG_CloudConflict.IsActive);
			Assert.False(PlayerPrefs.HasKey(CloudQuery_PP.EditorCloudKey));

			// With cloud saving on from before, the game sends its save at start and the toggle shows
			// it; a tap turns it off and the local save goes its own way.
			persistence.CloudSave.AllowSave = true;
			Relaunch(t);
			Run(t, "wait 3", "click DLG_Settings.Show", "wait 1");
			Assert.True(PlayerPrefs.HasKey(CloudQuery_PP.EditorCloudKey));
			var toggle = ((DLG_Settings)t.Session.FindComponent("DLG_Settings")).TGL_Cloud;
			Assert.True(toggle.isOn);
			Run(t, "click DLG_Settings.CloudSave_Click", "wait 1");
			Assert.Contains("Cloud save off: User selection.", t.Session.AllLogs);
			Assert.False(toggle.isOn);
			Assert.False(PlayerPrefs.HasKey(Persistence.PPKey_CloudSync));
		}

		[Fact]
		public void Settings_EachIsKeptAndTakesEffect_AndTheNextRunReadsThem()
		{
			using var t = TestGame.Start();
			var settings = t.Scene.Settings;
			var shake = t.Scene.CameraManager.CameraShake;
			Run(t, "wait 4", "click DLG_Settings.Show", "wait 1",
				"click DLG_Settings.MusicVolume_Changed 0.5", "click DLG_Settings.SoundVolume_Changed 0",
				"click DLG_Settings.ScreenShake_Changed false", "click DLG_Settings.BannerAds_Changed true",
				"click DLG_Settings.Notifications_Changed false", "click DLG_Settings.PowerSave_Changed false");
			Assert.Equal((0.5f, 0f, 0, 1, 0, 0), (PlayerPrefs.GetFloat("SET_AUDIO_MusicVol"), PlayerPrefs.GetFloat("SET_AUDIO_SoundVol"), PlayerPrefs.GetInt("SET_EFFECT_ScreenShake"),
				PlayerPrefs.GetInt("SET_ADS_Banner"), PlayerPrefs.GetInt("SET_Notifications"), PlayerPrefs.GetInt("SET_POWERSAVE")));

			// Volumes go to the mixer in decibels, 0.5 as -10 dB and 0 as -80 dB.
			settings.MasterMixer.GetFloat("musicVol", out float music);
			settings.MasterMixer.GetFloat("soundVol", out float sound);
			Assert.Equal((-10f, -80f), (music, sound));
			// No shake and a banner (the notifications toggle: TimeMoneyTests).
			int shakes = shake.Shakes.Count;
			t.Scene.CameraManager.Shake(0.1f, 1f);
			Assert.Equal(shakes, shake.Shakes.Count);
			Assert.True(t.Scene.AdvertManager.BannerVisible);
			Run(t, "click DLG_Settings.ScreenShake_Changed true");
			t.Scene.CameraManager.Shake(0.1f, 1f);
			Assert.Equal(shakes + 1, shake.Shakes.Count);

			// The next run starts with them, and the dialog shows them.
			Run(t, "click DLG_Settings.ScreenShake_Changed false");
			Relaunch(t);
			Run(t, "wait 1", "click DLG_Settings.Show", "wait 1");
			var dlg = (DLG_Settings)t.Session.FindComponent("DLG_Settings");
			t.Scene.Settings.MasterMixer.GetFloat("musicVol", out music);
			Assert.Equal(-10f, music);
			Assert.Equal((0.5f, 0f), (dlg.SLD_MusicVolume.value, dlg.SLD_SoundVolume.value));
			Assert.Equal((false, true, false, false), (dlg.TGL_ScreenShake.isOn, dlg.TGL_BannerAds.isOn, dlg.TGL_BannerNotif.isOn, dlg.TGL_Power.isOn));
			Assert.True(t.Scene.AdvertManager.BannerVisible);
		}

		[Fact]
		public void Menu_TheBackKeyTogglesIt_AndItsGooglePlayButtonsAskForASignIn()
		{
			using var t = TestGame.Start();
			var menu = ((GUIManagerCF)t.Game.GameUI.Manager).MenuUI;
			Run(t, "wait 4");
			Back(1f);
			Assert.True(menu.IsActive);
			Assert.Contains("[UIMenu] Login", Texts());
			// The social buttons behind the first slide out to either side and stay shown.
			Run(t, "wait 0.5");
			Assert.Equal(new[] { -300f, 300f }, ((UIMenu)menu).Socials.Skip(1).Select(s => s.gameObject.activeSelf ? s.transform.localPosition.x : 0f));
			Run(t, "click UIMenu.OpenLogin", "click UIMenu.OpenAchievements", "click UIMenu.OpenLeaderboard", "click UIMenu.ToggleBannerAds", "wait 1");
			// No one can sign in here: nothing opens over the menu, which still offers a login.
			Assert.Same(menu, t.Game.GameUI.Manager.Active);
			Assert.Contains("[UIMenu] Login", Texts());
			Assert.True(t.Scene.Settings.GetBannerAds());
			Back(1f);
			Assert.False(menu.IsActive);
			Assert.True(t.Game.GameUI.IsActive);
			Run(t, "click GUIManagerCF.SendBack", "wait 1", "click UIMenu.Resume", "wait 1");
			Assert.False(menu.IsActive);
		}

		[Fact]
		public void Conversations_ComeWithTowerLevelsAndThePrestige_AndTapsMoveThemOn()
		{
			using var t = TestGame.Start();
			FinishTutorial(t);
			Run(t, "click UITTech[TAB_Offers].Input_CheckCode DVLMD", "wait 1", "click UIDVLMD.SpawnTower 3");
			Says(t, "Your towers reach level 3.", true);
			Assert.Equal(1, t.Game.Coordinator.GetCounter("ConvTriggers"));
			Run(t, "wait 1");
			Assert.DoesNotContain("says:", t.Session.Status());

			// The prestige: its overlay talks before and after, and the next playthrough's loop greets.
			Run(t, "click UIWorld.Prestige", "wait 1", "click DLG_Prestige.Accept");
			Says(t, "Everything you built turns to gems.", true);
			Says(t, "Build again, stronger.", true);
			Says(t, "A new age begins.", true);
			Assert.Equal(1, t.Game.Stats.PrestigeCount);
		}

		[Fact]
		public void StoryConversation_EndsWhenTutorialSpeechBegins()
		{
			using var t = TestGame.Start();
			FinishTutorial(t);
			var coord = t.Game.Coordinator;
			var guide = ((ConversationInstance)coord.Tutorial.Speech.OpenBox).Conversation.Instances[0].Character;
			var story = new GameObject("Story").AddComponent<ConversationInstance>();
			story.Conversation = new ConversationData { Instances = Enumerable.Range(1, 12).Select(i => new ConversationData.Instance
				{ Character = guide, Text = "Story line " + i + "." }).ToArray() };
			coord.Tutorial.Speech.TavernFinished = story;
			coord.NotifyTavernComplete();
			Says(t, "Story line 1.");

			// The tutorial speaks over it; the rest of the story is dropped, not shown after.
			using (var tutorial = coord.Begin(coord.Tutorial.Speech.TechCongrats))
			{
				tutorial.IsWaiting();
				Run(t, "wait 1");
				Assert.Contains("says: \"Crates will now drop by themselves.\"", t.Session.Status());
			}
			Run(t, "wait 1");
			Assert.DoesNotContain("Story line", t.Session.Status());
		}

		[Fact]
		public void Speech_BeepsOnlyWithItsSoundOn()
		{
			using var t = TestGame.Start();
			FinishTutorial(t);
			var dialogs = t.Game.Coordinator.DialogManager;
			var speaker = new GameObject("Speaker").AddComponent<DCharacter>();
			var voice = new GameObject("Voice");
			voice.AddComponent<AudioSource>();
			speaker.SpeechAudio = voice.AddComponent<AudioSourceRandomizer>();
			foreach (bool sound in new[] { false, true })
			{
				dialogs.BeginSpeech(new DCharacterVariant(speaker), dialogs.Templates[0], "Hello there.", -1, sound);
				Run(t, "wait 1");
				Assert.Equal(sound, speaker.SpeechAudio.Sources[0].isPlaying);
				dialogs.CancelSpeech();
				Run(t, "wait 1");
			}
		}

		[Fact]
		public void ConversationCommands_InternalLinesPointTheHandAndWait()
		{
			using var t = TestGame.Start();
			FinishTutorial(t);
			var coord = t.Game.Coordinator;
			var crumbs = coord.Breadcrumbs;
			Coordinator.ConversationExecution Converse(params string[] lines)
			{
				var conv = new GameObject("Conv").AddComponent<ConversationInstance>();
				conv.Conversation = new ConversationData { Instances = lines.Select(l => new ConversationData.Instance
					{ Character = new DCharacterVariant(coord.References.Internal, -1), Text = l }).ToArray() };
				var exec = coord.Begin(conv);
				exec.IsWaiting();
				return exec;
			}

			// "requireBox" drops a crate when none is waiting; "tapentity EBox" points the hand at it.
			Converse("requireBox", "tapentity EBox");
			Assert.Single(Stage0(t).Boxes);
			Assert.Same(Stage0(t).Boxes[0], crumbs.Hand.Targets.Single());
			// A page target gets breadcrumbs and the line waits for it to open.
			var exec = Converse("tapui Tech", "wait");
			Assert.Same(t.Game.WorldUI.TAB_Upgrades, exec.WaitingComponent);
			// "lockworldnav on" locks the stage buttons; any other word unlocks them.
			Converse("lockworldnav on");
			Assert.True(t.Game.IsNavLocked);
			Converse("lockworldnav off");
			Assert.False(t.Game.IsNavLocked);
			// "screenshake" takes its amount and duration after the word.
			Converse("screenshake 0.5 2");
			var shake = t.Scene.CameraManager.CameraShake.Shakes.Last();
			Assert.Equal(2f, shake.Duration);
			// "delay 1" holds the conversation for a second; "tavern" until the tavern is open.
			exec = Converse("delay 1");
			Assert.True(exec.IsWaiting());
			Run(t, "wait 1.1");
			Assert.False(exec.IsWaiting());
			// Decimals take a dot where the device's decimal mark is a comma too.
			var culture = CultureInfo.CurrentCulture;
			CultureInfo.CurrentCulture = new CultureInfo("de-DE");
			try
			{
				exec = Converse("delay 0.5");
				Run(t, "wait 0.6");
				Assert.False(exec.IsWaiting());
				Converse("screenshake 0.5 2.5");
				Assert.Equal(2.5f, t.Scene.CameraManager.CameraShake.Shakes.Last().Duration);
			}
			finally { CultureInfo.CurrentCulture = culture; }
			Assert.True(Converse("tavern").IsWaiting());
		}

		[Fact]
		public void BackKey_APressTogglesTheMenu_AQuickSecondMinimisesInstead()
		{
			using var t = TestGame.Start();
			var menu = ((GUIManagerCF)t.Game.GameUI.Manager).MenuUI;
			Run(t, "wait 4");
			Back(0.2f);
			Assert.True(menu.IsActive);
			// Within 0.4 s: the app is sent to the background and the menu closed behind it.
			Back(1f);
			Assert.False(menu.IsActive);
			Back(1f);
			Assert.True(menu.IsActive);
			Back(0.2f);
			Assert.False(menu.IsActive);
			// A quick press after the one that closed it minimises rather than opening it again.
			Back(1f);
			Assert.False(menu.IsActive);
			Back(1f);
			Assert.True(menu.IsActive);
		}

		[Fact]
		public void Dims_OfAnOpenTabAndDialogStayUntilTheyClose()
		{
			using var t = TestGame.Start();
			FinishTutorial(t);
			var tabs = (GUITabManager)t.Game.WorldUI.TAB_Shop.Manager;
			var dialogs = (DialogBoxManager)t.Session.FindComponent("DialogBoxManager");
			Func<float> tabDim = () => tabs.DimStack.GetComponent<Image>().color.a;
			Func<float> dialogDim = () => dialogs.DimPanel.GetComponent<Image>().color.a;
			Run(t, "click Button[BTN_Shop].onClick", "wait 3");
			Assert.Equal(1f, tabDim(), 2);
			Run(t, "click DLG_Settings.Show", "wait 3");
			Assert.Equal(0.7f, dialogDim(), 2);
			Run(t, "click DLG_Settings.Hide", "click Button[BTN_Shop].onClick", "wait 1");
			Assert.Equal((0f, 0f), (tabDim(), dialogDim()));
		}

		[Fact]
		public void Messages_LuckyScrapsDailyGemsAndTheSale_OpenTheirDialogs()
		{
			using var t = TestGame.Start();
			FinishTutorial(t);
			var tray = t.Game.GameUI.MessagesUI;
			var dlg = t.Game.DialogBoxes.DLG_Message;
			Run(t, "click Button[BTN_Shop].onClick", "wait 1", "click UIShopItem[Peasant].Purchase", "click Button[BTN_Shop].onClick",
				"click UITTech[TAB_Offers].Input_CheckCode HOWORCWARD", "click DLG_MessageBox.Hide",
				"click Button[BTN_Upgrades].onClick", "wait 1", "click UITechItem[DailyGems].Purchase", "click Button[BTN_Upgrades].onClick", "wait 1");

			// Lucky scraps: a draw 5 minutes to 2 hours into play (the developer panel's fast forward,
			// on a device slow enough for 3 s frames), worth two minutes of income.
			Run(t, "click UITTech[TAB_Offers].Input_CheckCode DVLMD", "wait 1", "click UIDVLMD.SetFFwd true");
			Time.maximumDeltaTime = 3f;
			for (int i = 0; i < 300 && tray.Instances.Count == 0; i++)
				Engine.Step(3f);
			Time.maximumDeltaTime = 1f / 3f;
			Run(t, "click UIDVLMD.SetFFwd false", "click UIDVLMD.Close", "wait 1");
			float scraps = Res(t, 0);
			Run(t, "click UIMessageItem.Open", "wait 1");
			Assert.True(dlg.IsActive);
			Assert.Contains("[DLG_Message] 抽奖", Texts());
			float reward = t.Game.EstimateIncomePerSecond_Base() * 120f;
			Run(t, "click DLG_Message.Hide", "wait 2");
			Assert.InRange(Res(t, 0) - scraps, reward, reward + 10f);
			Assert.Empty(tray.Instances);

			// Daily gems: back on a later day, one gem a day per Daily Gems level.
			Func<Sprite, bool> has = icon => tray.Instances.Any(x => x.Item.Icon == icon);
			void Open(Sprite icon) { tray.Instances.First(x => x.Item.Icon == icon).ItemUI.Open(); Run(t, "wait 1"); }
			Run(t, "away 86400", "click DLG_IdleIncome.ClaimIncome", "wait 1");
			float gems = Res(t, 1);
			Open(t.Game.Action.IMG_DailyGems);
			Assert.Contains("[DLG_Message] 特快专递", Texts());
			Run(t, "click DLG_Message.Hide", "wait 2");
			Assert.Equal(gems + 1f, Res(t, 1));

			// The sale: back when a sale window has opened; its dialog leads to the offers tab.
			var tech = t.Game.Technology;
			Func<int, bool> sale = h => tech.GetIsBonusAvailable(DateTime.UtcNow.AddHours(h));
			for (int pass = 0; pass < 2 && !has(t.Game.Action.IMG_Sale); pass++)
			{
				int h = 0;
				while (sale(h) == (pass == 0 && sale(0))) h++;
				Run(t, "away " + (h * 3600 + 1800), "click DLG_IdleIncome.ClaimIncome", "wait 1");
			}
			Open(t.Game.Action.IMG_Sale);
			Assert.Contains("[DLG_Message] 可获得奖金!", Texts());
			Run(t, "click DLG_Message.Hide", "wait 1");
			Assert.True(t.Game.WorldUI.TAB_Offers.IsActive);
		}

		[Fact]
		public void Codes_InTheOffersTabAndTheHiddenSettingsField_AndTheUnlockedCodesRevealedAndShared()
		{
			using var t = TestGame.Start();
			FinishTutorial(t);
			Run(t, "click UITTech[TAB_Offers].Input_CheckCode freesoda");
			Assert.Equal(10f, Res(t, 1));
			Assert.Contains("[DLG_GenericMessage] CODE REDEEMED", Texts());
			Run(t, "click DLG_MessageBox.Hide");

			// The settings' code field appears after its toggle pattern, and takes a code as typed.
			Run(t, "click DLG_Settings.Show", "wait 1");
			var field = ((DLG_Settings)t.Session.FindComponent("DLG_Settings")).INPUT_Code;
			Assert.False(field.gameObject.activeInHierarchy);
			Toggles(t, 0, 2, 3, 2, 3, 2, 0, 0, 0);
			Assert.True(field.gameObject.activeInHierarchy);
			field.text = "HOWORCWARD";
			Run(t, "wait 0.1");
			Assert.Equal(60f, Res(t, 1));
			Assert.Equal("", field.text);
			Run(t, "click DLG_MessageBox.Hide", "click DLG_Settings.Hide");

			// Two codes unlocked in the offers tab: the promo bar counts them, the codes dialog shows
			// the two the game picks from its list, and one is shared.
			Run(t, "click Button[BTN_Offers].onClick", "wait 1", "click UITechItem[SecretCodes].Purchase", "click UITechItem[SecretCodes].Purchase", "wait 1");
			Assert.Equal(40f, Res(t, 1));
			Assert.Contains("[TAB_Offers] 2 codes", Texts());
			var tech = t.Game.Technology;
			var picked = new[] { tech.GetRandomCode(0), tech.GetRandomCode(1) }.Distinct().Select(tech.GetCodeName).ToArray();
			Run(t, "click DLG_Codes.Show", "wait 1");
			var shown = Session.VisibleTexts().Where(l => l.StartsWith("  [DLG_Codes] ")).Select(l => l.Substring(14)).ToList();
			Assert.All(picked, code => Assert.Contains(code, shown));
			// (A code with a space cannot be named on an input line; the other one is shared.)
			string share = picked.First(c => !c.Contains(' '));
			Run(t, "click UICodeItem[" + share + "].ClickShare");
			Assert.Contains("[DLG_GenericMessage] Use code " + share + " for", Texts());
		}

		[Fact]
		public void CodeLookup_AndTheCheatMask_KeptAcrossRuns()
		{
			using var t = TestGame.Start();
			var cheats = TechnologyGame.Cheats;
			Assert.Equal(Enumerable.Range(0, cheats.Length), cheats.Select(c => TechnologyGame.GetCheatIndex(c.Code)));
			Assert.Equal(-1, TechnologyGame.GetCheatIndex("freesoda"));
			// An unknown code is not taken (the field keeps it); a souls code waits for the tavern.
			Assert.False(UITTech.CheckCodeField("NOSUCHCODE"));
			Assert.True(UITTech.CheckCodeField("xmasspirit"));
			Assert.Contains("[DLG_GenericMessage] CODE INACTIVE", Texts());
			Assert.Equal(0u, t.Game.Technology.CheatCodeMask);
			Assert.True(UITTech.CheckCodeField("GOBLIN"));
			Assert.Equal(1u << TechnologyGame.GetCheatIndex("GOBLIN"), t.Game.Technology.CheatCodeMask);
			Assert.False(t.Game.Technology.UseCheatCode(TechnologyGame.GetCheatIndex("GOBLIN")));
			// CHAID shows this install's id.
			Assert.True(UITTech.CheckCodeField("CHAID"));
			Assert.Contains("[DLG_GenericMessage] " + Persistence.ChannelId, Texts());

			Relaunch(t);
			Assert.Equal(1u << TechnologyGame.GetCheatIndex("GOBLIN"), t.Game.Technology.CheatCodeMask);
			Run(t, "click UITTech[TAB_Offers].Input_CheckCode GOBLIN");
			Assert.Contains("[DLG_GenericMessage] CODE EXPIRED", Texts());
		}

		[Fact]
		public void DeveloperMode_ItsPanelAndControls()
		{
			using var t = TestGame.Start();
			FinishTutorial(t);
			Run(t, "click UITTech[TAB_Offers].Input_CheckCode DVLMD", "wait 2");
			var panel = (UIDVLMD)t.Session.FindComponent("UIDVLMD");
			Assert.Same(t.Game.GameUI.transform, panel.transform.parent);
			Assert.Contains(" fps", Texts());
			Assert.Equal(-200f, t.Game.GameUI.rectTransform.offsetMax.y, 1);

			Run(t, "click UIDVLMD.SetAdsEnabled false", "click UIDVLMD.SetFFwd true");
			Assert.False(t.Scene.AdvertManager.EnableReward);
			Assert.Equal(10f, Time.timeScale);
			Run(t, "click UIDVLMD.SetFFwd false", "click UIDVLMD.GiveScraps", "click UIDVLMD.GiveGems", "click UIDVLMD.GiveSouls", "click UIDVLMD.SpawnTower 2", "wait 2");
			Assert.Equal(1f, Time.timeScale);
			Assert.True(Res(t, 0) >= 1000f && Res(t, 1) >= 10f && Res(t, 2) >= 100f);
			Assert.Contains(Stage0(t).Towers, x => x.Type.TowerId == 2);
			// In developer mode leaving the app does not save.
			PlayerPrefs.DeleteKey(Persistence.PPKey_Save);
			Engine.SendApplicationPause(true);
			Engine.SendApplicationPause(false);
			Assert.False(PlayerPrefs.HasKey(Persistence.PPKey_Save));

			Run(t, "click UIDVLMD.Close", "wait 1");
			Assert.False(t.Scene.Settings.GetDeveloperMode());
			Assert.False(panel.gameObject.activeSelf);
		}

		[Fact]
		public void Language_IsTheDevicesAtStart()
		{
			try
			{
				foreach (var (language, label) in new[] { (SystemLanguage.Chinese, "商店"), (SystemLanguage.German, "Laden"), (SystemLanguage.Korean, "Shop") })
				{
					Application.systemLanguage = language;
					using var t = TestGame.Start();
					Assert.Contains("[UIWorld] " + label + "\n", Texts() + "\n");
					// Picked once: a later change of the device language is not followed.
					Application.systemLanguage = SystemLanguage.French;
					Assert.Equal(label, (string)new MultiLang { English = "Shop", Chinese = "商店", French = "Boutique", German = "Laden" });
				}
			}
			finally
			{
				Application.systemLanguage = SystemLanguage.English;
			}
		}

		[Fact]
		public void PowerSave_SleepsEachIdleFrame_AndOffItDoesNot()
		{
			using var t = TestGame.Start();
			FinishTutorial(t);
			Run(t, "wait 16");
			long Frames() { var sw = Stopwatch.StartNew(); for (int i = 0; i < 30; i++) Engine.Step(); return sw.ElapsedMilliseconds; }
			long slow = Frames();
			Assert.True(slow >= 30 * 16, slow + " ms");
			Run(t, "click DLG_Settings.Show", "click DLG_Settings.PowerSave_Changed false", "click DLG_Settings.Hide", "wait 1");
			long fast = Frames();
			Assert.True(fast < slow, fast + " ms");
			Assert.Equal(1, QualitySettings.vSyncCount);
		}

		[Fact]
		public void Settings_DefaultsBeforeAnyChoice_AndTheCodeFieldsTogglePattern()
		{
			using var t = TestGame.Start();
			var s = t.Scene.Settings;
			Assert.Equal((1f, 1f, true, true, false, true), (s.GetMusicVolume(), s.GetSoundVolume(), s.GetScreenShake(), s.GetNotifications(), s.GetBannerAds(), s.GetPowerSave()));
			Assert.False(PlayerPrefs.HasKey("SET_EFFECT_ScreenShake"));

			Run(t, "click DLG_Settings.Show", "wait 1");
			var field = ((DLG_Settings)t.Session.FindComponent("DLG_Settings")).INPUT_Code;
			// A wrong tap starts over without counting itself; so does opening the dialog again.
			Toggles(t, 0, 2, 3, 2, 3, 2, 0, 0, 1);
			Toggles(t, 0, 2, 3, 2, 3, 2, 0, 0);
			Run(t, "click DLG_Settings.Hide", "wait 1", "click DLG_Settings.Show", "wait 1");
			Toggles(t, 0);
			Assert.False(field.gameObject.activeInHierarchy);
			Run(t, "click DLG_Settings.Hide", "wait 1", "click DLG_Settings.Show", "wait 1");
			Toggles(t, 0, 2, 3, 2, 3, 2, 0, 0, 0);
			Assert.True(field.gameObject.activeInHierarchy);
		}

		[Fact]
		public void Tutorial_ASecondRunResumesAtItsSavedStep()
		{
			using var t = TestGame.Start();
			Says(t, "A crate has arrived!");
			TapOn(t, Stage0(t).Boxes[0]);
			Says(t, "A tower!", true);
			Says(t, "Open the shop");
			Relaunch(t);
			// The crate step is behind: no new crate, the shop is open to use, the tech tab not yet.
			Assert.Contains("Starting tutorial at 5", t.Session.AllLogs);
			Says(t, "Open the shop");
			Assert.Empty(Stage0(t).Boxes.Where(b => !b.IsOpened));
			Assert.True(t.Game.WorldUI.TAB_Shop.Button.Button.interactable);
			Assert.False(t.Game.WorldUI.TAB_Upgrades.Button.Button.interactable);
		}
	}
}
