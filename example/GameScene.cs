/*
 * Builds the whole game scene in code, for use in place of a loaded scene. BuildGame makes
 * inactive roots, puts Game and Scene on their own roots, and then calls the builders in a fixed
 * order. Each builder adds components under a root, stores the references on Scene, Game or each
 * other, and records the objects a test wants in the shared GameSceneRefs. Templates for run-time
 * clones go under the Prefabs root. The order matters: services exist before game objects read
 * them, and the game's technology exists before the tavern technology links to it.
 */
using System.Collections.Generic;
using UnityEngine;
using static Example.SceneKit;

namespace Example
{
	/// <summary>
	/// Scene 1, the game scene: Scene, Game and everything they refer to, made in code with the
	/// fewest items each job needs. Art is blank.
	/// </summary>
	public static partial class Scenes
	{
		/// <summary>
		/// Tower types per stage: the game assumes six (Game.ForceSpawnTower, Game.GetMaxStage).
		/// </summary>
		public const int TowersPerStage = 6;

		/// <summary>
		/// Indexed by stage position in WEarth.Stages: PlainStage uses index 1 and 2, the slotted
		/// stage 0 and the castle 3.
		/// </summary>
		static readonly string[] stageNames = { "Keep", "Trails", "Orctown", "Sky Keep" };
		/// <summary>
		/// Eighteen names, six per stage for stages 0 to 2, indexed by global tower id (stageId *
		/// TowersPerStage + i). BuildTowerTypes may only be given stage ids 0 to 2: id 2 already
		/// uses indices 12 to 17, the last ones.
		/// </summary>
		static readonly string[] towerNames = {
			"Peasant", "Archer", "Crossbow", "Ballista", "Catapult", "Trebuchet",
			"Knight", "Lancer", "Paladin", "Wizard", "Sorcerer", "Archmage",
			"Cannon", "Mortar", "Bombard", "Golem", "Titan", "Colossus",
		};

		/// <summary>
		/// The scene's roots and the objects a test may want at hand; set by BuildGame.
		/// </summary>
		public class GameSceneRefs
		{
			/// <summary>
			/// All five roots are scene roots (parent null); Prefabs is never activated, so its
			/// templates never wake.
			/// </summary>
			public GameObject Prefabs, SceneRoot, GameRoot, CameraRoot, UIRoot;
			public Scene Scene;
			public Game Game;
			/// <summary>
			/// Set by BuildEarth to the first Earth stage and the fourth (castle) stage.
			/// </summary>
			public SSlotted Stage0;
			public SCastle Castle;
		}

		/// <summary>
		/// Replaced on every BuildGame call and set before any builder runs, so it already points
		/// at the new, still-filling refs during the build.
		/// </summary>
		public static GameSceneRefs Current;

		/// <summary>
		/// Builds scene 1 as a scene load does: every object is made and wired under roots that are
		/// off, then the roots are switched on, so Awake and OnEnable see a complete scene. The Scene
		/// root wakes before the Game root (made first, and switched on first): Scene.Awake
		/// initialises the Game, which sits on an object of its own, as the game's scene has it.
		/// </summary>
		public static void BuildGame()
		{
			var r = new GameSceneRefs();
			Current = r;

			// Templates cloned at run time (prefabs) sit under a root that is never switched on.
			r.Prefabs = Obj("Prefabs", null, false);
			r.SceneRoot = Obj("Scene", null, false);
			r.GameRoot = Obj("Game", null, false);
			r.CameraRoot = Obj("Cameras", null, false);

			// The components are added while their objects are inactive, so their Awake and
			// OnEnable wait until the roots are switched on below.
			var game = r.GameRoot.AddComponent<Game>();
			r.Game = game;
			var scene = r.SceneRoot.AddComponent<Scene>();
			r.Scene = scene;

			// Services must come before BuildGameObjects, which reads r.Scene.PurchaseManager to
			// hand it the technologies.
			BuildCameras(r, scene);
			BuildSceneServices(r, scene, game);
			BuildGameObjects(r, game);
			BuildUI(r, scene, game);

			// Runs after BuildUI, because r.UIRoot is not assigned in BuildGame itself; the prefab
			// root is filled too, so templates and their clones start out the same.
			FillWidgets(r.UIRoot);
			FillWidgets(r.Prefabs);

			// Switching a root on wakes its whole inactive hierarchy at once, so this order is the
			// order of Awake: cameras, Scene, Game, then the UI, which sees everything else
			// already awake.
			r.CameraRoot.SetActive(true);
			r.SceneRoot.SetActive(true);
			r.GameRoot.SetActive(true);
			r.UIRoot.SetActive(true);
		}

		//////////////////////////////////////////////////////////////////////////
		// Cameras

		static void BuildCameras(GameSceneRefs r, Scene scene)
		{
			// The manager sits on the camera root and is handed to Scene before any camera exists,
			// so Scene holds it even while the cameras are still being made.
			var cm = r.CameraRoot.AddComponent<CameraManager>();
			scene.CameraManager = cm;

			var main = Make<Camera>("Main Camera", r.CameraRoot.transform);
			// Same field of view as every StageCamera, so the main camera and a stage viewpoint
			// share the same lens.
			main.fieldOfView = 40f;
			cm.MainCamera = main;
			cm.CameraShake = main.gameObject.AddComponent<CameraShake>();

			var ui = Make<Camera>("UI Camera", r.CameraRoot.transform);
			ui.orthographic = true;
			// Layer 5 is Unity's built-in UI layer.
			ui.gameObject.layer = 5;
			cm.UICamera = ui;

			// Made with the same false flag as the roots, unlike the other cameras.
			var overlay = Make<Camera>("Overlay Camera", r.CameraRoot.transform, false);
			overlay.gameObject.layer = 8;
			cm.OverlayCamera = overlay;

			var clear = Make<Camera>("Clear Camera", r.CameraRoot.transform);
			cm.ClearCamera = clear;
			// An empty array rather than null, so code looping over the bounds finds nothing to
			// do.
			cm.CameraBounds = new UICameraBounds[0];
		}

