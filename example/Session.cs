using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Example
{
	/// <summary>
	/// A running game driven by input lines, as a player would drive the device:
	/// <list type="bullet">
	/// <item><c>tap X Y</c>, <c>drag X1 Y1 X2 Y2 [S]</c>, <c>hold X Y</c>: a touch at screen points (pixels,
	/// origin bottom left, screen 1080 x 1920), through the Input stand-in into the game's input
	/// component; a drag takes S seconds (a third by default; a swipe under 0.3 s is a flick);</item>
	/// <item><c>click Type.Method [args]</c>: what a button does, the public handler called on the live
	/// component (<c>Type[Name].Method</c> picks the one whose object, or whose Item or that of a
	/// component beside it, is called Name;
	/// <c>Type#N.Method</c> the Nth; arguments are words; a UnityEvent member such as
	/// <c>Button[BTN_StagePrev].onClick</c> is invoked);</item>
	/// <item><c>wait S</c>: S seconds of frames; <c>away S</c>: the app paused, S seconds pass,
	/// resumed;</item>
	/// <item><c>show</c>: resources, visible texts and counters.</item>
	/// </list>
	/// After each line it writes what the game logged and a status line.
	/// </summary>
	public class Session : IDisposable
	{
		readonly TextWriter output;
		readonly List<string> logs = new List<string>();

		public Session(TextWriter output)
		{
			this.output = output;
			Application.logMessageReceived += OnLog;
		}

		public Game Game { get { return Game.Instance; } }

		/// <summary>
		/// Stops listening to the game's log.
		/// </summary>
		public void Dispose()
		{
			Application.logMessageReceived -= OnLog;
		}

		/// <summary>
		/// Everything the game logged, as printed (also for tests).
		/// </summary>
		public readonly List<string> AllLogs = new List<string>();

		void OnLog(string condition, string stackTrace, LogType type)
		{
			string line = type == LogType.Log ? condition : "[" + type.ToString().ToLowerInvariant() + "] " + condition;
			// The game's own frames of the stack (the frame loop's reflection frames are left out).
			if ((type == LogType.Exception || type == LogType.Error) && !string.IsNullOrEmpty(stackTrace))
				foreach (var frame in stackTrace.Split('\n').Select(s => s.Trim()).Where(s => s.StartsWith("at ") && !s.StartsWith("at System.") && !s.StartsWith("at InvokeStub_")).Take(3))
					line += "\n    " + frame;
			logs.Add(line);
			AllLogs.Add(line);
		}

		/// <summary>
		/// Launches the game as the device does: registers the scenes, loads scene 0 and runs frames
		/// until the splash has handed over to the game scene (at most 5 s).
		/// </summary>
		public void Launch()
		{
			Scenes.Launch();
			for (int i = 0; i < 5 / Engine.FixedStep && !(Scene.Instance != null && Scene.Instance.IsLoaded); i++)
				Engine.Step();
			Engine.Step();
			Flush("start");
		}

		/// <summary>
		/// Runs one input line and writes its result.
		/// </summary>
		public void Execute(string line)
		{
			line = line.Trim();
			if (line.Length == 0 || line.StartsWith("#"))
				return;
			string[] words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
			string result = null;
			try
			{
				switch (words[0].ToLowerInvariant())
				{
					case "tap": Tap(F(words, 1), F(words, 2)); break;
					case "drag": Drag(F(words, 1), F(words, 2), F(words, 3), F(words, 4), words.Length > 5 ? F(words, 5) : 1f / 3f); break;
					case "hold": Hold(F(words, 1), F(words, 2)); break;
					case "click": result = Click(words.Skip(1).ToArray()); break;
					case "wait": Wait(F(words, 1)); break;
					case "away": Away(F(words, 1)); break;
					case "show": result = Show(); break;
					default: result = "unknown input: " + words[0] + " (tap, drag, hold, click, wait, away, show)"; break;
				}
			}
			catch (Exception e)
			{
				result = "input error: " + e.Message;
			}
			Flush(line, result);
		}

		static float F(string[] words, int i)
		{
			if (i >= words.Length)
				throw new ArgumentException(words[0] + " needs " + i + " number(s)");
			return float.Parse(words[i], CultureInfo.InvariantCulture);
		}

		int urlsShown;

		void Flush(string line, string result = null)
		{
			output.WriteLine("> " + line);
			// A message repeated (every frame, say) is written once with its count.
			foreach (var group in logs.GroupBy(l => l))
				output.WriteLine("  " + group.Key.Replace("\n", "\n  ") + (group.Count() > 1 ? "\n    (x" + group.Count() + ")" : ""));
			logs.Clear();
			// The pages the game opened in the browser (Application.OpenURL).
			for (; urlsShown < Application.OpenedURLs.Count; urlsShown++)
				output.WriteLine("  opens URL \"" + Application.OpenedURLs[urlsShown] + "\"");
			if (result != null)
				output.WriteLine(result);
			output.WriteLine(Status());
			output.Flush();
		}

		//////////////////////////////////////////////////////////////////////////
		// Touches

		/// <summary>
		/// A press and release at one point.
		/// </summary>
		public void Tap(float x, float y)
		{
			Input.SetMousePosition(new Vector3(x, y, 0f));
			Engine.Step();
			Input.PressMouse(0);
			Engine.Step();
			Input.ReleaseMouse(0);
			Engine.Step();
		}

		/// <summary>
		/// A press at the first point, moved to the second over the given seconds, and released.
		/// </summary>
		public void Drag(float x1, float y1, float x2, float y2, float seconds = 1f / 3f)
		{
			Input.SetMousePosition(new Vector3(x1, y1, 0f));
			Engine.Step();
			Input.PressMouse(0);
			Engine.Step();
			int steps = Mathf.Max(1, Mathf.RoundToInt(seconds / Engine.FixedStep));
			for (int i = 1; i <= steps; i++)
			{
				float t = i / (float)steps;
				Input.SetMousePosition(new Vector3(Mathf.Lerp(x1, x2, t), Mathf.Lerp(y1, y2, t), 0f));
				Engine.Step();
			}
			Input.ReleaseMouse(0);
			Engine.Step();
		}

		/// <summary>
		/// A press held for 0.8 s (longer than a hold) and released.
		/// </summary>
		public void Hold(float x, float y)
		{
			Input.SetMousePosition(new Vector3(x, y, 0f));
			Engine.Step();
			Input.PressMouse(0);
			Engine.Run(0.8f);
			Input.ReleaseMouse(0);
			Engine.Step();
		}

		//////////////////////////////////////////////////////////////////////////
		// Time

		public void Wait(float seconds)
		{
			Engine.Run(seconds);
		}

		/// <summary>
		/// The app goes to the background, S seconds pass, and it comes back. The game measures the
		/// time away as DateTime.UtcNow minus Game.UpdateTime (read on resume), so that is what moves:
		/// its update time is put S seconds further back, as the clock would have run on.
		/// </summary>
		public void Away(float seconds)
		{
			Engine.SendApplicationPause(true);
			var game = Game;
			if (game != null && game.IsLoaded())
				game.UpdateTime -= TimeSpan.FromSeconds(seconds);
			Engine.SendApplicationPause(false);
			Engine.Step();
		}

		/// <summary>
		/// The player leaves the app at the end: it is paused (the game saves) and quits.
		/// </summary>
		public void End()
		{
			Engine.SendApplicationPause(true);
			Engine.Quit();
			Flush("end");
		}

		//////////////////////////////////////////////////////////////////////////
		// Clicks

		/// <summary>
		/// Calls a public handler on a live component, as a button's event would. Returns what it
		/// returned, if anything.
		/// </summary>
		public string Click(string[] words)
		{
			if (words.Length == 0)
				throw new ArgumentException("click needs Type.Method");
			string target = words[0];
			int dot = target.LastIndexOf('.');
			if (dot <= 0)
				throw new ArgumentException("click needs Type.Method");
			string member = target.Substring(dot + 1);
			var component = FindComponent(target.Substring(0, dot));
			string[] args = words.Skip(1).ToArray();
			var type = component.GetType();

			// A UnityEvent (Button.onClick, Toggle.onValueChanged, ...) is invoked as the widget would.
			object evt = type.GetProperty(member, BindingFlags.Instance | BindingFlags.Public)?.GetValue(component)
				?? type.GetField(member, BindingFlags.Instance | BindingFlags.Public)?.GetValue(component);
			if (evt != null && IsUnityEvent(evt.GetType()))
			{
				// A widget fires its event only while shown and interactable.
				if (!component.gameObject.activeInHierarchy)
					return component.name + " is not shown";
				if (component is Selectable sel && !sel.interactable)
					return component.name + " is not interactable";
				var invoke = evt.GetType().GetMethods().First(m => m.Name == "Invoke");
				InFrame(() => invoke.Invoke(evt, Convert(invoke.GetParameters(), args)));
				return null;
			}

			var methods = type.GetMethods(BindingFlags.Instance | BindingFlags.Public)
				.Where(m => m.Name == member && !m.IsGenericMethodDefinition)
				.OrderBy(m => Math.Abs(m.GetParameters().Count(p => !p.IsOptional) - args.Length))
				.ToList();
			if (methods.Count == 0)
				throw new ArgumentException(type.Name + " has no public method " + member);
			MethodInfo method = methods.FirstOrDefault(m => m.GetParameters().Count(p => !p.IsOptional) <= args.Length && m.GetParameters().Length >= args.Length) ?? methods[0];
			object result = null;
			InFrame(() => result = method.Invoke(component, Convert(method.GetParameters(), args)));
			return method.ReturnType == typeof(void) ? null : "= " + (result ?? "null");
		}

		/// <summary>
		/// Runs a UI event inside the next frame, where the EventSystem dispatches it as Unity does;
		/// an exception is logged and the frame goes on.
		/// </summary>
		static void InFrame(Action uiEvent)
		{
			Action guarded = () =>
			{
				try { uiEvent(); }
				catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
			};
			if (EventSystem.current != null)
				EventSystem.current.Dispatch(guarded);
			else
				guarded();
			Engine.Step();
		}

		static bool IsUnityEvent(Type t)
		{
			for (; t != null; t = t.BaseType)
				if (t.Namespace == "UnityEngine.Events")
					return true;
			return false;
		}

		object[] Convert(ParameterInfo[] ps, string[] args)
		{
			var values = new object[ps.Length];
			for (int i = 0; i < ps.Length; i++)
			{
				var pt = ps[i].ParameterType;
				if (i < args.Length)
					values[i] = ConvertArg(pt, args[i]);
				else if (ps[i].IsOptional)
					values[i] = ps[i].DefaultValue;
				else if (typeof(BaseEventData).IsAssignableFrom(pt))
					values[i] = new PointerEventData(EventSystem.current);
				else
					values[i] = pt.IsValueType ? Activator.CreateInstance(pt) : null;
			}
			return values;
		}

		object ConvertArg(Type t, string word)
		{
			if (t == typeof(string)) return word;
			if (t == typeof(int)) return int.Parse(word, CultureInfo.InvariantCulture);
			if (t == typeof(float)) return float.Parse(word, CultureInfo.InvariantCulture);
			if (t == typeof(double)) return double.Parse(word, CultureInfo.InvariantCulture);
			if (t == typeof(bool)) return bool.Parse(word);
			if (t.IsEnum) return Enum.Parse(t, word, true);
			if (typeof(Component).IsAssignableFrom(t)) return FindComponent(t.Name + "[" + word + "]", t);
			if (t == typeof(GameObject)) return FindComponent("Transform[" + word + "]", typeof(Transform)).gameObject;
			throw new ArgumentException("cannot pass '" + word + "' as " + t.Name);
		}

		/// <summary>
		/// Type, Type[Name] or Type#N: a live component of that type (active ones first).
		/// </summary>
		public Component FindComponent(string spec, Type type = null)
		{
			string name = null;
			int index = -1;
			int br = spec.IndexOf('[');
			int hash = spec.IndexOf('#');
			string typeName = spec;
			if (br > 0 && spec.EndsWith("]"))
			{
				name = spec.Substring(br + 1, spec.Length - br - 2);
				typeName = spec.Substring(0, br);
			}
			else if (hash > 0)
			{
				index = int.Parse(spec.Substring(hash + 1), CultureInfo.InvariantCulture);
				typeName = spec.Substring(0, hash);
			}
			type = type ?? FindType(typeName);
			var all = AllComponents(type)
				.Where(c => name == null || Named(c, name))
				.OrderBy(c => c.gameObject.activeInHierarchy ? 0 : 1)
				.ToList();
			if (all.Count == 0)
				throw new ArgumentException("no " + spec + " in the scene");
			if (index >= 0)
			{
				if (index >= all.Count)
					throw new ArgumentException("only " + all.Count + " " + typeName);
				return all[index];
			}
			return all[0];
		}

		static bool Named(Component c, string name)
		{
			if (c.gameObject.name == name)
				return true;
			// List entries carry their item (UIShopItem.Item: a TowerType, UITechItem.Item: a TechItem...);
			// a widget on an entry's object (its button) goes by the entry's item.
			foreach (var e in c.GetComponents<Component>())
			{
				var item = e.GetType().GetField("Item", BindingFlags.Instance | BindingFlags.Public)?.GetValue(e)
					?? e.GetType().GetProperty("Item", BindingFlags.Instance | BindingFlags.Public)?.GetValue(e);
				if ((item is Object o && o != null && o.name == name) || (item is string s && s == name))
					return true;
			}
			return false;
		}

		static Type FindType(string name)
		{
			foreach (var asm in new[] { typeof(Game).Assembly, typeof(Object).Assembly, typeof(Button).Assembly, typeof(TMP_Text).Assembly })
				foreach (var t in asm.GetTypes())
					if (t.Name == name && typeof(Component).IsAssignableFrom(t))
						return t;
			throw new ArgumentException("no component type " + name);
		}

		/// <summary>
		/// Every live component of a type, inactive ones too, under the scenes' roots.
		/// </summary>
		public static List<Component> AllComponents(Type type)
		{
			var list = new List<Component>();
			foreach (var root in SceneKit.Roots.ToArray())
				if (root != null)
					foreach (var c in root.GetComponentsInChildren<Component>(true))
						if (c != null && type.IsInstanceOfType(c) && !list.Contains(c))
							list.Add(c);
			foreach (var c in Object.FindObjectsOfType<Component>())
				if (type.IsInstanceOfType(c) && !list.Contains(c))
					list.Add(c);
			return list;
		}

		//////////////////////////////////////////////////////////////////////////
		// What the game shows

		/// <summary>
		/// A line: resources, stage, tutorial step, speech bubble and the open pages.
		/// </summary>
		public string Status()
		{
			var game = Game;
			if (game == null || game.Resources == null)
				return "(no game)";
			var sb = new StringBuilder();
			sb.Append("= scraps ").Append(Num(game.Resources[0].Amount))
				.Append(" | gems ").Append(Num(game.Resources[1].Amount))
				.Append(" | souls ").Append(Num(game.Resources[2].Amount));
			if (game.Earth != null && game.World == game.Earth && game.Earth.Stage != null)
				sb.Append(" | stage ").Append(game.Earth.StageId).Append(' ').Append(game.Earth.Stage.name);
			else if (game.World != null)
				sb.Append(" | world ").Append(game.World.name);
			if (game.Coordinator != null)
				sb.Append(" | tutorial ").Append(game.Coordinator.TutorialId);
			string speech = Speech();
			if (speech != null)
				sb.Append(" | says: \"").Append(speech).Append('"');
			var hand = game.Coordinator != null && game.Coordinator.Breadcrumbs != null ? game.Coordinator.Breadcrumbs.Hand : null;
			if (hand != null && hand.gameObject.activeInHierarchy && hand.Action != HandPointer.Actions.Stop && hand.Targets != null && hand.Targets.Length > 0 && hand.Targets[0] != null)
				sb.Append(" | hand ").Append(hand.Action.ToString().ToLowerInvariant()).Append(": ").Append(string.Join(", ", hand.Targets.Where(t => t != null).Select(t => t.name)));
			var open = OpenPages();
			if (open.Count > 0)
				sb.Append(" | open: ").Append(string.Join(", ", open));
			return sb.ToString();
		}

		static string Num(float v)
		{
			return v.ToString("0.##", CultureInfo.InvariantCulture);
		}

		static string Speech()
		{
			foreach (var t in AllComponents(typeof(DDialogTemplate)))
			{
				var template = (DDialogTemplate)t;
				if (template.gameObject.activeInHierarchy && template.SpeechText != null && !string.IsNullOrEmpty(template.SpeechText.text))
					return template.SpeechText.text;
			}
			return null;
		}

		static List<string> OpenPages()
		{
			var open = new List<string>();
			foreach (var c in AllComponents(typeof(UIPage)))
			{
				var page = (UIPage)c;
				if (page.IsActive && !(page is UIGame) && !(page is UIWorld))
					open.Add(page.name);
			}
			return open;
		}

		/// <summary>
		/// Resources and counters, the board, and every visible text under the open pages.
		/// </summary>
		public string Show()
		{
			var game = Game;
			if (game == null)
				return "(no game)";
			var sb = new StringBuilder();
			var stats = game.Stats;
			sb.AppendLine("resources: scraps " + Num(game.Resources[0].Amount) + ", gems " + Num(game.Resources[1].Amount) + ", souls " + Num(game.Resources[2].Amount)
				+ " (income " + Num(game.EstimateIncomePerSecond()) + "/s)");
			sb.AppendLine("counters: rank " + game.Rank.CurrentLevel + " (" + Num(game.Rank.LevelF) + "), unspent points " + game.Rank.GetUnspentBonusCount()
				+ ", max tower " + stats.MaxTowerLevel + ", castle " + stats.CastleLevel + ", prestiges " + stats.PrestigeCount
				+ ", crates opened " + stats.CrateOpenCount.Total + ", merges " + stats.MergeCount.Total
				+ ", crate interval " + Num(game.Technology.State.BoxInterval) + "s");
			var cam = Scene.Instance != null ? Scene.Instance.CameraManager.MainCamera : null;
			var stage = game.World == game.Earth ? game.Earth.Stage : null;
			if (stage != null)
			{
				var items = new List<string>();
				var slotted = stage as SSlotted;
				foreach (var tower in stage.Towers)
					items.Add(tower.Type.name + At(cam, stage, tower));
				foreach (var box in stage.Boxes)
					if (!box.IsOpened)
						items.Add("crate" + At(cam, stage, box));
				foreach (var bird in stage.GetComponentsInChildren<Phoenix>())
					if (!bird.IsTapped)
						items.Add(bird.name.Replace("(Clone)", "") + At(cam, bird.transform.position));
				if (stage is SCastle castle && castle.Castle != null)
					items.Add("castle level " + castle.Castle.TXT_Level.text + (castle.Dragon.gameObject.activeSelf ? " with its dragon" : " with its egg"));
				int free = 0;
				if (slotted != null)
					foreach (var slot in slotted.Slots)
						if (slot.Available) free++;
				sb.AppendLine("board (" + stage.name + "): " + (items.Count == 0 ? "empty" : string.Join(", ", items))
					+ (slotted != null ? "; free slots " + free : ""));
			}
			foreach (var line in VisibleTexts())
				sb.AppendLine(line);
			return sb.ToString().TrimEnd();
		}

		/// <summary>
		/// A point a tap at which reaches the entity: its base point, or the nearest one above it
		/// where no entity in front takes the tap (the stage's hit test, as the game's input runs it).
		/// </summary>
		static string At(Camera cam, Stage stage, Entity entity)
		{
			if (cam == null)
				return "";
			var p = cam.WorldToScreenPoint(entity.transform.position);
			int x = Mathf.RoundToInt(p.x), y = Mathf.RoundToInt(p.y);
			for (int up = 0; up <= 200; up += 5)
				if (stage.HitTest(cam.ScreenPointToRay(new Vector3(x, y + up, 0f))) == entity)
					return " @" + x + "," + (y + up);
			return " @" + x + "," + y;
		}

		static string At(Camera cam, Vector3 world)
		{
			if (cam == null)
				return "";
			var p = cam.WorldToScreenPoint(world);
			return " @" + Mathf.RoundToInt(p.x) + "," + Mathf.RoundToInt(p.y);
		}

		/// <summary>
		/// Visible texts on the canvases, grouped by the page they are on.
		/// </summary>
		public static List<string> VisibleTexts()
		{
			var lines = new List<string>();
			var seen = new HashSet<Component>();
			foreach (var c in AllComponents(typeof(Graphic)))
			{
				if (!(c is Text || c is TMP_Text) || seen.Contains(c))
					continue;
				seen.Add(c);
				var g = (Graphic)c;
				if (!g.gameObject.activeInHierarchy || !g.enabled || g.GetComponentInParent<Canvas>() == null)
					continue;
				string text = c is Text t ? t.text : ((TMP_Text)c).text;
				if (string.IsNullOrWhiteSpace(text))
					continue;
				var page = c.GetComponentInParent<UIPage>();
				lines.Add("  [" + (page != null ? page.name : "-") + "] " + text.Replace("\n", " / "));
			}
			return lines;
		}
	}
}
