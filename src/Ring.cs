/*
 * Builds an annulus mesh for a UI graphic. OnPopulateMesh turns the radius fields into an inner
 * radius given as a fraction of the outer edge and picks the sprite's UV rect. It hands both to
 * AddCircle, which appends a ring of inner/outer vertex pairs and the triangles between
 * neighbouring pairs. The shared static buffers are cleared after each build.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Sprites;
using System.Collections.Generic;

//UI element that draws an annulus (circle with a hole), with different possible UV methods

public class Ring:MaskableGraphic
{
	public enum UVModes
	{
		InOut,//UV v coord goes from inner (0) to outer (1) radius
		OutIn,//UV v coord goes from outer (0) to inner (1) radius
		XY,//UV coord fits whole square, scaled to the radius
	}

	[SerializeField] Sprite m_Sprite;
	public float RingRadiusOuter,RingRadiusInner = 10f;
	public int Segments = 64;
	public UVModes UVMode;

	public Sprite sprite
	{
		get { return m_Sprite; }
		set
		{
			if (m_Sprite!=value)
			{
				m_Sprite = value;
				SetAllDirty();
			}
		}
	}
	public override Texture mainTexture { get { return sprite!=null ? sprite.texture : s_WhiteTexture; } }
	public bool hasBorder
	{
		get
		{
			if (sprite!=null) {return sprite.border.sqrMagnitude>0f;}
			return false;
		}
	}

	static List<UIVertex> vertices = new List<UIVertex>();
	static List<int> indices = new List<int>();

	protected override void OnPopulateMesh(VertexHelper vh)
	{
		var rTrans = rectTransform;
		var uiRect = rTrans.rect;

		vh.Clear();

		float radius = (uiRect.width+uiRect.height)/2f/2f;
		// Inner radius as a fraction of the outer edge. With a 100x100 rect the radius is 50: both
		// fields at 10 give 10/20 = 0.5; Outer 10 with Inner 0 treats Outer as a thickness,
		// (50-10)/50 = 0.8; Outer 0 with Inner 10 gives 10/50 = 0.2.
		float innerRadius = RingRadiusOuter!=0f ? (RingRadiusInner!=0f ? RingRadiusInner/(RingRadiusInner+RingRadiusOuter) : (radius-RingRadiusOuter)/radius) : (RingRadiusInner/radius);
		Rect uvrect = new Rect(0f,0f,1f,1f);
		if (sprite!=null)
		{
			var outer = sprite!=null ? DataUtility.GetOuterUV(sprite) : Vector4.zero;
			uvrect = Rect.MinMaxRect(outer.x, outer.y, outer.z, outer.w);
		}

		Ring.AddCircle(vertices, indices, Segments, uiRect, color, innerRadius, UVMode, uvrect);

		vh.AddUIVertexStream(vertices, indices);

		vertices.Clear();
		indices.Clear();
	}

	public static void AddCircle(List<UIVertex> vertices, List<int> indices, int segCount, Rect rect, Color color, float innerRadius, UVModes uvMode, Rect uvrect)
	{
		int fr = vertices.Count;
		for (int i = 0; i < segCount; i++)
		{
			// Angle 0 is the top (sin 0, cos 1) and a growing angle moves toward +x, so vertices
			// run clockwise from the top.
			float ang = 2f*Mathf.PI * ((float)i/segCount);
			float unitX = Mathf.Sin(ang);
			float unitY = Mathf.Cos(ang);
			var v0 = new UIVertex()
			{
				position = rect.Lerp(.5f + .5f*unitX, .5f + .5f*unitY),
				color = color
			};
			var v1 = new UIVertex()
			{
				position = rect.Lerp(.5f + .5f*unitX*innerRadius, .5f + .5f*unitY*innerRadius),
				color = color
			};
			switch (uvMode)
			{
			case UVModes.OutIn: v0.uv0 = uvrect.Lerp(new Vector2((float)i/segCount,0)); v1.uv0 = uvrect.Lerp(new Vector2((float)i/segCount,1)); break;
			case UVModes.InOut: v0.uv0 = uvrect.Lerp(new Vector2((float)i/segCount,1)); v1.uv0 = uvrect.Lerp(new Vector2((float)i/segCount,0)); break;
			case UVModes.XY: v0.uv0 = uvrect.Lerp(rect.Unlerp(v0.position)); v1.uv0 = uvrect.Lerp(rect.Unlerp(v1.position)); break;
			}
			// Each pair is stored with the larger radius first, so an inner fraction above 1 keeps
			// the same triangle winding.
			if (innerRadius<=1f)
			{
				vertices.Add(v0);
				vertices.Add(v1);
			}
			else
			{
				vertices.Add(v1);
				vertices.Add(v0);
			}
		}
		for (int i = 0; i < segCount; i++)
		{
			int j = i*2;//inner
			// The modulo joins the last pair back to the first, closing the ring.
			int s = ((i+1)%segCount)*2;//outer
			indices.Add(j);
			// Triangles (j, s, s+1) and (j, s+1, j+1) fill the band between pair i and the next
			// pair.
			indices.Add(s);
			indices.Add(s+1);
			indices.Add(j);
			indices.Add(s+1);
			indices.Add(j+1);
		}
	}
}
