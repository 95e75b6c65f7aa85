// Stand-in for TextMesh Pro (TMPro): text graphics that keep the text, style and material the game sets.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
	public enum FontStyles
	{
		Normal = 0x0,
		Bold = 0x1,
	}

	public abstract class TMP_Text : MaskableGraphic
	{
		[SerializeField]
		protected string m_text = string.Empty;
		[SerializeField]
		protected Material m_sharedMaterial;
		[SerializeField]
		protected FontStyles m_fontStyle = FontStyles.Normal;

		/// <summary>
		/// Null is kept as the empty string.
		/// </summary>
		public virtual string text
		{
			get { return m_text; }
			set
			{
				if (value == null)
					value = string.Empty;
				if (m_text == value)
					return;
				m_text = value;
				SetVerticesDirty();
			}
		}

		public Material fontSharedMaterial
		{
			get { return m_sharedMaterial; }
			set
			{
				if (m_sharedMaterial == value)
					return;
				m_sharedMaterial = value;
				SetAllDirty();
			}
		}

		public FontStyles fontStyle
		{
			get { return m_fontStyle; }
			set
			{
				if (m_fontStyle == value)
					return;
				m_fontStyle = value;
				SetVerticesDirty();
			}
		}
	}

	/// <summary>
	/// Text on a canvas.
	/// </summary>
	public class TextMeshProUGUI : TMP_Text
	{
	}

	/// <summary>
	/// Text in the world (a TMP_Text all the same).
	/// </summary>
	public class TextMeshPro : TMP_Text
	{
	}
}
