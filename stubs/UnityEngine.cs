// Stand-in for UnityEngine's core object model: Object, GameObject, Component, Behaviour, MonoBehaviour, ScriptableObject, coroutines and the attributes scripts carry.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		static int lastInstanceId;

		readonly int instanceId = ++lastInstanceId;
		internal string objectName = "";
		// Set when the object is really destroyed (at the end of the frame for Destroy); from then on it
		// compares equal to null.
		internal bool destroyed;
		internal bool destroyPending;

		public string name
		{
			get { return this is Component c && c.gameObject is GameObject go ? go.objectName : objectName; }
			set
			{
				if (this is Component c && c.gameObject is GameObject go) go.objectName = value;
				else objectName = value;
			}
		}

		public int GetInstanceID() { return instanceId; }

		public override int GetHashCode() { return instanceId; }

		public override bool Equals(object other)
		{
			Object obj = other as Object;
			if (obj is null && other != null) return false;
			return CompareBaseObjects(this, obj);
		}

		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		static bool CompareBaseObjects(Object lhs, Object rhs)
		{
			if (lhs is null && rhs is null) return true;
			if (rhs is null) return lhs.destroyed;
			if (lhs is null) return rhs.destroyed;
			return ReferenceEquals(lhs, rhs);
		}

		public static bool operator ==(Object x, Object y) { return CompareBaseObjects(x, y); }
		public static bool operator !=(Object x, Object y) { return !CompareBaseObjects(x, y); }
		public static implicit operator bool(Object exists) { return !CompareBaseObjects(exists, null); }

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Cloner.Instantiate(original, null, false, false);
		}

		public static T Instantiate<T>(T original, Transform parent) where T : Object
		{
			return (T)Cloner.Instantiate(original, parent, true, false);
		}

		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
		{
			return (T)Cloner.Instantiate(original, parent, true, worldPositionStays);
		}

		/// <summary>
		/// The object goes at the end of the frame (or once the delay has passed in scaled time); until
		/// then it stays usable.
		/// </summary>
		public static void Destroy(Object obj) { Destroy(obj, 0f); }

		public static void Destroy(Object obj, float t)
		{
			if (obj is null || obj.destroyed || obj.destroyPending) return;
			obj.destroyPending = true;
			Engine.pendingDestroys.Add(new Engine.PendingDestroy { target = obj, due = Time.time + t });
		}

		public static void DestroyImmediate(Object obj)
		{
			if (obj is null || obj.destroyed) return;
			Lifecycle.DestroyNow(obj);
		}

		/// <summary>
		/// Moves the object's root into the scene that loading a scene in single mode leaves alone.
		/// </summary>
		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go is null) return;
			go.transform.root.gameObject.sceneHandle = SceneManagement.SceneManager.DontDestroyOnLoadHandle;
		}

		/// <summary>
		/// The first component of type T on an active object, in creation order.
		/// </summary>
		public static T FindObjectOfType<T>() where T : Object
		{
			foreach (GameObject go in Engine.objects.ToArray())
			{
				if (go.destroyed || !go.activeInHierarchy) continue;
				if (go is T self) return self;
				foreach (Component c in go.components)
					if (c is T t && !c.destroyed) return t;
			}
			return null;
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			var found = new List<T>();
			foreach (GameObject go in Engine.objects.ToArray())
			{
				if (go.destroyed || !go.activeInHierarchy) continue;
				if (go is T self) found.Add(self);
				foreach (Component c in go.components)
					if (c is T t && !c.destroyed) found.Add(t);
			}
			return found.ToArray();
		}
	}

	public sealed class GameObject : Object
	{
		internal Transform transformInternal;
		internal readonly List<Component> components = new List<Component>();
		internal bool activeSelfValue = true;
		internal int sceneHandle;

		public GameObject() : this("New Game Object") { }

		public GameObject(string name) : this(name, true) { }

		public GameObject(string name, params Type[] components) : this(name, true)
		{
			foreach (Type type in components) AddComponent(type);
		}

		internal GameObject(string name, bool active)
		{
			objectName = name;
			activeSelfValue = active;
			sceneHandle = SceneManagement.SceneManager.HandleForNewObject();
			Engine.objects.Add(this);
			AttachTransform(new Transform());
		}

		internal void AttachTransform(Transform t)
		{
			t.gameObjectInternal = this;
			transformInternal = t;
			components.Add(t);
			Engine.roots.Add(t);
		}

		public Transform transform { get { return transformInternal; } }

		public int layer { get; set; }

		public bool activeSelf { get { return activeSelfValue; } }

		public bool activeInHierarchy
		{
			get
			{
				for (Transform t = transformInternal; t != null; t = t.parentInternal)
					if (!t.gameObjectInternal.activeSelfValue) return false;
				return true;
			}
		}

		public SceneManagement.Scene scene
		{
			get { return new SceneManagement.Scene(transformInternal.root.gameObjectInternal.sceneHandle); }
		}

		/// <summary>
		/// Activating wakes the components that become active in the hierarchy (Awake once, then
		/// OnEnable); deactivating sends OnDisable and stops their coroutines.
		/// </summary>
		public void SetActive(bool value)
		{
			if (activeSelfValue == value) return;
			activeSelfValue = value;
			Lifecycle.Refresh(this);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		/// <summary>
		/// Runs the component's constructor, adds any [RequireComponent] types first, leaves serialized
		/// fields as the serializer would, and wakes it at once if the object is active.
		/// </summary>
		public Component AddComponent(Type componentType)
		{
			if (typeof(Transform).IsAssignableFrom(componentType))
			{
				if (componentType == typeof(RectTransform) && !(transformInternal is RectTransform))
					Transform.ReplaceWithRect(this);
				return componentType.IsInstanceOfType(transformInternal) ? transformInternal : null;
			}
			foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
			{
				foreach (Type needed in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
					if (needed != null && GetComponent(needed) == null) AddComponent(needed);
			}
			var c = (Component)Activator.CreateInstance(componentType, true);
			c.gameObjectInternal = this;
			components.Add(c);
			Serializer.Fill(c);
			if (c is MonoBehaviour mb)
			{
				Engine.behaviours.Add(mb);
				Lifecycle.RefreshBehaviour(mb);
			}
			return c;
		}

		public T GetComponent<T>()
		{
			foreach (Component c in components)
				if (c is T t && !c.destroyed) return t;
			return default(T);
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in components)
				if (type.IsInstanceOfType(c) && !c.destroyed) return c;
			return null;
		}

		public T[] GetComponents<T>()
		{
			var found = new List<T>();
			foreach (Component c in components)
				if (c is T t && !c.destroyed) found.Add(t);
			return found.ToArray();
		}

		public T GetComponentInChildren<T>(bool includeInactive = false)
		{
			var found = new List<T>();
			CollectInChildren(transformInternal, includeInactive, found, true);
			return found.Count > 0 ? found[0] : default(T);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			var found = new List<T>();
			CollectInChildren(transformInternal, includeInactive, found, false);
			return found.ToArray();
		}

		static bool CollectInChildren<T>(Transform t, bool includeInactive, List<T> found, bool firstOnly)
		{
			GameObject go = t.gameObjectInternal;
			if (!includeInactive && !go.activeInHierarchy) return false;
			foreach (Component c in go.components)
			{
				if (c is T match && !c.destroyed)
				{
					found.Add(match);
					if (firstOnly) return true;
				}
			}
			foreach (Transform child in t.children.ToArray())
				if (CollectInChildren(child, includeInactive, found, firstOnly) && firstOnly) return true;
			return false;
		}

		/// <summary>
		/// This object first, then each ancestor; only objects active in the hierarchy are searched.
		/// </summary>
		public T GetComponentInParent<T>()
		{
			for (Transform t = transformInternal; t != null; t = t.parentInternal)
			{
				if (!t.gameObjectInternal.activeInHierarchy) continue;
				T found = t.gameObjectInternal.GetComponent<T>();
				if (found != null) return found;
			}
			return default(T);
		}

		public void SendMessage(string methodName) { SendMessage(methodName, null, true); }

		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, true); }

		/// <summary>
		/// Calls the most-derived method of that name on every MonoBehaviour of an active object,
		/// passing value when the method takes one argument.
		/// </summary>
		void SendMessage(string methodName, object value, bool requireReceiver)
		{
			if (!activeInHierarchy) return;
			bool received = false;
			foreach (Component c in components.ToArray())
			{
				if (!(c is MonoBehaviour mb) || c.destroyed) continue;
				var method = Lifecycle.FindMessage(mb.GetType(), methodName, 1);
				if (method != null && (value == null || method.GetParameters()[0].ParameterType.IsInstanceOfType(value)))
				{
					received = true;
					Lifecycle.Call(mb, method, new[] { value });
					continue;
				}
				method = Lifecycle.FindMessage(mb.GetType(), methodName, 0);
				if (method != null)
				{
					received = true;
					Lifecycle.Call(mb, method, null);
				}
			}
			if (!received && requireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}
	}

	public class Component : Object
	{
		internal GameObject gameObjectInternal;

		public GameObject gameObject { get { return gameObjectInternal; } }
		public Transform transform { get { return gameObjectInternal.transformInternal; } }

		public T GetComponent<T>() { return gameObjectInternal.GetComponent<T>(); }
		public Component GetComponent(Type type) { return gameObjectInternal.GetComponent(type); }
		public T[] GetComponents<T>() { return gameObjectInternal.GetComponents<T>(); }
		public T GetComponentInChildren<T>() { return gameObjectInternal.GetComponentInChildren<T>(false); }
		public T GetComponentInChildren<T>(bool includeInactive) { return gameObjectInternal.GetComponentInChildren<T>(includeInactive); }
		public T[] GetComponentsInChildren<T>() { return gameObjectInternal.GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return gameObjectInternal.GetComponentsInChildren<T>(includeInactive); }
		public T GetComponentInParent<T>() { return gameObjectInternal.GetComponentInParent<T>(); }
		public void SendMessage(string methodName) { gameObjectInternal.SendMessage(methodName); }
		public void SendMessage(string methodName, object value) { gameObjectInternal.SendMessage(methodName, value); }
	}

	public class Behaviour : Component
	{
		internal bool enabledValue = true;

		/// <summary>
		/// On a MonoBehaviour of an active object, switching this sends OnEnable or OnDisable; a disabled
		/// one gets no Update or LateUpdate.
		/// </summary>
		public bool enabled
		{
			get { return enabledValue; }
			set
			{
				if (enabledValue == value) return;
				enabledValue = value;
				if (this is MonoBehaviour mb && !destroyed) Lifecycle.RefreshBehaviour(mb);
			}
		}

		public bool isActiveAndEnabled
		{
			get
			{
				if (this is MonoBehaviour mb) return mb.isOn;
				return enabledValue && gameObjectInternal != null && gameObjectInternal.activeInHierarchy;
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
		// Lifecycle state: Awake has run, OnEnable has run (and no OnDisable since), Start has run.
		internal bool awoken;
		internal bool isOn;
		internal bool started;

		/// <summary>
		/// Runs the routine at once up to its first yield, then resumes it each frame after Update.
		/// An inactive object cannot start one.
		/// </summary>
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (!gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			var co = new Coroutine { owner = this };
			co.stack.Push(routine);
			Engine.coroutines.Add(co);
			Engine.Advance(co);
			return co;
		}

		public void StopCoroutine(Coroutine routine)
		{
			if (routine != null) routine.done = true;
		}

		public void StopAllCoroutines()
		{
			foreach (Coroutine co in Engine.coroutines)
				if (ReferenceEquals(co.owner, this)) co.done = true;
		}

		/// <summary>
		/// Calls the named method on this behaviour once the delay has passed in scaled time.
		/// </summary>
		public void Invoke(string methodName, float time)
		{
			Engine.invokes.Add(new Engine.PendingInvoke { owner = this, methodName = methodName, due = Time.time + time });
		}
	}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }

		public static ScriptableObject CreateInstance(Type type)
		{
			var so = (ScriptableObject)Activator.CreateInstance(type, true);
			Serializer.Fill(so);
			return so;
		}
	}

	public class YieldInstruction { }

	/// <summary>
	/// A running coroutine: a stack of enumerators (nested ones on top) and what it waits for.
	/// </summary>
	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal float resumeTime;
		internal Coroutine waitFor;
		internal int lastFrame = -1;
		internal bool done;

		internal Coroutine() { }
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;

		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute { }

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HideInInspector : Attribute { }

	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public class HeaderAttribute : Attribute
	{
		public readonly string header;
		public HeaderAttribute(string header) { this.header = header; }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class TooltipAttribute : Attribute
	{
		public readonly string tooltip;
		public TooltipAttribute(string tooltip) { this.tooltip = tooltip; }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class MultilineAttribute : Attribute
	{
		public readonly int lines;
		public MultilineAttribute() { lines = 3; }
		public MultilineAttribute(int lines) { this.lines = lines; }
	}

	[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
	public sealed class ContextMenu : Attribute
	{
		public readonly string menuItem;
		public ContextMenu(string itemName) { menuItem = itemName; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ExecuteInEditMode : Attribute { }

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class AddComponentMenu : Attribute
	{
		public readonly string componentMenu;
		public AddComponentMenu(string menuName) { componentMenu = menuName; }
	}

	/// <summary>
	/// AddComponent adds the named component types first when the object lacks them.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public Type m_Type0;
		public Type m_Type1;
		public Type m_Type2;

		public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
		public RequireComponent(Type requiredComponent, Type requiredComponent2) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; }
		public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; m_Type2 = requiredComponent3; }
	}
}