		//////////////////////////////////////////////////////////////////////////
		// Scene services: settings, ads, audio, save, store, sign-in

		static void BuildSceneServices(GameSceneRefs r, Scene scene, Game game)
		{
			var root = r.SceneRoot.transform;
			scene.AndroidAppId = "com.example.mergetower";

			// One mixer is shared by Settings and AudioManager, so volume settings and snapshots
			// act on the same mixer.
			var mixer = Art.Mixer("Master");
			scene.Settings = Make<Settings>("Settings", root);
			scene.Settings.MasterMixer = mixer;

			scene.AdvertManager = Make<AdvertManager>("Adverts", root);

			var audio = Make<AudioManager>("Audio", root);
			scene.AudioManager = audio;
			audio.Mixer = mixer;
			audio.UISnapshot = Art.Snapshot(mixer, "UI");
			audio.GameSnapshot = Art.Snapshot(mixer, "Game");
			audio.MusicSource = Make<AudioSource>("Music", audio.transform);
			// Exactly two ambient sources, both children of the audio manager.
			audio.AmbientSources = new[] {
				Make<AudioSource>("Ambient0", audio.transform),
				Make<AudioSource>("Ambient1", audio.transform),
			};

			scene.Persistence = Make<Persistence>("Persistence", root);

			var purchases = Make<PurchaseManager>("Purchases", root);
			scene.PurchaseManager = purchases;
			// Technologies cannot be set here because no technology exists yet; BuildGameObjects
			// fills them after it has built both.
			purchases.Game = game;

			// Made for its own components only; no reference to it is stored.
			Make<GPGames>("GPGames", root);
		}

		//////////////////////////////////////////////////////////////////////////
		// The game: resources, worlds, technology, rank, quest, achievements, story

		static void BuildGameObjects(GameSceneRefs r, Game game)
		{
			var root = r.GameRoot.transform;

			// A new game starts with the scraps a new round after prestige gets
			// (Upgrade.StateData.Identity.StartingScrap).
			game.Resources = new[] {
				Resource("Scraps", root, Upgrade.StateData.Identity.StartingScrap, Color.white),
				Resource("Gems", root, 0f, new Color(0.4f, 0.8f, 1f)),
				Resource("Souls", root, 0f, new Color(0.8f, 0.5f, 1f)),
			};

			// Earth, the tavern world and the game technology must exist before
			// BuildTavernTechnology, which sets game.Technology.Inherit and whose result is stored
			// on game.Tavern.
			game.Earth = BuildEarth(r, game);
			game.Tavern = BuildTavernWorld(r, game);
			game.Technology = BuildTechnology(r, game);
			game.Tavern.Technology = BuildTavernTechnology(r, game);
			game.Rank = BuildRank(r);
			game.Quest = Make<Quest>("Quest", root);
			game.Achievements = BuildAchievements(r);
			game.Coordinator = BuildCoordinator(r, game);

			var purchases = r.Scene.PurchaseManager;
			// Index 0 is the game's technology and index 1 the tavern's.
			purchases.Technologies = new Technology[] { game.Technology, game.Tavern.Technology };

			// Looks up the item BuildTechnology made under the name "IdleCollect"; a renamed item
			// would leave this null.
			game.Action.Tech_IdleCollect = FindTech(game.Technology, "IdleCollect");
			game.Action.COL_IAP = new Color(0.3f, 1f, 0.3f);
			game.Action.COL_Free = new Color(1f, 0.9f, 0.3f);
			game.Action.IMG_IAP = Art.Sprite("IAP");
			game.Action.IMG_Ads = Art.Sprite("Ads");
			game.Action.IMG_Review = Art.Sprite("Review");
			game.Action.IMG_DailyGems = Art.Sprite("DailyGems");
			game.Action.IMG_LuckyScraps = Art.Sprite("LuckyScraps");
			game.Action.IMG_Sale = Art.Sprite("Sale");
		}

		/// <summary>
		/// Each resource carries three sprites named after it (for example "Gems", "GemsNA",
		/// "GemsD"), grey as its NA colour, and a purchase sound of its own.
		/// </summary>
		static ResourceItem Resource(string name, Transform parent, float amount, Color colour)
		{
			var item = Make<ResourceItem>(name, parent);
			item.Amount = amount;
			item.Colour = colour;
			item.ColourNA = Color.gray;
			item.Icon = Art.Sprite(name);
			item.IconNA = Art.Sprite(name + "NA");
			item.IconD = Art.Sprite(name + "D");
			item.Sound_MakePurchase = Sound("Purchase", item.transform);
			return item;
		}

		/// <summary>
		/// A randomizer with exactly one source, added to the randomizer's own object, so every
		/// pick plays that one source.
		/// </summary>
		static AudioSourceRandomizer Sound(string name, Transform parent)
		{
			var s = Make<AudioSourceRandomizer>("Sound_" + name, parent);
			s.Sources = new[] { s.gameObject.AddComponent<AudioSource>() };
			return s;
		}

		/// <summary>
		/// Searches inactive children as well (the true argument) and returns the first item whose
		/// object name matches exactly, or null if none does.
		/// </summary>
		static TechItem FindTech(Technology tech, string name)
		{
			foreach (var item in tech.GetComponentsInChildren<TechItem>(true))
				if (item.name == name)
					return item;
			return null;
		}

		//////////////////////////////////////////////////////////////////////////
		// Earth: four stages ([0] slotted with crates, [3] the castle), transitions, birds

