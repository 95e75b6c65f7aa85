// Stand-in for UnityEngine's Transform, RectTransform and RectTransformUtility: the object hierarchy and its local/world conversion.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Keeps each object's local position, rotation and scale along with its parent link, and works
	/// out the world values (position, rotation, lossyScale, the matrices and the
	/// Transform/InverseTransform calls) by recursing up the parent chain on every call, with
	/// nothing cached. Root transforms sit in Engine.roots and child transforms in their parent's
	/// children list. SetParent and Detach move a transform between these lists, and a transform
	/// that becomes a root keeps the scene handle of its old root. RectTransform overrides the
	/// virtual localPosition so that it is derived from the anchors and the parent's rect, and the
	/// point conversions pick this up. ReplaceWithRect swaps a RectTransform into an object's
	/// place, and RectTransformUtility casts a ray onto a rect's plane.
	/// </summary>
	public class Transform : Component, IEnumerable
	{
		internal Vector3 localPositionValue;
		internal Quaternion localRotationValue = Quaternion.identity;
		internal Vector3 localScaleValue = Vector3.one;
		internal Transform parentInternal;
		internal readonly List<Transform> children = new List<Transform>();

		protected internal Transform() { }

		public virtual Vector3 localPosition
		{
			get { return localPositionValue; }
			set { localPositionValue = value; }
		}

		public Quaternion localRotation
		{
			get { return localRotationValue; }
			set { localRotationValue = value; }
		}

		public Vector3 localScale
		{
			get { return localScaleValue; }
			set { localScaleValue = value; }
		}

		public Vector3 position
		{
			get { return parentInternal == null ? localPosition : parentInternal.TransformPoint(localPosition); }
			set { localPosition = parentInternal == null ? value : parentInternal.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return parentInternal == null ? localRotationValue : parentInternal.rotation * localRotationValue; }
			set { localRotationValue = parentInternal == null ? value : Quaternion.Inverse(parentInternal.rotation) * value; }
		}

		public Vector3 lossyScale
		{
			get { return parentInternal == null ? localScaleValue : Vector3.Scale(parentInternal.lossyScale, localScaleValue); }
		}

		public Vector3 forward { get { return rotation * Vector3.forward; } }
		public Vector3 right { get { return rotation * Vector3.right; } }
		public Vector3 up { get { return rotation * Vector3.up; } }

		public Matrix4x4 localToWorldMatrix
		{
			get
			{
				Matrix4x4 local = Matrix4x4.TRS(localPosition, localRotationValue, localScaleValue);
				return parentInternal == null ? local : parentInternal.localToWorldMatrix * local;
			}
		}

		public Matrix4x4 worldToLocalMatrix { get { return Matrix4x4.Inverse(localToWorldMatrix); } }

		public Vector3 TransformPoint(Vector3 position)
		{
			Vector3 p = localPosition + localRotationValue * Vector3.Scale(localScaleValue, position);
			return parentInternal == null ? p : parentInternal.TransformPoint(p);
		}

		public Vector3 TransformPoint(float x, float y, float z) { return TransformPoint(new Vector3(x, y, z)); }

		public Vector3 InverseTransformPoint(Vector3 position)
		{
			Vector3 p = parentInternal == null ? position : parentInternal.InverseTransformPoint(position);
			return ScaleInverse(Quaternion.Inverse(localRotationValue) * (p - localPosition), localScaleValue);
		}

		public Vector3 TransformVector(Vector3 vector)
		{
			Vector3 v = localRotationValue * Vector3.Scale(localScaleValue, vector);
			return parentInternal == null ? v : parentInternal.TransformVector(v);
		}

		public Vector3 InverseTransformVector(Vector3 vector)
		{
			Vector3 v = parentInternal == null ? vector : parentInternal.InverseTransformVector(vector);
			return ScaleInverse(Quaternion.Inverse(localRotationValue) * v, localScaleValue);
		}

		public Vector3 TransformDirection(Vector3 direction) { return rotation * direction; }

		public Vector3 InverseTransformDirection(Vector3 direction) { return Quaternion.Inverse(rotation) * direction; }

		// A zero scale component maps to zero, as Unity's safe inverse does.
		static Vector3 ScaleInverse(Vector3 v, Vector3 scale)
		{
			return new Vector3(scale.x == 0f ? 0f : v.x / scale.x, scale.y == 0f ? 0f : v.y / scale.y, scale.z == 0f ? 0f : v.z / scale.z);
		}

		public void LookAt(Vector3 worldPosition) { LookAt(worldPosition, Vector3.up); }

		public void LookAt(Vector3 worldPosition, Vector3 worldUp)
		{
			Vector3 forward = worldPosition - position;
			if (forward.sqrMagnitude > 0f) rotation = Quaternion.LookRotation(forward, worldUp);
		}

		public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self)
		{
			Vector3 worldAxis = relativeTo == Space.Self ? TransformDirection(axis) : axis;
			rotation = Quaternion.AngleAxis(angle, worldAxis) * rotation;
		}

		public Transform parent
		{
			get { return parentInternal; }
			set { SetParent(value, true); }
		}

		public Transform root
		{
			get
			{
				Transform t = this;
				while (t.parentInternal != null) t = t.parentInternal;
				return t;
			}
		}

		public void SetParent(Transform parent) { SetParent(parent, true); }

		/// <summary>
		/// The transform goes last among the new parent's children. With worldPositionStays its world
		/// position, rotation and scale are kept, otherwise its local values. Activity in the hierarchy
		/// changing sends the lifecycle messages.
		/// </summary>
		public void SetParent(Transform parent, bool worldPositionStays)
		{
			if (ReferenceEquals(parent, parentInternal)) return;
			for (Transform t = parent; t != null; t = t.parentInternal)
				if (ReferenceEquals(t, this)) return;

			bool wasActive = gameObjectInternal.activeInHierarchy;
			Vector3 worldPosition = position;
			Quaternion worldRotation = rotation;
			Vector3 worldScale = lossyScale;
			int sceneHandle = root.gameObjectInternal.sceneHandle;

			Detach();
			parentInternal = parent;
			if (parent == null)
			{
				gameObjectInternal.sceneHandle = sceneHandle;
				Engine.roots.Add(this);
			}
			else parent.children.Add(this);

			if (worldPositionStays)
			{
				rotation = worldRotation;
				localScaleValue = parent == null ? worldScale : ScaleInverse(worldScale, parent.lossyScale);
				position = worldPosition;
			}
			if (wasActive != gameObjectInternal.activeInHierarchy) Lifecycle.Refresh(gameObjectInternal);
		}

		internal void Detach()
		{
			List<Transform> siblings = parentInternal == null ? Engine.roots : parentInternal.children;
			int index = IndexOf(siblings, this);
			if (index >= 0) siblings.RemoveAt(index);
			parentInternal = null;
		}

		static int IndexOf(List<Transform> list, Transform t)
		{
			for (int i = 0; i < list.Count; i++)
				if (ReferenceEquals(list[i], t)) return i;
			return -1;
		}

		List<Transform> Siblings
		{
			get
			{
				if (parentInternal != null) return parentInternal.children;
				// Roots are ordered within their scene.
				var inScene = new List<Transform>();
				int handle = gameObjectInternal.sceneHandle;
				foreach (Transform t in Engine.roots)
					if (t.gameObjectInternal.sceneHandle == handle) inScene.Add(t);
				return inScene;
			}
		}

		public int childCount { get { return children.Count; } }

		public Transform GetChild(int index) { return children[index]; }

		public int GetSiblingIndex() { return IndexOf(Siblings, this); }

		public void SetSiblingIndex(int index)
		{
			if (parentInternal != null)
			{
				List<Transform> list = parentInternal.children;
				list.RemoveAt(IndexOf(list, this));
				list.Insert(Mathf.Clamp(index, 0, list.Count), this);
				return;
			}
			List<Transform> roots = Siblings;
			roots.RemoveAt(IndexOf(roots, this));
			index = Mathf.Clamp(index, 0, roots.Count);
			Engine.roots.RemoveAt(IndexOf(Engine.roots, this));
			int at = index < roots.Count ? IndexOf(Engine.roots, roots[index]) : (roots.Count > 0 ? IndexOf(Engine.roots, roots[roots.Count - 1]) + 1 : Engine.roots.Count);
			Engine.roots.Insert(at, this);
		}

		public void SetAsFirstSibling() { SetSiblingIndex(0); }

		public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }

		/// <summary>
		/// A child by name, or a path of names separated by '/'; null if there is none.
		/// </summary>
		public Transform Find(string n)
		{
			Transform t = this;
			foreach (string part in n.Split('/'))
			{
				Transform next = null;
				foreach (Transform child in t.children)
				{
					if (child.gameObjectInternal.objectName == part) { next = child; break; }
				}
				if (next == null) return null;
				t = next;
			}
			return t;
		}

		/// <summary>
		/// This stub enumerates a copy of the children list taken when the call is made, so
		/// children added or removed during the loop are not seen. Unity's transform enumerator
		/// instead reads childCount and GetChild by index as it advances.
		/// </summary>
		public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }

		internal virtual void CopyFrom(Transform source)
		{
			localPositionValue = source.localPositionValue;
			localRotationValue = source.localRotationValue;
			localScaleValue = source.localScaleValue;
		}

		/// <summary>
		/// Puts a RectTransform in the object's Transform's place: same local values, parent, sibling
		/// slot and children.
		/// </summary>
		internal static void ReplaceWithRect(GameObject go)
		{
			Transform old = go.transformInternal;
			var rect = new RectTransform();
			Vector3 oldLocalPosition = old.localPosition;
			rect.gameObjectInternal = go;
			rect.localRotationValue = old.localRotationValue;
			rect.localScaleValue = old.localScaleValue;
			rect.parentInternal = old.parentInternal;
			List<Transform> siblings = old.parentInternal == null ? Engine.roots : old.parentInternal.children;
			siblings[IndexOf(siblings, old)] = rect;
			foreach (Transform child in old.children)
			{
				child.parentInternal = rect;
				rect.children.Add(child);
			}
			old.children.Clear();
			go.components[go.components.IndexOf(old)] = rect;
			go.transformInternal = rect;
			old.destroyed = true;
			rect.localPosition = oldLocalPosition;
		}
	}

	/// <summary>
	/// Lays itself out in its parent RectTransform's rect from anchors, anchored position, size delta
	/// and pivot; without a RectTransform parent its size is its size delta.
	/// </summary>
	public sealed class RectTransform : Transform
	{
		Vector2 anchorMinValue = new Vector2(0.5f, 0.5f);
		Vector2 anchorMaxValue = new Vector2(0.5f, 0.5f);
		Vector2 anchoredPositionValue;
		Vector2 sizeDeltaValue = new Vector2(100f, 100f);
		Vector2 pivotValue = new Vector2(0.5f, 0.5f);

		internal RectTransform() { }

		public Vector2 anchorMin { get { return anchorMinValue; } set { anchorMinValue = value; } }
		public Vector2 anchorMax { get { return anchorMaxValue; } set { anchorMaxValue = value; } }
		public Vector2 anchoredPosition { get { return anchoredPositionValue; } set { anchoredPositionValue = value; } }
		public Vector2 sizeDelta { get { return sizeDeltaValue; } set { sizeDeltaValue = value; } }
		public Vector2 pivot { get { return pivotValue; } set { pivotValue = value; } }

		public Vector2 offsetMin
		{
			get { return anchoredPositionValue - Vector2.Scale(sizeDeltaValue, pivotValue); }
			set
			{
				Vector2 offset = value - offsetMin;
				sizeDeltaValue -= offset;
				anchoredPositionValue += Vector2.Scale(offset, Vector2.one - pivotValue);
			}
		}

		public Vector2 offsetMax
		{
			get { return anchoredPositionValue + Vector2.Scale(sizeDeltaValue, Vector2.one - pivotValue); }
			set
			{
				Vector2 offset = value - offsetMax;
				sizeDeltaValue += offset;
				anchoredPositionValue += Vector2.Scale(offset, pivotValue);
			}
		}

		Rect ParentRect
		{
			get { return parentInternal is RectTransform p ? p.rect : new Rect(0f, 0f, 0f, 0f); }
		}

		public Rect rect
		{
			get
			{
				Vector2 size = Vector2.Scale(ParentRect.size, anchorMaxValue - anchorMinValue) + sizeDeltaValue;
				return new Rect(-pivotValue.x * size.x, -pivotValue.y * size.y, size.x, size.y);
			}
		}

		// Where the pivot sits in the parent's space when anchoredPosition is zero.
		Vector2 AnchorReference
		{
			get
			{
				Rect p = ParentRect;
				Vector2 anchor = anchorMinValue + Vector2.Scale(anchorMaxValue - anchorMinValue, pivotValue);
				return p.position + Vector2.Scale(p.size, anchor);
			}
		}

		public override Vector3 localPosition
		{
			get
			{
				Vector2 xy = AnchorReference + anchoredPositionValue;
				return new Vector3(xy.x, xy.y, localPositionValue.z);
			}
			set
			{
				anchoredPositionValue = new Vector2(value.x, value.y) - AnchorReference;
				localPositionValue = new Vector3(0f, 0f, value.z);
			}
		}

		/// <summary>
		/// Bottom-left, top-left, top-right, bottom-right, in world space.
		/// </summary>
		public void GetWorldCorners(Vector3[] fourCornersArray)
		{
			Rect r = rect;
			fourCornersArray[0] = TransformPoint(new Vector3(r.x, r.y, 0f));
			fourCornersArray[1] = TransformPoint(new Vector3(r.x, r.y + r.height, 0f));
			fourCornersArray[2] = TransformPoint(new Vector3(r.x + r.width, r.y + r.height, 0f));
			fourCornersArray[3] = TransformPoint(new Vector3(r.x + r.width, r.y, 0f));
		}

		internal override void CopyFrom(Transform source)
		{
			base.CopyFrom(source);
			if (source is RectTransform r)
			{
				anchorMinValue = r.anchorMinValue;
				anchorMaxValue = r.anchorMaxValue;
				anchoredPositionValue = r.anchoredPositionValue;
				sizeDeltaValue = r.sizeDeltaValue;
				pivotValue = r.pivotValue;
			}
		}
	}

	public static class RectTransformUtility
	{
		/// <summary>
		/// Casts the screen point through the camera (straight along +z without one) onto the rect's
		/// plane, and gives the hit in the rect's local space.
		/// </summary>
		public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
		{
			localPoint = Vector2.zero;
			Ray ray = cam != null ? cam.ScreenPointToRay(screenPoint) : new Ray(new Vector3(screenPoint.x, screenPoint.y, -100f), Vector3.forward);
			Vector3 normal = rect.rotation * Vector3.back;
			float denom = Vector3.Dot(ray.direction, normal);
			if (Mathf.Abs(denom) < 1e-6f) return false;
			float enter = Vector3.Dot(rect.position - ray.origin, normal) / denom;
			if (enter < 0f) return false;
			localPoint = rect.InverseTransformPoint(ray.origin + ray.direction * enter);
			return true;
		}
	}
}
