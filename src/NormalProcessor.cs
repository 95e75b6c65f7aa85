using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Smooths normals for vertices at the same position across split seams, while keeping some of each
/// face's flat normal.
/// </summary>
public class NormalProcessor : MonoBehaviour
{
    [ContextMenu("Process")]
    public void Process()
    {
        // Reading .mesh gives this renderer its own mesh copy, so the shared asset is not changed.
        Mesh mesh = base.GetComponent<MeshFilter>().mesh;
        Vector3[] vertices = mesh.vertices;
        Vector3[] array = mesh.normals;
        int[] triangles = mesh.triangles;
        // Keyed by exact position, so only vertices with equal coordinates share a sum.
        Dictionary<Vector3, Vector3> dictionary = new Dictionary<Vector3, Vector3>();
        for (int i = 0; i < triangles.Length; i += 3)
        {
            int num = triangles[i];
            int num2 = triangles[i + 1];
            int num3 = triangles[i + 2];
            Vector3 vector = vertices[num];
            Vector3 vector2 = vertices[num2];
            Vector3 vector3 = vertices[num3];
            Vector3 vector4 = Vector3.Cross(vector2 - vector, vector3 - vector).normalized;
            for (int j = 0; j < 3; j++)
            {
                array[triangles[i + j]] = vector4;
                Vector3 vector5 = vertices[triangles[i + j]];
                Vector3 b = Vector3.zero;
                dictionary.TryGetValue(vector5, out b);
                b += vector4;
                dictionary[vector5] = b;
            }
        }
        Vector3[] flat = (Vector3[])array.Clone();
        for (int k = 0; k < triangles.Length; k += 3)
        {
            for (int l = 0; l < 3; l++)
            {
                int num4 = triangles[k + l];
                Vector3 vector6 = vertices[num4];
                Vector3 vector7 = Vector3.zero;
                dictionary.TryGetValue(vector6, out vector7);
                // Blend: the last written face normal plus the averaged position sum, normalized,
                // lands halfway between flat and smooth.
                array[num4] = (flat[num4] + vector7.normalized).normalized;
            }
        }
        mesh.normals = array;
    }
}
