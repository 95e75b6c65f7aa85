// Stand-in for UnityEngine.UI (uGUI): graphics that build their vertices on request, texts that keep what is written, and buttons, toggles, sliders and input fields whose events call their listeners.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
	/// <summary>
	/// One vertex of a UI mesh.
	/// </summary>
	public struct UIVertex
	{
		public Vector3 position;
		public Color32 color;
		public Vector4 uv0;

		public static UIVertex simpleVert = new UIVertex { position = Vector3.zero, color = new Color32(255, 255, 255, 255), uv0 = Vector4.zero };
	}
}

namespace UnityEngine.UI
{
	/// <summary>
	/// The vertices and triangle indices a graphic builds in OnPopulateMesh, kept so they can be read
	/// back.
	/// </summary>
	public class VertexHelper
	{
		readonly List<UIVertex> m_Vertices = new List<UIVertex>();
		readonly List<int> m_Indices = new List<int>();

		public int currentVertCount { get { return m_Vertices.Count; } }
		public int currentIndexCount { get { return m_Indices.Count; } }

		public void Clear()
		{
			m_Vertices.Clear();
			m_Indices.Clear();
		}

		public void AddVert(Vector3 position, Color32 color, Vector4 uv0)
		{
			m_Vertices.Add(new UIVertex { position = position, color = color, uv0 = uv0 });
		}

		public void AddTriangle(int idx0, int idx1, int idx2)
		{
			m_Indices.Add(idx0);
			m_Indices.Add(idx1);
			m_Indices.Add(idx2);
		}

		/// <summary>
		/// Appends the vertices and the indices as given, as Unity does (the indices are not offset).
		/// </summary>
		public void AddUIVertexStream(List<UIVertex> verts, List<int> indices)
		{
			if (verts != null)
				m_Vertices.AddRange(verts);
			if (indices != null)
				m_Indices.AddRange(indices);
		}

		public void PopulateUIVertex(ref UIVertex vertex, int i)
		{
			vertex = m_Vertices[i];
		}

		/// <summary>
		/// The triangles as a flat list, three vertices each.
		/// </summary>
		public void GetUIVertexStream(List<UIVertex> stream)
		{
			stream.Clear();
			for (int i = 0; i < m_Indices.Count; i++)
				stream.Add(m_Vertices[m_Indices[i]]);
		}
	}

	[RequireComponent(typeof(RectTransform))]
	public abstract class Graphic : UIBehaviour
	{
		protected static Texture2D s_WhiteTexture { get { return Texture2D.whiteTexture; } }

		[SerializeField]
		private Color m_Color = Color.white;

		[NonSerialized]
		private bool m_VertsDirty = true;
		[NonSerialized]
		private VertexHelper m_VertexHelper;

		public virtual Color color
		{
			get { return m_Color; }
			set
			{
				if (m_Color == value)
					return;
				m_Color = value;
				SetVerticesDirty();
			}
		}

		public RectTransform rectTransform { get { return (RectTransform)transform; } }

		public virtual Texture mainTexture { get { return s_WhiteTexture; } }

		public virtual void SetAllDirty()
		{
			SetVerticesDirty();
		}

		public virtual void SetVerticesDirty()
		{
			m_VertsDirty = true;
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			SetAllDirty();
		}

		/// <summary>
		/// Unity's default: one quad over the rect in the graphic's colour.
		/// </summary>
		protected virtual void OnPopulateMesh(VertexHelper vh)
		{
			Rect r = rectTransform.rect;
			Color32 c = color;
			vh.Clear();
			vh.AddVert(new Vector3(r.xMin, r.yMin), c, new Vector4(0f, 0f));
			vh.AddVert(new Vector3(r.xMin, r.yMax), c, new Vector4(0f, 1f));
			vh.AddVert(new Vector3(r.xMax, r.yMax), c, new Vector4(1f, 1f));
			vh.AddVert(new Vector3(r.xMax, r.yMin), c, new Vector4(1f, 0f));
			vh.AddTriangle(0, 1, 2);
			vh.AddTriangle(2, 3, 0);
		}

