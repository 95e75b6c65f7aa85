// Stand-in for UnityEngine's rendering and animation types: renderers, materials, meshes, sprites, textures, particles, animators, curves, gradients, canvases, rigidbodies.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	// ---------------------------------------------------------------- renderers

	public class Renderer : Component
	{
		[SerializeField] private bool m_Enabled = true;
		[SerializeField] private Material[] m_Materials = new Material[0];
		[SerializeField] private int m_SortingOrder;
		[NonSerialized] private bool m_MaterialsInstanced;

		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
		public int sortingOrder { get { return m_SortingOrder; } set { m_SortingOrder = value; } }
		/// <summary>
		/// Unity sets isVisible by whether any camera draws the renderer; this stub has no cameras
		/// or culling, so it is true whenever the renderer is enabled and its GameObject is active
		/// in the hierarchy.
		/// </summary>
		public bool isVisible { get { return m_Enabled && gameObject.activeInHierarchy; } }

		public Material sharedMaterial
		{
			get { return m_Materials != null && m_Materials.Length > 0 ? m_Materials[0] : null; }
			set
			{
				if (m_Materials == null || m_Materials.Length == 0) m_Materials = new Material[1];
				m_Materials[0] = value;
			}
		}

		public Material[] sharedMaterials
		{
			get { return m_Materials != null ? (Material[])m_Materials.Clone() : new Material[0]; }
			set { m_Materials = value != null ? (Material[])value.Clone() : new Material[0]; m_MaterialsInstanced = false; }
		}

		/// <summary>Like Unity: the first read gives this renderer its own copies of its materials.</summary>
		public Material material
		{
			get { InstanceMaterials(); return sharedMaterial; }
			set { sharedMaterial = value; m_MaterialsInstanced = true; }
		}

		public Material[] materials
		{
			get { InstanceMaterials(); return sharedMaterials; }
			set { sharedMaterials = value; m_MaterialsInstanced = true; }
		}

		private void InstanceMaterials()
		{
			if (m_MaterialsInstanced || m_Materials == null) return;
			for (int i = 0; i < m_Materials.Length; i++)
			{
				if (m_Materials[i] != null)
				{
					Material copy = new Material(m_Materials[i]);
					copy.name = m_Materials[i].name + " (Instance)";
					m_Materials[i] = copy;
				}
			}
			m_MaterialsInstanced = true;
		}

		/// <summary>World-space box of what the renderer draws.</summary>
		public virtual Bounds bounds
		{
			get { return new Bounds(transform.position, Vector3.zero); }
		}

		internal static Bounds TransformBounds(Bounds local, Matrix4x4 m)
		{
			Vector3 c = m.MultiplyPoint3x4(local.center);
			Vector3 e = local.extents;
			Vector3 ax = m.MultiplyVector(new Vector3(e.x, 0f, 0f));
			Vector3 ay = m.MultiplyVector(new Vector3(0f, e.y, 0f));
			Vector3 az = m.MultiplyVector(new Vector3(0f, 0f, e.z));
			Vector3 ext = new Vector3(
				Math.Abs(ax.x) + Math.Abs(ay.x) + Math.Abs(az.x),
				Math.Abs(ax.y) + Math.Abs(ay.y) + Math.Abs(az.y),
				Math.Abs(ax.z) + Math.Abs(ay.z) + Math.Abs(az.z));
			return new Bounds(c, ext * 2f);
		}
	}

	public class MeshRenderer : Renderer
	{
		public override Bounds bounds
		{
			get
			{
				MeshFilter filter = GetComponent<MeshFilter>();
				if (filter == null || filter.sharedMesh == null) return base.bounds;
				return TransformBounds(filter.sharedMesh.bounds, transform.localToWorldMatrix);
			}
		}
	}

	public class SkinnedMeshRenderer : Renderer
	{
		[SerializeField] private Mesh m_Mesh;

		public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; } }

		/// <summary>With no bones moving, the baked pose is the mesh as it is.</summary>
		public void BakeMesh(Mesh mesh)
		{
			if (mesh == null) throw new ArgumentNullException("mesh");
			mesh.Clear();
			if (m_Mesh != null) mesh.CopyFrom(m_Mesh);
		}

		public override Bounds bounds
		{
			get { return m_Mesh == null ? base.bounds : TransformBounds(m_Mesh.bounds, transform.localToWorldMatrix); }
		}
	}

	public class SpriteRenderer : Renderer
	{
		[SerializeField] private Sprite m_Sprite;
		[SerializeField] private Color m_Color = Color.white;
		[SerializeField] private bool m_FlipX;
		[SerializeField] private bool m_FlipY;

		public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
		public Color color { get { return m_Color; } set { m_Color = value; } }
		public bool flipX { get { return m_FlipX; } set { m_FlipX = value; } }
		public bool flipY { get { return m_FlipY; } set { m_FlipY = value; } }

		public override Bounds bounds
		{
			get { return m_Sprite == null ? base.bounds : TransformBounds(m_Sprite.bounds, transform.localToWorldMatrix); }
		}
	}

	public class MeshFilter : Component
	{
		[SerializeField] private Mesh m_Mesh;
		[NonSerialized] private Mesh m_Instance;

		public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; } }

		/// <summary>Like Unity: the first read gives this filter its own copy of the shared mesh (or a new empty mesh).</summary>
		public Mesh mesh
		{
			get
			{
				if (m_Mesh == null) m_Mesh = m_Instance = new Mesh();
				if (!ReferenceEquals(m_Instance, m_Mesh))
				{
					Mesh copy = new Mesh();
					copy.CopyFrom(m_Mesh);
					copy.name = m_Mesh.name + " Instance";
					m_Instance = copy;
					m_Mesh = copy;
				}
				return m_Mesh;
			}
			set { m_Mesh = value; m_Instance = value; }
		}
	}

	// ---------------------------------------------------------------- materials, shaders, textures, sprites

	public class Shader : Object
	{
		private static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();
		private static readonly HashSet<string> globalKeywords = new HashSet<string>();
		private static readonly Dictionary<string, int> propertyIds = new Dictionary<string, int>();

		private Shader() { }

		/// <summary>
		/// Unity's Shader.Find gives null for a name that no shader has; this stub makes and caches
		/// a shader for any non-null name, so a misspelt name still returns a shader, and every
		/// later call with that name returns the same object.
		/// </summary>
		public static Shader Find(string name)
		{
			if (name == null) return null;
			Shader s;
			if (!found.TryGetValue(name, out s) || s == null)
			{
				s = new Shader();
				s.name = name;
				found[name] = s;
			}
			return s;
		}

		public static void EnableKeyword(string keyword) { globalKeywords.Add(keyword); }
		public static void DisableKeyword(string keyword) { globalKeywords.Remove(keyword); }
		public static bool IsKeywordEnabled(string keyword) { return globalKeywords.Contains(keyword); }

		public static int PropertyToID(string name)
		{
			int id;
			if (!propertyIds.TryGetValue(name, out id))
			{
				id = propertyIds.Count + 1;
				propertyIds[name] = id;
			}
			return id;
		}

		internal static string IDToName(int id)
		{
			foreach (KeyValuePair<string, int> kv in propertyIds)
				if (kv.Value == id) return kv.Key;
			return "#" + id;
		}
	}

	public class Material : Object
	{
		[SerializeField] private Shader m_Shader;
		[SerializeField] private int m_RenderQueue = -1;
		[NonSerialized] private Dictionary<string, Color> colors = new Dictionary<string, Color>();
		[NonSerialized] private Dictionary<string, float> floats = new Dictionary<string, float>();
		[NonSerialized] private Dictionary<string, Vector4> vectors = new Dictionary<string, Vector4>();
		[NonSerialized] private Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
		[NonSerialized] private HashSet<string> keywords = new HashSet<string>();

		private Material() { }

		public Material(Shader shader) { m_Shader = shader; name = ""; }

		public Material(Material source)
		{
			if (source == null) throw new ArgumentNullException("source");
			name = source.name;
			m_Shader = source.m_Shader;
			m_RenderQueue = source.m_RenderQueue;
			colors = new Dictionary<string, Color>(source.colors);
			floats = new Dictionary<string, float>(source.floats);
			vectors = new Dictionary<string, Vector4>(source.vectors);
			textures = new Dictionary<string, Texture>(source.textures);
			keywords = new HashSet<string>(source.keywords);
		}

		public Shader shader { get { return m_Shader; } set { m_Shader = value; } }
		public int renderQueue { get { return m_RenderQueue; } set { m_RenderQueue = value; } }

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

		/// <summary>
		/// Unity's HasProperty asks whether the material's shader declares the property; shaders
		/// here declare nothing, so it is true only for a name that was set on this material or
		/// copied into it from another material.
		/// </summary>
		public bool HasProperty(string name) { return colors.ContainsKey(name) || floats.ContainsKey(name) || vectors.ContainsKey(name) || textures.ContainsKey(name); }
		public bool HasProperty(int nameID) { return HasProperty(Shader.IDToName(nameID)); }

		public void SetColor(string name, Color value) { colors[name] = value; }
		public void SetColor(int nameID, Color value) { SetColor(Shader.IDToName(nameID), value); }
		/// <summary>
		/// Unity reads an unset property from the shader's defaults; this stub knows no defaults,
		/// so an unset colour reads white for _Color and clear for any other name, and unset floats
		/// and ints read 0, vectors zero and textures null.
		/// </summary>
		public Color GetColor(string name) { Color c; return colors.TryGetValue(name, out c) ? c : (name == "_Color" ? Color.white : Color.clear); }
		public Color GetColor(int nameID) { return GetColor(Shader.IDToName(nameID)); }

		public void SetFloat(string name, float value) { floats[name] = value; }
		public void SetFloat(int nameID, float value) { SetFloat(Shader.IDToName(nameID), value); }
		public float GetFloat(string name) { float f; return floats.TryGetValue(name, out f) ? f : 0f; }
		public float GetFloat(int nameID) { return GetFloat(Shader.IDToName(nameID)); }

		public void SetInt(string name, int value) { floats[name] = value; }
		public void SetInt(int nameID, int value) { SetInt(Shader.IDToName(nameID), value); }
		public int GetInt(string name) { return (int)GetFloat(name); }
		public int GetInt(int nameID) { return GetInt(Shader.IDToName(nameID)); }

		public void SetVector(string name, Vector4 value) { vectors[name] = value; }
		public void SetVector(int nameID, Vector4 value) { SetVector(Shader.IDToName(nameID), value); }
		public Vector4 GetVector(string name) { Vector4 v; return vectors.TryGetValue(name, out v) ? v : Vector4.zero; }
		public Vector4 GetVector(int nameID) { return GetVector(Shader.IDToName(nameID)); }

		public void SetTexture(string name, Texture value) { textures[name] = value; }
		public void SetTexture(int nameID, Texture value) { SetTexture(Shader.IDToName(nameID), value); }
		public Texture GetTexture(string name) { Texture t; return textures.TryGetValue(name, out t) ? t : null; }
		public Texture GetTexture(int nameID) { return GetTexture(Shader.IDToName(nameID)); }

		public void EnableKeyword(string keyword) { keywords.Add(keyword); }
		public void DisableKeyword(string keyword) { keywords.Remove(keyword); }
		public bool IsKeywordEnabled(string keyword) { return keywords.Contains(keyword); }
		public string[] shaderKeywords
		{
			get { string[] k = new string[keywords.Count]; keywords.CopyTo(k); return k; }
			set { keywords = new HashSet<string>(value ?? new string[0]); }
		}

		public void CopyPropertiesFromMaterial(Material mat)
		{
			colors = new Dictionary<string, Color>(mat.colors);
			floats = new Dictionary<string, float>(mat.floats);
			vectors = new Dictionary<string, Vector4>(mat.vectors);
			textures = new Dictionary<string, Texture>(mat.textures);
			keywords = new HashSet<string>(mat.keywords);
		}
	}

	public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
	public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }
	public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, BGRA32 = 14, RHalf = 15, RGHalf = 16, RGBAHalf = 17, RFloat = 18, RGFloat = 19, RGBAFloat = 20 }

	public class Texture : Object
	{
		[SerializeField] protected int m_Width;
		[SerializeField] protected int m_Height;
		[SerializeField] private FilterMode m_FilterMode = FilterMode.Bilinear;
		[SerializeField] private TextureWrapMode m_WrapMode = TextureWrapMode.Repeat;

		protected Texture() { }

		public virtual int width { get { return m_Width; } set { m_Width = value; } }
		public virtual int height { get { return m_Height; } set { m_Height = value; } }
		public FilterMode filterMode { get { return m_FilterMode; } set { m_FilterMode = value; } }
		public TextureWrapMode wrapMode { get { return m_WrapMode; } set { m_WrapMode = value; } }
		public Vector2 texelSize { get { return new Vector2(1f / m_Width, 1f / m_Height); } }
	}

	public class Texture2D : Texture
	{
		[SerializeField] private Color[] m_Pixels = new Color[0];
		[SerializeField] private TextureFormat m_Format = TextureFormat.RGBA32;
		private static Texture2D s_White, s_Black;

		private Texture2D() { }

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
		/// <summary>
		/// mipChain is ignored here, so there is a single level. Pixels are kept as float Color
		/// whatever the format, so, unlike Unity, where RGBA32 stores 8 bits a channel, a value set
		/// and read back here is not rounded.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
		{
			m_Format = textureFormat;
			Allocate(width, height);
		}

		private void Allocate(int w, int h)
		{
			m_Width = w;
			m_Height = h;
			m_Pixels = new Color[Math.Max(0, w * h)];
			// New textures in Unity start a light grey.
			Color fill = new Color32(205, 205, 205, 205);
			for (int i = 0; i < m_Pixels.Length; i++) m_Pixels[i] = fill;
		}

		public TextureFormat format { get { return m_Format; } }
		public override int width { get { return m_Width; } set { throw new NotSupportedException("Texture2D.width cannot be set; use Resize"); } }
		public override int height { get { return m_Height; } set { throw new NotSupportedException("Texture2D.height cannot be set; use Resize"); } }
		/// <summary>
		/// Unity reports false for a texture not marked readable or made unreadable by Apply; this
		/// stub keeps every pixel in memory, so it is always true.
		/// </summary>
		public bool isReadable { get { return true; } }

		public static Texture2D whiteTexture { get { return s_White ?? (s_White = Solid(Color.white, "UnityWhite")); } }
		public static Texture2D blackTexture { get { return s_Black ?? (s_Black = Solid(Color.black, "UnityBlack")); } }

		private static Texture2D Solid(Color c, string name)
		{
			Texture2D t = new Texture2D(4, 4);
			t.name = name;
			for (int i = 0; i < t.m_Pixels.Length; i++) t.m_Pixels[i] = c;
			return t;
		}

		private int Index(int x, int y)
		{
			if (wrapMode == TextureWrapMode.Repeat)
			{
				x = ((x % m_Width) + m_Width) % m_Width;
				y = ((y % m_Height) + m_Height) % m_Height;
			}
			else
			{
				x = Mathf.Clamp(x, 0, m_Width - 1);
				y = Mathf.Clamp(y, 0, m_Height - 1);
			}
			return y * m_Width + x;
		}

		public Color GetPixel(int x, int y) { return m_Width == 0 || m_Height == 0 ? Color.clear : m_Pixels[Index(x, y)]; }
		public void SetPixel(int x, int y, Color color)
		{
			if (x < 0 || y < 0 || x >= m_Width || y >= m_Height) return;
			m_Pixels[y * m_Width + x] = color;
		}

		public Color GetPixelBilinear(float u, float v)
		{
			float fx = u * m_Width - 0.5f, fy = v * m_Height - 0.5f;
			int x0 = Mathf.FloorToInt(fx), y0 = Mathf.FloorToInt(fy);
			float tx = fx - x0, ty = fy - y0;
			Color a = Color.LerpUnclamped(GetPixel(x0, y0), GetPixel(x0 + 1, y0), tx);
			Color b = Color.LerpUnclamped(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), tx);
			return Color.LerpUnclamped(a, b, ty);
		}

		public Color[] GetPixels() { return (Color[])m_Pixels.Clone(); }
		public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
		{
			Color[] res = new Color[blockWidth * blockHeight];
			for (int j = 0; j < blockHeight; j++)
				for (int i = 0; i < blockWidth; i++)
					res[j * blockWidth + i] = m_Pixels[(y + j) * m_Width + x + i];
			return res;
		}

		public void SetPixels(Color[] colors)
		{
			if (colors == null || colors.Length != m_Pixels.Length) throw new ArgumentException("Texture2D.SetPixels: array size does not match the texture");
			m_Pixels = (Color[])colors.Clone();
		}
		public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
		{
			if (colors == null || colors.Length < blockWidth * blockHeight) throw new ArgumentException("Texture2D.SetPixels: array too small");
			for (int j = 0; j < blockHeight; j++)
				for (int i = 0; i < blockWidth; i++)
					m_Pixels[(y + j) * m_Width + x + i] = colors[j * blockWidth + i];
		}

		public Color32[] GetPixels32()
		{
			Color32[] res = new Color32[m_Pixels.Length];
			for (int i = 0; i < res.Length; i++) res[i] = m_Pixels[i];
			return res;
		}
		public void SetPixels32(Color32[] colors)
		{
			if (colors == null || colors.Length != m_Pixels.Length) throw new ArgumentException("Texture2D.SetPixels32: array size does not match the texture");
			for (int i = 0; i < colors.Length; i++) m_Pixels[i] = colors[i];
		}

		/// <summary>
		/// Unity's Apply uploads changed pixels to the GPU, and with makeNoLongerReadable true
		/// frees the CPU copy so later reads fail; this stub has no GPU copy, so all three
		/// overloads do nothing and the pixels stay readable.
		/// </summary>
		public void Apply() { }
		public void Apply(bool updateMipmaps) { }
		public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }

		public bool Resize(int width, int height) { Allocate(width, height); return true; }
		public bool Reinitialize(int width, int height) { Allocate(width, height); return true; }
	}

	public enum SpriteMeshType { FullRect = 0, Tight = 1 }

	public class Sprite : Object
	{
		[SerializeField] private Texture2D m_Texture;
		[SerializeField] private Rect m_Rect;
		[SerializeField] private Vector2 m_Pivot;
		[SerializeField] private float m_PixelsPerUnit = 100f;
		[SerializeField] private Vector4 m_Border;

		private Sprite() { }

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return Create(texture, rect, pivot, 100f, 0, SpriteMeshType.Tight, Vector4.zero); }
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) { return Create(texture, rect, pivot, pixelsPerUnit, 0, SpriteMeshType.Tight, Vector4.zero); }
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude) { return Create(texture, rect, pivot, pixelsPerUnit, extrude, SpriteMeshType.Tight, Vector4.zero); }
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType) { return Create(texture, rect, pivot, pixelsPerUnit, extrude, meshType, Vector4.zero); }
		/// <summary>pivot is normalised (0..1) over rect, as in Unity.</summary>
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border)
		{
			Sprite s = new Sprite();
			s.m_Texture = texture;
			s.m_Rect = rect;
			s.m_Pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
			s.m_PixelsPerUnit = pixelsPerUnit;
			s.m_Border = border;
			s.name = texture != null ? texture.name : "";
			return s;
		}

		public Texture2D texture { get { return m_Texture; } }
		public Rect rect { get { return m_Rect; } }
		public Rect textureRect { get { return m_Rect; } }
		public Vector2 textureRectOffset { get { return Vector2.zero; } }
		/// <summary>Pivot in pixels from the rect's lower-left corner.</summary>
		public Vector2 pivot { get { return m_Pivot; } }
		public float pixelsPerUnit { get { return m_PixelsPerUnit; } }
		/// <summary>Left, bottom, right, top borders in pixels.</summary>
		public Vector4 border { get { return m_Border; } }
		public bool packed { get { return false; } }

		public Bounds bounds
		{
			get
			{
				Vector2 size = m_Rect.size / m_PixelsPerUnit;
				Vector2 center = (m_Rect.size * 0.5f - m_Pivot) / m_PixelsPerUnit;
				return new Bounds(new Vector3(center.x, center.y, 0f), new Vector3(size.x, size.y, 0.2f));
			}
		}
	}

	// ---------------------------------------------------------------- meshes

	public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }

	public sealed class Mesh : Object
	{
		private sealed class SubMesh
		{
			public int[] Indices = new int[0];
			public MeshTopology Topology = MeshTopology.Triangles;
		}

		[NonSerialized] private Vector3[] m_Vertices = new Vector3[0];
		[NonSerialized] private Vector3[] m_Normals = new Vector3[0];
		[NonSerialized] private Vector4[] m_Tangents = new Vector4[0];
		[NonSerialized] private Color[] m_Colors = new Color[0];
		[NonSerialized] private Vector2[][] m_UVs = { new Vector2[0], new Vector2[0], new Vector2[0], new Vector2[0] };
		[NonSerialized] private List<SubMesh> m_SubMeshes = new List<SubMesh> { new SubMesh() };
		[NonSerialized] private Bounds m_Bounds;
		[NonSerialized] private bool m_Dynamic;

		public Mesh() { name = ""; }

		internal void CopyFrom(Mesh src)
		{
			m_Vertices = (Vector3[])src.m_Vertices.Clone();
			m_Normals = (Vector3[])src.m_Normals.Clone();
			m_Tangents = (Vector4[])src.m_Tangents.Clone();
			m_Colors = (Color[])src.m_Colors.Clone();
			for (int i = 0; i < m_UVs.Length; i++) m_UVs[i] = (Vector2[])src.m_UVs[i].Clone();
			m_SubMeshes = new List<SubMesh>();
			foreach (SubMesh s in src.m_SubMeshes)
				m_SubMeshes.Add(new SubMesh { Indices = (int[])s.Indices.Clone(), Topology = s.Topology });
			m_Bounds = src.m_Bounds;
		}

		public bool isReadable { get { return true; } }
		public int vertexCount { get { return m_Vertices.Length; } }

		private int MaxIndex()
		{
			int max = -1;
			foreach (SubMesh s in m_SubMeshes)
				foreach (int i in s.Indices)
					if (i > max) max = i;
			return max;
		}

		public Vector3[] vertices
		{
			get { return (Vector3[])m_Vertices.Clone(); }
			set
			{
				Vector3[] v = value ?? new Vector3[0];
				if (v.Length <= MaxIndex())
				{
					Debug.LogError("Mesh.vertices is too small. The supplied vertex array has less vertices than are referenced by the triangles array.");
					return;
				}
				m_Vertices = (Vector3[])v.Clone();
			}
		}

		private T[] Channel<T>(T[] value, string channelName)
		{
			if (value == null || value.Length == 0) return new T[0];
			if (value.Length != m_Vertices.Length)
			{
				Debug.LogError("Mesh." + channelName + " is out of bounds. The supplied array needs to be the same size as the Mesh.vertices array.");
				return null;
			}
			return (T[])value.Clone();
		}

		public Vector3[] normals
		{
			get { return (Vector3[])m_Normals.Clone(); }
			set { Vector3[] c = Channel(value, "normals"); if (c != null) m_Normals = c; }
		}

		public Vector4[] tangents
		{
			get { return (Vector4[])m_Tangents.Clone(); }
			set { Vector4[] c = Channel(value, "tangents"); if (c != null) m_Tangents = c; }
		}

		public Color[] colors
		{
			get { return (Color[])m_Colors.Clone(); }
			set { Color[] c = Channel(value, "colors"); if (c != null) m_Colors = c; }
		}

		public Color32[] colors32
		{
			get
			{
				Color32[] res = new Color32[m_Colors.Length];
				for (int i = 0; i < res.Length; i++) res[i] = m_Colors[i];
				return res;
			}
			set
			{
				Color32[] c = Channel(value, "colors32");
				if (c == null) return;
				m_Colors = new Color[c.Length];
				for (int i = 0; i < c.Length; i++) m_Colors[i] = c[i];
			}
		}

		private Vector2[] GetUV(int channel) { return (Vector2[])m_UVs[channel].Clone(); }
		private void SetUV(int channel, Vector2[] value)
		{
			Vector2[] c = Channel(value, channel == 0 ? "uv" : "uv" + (channel + 1));
			if (c != null) m_UVs[channel] = c;
		}

		public Vector2[] uv { get { return GetUV(0); } set { SetUV(0, value); } }
		public Vector2[] uv2 { get { return GetUV(1); } set { SetUV(1, value); } }
		public Vector2[] uv3 { get { return GetUV(2); } set { SetUV(2, value); } }
		public Vector2[] uv4 { get { return GetUV(3); } set { SetUV(3, value); } }

		public int subMeshCount
		{
			get { return m_SubMeshes.Count; }
			set
			{
				if (value < 0) throw new ArgumentOutOfRangeException("value");
				while (m_SubMeshes.Count > value) m_SubMeshes.RemoveAt(m_SubMeshes.Count - 1);
				while (m_SubMeshes.Count < value) m_SubMeshes.Add(new SubMesh());
			}
		}

		/// <summary>All sub-meshes' triangles, one after the other.</summary>
		public int[] triangles
		{
			get
			{
				List<int> all = new List<int>();
				foreach (SubMesh s in m_SubMeshes)
					if (s.Topology == MeshTopology.Triangles) all.AddRange(s.Indices);
				return all.ToArray();
			}
			set
			{
				int[] t = value ?? new int[0];
				if (!CheckIndices(t, "triangles")) return;
				m_SubMeshes = new List<SubMesh> { new SubMesh { Indices = (int[])t.Clone() } };
				RecalculateBounds();
			}
		}

		private bool CheckIndices(int[] indices, string what)
		{
			foreach (int i in indices)
			{
				if (i < 0 || i >= m_Vertices.Length)
				{
					Debug.LogError("Failed setting " + what + ". Some indices are referencing out of bounds vertices. IndexCount: " + indices.Length + ", VertexCount: " + m_Vertices.Length);
					return false;
				}
			}
			return true;
		}

		private SubMesh GetSubMesh(int submesh)
		{
			if (submesh < 0 || submesh >= m_SubMeshes.Count) throw new IndexOutOfRangeException("Failed getting triangles. Submesh index is out of bounds.");
			return m_SubMeshes[submesh];
		}

		public int[] GetTriangles(int submesh)
		{
			SubMesh s = GetSubMesh(submesh);
			return s.Topology == MeshTopology.Triangles ? (int[])s.Indices.Clone() : new int[0];
		}

		public void GetTriangles(List<int> triangles, int submesh) { triangles.Clear(); triangles.AddRange(GetTriangles(submesh)); }

		public int[] GetIndices(int submesh) { return (int[])GetSubMesh(submesh).Indices.Clone(); }
		public void GetIndices(List<int> indices, int submesh) { indices.Clear(); indices.AddRange(GetIndices(submesh)); }
		public MeshTopology GetTopology(int submesh) { return GetSubMesh(submesh).Topology; }
		public uint GetIndexCount(int submesh) { return (uint)GetSubMesh(submesh).Indices.Length; }

		public void SetTriangles(int[] triangles, int submesh) { SetIndices(triangles, MeshTopology.Triangles, submesh, true); }
		public void SetTriangles(int[] triangles, int submesh, bool calculateBounds) { SetIndices(triangles, MeshTopology.Triangles, submesh, calculateBounds); }
		public void SetTriangles(List<int> triangles, int submesh) { SetIndices(triangles.ToArray(), MeshTopology.Triangles, submesh, true); }
		public void SetTriangles(List<int> triangles, int submesh, bool calculateBounds) { SetIndices(triangles.ToArray(), MeshTopology.Triangles, submesh, calculateBounds); }

		public void SetIndices(int[] indices, MeshTopology topology, int submesh) { SetIndices(indices, topology, submesh, true); }
		public void SetIndices(int[] indices, MeshTopology topology, int submesh, bool calculateBounds)
		{
			if (submesh < 0 || submesh >= m_SubMeshes.Count)
			{
				Debug.LogError("Failed setting triangles. Submesh index is out of bounds.");
				return;
			}
			int[] t = indices ?? new int[0];
			if (!CheckIndices(t, "triangles")) return;
			m_SubMeshes[submesh] = new SubMesh { Indices = (int[])t.Clone(), Topology = topology };
			if (calculateBounds) RecalculateBounds();
		}

		public void SetVertices(List<Vector3> inVertices) { vertices = inVertices.ToArray(); }
		public void SetNormals(List<Vector3> inNormals) { normals = inNormals.ToArray(); }
		public void SetTangents(List<Vector4> inTangents) { tangents = inTangents.ToArray(); }
		public void SetColors(List<Color> inColors) { colors = inColors.ToArray(); }
		public void SetColors(List<Color32> inColors) { colors32 = inColors.ToArray(); }
		public void SetUVs(int channel, List<Vector2> uvs) { SetUV(channel, uvs.ToArray()); }

		public void GetVertices(List<Vector3> vertices) { vertices.Clear(); vertices.AddRange(m_Vertices); }
		public void GetNormals(List<Vector3> normals) { normals.Clear(); normals.AddRange(m_Normals); }
		public void GetColors(List<Color> colors) { colors.Clear(); colors.AddRange(m_Colors); }
		public void GetUVs(int channel, List<Vector2> uvs) { uvs.Clear(); uvs.AddRange(m_UVs[channel]); }

		public Bounds bounds { get { return m_Bounds; } set { m_Bounds = value; } }

		public void Clear() { Clear(true); }
		/// <summary>
		/// Unity keeps the vertex attribute layout when keepVertexLayout is true; this stub ignores
		/// the flag and empties every channel, leaves one empty sub-mesh and resets the bounds
		/// either way.
		/// </summary>
		public void Clear(bool keepVertexLayout)
		{
			m_Vertices = new Vector3[0];
			m_Normals = new Vector3[0];
			m_Tangents = new Vector4[0];
			m_Colors = new Color[0];
			for (int i = 0; i < m_UVs.Length; i++) m_UVs[i] = new Vector2[0];
			m_SubMeshes = new List<SubMesh> { new SubMesh() };
			m_Bounds = new Bounds();
		}

		public void MarkDynamic() { m_Dynamic = true; }
		/// <summary>
		/// Unity's UploadMeshData sends the mesh to the GPU and, with markNoLongerReadable true,
		/// makes it unreadable; this stub does nothing, so isReadable stays true and every getter
		/// still works.
		/// </summary>
		public void UploadMeshData(bool markNoLongerReadable) { }

		public void RecalculateBounds()
		{
			if (m_Vertices.Length == 0) { m_Bounds = new Bounds(); return; }
			Vector3 min = m_Vertices[0], max = m_Vertices[0];
			for (int i = 1; i < m_Vertices.Length; i++)
			{
				min = Vector3.Min(min, m_Vertices[i]);
				max = Vector3.Max(max, m_Vertices[i]);
			}
			Bounds b = new Bounds();
			b.SetMinMax(min, max);
			m_Bounds = b;
		}

		/// <summary>Each vertex gets the sum of its triangles' face normals, weighted by area, normalised.</summary>
		public void RecalculateNormals()
		{
			Vector3[] n = new Vector3[m_Vertices.Length];
			foreach (SubMesh s in m_SubMeshes)
			{
				if (s.Topology != MeshTopology.Triangles) continue;
				int[] t = s.Indices;
				for (int i = 0; i + 2 < t.Length; i += 3)
				{
					Vector3 a = m_Vertices[t[i]], b = m_Vertices[t[i + 1]], c = m_Vertices[t[i + 2]];
					Vector3 face = Vector3.Cross(b - a, c - a);
					n[t[i]] += face;
					n[t[i + 1]] += face;
					n[t[i + 2]] += face;
				}
			}
			for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
			m_Normals = n;
		}
	}

	// ---------------------------------------------------------------- gizmos (editor drawing: nothing is drawn)

	public static class Gizmos
	{
		public static Color color { get; set; } = Color.white;
		public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

		public static void DrawLine(Vector3 from, Vector3 to) { }
		public static void DrawRay(Vector3 from, Vector3 direction) { }
		public static void DrawRay(Ray r) { }
		public static void DrawSphere(Vector3 center, float radius) { }
		public static void DrawWireSphere(Vector3 center, float radius) { }
		public static void DrawCube(Vector3 center, Vector3 size) { }
		public static void DrawWireCube(Vector3 center, Vector3 size) { }
	}

	// ---------------------------------------------------------------- particles

	public enum ParticleSystemCurveMode { Constant = 0, Curve = 1, TwoCurves = 2, TwoConstants = 3 }

	public class ParticleSystem : Component
	{
		[Serializable]
		public struct MinMaxCurve
		{
			[SerializeField] private ParticleSystemCurveMode m_Mode;
			[SerializeField] private float m_CurveMultiplier;
			[SerializeField] private AnimationCurve m_CurveMin;
			[SerializeField] private AnimationCurve m_CurveMax;
			[SerializeField] private float m_ConstantMin;
			[SerializeField] private float m_ConstantMax;

			public MinMaxCurve(float constant)
			{
				m_Mode = ParticleSystemCurveMode.Constant;
				m_CurveMultiplier = 0f;
				m_CurveMin = null;
				m_CurveMax = null;
				m_ConstantMin = 0f;
				m_ConstantMax = constant;
			}

			public MinMaxCurve(float min, float max)
			{
				m_Mode = ParticleSystemCurveMode.TwoConstants;
				m_CurveMultiplier = 0f;
				m_CurveMin = null;
				m_CurveMax = null;
				m_ConstantMin = min;
				m_ConstantMax = max;
			}

			public MinMaxCurve(float multiplier, AnimationCurve curve)
			{
				m_Mode = ParticleSystemCurveMode.Curve;
				m_CurveMultiplier = multiplier;
				m_CurveMin = null;
				m_CurveMax = curve;
				m_ConstantMin = 0f;
				m_ConstantMax = 0f;
			}

			public ParticleSystemCurveMode mode { get { return m_Mode; } set { m_Mode = value; } }
			public float constant { get { return m_ConstantMax; } set { m_ConstantMax = value; } }
			public float constantMin { get { return m_ConstantMin; } set { m_ConstantMin = value; } }
			public float constantMax { get { return m_ConstantMax; } set { m_ConstantMax = value; } }
			public float curveMultiplier { get { return m_CurveMultiplier; } set { m_CurveMultiplier = value; } }
			public AnimationCurve curve { get { return m_CurveMax; } set { m_CurveMax = value; } }
			public AnimationCurve curveMin { get { return m_CurveMin; } set { m_CurveMin = value; } }
			public AnimationCurve curveMax { get { return m_CurveMax; } set { m_CurveMax = value; } }

			public float Evaluate(float time) { return Evaluate(time, 1f); }
			public float Evaluate(float time, float lerpFactor)
			{
				switch (m_Mode)
				{
					case ParticleSystemCurveMode.Constant: return m_ConstantMax;
					case ParticleSystemCurveMode.TwoConstants: return Mathf.Lerp(m_ConstantMin, m_ConstantMax, lerpFactor);
					case ParticleSystemCurveMode.TwoCurves:
						return Mathf.Lerp(m_CurveMin != null ? m_CurveMin.Evaluate(time) : 0f, m_CurveMax != null ? m_CurveMax.Evaluate(time) : 0f, lerpFactor) * m_CurveMultiplier;
					default: return (m_CurveMax != null ? m_CurveMax.Evaluate(time) : 0f) * m_CurveMultiplier;
				}
			}

			public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
		}

		[Serializable]
		public struct Burst
		{
			[SerializeField] private float m_Time;
			[SerializeField] private MinMaxCurve m_Count;
			[SerializeField] private int m_RepeatCount;
			[SerializeField] private float m_RepeatInterval;

			public Burst(float _time, short _count) : this(_time, new MinMaxCurve(_count)) { }
			public Burst(float _time, short _minCount, short _maxCount) : this(_time, new MinMaxCurve(_minCount, _maxCount)) { }
			public Burst(float _time, MinMaxCurve _count)
			{
				m_Time = _time;
				m_Count = _count;
				m_RepeatCount = 0;
				m_RepeatInterval = 0f;
			}

			public float time { get { return m_Time; } set { m_Time = value; } }
			public MinMaxCurve count { get { return m_Count; } set { m_Count = value; } }
			public short minCount { get { return (short)m_Count.constantMin; } set { m_Count.constantMin = value; } }
			public short maxCount { get { return (short)m_Count.constantMax; } set { m_Count.constantMax = value; } }
			public int cycleCount { get { return m_RepeatCount + 1; } set { m_RepeatCount = value - 1; } }
			public float repeatInterval { get { return m_RepeatInterval; } set { m_RepeatInterval = value; } }
		}

		public struct EmissionModule
		{
			private readonly ParticleSystem m_System;
			internal EmissionModule(ParticleSystem system) { m_System = system; }

			public bool enabled { get { return m_System.m_EmissionEnabled; } set { m_System.m_EmissionEnabled = value; } }
			public MinMaxCurve rateOverTime { get { return m_System.m_RateOverTime; } set { m_System.m_RateOverTime = value; } }
			public int burstCount { get { return m_System.m_Bursts.Length; } set { Array.Resize(ref m_System.m_Bursts, value); } }

			public Burst GetBurst(int index)
			{
				if (index < 0 || index >= m_System.m_Bursts.Length) throw new IndexOutOfRangeException("Burst index out of bounds");
				return m_System.m_Bursts[index];
			}
			public void SetBurst(int index, Burst burst)
			{
				if (index < 0 || index >= m_System.m_Bursts.Length) throw new IndexOutOfRangeException("Burst index out of bounds");
				m_System.m_Bursts[index] = burst;
			}
			public void SetBursts(Burst[] bursts) { m_System.m_Bursts = bursts != null ? (Burst[])bursts.Clone() : new Burst[0]; }
			public int GetBursts(Burst[] bursts)
			{
				int n = Math.Min(bursts.Length, m_System.m_Bursts.Length);
				Array.Copy(m_System.m_Bursts, bursts, n);
				return n;
			}
		}

		[SerializeField] private bool m_EmissionEnabled = true;
		[SerializeField] private MinMaxCurve m_RateOverTime = new MinMaxCurve(10f);
		[SerializeField] private Burst[] m_Bursts = new Burst[0];
		[NonSerialized] private bool m_Playing;
		[NonSerialized] private bool m_Paused;
		[NonSerialized] private int m_ParticleCount;

		public EmissionModule emission { get { return new EmissionModule(this); } }

		public bool isPlaying { get { return m_Playing && !m_Paused; } }
		public bool isPaused { get { return m_Paused; } }
		public bool isStopped { get { return !m_Playing && !m_Paused; } }
		public bool isEmitting { get { return m_Playing && !m_Paused && m_EmissionEnabled; } }
		/// <summary>Particles emitted since the last Clear: nothing is simulated, so none die.</summary>
		public int particleCount { get { return m_ParticleCount; } }

		private IEnumerable<ParticleSystem> Systems(bool withChildren)
		{
			if (!withChildren) return new[] { this };
			return GetComponentsInChildren<ParticleSystem>(true);
		}

		public void Play() { Play(true); }
		public void Play(bool withChildren) { foreach (ParticleSystem p in Systems(withChildren)) { p.m_Playing = true; p.m_Paused = false; } }
		public void Stop() { Stop(true); }
		public void Stop(bool withChildren) { foreach (ParticleSystem p in Systems(withChildren)) { p.m_Playing = false; p.m_Paused = false; } }
		public void Pause() { Pause(true); }
		public void Pause(bool withChildren) { foreach (ParticleSystem p in Systems(withChildren)) if (p.m_Playing) p.m_Paused = true; }
		public void Clear() { Clear(true); }
		public void Clear(bool withChildren) { foreach (ParticleSystem p in Systems(withChildren)) p.m_ParticleCount = 0; }
		/// <summary>
		/// Particles never die here, so once Emit has added any, IsAlive stays true after Stop
		/// until Clear sets the count back to 0; in Unity it turns false once the last particle has
		/// died.
		/// </summary>
		public bool IsAlive() { return m_Playing || m_ParticleCount > 0; }
		/// <summary>
		/// Unity's Simulate fast-forwards the system by t seconds, emitting and ageing particles;
		/// this stub does nothing, so particleCount and the play state stay as they were.
		/// </summary>
		public void Simulate(float t) { }
		public void Emit(int count) { if (count > 0) m_ParticleCount += count; }
	}

	public struct ParticleCollisionEvent
	{
		public Vector3 intersection { get; set; }
		public Vector3 normal { get; set; }
		public Vector3 velocity { get; set; }
		public Component colliderComponent { get; set; }
	}

	/// <summary>No particles are simulated, so no particle ever collides.</summary>
	public static class ParticlePhysicsExtensions
	{
		public static int GetSafeCollisionEventSize(this ParticleSystem ps) { return 0; }
		public static int GetCollisionEvents(this ParticleSystem ps, GameObject go, ParticleCollisionEvent[] collisionEvents) { return 0; }
		public static int GetCollisionEvents(this ParticleSystem ps, GameObject go, List<ParticleCollisionEvent> collisionEvents) { collisionEvents.Clear(); return 0; }
	}

	// ---------------------------------------------------------------- animation

	public enum WrapMode { Once = 1, Loop = 2, PingPong = 4, Default = 0, ClampForever = 8, Clamp = 1 }

	[Serializable]
	public struct Keyframe
	{
		[SerializeField] private float m_Time;
		[SerializeField] private float m_Value;
		[SerializeField] private float m_InTangent;
		[SerializeField] private float m_OutTangent;

		public Keyframe(float time, float value) { m_Time = time; m_Value = value; m_InTangent = 0f; m_OutTangent = 0f; }
		public Keyframe(float time, float value, float inTangent, float outTangent) { m_Time = time; m_Value = value; m_InTangent = inTangent; m_OutTangent = outTangent; }

		public float time { get { return m_Time; } set { m_Time = value; } }
		public float value { get { return m_Value; } set { m_Value = value; } }
		public float inTangent { get { return m_InTangent; } set { m_InTangent = value; } }
		public float outTangent { get { return m_OutTangent; } set { m_OutTangent = value; } }
	}

	[Serializable]
	public class AnimationCurve
	{
		[SerializeField] private Keyframe[] m_Keys = new Keyframe[0];
		[SerializeField] private WrapMode m_PreWrapMode = WrapMode.ClampForever;
		[SerializeField] private WrapMode m_PostWrapMode = WrapMode.ClampForever;

		public AnimationCurve() { }
		public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

		public Keyframe[] keys
		{
			get { return (Keyframe[])m_Keys.Clone(); }
			set
			{
				m_Keys = value != null ? (Keyframe[])value.Clone() : new Keyframe[0];
				Array.Sort(m_Keys, (a, b) => a.time.CompareTo(b.time));
			}
		}

		public Keyframe this[int index] { get { return m_Keys[index]; } }
		public int length { get { return m_Keys.Length; } }
		public WrapMode preWrapMode { get { return m_PreWrapMode; } set { m_PreWrapMode = value; } }
		public WrapMode postWrapMode { get { return m_PostWrapMode; } set { m_PostWrapMode = value; } }

		public int AddKey(float time, float value) { return AddKey(new Keyframe(time, value)); }
		public int AddKey(Keyframe key)
		{
			for (int i = 0; i < m_Keys.Length; i++) if (m_Keys[i].time == key.time) return -1;
			List<Keyframe> list = new List<Keyframe>(m_Keys);
			list.Add(key);
			keys = list.ToArray();
			return Array.IndexOf(m_Keys, key);
		}

		public int MoveKey(int index, Keyframe key)
		{
			List<Keyframe> list = new List<Keyframe>(m_Keys);
			list.RemoveAt(index);
			list.Add(key);
			keys = list.ToArray();
			return Array.IndexOf(m_Keys, key);
		}

		public void RemoveKey(int index)
		{
			List<Keyframe> list = new List<Keyframe>(m_Keys);
			list.RemoveAt(index);
			m_Keys = list.ToArray();
		}

		private static float WrapTime(float t, float start, float end, WrapMode mode)
		{
			float len = end - start;
			if (len <= 0f) return start;
			if (mode == WrapMode.Loop) return start + Mathf.Repeat(t - start, len);
			if (mode == WrapMode.PingPong) return start + Mathf.PingPong(t - start, len);
			return Mathf.Clamp(t, start, end);
		}

		/// <summary>Cubic Hermite between keys with their tangents, as in Unity.</summary>
		public float Evaluate(float time)
		{
			int n = m_Keys.Length;
			if (n == 0) return 0f;
			if (n == 1) return m_Keys[0].value;
			float start = m_Keys[0].time, end = m_Keys[n - 1].time;
			if (time < start) time = WrapTime(time, start, end, m_PreWrapMode);
			else if (time > end) time = WrapTime(time, start, end, m_PostWrapMode);
			if (time <= start) return m_Keys[0].value;
			if (time >= end) return m_Keys[n - 1].value;

			int k = 0;
			while (k < n - 2 && time >= m_Keys[k + 1].time) k++;
			Keyframe k0 = m_Keys[k], k1 = m_Keys[k + 1];
			float dt = k1.time - k0.time;
			if (dt <= 0f) return k1.value;
			if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent)) return k0.value;
			float t = (time - k0.time) / dt;
			float m0 = k0.outTangent * dt, m1 = k1.inTangent * dt;
			float t2 = t * t, t3 = t2 * t;
			float a = 2f * t3 - 3f * t2 + 1f;
			float b = t3 - 2f * t2 + t;
			float c = t3 - t2;
			float d = -2f * t3 + 3f * t2;
			return a * k0.value + b * m0 + c * m1 + d * k1.value;
		}

		public static AnimationCurve Constant(float timeStart, float timeEnd, float value)
		{
			return new AnimationCurve(new Keyframe(timeStart, value, 0f, 0f), new Keyframe(timeEnd, value, 0f, 0f));
		}

		public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			if (timeStart == timeEnd) return new AnimationCurve(new Keyframe(timeStart, valueStart));
			float tangent = (valueEnd - valueStart) / (timeEnd - timeStart);
			return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, tangent), new Keyframe(timeEnd, valueEnd, tangent, 0f));
		}

		public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			if (timeStart == timeEnd) return new AnimationCurve(new Keyframe(timeStart, valueStart));
			return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, 0f), new Keyframe(timeEnd, valueEnd, 0f, 0f));
		}
	}

	public enum GradientMode { Blend = 0, Fixed = 1 }

	[Serializable]
	public struct GradientColorKey
	{
		public Color color;
		public float time;
		public GradientColorKey(Color col, float time) { color = col; this.time = time; }
	}

	[Serializable]
	public struct GradientAlphaKey
	{
		public float alpha;
		public float time;
		public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
	}

	[Serializable]
	public class Gradient
	{
		[SerializeField] private GradientColorKey[] m_ColorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
		[SerializeField] private GradientAlphaKey[] m_AlphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };
		[SerializeField] private GradientMode m_Mode = GradientMode.Blend;

		public GradientColorKey[] colorKeys
		{
			get { return (GradientColorKey[])m_ColorKeys.Clone(); }
			set { m_ColorKeys = Sorted(value, k => k.time); }
		}

		public GradientAlphaKey[] alphaKeys
		{
			get { return (GradientAlphaKey[])m_AlphaKeys.Clone(); }
			set { m_AlphaKeys = Sorted(value, k => k.time); }
		}

		public GradientMode mode { get { return m_Mode; } set { m_Mode = value; } }

		public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
		{
			this.colorKeys = colorKeys;
			this.alphaKeys = alphaKeys;
		}

		private static T[] Sorted<T>(T[] keys, Func<T, float> time)
		{
			T[] res = keys != null ? (T[])keys.Clone() : new T[0];
			Array.Sort(res, (a, b) => time(a).CompareTo(time(b)));
			return res;
		}

		private float Sample<T>(T[] keys, Func<T, float> time, Func<T, float> value, float t)
		{
			if (keys.Length == 0) return 1f;
			if (t <= time(keys[0])) return value(keys[0]);
			for (int i = 1; i < keys.Length; i++)
			{
				if (t <= time(keys[i]))
				{
					if (m_Mode == GradientMode.Fixed) return value(keys[i]);
					float span = time(keys[i]) - time(keys[i - 1]);
					float f = span > 0f ? (t - time(keys[i - 1])) / span : 1f;
					return value(keys[i - 1]) + (value(keys[i]) - value(keys[i - 1])) * f;
				}
			}
			return value(keys[keys.Length - 1]);
		}

		/// <summary>Colour and alpha each interpolated between the keys around time.</summary>
		public Color Evaluate(float time)
		{
			return new Color(
				Sample(m_ColorKeys, k => k.time, k => k.color.r, time),
				Sample(m_ColorKeys, k => k.time, k => k.color.g, time),
				Sample(m_ColorKeys, k => k.time, k => k.color.b, time),
				Sample(m_AlphaKeys, k => k.time, k => k.alpha, time));
		}
	}

	public class AnimationClip : Object
	{
		[SerializeField] private float m_Length;
		[SerializeField] private float m_FrameRate = 60f;
		[SerializeField] private WrapMode m_WrapMode = WrapMode.Default;

		public AnimationClip() { name = ""; }

		/// <summary>The clip lasts until the last key of any curve set on it, as in Unity.</summary>
		public float length { get { return m_Length; } }
		public float frameRate { get { return m_FrameRate; } set { m_FrameRate = value; } }
		public WrapMode wrapMode { get { return m_WrapMode; } set { m_WrapMode = value; } }
		public bool isLooping { get { return m_WrapMode == WrapMode.Loop; } }

		/// <summary>
		/// Unity's SetCurve stores the curve so a legacy clip animates that property at
		/// relativePath; this stub keeps no curve and ignores path, type and property, and only
		/// raises length to the time of the curve's last key.
		/// </summary>
		public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve)
		{
			if (curve != null && curve.length > 0)
				m_Length = Math.Max(m_Length, curve[curve.length - 1].time);
		}
	}

	public struct AnimatorClipInfo
	{
		private AnimationClip m_Clip;
		private float m_Weight;
		internal AnimatorClipInfo(AnimationClip clip, float weight) { m_Clip = clip; m_Weight = weight; }
		public AnimationClip clip { get { return m_Clip; } }
		public float weight { get { return m_Weight; } }
	}

	public struct AnimatorStateInfo
	{
		private int m_Name;
		private int m_FullPath;
		private float m_NormalizedTime;
		private float m_Length;
		private float m_Speed;
		private bool m_Loop;

		internal AnimatorStateInfo(int shortName, int fullPath, float normalizedTime, float length, float speed, bool loop)
		{
			m_Name = shortName;
			m_FullPath = fullPath;
			m_NormalizedTime = normalizedTime;
			m_Length = length;
			m_Speed = speed;
			m_Loop = loop;
		}

		public bool IsName(string name)
		{
			int hash = Animator.StringToHash(name);
			return hash == m_Name || hash == m_FullPath;
		}
		/// <summary>
		/// Unity matches IsTag and tagHash against the tag given to the state in the controller;
		/// states here have no tags, so IsTag is always false and tagHash 0.
		/// </summary>
		public bool IsTag(string tag) { return false; }
		public int shortNameHash { get { return m_Name; } }
		public int fullPathHash { get { return m_FullPath; } }
		public int nameHash { get { return m_FullPath; } }
		public int tagHash { get { return 0; } }
		public float normalizedTime { get { return m_NormalizedTime; } }
		public float length { get { return m_Length; } }
		public float speed { get { return m_Speed; } }
		/// <summary>
		/// Unity returns the state's speed multiplier parameter; this stub has none, so it is fixed
		/// at 1 and only speed scales playback.
		/// </summary>
		public float speedMultiplier { get { return 1f; } }
		public bool loop { get { return m_Loop; } }
	}

	/// <summary>
	/// Holds the state each layer plays and moves its normalised time on with Time.time while the
	/// animator is active and enabled (and by Update). No controller graph is evaluated: a state plays
	/// until another is started; a state's clip is the clip registered for it by name, else a 1 s clip.
	/// </summary>
	public class Animator : Behaviour
	{
		private sealed class Layer
		{
			public int Hash;
			public string Name = "";
			public float NormalizedTime;
			public float LastTime;
			public AnimationClip Clip;
		}

		[SerializeField] private float m_Speed = 1f;
		[SerializeField] private AnimationClip[] m_Clips = new AnimationClip[0];
		[NonSerialized] private Dictionary<int, Layer> layers = new Dictionary<int, Layer>();
		[NonSerialized] private Dictionary<int, AnimationClip> defaultClips = new Dictionary<int, AnimationClip>();
		[NonSerialized] private Dictionary<string, float> floats = new Dictionary<string, float>();
		[NonSerialized] private Dictionary<string, int> ints = new Dictionary<string, int>();
		[NonSerialized] private Dictionary<string, bool> bools = new Dictionary<string, bool>();

		private static readonly uint[] crcTable = MakeCrcTable();

		private static uint[] MakeCrcTable()
		{
			uint[] table = new uint[256];
			for (uint i = 0; i < 256; i++)
			{
				uint c = i;
				for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
				table[i] = c;
			}
			return table;
		}

		/// <summary>CRC32 of the name, as Unity hashes state and parameter names.</summary>
		public static int StringToHash(string name)
		{
			if (name == null) name = "";
			uint crc = 0xFFFFFFFFu;
			foreach (byte b in System.Text.Encoding.UTF8.GetBytes(name)) crc = crcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
			return (int)(crc ^ 0xFFFFFFFFu);
		}

		/// <summary>Clips the states play, matched to states by name (a stand-in for the controller's clips).</summary>
		public AnimationClip[] animationClips
		{
			get { return (AnimationClip[])m_Clips.Clone(); }
			set { m_Clips = value != null ? (AnimationClip[])value.Clone() : new AnimationClip[0]; }
		}

		public float speed
		{
			get { return m_Speed; }
			set { SyncAll(); m_Speed = value; }
		}

		/// <summary>
		/// Unity gives the number of layers in the controller; this stub counts only the layers
		/// played or queried so far, with a minimum of 1, so querying only layer 2 gives a
		/// layerCount of 1.
		/// </summary>
		public int layerCount { get { return Math.Max(1, layers.Count); } }

		private static string LayerName(int layer) { return layer == 0 ? "Base Layer" : "Layer " + layer; }

		private AnimationClip ClipFor(int hash, string name)
		{
			foreach (AnimationClip c in m_Clips)
				if (c != null && StringToHash(c.name) == hash) return c;
			AnimationClip clip;
			if (!defaultClips.TryGetValue(hash, out clip))
			{
				clip = new AnimationClip();
				clip.name = name ?? "";
				clip.SetCurve("", typeof(Transform), "", AnimationCurve.Linear(0f, 0f, 1f, 1f));
				defaultClips[hash] = clip;
			}
			return clip;
		}

		private string NameFor(int hash)
		{
			foreach (AnimationClip c in m_Clips)
				if (c != null && StringToHash(c.name) == hash) return c.name;
			return null;
		}

		private Layer GetLayer(int layer)
		{
			Layer l;
			if (!layers.TryGetValue(layer, out l))
			{
				l = new Layer();
				if (layer == 0 && m_Clips.Length > 0 && m_Clips[0] != null) l.Name = m_Clips[0].name;
				l.Hash = StringToHash(l.Name);
				l.Clip = ClipFor(l.Hash, l.Name);
				l.LastTime = Time.time;
				layers[layer] = l;
			}
			return l;
		}

		private void Sync(Layer l)
		{
			float now = Time.time;
			float dt = now - l.LastTime;
			l.LastTime = now;
			if (dt > 0f && isActiveAndEnabled) Advance(l, dt);
		}

		private void SyncAll() { foreach (Layer l in layers.Values) Sync(l); }

		private void Advance(Layer l, float dt)
		{
			float len = l.Clip != null && l.Clip.length > 0f ? l.Clip.length : 1f;
			l.NormalizedTime += dt * m_Speed / len;
		}

		/// <summary>Moves every layer on by deltaTime seconds (times speed).</summary>
		public void Update(float deltaTime)
		{
			SyncAll();
			foreach (Layer l in layers.Values) Advance(l, deltaTime);
		}

		public void Play(string stateName) { Play(stateName, -1, float.NegativeInfinity); }
		public void Play(string stateName, int layer) { Play(stateName, layer, float.NegativeInfinity); }
		public void Play(string stateName, int layer, float normalizedTime) { Start(StringToHash(stateName), stateName, layer, normalizedTime); }
		public void Play(int stateNameHash) { Play(stateNameHash, -1, float.NegativeInfinity); }
		public void Play(int stateNameHash, int layer) { Play(stateNameHash, layer, float.NegativeInfinity); }
		public void Play(int stateNameHash, int layer, float normalizedTime) { Start(stateNameHash, null, layer, normalizedTime); }

		public void CrossFade(string stateName, float normalizedTransitionDuration) { CrossFade(stateName, normalizedTransitionDuration, -1, float.NegativeInfinity); }
		public void CrossFade(string stateName, float normalizedTransitionDuration, int layer) { CrossFade(stateName, normalizedTransitionDuration, layer, float.NegativeInfinity); }
		public void CrossFade(string stateName, float normalizedTransitionDuration, int layer, float normalizedTimeOffset) { Start(StringToHash(stateName), stateName, layer, normalizedTimeOffset); }
		public void CrossFade(int stateHashName, float normalizedTransitionDuration, int layer, float normalizedTimeOffset) { Start(stateHashName, null, layer, normalizedTimeOffset); }

		/// <summary>
		/// Unity's Play and CrossFade take effect at the animator's next update, so state info read
		/// in the same frame still shows the old state; this stub switches at once, and CrossFade
		/// drops its transition duration and acts as Play.
		/// </summary>
		private void Start(int hash, string name, int layer, float normalizedTime)
		{
			Layer l = GetLayer(layer < 0 ? 0 : layer);
			Sync(l);
			bool same = l.Hash == hash;
			if (!same)
			{
				l.Hash = hash;
				l.Name = name ?? NameFor(hash) ?? "";
				l.Clip = ClipFor(hash, l.Name);
			}
			if (!float.IsNegativeInfinity(normalizedTime)) l.NormalizedTime = normalizedTime;
			else if (!same) l.NormalizedTime = 0f;
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			Layer l = GetLayer(layerIndex);
			Sync(l);
			float len = l.Clip != null ? l.Clip.length : 0f;
			return new AnimatorStateInfo(l.Hash, StringToHash(LayerName(layerIndex) + "." + l.Name), l.NormalizedTime, len, m_Speed, l.Clip != null && l.Clip.isLooping);
		}

		/// <summary>Cross-fades switch at once, so there is never a next state.</summary>
		public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo(); }
		public bool IsInTransition(int layerIndex) { return false; }

		public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
		{
			Layer l = GetLayer(layerIndex);
			return new[] { new AnimatorClipInfo(l.Clip, 1f) };
		}
		public AnimatorClipInfo[] GetNextAnimatorClipInfo(int layerIndex) { return new AnimatorClipInfo[0]; }

		public void SetBool(string name, bool value) { bools[name] = value; }
		public bool GetBool(string name) { bool b; return bools.TryGetValue(name, out b) && b; }
		public void SetFloat(string name, float value) { floats[name] = value; }
		/// <summary>
		/// Unity's damped SetFloat moves the value toward the target over dampTime, stepped by
		/// deltaTime; this stub ignores both and stores the target at once.
		/// </summary>
		public void SetFloat(string name, float value, float dampTime, float deltaTime) { floats[name] = value; }
		public float GetFloat(string name) { float f; return floats.TryGetValue(name, out f) ? f : 0f; }
		public void SetInteger(string name, int value) { ints[name] = value; }
		public int GetInteger(string name) { int i; return ints.TryGetValue(name, out i) ? i : 0; }
		/// <summary>
		/// In Unity a trigger resets itself when a transition consumes it; no transitions run here,
		/// so a trigger stays true until ResetTrigger.
		/// </summary>
		public void SetTrigger(string name) { bools[name] = true; }
		public void ResetTrigger(string name) { bools[name] = false; }
	}

	// ---------------------------------------------------------------- canvases

	public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

	public class Canvas : Behaviour
	{
		[SerializeField] private Camera m_Camera;
		[SerializeField] private RenderMode m_RenderMode = RenderMode.ScreenSpaceOverlay;
		[SerializeField] private int m_SortingOrder;
		[SerializeField] private float m_PlaneDistance = 100f;
		[SerializeField] private float m_ScaleFactor = 1f;

		public Camera worldCamera { get { return m_Camera; } set { m_Camera = value; } }
		public RenderMode renderMode { get { return m_RenderMode; } set { m_RenderMode = value; } }
		public int sortingOrder { get { return m_SortingOrder; } set { m_SortingOrder = value; } }
		public float planeDistance { get { return m_PlaneDistance; } set { m_PlaneDistance = value; } }
		public float scaleFactor { get { return m_ScaleFactor; } set { m_ScaleFactor = value; } }
	}

	public class CanvasGroup : Behaviour
	{
		[SerializeField] private float m_Alpha = 1f;
		[SerializeField] private bool m_Interactable = true;
		[SerializeField] private bool m_BlocksRaycasts = true;
		[SerializeField] private bool m_IgnoreParentGroups;

		public float alpha { get { return m_Alpha; } set { m_Alpha = Mathf.Clamp01(value); } }
		public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
		public bool blocksRaycasts { get { return m_BlocksRaycasts; } set { m_BlocksRaycasts = value; } }
		public bool ignoreParentGroups { get { return m_IgnoreParentGroups; } set { m_IgnoreParentGroups = value; } }
	}

	// ---------------------------------------------------------------- terrain, rigidbody

	public class Terrain : Behaviour
	{
		/// <summary>A terrain with no height data is flat: height 0 relative to the terrain.</summary>
		public float SampleHeight(Vector3 worldPosition) { return 0f; }
	}

	/// <summary>Holds physics values; nothing is simulated.</summary>
	public class Rigidbody : Component
	{
		[SerializeField] private bool m_IsKinematic;
		[SerializeField] private bool m_UseGravity = true;
		[SerializeField] private float m_Mass = 1f;
		[NonSerialized] private Vector3 m_Velocity;
		[NonSerialized] private Vector3 m_AngularVelocity;
		[NonSerialized] private bool m_Sleeping;

		public bool isKinematic { get { return m_IsKinematic; } set { m_IsKinematic = value; } }
		public bool useGravity { get { return m_UseGravity; } set { m_UseGravity = value; } }
		public float mass { get { return m_Mass; } set { m_Mass = value; } }
		public Vector3 velocity { get { return m_Velocity; } set { m_Velocity = value; m_Sleeping = false; } }
		public Vector3 angularVelocity { get { return m_AngularVelocity; } set { m_AngularVelocity = value; m_Sleeping = false; } }
		public Vector3 position { get { return transform.position; } set { transform.position = value; } }
		public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }

		public void AddForce(Vector3 force) { AddForce(force, ForceMode.Force); }
		public void AddForce(Vector3 force, ForceMode mode)
		{
			if (m_IsKinematic) return;
			switch (mode)
			{
				case ForceMode.Impulse: m_Velocity += force / m_Mass; break;
				case ForceMode.VelocityChange: m_Velocity += force; break;
				case ForceMode.Force: m_Velocity += force / m_Mass * Time.fixedDeltaTime; break;
				case ForceMode.Acceleration: m_Velocity += force * Time.fixedDeltaTime; break;
			}
			m_Sleeping = false;
		}

		public void AddForceAtPosition(Vector3 force, Vector3 position) { AddForceAtPosition(force, position, ForceMode.Force); }
		/// <summary>
		/// Unity applies a force at a point away from the centre of mass as both force and torque;
		/// this stub ignores the position and changes only velocity, as AddForce does.
		/// </summary>
		public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode) { AddForce(force, mode); }

		public void AddTorque(Vector3 torque) { AddTorque(torque, ForceMode.Force); }
		/// <summary>
		/// Unity's AddTorque changes angularVelocity; this stub only wakes a non-kinematic body and
		/// leaves angularVelocity unchanged.
		/// </summary>
		public void AddTorque(Vector3 torque, ForceMode mode) { if (!m_IsKinematic) m_Sleeping = false; }

		public bool IsSleeping() { return m_Sleeping; }
		public void Sleep() { m_Sleeping = true; m_Velocity = Vector3.zero; m_AngularVelocity = Vector3.zero; }
		public void WakeUp() { m_Sleeping = false; }
		/// <summary>
		/// Unity's MovePosition and MoveRotation move the body during the next physics step; this
		/// stub sets the transform at once.
		/// </summary>
		public void MovePosition(Vector3 position) { transform.position = position; }
		public void MoveRotation(Quaternion rot) { transform.rotation = rot; }
	}
}

