/*
 * Builds a set of rays that grow inward from the corners of a MeshOutline loop, each carrying a
 * distance-from-outline value along its length. Neighbouring rays that cross are merged, one
 * crossing at a time, into a new ray. GetDistanceRing then reads back the points at a chosen
 * distance, and the gizmo code draws the rays and that ring.
 */
using System;
using UnityEngine;

public class MeshDistanceLines : MonoBehaviour
{
    public MeshOutline MeshOutline;
    public Line[] Lines;
    public float Distance = 1;
    
    [Serializable]
    public struct Line
    {
        public Vector3 Start;
        public Vector3 End;
        public float DistanceStart;
        public float DistanceEnd;
    }
    
    [ContextMenu("Generate")]
    public void Generate()
    {
        Debug.Log("Generating " + this);
        var lines = new System.Collections.Generic.List<Line>();

        var outline = MeshOutline.EdgeLoops[0];
        for (int i = 0; i < outline.Points.Length; i++)
        {
            var p0 = outline.Points[i];
            var p1 = outline.Points[(i + 1) % outline.Points.Length];
            var p2 = outline.Points[(i + 2) % outline.Points.Length];

            //Center angle
            Vector3 c0 = Vector3.Cross(p0 - p1, MeshOutline.Axis).normalized;
            Vector3 c1 = Vector3.Cross(p1 - p2, MeshOutline.Axis).normalized;
            Vector3 cp = (c0 + c1).normalized;

            // angleMag is the cosine between the two edge perpendiculars, and only the y component
            // of their cross product decides the turn direction.
            float angleMag = Vector3.Dot(c0, c1), angle = Vector3.Cross(c0, c1).y;
            
            // sqrt(0.5+0.5*cos) is the cosine of half the angle between the perpendiculars, so
            // DistanceEnd is the distance gained from each adjacent edge over the 10-unit ray.
            // Example: a 90 degree corner gives sqrt(0.5)*10 ≈ 7.07. For the other turn direction
            // it is 10.
            lines.Add(new Line() {
                Start = p1,
                End = p1 + cp * 10,
                DistanceStart = 0,
                DistanceEnd = 10 * (angle > 0 ? Mathf.Sqrt(0.5f + 0.5f * angleMag) : 1)
            });
        }

        // li holds the indices into `lines` of rays still active, in ring order; each neighbouring
        // pair in li is tested for a crossing.
        var li = new System.Collections.Generic.List<int>();
        for (int i = 0; i < lines.Count; i++)
        {
            li.Add(i);
        }
        
        // Each outer pass applies at most one merge, and each merge shrinks li by one. With a
        // single entry left, a ray is paired with itself, the determinant is zero, and nothing
        // more happens. The run therefore ends when no pair crosses or after 200 passes.
        for (int passes = 0; passes < 200; passes++)
        {
            bool stable = true;
            int earliestSplit = -1;
            float earliestDist = Single.MaxValue;
            
            // Pass 0 scans every pair and keeps the crossing with the smallest mean distance. Pass
            // 1 applies only that one, so merges happen in order of distance.
            for (int pass = 0; pass < 2; pass++)
            {
                for (int i = 0; i < li.Count; i++)
                {
                    int li0 = li[i];
                    int li1 = li[(i + 1) % li.Count];
                    
                    Line l0 = lines[li0];
                    Line l1 = lines[li1];
            
                    Vector3 l0d = l0.End - l0.Start;
                    Vector3 l1d = l1.End - l1.Start;
                    
                    IntersectLines(l0.Start.XZ(), l0d.XZ(), l1.Start.XZ(), l1d.XZ(), out float l0lerp, out float l1lerp);
                    // Both parameters must lie strictly between 0 and 0.99 of the ray length. The
                    // -1 returned for parallel rays always fails this test.
                    if (l0lerp > Single.Epsilon && l0lerp < 0.99f && l1lerp > Single.Epsilon && l1lerp < 0.99f)
                    {
                        float l0dist = Mathf.Lerp(l0.DistanceStart, l0.DistanceEnd, l0lerp);
                        float l1dist = Mathf.Lerp(l1.DistanceStart, l1.DistanceEnd, l1lerp);
                        float dist = (l0dist + l1dist) / 2;
                        
                        if (pass == 0)
                        {
                            if (dist < earliestDist)
                            {
                                earliestDist = dist;
                                earliestSplit = i;
                            }
                        }
                        else if (earliestSplit == i)
                        {
                            float l0length = l0d.magnitude;
                            float l1length = l1d.magnitude;
                            float l0segDistRate = (l0.DistanceEnd - l0.DistanceStart) / l0length;
                            float l1segDistRate = (l1.DistanceEnd - l1.DistanceStart) / l1length;
                            
                            // Both rays are clipped to end at the crossing and kept in `lines`, so
                            // the output still holds them.
                            l0.End = Vector3.Lerp(l0.Start, l0.End, l0lerp);
                            l1.End = Vector3.Lerp(l1.Start, l1.End, l1lerp);
                            l0.DistanceEnd = l0dist;
                            l1.DistanceEnd = l1dist;
                            lines[li0] = l0;
                            lines[li1] = l1;
                            
                            // The new ray's direction mixes the two directions, each weighted by
                            // the other ray's distance gained per unit length.
                            Vector3 cp = (l0d * l1segDistRate + l1d * l0segDistRate).normalized;
                            
                            // la is the arcsine of l0's distance rate, and lnd is one minus the
                            // cosine between the new direction and l0. The new ray's distance gain
                            // over its 10 units is sin(la - lnd)*10.
                            float la = Mathf.Asin(l0segDistRate);
                            float lnd = 1 - Vector3.Dot(cp, l0d.normalized);

                            lines.Insert(li0 + 1, new Line()
                            {
                                Start = l0.End,
                                End = l0.End + cp * 10,
                                DistanceStart = dist,
                                DistanceEnd = dist + Mathf.Sin(la - lnd) * 10,
                            });
                            
                            // Inserting into `lines` shifts every later index, so the stored
                            // indices above li0 are bumped.
                            for (int k = 0; k < li.Count; k++)
                            {
                                if (li[k] > li0) li[k]++;
                            }
                            
                            // The pair's second entry is removed from li. When i is the last
                            // position, that entry is li[0], and removing it moves everything
                            // down, so i is decremented first. The surviving slot then gets the
                            // new ray's index.
                            if (i + 1 == li.Count) 
                            {
                                li.RemoveAt(0);
                                i--;
                            }
                            else 
                            {
                                li.RemoveAt(i + 1);
                            }
                            li.RemoveAt(i);
                            li.Insert(i, li0+1);
                            
                            stable = false;
                            i--;
                            break;
                        }
                    }
                }
                if (!stable) break;
            }

            if (stable) break;
        }
        
        Lines = lines.ToArray();
    }
    
