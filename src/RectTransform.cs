/*
 * RectTransformInfo snapshots a RectTransform's anchors, offsets and anchored position at
 * construction. Later it can measure or restore them, fully or partly, on that rect or on another
 * one. RectTransformExt adds small helpers for shifting, anchor rectangles and typed enumeration
 * of children.
 */
using System.Collections.Generic;
using UnityEngine;

public class RectTransformInfo
{
    public RectTransform Transform;
    public CanvasGroup Group;
    public Vector2 OffsetMin;
    public Vector2 OffsetMax;
    public Vector2 AnchorMin;
    public Vector2 AnchorMax;
    public Vector2 AnchoredPosition;
    
    public RectTransformInfo(RectTransform rt)
    {
        this.Transform = rt;
        // The CanvasGroup is looked up once here; one added later is not seen by Alpha.
        this.Group = rt.GetComponent<CanvasGroup>();
        
        OffsetMin = rt.offsetMin;
        OffsetMax = rt.offsetMax;
        AnchorMin = rt.anchorMin;
        AnchorMax = rt.anchorMax;
        AnchoredPosition = rt.anchoredPosition;
    }
    
    /// <summary>
    /// Measured against the snapshot. Example: with a snapshot of (10,0), setting (5,0) puts
    /// anchoredPosition at (15,0).
    /// </summary>
    public Vector2 Offset
    {
        get { return Transform.anchoredPosition - this.AnchoredPosition; }
        set { Transform.anchoredPosition = value + this.AnchoredPosition; }
    }
    
    public float Depth
    {
        get { return Transform.localPosition.z; }
        set {  Transform.localPosition = Transform.localPosition.XY().Z(value); }
    }
    
    public float Alpha
    {
        // Reads 0 when no CanvasGroup was found, and writes are then ignored.
        get { return Group != null ? Group.alpha : 0; }
        set { if (Group != null) Group.alpha = value; }
    }
    
    public Quaternion Rotation
    {
        get { return Transform.localRotation; } 
        set { Transform.localRotation = value; }
    }
    
    /// <summary>
    /// Lerps the target toward the snapshot; Vector2.Lerp clamps amount to [0,1], so 1 restores
    /// fully and 0 changes nothing. Passing another rect copies this layout onto it.
    /// </summary>
    public void Apply(RectTransform rt = null, float amount = 1)
    {
        if (rt == null) rt = this.Transform;
        rt.anchorMin = Vector2.Lerp(rt.anchorMin, this.AnchorMin, amount);
        rt.anchorMax = Vector2.Lerp(rt.anchorMax, this.AnchorMax, amount);
        rt.offsetMin = Vector2.Lerp(rt.offsetMin, this.OffsetMin, amount);
        rt.offsetMax = Vector2.Lerp(rt.offsetMax, this.OffsetMax, amount);
    }
    
    public void ApplyOffset(RectTransform rt = null, float amount = 1)
    {
        if (rt == null) rt = this.Transform;
        rt.offsetMin = Vector2.Lerp(rt.offsetMin, this.OffsetMin, amount);
        rt.offsetMax = Vector2.Lerp(rt.offsetMax, this.OffsetMax, amount);
    }
}

public static class RectTransformExt
{
    public static RectTransformInfo GetInfo(this RectTransform rect)
    {
        return new RectTransformInfo(rect);
    }
    
    /// <summary>
    /// Adding the same offset to both corners moves the rect without resizing it.
    /// </summary>
    public static void Offset(this RectTransform rect, Vector2 offset)
    {
        rect.offsetMin += offset;
        rect.offsetMax += offset;
    }
    
    public static Rect GetAnchorRect(this RectTransform rect)
    {
        Vector2 min = rect.anchorMin;
        Vector2 max = rect.anchorMax;
        return Rect.MinMaxRect(min.x, min.y, max.x, max.y);

    }
    
    public static void SetAnchorRect(this RectTransform rect, Rect anchor)
    {
        rect.anchorMin = anchor.min;
        rect.anchorMax = anchor.max;
    }
    
    /// <summary>
    /// Lazily yields only direct children that are of type T; childCount is re-read on every step.
    /// </summary>
    public static IEnumerable<T> Children<T>(this Transform transform) where T : Transform
    {
        for (int c = 0; c < transform.childCount; c++)
        {
            var child = transform.GetChild(c);
            if (child is T) yield return (T) child;
        }
    }
}