		static WEarth BuildEarth(GameSceneRefs r, Game game)
		{
			var earth = Make<WEarth>("Earth", r.GameRoot.transform);
			earth.Sound_WooshIn = Sound("WooshIn", earth.transform);
			earth.Sound_WooshOut = Sound("WooshOut", earth.transform);

			// Built in stage order, so each stage's position in the array matches its stage index
			// and its stageNames entry.
			var stage0 = BuildSlottedStage(r, earth);
			var stage1 = BuildStage1(r, earth);
			var stage2 = BuildStage2(r, earth);
			var stage3 = BuildCastleStage(r, earth);
			earth.Stages = new Stage[] { stage0, stage1, stage2, stage3 };
			r.Stage0 = stage0;
			r.Castle = stage3;

			// A transition between each pair of neighbouring stages, pivoting on the stages' origins.
			var seq = Make<Sequence_StageTransition>("StageTransition", earth.transform);
			var transitions = new List<StageTransition>();
			// Three transitions join four stages, named "Transition01", "Transition12" and
			// "Transition23"; stage i's "Exit" pivot is paired with stage i+1's "Entry" pivot.
			for (int i = 0; i < 3; i++)
			{
				var t = Make<StageTransition>("Transition" + i + (i + 1), seq.transform);
				t.Entry = new StageTransition.Interface { Stage = earth.Stages[i], Pivot = Obj("Exit", earth.Stages[i].transform).transform };
				t.Exit = new StageTransition.Interface { Stage = earth.Stages[i + 1], Pivot = Obj("Entry", earth.Stages[i + 1].transform).transform };
				// An empty array, not null: the transitions carry no visibility changes.
				t.VisibilityStates = new StageTransition.VisibilityData[0];
				transitions.Add(t);
			}
			seq.Transitions = transitions.ToArray();
			earth.StageTransition = seq;

			// Needs stage 0, because the bird path is built inside it.
			earth.PhoenixManager = BuildPhoenixManager(r, earth, stage0);
			return earth;
		}

		/// <summary>
		/// A stage's viewpoint (a switched-off camera the camera manager blends into the main one),
		/// looking down at pitch degrees from height, back from the stage's centre (plus z).
		/// </summary>
		static Camera StageCamera(string name, Transform stage, float height, float back, float pitch, float z = 0f)
		{
			var cam = Make<Camera>(name, stage);
			cam.fieldOfView = 40f;
			cam.enabled = false;
			// Example: the slotted stage passes height 8 and back 8, so the camera sits at (0, 8,
			// -8); at a pitch of 45 degrees it looks straight at the stage origin. The castle uses
			// 12 and 12 at 40 degrees, which meets the ground about 14.3 units ahead, a little
			// past the origin.
			cam.transform.localPosition = new Vector3(0f, height, z - back);
			cam.transform.localRotation = Quaternion.Euler(pitch, 0f, 0f);
			cam.backgroundColor = new Color(0.45f, 0.7f, 0.9f, 1f);
			return cam;
		}

		static TowerTypes BuildTowerTypes(GameSceneRefs r, Transform stage, int stageId)
		{
			var types = Make<TowerTypes>("TowerTypes", stage);
			// Example: stage 1 gets BaseIndex 6, so its towers have ids 6 to 11 (Knight to
			// Archmage).
			types.BaseIndex = stageId * TowersPerStage;
			var list = new TowerType[TowersPerStage];
			for (int i = 0; i < list.Length; i++)
			{
				int id = types.BaseIndex + i;
				var type = Make<TowerType>(towerNames[id], types.transform);
				type.TowerId = id;
				type.ShootOffsets = new[] { 0f };
				type.ShootInterval = 2f;
				// Damage and income per shot both grow as 3 to the power of the id: id 0 gives 1
				// and id 5 gives 243.
				type.Damage = Mathf.Pow(3f, id);
				type.IncomePerShot = new ResourceSet(Currency.Standard, Mathf.Pow(3f, id));
				// Standard base price is 100 × 3.5^id (id 0: 100, id 1: 350), with 1.15 as the
				// cost factor; the premium price is 1 + id, so 1 for id 0 and 18 for id 17.
				type.StandardCost = new TowerType.CostData(new ResourceSet(Currency.Standard, 100f * Mathf.Pow(3.5f, id)), 1.15f);
				type.PremiumCost = new TowerType.CostData(new ResourceSet(Currency.Premium, 1 + id), 1.15f);
				type.Display = new TowerType.DisplayData { Name = towerNames[id], Description = "A level " + (id + 1) + " tower.", Icon = Art.Sprite(towerNames[id]) };
				// Each tower type gets its own template under Prefabs, named after the tower.
				type.Prefab = TowerPrefab(r, towerNames[id]);
				list[i] = type;
			}
			types.Towers = list;
			return types;
		}

		static ETower TowerPrefab(GameSceneRefs r, string name)
		{
			var go = Obj(name, r.Prefabs.transform);
			var tower = go.AddComponent<ETower>();
			tower.Base = Art.MeshObject("Base", go.transform).transform;
			tower.Pivot = Art.MeshObject("Pivot", go.transform).transform;
			// Pivot half a unit up and income pivot one unit up, both above the base at the
			// tower's origin.
			tower.Pivot.localPosition = new Vector3(0f, 0.5f, 0f);
			tower.IncomePivot = Obj("IncomePivot", go.transform).transform;
			tower.IncomePivot.localPosition = new Vector3(0f, 1f, 0f);
			// Every tower has an animator: the boss stage's scheduler plays "Shoot" on it.
			tower.Animator = Make<Animator>("Model", go.transform);
			var collider = go.AddComponent<BoxCollider>();
			// One unit tall, centred half a unit up, so the tap box runs from the ground (y 0) to
			// y 1.
			collider.size = new Vector3(0.8f, 1f, 0.8f);
			collider.center = new Vector3(0f, 0.5f, 0f);
			tower.TapColliders = new Collider[] { collider };
			return tower;
		}

