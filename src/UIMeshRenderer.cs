/*
 * Draws the MeshFilter's shared mesh as UI geometry, tinted with the Graphic color and textured by
 * Texture.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIMeshRenderer : Graphic {

	public override Texture mainTexture {
		get {
			return Texture;
		}
	}

	/// <summary>
	/// Static scratch buffers shared by all instances and cleared after every rebuild.
	/// </summary>
	private static List<UIVertex> _vertices = new List<UIVertex>();
	private static List<int> _indices = new List<int>();
	private MeshFilter filter;
	public Texture Texture;

	protected override void OnPopulateMesh(VertexHelper vh) {
		vh.Clear();

		if (filter == null)
			filter = GetComponent<MeshFilter>();

		Mesh mesh = filter.sharedMesh;
		if (mesh == null)
			return;

		Vector3[] vertices = mesh.vertices;
		// uv is read at each vertex index, so the mesh needs one UV per vertex.
		Vector2[] uv = mesh.uv;
		int[] indices = mesh.triangles; 
		for (int i = 0; i < vertices.Length; i++) {
			_vertices.Add(new UIVertex() {
				position = vertices[i],
				color = (Color32) color,
				uv0 = uv[i]
			});
		}

		for (int i = 0; i < indices.Length; i++) {
			_indices.Add(indices[i]);
		}

		vh.AddUIVertexStream(_vertices, _indices);
		_vertices.Clear();
		_indices.Clear();
	}

}
