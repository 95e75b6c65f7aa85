/*
 * Draws only an outline band along a rounded-rectangle path. Each arc step emits one vertex on the
 * outline and one Width further out, and consecutive pairs are joined into quads. The indices wrap
 * so the final pair connects to the first. A running arc length around the perimeter, divided by
 * the total length, drives the texture's u coordinate.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Sprites;
using System.Collections.Generic;

public class RoundedRectangle_Hollow:MaskableGraphic
{
	static readonly int[] _quadInds = {0,1,3,0,3,2};

	[SerializeField] Sprite m_Sprite;
	public Vector2 UVOffset;
	public bool Invert;
	public int Segments = 8;
	public float[] CornerRadii = new float[]{30f,30f,30f,30f};
	public float Width = 10f;//This width in UI pixels from the uiRect's edge to the outer border

	List<UIVertex> vertices = new List<UIVertex>();
	List<int> indices = new List<int>();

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

	protected override void OnPopulateMesh(VertexHelper vh)
	{
		var rTrans = rectTransform;
		var uiRect = rTrans.rect;

		var uvOuter = sprite!=null ? DataUtility.GetOuterUV(sprite) : Vector4.zero;
		var uvRect = Rect.MinMaxRect(uvOuter.x, uvOuter.y, uvOuter.z, uvOuter.w);

		vh.Clear();

		// Approximate perimeter from quarter-arc lengths plus straight sides; a 100x50 rect with
		// all radii 10 gives 4*15.71 + 30 + 80 + 30 + 80 ≈ 282.8.
		float fullLen = 0f;
		for (int i = 0; i < 4; i++)
		{
			float rad = CornerRadii[i];
			fullLen += rad*Mathf.PI/2f;
			if (i%2 == 0) {fullLen += uiRect.height - rad*2f;}
			else {fullLen += uiRect.width - rad*2f;}
		}
		if (sprite!=null)
		{
			// With a sprite, the length is at least the sprite's aspect ratio times |Width|.
			fullLen = Mathf.Max(fullLen, (sprite.rect.width/sprite.rect.height) * Mathf.Abs(Width));
		}

		float angLen = 0f;
		for (int i = 0; i < 4; i++)
		{
			float xs = (i >= 2) ? 0 : 1;
			float ys = (i == 0 || i == 3) ? 1 : 0;
			Vector2 origin = uiRect.Lerp(xs,ys);
			float rad = CornerRadii[i];
			if (rad>0f)
			{
				int start = vertices.Count;
				for (int j = 0; j < Segments; j++)
				{
					float ang = (i + (float)j/(Segments-1)) * Mathf.PI/2f;
					float xcos = Mathf.Sin(ang);
					float ycos = Mathf.Cos(ang);
					for (int k = 0; k < 2; k++)
					{
						float rad2 = rad + Width*k;
						vertices.Add(new UIVertex()
						{
							position = origin + new Vector2(rad2*xcos - rad*(xs*2f-1f), rad2*ycos - rad*(ys*2f-1f)),
							uv0 = UVOffset + uvRect.Lerp(Mathf.Abs(angLen/fullLen*2f - 1f), k),
							color = color
						});
					}
					angLen += (rad/Segments)*Mathf.PI/2f;
				}
			}
			if (i%2 == 0) {angLen += uiRect.height - rad*2f;}
			else {angLen += uiRect.width - rad*2f;}
		}

		for (int i = 0; i < vertices.Count; i += 2)
		{
			for (int j = 0; j < _quadInds.Length; j++)
			{
				int ind = i+_quadInds[j];
				// Wrapping past the end joins the last pair to the first. A corner with radius 0
				// adds no vertices, so the pairs of its neighbouring corners are joined directly.
				if (ind >= vertices.Count) {ind -= vertices.Count;}
				indices.Add(ind);
			}
		}

		vh.AddUIVertexStream(vertices, indices);

		vertices.Clear();
		indices.Clear();
	}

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
