/*
 * Runs the scripted first-loop tutorial and the conversations that fire as the player progresses.
 * Update steps the TutCoordinator coroutine once per frame. It then compares the current prestige
 * loop's triggers with the level stats and starts the matching conversation as the single
 * triggered conversation. A ConversationExecution walks a conversation's lines: lines spoken by
 * References.Internal are waits or ExecuteCommand strings, and all other lines become speech
 * through DialogManager. Progress is kept in tutorialId, which IsSkip raises at each checkpoint,
 * and in bit flags and named counters that Serialize stores. Awake has to run before any counter
 * is read.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Coordinator : MonoBehaviour
{
	/// <summary>
	/// Checkpoint id of the rank section in TutCoordinator.
	/// </summary>
	public const int TutorialTQId = 30;
	/// <summary>
	/// Passed to IsSkip when the coroutine ends, which raises tutorialId to at least 200. A later
	/// load then fails the IsSkip(0, 100) gate and skips the whole tutorial.
	/// </summary>
	public const int TutorialFinishId = 200;

	/// <summary>
	/// Bit flags kept in tutState and tested with HasStateFlag, SetStateFlag and ClearStateFlag.
	/// </summary>
	public const uint StateFlag_TavernVisit = 1 << 0;
	public const uint StateFlag_TavernCompleteDlg = 1 << 1;

	/// <summary>
	/// Mask that NotifyPrestige clears from tutState. It is bit 0, the same bit as
	/// StateFlag_TavernVisit, so a prestige clears the tavern-visit flag and NotifyTavernVisit can
	/// fire again.
	/// </summary>
	public const uint StateClear_Prestige = 1 << 0;

	[System.Serializable]
	public struct ReferenceData
	{
		/// <summary>
		/// Lines spoken by this character are not shown; ConversationExecution runs them as waits
		/// or commands.
		/// </summary>
		public DCharacter Internal;
		public AudioSourceRandomizer Sound_TowerPopIn;
		public AudioSourceRandomizer Sound_CamZoom;
	}
	
	[System.Serializable]
	public struct TutorialData
	{
		[System.Serializable]
		public struct SpeechData
		{
			public Conversation Introduction;
			public Conversation OpenBox;
			public Conversation BuyTower0;
			public Conversation BuyTower1;
			public Conversation BuyTower2;
			public Conversation Merge;
			public Conversation PreTech;
			public Conversation OpenTech;
			public Conversation BuyDrop;
			public Conversation CloseTech;
			public Conversation TechCongrats;
			public Conversation OpenRank;
			public Conversation SpendXP;
			public Conversation CloseRank;
			public Conversation ToStage0;
			public Conversation TavernFinished;
			public Conversation TavernFinishedReturn;
		}

		public SpeechData Speech;

		public Camera S0Cam0;
		public Camera S0Cam1;
		public Camera S0Cam2;

		public ESlot[] Slots0;
		public ESlot[] Slots1;
	}
	
	/// <summary>
	/// Turns on objects in array order up to an index and never turns them off. Dispose turns on
	/// the rest, so leaving a using block early still shows every object.
	/// </summary>
	private struct GOActivator : System.IDisposable
	{
		public readonly Component[] Objects;

		private int goId;

		public GOActivator(Component[] objects)
		{
			this.Objects = objects;
			this.goId = 0;
		}
		/// <summary>
		/// Clamps id to the array length and returns true only when at least one new object was
		/// activated. With 4 objects and goId 1, SetToId(3) activates objects 1 and 2 and returns
		/// true; a later SetToId(2) returns false.
		/// </summary>
		public bool SetToId(int id)
		{
			if (id > Objects.Length)
				id = Objects.Length;

			if (id <= goId)
				return false;

			while (goId < id)
			{
				Objects[goId].gameObject.SetActive(true);
				++goId;
			}

			return true;
		}

		public void Dispose()
		{
			SetToId(Objects.Length);
		}
	}
	/// <summary>
	/// Adds the pop-in sound to GOActivator, played once for each SetToId call that revealed at
	/// least one slot.
	/// </summary>
	private struct SlotActivator : System.IDisposable
	{
		private Coordinator coordinator;
		private GOActivator activator;

		public SlotActivator(Coordinator _coordinator, Component[] objects)
		{
			this.coordinator = _coordinator;
			this.activator = new GOActivator(objects);
		}

		public Component[] Objects { get { return activator.Objects; } }

		public void SetToId(int id)
		{
			if (activator.SetToId(id))
				AudioSourceRandomizerExt.PlayOrNull(coordinator.References.Sound_TowerPopIn);
		}

		public void Dispose()
		{
			activator.Dispose();
		}
	}

	/// <summary>
	/// A time window measured with Time.time. Its Dispose does nothing and exists only so the type
	/// fits the same using pattern as the other helpers.
	/// </summary>
	private struct Waiter : System.IDisposable
	{
		public float StartTime;
		public float Duration;

		public Waiter(float duration)
		{
			StartTime = Time.time;
			Duration = duration;
		}

		/// <summary>
		/// Fraction of the duration that has elapsed. At 0.2 s into a 0.5 s wait it is 0.4, and it
		/// keeps growing past 1 after the wait ends.
		/// </summary>
		public float TimeN { get { return (Time.time - StartTime) / Duration; } }
		public bool IsWaiting() { return Time.time < StartTime + Duration; }

		/// <summary>
		/// Lets `while (waiter)` loop until the duration has passed.
		/// </summary>
		public static implicit operator bool(Waiter w) { return w.IsWaiting(); }

		public void Reset() { StartTime = Time.time;  }

		public void Dispose()
		{
		}
	}

	/// <summary>
	/// Swaps a stage's camera and puts the old one back on Dispose. Both assignments happen inside
	/// a WEarth.StageChangeHold.
	/// </summary>
	private struct StageCamOverride : System.IDisposable
	{
		public readonly Stage Stage;
		public Camera OldCamera;
		public StageCamOverride(Stage stage, Camera newCamera)
		{
			this.Stage = stage;
			this.OldCamera = stage.Camera;
			using (var hold = new WEarth.StageChangeHold(stage.World as WEarth))
				stage.Camera = newCamera;
		}

		public void Dispose()
		{
			using (var hold = new WEarth.StageChangeHold(this.Stage.World as WEarth))
				this.Stage.Camera = OldCamera;
		}
	}

	/// <summary>
	/// Owns one speech from DialogManager; Dispose cancels it. A default instance has a null
	/// Coordinator, which ConversationExecution uses to mean no speech is showing.
	/// </summary>
	public struct DialogInstance : System.IDisposable
	{
		public readonly Coordinator Coordinator;
		public DialogManager.SpeechInstance Instance;
		public DialogInstance(Coordinator coordinator, DialogManager.SpeechInstance instance)
		{
			this.Coordinator = coordinator;
			this.Instance = instance;
		}

		public bool IsWaiting() { return Instance.IsActive; }
		/// <summary>
		/// True only while the speech is active and has been shown for less than duration seconds.
		/// </summary>
		public bool IsWaiting(float duration) { return Instance.IsActive && Instance.TimeSinceActive < duration; }

		public void Dispose()
		{
			Coordinator.DialogManager.CancelSpeech(Instance);
		}
	}

	/// <summary>
	/// Steps through one conversation's lines with a cursor, convId, that starts at -1. Each step
	/// cancels the previous speech, then runs the new line either as a wait, as a command or as
	/// speech. Callers loop on the implicit bool, which both tests the conversation and moves it
	/// forward.
	/// </summary>
	public class ConversationExecution : System.IDisposable
	{
		public readonly Coordinator Coordinator;
		public readonly Conversation Conversation;
		public readonly ConversationData Data;
		/// <summary>
		/// -1 means every line can be advanced by timeout. Otherwise, IsWaiting(timeout) stops
		/// forcing lines once the cursor reaches this index, and ExecuteDlg gives this line the -1
		/// speech argument.
		/// </summary>
		public int NoCancelableId;

		private int convId;
		private DialogInstance dialog;
		private float itemBeginTime;

		public object Context;
		public int ContextArgument;

		/// <summary>
		/// Set by the tap commands in ExecuteCommand and cleared before each command line. Update
		/// and NotifyButtonPressed advance the conversation when this component is opened or
		/// pressed.
		/// </summary>
		public Component WaitingComponent;

		public ConversationExecution(Coordinator coordinator, Conversation conversation, bool cancelable)
		{
			this.Coordinator = coordinator;
			this.Conversation = conversation;
			this.Data = conversation.Select();
			this.NoCancelableId = -1;

			if (!cancelable)
				MakeNonSkippable();

			this.convId = -1;
			this.dialog = new DialogInstance();
		}

		/// <summary>
		/// Marks the last line that is not Internal as the first one that can't be skipped. With
		/// lines [Internal, A, Internal, B], NoCancelableId becomes 3.
		/// </summary>
		public void MakeNonSkippable()
		{
			for (int i = 0; i < Data.Instances.Length; i++)
			{
				if (Data.Instances[i].Character.Character != Coordinator.References.Internal)
					NoCancelableId = i;
			}
		}

		/// <summary>
		/// Works like IsWaiting(), but a speech shown for longer than timeout is moved past if the
		/// cursor is still before NoCancelableId. The next line is then run at once. TutCoordinator
		/// uses 10 s for OpenRank, so each of its speech lines advances by itself after 10 s.
		/// </summary>
		public bool IsWaiting(float timeout)
		{
			if (!this.IsWaiting(false))
				return false;

			if (dialog.Coordinator != null && dialog.Instance.TimeSinceActive > timeout)
			{
				if (NoCancelableId == -1 || this.convId < NoCancelableId)
				{
					if (!this.IterateNext())
						return false;

					if (ExecuteWait())
						return true;
					if (ExecuteCmd())
						return true;
					if (ExecuteDlg())
						return true;
				}
			}

			return true;
		}

		/// <summary>
		/// True while a speech or a wait line holds. Otherwise it advances up to 1000 lines,
		/// running command lines back to back in the same call, until it reaches a wait or a
		/// speech. When the lines run out it returns alwaysTrue. An Internal line whose wait is
		/// already met falls through to ExecuteCmd, so its text is also handed to ExecuteCommand.
		/// </summary>
		public bool IsWaiting(bool alwaysTrue = false)
		{
			if (dialog.Coordinator != null && dialog.IsWaiting())
				return true;

			if (ExecuteWait())
				return true;

			for (int i = 0; i < 1000; i++)
			{
				if (!this.IterateNext())
					return alwaysTrue;

				if (ExecuteWait())
					break;

				if (ExecuteCmd())
					continue;

				ExecuteDlg();
				break;
			}

			return true;
		}

		/// <summary>
		/// Moves exactly one line ahead without checking waits, cancelling the current speech.
		/// Update and NotifyButtonPressed use it once the waited component is opened or pressed.
		/// Returns false at the end or when the line could not be started.
		/// </summary>
		public bool Next()
		{
			if (!this.IterateNext())
				return false;

			if (ExecuteCmd())
				return true;

			if (ExecuteDlg())
				return true;

			return false;
		}

		/// <summary>
		/// Cancels any showing speech before moving the cursor. Once convId reaches Length it stays
		/// there, and this method keeps returning false.
		/// </summary>
		private bool IterateNext()
		{
			if (dialog.Coordinator != null)
			{
				dialog.Dispose();
				dialog = new DialogInstance();
			}

			if (convId >= Data.Instances.Length)
				return false;

			convId++;
			// Start time of the new line, used by "delay" lines.
			itemBeginTime = Time.time;

			if (convId >= Data.Instances.Length)
				return false;

			return true;
		}

		/// <summary>
		/// Internal lines that hold the conversation: "wait" holds until something else advances
		/// the cursor, and "delay N" holds for N seconds after the line was reached. "tavern" holds
		/// until the tavern UI is open, "tavernbuild" until a bar purchase exists, "tavernups"
		/// until an upgrade purchase exists, and texts starting with "world" until the world UI is
		/// open.
		/// </summary>
		private bool ExecuteWait()
		{
			if (convId < 0 || convId >= Data.Instances.Length)
				return false;

			ConversationData.Instance instance = Data.Instances[convId];
			if (instance.Character.Character == Coordinator.References.Internal)
			{
				if (instance.Text == "wait")
					return true;

				// The delay is not applied on frame 0. A number that float.Parse cannot read
				// throws a FormatException.
				if (instance.Text.StartsWith("delay ") && Time.frameCount > 0)
				{
					string str = instance.Text.Substring("delay ".Length);
					// Decimals in the text take a dot, whatever the device's culture.
					if (Time.time - itemBeginTime < float.Parse(str, System.Globalization.CultureInfo.InvariantCulture))
						return true;
				}

				if (instance.Text.StartsWith("tavern"))
				{
					// Any other text that starts with "tavern" does not hold.
					switch (instance.Text)
					{
						case "tavern": if (!Coordinator.Game.GameUI.TavernUI.IsActive) return true; break;
						case "tavernbuild": if (Coordinator.Game.Tavern.GetTotalBarPurchases() == 0) return true; break;
						case "tavernups": if (Coordinator.Game.Tavern.GetTotalUpgradePurchases() == 0) return true; break;
					}
				}

				if (instance.Text.StartsWith("world"))
				{
					if (!Coordinator.Game.GameUI.WorldUI.IsActive)
						return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Any Internal line counts as a command and returns true, even when ExecuteCommand matches
		/// none of its prefixes. WaitingComponent is cleared first, so a command that sets nothing
		/// leaves no component to wait for.
		/// </summary>
		private bool ExecuteCmd()
		{
			if (convId < 0 || convId >= Data.Instances.Length)
				return false;

			ConversationData.Instance instance = Data.Instances[convId];
			if (instance.Character.Character == Coordinator.References.Internal)
			{
				WaitingComponent = null;
				Coordinator.ExecuteCommand(instance.Text, this);
				return true;
			}
	
			return false;
		}

		/// <summary>
		/// Starts a speech for a line with a speaker. A missing speaker is logged and returns
		/// false, so no speech is left active.
		/// </summary>
		private bool ExecuteDlg()
		{
			if (convId < 0 || convId >= Data.Instances.Length)
				return false;

			ConversationData.Instance instance = Data.Instances[convId];

			if (instance.Character.Character == null)
			{
				Debug.LogError("Unable to find character for " + instance.Text);
				return false;
			}

			// The template comes from the conversation first, then from the speaker's default,
			// then from the manager's first template.
			DDialogTemplate template = Data.Template;
			if (template == null) template = instance.Character.Character.DefaultTemplate;
			if (template == null) template = Coordinator.DialogManager.Templates[0];

			// The last argument is -1 for the NoCancelableId line, 0.5 for the first line and 0
			// for every other line.
			dialog = new DialogInstance(Coordinator, Coordinator.DialogManager.BeginSpeech(
				instance.Character, template, instance.Text, NoCancelableId != convId ? (convId != 0 ? 0f : 0.5f) : -1f));

			return true;
		}
		
		/// <summary>
		/// False for null or when IsSkip() reports that the tutorial has passed the current
		/// checkpoint. Otherwise it calls IsWaiting(), which can advance lines, so `while (conv)`
		/// both drives the conversation and tests it each frame.
		/// </summary>
		public static implicit operator bool(ConversationExecution c) { return c != null && !c.Coordinator.IsSkip() && c.IsWaiting(); }

		/// <summary>
		/// Runs the remaining command lines, up to 10 lines, moving past speech lines without
		/// showing them. Trailing commands such as tapcancel or lockworldnav still take effect when
		/// a conversation is cut short.
		/// </summary>
		public void Dispose()
		{
			for (int i = 0; i < 10; i++)
			{
				if (!this.IterateNext())
					break;

				this.ExecuteCmd();
			}

			if (dialog.Coordinator != null)
				dialog.Dispose();
		}
	}

	public Game Game;
	public Breadcrumbs Breadcrumbs;
	public DialogManager DialogManager;
	public ReferenceData References;
	public TutorialData Tutorial;
	/// <summary>
	/// Indexed by Game.Stats.PrestigeCount in GetLoop.
	/// </summary>
	public CONV_Loop[] Loops;

	/// <summary>
	/// Highest tutorial checkpoint reached; it is serialized and only raised by IsSkip, apart from
	/// the resets in StartTutorial.
	/// </summary>
	private short tutorialId;
	public int TutorialId { get { return tutorialId;  } }
	/// <summary>
	/// Checkpoint from the last IsSkip call that had an argument; IsSkip() without arguments
	/// compares against it.
	/// </summary>
	private short lastTutId;

	/// <summary>
	/// The TutCoordinator coroutine, advanced by one MoveNext each Update and dropped when it
	/// finishes.
	/// </summary>
	private System.Collections.IEnumerator tutorialEnum;

	private uint tutState;
	public bool HasStateFlag(uint flag) { return (tutState & flag) != 0; }
	/// <summary>
	/// Returns true only when the flag was not set before. ClearStateFlag below returns true only
	/// when the flag was set.
	/// </summary>
	public bool SetStateFlag(uint flag) { bool res = HasStateFlag(flag); tutState |= flag; return !res; }
	public bool ClearStateFlag(uint flag) { bool res = HasStateFlag(flag); tutState &= ~flag; return res; }

	/// <summary>
	/// The position of a name in this array is its bit in dynamicState. An unknown name gives index
	/// -1. C# uses only the low five bits of a shift count, so -1 reads or writes bit 31.
	/// </summary>
	public string[] DynamicStateNames;
	private uint dynamicState;
	/// <summary>
	/// Names for the entries of dynamicCountStates. An unknown name gives index -1, which throws on
	/// the array access.
	/// </summary>
	public string[] DynamicCounters;
	private int[] dynamicCountStates = new int[0];

	/// <summary>
	/// Set when Update passes new triggers; together with triggeredBusy it allows the last
	/// trigger's conversation to start.
	/// </summary>
	private bool waitingForDlg;
	/// <summary>
	/// Busy handle held while triggeredConv runs. It starts with id -1, and IsValid is checked
	/// before a new one is made.
	/// </summary>
	private Scene.Busy triggeredBusy = new Scene.Busy(-1);
	/// <summary>
	/// The one conversation Update drives itself, as opposed to those the tutorial coroutine owns
	/// in using blocks.
	/// </summary>
	private ConversationExecution triggeredConv;

	private int GetStateId(string state, string[] states)
	{
		return System.Array.IndexOf(states, state);
	}

	public bool HasState(string state) { return HasState(GetStateId(state, DynamicStateNames)); }
	public bool HasState(int stateId) { return ((dynamicState & (1 << stateId)) != 0); }
	public bool SetState(string state, bool value) { return SetState(GetStateId(state, DynamicStateNames), value); }
	public bool SetState(int stateId, bool value)
	{
		uint oldValue = dynamicState;
		uint mask = (1u << stateId);

		if (value) dynamicState |= mask;
		else dynamicState &= ~mask;

		return oldValue != dynamicState;
	}

	public int GetCounter(int stateId) { return dynamicCountStates[stateId]; }
	public int GetCounter(string state) { return GetCounter(GetStateId(state, DynamicCounters)); }
	/// <summary>
	/// Returns true only when the stored value changes.
	/// </summary>
	public bool SetCounter(string state, int value)
	{
		int stateId = GetStateId(state, DynamicCounters);
		int prevValue = GetCounter(stateId);
		if (prevValue == value)
			return false;

		dynamicCountStates[stateId] = value;
		return true;
	}

	public void Awake()
	{
		// Until this runs the array is empty, so every GetCounter call throws. Update reads
		// "ConvTriggers", so DynamicCounters has to contain that name.
		dynamicCountStates = new int[DynamicCounters.Length];
	}

	/// <summary>
	/// Returns null past the last loop, which turns off triggered conversations and the Notify
	/// methods that need a loop.
	/// </summary>
	private CONV_Loop GetLoop()
	{
		int i = this.Game.Stats.PrestigeCount;
		if (i >= Loops.Length)
			return null;

		return Loops[i];
	}

	public void Update()
	{
		// The tutorial moves before the triggers are checked in the same frame.
		if (tutorialEnum != null)
		{
			if (!tutorialEnum.MoveNext())
				tutorialEnum = null;
		}

		CONV_Loop loop = GetLoop();
		if (loop != null)
		{
			Game.LevelStats lvlStats = this.Game.ComputeLevelStats(2.5f);

			// "ConvTriggers" holds how many of this loop's triggers have been passed. Storing it
			// makes passed triggers stay passed across saves.
			int triggers = GetCounter("ConvTriggers");
			int prev = triggers;
			// A trigger passes only when the floor of RequiredTower is at most MaxLevel and
			// RequiredTower itself is at most LevelF. With RequiredTower 3.5, MaxLevel 3 and
			// LevelF 3.2, the first test passes, 3.5 > 3.2 stops the scan and the trigger waits.
			// Several triggers can pass in one frame, and then only the last one's conversation
			// plays.
			for (; triggers < loop.Triggers.Length; ++triggers)
			{
				CONV_Trigger trigg = loop.Triggers[triggers];
				if (Mathf.FloorToInt(trigg.RequiredTower) > lvlStats.MaxLevel)
					break;

				if (trigg.RequiredTower > lvlStats.LevelF)
					break;
			}

			// New triggers cancel the running triggered conversation and take a conversation busy
			// handle before the counter is stored.
			if (prev != triggers)
			{
				this.waitingForDlg = true;

				if (this.triggeredConv != null)
				{
					this.triggeredConv.Dispose();
					this.triggeredConv = null;
				}

				if (!this.triggeredBusy.IsValid)
					this.triggeredBusy = new Scene.Busy(Scene.BusyId_Conversation);

				SetCounter("ConvTriggers", triggers);
			}

			if (this.triggeredConv == null)
			{
				// The conversation starts only once the busy handle reports active. When it
				// starts, triggers is at least 1 because waitingForDlg was set by a trigger.
				if (this.waitingForDlg && this.triggeredBusy.IsValid && this.triggeredBusy.IsActive)
					BeginMainThreadConversation(loop.Triggers[triggers - 1].Conversation);
			}

			if (triggeredConv != null)
			{
				// A conversation waiting on a UIPage moves one line on as soon as that page is
				// open; other components wait for NotifyButtonPressed.
				if (this.triggeredConv.WaitingComponent != null)
				{
					UIPage page = this.triggeredConv.WaitingComponent as UIPage;
					if (page != null && page.IsActive)
						this.triggeredConv.Next();
				}

				// When the conversation has no more to wait on, the busy handle is released and
				// the conversation disposed, which runs its trailing commands.
				if (!this.triggeredConv.IsWaiting())
				{
					this.triggeredBusy.Dispose();
					this.triggeredConv.Dispose();
					this.triggeredBusy = new Scene.Busy(-1);
					this.triggeredConv = null;
				}
			}
		}
	}

	/// <summary>
	/// Replaces the triggered conversation. A null conversation only ends the current one and
	/// disposes the busy handle.
	/// </summary>
	private void BeginMainThreadConversation(Conversation conversation, bool cancelable = true)
	{
		if (this.triggeredConv != null)
		{
			this.triggeredConv.Dispose();
			this.triggeredConv = null;
		}

		if (conversation != null)
		{
			this.triggeredConv = new ConversationExecution(this, conversation, cancelable);
			if (!this.triggeredBusy.IsValid)
				this.triggeredBusy = new Scene.Busy(Scene.BusyId_Conversation);
		}
		else if (this.triggeredBusy.IsValid)
			this.triggeredBusy.Dispose();
	}

	public void StartTutorial(bool isLoad)
	{
		// A coroutine that is still running is drained first. Raising tutorialId to short.MaxValue
		// makes every IsSkip return true, and up to 100 steps let its using blocks dispose their
		// busy handles, conversations and slot activators. The saved id is then put back.
		if (tutorialEnum != null)
		{
			short id = tutorialId;

			tutorialId = short.MaxValue;
			for (int i = 0; i < 100; i++)
			{
				if (!tutorialEnum.MoveNext())
					break;
			}
			tutorialId = id;
		}


		// A new game restarts at checkpoint 0; a load keeps the loaded id, so the coroutine skips
		// every section already passed.
		if (!isLoad)
			tutorialId = 0;

		Breadcrumbs.Hand_Stop();
		this.DialogManager.CancelSpeech(true);

		Debug.Log("Starting tutorial at " + tutorialId);
		tutorialEnum = this.TutCoordinator();
	}

	/// <summary>
	/// A call with tutId records it as the current checkpoint and raises tutorialId to it, then
	/// reports whether tutorialId is past endTutId (by default tutId). With tutorialId 0, IsSkip(5)
	/// sets it to 5 and returns false (5 &gt; 5 is false); with a loaded 30, IsSkip(5) returns
	/// true. Calls without arguments only become true when something else, such as StartTutorial's
	/// drain, raises tutorialId.
	/// </summary>
	private bool IsSkip(short tutId = -1, short endTutId = -1)
	{
		if (tutId == -1)
			tutId = lastTutId;
		else
			lastTutId = tutId;

		if (endTutId == -1)
			endTutId = tutId;

		if (tutId > tutorialId)
			this.tutorialId = tutId;

		return tutorialId > endTutId;
	}

	public bool HasPassed(int tutId)
	{
		// Inclusive: reaching tutId counts as passed.
		return this.tutorialId >= tutId;
	}

	private System.Collections.IEnumerator TutCoordinator()
	{
		WEarth world = this.Game.Earth;
		CameraManager camManager = Singleton<Scene>.Instance.CameraManager;
		// Frame of the coroutine's first step. IsNotLoad is false during that step, so sections
		// replayed at once after a load snap into place without camera animation, pauses or slot
		// pop-ins.
		int sframe = Time.frameCount;

		// The tutorial runs only in the first loop and only while tutorialId has not passed 100.
		if (!IsSkip(0, 100) && this.Game.Stats.PrestigeCount == 0)
		{
			SSlotted stage0 = (world.Stages[0] as SSlotted);
			UIGame gameUI = this.Game.GameUI;
			UIWorld worldUI = gameUI.WorldUI;
			// Tabs are locked here and unlocked as the sections that introduce them are reached.
			worldUI.TAB_Shop.SetEnabled(false);
			worldUI.TAB_Upgrades.SetEnabled(false);
			worldUI.TAB_Stats.SetEnabled(false);
			worldUI.TAB_Offers.SetEnabled(false);

			// Slot groups stay hidden until the SlotActivator blocks further down reveal them.
			SetActiveAll(Tutorial.Slots0, false);
			SetActiveAll(Tutorial.Slots1, false);
			TransitionToCamera(stage0, Tutorial.S0Cam0, IsNotLoad(sframe));

			// Checkpoint 1 spawns the first box only when stage 0 has none.
			if (!IsSkip(1) && stage0.Boxes.Count == 0)
			{
				this.Game.BeginLoading(true);
				ESlot slot = stage0.GetSlotRandomAvailable(0);
				stage0.BoxSpawner.CreateBox(slot);
				this.Game.BeginLoading(false);
			}

			// Checkpoint 5 covers buying towers and the first merge; it is skipped once any tower
			// has reached level 1.
			if (!IsSkip(5) && this.Game.Stats.MaxTowerLevel < 1)
			{
				if (stage0.Towers.Count < 1)
				{
					// Unlike the later steps, the introduction does not wait for busy.IsActive. It
					// runs until the first tower appears.
					using (var busy = Busy_Conv())
					using (var conv = Begin(Tutorial.Speech.Introduction, false))
					{
						while (conv && stage0.Towers.Count == 0)
							yield return null;
					}
					using (var busy = Busy_Conv())
					{
						// Pattern used from here on: hold a conversation busy handle, wait until
						// it is active, then play the conversation inside it.
						while (!IsSkip() && !busy.IsActive)
							yield return null;

						using (var conv = Begin(Tutorial.Speech.OpenBox))
						{
							while (conv)
								yield return null;
						}
					}
					using (var waiter = new Waiter(1.5f))
					{
						while (waiter)
							yield return null;
					}
				}

				gameUI.WorldUI.TAB_Shop.SetEnabled(true);

				if (stage0.Towers.Count < 2)
				{
					using (var busy = Busy_Conv())
					{
						while (!IsSkip() && !busy.IsActive)
							yield return null;

						using (var conv = Begin(Tutorial.Speech.BuyTower0, false))
						{
							while (conv && !worldUI.TAB_Shop.IsActive)
								yield return null;
						}
					}
				}
				// Repeats until two towers exist. Each round waits for the shop to open, prompts a
				// purchase, and praises the second tower when it appears.
				while (stage0.Towers.Count < 2)
				{
					while (!worldUI.TAB_Shop.IsActive)
						yield return null;
					using (var waiter = new Waiter(0.5f))
					{
						while (waiter)
							yield return null;
					}
					using (var busy = Busy_Conv())
					{
						while (!IsSkip() && !busy.IsActive)
							yield return null;

						using (var conv = Begin(Tutorial.Speech.BuyTower1, false))
						{
							while (conv && worldUI.TAB_Shop.IsActive && stage0.Towers.Count < 2)
								yield return null;
						}
						using (var waiter = new Waiter(0.5f))
						{
							while (waiter)
								yield return null;
						}
					}
					if (stage0.Towers.Count >= 2)
					{
						using (var busy = Busy_Conv())
						{
							while (!IsSkip() && !busy.IsActive)
								yield return null;

							using (var conv = Begin(Tutorial.Speech.BuyTower2, false))
							{
								while (conv && worldUI.TAB_Shop.IsActive)
									yield return null;
							}
							using (var waiter = new Waiter(0.5f))
							{
								while (waiter)
									yield return null;
							}
						}
					}
				}
				using (var busy = Busy_Conv())
				{
					while (!IsSkip() && !busy.IsActive)
						yield return null;

					using (var conv = Begin(Tutorial.Speech.Merge, false))
					{
						while (conv && this.Game.Stats.MaxTowerLevel < 1)
							yield return null;
					}
					using (var waiter = new Waiter(0.5f))
					{
						while (waiter)
							yield return null;
					}
				}
				// The busy handle is taken and released only to wait for its turn before the
				// pause.
				using (var busy = Busy_Conv())
				{
					while (!IsSkip() && !busy.IsActive)
						yield return null;
				}
				using (var waiter = new Waiter(1.5f))
				{
					while (waiter)
						yield return null;
				}
			}

			gameUI.WorldUI.TAB_Shop.SetEnabled(true);

			// Checkpoint 14 prompts opening the tech tab while Technology.State.BoxInterval is
			// still 0.
			if (!IsSkip(14) && this.Game.Technology.State.BoxInterval == 0f)
			{
				using (var conv = Begin(Tutorial.Speech.PreTech))
				{
					while (conv && !gameUI.WorldUI.TAB_Upgrades.IsActive)
						yield return null;
				}
			}

			gameUI.WorldUI.TAB_Upgrades.SetEnabled(true);

			// Repeats open, buy and close prompts until BoxInterval is no longer 0 or the
			// checkpoint is passed.
			while (!IsSkip(15) && this.Game.Technology.State.BoxInterval == 0f)
			{
				using (var conv = Begin(Tutorial.Speech.OpenTech))
				{
					while (conv && !gameUI.WorldUI.TAB_Upgrades.IsActive)
						yield return null;
				}

				using (var waiter = new Waiter(0.5f))
				{
					while (waiter)
						yield return null;
				}

				using (var conv = Begin(Tutorial.Speech.BuyDrop, false))
				{
					while (conv && gameUI.WorldUI.TAB_Upgrades.IsActive && this.Game.Technology.State.BoxInterval == 0f)
						yield return null;
				}

				using (var waiter = new Waiter(1.3f))
				{
					while (waiter)
						yield return null;
				}

				if (gameUI.WorldUI.TAB_Upgrades.IsActive)
				{
					using (var conv = Begin(Tutorial.Speech.CloseTech))
					{
						while (conv && gameUI.WorldUI.TAB_Upgrades.IsActive)
							yield return null;
					}
				}
			}

			// Merge hint: for tower ids 0 and 1, once two towers share an id it waits up to 5 s.
			// If no merge happens and the count stays the same, it shows a drag hand on those
			// towers until a level-2 tower exists or that count changes.
			while (!IsSkip() && this.Game.Stats.MaxTowerLevel < 2)
			{
				for (int i = 0; i < 2; i++)
				{
					int c = stage0.GetTowerCountByTId(i);
					if (c >= 2)
					{
						using (var waiter = new Waiter(5f))
						{
							while (waiter)
							{
								if (this.Game.Stats.MaxTowerLevel >= 2)
									break;

								if (c != stage0.GetTowerCountByTId(i))
									break;

								yield return null;
							}
						}

						var towers = new List<ETower>();
						this.Game.World.Stage.GetTowersByTId(i, towers);
						if (towers.Count >= 2)
							Hand_DoDragAnim(towers.ToArray());
						while (true)
						{
							if (this.Game.Stats.MaxTowerLevel >= 2)
								break;

							if (c != stage0.GetTowerCountByTId(i))
								break;
							yield return null;
						}
						Hand_Stop();

					}
				}

				yield return null;
			}
			
			// Checkpoint 20 waits for a level-2 tower and for camera overlays to clear, then
			// pauses briefly unless replaying a load.
			if (!IsSkip(20))
			{
				while (!IsSkip() && this.Game.Stats.MaxTowerLevel < 2)
					yield return null;

				while (!IsSkip() && camManager.HasOverlays)
					yield return null;

				if (!IsSkip() && IsNotLoad(sframe))
				{
					using (var waiter = new Waiter(0.5f))
					{
						while (!IsSkip() && waiter)
							yield return null;
					}
				}
			}

			TransitionToCamera(stage0, Tutorial.S0Cam1, IsNotLoad(sframe));

			if (!IsSkip(25) && IsNotLoad(sframe))
			{
				using (var waiter = new Waiter(0.5f))
				{
					while (!IsSkip() && waiter)
						yield return null;
				}
			}

			// Reveals Slots0 over 0.5 s in proportion to elapsed time. With 4 slots, at 0.2 s
			// TimeN is 0.4 and ceil(1.6) = 2 slots show. Disposing the activator shows any slots
			// left, including on a load when the loop does not run.
			using (var activator = new SlotActivator(this, Tutorial.Slots0))
			{
				using (var waiter = new Waiter(0.5f))
				{
					while (!IsSkip() && IsNotLoad(sframe) && waiter)
					{
						activator.SetToId(Mathf.CeilToInt(waiter.TimeN * activator.Objects.Length));
						yield return null;
					}
				}
			}
			// The rank section runs only while Rank.LevelF is below 2. It waits for rank 1, and
			// talks only if an unspent bonus exists.
			if (!IsSkip(TutorialTQId) && this.Game.Rank.LevelF < 2f)
			{
				while (!IsSkip() && this.Game.Rank.LevelF < 1f)
					yield return null;

				while (!IsSkip() && camManager.HasOverlays)
					yield return null;

				if (!IsSkip() && IsNotLoad(sframe))
				{
					using (var waiter = new Waiter(1f))
					{
						while (!IsSkip() && waiter)
							yield return null;
					}
				}

				if (this.Game.Rank.GetUnspentBonusCount() > 0)
				{
					using (var conv = Begin(Tutorial.Speech.OpenRank))
					{
						while (!IsSkip() && conv.IsWaiting(10f) && !this.Game.GameUI.WorldUI.TAB_Rank.IsActive)
							yield return null;
					}

					if (this.Game.GameUI.WorldUI.TAB_Rank.IsActive)
					{
						using (var conv = Begin(Tutorial.Speech.SpendXP))
						{
							while (!IsSkip() && conv && this.Game.GameUI.WorldUI.TAB_Rank.IsActive && this.Game.Rank.GetUnspentBonusCount() > 0)
							{
								yield return null;
							}
						}

						while (!IsSkip() && this.Game.GameUI.WorldUI.TAB_Rank.IsActive && this.Game.Rank.GetUnspentBonusCount() > 0)
							yield return null;

						using (var busy = Busy_Conv())
						{
							while (!IsSkip() && !busy.IsActive)
								yield return null;
						}

						using (var conv = Begin(Tutorial.Speech.CloseRank))
						{
							while (!IsSkip() && conv && this.Game.GameUI.WorldUI.TAB_Rank.IsActive)
							{
								yield return null;
							}
						}
					}
				}
			}

			// Checkpoint 35 waits until Rank.TimeSinceLevel(1) reaches 1.5.
			while (!IsSkip(35) && this.Game.Rank.TimeSinceLevel(1) < 1.5f)
				yield return null;


			using (var busy = Busy_Conv())
			{
				while (!IsSkip() && !busy.IsActive)
					yield return null;
			}

			if (!IsSkip() && IsNotLoad(sframe))
			{
				using (var waiter = new Waiter(1f))
				{
					while (!IsSkip() && waiter)
						yield return null;
				}
			}

			TransitionToCamera(stage0, Tutorial.S0Cam2, IsNotLoad(sframe));
			if (!IsSkip(40) && IsNotLoad(sframe))
			{
				using (var waiter = new Waiter(0.5f))
				{
					while (!IsSkip() && waiter)
						yield return null;
				}
			}

			using (var activator = new SlotActivator(this, Tutorial.Slots1))
			{
				using (var waiter = new Waiter(0.5f))
				{
					while (!IsSkip() && IsNotLoad(sframe) && waiter)
					{
						activator.SetToId(Mathf.CeilToInt(waiter.TimeN * activator.Objects.Length));
						yield return null;
					}
				}
			}
			// Checkpoint 50 waits until a second stage is unlocked and entered. It then plays
			// ToStage0 until the player returns to stage 0, taking a pre-conversation busy turn
			// first.
			if (!IsSkip(50))
			{
				while (!IsSkip() && this.Game.GetMaxStage() < 1)
					yield return null;

				while (!IsSkip() && world.StageId <= 0)
					yield return null;

				using (var waiter = new Waiter(0.5f))
				{
					while (!IsSkip() && waiter) yield return null;
				}

				using (var busy = Busy_PreConv())
				{
					while (!IsSkip())
					{
						if (busy.IsActive)
							break;
						yield return null;
					}
				}

				using (var conv = Begin(Tutorial.Speech.ToStage0))
				{
					while (!IsSkip() && conv && world.StageId > 0)
						yield return null;
				}
			}

			// End of the first-loop tutorial: every world tab is unlocked.
			this.Game.GameUI.WorldUI.TAB_Shop.SetEnabled(true);
			this.Game.GameUI.WorldUI.TAB_Upgrades.SetEnabled(true);
			this.Game.GameUI.WorldUI.TAB_Stats.SetEnabled(true);
			this.Game.GameUI.WorldUI.TAB_Offers.SetEnabled(true);
		}
	
		IsSkip(TutorialFinishId);
	}
	


	public Scene.Busy Busy_PreConv() { return new Scene.Busy(Scene.BusyId_PreConversation); }
	public Scene.Busy Busy_Conv() { return new Scene.Busy(Scene.BusyId_Conversation); }

	/// <summary>
	/// False only during the frame in which the coroutine first ran.
	/// </summary>
	private bool IsNotLoad(int sframe)
	{
		return Time.frameCount != sframe;
	}

	/// <summary>
	/// When the stage's current camera is in the summation list, the old camera is faded out and
	/// the new one faded in at the same index, over 0.5 s or instantly. The stage's camera is
	/// replaced either way.
	/// </summary>
	private void TransitionToCamera(Stage stage, Camera camera, bool animate = true)
	{
		if (animate)
			References.Sound_CamZoom.PlayOrNull();

		CameraManager camManager = Singleton<Scene>.Instance.CameraManager;

		int camId = camManager.Summation.GetIndex(stage.Camera);
		if (camId >= 0)
		{
			float speed = animate ? 0.5f : 0f;
			camManager.Summation.Remove(stage.Camera, speed, 0f);
			camManager.Summation.Add(camera, 0f, speed, camId);
		}

		stage.Camera = camera;
	}

	private void SetActiveAll(MonoBehaviour[] objects, bool active)
	{
		for (int i = 0; i < objects.Length; i++)
			objects[i].gameObject.SetActive(active);
	}

	/// <summary>
	/// Interprets one command string. Each Consume strips its matched prefix, so the remaining
	/// checks see only the rest of the text. The tapui, tapshop, taptech, taptavern and taptavup
	/// branches write execution.WaitingComponent and so need a non-null execution.
	/// </summary>
	public void ExecuteCommand(string cmd, ConversationExecution execution = null)
	{
		// tapentity and dragentity take an entity type, EBox or ETower, followed for ETower by a
		// tower id that defaults to -1.
		bool isTap = Consume(ref cmd, "tapentity ");
		bool isDrag = Consume(ref cmd, "dragentity ");

		if (isTap || isDrag)
		{
			Component[] breadcrumbTargets = null;
			string entType = TakeWord(ref cmd);
			if (entType != null)
			{
				switch (entType)
				{
					case "EBox": breadcrumbTargets = this.Game.World.Stage.Boxes.ToArray(); break;

					case "ETower":
						{
							int tId = (int)TakeFloat(ref cmd, -1);
							List<ETower> tmpTowers = new List<ETower>();
							this.Game.World.Stage.GetTowersByTId(tId, tmpTowers);
							breadcrumbTargets = tmpTowers.ToArray();
						}
						break;
				}
			}

			if (breadcrumbTargets != null)
			{
				if (isTap)
					Hand_DoPressAnim(breadcrumbTargets);
				else
					Hand_DoDragAnim(breadcrumbTargets);
			}
		}

		// tapui targets a named UI element. A UIPage gets breadcrumbs and is advanced by Update
		// when it opens; any other component gets a press hand and is advanced by
		// NotifyButtonPressed.
		if (Consume(ref cmd, "tapui "))
		{
			Component target = null;

			string str = TakeWord(ref cmd);
			if (str != null)
			{
				switch (str)
				{
					case "Shop": target = this.Game.GameUI.WorldUI.TAB_Shop; break;
					case "ShopClose": target = this.Game.GameUI.WorldUI.TAB_Shop.CloseButton; break;
					case "Tech": target = this.Game.GameUI.WorldUI.TAB_Upgrades; break;
					case "TechClose": target = this.Game.GameUI.WorldUI.TAB_Upgrades.CloseButton; break;
					case "RankBtn": target = this.Game.GameUI.WorldUI.LevelUp.Glow; break;
					case "StagePrev": target = this.Game.GameUI.WorldUI.BTN_StagePrev; break;
					case "StageNext": target = this.Game.GameUI.WorldUI.BTN_StageNext; break;
					case "NavTavern": target = this.Game.GameUI.TavernUI; break;
					case "TavernBuild": target = this.Game.TavernUI.TAB_Build; break;
					case "TavernUpgrades": target = this.Game.TavernUI.TAB_Upgrades; break;
					case "NavWorld": target = this.Game.GameUI.WorldUI; break;
				}
			}

			if (target != null)
			{
				if (target is UIPage)
				{
					Breadcrumbs.SetTargets(target);
					execution.WaitingComponent = target;
				}
				else
				{
					execution.WaitingComponent = target;
					this.Hand_DoPressAnim(target);
				}
			}
		}

		if (Consume(ref cmd, "tapshop "))
		{
			// Shop index parsed with int.Parse, which throws on text that is not a number.
			int i = int.Parse(TakeWord(ref cmd));
			UIShopItem item = this.Game.GameUI.WorldUI.TAB_Shop.GetItem(i);
			execution.WaitingComponent = item;
			if (item != null)
				this.Hand_DoPressAnim(item.TXT_Cost != null ? item.TXT_Cost : item);
		}

		if (Consume(ref cmd, "taptech "))
		{
			// The rest of the command, after the prefix, is the tech item name.
			TechItem type = this.Game.Technology.GetItem(cmd);
			UITechItem item = this.Game.GameUI.WorldUI.TAB_Upgrades.GetItem(type);
			execution.WaitingComponent = item;
			if (item != null)
				this.Hand_DoPressAnim(item.TXT_Cost != null ? item.TXT_Cost : item);
		}

		if (Consume(ref cmd, "taptavern "))
		{
			var i = (int)TakeFloat(ref cmd, 0);
			UITavernUItem item = this.Game.GameUI.TavernUI.barItems[i];
			execution.WaitingComponent = item;
			if (item != null)
				this.Hand_DoPressAnim(item.BuyButton != null ? item.BuyButton : item);
		}

		if (Consume(ref cmd, "taptavup "))
		{
			UITavernUItem item = this.Game.GameUI.TavernUI.GetItem(cmd);
			execution.WaitingComponent = item;
			if (item != null)
				this.Hand_DoPressAnim(item.BuyButton != null ? item.BuyButton : item);
		}

		if (Consume(ref cmd, "tapcancel"))
		{
			Hand_Stop();
		}

		// Makes the running conversation non-skippable from its last speech line.
		if (Consume(ref cmd, "noskip") && execution != null)
		{
			execution.MakeNonSkippable();
		}

		// Spawns a box on stage 0 only when it has no unopened box.
		if (Consume(ref cmd, "requireBox"))
		{
			SSlotted stage = this.Game.Earth.Stages[0] as SSlotted;
			if (stage.UnopenedBoxCount == 0)
				stage.BoxSpawner.CreateBox(stage.GetSlotRandomAvailable(0));
		}

		// Optional amount and duration follow, defaulting to 0.02 and 0.2; "screenshake 0.05"
		// shakes by 0.05 for 0.2 s.
		if (Consume(ref cmd, "screenshake", true))
		{
			float amount = TakeFloat(ref cmd, 0.02f);
			float duration = TakeFloat(ref cmd, 0.2f);

			Singleton<Scene>.Instance.CameraManager.Shake(amount, duration);
		}

		if (Consume(ref cmd, "lockworldnav "))
		{
			string value = TakeWord(ref cmd);
			// Any value other than "on", or no value, unlocks world navigation.
			if (value != null && value == "on")
				Game.LockWorldNavigation(true);
			else
				Game.LockWorldNavigation(false);
		}

		if (Consume(ref cmd, "endgamedlg"))
		{
			// Minimises the app only when the player confirms.
			this.Game.ShowConfirm("Something more?", "Ascend to a higher plane of consciousness!",(bool result) =>
			{
				if (!result)
					return;

				Scene.TryMinimise();
			});
		}

		if (Consume(ref cmd, "endgamereturndlg"))
		{
			Game.DialogBoxes.DLG_GameEnd.Show();
		}
	}
	private void Hand_DoDragAnim(params Component[] components) { Breadcrumbs.Hand_DoDragAnim(components); }
	private void Hand_DoPressAnim(params Component[] components) { Breadcrumbs.Hand_DoPressAnim(components); }
	private void Hand_Stop() { Breadcrumbs.Hand_Stop(); }

	/// <summary>
	/// On a prefix match, cuts the prefix, and with skipWhite also the whitespace after it, from
	/// str. "screenshake  0.1" becomes "0.1".
	/// </summary>
	private bool Consume(ref string str, string cmd, bool skipWhite = false)
	{
		if (!str.StartsWith(cmd))
			return false;

		int id = cmd.Length;
		while (skipWhite && id < str.Length && char.IsWhiteSpace(str[id])) ++id;
		str = str.Substring(id);

		return true;
	}
	/// <summary>
	/// Returns the text before the first space, or all of str when there is none. Without
	/// skipWhite, the rest keeps its leading space; with it, "0.05 0.3" returns "0.05" and leaves
	/// "0.3".
	/// </summary>
	private string TakeWord(ref string str, bool skipWhite = false)
	{
		int id = str.IndexOf(' ');
		if (id == -1) id = str.Length;

		string res = str.Substring(0, id);

		while (skipWhite && id < str.Length && char.IsWhiteSpace(str[id])) ++id;
		str = str.Substring(id);

		return res;
	}
	private float TakeFloat(ref string str, float def)
	{
		string word = TakeWord(ref str, true);
		// An empty word gives def; otherwise the word is parsed with dots as decimals, and text
		// that is not a number throws.
		return !string.IsNullOrEmpty(word) ? float.Parse(word, System.Globalization.CultureInfo.InvariantCulture) : def;
	}

	/// <summary>
	/// Ends any triggered conversation and frees its busy handle first. A null conversation returns
	/// null, which the implicit bool treats as finished. The caller owns the result and disposes
	/// it.
	/// </summary>
	public ConversationExecution Begin(Conversation conversation, bool cancelable = true)
	{
		if (conversation == null)
			return null;

		BeginMainThreadConversation(null);
		return new ConversationExecution(this, conversation, cancelable);
	}
	public ConversationExecution NotifyPrestigeBegin()
	{
		CONV_Loop loop = GetLoop();
		if (loop == null) return null;

		return this.Begin(loop.PrestigeBegin);
	}
	public ConversationExecution NotifyPrestigeEnd()
	{
		CONV_Loop loop = GetLoop();
		if (loop == null) return null;

		return this.Begin(loop.PrestigeEnd);
	}
	/// <summary>
	/// Returns true only when the loop has a start conversation, which is queued as the triggered
	/// conversation.
	/// </summary>
	public bool NotifyGameBegin()
	{
		CONV_Loop loop = GetLoop();
		if (loop == null || loop.GameStart == null)
			return false;

		this.BeginMainThreadConversation(loop.GameStart);
		return true;
	}

	/// <summary>
	/// Plays the loop's tavern conversation once; the flag blocks repeats until NotifyPrestige
	/// clears the shared bit.
	/// </summary>
	public bool NotifyTavernVisit()
	{
		if (HasStateFlag(StateFlag_TavernVisit))
			return false;

		CONV_Loop loop = GetLoop();
		if (loop == null || loop.TavernVisit == null)
			return false;

		this.BeginMainThreadConversation(loop.TavernVisit);

		SetStateFlag(StateFlag_TavernVisit);
		return true;
	}
	public void NotifyTavernComplete()
	{
		// The flag carries the finished tavern over to the next NotifyResume, which plays the
		// return conversation once and clears it.
		SetStateFlag(StateFlag_TavernCompleteDlg);
		this.BeginMainThreadConversation(Tutorial.Speech.TavernFinished);
	}

	public void NotifyResume()
	{
		if (HasStateFlag(StateFlag_TavernCompleteDlg))
		{
			this.BeginMainThreadConversation(Tutorial.Speech.TavernFinishedReturn);
			ClearStateFlag(StateFlag_TavernCompleteDlg);
		}
	}

	public void NotifyButtonPressed(Component component)
	{
		if (triggeredConv == null)
			return;

		// The waited component goes through Breadcrumbs.TranslateTarget before comparison. Only a
		// reference match with the pressed component advances one line.
		Component target = this.Breadcrumbs.TranslateTarget(triggeredConv.WaitingComponent);
		if (target == component)
			triggeredConv.Next();
	}

	public void NotifyPrestige()
	{
		tutState &= ~StateClear_Prestige;
	}

	/// <summary>
	/// Stores tutorialId, the counters, dynamicState and tutState in that order, then the
	/// conversation picks from format version 5 onward. With a null coordinator the same layout is
	/// kept with zero placeholders, and counters go to _intArr.
	/// </summary>
	public static void Serialize(Serializer serializer, Coordinator coordinator)
	{
		if (coordinator != null)
			serializer.Serialize(ref coordinator.tutorialId);
		else
			serializer.SerializeInline((short)0);


		if (coordinator != null)
			serializer.Serialize(ref coordinator.dynamicCountStates);
		else
			serializer.Serialize(ref _intArr);

		if (coordinator != null)
			serializer.Serialize(ref coordinator.dynamicState);
		else
			serializer.SerializeInline((uint)0);

		if (coordinator != null)
			serializer.Serialize(ref coordinator.tutState);
		else
			serializer.SerializeInline((uint)0);

		// Conversation picks are stored from format version 5 onward: for the sets under the
		// coordinator, in hierarchy order, a count and one byte each. Extra saved picks are read
		// and dropped.
		if (serializer.Version >= 5)
		{
			ConversationSet[] sets = coordinator != null ? coordinator.GetComponentsInChildren<ConversationSet>(true) : new ConversationSet[0];
			byte setCount = serializer.SerializeInline((byte)sets.Length);
			for (int i = 0; i < setCount; i++)
				ConversationSet.Serialize(serializer, i < sets.Length ? sets[i] : null);

			ConversationSetInline[] inlineSets = coordinator != null ? coordinator.GetComponentsInChildren<ConversationSetInline>(true) : new ConversationSetInline[0];
			byte inlineCount = serializer.SerializeInline((byte)inlineSets.Length);
			for (int i = 0; i < inlineCount; i++)
				ConversationSetInline.Serialize(serializer, i < inlineSets.Length ? inlineSets[i] : null);
		}
	}

	static int[] _intArr;
}
