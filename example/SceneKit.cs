using System;
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Example
{
	/// <summary>
	/// Small helpers that make scene objects in code, as an authored scene file would hold them.
	/// </summary>
	public static class SceneKit
	{
		/// <summary>
		/// The scene roots the builders made (destroyed ones compare equal to null), for finding
		/// objects that are switched off.
		/// </summary>
		public static readonly List<GameObject> Roots = new List<GameObject>();

		/// <summary>
		/// A plain object under parent (or a scene root when parent is null).
		/// </summary>
		public static GameObject Obj(string name, Transform parent = null, bool active = true)
		{
			var go = new GameObject(name);
			Place(go, parent, active);
			return go;
		}

		static void Place(GameObject go, Transform parent, bool active)
		{
			if (parent != null)
				go.transform.SetParent(parent, false);
			else
			{
				Roots.RemoveAll(r => r == null);
				Roots.Add(go);
			}
			go.SetActive(active);
		}

		/// <summary>
		/// A UI object: one with a RectTransform.
		/// </summary>
		public static GameObject UIObj(string name, Transform parent = null, bool active = true)
		{
			var go = new GameObject(name, typeof(RectTransform));
			Place(go, parent, active);
			return go;
		}

		/// <summary>
		/// A new object holding one component T.
		/// </summary>
		public static T Make<T>(string name, Transform parent = null, bool active = true) where T : Component
		{
			return Obj(name, parent, active).AddComponent<T>();
		}

		/// <summary>
		/// A new UI object holding one component T.
		/// </summary>
		public static T MakeUI<T>(string name, Transform parent = null, bool active = true) where T : Component
		{
			return UIObj(name, parent, active).AddComponent<T>();
		}

		public static Vector3 V(float x, float y, float z) { return new Vector3(x, y, z); }

		public static T At<T>(this T component, float x, float y, float z) where T : Component
		{
			component.transform.localPosition = new Vector3(x, y, z);
			return component;
		}

		/// <summary>
		/// A curve with the given (time, value) keys.
		/// </summary>
		public static AnimationCurve Curve(params float[] keys)
		{
			var frames = new Keyframe[keys.Length / 2];
			for (int i = 0; i < frames.Length; i++)
				frames[i] = new Keyframe(keys[2 * i], keys[2 * i + 1]);
			return new AnimationCurve(frames);
		}

		public static Gradient Gradient(Color from, Color to)
		{
			var g = new Gradient();
			g.SetKeys(
				new[] { new GradientColorKey(from, 0f), new GradientColorKey(to, 1f) },
				new[] { new GradientAlphaKey(from.a, 0f), new GradientAlphaKey(to.a, 1f) });
			return g;
		}

		//////////////////////////////////////////////////////////////////////////
		// Widget references: a layout holds a blank child for each widget a component names.

		/// <summary>
		/// Widget types a UI component may name, with the concrete component placed for each.
		/// ScrollRect, CanvasScaler and cameras are left out: their code tests them for null.
		/// </summary>
		static readonly Dictionary<Type, Type> widgetTypes = new Dictionary<Type, Type>
		{
			{ typeof(Text), typeof(Text) },
			{ typeof(Image), typeof(Image) },
			{ typeof(Graphic), typeof(Image) },
			{ typeof(MaskableGraphic), typeof(Image) },
			{ typeof(TMP_Text), typeof(TextMeshProUGUI) },
			{ typeof(TextMeshProUGUI), typeof(TextMeshProUGUI) },
			{ typeof(TextMeshPro), typeof(TextMeshPro) },
			{ typeof(Button), typeof(Button) },
			{ typeof(Toggle), typeof(Toggle) },
			{ typeof(Slider), typeof(Slider) },
			{ typeof(InputField), typeof(InputField) },
			{ typeof(Selectable), typeof(Button) },
			{ typeof(CanvasGroup), typeof(CanvasGroup) },
			{ typeof(RectMask2D), typeof(RectMask2D) },
			{ typeof(Animator), typeof(Animator) },
			{ typeof(SpriteRenderer), typeof(SpriteRenderer) },
			{ typeof(MeshRenderer), typeof(MeshRenderer) },
			{ typeof(ParticleSystem), typeof(ParticleSystem) },
			{ typeof(UIButton), typeof(UIButton) },
			{ typeof(UINotificationIcon), typeof(UINotificationIcon) },
		};

		static readonly Assembly gameAssembly = typeof(Game).Assembly;

		/// <summary>
		/// Widget fields the layout leaves empty on purpose (component, field name): the filler
		/// passes them over.
		/// </summary>
		public static readonly HashSet<(Component, string)> LeftEmpty = new HashSet<(Component, string)>();

		/// <summary>
		/// For each game component under root (inactive ones and templates too), each of its null
		/// widget fields (public or [SerializeField], also inside its serializable structs) gets a
		/// blank child object holding that widget, named after the field.
		/// </summary>
		public static void FillWidgets(GameObject root)
		{
			var list = new List<MonoBehaviour>();
			Collect(root.transform, list);
			foreach (var component in list)
				FillObject(component, component, 0);
		}

		static void Collect(Transform t, List<MonoBehaviour> list)
		{
			foreach (var c in t.GetComponents<MonoBehaviour>())
				if (c != null && c.GetType().Assembly == gameAssembly)
					list.Add(c);
			for (int i = 0; i < t.childCount; i++)
				Collect(t.GetChild(i), list);
		}

		static object FillObject(object target, MonoBehaviour owner, int depth)
		{
			for (var type = target.GetType(); type != null && type.Assembly == gameAssembly; type = type.BaseType)
			{
				foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false))
						continue;
					if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false))
						continue;

					var ft = f.FieldType;
					if (widgetTypes.TryGetValue(ft, out var concrete) || ft == typeof(RectTransform) || ft == typeof(Transform) || ft == typeof(GameObject))
					{
						var value = f.GetValue(target);
						if ((value is Object o && o != null) || (depth == 0 && LeftEmpty.Contains((owner, f.Name))))
							continue;
						f.SetValue(target, Blank(owner, f.Name, ft, concrete));
					}
					else if (depth < 3 && ft.Assembly == gameAssembly && ft.IsDefined(typeof(SerializableAttribute), false)
						&& !typeof(Object).IsAssignableFrom(ft) && !ft.IsEnum)
					{
						var value = f.GetValue(target);
						if (value == null)
							continue;
						f.SetValue(target, FillObject(value, owner, depth + 1));
					}
				}
			}
			return target;
		}

		static object Blank(MonoBehaviour owner, string name, Type fieldType, Type concrete)
		{
			var go = UIObj(name, owner.transform);
			if (fieldType == typeof(GameObject))
				return go;
			if (fieldType == typeof(RectTransform) || fieldType == typeof(Transform))
				return go.transform;
			var widget = go.AddComponent(concrete);
			if (widget is Renderer renderer)
				renderer.sharedMaterial = Art.Material(name);
			// A game widget (UIButton) names widgets of its own.
			if (widget is MonoBehaviour mb && concrete.Assembly == gameAssembly)
				FillObject(mb, mb, 0);
			return widget;
		}
	}
}
