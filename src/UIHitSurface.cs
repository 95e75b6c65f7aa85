/*
 * Draws no mesh, yet as a Graphic its rectangle still catches UI raycasts.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIHitSurface : Graphic {

    protected override void OnPopulateMesh(VertexHelper vh) {
        vh.Clear();
    }

}
