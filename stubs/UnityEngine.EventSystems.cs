// Stand-in for UnityEngine.EventSystems: UIBehaviour, the EventSystem, pointer event data, the handler interfaces and ExecuteEvents.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	/// <summary>
	/// Base of the UI components: the lifecycle messages are protected virtual, as in Unity, so a
	/// subclass overrides them or hides them with its own.
	/// </summary>
	public abstract class UIBehaviour : MonoBehaviour
	{
		protected virtual void Awake() { }
		protected virtual void OnEnable() { }
		protected virtual void Start() { }
		protected virtual void OnDisable() { }
		protected virtual void OnDestroy() { }
	}

	public class EventSystem : UIBehaviour
	{
		public static EventSystem current { get; set; }

		public int pixelDragThreshold = 10;

		public GameObject currentSelectedGameObject { get; private set; }

		/// <summary>
		/// Not Unity's: the UI objects under the pointer now, topmost first. The stand-in casts no rays
		/// into the UI, so the start (or the test) that puts a pointer over a UI element lists it here,
		/// and clears the list when the pointer leaves.
		/// </summary>
		public readonly List<GameObject> PointerHits = new List<GameObject>();

		protected override void OnEnable()
		{
			base.OnEnable();
			current = this;
		}

		protected override void OnDisable()
		{
			if (current == this)
				current = null;
			base.OnDisable();
		}

		/// <summary>
		/// Not Unity's: UI events the start or a test hands in (a button's event, a handler a click
		/// reaches). They run in this component's Update, inside a frame, as Unity's input module
		/// dispatches them.
		/// </summary>
		readonly Queue<System.Action> pendingEvents = new Queue<System.Action>();

		public void Dispatch(System.Action uiEvent)
		{
			pendingEvents.Enqueue(uiEvent);
		}

		public void Update()
		{
			while (pendingEvents.Count > 0)
				pendingEvents.Dequeue()();
		}

		public void SetSelectedGameObject(GameObject selected)
		{
			currentSelectedGameObject = selected;
		}

		/// <summary>
		/// The mouse pointer (id -1), as in Unity.
		/// </summary>
		public bool IsPointerOverGameObject()
		{
			return IsPointerOverGameObject(-1);
		}

		/// <summary>
		/// True when an object in PointerHits is active in the hierarchy; every pointer id is answered
		/// from the one list.
		/// </summary>
		public bool IsPointerOverGameObject(int pointerId)
		{
			for (int i = 0; i < PointerHits.Count; i++)
				if (PointerHits[i] != null && PointerHits[i].activeInHierarchy)
					return true;
			return false;
		}
	}

	public abstract class AbstractEventData
	{
		protected bool m_Used;

		public virtual bool used { get { return m_Used; } }

		public virtual void Use() { m_Used = true; }

		public virtual void Reset() { m_Used = false; }
	}

	public class BaseEventData : AbstractEventData
	{
		public BaseEventData(EventSystem eventSystem) { }
	}

	public class PointerEventData : BaseEventData
	{
		public enum InputButton { Left = 0, Right = 1, Middle = 2 }

		public Vector2 position { get; set; }
		public Vector2 pressPosition { get; set; }
		public Vector2 delta { get; set; }
		public InputButton button { get; set; }
		public int pointerId { get; set; }
		public int clickCount { get; set; }

		public PointerEventData(EventSystem eventSystem) : base(eventSystem)
		{
			pointerId = -1;
		}
	}

	public interface IEventSystemHandler { }

	public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
	public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
	public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
	public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
	public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
	public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }

	/// <summary>
	/// Sends an event to the handlers on an object, as Unity's input module does once it knows what the
	/// pointer is over: ExecuteHierarchy finds the target or its nearest parent with a handler of the
	/// kind and calls every such handler there.
	/// </summary>
	public static class ExecuteEvents
	{
		public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

		public static T ValidateEventData<T>(BaseEventData data) where T : class
		{
			T result = data as T;
			if (result == null)
				throw new System.ArgumentException("Invalid type: " + (data == null ? "null" : data.GetType().Name) + " passed to event expecting " + typeof(T).Name);
			return result;
		}

		static readonly EventFunction<IPointerDownHandler> s_PointerDownHandler = (h, d) => h.OnPointerDown(ValidateEventData<PointerEventData>(d));
		static readonly EventFunction<IPointerUpHandler> s_PointerUpHandler = (h, d) => h.OnPointerUp(ValidateEventData<PointerEventData>(d));
		static readonly EventFunction<IPointerClickHandler> s_PointerClickHandler = (h, d) => h.OnPointerClick(ValidateEventData<PointerEventData>(d));
		static readonly EventFunction<IBeginDragHandler> s_BeginDragHandler = (h, d) => h.OnBeginDrag(ValidateEventData<PointerEventData>(d));
		static readonly EventFunction<IDragHandler> s_DragHandler = (h, d) => h.OnDrag(ValidateEventData<PointerEventData>(d));
		static readonly EventFunction<IEndDragHandler> s_EndDragHandler = (h, d) => h.OnEndDrag(ValidateEventData<PointerEventData>(d));

		public static EventFunction<IPointerDownHandler> pointerDownHandler { get { return s_PointerDownHandler; } }
		public static EventFunction<IPointerUpHandler> pointerUpHandler { get { return s_PointerUpHandler; } }
		public static EventFunction<IPointerClickHandler> pointerClickHandler { get { return s_PointerClickHandler; } }
		public static EventFunction<IBeginDragHandler> beginDragHandler { get { return s_BeginDragHandler; } }
		public static EventFunction<IDragHandler> dragHandler { get { return s_DragHandler; } }
		public static EventFunction<IEndDragHandler> endDragHandler { get { return s_EndDragHandler; } }

		/// <summary>
		/// Calls the functor on each component of target that implements T; a component that is a
		/// Behaviour must be active and enabled. True when any handler was called.
		/// </summary>
		public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
		{
			List<T> handlers = GetHandlers<T>(target);
			for (int i = 0; i < handlers.Count; i++)
			{
				try
				{
					functor(handlers[i], eventData);
				}
				catch (System.Exception e)
				{
					// Unity logs a handler's exception and goes on with the next handler.
					Debug.LogException(e);
				}
			}
			return handlers.Count > 0;
		}

		/// <summary>
		/// Executes on the first object, from root up through its parents, that has a handler of the
		/// kind, and returns that object (null when none has one).
		/// </summary>
		public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler
		{
			GameObject handler = GetEventHandler<T>(root);
			if (handler != null)
				Execute(handler, eventData, callbackFunction);
			return handler;
		}

		public static bool CanHandleEvent<T>(GameObject go) where T : IEventSystemHandler
		{
			return GetHandlers<T>(go).Count > 0;
		}

		public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
		{
			if (root == null)
				return null;
			for (Transform t = root.transform; t != null; t = t.parent)
				if (CanHandleEvent<T>(t.gameObject))
					return t.gameObject;
			return null;
		}

		static List<T> GetHandlers<T>(GameObject go) where T : IEventSystemHandler
		{
			var result = new List<T>();
			if (go == null || !go.activeInHierarchy)
				return result;
			foreach (Component component in go.GetComponents<Component>())
			{
				if (!(component is T))
					continue;
				Behaviour behaviour = component as Behaviour;
				if (behaviour != null && !behaviour.isActiveAndEnabled)
					continue;
				result.Add((T)(object)component);
			}
			return result;
		}
	}
}