		static SSlotted BuildSlottedStage(GameSceneRefs r, WEarth earth)
		{
			var stage = Make<SSlotted>(stageNames[0], earth.transform);
			stage.transform.localPosition = new Vector3(0f, 0f, 0f);
			stage.Camera = StageCamera("Camera", stage.transform, 8f, 8f, 45f);
			stage.TowerTypes = BuildTowerTypes(r, stage.transform, 0);
			stage.Sound_TowerDrop = Sound("TowerDrop", stage.transform);
			stage.TowerDropPuff = Make<ParticleSystem>("TowerDropPuff", stage.transform);
			stage.PlaneCollider = Obj("Ground", stage.transform).transform;
			stage.Sound_Ambient = Art.Clip("Ambient_Keep");

			// Nine slots in a 3 x 3 grid: the first row is open; the tutorial reveals the other two
			// (Coordinator.Tutorial.Slots0 and Slots1).
			var slots = new List<Entity>();
			for (int row = 0; row < 3; row++)
				for (int col = 0; col < 3; col++)
				{
					var slot = Make<ESlot>("Slot" + (row * 3 + col), stage.transform);
					// Columns give x -1.1, 0 and 1.1, rows give z -1.1, 0 and 1.1, so row 0 lies
					// nearest the camera at z -8; slots are named Slot0 to Slot8 by row * 3 + col.
					slot.transform.localPosition = new Vector3(-1.1f + 1.1f * col, 0f, 1.1f * row - 1.1f);
					slot.Pivot = slot.transform;
					slot.Model = Art.MeshObject("Model", slot.transform).transform;
					var collider = slot.gameObject.AddComponent<BoxCollider>();
					// A thin slab (0.2 high) a full unit wide, so neighbouring slot boxes 1.1
					// apart leave a 0.1 gap between them.
					collider.size = new Vector3(1f, 0.2f, 1f);
					slot.TapColliders = new Collider[] { collider };
					slots.Add(slot);
				}
			// The merchant in front of the board: a tap opens the offers tab. It stands clear of
			// the front row, so a press on the middle tower reaches the tower.
			var merchant = Make<EMerchant>("Merchant", stage.transform);
			// The front slot's box reaches z -1.6 (-1.1 minus half of 1); the merchant's 0.4-deep
			// box spans -2.8 to -2.4, leaving 0.8 of clear ground between them.
			merchant.transform.localPosition = new Vector3(0f, 0f, -2.6f);
			var merchantCollider = merchant.gameObject.AddComponent<BoxCollider>();
			merchantCollider.size = new Vector3(0.8f, 1f, 0.4f);
			merchantCollider.center = new Vector3(0f, 0.5f, 0f);
			merchant.TapColliders = new Collider[] { merchantCollider };
			merchant.Sound_Tap = Sound("MerchantTap", merchant.transform);
			// Added last, so Entities[0] to [8] are the slots in name order and Entities[9] is the
			// merchant.
			slots.Add(merchant);
			stage.Entities = slots;

			// Crates, and enemies walking a path the towers shoot at.
			var spawner = Make<BoxSpawner>("BoxSpawner", stage.transform);
			spawner.BoxPrefab = CratePrefab(r);
			spawner.Sound_Spawn = Sound("CrateSpawn", spawner.transform);
			stage.BoxSpawner = spawner;

			var sched = Make<SchedDamageBased>("Schedule", stage.transform);
			sched.BoneRenderer = Make<BoneRenderer>("Bones", sched.transform);
			// Three points in a shallow V; the first leg is √(36 + 9) ≈ 6.71 long, and the second
			// is the same length.
			sched.Pathing = Path("EnemyPath", stage.transform, new Vector3(-6f, 0f, 8f), new Vector3(0f, 0f, 5f), new Vector3(6f, 0f, 8f));
			// Hit points rise tenfold per enemy (3, 30, 300), and EnemyPrefab sets each enemy's
			// income equal to its hit points.
			sched.Enemies = new[] { EnemyPrefab(r, "Goblin", 3f), EnemyPrefab(r, "Orc", 30f), EnemyPrefab(r, "Troll", 300f) };
			sched.IncomePrefab = IncomePrefab(r);
			stage.ScheduleManager = sched;

			// The sale sign is made with the false flag, and StageExtras holds its transform.
			Make<StageExtras>("Extras", stage.transform).SaleSign = Obj("SaleSign", stage.transform, false).transform;
			return stage;
		}

		static EBox CratePrefab(GameSceneRefs r)
		{
			var go = Obj("Crate", r.Prefabs.transform);
			var box = go.AddComponent<EBox>();
			box.Shadow = Make<SpriteRenderer>("Shadow", go.transform);
			box.StaticMesh = Art.MeshObject("Static", go.transform).GetComponent<MeshRenderer>();
			box.DynamicMesh = Make<Animator>("Dynamic", go.transform);
			box.DoorMaterial = Art.Material("CrateDoor");
			box.Sound_Open = Sound("CrateOpen", go.transform);
			var collider = go.AddComponent<BoxCollider>();
			collider.size = new Vector3(0.8f, 0.8f, 0.8f);
			// A 0.8 cube centred 0.4 up, so it sits on the ground from y 0 to 0.8.
			collider.center = new Vector3(0f, 0.4f, 0f);
			box.TapColliders = new Collider[] { collider };
			return box;
		}

		static Enemy EnemyPrefab(GameSceneRefs r, string name, float hp)
		{
			var go = Obj(name, r.Prefabs.transform);
			var enemy = go.AddComponent<Enemy>();
			enemy.HP = hp;
			enemy.Speed = 0.8f;
			// Income is the same number as hp, in the standard currency.
			enemy.Income = new ResourceSet(Currency.Standard, hp);
			enemy.Animator = Make<Animator>("Model", go.transform);
			enemy.Props = new Enemy.HPProp[0];
			return enemy;
		}

