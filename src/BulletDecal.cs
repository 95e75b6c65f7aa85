/*
 * Keeps a list of impact marks and draws each as a quad in one dynamic mesh, dropping marks older
 * than Duration. AddItem appends a mark with a randomized size, plays the creation sound and
 * forces a rebuild on the next LateUpdate. Otherwise the mesh is rebuilt and old marks are dropped
 * only every 25 s. Marks are appended with the current time and share one Duration, so the oldest
 * sit at the front and expiry can stop at the first live one.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(MeshRenderer)), RequireComponent(typeof(MeshFilter))]
public class BulletDecal : MonoBehaviour {
	public float Size = .15f;
	public float Duration = 5;
	public AudioSourceRandomizer Sound_Create;

	private List<Instance> items = new List<Instance>();
	private Vector3[] vertices;
	private Color[] colors;
	private Vector2[] vuvs;
	private int[] indices;
	private int oldItemC;

	// Used by UpdateMesh
	private static int[] _quadInds = new int[] { 0, 2, 1, 1, 2, 3 };
	private float lastUpdateTime;

	public struct Instance {
		public Vector3 Position;
		public float TimeAdded;
		public float Size;
	}

	public void AddItem(Vector3 pos) {

		// The noise makes Size range from Size up to twice Size.
		items.Add(new Instance() {
			Position = pos,
			TimeAdded = Time.time,

			// Add some noise
			Size = Size * (UnityEngine.Random.value + 1)
		});
		// -1 marks the mesh stale so the next LateUpdate rebuilds at once.
		lastUpdateTime = -1;

		if (Sound_Create != null) {
			Sound_Create.Play();
		}
	}

	public void LateUpdate() {
		const bool drawHits = true;
		// Expired marks stay drawn between rebuilds, so one can outlive Duration by up to about 25
		// s when nothing new is added.
		if (lastUpdateTime == -1 || Time.time > lastUpdateTime + 25) {
			const bool doUnload = true;
			if (doUnload) {
				int i;
				for (i = 0; i < items.Count; i++) {
					var item = items[i];
					if (Time.time < item.TimeAdded + Duration) {
						break; // No need to bother scanning further down the list
					}
				}
				if (i > 0) {
					items.RemoveRange(0, i);
				}
			}

			if (drawHits) {
				UpdateMesh();
				lastUpdateTime = Time.time;
			}
		}
	}

	public void UpdateMesh() {
		if (vertices == null || vertices.Length < items.Count * 4) {
			// Room for at least 10 quads, with 10 spare beyond the current count.
			int dim = Mathf.Max(10, items.Count + 10);
			vertices = new Vector3[dim * 4];
			colors = new Color[dim * 4];
			vuvs = new Vector2[dim * 4];
			indices = new int[dim * _quadInds.Length];
			oldItemC = 0;

			for (int i = 0; i < dim; i++) {
				int off = i * 4;
				for (int j = 0; j < 2; j++) {
					for (int k = 0; k < 2; k++) {
						vuvs[off + k + j * 2] = new Vector2(k, j);
					}
				}
			}
		}
		bool indicesChanged = oldItemC != items.Count;
		// Fill indices
		while (oldItemC < items.Count) {
			int nextIndexBase = oldItemC * _quadInds.Length;
			int vertexBase = oldItemC * 4;
			for(int i = 0; i < _quadInds.Length; i++) {
				indices[nextIndexBase + i] = vertexBase + _quadInds[i];
			}
			oldItemC++;
		}
		// Clear indices
		while (oldItemC > items.Count) {
			// Zeroed indices leave degenerate triangles in removed slots.
			int nextIndexBase = (oldItemC - 1) * _quadInds.Length;
			for (int i = 0; i < _quadInds.Length; i++) {
				indices[nextIndexBase + i] = 0;
			}
			oldItemC--;
		}

		for (int i = 0; i < items.Count; i++) {
			var item = items[i];
			int nextVertexBase = i * 4;
			var pos = item.Position;
			// Each quad lies perpendicular to its position's direction from the local origin, as
			// on a sphere centred there.
			var n = pos.normalized;
			var tan = Vector3.Cross(Vector3.right, n).normalized;
			var bitan = Vector3.Cross(n, tan);

			// The red channel holds (TimeAdded / 20) mod 1, a per-mark value; a mark added at 30 s
			// gets 0.5.
			float progress = (item.TimeAdded / 20) % 1;
			for (int j = 0; j < 2; j++) {
				for (int k = 0; k < 2; k++) {
					int actualI = nextVertexBase + k + j * 2;
					vertices[actualI] = pos + bitan * (k - .5f) * item.Size + tan * (j - .5f) * item.Size;
					colors[actualI] = new Color(progress, 1, 1, 1);
				}
			}
		}

		var meshFilter = GetComponent<MeshFilter>();
		if (meshFilter.sharedMesh == null) {
			meshFilter.sharedMesh = new Mesh() { name = "Decals" };
			meshFilter.sharedMesh.MarkDynamic();
		}
		var mesh = meshFilter.sharedMesh;
		if (mesh.vertexCount != vertices.Length) {
			mesh.Clear();
			mesh.vertices = vertices;
			mesh.colors = colors;
			mesh.uv = vuvs;
			mesh.triangles = indices;
			mesh.bounds = new Bounds(Vector3.zero, Vector3.one * 100);
		} else {
			mesh.vertices = vertices;
			mesh.colors = colors;

			if (indicesChanged) {
				mesh.triangles = indices;
			}
		}
	}
}
