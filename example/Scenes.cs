using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using SceneManager = UnityEngine.SceneManagement.SceneManager;
using static Example.SceneKit;

namespace Example
{
	/// <summary>
	/// The game's scenes, made in code (the scene files are not part of the project): scene 0 the
	/// splash, scene 1 the game, and the scenes the game loads by name. Register them, then load
	/// scene 0 as Unity does at launch:
	/// <code>Scenes.Register(); SceneManager.LoadScene(0); Engine.Run(seconds);</code>
	/// or <c>Scenes.Launch()</c> for both.
	/// </summary>
	public static partial class Scenes
	{
		public const string SplashName = "Splash";
		public const string GameName = "Game";

		/// <summary>
		/// Registers a builder for every scene: build index 0 and 1, and the additive scenes.
		/// </summary>
		public static void Register()
		{
			SceneManager.RegisterBuilder(0, SplashName, BuildSplash);
			SceneManager.RegisterBuilder(1, GameName, BuildGame);
			SceneManager.RegisterBuilder(2, SR_Tavern.SceneName, BuildTavern);
			SceneManager.RegisterBuilder(3, SR_OrcMech.SceneName, BuildOrcMech);
			SceneManager.RegisterBuilder(4, SR_S4_Castle.SceneName, BuildCastle);
			SceneManager.RegisterBuilder(5, SR_SnowGlobe.SceneName, BuildSnowGlobe);
			SceneManager.RegisterBuilder(6, SR_DVLMode.SceneName, BuildDeveloper);
		}

		/// <summary>
		/// Registers the scenes and loads scene 0, as the player does at launch. Frames are the
		/// caller's (Engine.Step / Engine.Run).
		/// </summary>
		public static void Launch()
		{
			Register();
			SceneManager.LoadScene(0);
		}

		/// <summary>
		/// For tests that start several games in one process: what a new process starts with. The
		/// stand-in is reset (Engine.Reset: objects, time, scenes, the PlayerPrefs cache, input), and
		/// so are the game's static flags that outlive its scenes: each additive scene is loaded at
		/// most once per process (SR_*.attemptedLoad), the splash's flags, the busy ids, the opaque
		/// tab panels, the store's and ads' once-per-process loading, the cloud backend's pending
		/// replies, the language picked, the scheduled notifications.
		/// </summary>
		public static void NewProcess()
		{
			Engine.Reset();
			Roots.Clear();
			LeftEmpty.Clear();
			Current = null;
			foreach (var t in new[] { typeof(SR_Tavern), typeof(SR_OrcMech), typeof(SR_S4_Castle), typeof(SR_SnowGlobe), typeof(SR_DVLMode) })
				Static(t, "attemptedLoad").SetValue(null, false);
			SplashScript.Exists = false;
			SplashScript.IsLoaded = true;
			((IList)Static(typeof(Scene.Busy), "currentBusyIds").GetValue(null)).Clear();
			((IList)Static(typeof(GUITabManager), "opaqueManagers").GetValue(null)).Clear();
			((IList)Static(typeof(AdvertManager), "updateActions").GetValue(null)).Clear();
			Static(typeof(AdvertManager), "isPreinitialised").SetValue(null, false);
			Static(typeof(PurchaseManager), "beganLoading").SetValue(null, false);
			Static(typeof(PurchaseManager), "attemptedInitialise").SetValue(null, false);
			((IList)Static(typeof(CloudQuery_PP), "queries").GetValue(null)).Clear();
			WEarth.StageChangeHold.HoldCount = 0;
			MultiLang.RegionId = -1;
			Notifications.Clear();
		}