		static IncomeDisplay IncomePrefab(GameSceneRefs r)
		{
			var go = Obj("IncomeDisplay", r.Prefabs.transform);
			var display = go.AddComponent<IncomeDisplay>();
			display.TextMesh = Make<TMPro.TextMeshPro>("Text", go.transform);
			display.Icon = Make<SpriteRenderer>("Icon", go.transform);
			return display;
		}

		/// <summary>
		/// A path through the given points; distances are measured as the editor's gizmo pass does.
		/// </summary>
		static Pathing Path(string name, Transform parent, params Vector3[] points)
		{
			var path = Make<Pathing>(name, parent);
			// Needs at least one point, since nodes[0] becomes the entry node.
			var nodes = new PathNode[points.Length];
			for (int i = 0; i < points.Length; i++)
			{
				nodes[i] = Make<PathNode>("Node" + i, path.transform);
				nodes[i].transform.localPosition = points[i];
			}
			for (int i = 0; i < nodes.Length; i++)
			{
				// Each node links only to the next one; the last gets empty arrays rather than
				// null. Distances come from the given local points, so they match world distances
				// only while the path's transforms add no scale.
				nodes[i].NextNodes = i + 1 < nodes.Length ? new[] { nodes[i + 1] } : new PathNode[0];
				nodes[i].Distances = i + 1 < nodes.Length ? new[] { Vector3.Distance(points[i], points[i + 1]) } : new float[0];
			}
			path.EntryNodes = new[] { nodes[0] };
			path.Nodes = nodes;
			return path;
		}

		/// <summary>
		/// A stage with free placement: its camera, tower types and ground, 100 units along per index.
		/// </summary>
		static Stage PlainStage(GameSceneRefs r, WEarth earth, int index)
		{
			var stage = Make<Stage>(stageNames[index], earth.transform);
			// Example: index 1 sits at x 100 and index 2 at x 200, continuing the castle's x 300
			// and the slotted stage's x 0.
			stage.transform.localPosition = new Vector3(100f * index, 0f, 0f);
			stage.Camera = StageCamera("Camera", stage.transform, 9f, 9f, 45f);
			stage.TowerTypes = BuildTowerTypes(r, stage.transform, index);
			stage.Entities = new List<Entity>();
			stage.PlaneCollider = Obj("Ground", stage.transform).transform;
			return stage;
		}

		static Stage BuildStage1(GameSceneRefs r, WEarth earth)
		{
			var stage = PlainStage(r, earth, 1);

			// Elephants carrying riders walk past on a timer.
			var sched = Make<SchedIntervalBased>("Schedule", stage.transform);
			// A straight 16-unit line across the stage at z 6.
			sched.Pathing = Path("ElephantPath", stage.transform, new Vector3(-8f, 0f, 6f), new Vector3(8f, 0f, 6f));
			var elephant = Obj("Elephant", r.Prefabs.transform).AddComponent<EElephant>();
			elephant.HP = 50f;
			elephant.Speed = 1.5f;
			elephant.Animator = Make<Animator>("Model", elephant.transform);
			elephant.Props = new Enemy.HPProp[0];
			// The collider is added with its default size.
			elephant.EnemyArea = elephant.gameObject.AddComponent<BoxCollider>();
			// The riders are plain child objects with no components of their own.
			elephant.Enemies = new[] { Obj("Rider0", elephant.transform), Obj("Rider1", elephant.transform) };
			sched.ElephantPrefabs = new[] { elephant };
			sched.IncomePrefab = IncomePrefab(r);
			stage.ScheduleManager = sched;
			return stage;
		}

		static Stage BuildStage2(GameSceneRefs r, WEarth earth)
		{
			var stage = PlainStage(r, earth, 2);

			// Towers here fire at a boss on their own timers (their Animator plays "Shoot").
			var sched = Make<SchedBoss>("Schedule", stage.transform);
			sched.IncomePrefab = IncomePrefab(r);
			stage.ScheduleManager = sched;
			return stage;
		}

		static SCastle BuildCastleStage(GameSceneRefs r, WEarth earth)
		{
			var stage = Make<SCastle>(stageNames[3], earth.transform);
			// Placed 300 units along, keeping the 100-unit spacing of the stages before it.
			stage.transform.localPosition = new Vector3(300f, 0f, 0f);
			stage.Camera = StageCamera("Camera", stage.transform, 12f, 12f, 40f);
			stage.NonGlobe = Obj("NonGlobe", stage.transform).transform;
			stage.PlaneCollider = Obj("Ground", stage.transform).transform;

			var dragon = Make<EDragon>("Dragon", stage.transform);
			dragon.Animator = Make<Animator>("Model", dragon.transform);
			// The path climbs from 2 to 12 units up while moving 40 units back from the stage
			// centre.
			dragon.Pathing = Path("DragonPath", stage.transform, new Vector3(0f, 2f, 0f), new Vector3(0f, 6f, 10f), new Vector3(0f, 12f, 40f));
			stage.Dragon = dragon;
			// The dragon is the stage's only entity.
			stage.Entities = new List<Entity> { dragon };

			var sched = Make<SchedCastle>("Schedule", stage.transform);
			sched.IncomePrefab = IncomePrefab(r);
			stage.ScheduleManager = sched;
			return stage;
		}

		static PhoenixManager BuildPhoenixManager(GameSceneRefs r, WEarth earth, Stage stage0)
		{
			var pm = Make<PhoenixManager>("Phoenixes", earth.transform);
			// The three templates differ only in name and bonus factor: 1, 5 and 20.
			pm.BlueBirdPrefab = BirdPrefab(r, "BlueBird", 1f);
			pm.PhoenixPrefab = BirdPrefab(r, "Phoenix", 5f);
			pm.ShipPrefab = BirdPrefab(r, "Ship", 20f);
			pm.PoofParticles = Make<ParticleSystem>("Poof", pm.transform);
			// The birds' path lies in stage 0, so birds fly only while it is shown; low over the
			// board's back row, in view of its cameras.
			pm.Pathing = new[] { Path("BirdPath", stage0.transform, new Vector3(-12f, 1.6f, 1.5f), new Vector3(0f, 1.6f, 1f), new Vector3(12f, 1.6f, 1.5f)) };
			return pm;
		}

