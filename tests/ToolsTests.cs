/*
 * Runs the editor's mesh tools and the runtime visual components on hand-built objects in a
 * freshly reset engine, then checks the meshes, UI vertices and transforms they produce. Small
 * helpers build meshes, renderers and materials. Inactive and SceneCamera give parents and scene
 * objects that are never awakened, for tools that expect an unstarted scene. Every test starts
 * from Engine.Reset in the constructor. The tests that assert on errors fail if anything is logged
 * as an error or exception along the way.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace GameTests
{
	// The editor's context-menu tools and the visual effects, run as the editor and the frame loop run them.
	[Collection("Engine")]
	public class ToolsTests : IDisposable
	{
		/// <summary>
		/// Collects error and exception logs until Dispose detaches the handler.
		/// </summary>
		readonly List<string> errors = new List<string>();

		public ToolsTests()
		{
			// Resetting first means each test sees only the objects it makes itself.
			Engine.Reset();
			Application.logMessageReceived += OnLog;
		}

		public void Dispose() { Application.logMessageReceived -= OnLog; }

		void OnLog(string text, string stack, LogType type) { if (type == LogType.Error || type == LogType.Exception) errors.Add(text); }

		static Mesh MeshOf(Vector3[] v, params int[] t)
		{
			// UVs are taken from x and z, and normals are recomputed from the triangles.
			var mesh = new Mesh { vertices = v, uv = v.Select(p => new Vector2(p.x, p.z)).ToArray(), triangles = t };
			mesh.RecalculateNormals();
			return mesh;
		}

		// A unit square in the y = h plane, facing up.
		static Mesh Quad(float h = 0f)
		{
			return MeshOf(new[] { new Vector3(0, h, 0), new Vector3(0, h, 1), new Vector3(1, h, 1), new Vector3(1, h, 0) }, 0, 1, 2, 0, 2, 3);
		}

		// A parent that keeps what is made under it unawakened, as objects the editor has not started.
		static Transform Inactive()
		{
			var go = new GameObject("holder");
			go.SetActive(false);
			return go.transform;
		}

		static T Make<T>(string name, Transform parent = null, Vector3 pos = default) where T : Component
		{
			var go = new GameObject(name);
			go.transform.SetParent(parent, false);
			go.transform.localPosition = pos;
			// A component the new object already has, such as its Transform, is returned rather
			// than added a second time.
			return go.GetComponent<T>() ?? go.AddComponent<T>();
		}

		static MeshRenderer Renderer(string name, Mesh mesh, Material mat, Transform parent = null, Vector3 pos = default)
		{
			var r = Make<MeshRenderer>(name, parent, pos);
			r.gameObject.AddComponent<MeshFilter>().sharedMesh = mesh;
			r.sharedMaterial = mat;
			return r;
		}

		static Material Mat(Color c) { return new Material(Shader.Find("Standard")) { color = c }; }

		// The scene's camera, as Singleton<Scene>.Instance.CameraManager.MainCamera, with the scene left unstarted.
		static Camera SceneCamera()
		{
			var holder = Inactive();
			// Scene and CameraManager sit on an inactive holder, so neither wakes, and the camera
			// is written straight into MainCamera.
			var scene = holder.gameObject.AddComponent<Scene>();
			scene.CameraManager = holder.gameObject.AddComponent<CameraManager>();
			var cam = Make<Camera>("Camera", null, new Vector3(0, 10, 0));
			return scene.CameraManager.MainCamera = cam;
		}

		[Fact]
		public void CombineChildren_CombinesChildMeshesPerMaterialAndUncombineRestores()
		{
			var root = Make<CombineChildren>("root");
			Material a = Mat(Color.red), b = Mat(Color.blue);
			var r1 = Renderer("c1", Quad(), a, root.transform);
			var r2 = Renderer("c2", Quad(), b, root.transform, new Vector3(2, 0, 0));

			root.Combine();

			Mesh mesh = root.GetComponent<MeshFilter>().sharedMesh;
			Assert.Equal(8, mesh.vertexCount);
			Assert.Equal(new[] { a, b }, root.GetComponent<MeshRenderer>().sharedMaterials);
			// Each material becomes a submesh, and the second quad's indices are offset by the
			// first quad's 4 vertices.
			Assert.Equal(new[] { 4, 5, 6, 4, 6, 7 }, mesh.GetTriangles(1));
			// The second quad's (1, 0, 1) plus its (2, 0, 0) position gives (3, 0, 1), so the
			// children's positions are baked in.
			Assert.Equal(new Vector3(3, 0, 1), mesh.vertices[6]);
			Assert.Equal(Vector3.up, mesh.normals[5]);
			Assert.False(r1.enabled || r2.enabled);

			root.Restore();
			Assert.True(r1.enabled && r2.enabled);
			// Restore empties the combined mesh in place (0 vertices), enables the children again
			// and disables the root's renderer.
			Assert.Equal(0, mesh.vertexCount);
			Assert.False(root.GetComponent<MeshRenderer>().enabled);
			Assert.Empty(errors);
		}

		[Fact]
		public void CombineInplace_ProcessKeepsFacesTowardTheSourceTintedAndUnprocessRestores()
		{
			var holder = Inactive();
			var slot = Make<ESlot>("slot", holder);
			slot.TintColor = Color.green;
			// Two faces: the top one faces the source above, the bottom one faces away.
			Mesh both = MeshOf(Quad(1).vertices.Concat(Quad(0).vertices).ToArray(), 0, 1, 2, 0, 2, 3, 4, 6, 5, 4, 7, 6);
			var node = Renderer("node", both, Mat(Color.white), slot.transform).GetComponent<MeshFilter>();
			var tool = Make<CombineInplace>("tool", holder);
			tool.Nodes = new[] { node };
			tool.CriticalSource = Make<Transform>("source", null, new Vector3(0, 10, 0));

			tool.Process();

			Mesh culled = node.sharedMesh;
			// Only the top face's 4 vertices and 2 triangles remain, reindexed from 0 and coloured
			// with the slot's tint.
			Assert.Equal(4, culled.vertexCount);
			Assert.Equal(new[] { 0, 1, 2, 0, 2, 3 }, culled.triangles);
			Assert.All(culled.vertices, v => Assert.Equal(1f, v.y));
			Assert.All(culled.colors, c => Assert.Equal(Color.green, c));
			// The original mesh is kept in OriginalMeshes, and Unprocess puts it back and empties
			// the list.
			Assert.Same(both, tool.OriginalMeshes[0]);

			tool.Unprocess();
			Assert.Same(both, node.sharedMesh);
			Assert.Empty(tool.OriginalMeshes);
		}

		[Fact]
		public void BakeVColor_BakesNonWhiteMaterialColoursIntoSharedVertexColouredCopies()
		{
			var tool = Make<BakeVColor>("tool");
			Mesh quad = Quad(), raised = Quad(1);
			var red1 = Renderer("r1", quad, Mat(Color.red));
			var red2 = Renderer("r2", quad, Mat(Color.red));
			var red3 = Renderer("r3", raised, Mat(Color.red));
			var white = Renderer("w", quad, Mat(Color.white));
			tool.MeshRenderers = new[] { red1, red2, red3, white };

			tool.BakeColor();

			Mesh baked = red1.GetComponent<MeshFilter>().sharedMesh;
			Assert.NotSame(quad, baked);
			Assert.Equal(quad.vertices, baked.vertices);
			Assert.Equal(quad.normals, baked.normals);
			Assert.Equal(quad.triangles, baked.triangles);
			// Every vertex of the copy carries the material's red.
			Assert.Equal(Enumerable.Repeat(Color.red, 4), baked.colors);
			// Renderers with the same mesh and colour share one baked copy. The white material is
			// skipped, so its mesh is left as it was.
			Assert.Same(baked, red2.GetComponent<MeshFilter>().sharedMesh);
			// Another mesh of the same colour gets a copy of its own geometry.
			Assert.Equal(raised.vertices, red3.GetComponent<MeshFilter>().sharedMesh.vertices);
			Assert.Same(quad, white.GetComponent<MeshFilter>().sharedMesh);
		}

		[Fact]
		public void NormalProcessor_BlendsEachFaceNormalWithTheSumOfAllFacesAtThePosition()
		{
			// A floor triangle (facing +y) and a wall triangle (facing +x) meet along the z edge, with split vertices.
			Mesh shared = MeshOf(new[] { new Vector3(0, 0, 0), new Vector3(0, 0, 1), new Vector3(1, 0, 0), new Vector3(0, 0, 0), new Vector3(0, 1, 0), new Vector3(0, 0, 1) }, 0, 1, 2, 3, 4, 5);
			var filter = Renderer("n", shared, Mat(Color.white)).GetComponent<MeshFilter>();

			// The split vertices at (0,0,0) and (0,0,1) sum the up and right face normals, and
			// each vertex's own face normal is added to that sum before normalising. Vertices 2
			// and 4 touch one face only and keep its normal.
			filter.gameObject.AddComponent<NormalProcessor>().Process();

			Vector3[] n = filter.sharedMesh.normals;
			Vector3 seam = (Vector3.up + Vector3.right).normalized;
			AssertNear((Vector3.up + seam).normalized, n[0]);
			AssertNear((Vector3.right + seam).normalized, n[5]);
			AssertNear(Vector3.up, n[2]);
			AssertNear(Vector3.right, n[4]);
			// The mesh the filter held before still has its old normals, so Process gave the
			// filter a new mesh.
			Assert.Equal(Vector3.up, shared.normals[0]);
		}

		static void AssertNear(Vector3 expected, Vector3 actual, float eps = 1e-4f)
		{
			Assert.True((expected - actual).magnitude < eps, "expected " + expected + ", got " + actual);
		}

		[Fact]
		public void MeshOutline_And_MeshDistanceLines_GenerateTheSilhouetteAndInsetRings()
		{
			// A 2x2 floor of four up-facing quads, seen from above (looking down). The lines run out from its outline.
			var v = new List<Vector3>();
			var t = new List<int>();
			for (int x = 0; x < 2; x++)
				for (int z = 0; z < 2; z++)
				{
					int o = v.Count;
					// Each quad is shifted by (x, 0, z) and keeps its own four vertices, so inner
					// corners are repeated across quads.
					v.AddRange(Quad().vertices.Select(p => p + new Vector3(x, 0, z)));
					t.AddRange(new[] { o, o + 1, o + 2, o, o + 2, o + 3 });
				}
			var outline = Make<MeshOutline>("outline");
			outline.Mesh = MeshOf(v.ToArray(), t.ToArray());
			// Looking down along −y, the floor's up faces form one filled 2 × 2 square.
			outline.Axis = Vector3.down;

			outline.Generate();

			Vector3[] loop = Assert.Single(outline.EdgeLoops).Points;
			Assert.Equal(8, loop.Length);
			// Every point satisfies max(|x − 1|, |z − 1|) = 1, the square's edge around (1, 1).
			// The 8 distinct points are its 4 corners and the 4 mid-edge vertices.
			Assert.All(loop, p => Assert.Equal(1f, Mathf.Max(Mathf.Abs(p.x - 1), Mathf.Abs(p.z - 1))));
			Assert.Equal(8, loop.Distinct().Count());

			var lines = outline.gameObject.AddComponent<MeshDistanceLines>();
			lines.MeshOutline = outline;
			lines.Generate();

			// The ring at distance 0.5 lies on the square of half-width 1 + 0.5 = 1.5 around the
			// same centre.
			Vector3[] ring = lines.GetDistanceRing(0.5f);
			Assert.NotEmpty(ring);
			Assert.All(ring, p => Assert.Equal(1.5f, Mathf.Max(Mathf.Abs(p.x - 1), Mathf.Abs(p.z - 1)), 3));
		}

		[Fact]
		public void CircleRenderer_UpdateMeshBuildsTheRing()
		{
			var circle = Make<CircleRenderer>("circle");
			circle.gameObject.AddComponent<MeshFilter>();
			circle.SegmentCount = 4;
			circle.InnerRadius = 0.25f;
			circle.InvertInner = true;
			circle.TexcoordMode = CircleRenderer.TexcoordModes.Planar;

			circle.UpdateMesh();

			Mesh mesh = circle.GetComponent<MeshFilter>().sharedMesh;
			Assert.Equal(8, mesh.vertexCount);
			// With InvertInner the 0.25 is measured in from the unit rim, which puts the inner top
			// vertex at 1 − 0.25 = 0.75.
			AssertNear(new Vector3(0, 0.75f, 0), mesh.vertices[0]);
			// Vertices pair up, inner then outer, per angle from the top, so vertex 3 is the outer
			// point a quarter turn on.
			AssertNear(new Vector3(1, 0, 0), mesh.vertices[3]);
			// Planar mapping sends (x, y) to ((x + 1) / 2, (y + 1) / 2), so the outer top point
			// (0, 1) maps to (0.5, 1).
			AssertNear(new Vector3(0.5f, 1f, 0), mesh.uv[1]);
			// The fourth segment's triangles join pair 3 (6, 7) back to pair 0 (0, 1), which
			// closes the ring.
			Assert.Equal(new[] { 6, 7, 0, 7, 1, 0 }, mesh.triangles.Skip(18));
		}

		[Fact]
		public void PullHelpers_GatherChildrenAndNumberTowers()
		{
			var types = Make<TowerTypes>("types");
			types.BaseIndex = 10;
			var t = Enumerable.Range(0, 3).Select(i => Make<TowerType>("t" + i, types.transform)).ToArray();
			types.PullTowers();
			Assert.Equal(t, types.Towers);
			// Ids are BaseIndex plus child order (10, 11, 12), and after UpdateIds with base 20
			// the third is 22.
			Assert.Equal(new[] { 10, 11, 12 }, t.Select(x => x.TowerId));
			types.BaseIndex = 20;
			types.UpdateIds();
			Assert.Equal(22, t[2].TowerId);

			var stage = Make<Stage>("stage");
			var shield = Make<EShield>("shield", stage.transform);
			var hidden = Make<DisableOnAwake>("hidden", stage.transform);
			Make<EShield>("later", hidden.transform);
			hidden.gameObject.SetActive(true);
			stage.PullEntities();
			// The EShield under the DisableOnAwake child stays out of Entities, even with that
			// child active again.
			Assert.Equal(new Entity[] { shield }, stage.Entities);

			var collider = Make<SphereCollider>("tap", shield.transform);
			shield.gameObject.AddComponent<MeshRenderer>();
			shield.PullColliders();
			shield.Editor_Pull();
			// PullColliders takes the child sphere as the shield's tap collider, and Editor_Pull
			// picks up the shield's own MeshRenderer.
			Assert.Equal(new Collider[] { collider }, shield.TapColliders);
			Assert.Same(shield.GetComponent<MeshRenderer>(), shield.Renderer);

			var tavern = Make<TechnologyTavern>("tavern");
			var tiers = Enumerable.Range(0, 2).Select(i => Make<TavernTier>("tier" + i, tavern.transform)).ToArray();
			var items = Enumerable.Range(0, 2).Select(i => Make<TechItem>("item" + i, tiers[1].transform)).ToArray();
			tavern.PullItems();
			tiers[1].PullItems();
			Assert.Equal(tiers, tavern.Tiers);
			Assert.Equal(items, tiers[1].Items);

			var loop = Make<CONV_Loop>("loop");
			var trigger = Make<CONV_Trigger>("12.5", Make<Transform>("Tower", loop.transform));
			loop.Pull();
			trigger.Pull();
			Assert.Equal(new[] { trigger }, loop.Triggers);
			// The trigger's name, 12.5, is parsed into RequiredTower.
			Assert.Equal(12.5f, trigger.RequiredTower);
			// On an editor whose decimal mark is a comma, the name reads the same.
			var culture = CultureInfo.CurrentCulture;
			CultureInfo.CurrentCulture = new CultureInfo("de-DE");
			// The finally block restores the culture even if Pull throws.
			try { trigger.Pull(); } finally { CultureInfo.CurrentCulture = culture; }
			Assert.Equal(12.5f, trigger.RequiredTower);
			Assert.Empty(errors);
		}

		[Fact]
		public void BulletBatch_BuildsTrailsAndBulletSprites()
		{
			Camera cam = SceneCamera();
			var batch = Make<BulletBatch>("bullets");
			var target = Make<Transform>("target", null, new Vector3(0, 0, 10));
			batch.Targets = new[] { target };
			batch.Sprites = Make<BulletSprites>("sprites");
			batch.AddItem(Vector3.zero, new Vector3(0, 0, 5), 1f);
			Assert.Equal(2f, batch.Items[0].Duration);

			// Two steps let the batch build both meshes before they are read.
			Engine.Step();
			Engine.Step();

			Mesh trails = batch.GetComponent<MeshFilter>().sharedMesh;
			// Trail vertices 0 and 1 are 1 unit apart and centred on x = 0, and vertex 2 lies
			// further along +z, toward the target.
			Assert.Equal(new[] { 0, 2, 1, 1, 2, 3 }, trails.triangles.Take(6));
			Vector3[] tv = trails.vertices;
			Assert.Equal(1f, (tv[0] - tv[1]).magnitude, 4);
			Assert.Equal(0f, tv[0].x + tv[1].x, 4);
			Assert.True(tv[2].z > tv[0].z);

			Mesh sprites = batch.Sprites.GetComponent<MeshFilter>().sharedMesh;
			Assert.NotNull(sprites);
			Vector3[] sv = sprites.vertices;
			Vector3 centre = (sv[0] + sv[3]) / 2f;
			// The sprite quad's centre is the item's position 0.01 s before Time.time, and corner
			// 3 sits 0.5 right and 0.5 up from it.
			AssertNear(batch.GetItemPosition(batch.Items[0], Time.time - .01f, target.position), centre);
			AssertNear(new Vector3(.5f, .5f, 0), sv[3] - centre);

			cam.enabled = false;
			// With the scene camera disabled, UpdateMesh returns false.
			Assert.False(batch.UpdateMesh());
			Assert.Empty(errors);
		}

		[Fact]
		public void TrackEmit_LaysATrailOnTheGlobeThatFadesAtItsEndsAndIsDroppedWhenStale()
		{
			var tracks = Make<Tracks>("tracks");
			tracks.gameObject.AddComponent<MeshFilter>();
			var emit = Make<TrackEmit>("emit", null, new Vector3(0, 10, 0));
			emit.Track = tracks;
			emit.Tower = Make<ETower>("tower", Inactive());
			emit.Color = Color.red;

			// Six steps turn the emitter 5° at a time about the x axis on a sphere of radius 10.
			for (int i = 0; i < 6; i++)
			{
				emit.transform.position = Quaternion.AngleAxis(i * 5f, Vector3.right) * new Vector3(0, 10, 0);
				emit.transform.rotation = Quaternion.AngleAxis(i * 5f, Vector3.right);
				Engine.Step();
			}

			Mesh mesh = tracks.GetComponent<MeshFilter>().sharedMesh;
			int[] tris = mesh.triangles;
			int used = tris.Max() + 1;
			// The highest index used is 13, so 14 vertices hold the track, and each lies on the
			// radius-10 globe.
			Assert.Equal(14, used);
			Vector3[] v = mesh.vertices;
			Color[] c = mesh.colors;
			for (int i = 0; i < used; i++)
				Assert.Equal(10f, v[i].magnitude, 1);
			// The track is 0.2 wide, fades to clear at both ends and carries the full colour
			// inside.
			Assert.Equal(0.2f, (v[2] - v[3]).magnitude, 3);
			Assert.Equal(Color.clear, c[0]);
			Assert.Equal(Color.red, c[2]);
			Assert.Equal(Color.clear, c[used - 1]);

			emit.transform.position = new Vector3(0, 50, 0);
			// Moving the emitter away and running 4.2 s leaves every triangle index at 0, so the
			// stale track draws nothing.
			Engine.Run(4.2f);
			Assert.All(mesh.triangles, i => Assert.Equal(0, i));
			Assert.Empty(errors);
		}

		[Fact]
		public void BoneRenderer_ClonesTumblingBonesThatSinkAndReturnToThePool()
		{
			SceneCamera();
			var holder = Inactive();
			var stage = Make<Stage>("stage", holder);
			stage.World = Make<World>("world", holder);
			var scheduler = Make<SchedDamageBased>("sched", holder);
			scheduler.Stage = stage;
			var bones = Make<BoneRenderer>("bones");
			// The stage, world and scheduler sit under an inactive holder, so none of them starts
			// before Initialise.
			bones.Initialise(scheduler);
			var prefab = Make<BoxCollider>("bone", holder, new Vector3(1, 2, 3)).transform;

			// The clone keeps the prefab's name and its (1, 2, 3) position, and the forward push
			// gives it velocity toward +z.
			bones.CloneBone(prefab, Vector3.forward * 5f);

			Rigidbody bone = Assert.Single(bones.GetComponentsInChildren<Rigidbody>());
			Assert.Equal("bone", bone.name);
			Assert.Equal(new Vector3(1, 2, 3), bone.position);
			Assert.True(bone.velocity.z > 0f);
			// After one second the bone is kinematic and has sunk below its start height; two
			// seconds later it is deactivated.
			Engine.Run(1f);
			Assert.True(bone.isKinematic);
			Assert.True(bone.position.y < 2f);
			Engine.Run(2f);
			Assert.False(bone.gameObject.activeSelf);

			// The next clone reuses the same deactivated bone, so only one Rigidbody exists,
			// inactive ones included.
			bones.CloneBone(prefab, Vector3.zero);
			Assert.True(bone.gameObject.activeSelf);
			Assert.Single(bones.GetComponentsInChildren<Rigidbody>(true));
			Assert.Empty(errors);
		}

		[Fact]
		public void ShadowProject_FollowsItsParentAtTheGroundHeightUnderIt()
		{
			var parent = Make<Transform>("tower", null, new Vector3(0, 5, 0));
			var ground = Make<MeshCollider>("ground");
			ground.sharedMesh = MeshOf(new[] { new Vector3(-5, 0, -5), new Vector3(5, 2, 5), new Vector3(5, 0, -5) }, 0, 1, 2);
			var shadow = Make<ShadowProject>("shadow", parent, new Vector3(1, -5, 0));
			shadow.Collider = ground;

			Engine.Run(1f);
			// The shadow's x and z are the parent's position plus the offset's (1, 0).
			AssertNear(new Vector3(1, 2, 0), shadow.transform.position, 1e-3f);

			parent.position = new Vector3(3, 8, -1);
			parent.rotation = Quaternion.AngleAxis(90, Vector3.up);
			Engine.Step();
			// With the parent at (3, 8, −1) and turned 90° about y, the offset (1, 0) becomes (0,
			// −1), which gives x and z of (3, −2). The shadow's rotation stays at identity
			// whatever the parent's turn.
			AssertNear(new Vector3(3, 2, -2), shadow.transform.position, 1e-3f);
			Assert.True(Quaternion.Angle(Quaternion.identity, shadow.transform.rotation) < .01f);
			Assert.Empty(errors);
		}

		// The graphic's vertices as it builds them, and its triangles as indices into them (matched by position).
		static UIVertex[] Verts(Graphic g, out int[] tris)
		{
			VertexHelper vh = g.GetVertices();
			var v = new UIVertex[vh.currentVertCount];
			for (int i = 0; i < v.Length; i++) vh.PopulateUIVertex(ref v[i], i);
			var stream = new List<UIVertex>();
			vh.GetUIVertexStream(stream);
			tris = new int[vh.currentIndexCount];
			// Each index is the first vertex with the same position, so coincident vertices all
			// map to the lowest index.
			for (int i = 0; i < tris.Length; i++) tris[i] = Array.FindIndex(v, x => x.position == stream[i].position);
			return v;
		}

		[Fact]
		public void Ring_And_RoundedRectangles_BuildTheirShapes()
		{
			var ring = Make<Ring>("ring");
			ring.RingRadiusOuter = 10f;
			ring.RingRadiusInner = 0f;
			ring.Segments = 8;
			UIVertex[] v = Verts(ring, out int[] t);
			Assert.Equal(16, v.Length);
			// On the default 100 × 100 rect, the first outer vertex sits at the top edge, (0, 50),
			// and its partner sits 10 lower.
			AssertNear(new Vector3(0, 50), v[0].position);
			AssertNear(new Vector3(0, 40), v[1].position);
			// The last of the 8 segments starts at index 7 × 6 = 42 and wraps to vertices 0 and 1.
			Assert.Equal(new[] { 14, 0, 1, 14, 1, 15 }, t.Skip(42));

			var rr = Make<RoundedRectangle>("rr");
			v = Verts(rr, out t);
			Assert.Equal(32, v.Length);
			// 90 indices make 30 triangles over the 32 vertices.
			Assert.Equal(90, t.Length);
			AssertNear(new Vector3(20, 50), v[0].position);
			AssertNear(new Vector3(50, 20), v[7].position);
			AssertNear(new Vector3(-50, -20), v[23].position);
			rr.Invert = true;
			rr.SetVerticesDirty();
			v = Verts(rr, out t);
			Assert.Equal(36, v.Length);
			AssertNear(new Vector3(50, 50), v[0].position);
			// Inverted, vertex 0 is the rect's corner (50, 50), and the indices count 4 corners ×
			// 7 triangles × 3.
			Assert.Equal(4 * 7 * 3, t.Length);

			var hollow = Make<RoundedRectangle_Hollow>("hollow");
			v = Verts(hollow, out t);
			Assert.Equal(64, v.Length);
			Assert.Equal(192, t.Length);
			AssertNear(new Vector3(20, 50), v[0].position);
			AssertNear(new Vector3(20, 60), v[1].position);
			// The last quad's indices, from 186, join the final pair (62, 63) back to pair 0 (0,
			// 1).
			Assert.Equal(new[] { 62, 63, 1, 62, 1, 0 }, t.Skip(186));
		}

		[Fact]
		public void Line_DrawsAQuadBetweenItsEndsOrNothing()
		{
			var line = Make<Line>("line");
			RectTransform a = Make<RectTransform>("a", null, new Vector3(0, 0, 0)), b = Make<RectTransform>("b", null, new Vector3(100, 0, 0));
			line.Initialise(a, b);
			UIVertex[] v = Verts(line, out int[] t);
			// The quad is 10 wide: each end gets one vertex 5 above the line and one 5 below.
			Assert.Equal(new[] { new Vector3(0, 5), new Vector3(0, -5), new Vector3(100, 5), new Vector3(100, -5) }, v.Select(x => x.position));
			Assert.Equal(new[] { 0, 1, 2, 1, 3, 2 }, t);

			line.Initialise(a, null);
			// With one end null, the line builds no vertices.
			Assert.Equal(0, line.GetVertices().currentVertCount);
		}

		[Fact]
		public void UIGradient_ColoursRowsByTheGradientAndLiftsTheBottomArc()
		{
			var g = Make<UIGradient>("gradient");
			g.Gradient = new Gradient();
			g.Gradient.SetKeys(new[] { new GradientColorKey(Color.red, 0f), new GradientColorKey(Color.blue, 1f) }, new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) });
			g.BottomSegments = 3;
			UIVertex[] v = Verts(g, out int[] t);
			// The gradient's start colour lands on the first vertex, the bottom-left corner, and
			// its end colour on the last, the top-right (50, 50).
			Assert.Equal((Color32)Color.red, v[0].color);
			Assert.Equal((Color32)Color.blue, v[v.Length - 1].color);
			AssertNear(new Vector3(50, 50), v[v.Length - 1].position);
			// Three bottom segments put vertex 1 at the middle of the bottom edge, (0, −50), and
			// the 24 indices make 8 triangles.
			AssertNear(new Vector3(0, -50), v[1].position);
			Assert.Equal(24, t.Length);

			// The span 350..370 passes 0, where the cosine peaks: the arc's middle rises the full height.
			g.BottomArcHeight = 20f;
			g.BottomAngFrom = 350f;
			g.BottomAngTo = 370f;
			g.SetVerticesDirty();
			v = Verts(g, out t);
			AssertNear(new Vector3(0, -30), v[1].position);
			// The corner stays on the bottom edge, so only the middle of the arc is lifted.
			AssertNear(new Vector3(-50, -50), v[0].position, 1e-3f);
		}

		[Fact]
		public void UIMeshRenderer_DrawsTheFiltersMeshInItsColour()
		{
			var ui = Make<UIMeshRenderer>("ui");
			Mesh quad = Quad();
			ui.gameObject.AddComponent<MeshFilter>().sharedMesh = quad;
			ui.color = Color.green;
			UIVertex[] v = Verts(ui, out int[] t);
			Assert.Equal(quad.vertices, v.Select(x => x.position));
			Assert.Equal(quad.triangles, t);
			// UVs come from the mesh: Quad's vertex 2, (1, 0, 1), has uv (1, 1).
			Assert.Equal(new Vector4(1, 1), v[2].uv0);
			Assert.All(v, x => Assert.Equal((Color32)Color.green, x.color));
		}

		[Fact]
		public void SGStripGen_ChainsStripsOverTheSpanAndDropsThoseBehind()
		{
			var gen = Make<SGStripGen>("gen");
			gen.Length = 170f;
			var parent = Make<Transform>("strips");
			SGStrip Type(string entry, string exit)
			{
				var s = Make<SGStrip>(entry + exit, parent);
				s.Entry = entry;
				s.Exit = exit;
				var props = s.gameObject.AddComponent<StripProps>();
				props.Groups = new[] { new StripProps.GroupData { Options = new[] { Make<Transform>("o1", s.transform), Make<Transform>("o2", s.transform) } } };
				s.Props = new[] { props };
				return s;
			}
			var types = new[] { Type("x", "y"), Type("y", "x") };
			gen.StripTypes = types;
			// Awake is called once StripTypes is set, which the component lacked when it was
			// added.
			gen.Awake();

			gen.RequireStrips(0f);

			float first = Mathf.PI / 2 + .2f;
			// Strips are sorted by their angle past the first one. The added 0.01 keeps the first
			// strip at the start instead of wrapping it to just under 2π.
			Func<SGStrip[]> live = () => parent.GetComponentsInChildren<SGStrip>().OrderBy(s => Mathf.Repeat(SGStripGen.GetAngle(s.transform.localRotation) - first + .01f, Mathf.PI * 2)).ToArray();
			SGStrip[] strips = live();
			Assert.Equal(6, strips.Length);
			for (int i = 0; i < strips.Length; i++)
			{
				// Six strips π/6 apart start at π/2 + 0.2. GetAngle reports angles in −π..π, so
				// the expected value is wrapped the same way.
				Assert.Equal(Mathf.Repeat(first + i * Mathf.PI / 6 + Mathf.PI, Mathf.PI * 2) - Mathf.PI, SGStripGen.GetAngle(strips[i].transform.localRotation), 3);
				// Each strip keeps exactly one of its two prop options.
				Assert.Single(strips[i].GetComponentsInChildren<Transform>(), o => o.name.StartsWith("o"));
				// Each strip's Exit matches the Entry of the strip before it, so the x→y and y→x
				// types alternate.
				if (i > 0) Assert.Equal(strips[i - 1].Entry, strips[i].Exit);
			}

			// Advancing π/3 spans two strips. The first two fall behind and are destroyed at the
			// next step, two new ones join, and the other four keep their order.
			gen.RequireStrips(Mathf.PI / 3);
			Engine.Step();
			SGStrip[] after = live();
			Assert.Equal(6, after.Length);
			Assert.Equal(strips.Skip(2), after.Take(4));
			// A destroyed component compares equal to null.
			Assert.True(strips[0] == null);
			Assert.Empty(errors);
		}
	}
}
