/*
 * Draws one camera-facing quad per bullet of a BulletBatch in a dynamic mesh of its own, and
 * BulletBatch calls UpdateMesh after rebuilding its trails. Each quad sits on the bullet's path
 * TOffset seconds from its current time, so the default -0.01 places it slightly behind. Buffers
 * keep room for count + 10 quads, and indices are rewritten only for added or removed items.
 */
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class BulletSprites : MonoBehaviour {
	// Any sprite type thing that moves with bullets

	public float Size = .15f;
	public float TOffset = -.01f;

	// Used by UpdateMesh
	private static int[] _quadInds = new int[] { 0, 2, 1, 1, 2, 3 };

	private Vector3[] vertices;
	private Vector2[] vuvs;
	private int[] indices;
	private int oldItemC;

	public bool UpdateMesh(BulletBatch batch) {
		var cam = Singleton<Scene>.Instance.CameraManager.MainCamera;
		// Returns false without touching the mesh when the main camera is disabled.
		if (!cam.enabled) { return false; }

		var items = batch.Items;

		if (vertices == null || vertices.Length < items.Count * 4) {
			int dim = Mathf.Max(10, items.Count + 10);
			vertices = new Vector3[dim * 4];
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
			for (int i = 0; i < _quadInds.Length; i++) {
				indices[nextIndexBase + i] = vertexBase + _quadInds[i];
			}
			oldItemC++;
		}
		// Clear indices
		while (oldItemC > items.Count) {
			int nextIndexBase = (oldItemC - 1) * _quadInds.Length;
			for (int i = 0; i < _quadInds.Length; i++) {
				indices[nextIndexBase + i] = 0;
			}
			oldItemC--;
		}

		var cup = cam.transform.up;
		var cright = cam.transform.right;

		for (int i = 0; i < items.Count; i++) {
			var item = items[i];
			int nextVertexBase = i * 4;
			float elapsed = Time.time - item.TimeAdded;

			var target = batch.GetTargetPosition(item.Target);
			var pos = batch.GetItemPosition(item, elapsed + TOffset, target);
			for (int j = 0; j < 2; j++) {
				for (int k = 0; k < 2; k++) {
					int actualI = nextVertexBase + k + j * 2;
					// Offsets along the camera's up and right axes keep each quad facing the view,
					// with corners at ±Size/2.
					vertices[actualI] = pos + cup * (j - .5f) * item.Size + cright * (k - .5f) * item.Size;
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
}