		/// <summary>
		/// Not Unity's (its canvas rebuilds dirty graphics before drawing): runs OnPopulateMesh into the
		/// graphic's VertexHelper now.
		/// </summary>
		public void Rebuild()
		{
			if (m_VertexHelper == null)
				m_VertexHelper = new VertexHelper();
			m_VertsDirty = false;
			OnPopulateMesh(m_VertexHelper);
		}

		/// <summary>
		/// Not Unity's: the vertices the graphic shows now, rebuilt first if it was made dirty since the
		/// last build.
		/// </summary>
		public VertexHelper GetVertices()
		{
			if (m_VertsDirty || m_VertexHelper == null)
				Rebuild();
			return m_VertexHelper;
		}
	}

	public abstract class MaskableGraphic : Graphic
	{
	}

	public class Image : MaskableGraphic
	{
		[SerializeField]
		private Sprite m_Sprite;
		[SerializeField]
		private float m_FillAmount = 1f;

		public Sprite sprite
		{
			get { return m_Sprite; }
			set
			{
				if (m_Sprite == value)
					return;
				m_Sprite = value;
				SetAllDirty();
			}
		}

		public float fillAmount
		{
			get { return m_FillAmount; }
			set
			{
				value = Mathf.Clamp01(value);
				if (m_FillAmount == value)
					return;
				m_FillAmount = value;
				SetVerticesDirty();
			}
		}

		public override Texture mainTexture { get { return m_Sprite != null ? m_Sprite.texture : s_WhiteTexture; } }
	}

	public class Text : MaskableGraphic
	{
		[SerializeField]
		protected string m_Text = string.Empty;

		/// <summary>
		/// Null is kept as the empty string, as in Unity.
		/// </summary>
		public virtual string text
		{
			get { return m_Text; }
			set
			{
				if (value == null)
					value = string.Empty;
				if (m_Text == value)
					return;
				m_Text = value;
				SetVerticesDirty();
			}
		}
	}

	public class Selectable : UIBehaviour
	{
		[SerializeField]
		private bool m_Interactable = true;
		[SerializeField]
		private Graphic m_TargetGraphic;

		public bool interactable
		{
			get { return m_Interactable; }
			set { m_Interactable = value; }
		}

		public Graphic targetGraphic
		{
			get { return m_TargetGraphic; }
			set { m_TargetGraphic = value; }
		}

		/// <summary>
		/// Interactable, active and enabled (canvas groups are not consulted).
		/// </summary>
		public virtual bool IsInteractable()
		{
			return m_Interactable && isActiveAndEnabled;
		}
	}

	public class Button : Selectable, IPointerClickHandler
	{
		[Serializable]
		public class ButtonClickedEvent : UnityEvent { }

		[SerializeField]
		private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

		public ButtonClickedEvent onClick
		{
			get { return m_OnClick; }
			set { m_OnClick = value; }
		}

