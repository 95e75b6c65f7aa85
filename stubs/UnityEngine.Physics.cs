// Stand-in for UnityEngine's colliders (ray casts against sphere, box and mesh-bounds shapes in world space) and Camera (projection from its transform, field of view, aspect and viewport rect).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Collider.Raycast and bounds first drop colliders that are disabled or whose object is
	/// inactive, then defer to three per-shape hooks that SphereCollider, BoxCollider and
	/// MeshCollider override; the base hooks report no hit and a zero-size box at the transform
	/// position. BoxCollider and MeshCollider share the static local-box helpers, which carry world
	/// points into the transform's local space through the inverse matrix, work on an axis-aligned
	/// box there and map the results back out. Camera records each instance by weak reference, so
	/// main and allCameras list the ones still alive and active-and-enabled, in creation order. Its
	/// screen methods go through viewport space, which maps to world space through the transform's
	/// position and rotation together with the field of view or orthographic size.
	/// </summary>
	public class Collider : Component
	{
		[SerializeField] private bool m_Enabled = true;
		[SerializeField] private bool m_IsTrigger;

		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
		public bool isTrigger { get { return m_IsTrigger; } set { m_IsTrigger = value; } }
		public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }

		private bool Live { get { return m_Enabled && gameObject.activeInHierarchy; } }

		/// <summary>
		/// As in Unity: a disabled or inactive collider is not hit, nor is one the ray starts inside;
		/// the hit must lie within maxDistance of the ray's origin.
		/// </summary>
		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = new RaycastHit();
			if (!Live) return false;
			Vector3 point, normal;
			if (!RaycastShape(ray, out point, out normal)) return false;
			float distance = Vector3.Distance(ray.origin, point);
			if (distance > maxDistance) return false;
			hitInfo.point = point;
			hitInfo.normal = normal;
			hitInfo.distance = distance;
			hitInfo.collider = this;
			return true;
		}

		/// <summary>The point of the collider nearest to position; a point inside is returned as it is.</summary>
		public Vector3 ClosestPoint(Vector3 position) { return ClosestPointOnShape(position); }

		public Vector3 ClosestPointOnBounds(Vector3 position) { return bounds.ClosestPoint(position); }

		/// <summary>World-space box around the collider.</summary>
		public Bounds bounds { get { return Live ? ShapeBounds() : new Bounds(); } }

		internal virtual bool RaycastShape(Ray ray, out Vector3 point, out Vector3 normal)
		{
			point = normal = Vector3.zero;
			return false;
		}

		internal virtual Vector3 ClosestPointOnShape(Vector3 position) { return transform.position; }
		internal virtual Bounds ShapeBounds() { return new Bounds(transform.position, Vector3.zero); }

		/// <summary>Ray against a box given in the local space of m (scale, rotation and position included).</summary>
		internal static bool RaycastLocalBox(Matrix4x4 m, Vector3 center, Vector3 size, Ray ray, out Vector3 point, out Vector3 normal)
		{
			point = normal = Vector3.zero;
			Matrix4x4 inv = m.inverse;
			Vector3 o = inv.MultiplyPoint3x4(ray.origin);
			Vector3 d = inv.MultiplyVector(ray.direction);
			Vector3 lo = center - size * 0.5f, hi = center + size * 0.5f;
			if (o.x > lo.x && o.x < hi.x && o.y > lo.y && o.y < hi.y && o.z > lo.z && o.z < hi.z) return false;
			float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
			int axis = -1;
			float sign = 0f;
			for (int i = 0; i < 3; i++)
			{
				if (Math.Abs(d[i]) < 1e-12f)
				{
					if (o[i] < lo[i] || o[i] > hi[i]) return false;
					continue;
				}
				float t1 = (lo[i] - o[i]) / d[i], t2 = (hi[i] - o[i]) / d[i];
				float s = -1f;
				if (t1 > t2) { float t = t1; t1 = t2; t2 = t; s = 1f; }
				if (t1 > tmin) { tmin = t1; axis = i; sign = s; }
				if (t2 < tmax) tmax = t2;
				if (tmin > tmax) return false;
			}
			if (axis < 0 || tmin < 0f) return false;
			Vector3 local = o + d * tmin;
			Vector3 ln = Vector3.zero;
			ln[axis] = sign;
			point = m.MultiplyPoint3x4(local);
			normal = inv.transpose.MultiplyVector(ln).normalized;
			return true;
		}

		internal static Vector3 ClosestPointLocalBox(Matrix4x4 m, Vector3 center, Vector3 size, Vector3 position)
		{
			Vector3 p = m.inverse.MultiplyPoint3x4(position);
			Vector3 lo = center - size * 0.5f, hi = center + size * 0.5f;
			Vector3 c = new Vector3(Mathf.Clamp(p.x, lo.x, hi.x), Mathf.Clamp(p.y, lo.y, hi.y), Mathf.Clamp(p.z, lo.z, hi.z));
			return m.MultiplyPoint3x4(c);
		}

		internal static Bounds BoundsLocalBox(Matrix4x4 m, Vector3 center, Vector3 size)
		{
			return Renderer.TransformBounds(new Bounds(center, size), m);
		}
	}

	public class SphereCollider : Collider
	{
		[SerializeField] private Vector3 m_Center;
		[SerializeField] private float m_Radius = 0.5f;

		public Vector3 center { get { return m_Center; } set { m_Center = value; } }
		public float radius { get { return m_Radius; } set { m_Radius = value; } }

		private Vector3 WorldCenter { get { return transform.TransformPoint(m_Center); } }

		/// <summary>Scaled by the largest axis of the world scale, as Unity does.</summary>
		private float WorldRadius
		{
			get
			{
				Vector3 s = transform.lossyScale;
				return m_Radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
			}
		}

		internal override bool RaycastShape(Ray ray, out Vector3 point, out Vector3 normal)
		{
			point = normal = Vector3.zero;
			Vector3 c = WorldCenter;
			float r = WorldRadius;
			Vector3 oc = ray.origin - c;
			float b = Vector3.Dot(oc, ray.direction);
			float cc = Vector3.Dot(oc, oc) - r * r;
			if (cc < 0f) return false;
			float disc = b * b - cc;
			if (disc < 0f) return false;
			float t = -b - (float)Math.Sqrt(disc);
			if (t < 0f) return false;
			point = ray.GetPoint(t);
			normal = (point - c).normalized;
			return true;
		}

		internal override Vector3 ClosestPointOnShape(Vector3 position)
		{
			Vector3 c = WorldCenter;
			float r = WorldRadius;
			Vector3 d = position - c;
			if (d.sqrMagnitude <= r * r) return position;
			return c + d.normalized * r;
		}

		internal override Bounds ShapeBounds()
		{
			float r = WorldRadius;
			return new Bounds(WorldCenter, new Vector3(r, r, r) * 2f);
		}
	}

	public class BoxCollider : Collider
	{
		[SerializeField] private Vector3 m_Center;
		[SerializeField] private Vector3 m_Size = Vector3.one;

		public Vector3 center { get { return m_Center; } set { m_Center = value; } }
		public Vector3 size { get { return m_Size; } set { m_Size = value; } }

		internal override bool RaycastShape(Ray ray, out Vector3 point, out Vector3 normal)
		{
			return RaycastLocalBox(transform.localToWorldMatrix, m_Center, m_Size, ray, out point, out normal);
		}

		internal override Vector3 ClosestPointOnShape(Vector3 position) { return ClosestPointLocalBox(transform.localToWorldMatrix, m_Center, m_Size, position); }
		internal override Bounds ShapeBounds() { return BoundsLocalBox(transform.localToWorldMatrix, m_Center, m_Size); }
	}

	/// <summary>Ray casts and closest points use the mesh's bounding box.</summary>
	public class MeshCollider : Collider
	{
		[SerializeField] private Mesh m_Mesh;
		/// <summary>
		/// The convex flag is only stored here, and the ray casts and closest points in this stub
		/// never read it, whereas in Unity a convex MeshCollider collides as the mesh's convex
		/// hull.
		/// </summary>
		[SerializeField] private bool m_Convex;

		public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; } }
		public bool convex { get { return m_Convex; } set { m_Convex = value; } }

		internal override bool RaycastShape(Ray ray, out Vector3 point, out Vector3 normal)
		{
			point = normal = Vector3.zero;
			if (m_Mesh == null) return false;
			Bounds b = m_Mesh.bounds;
			return RaycastLocalBox(transform.localToWorldMatrix, b.center, b.size, ray, out point, out normal);
		}

		internal override Vector3 ClosestPointOnShape(Vector3 position)
		{
			if (m_Mesh == null) return position;
			Bounds b = m_Mesh.bounds;
			return ClosestPointLocalBox(transform.localToWorldMatrix, b.center, b.size, position);
		}

		internal override Bounds ShapeBounds()
		{
			if (m_Mesh == null) return new Bounds(transform.position, Vector3.zero);
			Bounds b = m_Mesh.bounds;
			return BoundsLocalBox(transform.localToWorldMatrix, b.center, b.size);
		}
	}

	public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

	/// <summary>
	/// Projects as Unity does: the camera looks along its transform's forward (scale ignored); the
	/// vertical field of view, aspect and viewport rect (in Screen pixels) map view space to the screen.
	/// </summary>
	public class Camera : Behaviour
	{
		private static readonly List<WeakReference<Camera>> cameras = new List<WeakReference<Camera>>();

		[SerializeField] private float m_FieldOfView = 60f;
		[SerializeField] private float m_NearClipPlane = 0.3f;
		[SerializeField] private float m_FarClipPlane = 1000f;
		[SerializeField] private Rect m_Rect = new Rect(0f, 0f, 1f, 1f);
		[SerializeField] private bool m_Orthographic;
		[SerializeField] private float m_OrthographicSize = 5f;
		[SerializeField] private Color m_BackgroundColor = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
		[SerializeField] private CameraClearFlags m_ClearFlags = CameraClearFlags.Skybox;
		[SerializeField] private int m_CullingMask = -1;
		[SerializeField] private float m_Depth;
		[SerializeField] private float m_Aspect = -1f;

		public Camera()
		{
			lock (cameras) cameras.Add(new WeakReference<Camera>(this));
		}

		private static List<Camera> Live()
		{
			List<Camera> res = new List<Camera>();
			lock (cameras)
			{
				for (int i = 0; i < cameras.Count; i++)
				{
					Camera c;
					if (!cameras[i].TryGetTarget(out c) || c == null) { cameras.RemoveAt(i--); continue; }
					if (c.isActiveAndEnabled) res.Add(c);
				}
			}
			return res;
		}

		/// <summary>The first camera made that is enabled on an active object (Unity picks the first tagged "MainCamera").</summary>
		public static Camera main
		{
			get
			{
				List<Camera> live = Live();
				return live.Count > 0 ? live[0] : null;
			}
		}

		public static Camera[] allCameras { get { return Live().ToArray(); } }
		public static int allCamerasCount { get { return Live().Count; } }

		public float fieldOfView { get { return m_FieldOfView; } set { m_FieldOfView = value; } }
		public float nearClipPlane { get { return m_NearClipPlane; } set { m_NearClipPlane = value; } }
		public float farClipPlane { get { return m_FarClipPlane; } set { m_FarClipPlane = value; } }
		public bool orthographic { get { return m_Orthographic; } set { m_Orthographic = value; } }
		public float orthographicSize { get { return m_OrthographicSize; } set { m_OrthographicSize = value; } }
		public Color backgroundColor { get { return m_BackgroundColor; } set { m_BackgroundColor = value; } }
		public CameraClearFlags clearFlags { get { return m_ClearFlags; } set { m_ClearFlags = value; } }
		public int cullingMask { get { return m_CullingMask; } set { m_CullingMask = value; } }
		public float depth { get { return m_Depth; } set { m_Depth = value; } }

		/// <summary>Normalised viewport rect, kept within 0..1 as Unity does.</summary>
		public Rect rect
		{
			get { return m_Rect; }
			set
			{
				float x0 = Mathf.Clamp01(value.xMin), y0 = Mathf.Clamp01(value.yMin);
				float x1 = Mathf.Clamp01(value.xMax), y1 = Mathf.Clamp01(value.yMax);
				m_Rect = Rect.MinMaxRect(x0, y0, Math.Max(x0, x1), Math.Max(y0, y1));
			}
		}

		public Rect pixelRect
		{
			get { return new Rect(m_Rect.x * Screen.width, m_Rect.y * Screen.height, m_Rect.width * Screen.width, m_Rect.height * Screen.height); }
			set { rect = new Rect(value.x / Screen.width, value.y / Screen.height, value.width / Screen.width, value.height / Screen.height); }
		}

		public int pixelWidth { get { return (int)Math.Round(pixelRect.width); } }
		public int pixelHeight { get { return (int)Math.Round(pixelRect.height); } }

		/// <summary>Width over height of the pixel rect, unless set; a set value stays until ResetAspect.</summary>
		public float aspect
		{
			get
			{
				if (m_Aspect > 0f) return m_Aspect;
				Rect p = pixelRect;
				return p.height > 0f ? p.width / p.height : 1f;
			}
			set { m_Aspect = value; }
		}

		public void ResetAspect() { m_Aspect = -1f; }

		public Matrix4x4 worldToCameraMatrix
		{
			get { return Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse; }
		}

		public Matrix4x4 cameraToWorldMatrix { get { return worldToCameraMatrix.inverse; } }

		public Matrix4x4 projectionMatrix
		{
			get
			{
				if (m_Orthographic)
				{
					float h = m_OrthographicSize, w = h * aspect;
					return Matrix4x4.Ortho(-w, w, -h, h, m_NearClipPlane, m_FarClipPlane);
				}
				return Matrix4x4.Perspective(m_FieldOfView, aspect, m_NearClipPlane, m_FarClipPlane);
			}
		}

		// ------------------------------------------------ viewport <-> world

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 v = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float depth = v.z;
			float halfH, halfW;
			if (m_Orthographic)
			{
				halfH = m_OrthographicSize;
				halfW = halfH * aspect;
				return new Vector3(0.5f + 0.5f * v.x / halfW, 0.5f + 0.5f * v.y / halfH, depth);
			}
			halfH = (float)Math.Tan(m_FieldOfView * Mathf.Deg2Rad * 0.5f);
			halfW = halfH * aspect;
			// Points behind the camera project mirrored, as through Unity's matrices.
			float d = depth != 0f ? depth : 1e-7f;
			return new Vector3(0.5f + 0.5f * v.x / (d * halfW), 0.5f + 0.5f * v.y / (d * halfH), depth);
		}

		/// <summary>z is the distance in front of the camera, along its forward axis.</summary>
		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			float nx = position.x * 2f - 1f, ny = position.y * 2f - 1f, depth = position.z;
			Vector3 v;
			if (m_Orthographic)
			{
				float halfH = m_OrthographicSize, halfW = halfH * aspect;
				v = new Vector3(nx * halfW, ny * halfH, depth);
			}
			else
			{
				float halfH = (float)Math.Tan(m_FieldOfView * Mathf.Deg2Rad * 0.5f), halfW = halfH * aspect;
				v = new Vector3(nx * halfW * depth, ny * halfH * depth, depth);
			}
			return transform.position + transform.rotation * v;
		}

		public Ray ViewportPointToRay(Vector3 position)
		{
			Vector3 near = ViewportToWorldPoint(new Vector3(position.x, position.y, m_NearClipPlane));
			if (m_Orthographic) return new Ray(near, transform.rotation * Vector3.forward);
			return new Ray(near, near - transform.position);
		}

		// ------------------------------------------------ screen <-> viewport

		public Vector3 ScreenToViewportPoint(Vector3 position)
		{
			Rect p = pixelRect;
			return new Vector3((position.x - p.x) / p.width, (position.y - p.y) / p.height, position.z);
		}

		public Vector3 ViewportToScreenPoint(Vector3 position)
		{
			Rect p = pixelRect;
			return new Vector3(p.x + position.x * p.width, p.y + position.y * p.height, position.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position) { return ViewportToScreenPoint(WorldToViewportPoint(position)); }
		public Vector3 ScreenToWorldPoint(Vector3 position) { return ViewportToWorldPoint(ScreenToViewportPoint(position)); }
		public Ray ScreenPointToRay(Vector3 position) { return ViewportPointToRay(ScreenToViewportPoint(position)); }
	}
}
