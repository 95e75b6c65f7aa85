/*
 * Maps an object's on-screen placement from one camera to another. The object's world position is
 * projected to a screen point by `from` and unprojected by `to`. The screen point's z, its depth
 * from `from`, serves as the depth for `to`. Scale is corrected by the ratio of screen lengths
 * that one world unit along each camera's right axis covers. Rotation is carried over by the
 * change between the two camera rotations.
 */
using UnityEngine;

public static class CameraExt
{
    /// <summary>
    /// Writes the result onto a separate target. Only the x component of each parent's lossy scale
    /// is read, to convert between the two parents' scales. Example: with parent scales 2 (source)
    /// and 1 (target), and 100 px against 50 px per unit, the target's local scale is the source's
    /// times 4.
    /// </summary>
    public static void Transform(this Camera from, Transform fitem, Camera to, Transform titem)
    {
        var p0 = from.WorldToScreenPoint(fitem.position);
        var p1 = from.WorldToScreenPoint(fitem.position + from.transform.right);
        var cpos = to.ScreenToWorldPoint(p0);
        var s0 = to.WorldToScreenPoint(cpos);
        var s1 = to.WorldToScreenPoint(cpos + to.transform.right);
        
        float fs = (p0-p1).XY().magnitude;
        float cs = (s0-s1).XY().magnitude;
        
        Transform fp = fitem.transform.parent;
        Transform tp = titem.transform.parent;
        
        float p = fp != null ? fp.lossyScale.x : 1;
        float c = tp != null ? tp.lossyScale.x : 1;
        
        titem.position = cpos;
        titem.localScale = fitem.localScale * (p/c) * (fs/cs);
        titem.rotation = to.transform.rotation * Quaternion.Inverse (from.transform.rotation) * fitem.rotation;
    }
    
    /// <summary>
    /// Changes `item` in place and applies no parent-scale correction. Position must be written
    /// before s0/s1, because they are measured from the new position.
    /// </summary>
    public static void Transform(this Camera from, Transform item, Camera to)
    {
        var p0 = from.WorldToScreenPoint(item.position);
        var p1 = from.WorldToScreenPoint(item.position + from.transform.right);
        item.position = to.ScreenToWorldPoint(p0);
        var s0 = to.WorldToScreenPoint(item.position);
        var s1 = to.WorldToScreenPoint(item.position + to.transform.right);
        
        float fs = (p0-p1).magnitude;
        float cs = (s0-s1).magnitude;
        
        item.localScale *= fs/cs;
        item.rotation = to.transform.rotation * Quaternion.Inverse(from.transform.rotation) * item.rotation;
    }
}