		static Phoenix BirdPrefab(GameSceneRefs r, string name, float bonus)
		{
			var go = Obj(name, r.Prefabs.transform);
			var bird = go.AddComponent<Phoenix>();
			bird.Body = Art.MeshObject("Body", go.transform).transform;
			bird.Bag = Art.MeshObject("Bag", go.transform).transform;
			bird.A_BagScale = Curve(0f, 1f, 0.5f, 0f);
			bird.BonusFactor = bonus;
			// Slow enough to be seen and tapped while it crosses the board.
			bird.Speed = 3f;
			bird.IncomeDisplay = IncomePrefab(r);
			bird.Sound_SpawnBird = Sound("Spawn", go.transform);
			bird.Sound_TapBird = Sound("Tap", go.transform);
			var collider = go.AddComponent<SphereCollider>();
			// A one-unit sphere, wider than the tower and crate boxes, to make a moving bird
			// easier to hit.
			collider.radius = 1f;
			bird.TapColliders = new Collider[] { collider };
			return bird;
		}

		//////////////////////////////////////////////////////////////////////////
		// Tavern world (the tavern itself comes from the "Tavern" scene)

		static WTavern BuildTavernWorld(GameSceneRefs r, Game game)
		{
			var tavern = Make<WTavern>("Tavern", r.GameRoot.transform);
			// Example: camera i sits at height and back 6 + 2i, so Camera0 is at (0, 6, 494),
			// Camera1 at (0, 8, 492) and Camera2 at (0, 10, 490), all pitched 35 degrees.
			var cams = new Camera[3];
			for (int i = 0; i < cams.Length; i++)
				// Looking at the tavern scene's root (Scenes.BuildTavern puts it at z 500).
				cams[i] = StageCamera("Camera" + i, tavern.transform, 6f + 2f * i, 6f + 2f * i, 35f, 500f);
			// Set by reflection because WTavern keeps its cameras in a field named "cameras" that
			// is not set like the public fields.
			SetField(tavern, "cameras", cams);
			// Two override prices (5 and 10) come first; the base, power and income values set the
			// rest.
			tavern.BribeCostOverrides = new[] { new ResourceSet(Currency.Premium, 5f), new ResourceSet(Currency.Premium, 10f) };
			tavern.BribeCostBase = new ResourceSet(Currency.Premium, 10f);
			tavern.BribeCostPower = 1.5f;
			tavern.BribeIncomeBase = new ResourceSet(Currency.Prestige, 10f);
			tavern.BribeIncomePower = 1.3f;
			tavern.Sound_Bribe = Sound("Bribe", tavern.transform);
			return tavern;
		}

		static void SetField(object target, string name, object value)
		{
			// Searches only fields declared on the runtime type, plus public inherited ones; a
			// private field of a base class is not found. GetField then returns null, and SetValue
			// throws a NullReferenceException.
			var f = target.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
			f.SetValue(target, value);
		}

		//////////////////////////////////////////////////////////////////////////
		// Technology: tech items whose upgrades do what their names say

		static Upgrade MakeUpgrade(Transform parent, string name, string commands, string impulse = "")
		{
			// The object is prefixed "UG_", while Name and Description both keep the plain name;
			// impulse commands default to empty.
			var u = Make<Upgrade>("UG_" + name, parent);
			u.Name = name;
			u.Description = name;
			u.Commands = commands;
			u.ImpulseCommands = impulse;
			return u;
		}

		static TechItem Tech(Transform parent, char fileId, string name, string title, string description,
			Upgrade upgrade, ResourceSet cost, int maxLevels, int mask = 1, float costFactor = 4f, Upgrade later = null)
		{
			// Every item starts with no requirements, no store product and an empty bonus
			// schedule; callers that need those change Default after this returns.
			var item = Make<TechItem>(name, parent);
			item.FileId = fileId;
			item.MaskId = mask;
			item.MaxLevels = maxLevels;
			item.Default = new TechItem.LevelData
			{
				Name = title,
				Description = description,
				Upgrade = upgrade,
				Cost = cost,
				CostFactor = costFactor,
				Icon = Art.Sprite(name),
				Requirements = new TechItem.RequirementData { RequiredStates = new string[0] },
				IAP = new TechItem.IAPData(),
				Bonus = new TechItem.LevelData.BonusSchedule(),
			};
			// A later-level upgrade applies from the second purchase on (LevelId -1: every level
			// from 1).
			item.LevelOverrides = later == null ? new TechItem.LevelOverride[0] : new[] {
				new TechItem.LevelOverride { LevelId = -1, Data = new TechItem.LevelData { Upgrade = later } },
			};
			// Returned so callers can edit Default; BuildTechnology keeps most results only as
			// children of its transform.
			return item;
		}

