/*
 * Projects a shadow sprite onto the stage's sphere collider. The sprite sits on the nearest
 * surface point, faces outward, and fades and reshapes as its parent rises above the surface.
 */
using UnityEngine;

public class ShadowProjectSphere : MonoBehaviour
{
    public SGlobe Stage;
    public SpriteRenderer Sprite;

    public float ZBias;
    [System.NonSerialized] float initialAlpha;
    [System.NonSerialized] Vector3 localScale;
    [System.NonSerialized] Vector3 localPosition;
    [System.NonSerialized] Quaternion initialRotation;

    public void Awake()
    {
        initialAlpha	= Sprite.color.a;
        localScale		= transform.localScale;
        localPosition	= transform.localPosition;
        initialRotation = transform.rotation;
    }
    
    public void LateUpdate()
    {
        var pos = transform.parent.TransformPoint(localPosition);
        var sphere		= Stage.SphereCollider;
        var closestPt	= sphere.ClosestPoint(pos);
        var center		= sphere.transform.position;
        var closestN	= (closestPt - center) / sphere.radius;
        
        // Height above the surface, d, sets the factor 1/(1 + d/2). At d = 2 this factor halves
        // the alpha. Scale moves halfway from the original toward a uniform scale whose components
        // each equal the sum of the original ones.
        var distance	= Vector3.Dot(pos - closestPt, closestN) + 0.000f;
        Sprite.color = Sprite.color.SetA(initialAlpha / (distance * 0.5f + 1));

        var posN = closestPt + closestN * ZBias;
        var baseScale = Vector3.Dot(localScale, Vector3.one);
        transform.position = posN;
        // Up is the surface normal and forward is right crossed with the normal; the starting
        // rotation is applied on top.
        transform.rotation = Quaternion.LookRotation(Vector3.Cross(Vector3.right, closestN), closestN) * initialRotation;
        transform.localScale = Vector3.Lerp(Vector3.one * baseScale, localScale, 1 / (distance * 0.5f + 1));
    }
}
