/*
 * Merges the meshes of enabled child renderers into this object's own mesh and hides the children;
 * Restore shows the children again and empties the merged mesh. Combiner gathers vertices,
 * normals, UVs and one index batch per distinct material over repeated Append calls, then writes
 * them out with PushToMesh and PushToRenderer. Append can also drop triangles that face away from
 * a given axis and then discard the vertices that are left unused.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


[AddComponentMenu("Mesh/Combine Children")]
[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class CombineChildren : MonoBehaviour
{
	/// <summary>
	/// Holds state across calls, so one instance should take every Append for a single result
	/// before it is pushed.
	/// </summary>
	public class Combiner
	{
		public class Batch
		{
			public Material Material;
			public readonly List<int> Indices = new List<int>();

			public Batch(Material material)
			{
				Material = material;
			}
		}

		private readonly List<Vector3> vertices = new List<Vector3>();
		private readonly List<Vector3> normals = new List<Vector3>();
		private readonly List<Vector2> texCoords = new List<Vector2>();
		private readonly List<Batch> batches = new List<Batch>();

		/// <summary>
		/// Creates batches in the given material order ahead of Append, so submesh order follows
		/// this array. A material that is already present maps to its existing batch.
		/// </summary>
		public void RequireMaterials(Material[] materials)
		{
			for (int i = 0; i < materials.Length; i++)
			{
				Material material = materials[i];

				Batch batch = batches.FirstOrDefault(b => b.Material == material);
				if (batch == null)
				{
					batches.Add(batch = new Batch(material));
				}
			}
		}

		/// <summary>
		/// space maps tmesh into the combined space. With the default critPreservation of 2, no
		/// triangle is culled, because culling only runs below 1.
		/// </summary>
		public void Append(Matrix4x4 space, Mesh tmesh, Material[] tmaterials, Vector3 critAxis, float critPreservation = 2)
		{
			int vertexOffset = vertices.Count;
			Matrix4x4 ttransform = space;

			vertices.AddRange(tmesh.vertices.Select(v => ttransform.MultiplyPoint3x4(v)).ToArray());
			if (tmesh.normals != null && tmesh.normals.Length > 0)
			{
				normals.AddRange(tmesh.normals.Select(v => ttransform.MultiplyVector(v).normalized).ToArray());
			}
			else
			{
				// Meshes without normals get an up vector per vertex, so the normal list stays as
				// long as the vertex list.
				normals.AddRange(tmesh.vertices.Select(v => Vector3.up).ToArray());
			}
			// Meshes without UVs get zero ones so the UV list keeps its length.
			texCoords.AddRange(tmesh.uv.Length > 0 ? tmesh.uv : new Vector2[tmesh.vertexCount]);

			Vector3 wx = ttransform.MultiplyVector(Vector3.right);
			Vector3 wy = ttransform.MultiplyVector(Vector3.up);
			Vector3 wz = ttransform.MultiplyVector(Vector3.forward);
			// A negative triple product of the mapped axes means the transform mirrors. Winding is
			// then reversed below and the facing test's sign is flipped.
			bool flippedTransform = Vector3.Dot(Vector3.Cross(wx, wy), wz) < 0f;

			for (int group = 0; group < tmesh.subMeshCount; group++)
			{
				// Needs at least subMeshCount materials. Submeshes that share a material fall into
				// one batch.
				Material material = tmaterials[group];

				Batch batch = batches.FirstOrDefault(b => b.Material == material);
				if (batch == null)
				{
					batches.Add(batch = new Batch(material));
				}

				int[] indices = tmesh.GetIndices(group);
				for (int i = 0; i < indices.Length; i += 3)
				{
					int a = indices[i + 0] + vertexOffset;
					int b = indices[i + 1] + vertexOffset;
					int c = indices[i + 2] + vertexOffset;

					// Drops a triangle whose normal, dotted with critAxis, falls below
					// critPreservation. With 0.5, a face tilted more than 60 degrees from the axis
					// is skipped.
					if (critPreservation < 1f)
					{
						var va = vertices[a];
						var vb = vertices[b];
						var vc = vertices[c];
						var normal = Vector3.Cross(vc - vb, vc - va).normalized;
						var dot = Vector3.Dot(critAxis, normal);
						if (dot * (flippedTransform ? -1 : 1) < critPreservation)
						{
							continue;
						}
					}

					// Emits a,b,c normally and b,a,c when mirrored, which restores the front face.
					if (!flippedTransform)
					{
						batch.Indices.Add(a);
					}

					batch.Indices.Add(b);

					if (flippedTransform)
					{
						batch.Indices.Add(a);
					}

					batch.Indices.Add(c);
				}
			}

			// Removes vertices from this call that no batch references, shifting larger indices
			// down by one. v is stepped back so the vertex that moves into this slot is checked
			// too.
			for (int v = vertexOffset; v < vertices.Count; v++)
			{
				bool used = false;
				for (int group = 0; group < batches.Count; group++)
				{
					Batch batch = batches[group];
					if (batch.Indices.Contains(v))
					{
						used = true;
					}
				}
				if (!used)
				{
					vertices.RemoveAt(v);
					normals.RemoveAt(v);
					texCoords.RemoveAt(v);
					
					for (int group = 0; group < batches.Count; group++)
					{
						Batch batch = batches[group];
						for (int i = 0; i < batch.Indices.Count; i++)
						{
							if (batch.Indices[i] > v)
							{
								batch.Indices[i]--;
							}
						}
					}

					v--;
				}
			}
		}

		public void PushToMesh(Mesh mesh)
		{
			// Clearing first keeps old triangles from referring past the end of the new, possibly
			// shorter, vertex array.
			mesh.Clear();
			mesh.vertices = vertices.ToArray();
			mesh.normals = normals.ToArray();
			mesh.uv = texCoords.ToArray();
			// Submesh i is batch i. PushToRenderer writes materials in the same order, so the two
			// must come from the same Combiner.
			mesh.subMeshCount = batches.Count;
			for (int i = 0; i < batches.Count; i++)
			{
				mesh.SetTriangles(batches[i].Indices.ToArray(), i);
			}
		}

		public void PushToRenderer(MeshRenderer meshRenderer)
		{
			meshRenderer.sharedMaterials = batches.Select(b => b.Material).ToArray();
		}
	}

	#region Preferences

	public Transform CriticalSource;
	public float CriticalPreservation;
	public Vector3 CriticalAxis = Vector3.zero;

	#endregion
	#region Methods

	[ContextMenu("Combine Meshes")]
	public void Combine()
	{
		// Skips its own filter and any child whose renderer is already disabled.
		MeshFilter myFilter = GetComponent<MeshFilter>();
		MeshRenderer myRenderer = GetComponent<MeshRenderer>();
		Vector3 critpos = CriticalSource == null ? Vector3.zero : CriticalSource.position;

		Combiner combiner = new Combiner();

		MeshFilter[] filters = GetComponentsInChildren<MeshFilter>();
		foreach (MeshFilter filter in filters)
		{
			if (filter == myFilter)
			{
				continue;
			}

			MeshRenderer renderer = filter.GetComponent<MeshRenderer>();
			if (!renderer.enabled)
			{
				continue;
			}

			// The axis points from the critical source toward the child. With no source, 1 is
			// passed, which turns culling off.
			Vector3 critAxis = (filter.transform.position - critpos).normalized;
			// Maps child-local vertices into this object's local space through world space.
			combiner.Append(transform.worldToLocalMatrix * filter.transform.localToWorldMatrix, filter.sharedMesh, renderer.sharedMaterials, critAxis, CriticalSource == null ? 1f : CriticalPreservation);

			renderer.enabled = false;
		}

		if (myFilter.sharedMesh == null)
		{
			myFilter.sharedMesh = new Mesh();
		}

		combiner.PushToMesh(myFilter.sharedMesh);
		combiner.PushToRenderer(myRenderer);

		myRenderer.enabled = true;
	}

	/// <summary>
	/// Re-enables every child renderer, clears the merged mesh, and leaves this renderer disabled
	/// with no materials.
	/// </summary>
	[ContextMenu("Uncombine Meshes")]
	public void Restore()
	{
		MeshFilter myFilter = GetComponent<MeshFilter>();

		MeshFilter[] filters = GetComponentsInChildren<MeshFilter>();
		foreach (MeshFilter filter in filters)
		{
			if (filter == myFilter)
			{
				continue;
			}

			MeshRenderer renderer = filter.GetComponent<MeshRenderer>();
			renderer.enabled = true;
		}

		if (myFilter.sharedMesh != null)
		{
			myFilter.sharedMesh.Clear();
		}

		MeshRenderer myRenderer = GetComponent<MeshRenderer>();
		if (myRenderer != null)
		{
			myRenderer.materials = new Material[0];
			myRenderer.enabled = false;
		}
	}

	#endregion
}
