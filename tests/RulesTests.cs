/*
 * Unit tests that drive the game's rule classes directly, without launching the game: observable
 * and forwarding lists, summation stacks and camera blending, transform helpers, resource sets,
 * upgrade command parsing and SimTime slicing. Tests that depend on time call
 * UnityEngine.Engine.Reset first and then advance the clock with Step or Run, so each value is
 * checked at a known point in a blend. Errors collects the error-level log messages raised while
 * an action runs. MakeUpgrade and MakeGame build bare components on new GameObjects for the
 * upgrade and resource tests.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using Xunit;

namespace GameTests
{
	/// <summary>
	/// xUnit runs tests in the same collection one after another, which matters here because they
	/// share the static engine clock and the global log event.
	/// </summary>
	[Collection("Engine")]
	public class RulesTests
	{
		/// <summary>
		/// Only LogType.Error messages are kept; warnings and plain logs are ignored. The finally
		/// removes the handler even when the action throws, so it never keeps collecting during
		/// later tests.
		/// </summary>
		static List<string> Errors(System.Action action)
		{
			var errors = new List<string>();
			Application.LogCallback log = (text, trace, type) => { if (type == LogType.Error) errors.Add(text); };
			Application.logMessageReceived += log;
			try { action(); }
			finally { Application.logMessageReceived -= log; }
			return errors;
		}

		/// <summary>
		/// Commands holds the lines Apply and GetMeta read; ImpulseCommands holds the lines
		/// Activate reads, which GuessAmount also searches.
		/// </summary>
		static Upgrade MakeUpgrade(string commands, string impulse = "")
		{
			var upgrade = new GameObject("upgrade").AddComponent<Upgrade>();
			upgrade.Commands = commands;
			upgrade.ImpulseCommands = impulse;
			return upgrade;
		}

		// A scene and game that have not woken, holding only their resources.
		static Game MakeGame(params (string name, float amount)[] resources)
		{
			var go = new GameObject("game");
			go.SetActive(false);
			go.AddComponent<Scene>();
			var game = go.AddComponent<Game>();
			// Each tuple becomes a ResourceItem on its own GameObject, in argument order, so the
			// first tuple is Resources[0]; the impulse test relies on Resource1 meaning that first
			// item.
			game.Resources = resources.Select(r =>
			{
				var item = new GameObject(r.name).AddComponent<ResourceItem>();
				item.Amount = r.amount;
				return item;
			}).ToArray();
			return game;
		}

		/// <summary>
		/// Records every ResourceSet handed to it; with it passed to Activate, the test sees the
		/// change while the game's own amounts stay as they were.
		/// </summary>
		class Interceptor : IUpgradeIntercept
		{
			public readonly List<ResourceSet> Got = new List<ResourceSet>();
			public void Intercept(ResourceSet set) { Got.Add(set); }
		}

		[Fact]
		public void ObservableList_ReportsEachSpliceBeforeAndAfterTheChange()
		{
			var list = new ObservableList<string> { "a", "b", "c" };
			var log = new List<string>();
			// The handler arguments are the list, the start index, the count removed and the count
			// added, so Splice(1, 1, {x, y}) logs "1,1,2".
			list.OnSplicing += (c, s, d, a) => log.Add($"before {s},{d},{a} {list}");
			list.OnSpliced += (c, s, d, a) => log.Add($"after {s},{d},{a} {list}");
			list.PropertyChanged += (o, e) => log.Add(e.PropertyName);

			list.Splice(1, 1, new[] { "x", "y" }, true);
			// An indexer set is reported as a one-for-one splice, and because the count does not
			// change, no Count notice follows it.
			list[0] = "z";
			list.RemoveAt(3);
			list.Insert(0, "w");
			list.Clear();

			// Count is raised only after OnSpliced and only when the length changed; Clear reports
			// a single splice removing all four items.
			Assert.Equal(new[] {
				"before 1,1,2 [a, b, c]", "after 1,1,2 [a, x, y, c]", "Count",
				"before 0,1,1 [a, x, y, c]", "after 0,1,1 [z, x, y, c]",
				"before 3,1,0 [z, x, y, c]", "after 3,1,0 [z, x, y]", "Count",
				"before 0,0,1 [z, x, y]", "after 0,0,1 [w, z, x, y]", "Count",
				"before 0,4,0 [w, z, x, y]", "after 0,4,0 []", "Count" }, log);
		}

		[Fact]
		public void ForwardingList_MirrorsItsSourceIndexForIndex()
		{
			var source = new ObservableList<int> { 1, 2, 3 };
			var forward = new ForwardingList<string, int>(i => "n" + i, source);
			// Each mirrored entry must sit at the same index as its source item, mapped through
			// the same function.
			Action<ObservableList<int>> mirrors = s => Assert.Equal(s.Select(i => "n" + i), forward);
			mirrors(source);

			source.Splice(1, 1, new[] { 7, 8 }, true);
			source[0] = 9;
			source.RemoveAt(3);
			source.Insert(0, 5);
			mirrors(source);

			// A new source replaces the contents in one splice and the old one is no longer followed.
			var other = new ObservableList<int> { 4 };
			int splices = 0;
			forward.OnSpliced += (c, s, d, a) => splices++;
			forward.SetSource(other);
			source.Add(6);
			mirrors(other);
			Assert.Equal(2, splices);

			// After Dispose the list is empty and a later change to its source is not mirrored.
			forward.Dispose();
			other.Add(1);
			Assert.Empty(forward);
		}

		[Fact]
		public void ForwardingList_FilteringNullsAppendsAndRemovesByValue()
		{
			var source = new ObservableList<int> { 1, 2, 3 };
			// With filterNulls, an item the function maps to null gets no entry, so the even
			// numbers vanish and the indices no longer match the source.
			var forward = new ForwardingList<string, int>(i => i % 2 == 0 ? null : "n" + i, source, filterNulls: true);
			Assert.Equal(new[] { "n1", "n3" }, forward);
			// GetMapping looks up by source value, not by index; GetMappingOrNull gives null for a
			// value that was filtered out.
			Assert.Equal("n3", forward.GetMapping(3));
			Assert.Null(forward.GetMappingOrNull(2));

			source.Insert(0, 5);
			source.Remove(1);
			source.Add(4);
			// New entries are appended and removals go by value: inserting 5 at the front gives
			// [n1, n3, n5], removing 1 gives [n3, n5], and 4 maps to null, so the order no longer
			// follows the source [5, 2, 3, 4].
			Assert.Equal(new[] { "n3", "n5" }, forward);
			source.Clear();
			Assert.Empty(forward);

			// A null source item has no entry: removing or replacing it leaves the rest as they are.
			var names = new ObservableList<string> { "a", null };
			var upper = new ForwardingList<string, string>(n => n?.ToUpper(), names, filterNulls: true);
			names.RemoveAt(1);
			names.Add(null);
			// Replacing the null at index 1 with "b" adds "B" at the end, giving [A, B]; the
			// earlier removal and re-adding of null changed nothing.
			names[1] = "b";
			Assert.Equal(new[] { "A", "B" }, upper);
		}

		[Fact]
		public void SummationStack_BlendsTopDownAndFadesOutFromTheCurrentWeight()
		{
			UnityEngine.Engine.Reset();
			// The combiner weights each value by its amount and adds it to the result built from
			// the items below it.
			var stack = new SummationStack<float>((res, value, amount) => res + value * amount);
			stack.Add(10f, delay: -10f);
			stack.Add(20f, duration: 1f);
			UnityEngine.Engine.Step();
			UnityEngine.Engine.Step(0.25f);
			// A quarter into its one-second fade-in, 20 holds weight 0.25 and the item below gets
			// the rest: 10 × 0.75 + 20 × 0.25 = 12.5.
			Assert.Equal(12.5f, stack.GetValue());

			// Popped a quarter in, it fades out from that quarter over its own duration.
			stack.Remove(20f);
			Assert.Equal(12.5f, stack.GetValue());
			UnityEngine.Engine.Step(0.125f);
			// Halfway through the fade-out its weight has dropped from 0.25 to 0.125: 10 × 0.875 +
			// 20 × 0.125 = 11.25.
			Assert.Equal(11.25f, stack.GetValue());
			UnityEngine.Engine.Step(0.125f);
			Assert.Equal(10f, stack.GetValue());
			// Once fully faded out, the item leaves the stack, so only the 10 remains.
			Assert.Single(stack.Items);

			// Removing a value that is not in the stack logs an error instead of throwing.
			Assert.Equal(new[] { "20 not found!" }, Errors(() => stack.Remove(20f)));
		}

		[Fact]
		public void SummationStack_LoneItemShowsInFullAndDelayedCutHoldsUntilDue()
		{
			UnityEngine.Engine.Reset();
			var stack = new SummationStack<float>((res, value, amount) => res + value * amount);
			stack.Add(10f, delay: 1f, duration: 1f);
			// Alone in the stack, an item shows at full value even before its one-second delay has
			// passed.
			Assert.Equal(10f, stack.GetValue());
			for (int i = 0; i < 6; i++) UnityEngine.Engine.Step(0.25f);
			Assert.Equal(10f, stack.GetValue());

			// UITavern pops with duration 0 after a delay: full weight until then, gone after.
			stack.Add(20f, delay: -10f, duration: 0f);
			// The arguments after the value are a 0.5-second delay and a zero duration, so the
			// weight drops from 1 to 0 in one step once the delay has passed.
			stack.Remove(20f, 0.5f, 0f);
			UnityEngine.Engine.Step(0.25f);
			Assert.Equal(20f, stack.GetValue());
			UnityEngine.Engine.Step(0.3f);
			// 0.55 seconds is past the 0.5-second delay, so 20 is gone and the value falls back to
			// 10.
			Assert.Equal(10f, stack.GetValue());
		}

		[Fact]
		public void CameraStack_BlendsCamerasThroughAggregateWithEaseInOut()
		{
			UnityEngine.Engine.Reset();
			Camera a = new GameObject("a").AddComponent<Camera>(), b = new GameObject("b").AddComponent<Camera>();
			a.transform.position = new Vector3(0f, 10f, 0f);
			b.transform.position = new Vector3(10f, 10f, 0f);
			a.fieldOfView = 40f;
			b.fieldOfView = 80f;
			var stack = new CameraManager.CameraSummationStack();
			stack.Add(a, -10f);
			stack.Add(b, 0f, 1f);
			UnityEngine.Engine.Step();
			UnityEngine.Engine.Step(0.25f);

			// A quarter of the way in, the cubic in-out gives b a weight of 1/16.
			CameraManager.CameraSummation sum = stack.GetValue();
			Assert.Equal(0.625f, sum.Position.x, 4);
			Assert.Equal(10f, sum.Position.y, 4);
			Assert.Equal(42.5f, sum.OrthoSize, 4);
			Assert.Equal(1f, sum.ViewportRect.width, 4);

			UnityEngine.Engine.Step(0.25f);
			UnityEngine.Engine.Step(0.25f);
			UnityEngine.Engine.Step(0.25f);
			// After four quarter steps b's fade-in is complete, so only its 80 shows.
			Assert.Equal(80f, stack.GetValue().OrthoSize, 4);
		}

		[Fact]
		public void InstantiateUnderAParent_TakesItsLayerOnlyWhenAskedTo()
		{
			var parent = new GameObject("parent");
			parent.layer = 5;
			var template = new GameObject("template");
			template.layer = 3;
			var child = new GameObject("child") { layer = 3 };
			child.transform.SetParent(template.transform, false);

			// The third argument decides whether the parent's layer is copied onto the clone and
			// every child under it; with false, both keep layer 3.
			Transform kept = template.transform.Instantiate(parent.transform, true, false);
			Transform taken = template.transform.Instantiate(parent.transform, true, true);

			Assert.Equal((3, 3), (kept.gameObject.layer, kept.GetChild(0).gameObject.layer));
			Assert.Equal((5, 5), (taken.gameObject.layer, taken.GetChild(0).gameObject.layer));
		}

		[Fact]
		public void CameraTransform_KeepsTheItemsScreenSizeAndItsTurnRelativeToTheCamera()
		{
			UnityEngine.Engine.Reset();
			Camera from = new GameObject("from").AddComponent<Camera>(), to = new GameObject("to").AddComponent<Camera>();
			// AngleAxis(90, right) turns the camera's forward axis to point down, so the item at
			// (0, -10, 0) lies 10 units in front of it.
			from.transform.rotation = Quaternion.AngleAxis(90f, Vector3.right);
			to.transform.position = new Vector3(0f, 0f, 50f);
			to.transform.rotation = Quaternion.AngleAxis(90f, Vector3.up);
			// The item lies below the looking-down camera, its right axis tipped 60 degrees toward it.
			Transform item = new GameObject("item").transform, copy = new GameObject("copy").transform;
			item.position = new Vector3(0f, -10f, 0f);
			item.rotation = Quaternion.AngleAxis(60f, Vector3.forward);

			from.Transform(item, to, copy);

			// The target camera faces +x from (0, 0, 50), so 10 units in front of it is (10, 0,
			// 50); at the same distance the scale stays 1.
			AssertNearly(new Vector3(10f, 0f, 50f), copy.position);
			AssertNearly(Vector3.one, copy.localScale);
			// The item's rotation relative to each camera must agree to within 0.1 degrees.
			Assert.True(Quaternion.Angle(Quaternion.Inverse(from.transform.rotation) * item.rotation, Quaternion.Inverse(to.transform.rotation) * copy.rotation) < 0.1f);
		}

		static void AssertNearly(Vector3 expected, Vector3 actual)
		{
			// Passes when the two vectors lie within 0.001 units of each other; the message shows
			// both on failure.
			Assert.True((expected - actual).magnitude < 1e-3f, "expected " + expected + ", got " + actual);
		}

		[Fact]
		public void CameraManager_EndsAFadeInFromItsWeight_RestoresTheClearColour_AndShowsAnOpaqueOverlay()
		{
			UnityEngine.Engine.Reset();
			var holder = new GameObject("cameras");
			// The holder is deactivated before the manager is added, so the manager is set up by
			// hand from the fields below.
			holder.SetActive(false);
			var cm = holder.AddComponent<CameraManager>();
			Camera Cam(string name) { return new GameObject(name).AddComponent<Camera>(); }
			cm.MainCamera = Cam("Main");
			cm.UICamera = Cam("UI");
			cm.OverlayCamera = Cam("Overlay");
			cm.ClearCamera = Cam("Clear");
			cm.ClearCamera.backgroundColor = Color.blue;
			cm.CameraBounds = new UICameraBounds[0];
			var stage = Cam("Stage");
			stage.transform.position = new Vector3(0f, 10f, 0f);
			stage.backgroundColor = Color.red;
			// The stage camera is pushed with a negative delay, putting it at full weight, so the
			// main camera starts at its y of 10.
			cm.PushCamera(stage, -10f);
			UnityEngine.Engine.Step();

			// Ended halfway through a one-second fade-in, it fades out from half its offset.
			var modification = cm.BeginModification(Vector3.up, Quaternion.identity, 1f, float.MaxValue);
			UnityEngine.Engine.Run(0.5f);
			cm.EndModification(ref modification, 1f);
			cm.UpdateCamera();
			// The upward offset was at half weight when ended, so the main camera sits at 10 + 0.5
			// = 10.5.
			Assert.Equal(10.5f, cm.MainCamera.transform.position.y, 3);

			cm.NotifyClearRequired(true);
			// While a clear is required the clear camera's background is black; releasing it
			// restores the blue set above.
			Assert.Equal(Color.black, cm.ClearCamera.backgroundColor);
			cm.UpdateCamera();
			cm.NotifyClearRequired(false);
			Assert.Equal(Color.blue, cm.ClearCamera.backgroundColor);

			// An opaque overlay alone hides the main and UI cameras and keeps the overlay camera on.
			cm.NotifyOpaqueOverlay(cm, true);
			cm.UpdateCamera();
			Assert.Equal((false, false, true), (cm.MainCamera.enabled, cm.UICamera.enabled, cm.OverlayCamera.gameObject.activeSelf));
			cm.NotifyOpaqueOverlay(cm, false);
			cm.UpdateCamera();
			Assert.False(cm.OverlayCamera.gameObject.activeSelf);
		}

		[Fact]
		public void FragmentLocation_ScalesEachOfTheItemsAxesByItsParent()
		{
			var holder = new GameObject("holder");
			holder.SetActive(false);
			var tower = holder.AddComponent<ETower>();
			tower.Type = holder.AddComponent<TowerType>();
			tower.Type.BakedFragmentShared.Items = new[] { new BakedFragmentDataShared.Item { Name = "Roof", Rotation = Quaternion.identity, Scale = new Vector3(1f, 1f, 3f) } };
			var parent = new GameObject("parent").transform;
			parent.rotation = Quaternion.AngleAxis(90f, Vector3.forward);
			parent.localScale = new Vector3(2f, 1f, 1f);
			tower.BakedFragmentData.Parents = new[] { parent };

			// Item 0's rotation is the identity, so the location takes the parent's rotation
			// unchanged.
			var location = new TowerFragmentData.FragmentLocation(0, tower);

			Assert.Equal(parent.rotation, location.Rotation);
			// Scale is the per-axis product of the parent's (2, 1, 1) and the item's (1, 1, 3),
			// giving (2, 1, 3).
			Assert.True((location.Scale - new Vector3(2f, 1f, 3f)).magnitude < 1e-4f, location.Scale.ToString());
		}

		[Fact]
		public void ResourceSet_ArithmeticKeepsTheLeftCurrency()
		{
			var scraps = new ResourceSet(Currency.Standard, 2.5f);
			// The right-hand currency is ignored: 2.5 Standard plus 5 Premium gives 7.5 Standard.
			Assert.Equal(new ResourceSet(Currency.Standard, 7.5f), scraps + new ResourceSet(Currency.Premium, 5f));
			Assert.Equal(new ResourceSet(Currency.Standard, 3.5f), scraps + 1f);
			Assert.Equal(new ResourceSet(Currency.Standard, 10f), scraps * 4f);
			Assert.Equal(new ResourceSet(Currency.Standard, 2f), scraps.Floor());

			string type = "kept";
			double amount = -1;
			// A zero set reports no cost and leaves both ref arguments as they were.
			Assert.False(ResourceSet.Zero.GetCost(ref type, ref amount));
			Assert.Equal(("kept", -1d), (type, amount));
			// A non-zero set returns true and writes its currency name string and amount into the
			// refs.
			Assert.True(new ResourceSet(Currency.IAP, 3f).GetCost(ref type, ref amount));
			Assert.Equal(("2/2", 3d), (type, amount));
		}

		[Fact]
		public void ResourceSet_FormatsAmountAndName()
		{
			UnityEngine.Engine.Reset();
			// Before any Game exists, the standard currency has no name and shows "<Unknown>"; the
			// Facebook name does not depend on a game.
			Assert.Equal("<Unknown>", ResourceSet.GetResourceName(Currency.Standard));
			Assert.Equal("<Unknown>", ResourceSet.GetResourceName(Currency.None));
			Assert.Equal("Facebook", ResourceSet.GetResourceName(Currency.Facebook));
			Assert.Equal("1.5k 2/2", new ResourceSet(Currency.IAP, 1500f).ToString());
			// A zero amount formats as an empty string, not as "0" plus a name.
			Assert.Equal("", new ResourceSet(Currency.IAP, 0f).ToString());

			MakeGame(("Scraps", 0f), ("Gems", 0f), ("Medals", 0f));
			// Once a game with resources exists, the names are filled in; 12.7 rounds to 13, and
			// 1234567 shortens to 1.2m.
			Assert.Equal("13 碎片", new ResourceSet(Currency.Standard, 12.7f).ToString());
			Assert.Equal("2 宝石", new ResourceSet(Currency.Premium, 2f).ToString());
			Assert.Equal("1.2m Medals", new ResourceSet(Currency.Prestige, 1234567f).ToString());
			Assert.Equal("<out of range>", ResourceSet.GetResourceName((Currency)4));
		}

		[Fact]
		public void Upgrade_AppliesCommandsInOrderOntoTheState()
		{
			UnityEngine.Engine.Reset();
			var upgrade = MakeUpgrade("BoxInterval=5\r\nStandardIncomeFactor*=2\nStandardIncomeFactor+=0.5\n\nAutoMergeCount+=3\nAbility.3=true\nAbility.0=true\nAbility.0=false\nBogus=1");
			Upgrade.StateData state = default;
			var errors = Errors(() => state = upgrade.Apply(Upgrade.StateData.Identity));
			// Lines split on \r\n or \n, blank lines are skipped, and commands run in order: 1 × 2
			// + 0.5 = 2.5. Ability.N sets or clears bit N of the mask, so bit 3 gives 8 and bit 0
			// is set then cleared.
			Assert.Equal((5f, 2.5f, 3, 8u), (state.BoxInterval, state.StandardIncomeFactor, state.AutoMergeCount, state.AbilityMask));
			Assert.Equal(0.2f, state.PhoenixChance);
			// Apply returns a new state; the Identity it was given is not changed.
			Assert.Equal(1f, Upgrade.StateData.Identity.StandardIncomeFactor);
			Assert.Single(errors);
			// An unknown command is logged as an error and the rest still apply.
			Assert.StartsWith("Unknown command: Bogus=1", errors[0]);

			// Technology chains an upgrade bought twice by applying it to its own result.
			state.AbilityMask |= 1;
			state = upgrade.Apply(state);
			// Applied again: 2.5 × 2 + 0.5 = 5.5, 3 + 3 = 6, and the mask 9 loses bit 0 again,
			// leaving 8.
			Assert.Equal((5f, 5.5f, 6, 8u), (state.BoxInterval, state.StandardIncomeFactor, state.AutoMergeCount, state.AbilityMask));
		}

		[Fact]
		public void Upgrade_MultiplierScalesTheDistanceFromOneAndRoundsInts()
		{
			UnityEngine.Engine.Reset();
			var state = MakeUpgrade("StandardIncomeFactor*=3\nPremiumCostFactor/=3\nStartingScrap+=100\nAutoMergeCount+=3\nCrateOpenDragCount=4\nCrateOpenDragCount*=5\nPhoenixChance>=0.5")
				.Apply(Upgrade.StateData.Identity, 0.5f);
			// With multiplier 0.5 a factor keeps half its distance from one: ×3 becomes ×2, so 1
			// becomes 2, and /3 becomes /2, so 1 becomes 0.5.
			Assert.Equal((2f, 0.5f, 1050f), (state.StandardIncomeFactor, state.PremiumCostFactor, state.StartingScrap));
			// Integer fields round: +3 × 0.5 = 1.5 becomes 2, and ×5 becomes ×3, so 4 becomes 12.
			Assert.Equal((2, 12), (state.AutoMergeCount, state.CrateOpenDragCount));
			// >= raises the identity's 0.2 to 0.5.
			Assert.Equal(0.5f, state.PhoenixChance);
		}

		[Fact]
		public void Upgrade_ReadsDecimalsWithADot_OnADeviceWhoseDecimalMarkIsAComma()
		{
			UnityEngine.Engine.Reset();
			var culture = CultureInfo.CurrentCulture;
			// Under de-DE the comma is the decimal mark; the upgrade must still read 1.5 and 0.25.
			// The finally restores the culture so later tests are unaffected.
			CultureInfo.CurrentCulture = new CultureInfo("de-DE");
			try
			{
				var upgrade = MakeUpgrade("StandardIncomeFactor*=1.5\nPhoenixChance=0.25");
				var state = upgrade.Apply(Upgrade.StateData.Identity);
				Assert.Equal((1.5f, 0.25f), (state.StandardIncomeFactor, state.PhoenixChance));
				Assert.Equal(1.5f, upgrade.GetMeta(Upgrade.StateData.Identity).NewValue);
			}
			finally { CultureInfo.CurrentCulture = culture; }
		}

		[Fact]
		public void Upgrade_MalformedCommandsThrow()
		{
			UnityEngine.Engine.Reset();
			// Unlike an unknown command, which is only logged, a line with no operator and a
			// fractional value for BoxTowerLevel throw out of Apply.
			Assert.Throws<NotSupportedException>(() => MakeUpgrade("BoxInterval").Apply(Upgrade.StateData.Identity));
			Assert.Throws<FormatException>(() => MakeUpgrade("BoxTowerLevel+=1.5").Apply(Upgrade.StateData.Identity));
		}

		[Fact]
		public void Upgrade_PreviewsAndGuessesFromTheFirstMatchingLine()
		{
			UnityEngine.Engine.Reset();
			var upgrade = MakeUpgrade("Bogus=1\nAutoMergeCount+=1.5\nBoxInterval=9\nFood+=3", "Resource1+=1\nCoins+=50");
			var state = Upgrade.StateData.Identity;
			state.AutoMergeCount = 2;
			Upgrade.UpgradeMeta meta = upgrade.GetMeta(state);
			// The preview uses the first line naming a known field: Bogus is skipped, and
			// AutoMergeCount reports 2 and the unrounded 2 + 1.5 = 3.5.
			Assert.Equal(("AutoMergeCount", 2f, 3.5f), (meta.Field, meta.CurrentValue, meta.NewValue));

			// The resource commands Activate delivers count as currency lines.
			upgrade.GuessAmount(out string currency, out string value);
			Assert.Equal(("Resource1", "1"), (currency, value));
			MakeUpgrade("", "Resource2+=5").GuessAmount(out currency, out value);
			Assert.Equal(("Resource2", "5"), (currency, value));
			// With no resource line in either list, both outputs are null.
			MakeUpgrade("BoxInterval=9").GuessAmount(out currency, out value);
			Assert.Null(currency);
			Assert.Null(value);
		}

		[Fact]
		public void Upgrade_ImpulseHandsTheResourceChangeToTheIntercept()
		{
			UnityEngine.Engine.Reset();
			Game game = MakeGame(("Scraps", 100f), ("Gems", 3f));
			var intercept = new Interceptor();
			var errors = Errors(() => MakeUpgrade("", "Resource1*=3\nResource2+=10\nNope=1").Activate(game, null, 0.5f, intercept));
			// With multiplier 0.5, ×3 becomes ×2, so 100 gains 100 Standard, and +10 becomes +5
			// Premium; the intercept receives these changes.
			Assert.Equal(new[] { new ResourceSet(Currency.Standard, 100f), new ResourceSet(Currency.Premium, 5f) }, intercept.Got);
			// Because the intercept took the changes, the game's amounts are left as they were.
			Assert.Equal((100f, 3f), (game.Resources[0].Amount, game.Resources[1].Amount));
			Assert.Equal(new[] { "Unable to find command Nope" }, errors);
		}

		class HoverProbe : MonoBehaviour, IInteractionHover
		{
			/// <summary>
			/// Counts the HoverInteraction calls that reach this behaviour.
			/// </summary>
			public int Hovers;
			public void HoverInteraction(Performance performance) { Hovers++; }
		}

		[Fact]
		public void Performance_SendHover_ReachesTheBehaviourGiven()
		{
			var probe = new GameObject("hovered").AddComponent<HoverProbe>();
			new Performance().SendHover(probe);
			Assert.Equal(1, probe.Hovers);
		}

		[Fact]
		public void ResourceZoomer_ModifierCount_GrowsPastFiveWithoutDropping()
		{
			Func<float, int> count = amount => new ResourceZoomer.ZoomInitData(null, Vector3.zero)
				.SetModifier(new ResourceItem.Modifier { Amount = amount }).Count;
			// Amounts of 2.5, 5, 5.2, 6 and 15 give counts of 3, 5, 5, 6 and 10: the count keeps
			// rising past five and never falls as the amount grows.
			Assert.Equal(new[] { 3, 5, 5, 6, 10 }, new[] { 2.5f, 5f, 5.2f, 6f, 15f }.Select(count));
		}

		[Fact]
		public void SimTime_SliceTakesFromTheFrontAndMovesTheRestOn()
		{
			var st = new SimTime(null, SimTime.IncomeTypes.Delivered) { OldTime = 100, NewTime = 110 };
			// Each slice takes up to its length from the front and moves OldTime on; it takes the
			// income type passed in, otherwise the source's type.
			SimTime first = st.Slice(6, SimTime.IncomeTypes.Deferred), second = st.Slice(6), third = st.Slice(6);
			Assert.Equal((100d, 106d, SimTime.IncomeTypes.Deferred), (first.OldTime, first.NewTime, first.IncomeType));
			Assert.Equal((106d, 110d, SimTime.IncomeTypes.Delivered), (second.OldTime, second.NewTime, second.IncomeType));
			// After 100–106 and 106–110 the span is used up, so the third slice and the source
			// both have zero length.
			Assert.Equal(0d, third.DT);
			Assert.Equal(0d, st.DT);
		}

		// Game.Simulate's offline path: slices of the deferred window defer income, are pulled into
		// the window, and the window into the whole span; time past the window earns nothing.
		[Fact]
		public void SimTime_DeferredIncomeIsPulledUpThroughTheSlices()
		{
			var st = new SimTime(null, SimTime.IncomeTypes.Delivered) { NewTime = 20 };
			SimTime window = st.Slice(10, SimTime.IncomeTypes.Deferred);
			SimTime rest = st.Slice(float.MaxValue, SimTime.IncomeTypes.None);
			// The window of 10 seconds gives slices of 6 and 4; the next slice has zero length and
			// ends the loop.
			for (SimTime dt = window.Slice(6); dt.DT > 0; dt = window.Slice(6))
			{
				dt.Deliver(new ResourceSet(Currency.Standard, (float)dt.DT), null);
				dt.Deliver(new ResourceSet(Currency.Prestige, 1f), null);
				window.PullResources(dt);
			}
			// Nothing delivered to the None span reaches the totals: its 99 is lost.
			rest.Deliver(new ResourceSet(Currency.Standard, 99f), null);
			st.PullResources(window);
			st.PullResources(rest);

			// Standard adds up the slice lengths, 6 + 4 = 10, and each of the two slices adds 1
			// Prestige.
			Assert.Equal(new ResourceSet(Currency.Standard, 10f), st.DeferredIncomeStd);
			Assert.Equal(new ResourceSet(Currency.Premium, 0f), st.DeferredIncomePrem);
			Assert.Equal(new ResourceSet(Currency.Prestige, 2f), st.DeferredIncomePrest);

			// A currency with no deferred bucket is logged as undeliverable instead of being
			// stored.
			Assert.Equal(new[] { "Unable to deliver 5 2/2" }, Errors(() => window.DeferResource(new ResourceSet(Currency.IAP, 5f))));
		}
	}
}
