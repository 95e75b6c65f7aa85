/*
 * Recomputes a mesh's normals as a blend of each triangle's flat normal and a smoothed normal
 * shared by all vertices at the same position, then writes the result back to the mesh.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class NormalProcessor : MonoBehaviour
{
    [ContextMenu("Process")]
    public void Process()
    {
        Mesh mesh = base.GetComponent<MeshFilter>().mesh;
        Vector3[] vertices = mesh.vertices;
        Vector3[] normals = mesh.normals;
        int[] triangles = mesh.triangles;
        // The dictionary is keyed by exact vertex position, so split vertices at one point share a
        // single sum of the normals of every face touching that point.
        Dictionary<Vector3, Vector3> normalSums = new Dictionary<Vector3, Vector3>();
        for (int i = 0; i < triangles.Length; i += 3)
        {
            int i0 = triangles[i];
            int i1 = triangles[i + 1];
            int i2 = triangles[i + 2];
            Vector3 v0 = vertices[i0];
            Vector3 v1 = vertices[i1];
            Vector3 v2 = vertices[i2];
            Vector3 faceNormal = Vector3.Cross(v1 - v0, v2 - v0).normalized;
            for (int j = 0; j < 3; j++)
            {
                // An index used by several triangles ends up with the face normal of the last
                // triangle visited.
                normals[triangles[i + j]] = faceNormal;
                Vector3 position = vertices[triangles[i + j]];
                Vector3 sum = Vector3.zero;
                normalSums.TryGetValue(position, out sum);
                sum += faceNormal;
                normalSums[position] = sum;
            }
        }
        // The copy keeps the flat normals intact while normals is overwritten below, because an
        // index is visited once for each triangle that uses it.
        Vector3[] flat = (Vector3[])normals.Clone();
        for (int k = 0; k < triangles.Length; k += 3)
        {
            for (int l = 0; l < 3; l++)
            {
                int index = triangles[k + l];
                Vector3 position = vertices[index];
                Vector3 sum = Vector3.zero;
                normalSums.TryGetValue(position, out sum);
                // Example: a flat normal of (0,1,0) and a smoothed normal of (1,0,0) sum to
                // (1,1,0), which normalizes to about (0.707,0.707,0).
                normals[index] = (flat[index] + sum.normalized).normalized;
            }
        }
        mesh.normals = normals;
    }
}
