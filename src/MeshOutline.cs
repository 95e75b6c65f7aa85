/*
 * Finds the boundary loops of a mesh seen along an axis. Triangles are flattened onto the plane
 * normal to that axis, and those not facing along it are dropped. Edges shared by two kept
 * triangles cancel out. The remaining edges are chained into point loops, which the gizmo code
 * draws.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MeshOutline : MonoBehaviour
{
    public EdgeLoop[] EdgeLoops;
    public Mesh Mesh;
    public Vector3 Axis = Vector3.up;
    
    private static Color[] colors = new [] { Color.red, Color.blue, Color.yellow, Color.cyan, Color.magenta };
    /// <summary>
    /// A directed edge; Match needs both endpoints equal in the same order, using Unity's Vector3
    /// == with its small tolerance.
    /// </summary>
    private struct Edge
    {
        public Vector3 V0;
        public Vector3 V1;
        
        public bool Match(Vector3 e0, Vector3 e1)
        {
            return V0 == e0 && V1 == e1;
        }
    }
    
    [Serializable]
    public class EdgeLoop
    {
        public Vector3[] Points;
    }
    
    [ContextMenu("Generate")]
    public void Generate()
    {
        Generate(this.Mesh, this.Axis);
    }
    
    public void Generate(Mesh mesh, Vector3 fwd)
    {
        Debug.Log("Generating " + this);

        var vertices = mesh.vertices;
        var indices = mesh.triangles;
        
        var edges = new List<Edge>();
        var poss = new Vector3[3];
        for (int index = 0; index < indices.Length; index += 3)
        {
            poss[0] = vertices[indices[index + 0]];
            poss[1] = vertices[indices[index + 1]];
            poss[2] = vertices[indices[index + 2]];

            for (int i = 0; i < 3; i++)
            {
                // Removes each vertex's component along fwd. Example: fwd=(0,2,0) and (1,3,0) give
                // (1,0,0).
                poss[i] -= fwd * Vector3.Dot(fwd, poss[i]) / fwd.sqrMagnitude;
            }
            
            var tnor = Vector3.Cross(poss[0] - poss[1], poss[2] - poss[1]);
            // Triangles whose flattened normal points against fwd, or nearly sideways (dot of
            // 0.001 or less), are skipped, so back faces never add edges.
            if (Vector3.Dot(tnor, fwd) <= 0.001f) continue;

            for (int i = 0; i < 3; i++)
            {
                var e0 = poss[i + 0];
                var e1 = poss[(i + 1) % 3];

                // If the reverse edge is already present, the two triangles share it and it is
                // removed; otherwise it is added. Only boundary edges survive.
                int ej = edges.Count - 1;
                for (; ej >= 0; ej--)
                {
                    var curEdge = edges[ej];
                    if (curEdge.Match(e1, e0))
                    {
                        break;
                    }
                }
                
                if (ej >= 0)
                {
                    edges.RemoveAt(ej);
                }
                else
                {
                    edges.Add(new Edge() {V0 = e0, V1 = e1});
                }
            }
        }

        var lists = new List<List<Vector3>>();
        // Each loop starts from the last remaining edge's V1 and follows edges whose V0 equals the
        // last point. A closed loop ends on the start edge's V0, so each vertex appears once and
        // the closing edge is implied. An open chain stops where no edge continues it.
        while (edges.Count > 0)
        {
            var pts = new List<Vector3>();
            pts.Add(edges[edges.Count - 1].V1);
            edges.RemoveAt(edges.Count - 1);
            while (true)
            {
                int ej = edges.Count - 1;
                for (; ej >= 0; ej--)
                {
                    var curEdge = edges[ej];
                    if (curEdge.V0 == pts[pts.Count - 1])
                    {
                        break;
                    }
                }

                if (ej < 0) break;
                
                pts.Add(edges[ej].V1);
                edges.RemoveAt(ej);
            }
                
            lists.Add(pts);
        }

        this.EdgeLoops = new EdgeLoop[lists.Count];
        for (int i = 0; i < EdgeLoops.Length; i++)
        {
            EdgeLoops[i] = new EdgeLoop();
            EdgeLoops[i].Points = lists[i].ToArray();
        }
    }
    
    /// <summary>
    /// Draws each loop, closing it with the modulo index, in colors cycling through the five
    /// entries, then restores Gizmos state.
    /// </summary>
    public void OnDrawGizmosSelected()
    {
        if (EdgeLoops == null || EdgeLoops.Length == 0) return;

        var sc = Gizmos.color;
        var mat = Gizmos.matrix;
        
        Gizmos.matrix = transform.localToWorldMatrix;
        for (int i = 0; i < EdgeLoops.Length; i++)
        {
            Gizmos.color = colors[i % colors.Length];

            var edgeLoop = EdgeLoops[i];
            for (int j = 0; j < edgeLoop.Points.Length; j++)
            {
                var e0 = edgeLoop.Points[j];
                var e1 = edgeLoop.Points[(j + 1) % edgeLoop.Points.Length];
                
                Gizmos.DrawLine(e0, e1);
            }
        }
        
        Gizmos.matrix = mat;
        Gizmos.color = sc;
    }
}