		static TechnologyGame BuildTechnology(GameSceneRefs r, Game game)
		{
			var tech = Make<TechnologyGame>("Technology", r.GameRoot.transform);
			tech.Game = game;
			var ups = Obj("Upgrades", tech.transform).transform;

			// The base state before any purchase: a short scrap collector while away.
			tech.DefaultUpgrades = new[] { MakeUpgrade(ups, "BaseIdleCollector", "IdleCollectDuration=10") };
			// The roulette (Offers tab): timed boosts and instant rewards, one slot each.
			var roulette = Obj("Roulette", tech.transform).transform;
			// The timed boosts last 300 and use ordinary commands; the two instant rewards pass -1
			// and put their change only in impulse commands, leaving commands empty.
			tech.RouletteItems = new[] {
				Roulette(roulette, "Income", "x2 income", "Double battle income", 300f, MakeUpgrade(ups, "RouletteIncome", "StandardIncomeFactor*=2")),
				Roulette(roulette, "Crates", "x2 crates", "Crates twice as fast", 300f, MakeUpgrade(ups, "RouletteCrates", "BoxInterval*=0.5")),
				Roulette(roulette, "Gems", "+5 gems", "5 gems", -1f, MakeUpgrade(ups, "RouletteGems", "", "Resource2+=5")),
				Roulette(roulette, "Scraps", "+1000 scraps", "1000 scraps", -1f, MakeUpgrade(ups, "RouletteScraps", "", "Resource1+=1000")),
			};

			var items = tech.transform;
			// File ids run from 'A' to 'M' here, while the tavern's items use 'a' to 'f', so the
			// two sets never share a letter.
			Tech(items, 'A', "CrateDrop", "Crate Delivery", "Crates drop onto free slots.",
				MakeUpgrade(ups, "CrateDrop", "BoxInterval=10"), new ResourceSet(Currency.Standard, 100f), 6,
				later: MakeUpgrade(ups, "CrateDropFaster", "BoxInterval*=0.8"));
			Tech(items, 'B', "BattleIncome", "Battle Income", "Towers earn 50% more scraps.",
				MakeUpgrade(ups, "BattleIncome", "StandardIncomeFactor*=1.5"), new ResourceSet(Currency.Standard, 500f), 10);
			Tech(items, 'C', "IdleCollect", "Scrap Collector", "Collect scraps for 30 more minutes while away.",
				MakeUpgrade(ups, "IdleCollect", "IdleCollectDuration+=30"), new ResourceSet(Currency.Standard, 1000f), 5);
			Tech(items, 'D', "AutoMerge", "Auto Merge", "A merge pulls in one more equal tower.",
				MakeUpgrade(ups, "AutoMerge", "AutoMergeCount+=1"), new ResourceSet(Currency.Standard, 5000f), 3);
			Tech(items, 'E', "CrateLevel", "Better Crates", "Crates hold towers one level higher.",
				MakeUpgrade(ups, "CrateLevel", "BoxTowerLevel+=1"), new ResourceSet(Currency.Standard, 20000f), 3);
			Tech(items, 'F', "CrateSweep", "Crate Sweep", "Open one more crate with a swipe.",
				MakeUpgrade(ups, "CrateSweep", "CrateOpenDragCount+=1"), new ResourceSet(Currency.Standard, 2000f), 3);
			Tech(items, 'G', "DoubleCrate", "Double Crates", "10% chance that two crates drop.",
				MakeUpgrade(ups, "DoubleCrate", "DoubleCrateChance+=0.1"), new ResourceSet(Currency.Premium, 5f), 3, costFactor: 2f);
			Tech(items, 'H', "DailyGems", "Daily Gems", "One more gem every day.",
				MakeUpgrade(ups, "DailyGems", "PremiumPerDay+=1"), new ResourceSet(Currency.Premium, 20f), 3, costFactor: 2f);
			Tech(items, 'I', "CheapTowers", "Cheap Towers", "Towers cost 10% less.",
				MakeUpgrade(ups, "CheapTowers", "TowerCostFactor*=0.9"), new ResourceSet(Currency.Premium, 10f), 5, costFactor: 2f);

			// The Offers tab (mask 2): gem and store items.
			var pouch = Tech(items, 'J', "GemPouch", "Pouch of Gems", "50 gems.",
				MakeUpgrade(ups, "GemPouch", "", "Resource2+=50"), new ResourceSet(Currency.IAP, 0f), 0, mask: 2);
			// Default is read into a local, changed and assigned back as a whole; changing it
			// without the assignment could leave the item unchanged.
			var pd = pouch.Default;
			pd.IAP = new TechItem.IAPData { ProductId = "gem_pouch", IsConsumable = true };
			pouch.Default = pd;
			// A single non-consumable level, hidden once bought.
			var pack = Tech(items, 'K', "StarterPack", "Starter Pack", "Double income and 100 gems.",
				MakeUpgrade(ups, "StarterPack", "StandardIncomeFactor*=2", "Resource2+=100"), new ResourceSet(Currency.IAP, 0f), 1, mask: 2);
			var ld = pack.Default;
			ld.IAP = new TechItem.IAPData { ProductId = "starter_pack", IsConsumable = false };
			pack.Default = ld;
			pack.HideWhenMaxed = true;
			var crate = Tech(items, 'L', "ScrapCrate", "Crate of Scraps", "10000 scraps for 10 gems.",
				MakeUpgrade(ups, "ScrapCrate", "", "Resource1+=10000"), new ResourceSet(Currency.Premium, 10f), 0, mask: 2, costFactor: 1f);
			// On sale one day a week (UTC hours from day 0): twice the scraps.
			var cd = crate.Default;
			// Doubles the reward for one day in every seven.
			cd.Bonus = new TechItem.LevelData.BonusSchedule { BonusFactor = 2f, BonusActiveDays = 1, BonusIntervalDays = 7 };
			crate.Default = cd;
			// Each level reveals one more promo code to share (DLG_Codes, from the promo bar).
			Tech(items, 'M', "SecretCodes", "Secret Codes", "Reveals a code to share.",
				MakeUpgrade(ups, "SecretCodes", "UnlockedCodes+=1"), new ResourceSet(Currency.Premium, 10f), 5, mask: 2, costFactor: 1f);
			return tech;
		}

		static RouletteItem Roulette(Transform parent, string title, string effect, string description, float duration, Upgrade upgrade)
		{
			var item = Make<RouletteItem>(title, parent);
			item.Title = title;
			item.Effect = effect;
			item.Description = description;
			item.BaseDuration = duration;
			item.Icon = Art.Sprite(title);
			item.Upgrade = upgrade;
			return item;
		}

