/*
 * Replaces each node's mesh with a copy that has triangles facing away from CriticalSource
 * removed, and keeps the originals so Unprocess can put them back. Each node is run through its
 * own Combiner, in the node's own space.
 */
using UnityEngine;


public class CombineInplace : MonoBehaviour
{
	#region Preferences

	public MeshFilter[] Nodes;
	public Mesh[] OriginalMeshes;
	public Transform CriticalSource;
	public float CriticalPreservation;

	#endregion
	#region Methods

	[ContextMenu("Process")]
	public void Process()
	{
		// A non-empty OriginalMeshes marks the processed state and blocks a second pass.
		if (OriginalMeshes.Length > 0)
		{
			Debug.LogError("Unprocess first!");
			return;
		}

		if (CriticalSource == null)
		{
			Debug.Log("No source set");
			return;
		}

		Vector3 critpos = CriticalSource.position;

		OriginalMeshes = new Mesh[Nodes.Length];
		for (int i = 0; i < Nodes.Length; i++)
		{
			OriginalMeshes[i] = Nodes[i].sharedMesh;

			MeshFilter filter = Nodes[i];
			MeshRenderer renderer = filter.GetComponent<MeshRenderer>();

			CombineChildren.Combiner combiner = new CombineChildren.Combiner();
			combiner.RequireMaterials(renderer.sharedMaterials);
			Vector3 critAxis = (filter.transform.position - critpos).normalized;
			// Vertices stay local because of the identity matrix, so the world-space axis is
			// turned into the node's local space first.
			combiner.Append(Matrix4x4.identity, filter.sharedMesh, renderer.sharedMaterials, filter.transform.InverseTransformDirection(critAxis), CriticalPreservation);

			Mesh combined = new Mesh();
			combiner.PushToMesh(combined);

			// If the parent has an ESlot, its TintColor is written into every vertex colour of the
			// new mesh.
			ESlot slot = filter.transform.parent.GetComponent<ESlot>();
			if (slot != null)
			{
				Color[] colv = new Color[combined.vertexCount];
				for (int v = 0; v < colv.Length; v++)
				{
					colv[v] = slot.TintColor;
				}
				combined.colors = colv;
			}

			filter.sharedMesh = combined;
		}
	}

	[ContextMenu("Unprocess")]
	public void Unprocess()
	{
		if (OriginalMeshes.Length == 0)
		{
			return;
		}

		for (int i = 0; i < Nodes.Length; i++)
		{
			Nodes[i].sharedMesh = OriginalMeshes[i];
		}

		OriginalMeshes = new Mesh[0];
	}

	#endregion
}
