/*
 * Draws bullets as camera-facing ribbon trails in one dynamic mesh and resolves their impacts.
 * AddItem appends a bullet with a start position, velocity and target. GetItemPosition curves each
 * bullet from straight flight onto its target, which it reaches once Duration has elapsed.
 * LateUpdate treats items whose time is up as hits, playing effects, shaking the camera and
 * notifying the target mech. It drops them 0.2 s later and rebuilds the mesh, then hands the same
 * items to BulletSprites. Both scans stop at the first unfinished item, so items are expected in
 * order of end time.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(MeshRenderer)), RequireComponent(typeof(MeshFilter))]
public class BulletBatch : MonoBehaviour {
	private bool dirty;

	public SGlobe Globe;

	public BulletDecal Decal;
	public BulletSprites Sprites;
	public ParticleSystem[] PART_MuzzleFlash;
	public ParticleSystem[] Splats;
	public ParticleSystem BloodSplats;
	public BulletDecal BloodDecal;
	public Transform[] Targets;

	public float StretchFactor;
	public float PreStretchFactor = .1f;
	public float PostStretchFactor = .0f;
	public float SwingFactor = 1f;
	public int Segments = 2;
	public float End_ShakeIntensity = .1f;

	private List<Instance> items = new List<Instance>();
	/// <summary>
	/// Count of items at the front of the list already handled as hits but still kept for their
	/// trail.
	/// </summary>
	private int invalidC;

	private Vector3[] vertices;
	private Vector2[] vuvs;
	private int[] indices;
	private int oldItemC;

	// Used by UpdateMesh
	private static int[] _quadInds = new int[] { 0, 2, 1, 1, 2, 3 };
	/// <summary>
	/// Static scratch buffers shared by every batch, grown to the largest Segments seen.
	/// </summary>
	private static Vector3[] tmpArray1;
	private static Vector3[] tmpArray2;

	public List<Instance> Items => items;
	public Transform[] UseTargets => Targets.Length == 0 && Globe.Mech != null ? Globe.Mech.TargetPoints : Targets;
	public MechLogic TargetMech => Globe == null ? null : Globe.Mech;

	public struct Instance {
		public Vector3 Position;
		public Vector3 Direction;
		public float TimeAdded;
		public float Duration;
		public float Size;
		public Transform Target;
	}

	public void AddItem(Vector3 pos, Vector3 dir, float size, float time = -1, float dur = -1, Transform target = null, ETower overrideTower = null) {
		if (time < 0) {
			time = Time.time;
		}

		if (target == null) {
			int targetId = GetTargetId(pos);
			// An id outside the list leaves the target null, which GetTargetPosition treats as the
			// local origin.
			target = targetId < UseTargets.Length ? UseTargets[targetId] : null;
		}

		if (dur == -1) {
			var targetPos = GetTargetPosition(target);
			var tdst = pos - targetPos;
			// Duration is distance over the unscaled speed, while the stored direction is scaled
			// by SwingFactor; 10 units at speed 20 gives 0.5 s.
			dur = tdst.magnitude / dir.magnitude;
		}

		items.Add(new Instance() {
			Position = pos,
			Direction = dir * SwingFactor,
			TimeAdded = time,
			Duration = dur,
			Size = size,
			Target = target
		});
		dirty = true;

		PlayAt(PART_MuzzleFlash, transform.TransformPoint(pos));
	}

	public int GetTargetId(Vector3 pos) {
		var targets = UseTargets;
		if (targets == null || targets.Length == 0) {
			return 0;
		}
		// The target comes from the hash of x alone, so bullets from the same x always pick the
		// same target.
		return Mathf.Abs(pos.x.GetHashCode()) % targets.Length;
	}

	public Vector3 GetTargetPosition(Transform target) {
		if (target == null) {
			return Vector3.zero;
		}
		return transform.InverseTransformPoint(target.position);
	}

	public void LateUpdate() {
		// Scan for hits
		const bool drawHits = true;
		int i;
		for (i = 0; i < items.Count; i++) {
			var item = items[i];
			if (Time.time < item.TimeAdded + item.Duration) {
				break; // No need to bother scanning further down the list
			}
		}
		// Items from invalidC up to i finished since the last frame, and each is processed once;
		// with end times 1.0, 1.5 and 3.0 at time 2.0, i is 2 and both first items register hits.
		while (invalidC < i) {
			var item = items[invalidC];
			var targetPos = GetTargetPosition(item.Target);
			var impactPos = GetItemPosition(item, item.Duration, targetPos);
			if (BloodSplats != null) {
				if (drawHits) {
					PlayAt(BloodSplats, transform.TransformPoint(impactPos));
				}
				if (BloodDecal != null) {
					BloodDecal.AddItem(impactPos);
				}
			} else {
				if (drawHits) {
					for (int j = 0; j < Splats.Length; j++) {
						var splat = Splats[j];
						splat.transform.position = transform.TransformPoint(impactPos).XZ().Y(.1f);
						splat.Emit(5);
					}
				}
				if (Decal != null) {
					Decal.AddItem(impactPos);
				}
			}

			Singleton<Scene>.Instance.CameraManager.Shake(End_ShakeIntensity, .2f);

			if (TargetMech != null) {
				TargetMech.NotifyHit();
			}

			invalidC++;
		}

		if (invalidC > 0) {
			// Free up hit items
			for (i = 0; i < items.Count; i++) {
				var item = items[i];
				const float trailTime = .2f;
				if (Time.time < item.TimeAdded + item.Duration + trailTime) {
					break; // No need to bother scanning further down the list
				}
			}
			if (i > 0) {
				items.RemoveRange(0, i);

			}
			// Every removed item was already past impact, so it leaves the hit count; in that
			// example both 1.2 and 1.7 have passed at 2.0, so i is 2 and invalidC returns to 0.
			invalidC -= i;
		}

		// Forcing the flag on makes the mesh rebuild every frame while the camera is enabled.
		dirty = true;
		if (dirty && UpdateMesh()) {
			if (Sprites != null) {
				Sprites.UpdateMesh(this);
			}
			dirty = false;
		}
	}

	private void PlayAt(ParticleSystem[] particles, Vector3 pos) {
		for (int i = 0; i < particles.Length; i++) {
			PlayAt(particles[i], pos);
		}
	}

	private void PlayAt(ParticleSystem particles, Vector3 pos) {
		particles.transform.position = pos;
		particles.Play();
	}

	/// <summary>
	/// Each item owns Segments × 2 vertices and Segments − 1 quads, laid out by item index so
	/// indices change only when the count does. Returns false and leaves the mesh alone when the
	/// main camera is disabled. Expects Segments of at least 2, since sampling and UVs divide by
	/// Segments − 1.
	/// </summary>
	public bool UpdateMesh() {
		var cam = Singleton<Scene>.Instance.CameraManager.MainCamera;
		if (!cam.enabled) { return false; }

		if (tmpArray1 == null || tmpArray1.Length < Segments) { tmpArray1 = new Vector3[Segments]; }
		if (tmpArray2 == null || tmpArray2.Length < Segments) { tmpArray2 = new Vector3[Segments]; }

		// Setup static mesh
		if (vertices == null || vertices.Length < items.Count * (Segments * 2)) {
			// Ten spare item slots avoid regrowing for every bullet; regrowth resets oldItemC so
			// all indices are rewritten.
			int dim = items.Count + 10;
			vertices = new Vector3[dim * (Segments * 2)];
			vuvs = new Vector2[dim * (Segments * 2)];
			indices = new int[dim * _quadInds.Length * (Segments - 1)];
			oldItemC = 0;

			for (int i = 0; i < dim; i++) {
				int off = i * (Segments * 2);
				for (int j = 0; j < Segments; j++) {
					for (int k = 0; k < 2; k++) {
						vuvs[off + j * 2 + k] = new Vector2((float)j / (Segments - 1), k);
					}
				}
			}
		}
		bool indicesChanged = oldItemC != items.Count;
		// Fill indices
		while (oldItemC < items.Count) {
			int nextIndexBase = oldItemC * _quadInds.Length * (Segments - 1);
			int vertexBase = oldItemC * (Segments * 2);
			for (int j = 1; j < Segments; j++) {
				for (int i = 0; i < _quadInds.Length; i++) {
					// Quad j joins vertex pairs j − 1 and j; with Segments = 3, item 0 gets
					// 0,2,1,1,2,3 then 2,4,3,3,4,5.
					indices[nextIndexBase + i] = vertexBase + _quadInds[i] + (j - 1) * 2;
				}
				nextIndexBase += _quadInds.Length;
			}
			oldItemC++;
		}
		// Clear indices
		while (oldItemC > items.Count) {
			int nextIndexBase = (oldItemC - 1) * _quadInds.Length * (Segments - 1);
			// Zeroed indices form degenerate triangles, so slots past the live items draw nothing.
			for (int i = nextIndexBase; i < indices.Length; i++) {
				indices[i] = 0;
			}
			oldItemC--;
		}

		var origin = transform.InverseTransformPoint(cam.transform.position);
		for (int i = 0; i < items.Count; i++) {
			int nextVertexBase = i * (Segments * 2);
			var item = items[i];

			float elapsed = Time.time - item.TimeAdded;
			var target = GetTargetPosition(item.Target);
			// The trail spans from PreStretchFactor seconds behind the bullet to PostStretchFactor
			// seconds ahead.
			float minT = elapsed - PreStretchFactor;
			float maxT = elapsed + PostStretchFactor;

			for (int s = 0; s < Segments; s++) {
				tmpArray1[s] = GetItemPosition(item, Mathf.Lerp(minT, maxT, (float)s / (Segments - 1)), target);
			}

			for (int s = 0; s < Segments; s++) {
				Vector3 prev = tmpArray1[Mathf.Max(s - 1, 0)];
				Vector3 next = tmpArray1[Mathf.Min(s + 1, Segments - 1)];

				// Crossing the view vector with the local tangent gives a width direction
				// perpendicular to both, so the ribbon faces the camera.
				var cross = Vector3.Cross(next - origin, next - prev);
				var dirAB = cross.normalized;
				for (int k = 0; k < 2; k++) {
					int actualI = nextVertexBase + s * 2 + k;
					vertices[actualI] = tmpArray1[s] + dirAB * (.5f - k) * item.Size;
				}
			}
		}

		var meshFilter = GetComponent<MeshFilter>();
		if (meshFilter.sharedMesh == null) {
			meshFilter.sharedMesh = new Mesh() { name = "Bullets" };
			meshFilter.sharedMesh.MarkDynamic();
		}
		var mesh = meshFilter.sharedMesh;
		// A regrown buffer needs a full reassign; otherwise only vertices, plus triangles when the
		// count changed, are uploaded.
		if (mesh.vertexCount != vertices.Length) {
			mesh.Clear();
			mesh.vertices = vertices;
			mesh.uv = vuvs;
			mesh.triangles = indices;
			mesh.bounds = new Bounds(Vector3.zero, Vector3.one * 100);
		} else {
			mesh.vertices = vertices;

			if (indicesChanged) {
				mesh.triangles = indices;
			}
		}
		return true;
	}

	/// <summary>
	/// Blends straight flight with a line to the target by sqrt(progress), where progress is dst /
	/// Duration clamped to 0..1. At progress 0.25 the blend weight is 0.5; at 1 the result is
	/// exactly the target, and a negative dst gives the start position.
	/// </summary>
	public Vector3 GetItemPosition(Instance item, float dst, Vector3 target) {
		var near = item.Position + item.Direction * Mathf.Clamp(dst, 0f, item.Duration);

		float progress = Mathf.Clamp01(dst / item.Duration);
		var toTarget = Vector3.Lerp(item.Position, target, progress);
		return Vector3.Lerp(near, toTarget, Mathf.Sqrt(progress));
	}
}