		/// <summary>
		/// A left click on an interactable button invokes onClick.
		/// </summary>
		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left)
				return;
			if (!IsInteractable())
				return;
			m_OnClick.Invoke();
		}
	}

	public class Toggle : Selectable, IPointerClickHandler
	{
		[Serializable]
		public class ToggleEvent : UnityEvent<bool> { }

		[SerializeField]
		private bool m_IsOn;

		public ToggleEvent onValueChanged = new ToggleEvent();

		/// <summary>
		/// Setting a different value invokes onValueChanged, as in Unity.
		/// </summary>
		public bool isOn
		{
			get { return m_IsOn; }
			set
			{
				if (m_IsOn == value)
					return;
				m_IsOn = value;
				onValueChanged.Invoke(m_IsOn);
			}
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left)
				return;
			if (!IsInteractable())
				return;
			isOn = !isOn;
		}
	}

	public class Slider : Selectable
	{
		[Serializable]
		public class SliderEvent : UnityEvent<float> { }

		[SerializeField]
		private float m_MinValue = 0f;
		[SerializeField]
		private float m_MaxValue = 1f;
		[SerializeField]
		private float m_Value;

		[SerializeField]
		private SliderEvent m_OnValueChanged = new SliderEvent();

		public SliderEvent onValueChanged
		{
			get { return m_OnValueChanged; }
			set { m_OnValueChanged = value; }
		}

		public float minValue
		{
			get { return m_MinValue; }
			set { m_MinValue = value; Set(m_Value); }
		}

		public float maxValue
		{
			get { return m_MaxValue; }
			set { m_MaxValue = value; Set(m_Value); }
		}

		/// <summary>
		/// Clamped to minValue..maxValue; a changed value invokes onValueChanged.
		/// </summary>
		public float value
		{
			get { return m_Value; }
			set { Set(value); }
		}

		private void Set(float input)
		{
			float newValue = Mathf.Clamp(input, m_MinValue, m_MaxValue);
			if (m_Value == newValue)
				return;
			m_Value = newValue;
			m_OnValueChanged.Invoke(newValue);
		}
	}

	public class InputField : Selectable
	{
		[Serializable]
		public class OnChangeEvent : UnityEvent<string> { }
		[Serializable]
		public class SubmitEvent : UnityEvent<string> { }

		[SerializeField]
		protected string m_Text = string.Empty;

		[SerializeField]
		private OnChangeEvent m_OnValueChanged = new OnChangeEvent();
		[SerializeField]
		private SubmitEvent m_OnEndEdit = new SubmitEvent();

		public OnChangeEvent onValueChanged
		{
			get { return m_OnValueChanged; }
			set { m_OnValueChanged = value; }
		}

		/// <summary>
		/// Invoked by Unity when editing ends; the stand-in has no keyboard, so whoever types the text
		/// (the start, a test) invokes it.
		/// </summary>
		public SubmitEvent onEndEdit
		{
			get { return m_OnEndEdit; }
			set { m_OnEndEdit = value; }
		}

		/// <summary>
		/// Null is kept as the empty string; a changed text invokes onValueChanged.
		/// </summary>
		public string text
		{
			get { return m_Text; }
			set
			{
				if (value == null)
					value = string.Empty;
				if (m_Text == value)
					return;
				m_Text = value;
				m_OnValueChanged.Invoke(m_Text);
			}
		}
	}

	/// <summary>
	/// Drags move the content by the pointer's movement, along the enabled axes (without Unity's
	/// bounds and inertia).
	/// </summary>
	[RequireComponent(typeof(RectTransform))]
	public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
	{
		[SerializeField]
		private RectTransform m_Content;

		public bool horizontal = true;
		public bool vertical = true;

		public RectTransform content
		{
			get { return m_Content; }
			set { m_Content = value; }
		}

		public virtual void OnBeginDrag(PointerEventData eventData)
		{
		}

		public virtual void OnDrag(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left || m_Content == null || !isActiveAndEnabled)
				return;
			Vector2 delta = eventData.delta;
			if (!horizontal)
				delta.x = 0f;
			if (!vertical)
				delta.y = 0f;
			m_Content.anchoredPosition += delta;
		}

		public virtual void OnEndDrag(PointerEventData eventData)
		{
		}
	}

	[RequireComponent(typeof(RectTransform))]
	public abstract class LayoutGroup : UIBehaviour
	{
		public abstract void CalculateLayoutInputVertical();
		public abstract void SetLayoutHorizontal();
		public abstract void SetLayoutVertical();
	}

	public class CanvasScaler : UIBehaviour
	{
		[SerializeField]
		protected Vector2 m_ReferenceResolution = new Vector2(800f, 600f);

		public Vector2 referenceResolution
		{
			get { return m_ReferenceResolution; }
			set { m_ReferenceResolution = value; }
		}
	}

	[RequireComponent(typeof(RectTransform))]
	public class RectMask2D : UIBehaviour
	{
	}
}
