/*
 * Draws a gradient as a grid. Its rows sit at each colour or alpha key time, used as fractions of
 * the rect's height, and its BottomSegments columns span the width. Each column can be raised
 * along a cosine arc set by BottomAngFrom, BottomAngTo and BottomArcHeight. Vertex colours are the
 * gradient colour times the graphic's colour.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class UIGradient: Graphic
{
	public Gradient Gradient;
	public float BottomAngFrom,BottomAngTo;
	public float BottomArcHeight;
	public int BottomSegments = 2;

	protected override void OnPopulateMesh(VertexHelper vh)
	{
		RectTransform rTrans = rectTransform;
		Rect uiRect = rTrans.rect;

		vh.Clear();

		float bottomAngMin = 0f, bottomAngMax = 0f;
		if (BottomArcHeight>0f)
		{
			float bottomAngCos1 = Mathf.Cos(Mathf.Deg2Rad*BottomAngFrom);
			float bottomAngCos2 = Mathf.Cos(Mathf.Deg2Rad*BottomAngTo);
			// Cosine extremes over the angle range; a range that covers 180° or 0° reaches -1 or 1
			// there. For -60..60, min is cos 60 = 0.5 and max is 1.
			bottomAngMin = !AnglePasses(180f) ? Mathf.Min(bottomAngCos1,bottomAngCos2) : -1f;
			bottomAngMax = !AnglePasses(0f) ? Mathf.Max(bottomAngCos1,bottomAngCos2) : 1f;
		}

		List<UIVertex> vertices = new List<UIVertex>();
		List<int> indices = new List<int>();

		var colorKeys = Gradient.colorKeys;
		var alphaKeys = Gradient.alphaKeys;
		List<float> ts = new List<float>();
		ts.Add(0f);
		// Merges both key lists into one ascending time list, skipping past any key within .001 of
		// the chosen time. Colour keys at 0.25 and 1 with alpha keys at 0.5 and 1 give 0, 0.25,
		// 0.5, 1.
		for (int i = 0, j = 0; i < colorKeys.Length || j < alphaKeys.Length;)
		{
			float tc = i >= colorKeys.Length ? 1f : colorKeys[i].time;
			float ta = j >= alphaKeys.Length ? 1f : alphaKeys[j].time;
			float tt = Mathf.Min(tc,ta);
			ts.Add(tt);
			for (; i < colorKeys.Length && tt >= colorKeys[i].time-.001f; i++);
			for (; j < alphaKeys.Length && tt >= alphaKeys[j].time-.001f; j++);
		}
		if (ts[ts.Count-1] < 1f) {ts.Add(1f);}

		for (int i = 0; i < ts.Count; i++)
		{
			float t = ts[i];
			Color32 col = (Color32)Gradient.Evaluate(t);
			for (int j = 0; j < BottomSegments; j++)
			{
				float anim = (float)j/(BottomSegments-1);
				Vector2 pos = Vector2.zero;
				if (bottomAngMax>bottomAngMin)
				{
					float ang = Mathf.Deg2Rad*Mathf.Lerp(BottomAngFrom, BottomAngTo, anim);
					// Raises the whole column by 0..BottomArcHeight; with -60..60 the centre
					// column gets the full height and the edge columns get none.
					pos.y += BottomArcHeight*(Mathf.Cos(ang) - bottomAngMin)/(bottomAngMax-bottomAngMin);
				}
				vertices.Add(new UIVertex()
				{
					position = uiRect.Lerp(anim,t) + pos,
					color = (Color32)((Color)col * this.color)
				});
			}
		}
		for (int i = 0; i < ts.Count-1; i++)
		{
			for (int j = 0; j < BottomSegments-1; j++)
			{
				indices.Add(j + i*BottomSegments);
				indices.Add(j+1 + (i+1)*BottomSegments);
				indices.Add(j + (i+1)*BottomSegments);

				indices.Add(j + i*BottomSegments);
				indices.Add(j+1 + i*BottomSegments);
				indices.Add(j+1 + (i+1)*BottomSegments);
			}
		}

		vh.AddUIVertexStream(vertices, indices);
	}

	bool AnglePasses(float angle)
	{
		// Shifts angle by the multiple of 360 nearest the range midpoint before testing it against
		// From..To.
		angle += Mathf.Round(((BottomAngFrom+BottomAngTo)/2f - angle)/360f)*360f;
		return BottomAngFrom<=angle && BottomAngTo>=angle;
	} 
}