    /// <summary>
    /// Draws in local space; each ray is drawn in 10 segments, tinted blue to yellow by distance/5,
    /// so distances of 5 or more show fully yellow.
    /// </summary>
    public void OnDrawGizmosSelected()
    {
        if (Lines == null || Lines.Length == 0) return;
        
        var sc = Gizmos.color;
        var mat = Gizmos.matrix;
        Gizmos.matrix = transform.localToWorldMatrix;
        for (int i = 0; i < Lines.Length; i++)
        {
            var e = Lines[i];
            for (int l = 0; l < 10; l++)
            {
                Gizmos.color = Color.Lerp(Color.blue, Color.yellow, Mathf.Lerp(e.DistanceStart, e.DistanceEnd, l / 10f) / 5);

                Gizmos.DrawLine(Vector3.Lerp(e.Start, e.End, l / 10f),
                    Vector3.Lerp(e.Start, e.End, (l + 1) / 10f));
            }
        }

        Gizmos.color = Color.green;
        var pts = GetDistanceRing(this.Distance);
        for (int i = 0; i < pts.Length; i++)
        {
            Gizmos.DrawLine(pts[i], pts[(i + 1) % pts.Length]);
        }
        
        // Gizmos matrix and color are restored so other gizmo drawing is unaffected.
        Gizmos.matrix = mat;
        Gizmos.color = sc;
    }
    
    /// <summary>
    /// Returns, in Lines order, the point on each ray whose half-open range [DistanceStart,
    /// DistanceEnd) holds `distance`. Rays with DistanceEnd &lt;= DistanceStart never contribute.
    /// Example: a ray from (0,0,0) to (0,0,10) spanning 0..7.07 gives (0,0,1.414) for distance 1.
    /// </summary>
    public Vector3[] GetDistanceRing(float distance)
    {
        var p = new System.Collections.Generic.List<Vector3>();
        
        for (int i = 0; i < this.Lines.Length; i++)
        {
            var l = Lines[i];
            
            if (distance >= l.DistanceStart && distance < l.DistanceEnd)
            {
                float lerp = Mathf.InverseLerp(l.DistanceStart, l.DistanceEnd, distance);
                p.Add(Vector3.Lerp(l.Start, l.End, lerp));
            }
        }
        return p.ToArray();
    }
    
    /// <summary>
    /// Solves l0p + a*l0d = l1p + b*l1d using 2D cross products, so a and b are fractions of each
    /// direction vector. Example: l0p=(0,0), l0d=(2,0), l1p=(1,-1), l1d=(0,2) gives det=4 and
    /// a=b=0.5, which meets at (1,0).
    /// </summary>
    public static void IntersectLines(Vector2 l0p, Vector2 l0d, Vector2 l1p, Vector2 l1d, out float l0lerp, out float l1lerp)
    {
        var dc = l0p - l1p;
        float determinant = l0d.x * l1d.y - l0d.y * l1d.x;
        if (Mathf.Approximately(determinant, 0)) {
            l0lerp = -1;
            l1lerp = -1;
            return;
        }

        l0lerp = (dc.y * l1d.x - dc.x * l1d.y) / determinant;
        l1lerp = (dc.y * l0d.x - dc.x * l0d.y) / determinant;
    }
}
