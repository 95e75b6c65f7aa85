/*
 * Renders trails on a sphere of radius Radius as one dynamic mesh. In each Instance's fixed-length
 * arrays, index 0 is a lead point ahead, 1 is the current position, and 2 onward is history.
 * NotifyPoint updates an instance. LateUpdate drops instances idle for four seconds and rebuilds
 * the mesh as a two-vertex-wide strip per instance.
 */
using UnityEngine;
using System.Collections.Generic;

public class Tracks : MonoBehaviour
{
    public class Instance
    {
        public Vector3[] Points;
        public float[]	 Distances;

        public float Width;
        public Color Color;

        public float LastUpdateTime;
    }

    public Transform Globe;
    public float Radius = 10.0f;
    public float ErrorMargin = 0.5f;

    #region rendering

    Vector3[] vertices;
    Color[] vcolors;
    Vector2[] vuvs;
    int[] indices;

    /// <summary>
    /// Two triangles joining the previous vertex pair (0,1) to the current pair (2,3).
    /// </summary>
    static int[] _quadInds = new int[] { 0,2,1, 1,2,3 };

    #endregion

    List<Instance> items = new List<Instance>();

    public bool IsNear(Vector3 position)
    {
        return (position - transform.position).sqrMagnitude < (Radius + ErrorMargin) * (Radius + ErrorMargin);
    }

    public Instance AddItem(float width, Color color, int count = 15)
    {
        var item = new Instance()
        {
            Width = width,
            Color = color,

            Points = new Vector3[count],
            Distances = new float[count]
        };
        items.Add(item);
        return item;
    }

    public void NotifyPoint(Instance instance, Vector3 pos, Vector3 fwd)
    {
        // Positions are projected onto the sphere surface in this transform's local space.
        pos = pos.normalized * Radius;

        var count = instance.Points.Length;
        var diff = instance.Points[2] - pos;

        // History advances only after moving more than four widths from point 2; with width 0.1
        // that is 0.4 units. Until then, only points 0 and 1 move.
        if (diff.magnitude > instance.Width * 4)
        {
            for (var i=count - 1;i>1;i--)
            {
                instance.Points[i] = instance.Points[i - 1];
                instance.Distances[i] = instance.Distances[i - 1];
            }

            // Distances become the texture v coordinate. Once the oldest exceeds 8, all are
            // lowered by 8.
            if (instance.Distances[count - 1] > 8)
            {
                for (var i=0;i<count;i++)
                    instance.Distances[i] -= 8;
            }
        }

        instance.Points[1] = pos;
        instance.Points[0] = (pos + fwd).normalized * Radius;
        
        instance.Distances[1] = instance.Distances[2] + (instance.Points[1] - instance.Points[2]).magnitude;
        instance.Distances[0] = instance.Distances[1] + (instance.Points[0] - instance.Points[1]).magnitude;
        
        // With only three points there is no history slot, so point 2 is mirrored behind the
        // current position.
        if (instance.Points.Length == 3)
            instance.Points[2] = instance.Points[1] * 2 - instance.Points[0];

        instance.LastUpdateTime = Time.time;
    }

    public void NotifyEnd(Instance instance, Vector3 pos)
    {
        pos = instance.Points[0];
        // The lead point is placed five widths past point 1, in the direction from point 2 toward
        // the old lead, then projected back onto the sphere.
        pos = instance.Points[1] + (pos - instance.Points[2]).normalized * (instance.Width * 5);
        pos = pos.normalized * Radius;
        instance.Points[0] = pos;
    }

    public void LateUpdate()
    {
        for (var i=0;i<items.Count;i++)
        {
            // i-- after RemoveAt, so the item that moves into slot i is still checked.
            if (Time.time - items[i].LastUpdateTime > 4)
                items.RemoveAt(i--);
        }

        UpdateMesh();
    }

    public void UpdateMesh()
    {
        var vCount = 0;
        var iCount = 0;
        for (var i=0;i<items.Count;i++)
        {
            var item = items[i];
            vCount += item.Points.Length * 2;
            iCount += (item.Points.Length - 1) * _quadInds.Length;
        }

        // Buffers only grow. The buffer gets room for 10 more vertices and 10 more quads, and the
        // vertex arrays are four times the vertex count.
        if (vertices == null || vertices.Length < vCount || indices.Length < iCount)
        {
            vCount += 10;
            iCount += 10 * _quadInds.Length;
            
            vertices = new Vector3[vCount * 4];
            vcolors = new Color[vCount * 4];
            vuvs = new Vector2[vCount * 4];
            indices = new int[iCount];
        }

        var ii = 0;
        var vi = 0;
        for (var i=0;i<items.Count;i++)
        {
            var item = items[i];
            
            var count = 0;
            // A zero point marks the end of filled samples, so a young trail draws only what it
            // has.
            for (; count < item.Points.Length; count++)
                if (item.Points[count] == Vector3.zero)
                    break;
            
            for (var j=0;j<count;j++)
            {
                // Neighbours are clamped at the ends. The offset is perpendicular to both the
                // radial direction and the tangent p0-p2, giving a strip on the sphere 2*Width
                // wide.
                var p0	= item.Points[Mathf.Max(0, j - 1)];
                var p1	= item.Points[j];
                var p2	= item.Points[Mathf.Min(count - 1, j + 1)];
                var dir = (p1 - Vector3.zero);
                var nor = Vector3.Cross(dir, p0-p2);
                var normal = nor.normalized;
                var col = item.Color;
                var dist = item.Distances[j];

                // End vertices are transparent, so the strip fades at both ends.
                if (j == 0 || j == count - 1)
                    col = Color.clear;

                AddVertex(ref vi, p1 + normal * item.Width, col, new Vector2(0, dist));
                AddVertex(ref vi, p1 - normal * item.Width, col, new Vector2(1, dist));

                // Each point after the first closes a quad with the previous pair, vertices vi-4
                // to vi-1.
                if (j > 0)
                {
                    for (var k=0;k<_quadInds.Length;k++)
                        indices[ii++] = vi - 4 + _quadInds[k];
                }
            }
        }

        // Unused index slots are zeroed into degenerate triangles.
        for (;ii<indices.Length;ii++)
            indices[ii] = 0;

        var mf = GetComponent<MeshFilter>();
        if (mf.sharedMesh == null)
        {
            mf.sharedMesh = new Mesh() { name = "Bullets" };
            mf.sharedMesh.MarkDynamic();
        }
        var mesh = mf.sharedMesh;

        // The mesh is cleared and given fixed 100-unit bounds only when the buffer size changed;
        // otherwise the arrays are reassigned.
        if (mesh.vertexCount != vertices.Length)
        {
            mesh.Clear();
            mesh.vertices = vertices;
            mesh.colors = vcolors;
            mesh.uv = vuvs;
            mesh.triangles = indices;
            mesh.bounds = new Bounds(Vector3.zero, Vector3.one * 100);
        }
        else
        {
            mesh.vertices = vertices;
            mesh.colors = vcolors;
            mesh.uv = vuvs;
            mesh.triangles = indices;
        }
    }

    private void AddVertex(ref int vi, Vector3 pos, Color col, Vector2 uv)
    {
        vertices[vi] = pos;
        vcolors[vi] = col;
        vuvs[vi] = uv;

        vi++;
    }
}
