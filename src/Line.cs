/*
 * Draws a flat band between the positions of two RectTransforms as two triangles, rebuilt when
 * vertices are dirtied; Initialise sets both ends and dirties them.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class Line:MaskableGraphic
{
	public RectTransform From,To;
	public float Width = 10f;//in pixels

	static readonly int[] _quadInds = {0,1,2,1,3,2};

	/// <summary>
	/// Scratch buffers shared by every Line; they are cleared after each build so the next one
	/// starts empty.
	/// </summary>
	static List<UIVertex> vertices = new List<UIVertex>();
	static List<int> indices = new List<int>();

	protected override void OnPopulateMesh(VertexHelper vh)
	{
		vh.Clear();

		if (From!=null && To!=null)
		{
			Vector2 from = transform.InverseTransformPoint(From.transform.position).XY();
			Vector2 to = transform.InverseTransformPoint(To.transform.position).XY();

			Vector2 axis = (to-from).normalized;
			Vector2 axisCross = new Vector2(axis.y, -axis.x);
			for (int i = 0; i < _quadInds.Length; i++)
			{
				// Offset by the current count so triangles (0,1,2) and (1,3,2) hit the four
				// vertices added below: 0 and 1 at From, 2 and 3 at To.
				indices.Add(vertices.Count + _quadInds[i]);
			}
			for (int j = 0; j < 2; j++)
			{
				for (int k = 0; k < 2; k++)
				{
					Vector2 start = j == 0 ? from : to;
					vertices.Add(new UIVertex()
					{
						position = start + axisCross * (k - .5f) * Width,
						color = color,
						uv0 = new Vector2(j,k),
					});
				}
			}
		}

		vh.AddUIVertexStream(vertices, indices);

		vertices.Clear();
		indices.Clear();
	}

	public void Initialise(RectTransform from, RectTransform to)
	{
		From = from;
		To = to;
		SetVerticesDirty();
	}
}