namespace UnityEngine.Sprites
{
	public static class DataUtility
	{
		/// <summary>The sprite's rect in its texture as (xMin, yMin, xMax, yMax) UVs.</summary>
		public static Vector4 GetOuterUV(Sprite sprite)
		{
			if (sprite == null || sprite.texture == null) return new Vector4(0f, 0f, 1f, 1f);
			Rect r = sprite.textureRect;
			float w = sprite.texture.width, h = sprite.texture.height;
			return new Vector4(r.xMin / w, r.yMin / h, r.xMax / w, r.yMax / h);
		}

		public static Vector4 GetInnerUV(Sprite sprite)
		{
			if (sprite == null || sprite.texture == null) return new Vector4(0f, 0f, 1f, 1f);
			Rect r = sprite.textureRect;
			Vector4 b = sprite.border;
			float w = sprite.texture.width, h = sprite.texture.height;
			return new Vector4((r.xMin + b.x) / w, (r.yMin + b.y) / h, (r.xMax - b.z) / w, (r.yMax - b.w) / h);
		}

		/// <summary>
		/// Unity returns the transparent margin trimmed from a tightly packed sprite; sprites here
		/// are never packed, so the padding is always zero.
		/// </summary>
		public static Vector4 GetPadding(Sprite sprite) { return Vector4.zero; }
		public static Vector2 GetMinSize(Sprite sprite) { return sprite == null ? Vector2.zero : new Vector2(sprite.border.x + sprite.border.z, sprite.border.y + sprite.border.w); }
	}
}
