/*
 * Fills a rectangle whose corners are quarter arcs with their own radii, walking the corners
 * clockwise from top-right. Normally the outline vertices form one polygon fanned from the first
 * vertex. With Invert, each rounded corner gets its own fan from the square corner point, filling
 * only the area the rounding cuts away.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class RoundedRectangle:MaskableGraphic
{
	List<UIVertex> vertices = new List<UIVertex>();
	List<int> indices = new List<int>();

	public bool Invert;
	public int Segments = 8;
	public float[] CornerRadii = new float[]{30f,30f,30f,30f};

	protected override void OnPopulateMesh(VertexHelper vh)
	{
		var rTrans = rectTransform;
		var rect = rTrans.rect;

		vh.Clear();

		for (int i = 0; i < 4; i++)
		{
			float xs = (i >= 2) ? 0 : 1;
			float ys = (i == 0 || i == 3) ? 1 : 0;
			Vector2 origin = rect.Lerp(xs,ys);
			float rad = CornerRadii[i];
			if (rad>0f)
			{
				int start = vertices.Count;
				if (Invert) {vertices.Add(new UIVertex(){position=origin, color=color});}
				for (int j = 0; j < Segments; j++)
				{
					// Dividing by Segments-1 includes both ends, so corner i spans i*90° to
					// (i+1)*90°.
					float ang = (i + (float)j/(Segments-1)) * Mathf.PI/2f;
					float xcos = Mathf.Sin(ang);
					float ycos = Mathf.Cos(ang);
					vertices.Add(new UIVertex()
					{
						position = origin + new Vector2(rad*(xcos-(xs*2f-1f)), rad*(ycos-(ys*2f-1f))),
						color = color
					});
				}
				if (Invert) {Stitch(start, vertices.Count);}
			}
			else if (!Invert) {vertices.Add(new UIVertex(){position=origin, color=color});}
		}
		if (!Invert) {Stitch(0, vertices.Count);}

		vh.AddUIVertexStream(vertices, indices);

		vertices.Clear();
		indices.Clear();
	}

	/// <summary>
	/// Fan triangulation: vertices vfrom..vto-1 give triangles (vfrom, i-1, i), so five vertices
	/// make three.
	/// </summary>
	void Stitch(int vfrom, int vto)
	{
		for (int i = vfrom+2; i < vto; i++)
		{
			indices.Add(vfrom);
			indices.Add(i-1);
			indices.Add(i);
		}
	}
}
