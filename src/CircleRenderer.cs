/*
 * Builds a flat ring or disc mesh into the attached MeshFilter, both in edit mode and from the
 * context menu. UpdateMesh steps through SegmentCount angles and adds an inner and an outer vertex
 * at each one, with the radial normal and a UV chosen by TexcoordMode. Each pair is then joined to
 * the next pair with two triangles, and the last segment wraps back to the first. The mesh is
 * reused if one exists, and is cleared before new data is written.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class CircleRenderer : MonoBehaviour
{
    #region Types

    public enum TexcoordModes
    {
        RadialIn,
        RadialOut,
        Planar,
    }

    #endregion

    #region Inspector

    public float OuterRadius = 1;
    public float InnerRadius;
    public int SegmentCount = 12;

    public bool InvertInner;
    public TexcoordModes TexcoordMode;

    public bool UseShader;

    #endregion

    #region Main

    [ContextMenu("Update Mesh")]
    public void UpdateMesh()
    {
        List<Vector3> positions = new List<Vector3>();
        List<Vector3> normals = new List<Vector3>();
        List<Vector2> uvs = new List<Vector2>();
        List<int> triangleIndices = new List<int>();

        var outer = OuterRadius;
        if (transform is RectTransform)
        {
            var rt = (RectTransform)transform;
            // Under a RectTransform, half the rect's width is added, so OuterRadius acts as extra
            // space beyond the rect's edge.
            outer += rt.rect.width / 2;
        }
        // With InvertInner, InnerRadius is a band thickness measured in from the outer edge: outer
        // 1 with InnerRadius 0.25 gives inner 0.75. The result is clamped to 0..outer.
        var inner = Mathf.Clamp(!InvertInner ? InnerRadius : outer - InnerRadius, 0, outer);

        for (int j = 0; j < SegmentCount; j++)
        {
            for (int i = 0; i < 2; i++)
            {
                float theta = j * Mathf.PI * 2 / (SegmentCount);
                var norm = new Vector3(Mathf.Sin(theta), Mathf.Cos(theta), 0);
                // With UseShader every position is zero and only the normal carries the angle.
                var vert = norm * (!UseShader ? (i == 0 ? inner : outer) : 0);

                normals.Add(norm);

                switch (TexcoordMode)
                {
                    case TexcoordModes.RadialIn:
                        uvs.Add(new Vector2(j / (float)SegmentCount, i));
                        break;
                    case TexcoordModes.RadialOut:
                        uvs.Add(new Vector2(j / (float)SegmentCount, 1 - i));
                        break;
                    case TexcoordModes.Planar:
                        uvs.Add(new Vector2(0.5f + 0.5f * vert.x / outer, 0.5f + 0.5f * vert.y / outer));
                        break;
                }

                positions.Add(vert);
            }

            // Vertex 2j is inner and 2j+1 is outer. The modulo wraps the last quad onto vertices 0
            // and 1; with 12 segments, segment 11 uses 22, 23, 0 and 23, 1, 0.
            for (int i = 0; i < 6; i++)
                triangleIndices.Add((j * 2 + _quadInds[i]) % (SegmentCount * 2));
        }

        var meshFilter = GetComponent<MeshFilter>();
        if (meshFilter.sharedMesh == null)
            meshFilter.sharedMesh = new Mesh {name = "Circle"};
        var mesh = meshFilter.sharedMesh;
        mesh.Clear();
        mesh.vertices =  positions.ToArray();
        mesh.normals = normals.ToArray();
        mesh.uv = uvs.ToArray();
        mesh.triangles = triangleIndices.ToArray();
    }

    private static readonly int[] _quadInds = new[]{0, 1, 2, 1, 3, 2};

    #endregion
}