		static TechnologyTavern BuildTavernTechnology(GameSceneRefs r, Game game)
		{
			// Under Game (not under the tavern world) so it wakes with the game.
			var tech = Make<TechnologyTavern>("TavernTechnology", r.GameRoot.transform);
			tech.Game = game;
			// The game's technology builds on the tavern's, so tavern upgrades reach income and prices.
			game.Technology.Inherit = tech;
			// An empty array rather than null: the tavern has no base state.
			tech.DefaultUpgrades = new Upgrade[0];
			// The tavern opens with one table and two stools (WTavern.GetTotalBarPurchases counts
			// the purchases beyond them).
			tech.Tables = 1;
			tech.Stools = 2;
			var ups = Obj("Upgrades", tech.transform).transform;

			var tiers = new List<TavernTier>();
			// Each row holds, in order: item name, command, title and description; the call below
			// takes them in the order 0, 2, 3, 1.
			string[][] tierItems = {
				new[] { "Ale", "StandardIncomeFactor*=1.2", "Brew Ale", "Income +20%." },
				new[] { "Stew", "IdleCollectDuration+=15", "Hearty Stew", "Collect scraps 15 more minutes while away." },
				new[] { "Bard", "PremiumCostFactor*=0.9", "Hire a Bard", "Gem prices -10%." },
				new[] { "Mead", "StandardIncomeFactor*=1.3", "Honey Mead", "Income +30%." },
				new[] { "Feast", "CrateDiamondChance+=0.02", "Feast", "Crates hold gems more often." },
				new[] { "Minstrel", "PrestigeDiamondFactor*=1.2", "Minstrels", "Prestige gives 20% more gems." },
			};
			char fileId = 'a';
			// Two tiers of three use all six rows: t * 3 + i runs from 0 to 5.
			for (int t = 0; t < 2; t++)
			{
				var tier = Make<TavernTier>("Tier" + (t + 1), tech.transform);
				var list = new List<TechItem>();
				for (int i = 0; i < 3; i++)
				{
					var d = tierItems[t * 3 + i];
					// File ids go 'a' to 'c' in tier 1 and 'd' to 'f' in tier 2; the base price is
					// 10 prestige in tier 1 and 20 in tier 2, with 3 levels each.
					list.Add(Tech(tier.transform, fileId++, d[0], d[2], d[3], MakeUpgrade(ups, d[0], d[1]),
						new ResourceSet(Currency.Prestige, 10f * (t + 1)), 3, mask: 4, costFactor: 2f));
				}
				tier.Items = list.ToArray();
				tiers.Add(tier);
			}
			tech.Tiers = tiers.ToArray();
			return tech;
		}

		//////////////////////////////////////////////////////////////////////////
		// Rank, achievements

		static RankLevel BuildRank(GameSceneRefs r)
		{
			var rank = Make<RankLevel>("Rank", r.GameRoot.transform);
			// Seven rank names, separate from the four characters below.
			rank.RankNames = new[] { "Squire", "Knight", "Baron", "Count", "Duke", "Prince", "King" };
			var ups = Obj("Bonuses", rank.transform).transform;
			// Each row holds a name, the bonus text and the upgrade command; the upgrade object is
			// named after the character.
			string[][] chars = {
				new[] { "Terratus", "Battle income +10%.", "StandardIncomeFactor*=1.1" },
				new[] { "Marshal", "Crates 5% faster.", "BoxInterval*=0.95" },
				new[] { "Knight", "Towers 5% cheaper.", "TowerCostFactor*=0.95" },
				new[] { "Monk", "Collect scraps 5 more minutes while away.", "IdleCollectDuration+=5" },
			};
			var list = new List<RankCharacter>();
			foreach (var c in chars)
			{
				var ch = Make<RankCharacter>(c[0], rank.transform);
				ch.Name = c[0];
				ch.BonusCue = c[1];
				ch.Sprite = Art.Sprite(c[0]);
				ch.Bonus = MakeUpgrade(ups, c[0], c[2]);
				list.Add(ch);
			}
			rank.Characters = list.ToArray();
			return rank;
		}

		static AchievementManager BuildAchievements(GameSceneRefs r)
		{
			var mgr = Make<AchievementManager>("Achievements", r.GameRoot.transform);
			// Each achievement has three goals, given as the params values (for example 10, 100
			// and 1000 crates opened).
			mgr.Achievements = new[] {
				Achievement(mgr.transform, "Crates", "Open {{Value}} crates.", GameStats.StatTypes.CrateOpens, 10, 100, 1000),
				Achievement(mgr.transform, "Merges", "Merge {{Value}} times.", GameStats.StatTypes.Merges, 10, 100, 1000),
				Achievement(mgr.transform, "Builder", "Buy {{Value}} towers.", GameStats.StatTypes.TotalBuys, 5, 50, 500),
				Achievement(mgr.transform, "Rank", "Reach rank {{Value}}.", GameStats.StatTypes.RankLevel, 2, 5, 10),
			};
			return mgr;
		}

		static Achievement Achievement(Transform parent, string title, string description, GameStats.StatTypes stat, params float[] values)
		{
			var a = Make<Achievement>(title, parent);
			a.Title = title;
			a.Description = description;
			a.StatType = stat;
			// Every achievement counts the total scope of its stat and pays 1 premium when
			// claimed.
			a.StatScope = GameStats.StatScopes.Total;
			a.Values = values;
			a.Claimable = new ResourceSet(Currency.Premium, 1f);
			// The Android id comes from the lower-cased title, for example "ach_crates".
			a.PlatformIdAndroid = "ach_" + title.ToLowerInvariant();
			a.Icon = Art.Sprite(title);
			return a;
		}
	}
}
