using UnityEngine;
using System.Collections.Generic;

public class BakeVColor : MonoBehaviour
{
    public class Bake
    {
        public Color Color;
        public Mesh Source;
        public Mesh Mesh;
    }

    public MeshRenderer[] MeshRenderers;

    /// <summary>
    /// Editor tool that replaces each non-white material colour with a vertex-coloured mesh copy,
    /// shared by every renderer of the same mesh and colour.
    /// </summary>
    [ContextMenu("Bake VColor")]
    public void BakeColor()
    {
        List<Bake> bakedMeshes = new List<Bake>();
        for (int i = 0; i < MeshRenderers.Length; i++)
        {
            var renderer = MeshRenderers[i];
            var col = renderer.sharedMaterial.color;
            if (col == Color.white) continue; // ignore white, since that works with RGB already

            var filter = renderer.GetComponent<MeshFilter>();
            var mesh = filter.sharedMesh;

            Mesh targetMesh = null;
            for (int j = 0; j < bakedMeshes.Count; j++)
            {
                // Reuses are keyed by source mesh and colour.
                if (bakedMeshes[j].Color == col && bakedMeshes[j].Source == mesh)
                {
                    targetMesh = bakedMeshes[j].Mesh;
                }
            }
            if (targetMesh == null)
            {
                targetMesh = new Mesh() { name = mesh.name + " " + col };

                // Copy vertices from old to avoid normal mismatch.
                targetMesh.vertices = mesh.vertices;
                targetMesh.normals = mesh.normals;
                targetMesh.uv = mesh.uv;
                Color[] colArray = new Color[targetMesh.vertices.Length];
                for (int vi = 0; vi < colArray.Length; vi++)
                {
                    colArray[vi] = col;
                }
                targetMesh.colors = colArray;

                // Copy tris from original mesh.
                targetMesh.subMeshCount = mesh.subMeshCount;
                for (int vi = 0; vi < mesh.subMeshCount; vi++)
                {
                    targetMesh.SetTriangles(mesh.GetTriangles(vi), vi);
                }

                bakedMeshes.Add(new Bake() { Color = col, Source = mesh, Mesh = targetMesh });
            }
            // This changes the shared mesh asset reference on the filter, not a per-instance copy.
            filter.sharedMesh = targetMesh;
        }
    }
}
