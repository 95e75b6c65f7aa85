// Stand-in for Unity's player loop and serializer: the frame loop (Engine, not Unity API; the start and tests drive it), the lifecycle messages, Destroy, and how AddComponent and Instantiate leave fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	/// <summary>
	/// Runs frames in Unity's order: time advances, pending scene loads run, Start for new
	/// components, every Update, coroutines, Invokes, every LateUpdate, then the Destroys that are due.
	/// </summary>
	public static class Engine
	{
		public const float FixedStep = 1f / 30f;

		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static readonly List<Transform> roots = new List<Transform>();
		internal static readonly List<PendingDestroy> pendingDestroys = new List<PendingDestroy>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static readonly List<PendingInvoke> invokes = new List<PendingInvoke>();
		internal static bool inFrame;

		internal struct PendingDestroy
		{
			public Object target;
			public float due;
		}

		internal sealed class PendingInvoke
		{
			public MonoBehaviour owner;
			public string methodName;
			public float due;
		}

		public static void Step(float dt = FixedStep)
		{
			inFrame = true;
			try
			{
				Time.Advance(dt);
				SceneManagement.SceneManager.ProcessPending();
				RunStarts();
				foreach (MonoBehaviour mb in behaviours.ToArray())
					if (mb.isOn && mb.started && !mb.destroyed) Lifecycle.CallMessage(mb, "Update");
				RunCoroutines();
				RunInvokes();
				RunStarts();
				foreach (MonoBehaviour mb in behaviours.ToArray())
					if (mb.isOn && mb.started && !mb.destroyed) Lifecycle.CallMessage(mb, "LateUpdate");
				ProcessDestroys();
			}
			finally
			{
				inFrame = false;
			}
			Input.NextFrame();
		}

		/// <summary>
		/// Whole frames of dt until the given seconds are covered.
		/// </summary>
		public static void Run(float seconds, float dt = FixedStep)
		{
			int frames = (int)Math.Ceiling(seconds / dt - 1e-4);
			for (int i = 0; i < frames; i++) Step(dt);
		}

		public static void SendApplicationPause(bool paused) { Lifecycle.Broadcast("OnApplicationPause", paused); }

		public static void SendApplicationFocus(bool focus) { Lifecycle.Broadcast("OnApplicationFocus", focus); }

		public static void Quit() { Lifecycle.Broadcast("OnApplicationQuit", null); }

		/// <summary>
		/// Drops every object without messages and resets time, scenes and their builders, the
		/// PlayerPrefs cache (the file stays), loaded resources, opened URLs and input, for a clean start.
		/// </summary>
		public static void Reset()
		{
			foreach (GameObject go in objects)
			{
				go.destroyed = true;
				foreach (Component c in go.components) c.destroyed = true;
			}
			objects.Clear();
			behaviours.Clear();
			roots.Clear();
			pendingDestroys.Clear();
			coroutines.Clear();
			invokes.Clear();
			Lifecycle.suspended = 0;
			Time.Reset();
			SceneManagement.SceneManager.Reset();
			PlayerPrefs.ResetCache();
			QualitySettings.Reset();
			Resources.Reset();
			Application.OpenedURLs.Clear();
			Input.Clear();
		}

		static void RunStarts()
		{
			foreach (MonoBehaviour mb in behaviours.ToArray())
			{
				if (mb.isOn && !mb.started && !mb.destroyed)
				{
					mb.started = true;
					Lifecycle.CallMessage(mb, "Start");
				}
			}
		}

		static void RunCoroutines()
		{
			int frame = Time.frameCount;
			foreach (Coroutine co in coroutines.ToArray())
			{
				if (co.done || co.owner.destroyed || co.lastFrame == frame) continue;
				if (co.waitFor != null)
				{
					if (!co.waitFor.done) continue;
					co.waitFor = null;
				}
				if (co.resumeTime > Time.time) continue;
				Advance(co);
			}
			coroutines.RemoveAll(co => co.done || co.owner.destroyed);
		}

		/// <summary>
		/// Runs the coroutine up to its next yield: null waits a frame, WaitForSeconds until scaled time
		/// has passed, a Coroutine until it ends, and a nested IEnumerator runs at once in its place.
		/// </summary>
		internal static void Advance(Coroutine co)
		{
			co.lastFrame = Time.frameCount;
			co.resumeTime = float.NegativeInfinity;
			while (!co.done)
			{
				if (co.stack.Count == 0)
				{
					co.done = true;
					return;
				}
				IEnumerator routine = co.stack.Peek();
				bool moved;
				try
				{
					moved = routine.MoveNext();
				}
				catch (Exception e)
				{
					co.done = true;
					Debug.LogException(e);
					return;
				}
				if (co.done) return;
				if (!moved)
				{
					co.stack.Pop();
					continue;
				}
				object yielded = routine.Current;
				if (yielded is IEnumerator nested)
				{
					co.stack.Push(nested);
					continue;
				}
				if (yielded is WaitForSeconds wait) co.resumeTime = Time.time + wait.seconds;
				else if (yielded is Coroutine other) co.waitFor = other;
				return;
			}
		}

		static void RunInvokes()
		{
			foreach (PendingInvoke pending in invokes.ToArray())
			{
				if (pending.owner.destroyed)
				{
					invokes.Remove(pending);
					continue;
				}
				if (pending.due > Time.time) continue;
				invokes.Remove(pending);
				MethodInfo method = Lifecycle.FindMessage(pending.owner.GetType(), pending.methodName, 0);
				if (method == null)
					Debug.LogError("Trying to Invoke method: " + pending.owner.GetType().Name + "." + pending.methodName + " couldn't be called.");
				else
					Lifecycle.Call(pending.owner, method, null);
			}
		}

		static void ProcessDestroys()
		{
			// Destroys called from OnDisable/OnDestroy of this round are handled in the next round.
			for (int round = 0; round < 100; round++)
			{
				var due = new List<Object>();
				for (int i = pendingDestroys.Count - 1; i >= 0; i--)
				{
					if (pendingDestroys[i].due <= Time.time)
					{
						due.Insert(0, pendingDestroys[i].target);
						pendingDestroys.RemoveAt(i);
					}
				}
				if (due.Count == 0) break;
				foreach (Object obj in due)
				{
					obj.destroyPending = false;
					if (!obj.destroyed) Lifecycle.DestroyNow(obj);
				}
			}
			objects.RemoveAll(go => go.destroyed);
			behaviours.RemoveAll(mb => mb.destroyed);
			coroutines.RemoveAll(co => co.done || co.owner.destroyed);
			invokes.RemoveAll(pending => pending.owner.destroyed);
		}
	}

	/// <summary>
	/// The messages Unity sends to MonoBehaviours, found by name (public or not); only the most-derived
	/// declaration is called, and an exception is logged and the caller goes on.
	/// </summary>
	internal static class Lifecycle
	{
		// Above zero while a scene builder runs: its objects wake together when it ends.
		internal static int suspended;

		static readonly Dictionary<(Type, string, int), MethodInfo> messages = new Dictionary<(Type, string, int), MethodInfo>();

		internal static MethodInfo FindMessage(Type type, string name, int parameterCount)
		{
			var key = (type, name, parameterCount);
			if (messages.TryGetValue(key, out MethodInfo found)) return found;
			found = null;
			for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length == parameterCount)
					{
						found = m;
						break;
					}
				}
			}
			messages[key] = found;
			return found;
		}

		internal static void Call(MonoBehaviour mb, MethodInfo method, object[] args)
		{
			try
			{
				object result = method.Invoke(mb, args);
				if (result is IEnumerator routine) mb.StartCoroutine(routine);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

		internal static void CallMessage(MonoBehaviour mb, string name)
		{
			MethodInfo method = FindMessage(mb.GetType(), name, 0);
			if (method != null) Call(mb, method, null);
		}

		internal static void Broadcast(string name, object arg)
		{
			int parameterCount = arg == null ? 0 : 1;
			foreach (MonoBehaviour mb in Engine.behaviours.ToArray())
			{
				if (mb.destroyed || !mb.awoken || !mb.gameObjectInternal.activeInHierarchy) continue;
				MethodInfo method = FindMessage(mb.GetType(), name, parameterCount);
				if (method != null) Call(mb, method, arg == null ? null : new[] { arg });
			}
		}

		internal static void Collect(Transform t, List<GameObject> list)
		{
			list.Add(t.gameObjectInternal);
			foreach (Transform child in t.children.ToArray()) Collect(child, list);
		}

		/// <summary>
		/// Brings every MonoBehaviour under the object in line with its activity in the hierarchy.
		/// </summary>
		internal static void Refresh(GameObject go)
		{
			if (suspended > 0) return;
			var list = new List<GameObject>();
			Collect(go.transformInternal, list);
			foreach (GameObject g in list)
			{
				if (g.destroyed) continue;
				foreach (Component c in g.components.ToArray())
					if (c is MonoBehaviour mb && !mb.destroyed) RefreshBehaviour(mb);
			}
		}

		/// <summary>
		/// Active in the hierarchy: Awake once, then OnEnable if enabled (OnDisable if it was switched
		/// off). Inactive: OnDisable if it was on, and its coroutines stop.
		/// </summary>
		internal static void RefreshBehaviour(MonoBehaviour mb)
		{
			if (suspended > 0) return;
			GameObject go = mb.gameObjectInternal;
			if (!go.activeInHierarchy)
			{
				mb.StopAllCoroutines();
				if (mb.isOn)
				{
					mb.isOn = false;
					CallMessage(mb, "OnDisable");
				}
				return;
			}
			if (!mb.awoken)
			{
				mb.awoken = true;
				CallMessage(mb, "Awake");
				if (mb.destroyed || !go.activeInHierarchy) return;
			}
			if (mb.enabledValue && !mb.isOn)
			{
				mb.isOn = true;
				CallMessage(mb, "OnEnable");
			}
			else if (!mb.enabledValue && mb.isOn)
			{
				mb.isOn = false;
				CallMessage(mb, "OnDisable");
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj.destroyed) return;
			if (obj is GameObject go)
			{
				DestroyGameObject(go);
			}
			else if (obj is Transform)
			{
				Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
			}
			else if (obj is Component c)
			{
				if (c is MonoBehaviour mb) SendDestroyMessages(mb);
				List<Component> list = c.gameObjectInternal.components;
				for (int i = 0; i < list.Count; i++)
				{
					if (ReferenceEquals(list[i], c))
					{
						list.RemoveAt(i);
						break;
					}
				}
				c.destroyed = true;
			}
			else
			{
				obj.destroyed = true;
			}
		}

		static void SendDestroyMessages(MonoBehaviour mb)
		{
			mb.StopAllCoroutines();
			if (mb.isOn)
			{
				mb.isOn = false;
				CallMessage(mb, "OnDisable");
			}
			if (mb.awoken) CallMessage(mb, "OnDestroy");
		}

		static void DestroyGameObject(GameObject go)
		{
			var list = new List<GameObject>();
			Collect(go.transformInternal, list);
			foreach (GameObject g in list)
			{
				foreach (Component c in g.components.ToArray())
				{
					if (c is MonoBehaviour mb && mb.isOn)
					{
						mb.isOn = false;
						CallMessage(mb, "OnDisable");
					}
				}
			}
			foreach (GameObject g in list)
			{
				foreach (Component c in g.components.ToArray())
				{
					if (c is MonoBehaviour mb)
					{
						mb.StopAllCoroutines();
						if (mb.awoken && !mb.destroyed) CallMessage(mb, "OnDestroy");
					}
				}
			}
			go.transformInternal.Detach();
			foreach (GameObject g in list)
			{
				g.destroyed = true;
				foreach (Component c in g.components) c.destroyed = true;
			}
		}
	}

	/// <summary>
	/// Which fields Unity's serializer keeps, and what it does with them: copying for Instantiate and
	/// filling nulls for AddComponent. Scripts keep public or [SerializeField] fields (not static, const,
	/// readonly or [NonSerialized]) of serializable types; stand-in types keep all their fields of such
	/// types, as Unity keeps a built-in component's whole state.
	/// </summary>
	internal static class Serializer
	{
		const int MaxDepth = 10;
		static readonly Assembly standIn = typeof(Object).Assembly;
		static readonly Dictionary<Type, FieldInfo[]> fields = new Dictionary<Type, FieldInfo[]>();
		static readonly Dictionary<Type, bool> plain = new Dictionary<Type, bool>();

		static bool IsEngineType(Type t)
		{
			return t == typeof(object) || t == typeof(ValueType) || t == typeof(Object) || t == typeof(Component)
				|| t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject)
				|| t == typeof(Transform) || t == typeof(RectTransform) || t == typeof(GameObject);
		}

		internal static FieldInfo[] Fields(Type type)
		{
			if (fields.TryGetValue(type, out FieldInfo[] cached)) return cached;
			var list = new List<FieldInfo>();
			for (Type t = type; t != null && !IsEngineType(t); t = t.BaseType)
			{
				bool allFields = t.Assembly == standIn;
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
					if (!allFields && !f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) continue;
					if (!IsSerializable(f.FieldType)) continue;
					list.Add(f);
				}
			}
			return fields[type] = list.ToArray();
		}

		static bool IsList(Type t) { return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>); }

		static Type ElementType(Type t) { return t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0]; }

		static bool IsSerializable(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
			if (typeof(Object).IsAssignableFrom(t)) return true;
			if (typeof(Delegate).IsAssignableFrom(t)) return false;
			if (t.IsArray || IsList(t))
			{
				if (t.IsArray && t.GetArrayRank() != 1) return false;
				Type e = ElementType(t);
				return !e.IsArray && !IsList(e) && IsSerializable(e);
			}
			if (t.IsInterface || t.IsAbstract || t.IsPointer || t.ContainsGenericParameters) return false;
			if (t.Assembly == standIn) return true;
			if (t.Assembly == typeof(object).Assembly || (t.Namespace != null && t.Namespace.StartsWith("System"))) return false;
			return t.IsDefined(typeof(SerializableAttribute), false);
		}

		// Copied by plain assignment: primitives, enums, strings, and structs made only of those.
		static bool IsPlain(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
			if (!t.IsValueType) return false;
			if (plain.TryGetValue(t, out bool known)) return known;
			plain[t] = true;
			bool result = true;
			foreach (FieldInfo f in Fields(t))
				if (!IsPlain(f.FieldType)) result = false;
			return plain[t] = result;
		}

		static object NewInstance(Type t)
		{
			if (t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
				return Activator.CreateInstance(t, true);
			return RuntimeHelpers.GetUninitializedObject(t);
		}

		internal static void CopyFields(object from, object to, Dictionary<object, object> map)
		{
			foreach (FieldInfo f in Fields(from.GetType()))
				f.SetValue(to, CopyValue(f.GetValue(from), f.FieldType, map, 0));
		}

		/// <summary>
		/// A copy as the serializer makes it: Object references remapped through map (those outside it
		/// stay), arrays, lists and serializable classes copied by value, as their declared type.
		/// </summary>
		static object CopyValue(object value, Type type, Dictionary<object, object> map, int depth)
		{
			if (value == null) return null;
			if (value is Object obj) return map.TryGetValue(obj, out object mapped) ? mapped : obj;
			if (IsPlain(type)) return value;
			if (type.IsArray)
			{
				Type e = type.GetElementType();
				var source = (Array)value;
				Array copy = Array.CreateInstance(e, source.Length);
				for (int i = 0; i < source.Length; i++) copy.SetValue(CopyValue(source.GetValue(i), e, map, depth), i);
				return copy;
			}
			if (IsList(type))
			{
				Type e = ElementType(type);
				var copy = (IList)Activator.CreateInstance(type);
				foreach (object item in (IList)value) copy.Add(CopyValue(item, e, map, depth));
				return copy;
			}
			if (!type.IsValueType && depth >= MaxDepth) return null;
			object result = type.IsValueType ? value : NewInstance(type);
			foreach (FieldInfo f in Fields(type))
				f.SetValue(result, CopyValue(f.GetValue(value), f.FieldType, map, depth + 1));
			return result;
		}

		/// <summary>
		/// Leaves a script's serialized fields as the serializer would: null strings, arrays and lists
		/// become empty, serializable classes and structs are created and filled in turn (a type already
		/// being filled further up is left alone). Stand-in types set themselves up.
		/// </summary>
		internal static void Fill(object target)
		{
			FillFields(target, target.GetType(), new HashSet<Type>());
		}

		static void FillFields(object target, Type type, HashSet<Type> path)
		{
			foreach (FieldInfo f in Fields(type))
			{
				if (f.DeclaringType.Assembly == standIn) continue;
				Type ft = f.FieldType;
				if (ft != typeof(string) && (IsPlain(ft) || typeof(Object).IsAssignableFrom(ft))) continue;
				object value = f.GetValue(target);
				object filled = FillValue(value, ft, path);
				if (ft.IsValueType || !ReferenceEquals(value, filled)) f.SetValue(target, filled);
			}
		}

		static object FillValue(object value, Type type, HashSet<Type> path)
		{
			if (typeof(Object).IsAssignableFrom(type)) return value;
			if (type == typeof(string)) return value ?? "";
			if (type.IsArray || IsList(type))
			{
				Type e = ElementType(type);
				if (value == null) return type.IsArray ? Array.CreateInstance(e, 0) : Activator.CreateInstance(type);
				if (e == typeof(string) || !(IsPlain(e) || typeof(Object).IsAssignableFrom(e)))
				{
					var items = (IList)value;
					for (int i = 0; i < items.Count; i++) items[i] = FillValue(items[i], e, path);
				}
				return value;
			}
			if (IsPlain(type) || path.Contains(type)) return value;
			if (value == null) value = NewInstance(type);
			path.Add(type);
			FillFields(value, type, path);
			path.Remove(type);
			return value;
		}
	}

	/// <summary>
	/// Instantiate: clones an object with its children and components; each clone component is made
	/// by its constructor, then gets the original's serialized fields, with references into the
	/// original's hierarchy pointing into the clone.
	/// </summary>
	internal static class Cloner
	{
		internal static Object Instantiate(Object original, Transform parent, bool hasParent, bool worldPositionStays)
		{
			if (original is null) throw new ArgumentException("The Object you want to instantiate is null.");
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			GameObject source = original as GameObject ?? (original as Component)?.gameObjectInternal;
			if (source == null)
			{
				var copy = (Object)Activator.CreateInstance(original.GetType(), true);
				map[original] = copy;
				Serializer.CopyFields(original, copy, map);
				Serializer.Fill(copy);
				copy.objectName = original.objectName + "(Clone)";
				return copy;
			}

			var pairs = new List<(Component from, Component to)>();
			GameObject clone = CloneTree(source, map, pairs, true);
			foreach (var (from, to) in pairs)
			{
				Serializer.CopyFields(from, to, map);
				if (from is Behaviour b) ((Behaviour)to).enabledValue = b.enabledValue;
				Serializer.Fill(to);
			}
			clone.objectName = source.objectName + "(Clone)";

			Transform src = source.transformInternal;
			Transform dst = clone.transformInternal;
			if (!hasParent || parent == null || worldPositionStays)
			{
				dst.rotation = src.rotation;
				dst.position = src.position;
			}
			if (hasParent && parent != null)
			{
				if (worldPositionStays) dst.localScale = src.lossyScale;
				dst.SetParent(parent, worldPositionStays);
			}

			foreach (var (from, to) in pairs)
				if (to is MonoBehaviour mb) Engine.behaviours.Add(mb);
			clone.activeSelfValue = source.activeSelfValue;
			Lifecycle.Refresh(clone);
			return (Object)map[original];
		}

		static GameObject CloneTree(GameObject source, Dictionary<object, object> map, List<(Component, Component)> pairs, bool isRoot)
		{
			// The root starts inactive so nothing wakes before the whole clone is in place.
			var go = new GameObject(source.objectName, !isRoot && source.activeSelfValue);
			go.layer = source.layer;
			map[source] = go;
			if (source.transformInternal is RectTransform) Transform.ReplaceWithRect(go);
			go.transformInternal.CopyFrom(source.transformInternal);
			map[source.transformInternal] = go.transformInternal;
			foreach (Component c in source.components)
			{
				if (c is Transform || c.destroyed) continue;
				var copy = (Component)Activator.CreateInstance(c.GetType(), true);
				copy.gameObjectInternal = go;
				go.components.Add(copy);
				map[c] = copy;
				pairs.Add((c, copy));
			}
			foreach (Transform child in source.transformInternal.children)
			{
				Transform ct = CloneTree(child.gameObjectInternal, map, pairs, false).transformInternal;
				ct.Detach();
				ct.parentInternal = go.transformInternal;
				go.transformInternal.children.Add(ct);
			}
			return go;
		}
	}
}