		static FieldInfo Static(System.Type type, string name)
		{
			return type.GetField(name, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
		}

		/// <summary>
		/// Scene 0: the splash, which loads scene 1 and preloads ads, store and sign-in.
		/// </summary>
		public static void BuildSplash()
		{
			var canvas = UIObj("Splash", null, false);
			canvas.AddComponent<Canvas>();
			var splash = canvas.AddComponent<SplashScript>();
			splash.RT_LoadBar = UIObj("LoadBar", canvas.transform).GetComponent<RectTransform>();
			canvas.SetActive(true);
		}

		//////////////////////////////////////////////////////////////////////////
		// "Tavern": the tavern stage (STavern) found by WTavern through SR_Tavern

		public static void BuildTavern()
		{
			var prefabs = Obj("TavernPrefabs", null, false);
			var root = Obj(SR_Tavern.SceneName, null, false);
			root.AddComponent<SR_Tavern>();
			var tavern = root.AddComponent<STavern>();
			root.transform.localPosition = new Vector3(0f, 0f, 500f);
			tavern.Camera = StageCamera("Camera", root.transform, 6f, 6f, 35f);
			tavern.Sound_Ambient = Art.Clip("Ambient_Tavern");

			var income = Obj("IncomeDisplay", prefabs.transform).AddComponent<IncomeDisplay>();
			income.TextMesh = Make<TMPro.TextMeshPro>("Text", income.transform);
			tavern.IncomePrefab = income;

			var patron = Obj("Patron", prefabs.transform).AddComponent<Patron>();
			patron.Animator = Make<Animator>("Model", patron.transform);
			patron.Renderers = new Renderer[] { Art.MeshObject("Body", patron.transform).GetComponent<MeshRenderer>() };
			tavern.PatronPrefabs = new[] { patron };

			var entities = new List<Entity>();
			var bar = Make<ETavBar>("Bar", root.transform);
			bar.Stools = new ETavStool[0];
			bar.Props = new Transform[0];
			bar.LevelTransforms = new[] { Obj("Bar0", bar.transform).transform, Obj("Bar1", bar.transform).transform, Obj("Bar2", bar.transform).transform };
			tavern.Bar = bar;
			entities.Add(bar);

			// The first table seats four, each further table two (WTavern.GetStoolCapacity).
			var tables = new List<ETavTable>();
			for (int t = 0; t < 3; t++)
			{
				var table = Make<ETavTable>("Table" + t, root.transform);
				table.transform.localPosition = new Vector3(-1.5f + 1.5f * t, 0f, 2f);
				table.Props = new Transform[0];
				table.LevelTransforms = new Transform[0];
				table.GemPivot = Art.MeshObject("Gem", table.transform).transform;
				table.TapColliders = new Collider[] { table.gameObject.AddComponent<BoxCollider>() };
				var stools = new List<ETavStool>();
				for (int s = 0; s < (t == 0 ? 4 : 2); s++)
				{
					var stool = Make<ETavStool>("Stool" + s, table.transform);
					stool.transform.localPosition = new Vector3(-0.75f + 0.5f * s, 0f, -1f);
					stool.Props = new Transform[0];
					stool.LevelTransforms = new Transform[0];
					stools.Add(stool);
				}
				table.Stools = stools.ToArray();
				tables.Add(table);
				entities.Add(table);
				entities.AddRange(stools);
			}
			tavern.Tables = tables.ToArray();

			tavern.KegMaterials = new[] { Art.Material("Keg0"), Art.Material("Keg1"), Art.Material("Keg2") };
			tavern.Kegs = new[] { Art.MeshObject("Keg0", root.transform).GetComponent<MeshRenderer>(), Art.MeshObject("Keg1", root.transform).GetComponent<MeshRenderer>() };
			tavern.ShieldExtras = new Transform[3];
			tavern.ShieldMaterials = new[] { Art.Material("Shield0"), Art.Material("Shield1") };
			var shields = new List<EShield>();
			for (int i = 0; i < 2; i++)
			{
				var shield = Art.MeshObject("Shield" + i, root.transform).AddComponent<EShield>();
				shield.Renderer = shield.GetComponent<MeshRenderer>();
				shield.TapColliders = new Collider[] { shield.gameObject.AddComponent<BoxCollider>() };
				shields.Add(shield);
				entities.Add(shield);
			}
			tavern.Shields = shields.ToArray();
			tavern.Entities = entities;

			FillWidgets(root);
			FillWidgets(prefabs);
			root.SetActive(true);
		}

		//////////////////////////////////////////////////////////////////////////
		// "S4_Castle": the castle and the mech's stand, taken in by SCastle

		public static void BuildCastle()
		{
			var root = Obj(SR_S4_Castle.SceneName, null, false);
			var sr = root.AddComponent<SR_S4_Castle>();

			var castle = Make<ECastle>("Castle", root.transform);
			castle.Visuals = Art.MeshObject("Visuals", castle.transform).transform;
			castle.IncomePivot = Obj("IncomePivot", castle.transform).transform;
			castle.TXT_Level = Make<TMPro.TextMeshPro>("Level", castle.transform);
			castle.TForms = new ECastle.TFormLevelData[] {
				new ECastle.TFormLevelData { Transform = Art.MeshObject("Keep", castle.transform).transform, LevelRanges = new[] { new ECastle.TFormLevelData.LevelRange { Start = 1, End = 100 } } },
			};
			castle.TapColliders = new Collider[0];
			sr.Castle = castle;

			var egg = Make<DragonEgg>("DragonEgg", castle.transform);
			egg.Castle = castle;
			egg.Animator = Make<Animator>("Model", egg.transform);
			egg.Stages = new[] {
				new DragonEgg.StageNames { Entry = "Egg0In", Idle = "Egg0", IdleClips = new string[0] },
				new DragonEgg.StageNames { Entry = "Egg1In", Idle = "Egg1", IdleClips = new string[0] },
				new DragonEgg.StageNames { Entry = "Hatch", Idle = "Baby", IdleClips = new string[0] },
			};
			egg.EggTop = Art.MeshObject("EggTop", egg.transform);
			egg.BabyDragon = new[] { Art.MeshObject("Baby", egg.transform) };
			egg.LightBlast = new[] { Obj("LightBlast", egg.transform, false) };
			egg.StageTimers = new float[0];

			sr.MechTransform = Art.MeshObject("MechStand", root.transform).transform;
			root.SetActive(true);
		}

		//////////////////////////////////////////////////////////////////////////
		// "OrcMech": the orc mech and the scrolling strips of a globe stage (SGlobe)

		public static void BuildOrcMech()
		{
			var root = Obj(SR_OrcMech.SceneName, null, false);
			var sr = root.AddComponent<SR_OrcMech>();
			var mech = Make<MechLogic>("Mech", root.transform);
			mech.Animator = Make<Animator>("Model", mech.transform);
			mech.MissilePrefab = Art.MeshObject("Missile", mech.transform).transform;
			Make<ParticleSystem>("Trail", mech.MissilePrefab);
			mech.Barrels = new[] { Obj("Barrel0", mech.transform).transform, Obj("Barrel1", mech.transform).transform };
			mech.TargetPoints = new[] { Obj("Target0", mech.transform).transform };
			sr.Mech = mech;
			sr.Strips = new SGStripGen[0];
			root.SetActive(true);
		}

		//////////////////////////////////////////////////////////////////////////
		// "SnowGlobe": the globe shown by the prestige overlay

		public static void BuildSnowGlobe()
		{
			var root = Obj(SR_SnowGlobe.SceneName, null, false);
			root.AddComponent<SR_SnowGlobe>();
			Art.MeshObject("Globe", root.transform);
			root.SetActive(true);
		}

		//////////////////////////////////////////////////////////////////////////
		// "DVLMD": the developer panel (code DVLMD), moved under UIGame

		public static void BuildDeveloper()
		{
			var root = UIObj(SR_DVLMode.SceneName, null, false);
			root.AddComponent<SR_DVLMode>();
			root.AddComponent<UIDVLMD>();
			FillWidgets(root);
			root.SetActive(true);
		}
	}
}
