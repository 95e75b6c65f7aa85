/*
 * Keeps a shadow sprite on the ground below its parent. Each LateUpdate it finds its point
 * relative to the parent and samples ground height from a mesh collider or terrain. It then eases
 * its height toward that ground height and restores its starting rotation. All of this is skipped
 * when the point is within 0.01 of the last placed position.
 */
using UnityEngine;

public class ShadowProject : MonoBehaviour
{
    public static readonly Vector2[] _directions = new[] { new Vector2(-1, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(0, -1) };

    [System.NonSerialized] Vector3		localPosition;
    [System.NonSerialized] Quaternion	initialRotation;
    
    public float	Height = 0.01f;
    public Terrain	Raycast;
    public MeshCollider	Collider;
    
    [System.NonSerialized] public SpriteRenderer	Sprite;
    [System.NonSerialized] float	spriteAlpha;

    /// <summary>
    /// Starts far off so the first LateUpdate counts as moved.
    /// </summary>
    private Vector3		oldPos = new Vector3(1000,1000,1000);
    private float		targetHeight;

    public void Awake()
    {
        localPosition = transform.localPosition;
        initialRotation = transform.rotation;
        
        Sprite = GetComponent<SpriteRenderer>();
        spriteAlpha = Sprite != null ? Sprite.color.a : 0;
    }

    public void LateUpdate()
    {
        var pos = transform.parent.TransformPoint(localPosition);
        var dPos = pos - oldPos;
        
        if (dPos.sqrMagnitude > 0.0001f)
        {
            if (Raycast != null || Collider != null)
            {
                if (Collider != null)
                {
                    targetHeight = 0.0f;
                    // With a collider, four downward rays are cast from 10 units above, offset 0.1
                    // in each direction, and their hits are averaged; a miss counts as height 0.
                    for (var i=0;i<_directions.Length;i++)
                    {
                        var d = _directions[i];
                        targetHeight +=	Collider.Raycast(new Ray(pos + d.Y(0) * 0.1f + Vector3.up*10f, Vector3.down), out var hit, 100f) ?
                                        hit.point.y : 0;
                    }
                    targetHeight /= _directions.Length;
                }
                else
                    targetHeight = Raycast.SampleHeight(pos);
                // Ground below zero is treated as 0.
                targetHeight	= Mathf.Max(0, targetHeight);
                
                if (targetHeight != -1)
                    Height = Easing.PowerEase(Height, targetHeight, 2, Time.deltaTime * 30);
            }
            
            pos.y = Height;
                
            transform.position = pos;
            transform.rotation = initialRotation;
            
            // The stored position carries the eased height, so the next check compares against
            // where the shadow was placed.
            oldPos = pos;
        }
    }

    public void SetAlpha(float alpha)
    {
        if (Sprite != null)
            Sprite.color = Sprite.color.SetA(spriteAlpha * alpha);
    }
}
