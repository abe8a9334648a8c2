// Stand-in for the Unity engine's event system (UnityEngine.EventSystems): UIBehaviour, pointer event data, handler interfaces and a screen-space raycast over the active UI graphics.
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour
	{
		protected virtual void Awake()
		{
		}

		protected virtual void OnEnable()
		{
		}

		protected virtual void Start()
		{
		}

		protected virtual void OnDisable()
		{
		}

		protected virtual void OnDestroy()
		{
		}

		public virtual bool IsActive()
		{
			return isActiveAndEnabled;
		}
	}

	public interface IEventSystemHandler
	{
	}

	public interface IPointerClickHandler : IEventSystemHandler
	{
		void OnPointerClick(PointerEventData eventData);
	}

	public interface IPointerDownHandler : IEventSystemHandler
	{
		void OnPointerDown(PointerEventData eventData);
	}

	public interface IPointerUpHandler : IEventSystemHandler
	{
		void OnPointerUp(PointerEventData eventData);
	}

	public interface IPointerEnterHandler : IEventSystemHandler
	{
		void OnPointerEnter(PointerEventData eventData);
	}

	public interface IPointerExitHandler : IEventSystemHandler
	{
		void OnPointerExit(PointerEventData eventData);
	}

	public interface IInitializePotentialDragHandler : IEventSystemHandler
	{
		void OnInitializePotentialDrag(PointerEventData eventData);
	}

	public interface IBeginDragHandler : IEventSystemHandler
	{
		void OnBeginDrag(PointerEventData eventData);
	}

	public interface IDragHandler : IEventSystemHandler
	{
		void OnDrag(PointerEventData eventData);
	}

	public interface IEndDragHandler : IEventSystemHandler
	{
		void OnEndDrag(PointerEventData eventData);
	}

	public class BaseEventData
	{
		private readonly EventSystem _eventSystem;

		public BaseEventData(EventSystem eventSystem)
		{
			_eventSystem = eventSystem;
		}
	}

	public class PointerEventData : BaseEventData
	{
		public enum InputButton
		{
			Left,
			Right,
			Middle
		}

		public PointerEventData(EventSystem eventSystem) : base(eventSystem)
		{
		}

		public int pointerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 delta { get; set; }
		public Vector2 pressPosition { get; set; }
		public InputButton button { get; set; }
	}

	public struct RaycastResult
	{
		public GameObject gameObject;
		public Vector2 screenPosition;
	}

	public class EventSystem : UIBehaviour
	{
		private static EventSystem _current;

		public static EventSystem current
		{
			get
			{
				// With no event system yet, this stub creates one on a kept-alive object. Unity's
				// current instead stays null until an enabled EventSystem exists.
				if (_current == null)
				{
					var go = new GameObject("EventSystem");
					DontDestroyOnLoad(go);
					_current = go.AddComponent<EventSystem>();
				}
				return _current;
			}
			set => _current = value;
		}

		/// <summary>
		/// Disabling or destroying this object never clears current in this stub. In Unity, a
		/// disabled EventSystem stops being current.
		/// </summary>
		protected override void OnEnable()
		{
			_current = this;
		}

		/// Hits every active graphic that takes raycasts and whose rect, in world space, holds the
		/// screen position (screen-space canvases: world units are pixels); topmost last added first.
		public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
		{
			// Hits are appended without clearing the list first, unlike Unity, which clears it. No
			// raycaster modules or depth sort are used here.
			var graphics = Graphic.ActiveGraphics;
			for (int i = graphics.Count - 1; i >= 0; i--)
			{
				var graphic = graphics[i];
				if (graphic.raycastTarget && Graphic.ReceivesRaycasts(graphic) && Graphic.Contains(graphic.rectTransform, eventData.position))
				{
					raycastResults.Add(new RaycastResult { gameObject = graphic.gameObject, screenPosition = eventData.position });
				}
			}
		}
	}
}
