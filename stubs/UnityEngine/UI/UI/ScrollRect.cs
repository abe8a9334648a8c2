// Stand-in for the Unity engine's UI (UnityEngine.UI): ScrollRect that moves its content by drags, normalized positions, inertia and elastic or clamped bounds, and reports moves through onValueChanged.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public class ScrollRect : UIBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IEndDragHandler, IDragHandler
	{
		public enum MovementType
		{
			Unrestricted,
			Elastic,
			Clamped
		}

		[Serializable]
		public class ScrollRectEvent : UnityEvent<Vector2>
		{
		}

		[SerializeField] private RectTransform m_Content;
		[SerializeField] private bool m_Horizontal = true;
		[SerializeField] private bool m_Vertical = true;
		[SerializeField] private MovementType m_MovementType = MovementType.Elastic;
		[SerializeField] private float m_Elasticity = 0.1f;
		[SerializeField] private bool m_Inertia = true;
		[SerializeField] private float m_DecelerationRate = 0.135f;
		[SerializeField] private RectTransform m_Viewport;
		[SerializeField] private ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();

		[NonSerialized] private Vector2 _velocity;
		/// <summary>
		/// This stub does not reset it on disable, unlike Unity, whose OnDisable clears dragging
		/// and velocity, so a drag cut short by disabling stops LateUpdate from coasting or
		/// springing back until OnEndDrag arrives.
		/// </summary>
		[NonSerialized] private bool _dragging;
		[NonSerialized] private Vector2 _pointerStart;
		[NonSerialized] private Vector2 _contentStart;
		[NonSerialized] private Vector2 _prevPosition;

		public RectTransform content
		{
			get => m_Content;
			set => m_Content = value;
		}

		public RectTransform viewport
		{
			get => m_Viewport;
			set => m_Viewport = value;
		}

		public bool horizontal
		{
			get => m_Horizontal;
			set => m_Horizontal = value;
		}

		public bool vertical
		{
			get => m_Vertical;
			set => m_Vertical = value;
		}

		public MovementType movementType
		{
			get => m_MovementType;
			set => m_MovementType = value;
		}

		public float elasticity
		{
			get => m_Elasticity;
			set => m_Elasticity = value;
		}

		public bool inertia
		{
			get => m_Inertia;
			set => m_Inertia = value;
		}

		public float decelerationRate
		{
			get => m_DecelerationRate;
			set => m_DecelerationRate = value;
		}

		public ScrollRectEvent onValueChanged
		{
			get => m_OnValueChanged;
			set => m_OnValueChanged = value;
		}

		public Vector2 velocity
		{
			get => _velocity;
			set => _velocity = value;
		}

		protected RectTransform viewRect => m_Viewport != null ? m_Viewport : (RectTransform)transform;

		public Vector2 normalizedPosition
		{
			get => new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition);
			set
			{
				SetNormalizedPosition(value.x, 0);
				SetNormalizedPosition(value.y, 1);
			}
		}

		public float horizontalNormalizedPosition
		{
			get => GetNormalizedPosition(0);
			set => SetNormalizedPosition(value, 0);
		}

		public float verticalNormalizedPosition
		{
			get => GetNormalizedPosition(1);
			set => SetNormalizedPosition(value, 1);
		}

		public void StopMovement()
		{
			_velocity = Vector2.zero;
		}

		public virtual void OnInitializePotentialDrag(PointerEventData eventData)
		{
			// Clears velocity for any mouse button here, while Unity does so only for the left
			// button.
			_velocity = Vector2.zero;
		}

		public virtual void OnBeginDrag(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left || !IsActive())
			{
				return;
			}
			// Kept in screen pixels here, while Unity converts the pointer into viewRect's local
			// space, so on a scaled canvas this stub moves content by screen pixels rather than
			// local units.
			_pointerStart = eventData.position;
			_contentStart = m_Content.anchoredPosition;
			_dragging = true;
		}

		public virtual void OnDrag(PointerEventData eventData)
		{
			if (!_dragging || !IsActive())
			{
				return;
			}
			Vector2 position = _contentStart + eventData.position - _pointerStart;
			Vector2 offset = CalculateOffset(position - m_Content.anchoredPosition);
			position += offset;
			if (m_MovementType == MovementType.Elastic)
			{
				Rect view = viewRect.rect;
				position.x -= offset.x != 0 ? RubberDelta(offset.x, view.width) : 0;
				position.y -= offset.y != 0 ? RubberDelta(offset.y, view.height) : 0;
			}
			SetContentAnchoredPosition(position);
		}

		public virtual void OnEndDrag(PointerEventData eventData)
		{
			// Ends the drag for any button here, while Unity ends it only for the left button.
			_dragging = false;
		}

		protected virtual void LateUpdate()
		{
			if (m_Content == null)
			{
				return;
			}
			float deltaTime = Time.unscaledDeltaTime;
			Vector2 offset = CalculateOffset(Vector2.zero);
			if (!_dragging && (offset != Vector2.zero || _velocity != Vector2.zero))
			{
				Vector2 position = m_Content.anchoredPosition;
				position.x = Move(position.x, offset.x, ref _velocity.x, deltaTime);
				position.y = Move(position.y, offset.y, ref _velocity.y, deltaTime);
				if (m_MovementType == MovementType.Clamped)
				{
					position += CalculateOffset(position - m_Content.anchoredPosition);
				}
				SetContentAnchoredPosition(position);
			}
			if (_dragging && m_Inertia && deltaTime > 0)
			{
				Vector2 newVelocity = (m_Content.anchoredPosition - _prevPosition) / deltaTime;
				_velocity = Vector2.Lerp(_velocity, newVelocity, deltaTime * 10);
			}
			// Fires only when the content moved, while Unity also fires when the view or content
			// bounds change.
			if (m_Content.anchoredPosition != _prevPosition)
			{
				_prevPosition = m_Content.anchoredPosition;
				m_OnValueChanged.Invoke(normalizedPosition);
			}
		}

		private float Move(float position, float offset, ref float speed, float deltaTime)
		{
			if (m_MovementType == MovementType.Elastic && offset != 0)
			{
				position = Mathf.SmoothDamp(position, position + offset, ref speed, m_Elasticity, Mathf.Infinity, deltaTime);
			}
			else if (m_Inertia)
			{
				speed *= Mathf.Pow(m_DecelerationRate, deltaTime);
				position += speed * deltaTime;
			}
			else
			{
				speed = 0;
			}
			if (Mathf.Abs(speed) < 1)
			{
				speed = 0;
			}
			return position;
		}

		private static float RubberDelta(float overStretching, float viewSize)
		{
			return (1 - 1 / (Mathf.Abs(overStretching) * 0.55f / viewSize + 1)) * viewSize * Mathf.Sign(overStretching);
		}

		protected virtual void SetContentAnchoredPosition(Vector2 position)
		{
			Vector2 current = m_Content.anchoredPosition;
			if (!m_Horizontal)
			{
				position.x = current.x;
			}
			if (!m_Vertical)
			{
				position.y = current.y;
			}
			if (position != current)
			{
				m_Content.anchoredPosition = position;
			}
		}

		/// The content's rect in its parent's space (taken to be the viewport's), grown to the view
		/// size around its pivot when smaller, as Unity does.
		private Rect ContentBounds()
		{
			Rect view = viewRect.rect;
			var parent = m_Content.parent as RectTransform;
			Rect parentRect = parent != null ? parent.rect : view;
			Rect own = m_Content.rect;
			float xMin = parentRect.xMin + m_Content.anchorMin.x * parentRect.width + m_Content.anchoredPosition.x - m_Content.sizeDelta.x * m_Content.pivot.x;
			float yMin = parentRect.yMin + m_Content.anchorMin.y * parentRect.height + m_Content.anchoredPosition.y - m_Content.sizeDelta.y * m_Content.pivot.y;
			float width = own.width;
			float height = own.height;
			if (width < view.width)
			{
				xMin -= (view.width - width) * m_Content.pivot.x;
				width = view.width;
			}
			if (height < view.height)
			{
				yMin -= (view.height - height) * m_Content.pivot.y;
				height = view.height;
			}
			return new Rect(xMin, yMin, width, height);
		}

		private Vector2 CalculateOffset(Vector2 delta)
		{
			Vector2 offset = Vector2.zero;
			if (m_MovementType == MovementType.Unrestricted || m_Content == null)
			{
				return offset;
			}
			Rect view = viewRect.rect;
			Rect bounds = ContentBounds();
			float xMin = bounds.xMin + delta.x;
			float yMin = bounds.yMin + delta.y;
			if (m_Horizontal)
			{
				if (xMin > view.xMin)
				{
					offset.x = view.xMin - xMin;
				}
				else if (xMin + bounds.width < view.xMax)
				{
					offset.x = view.xMax - (xMin + bounds.width);
				}
			}
			if (m_Vertical)
			{
				if (yMin + bounds.height < view.yMax)
				{
					offset.y = view.yMax - (yMin + bounds.height);
				}
				else if (yMin > view.yMin)
				{
					offset.y = view.yMin - yMin;
				}
			}
			return offset;
		}

		private float GetNormalizedPosition(int axis)
		{
			if (m_Content == null)
			{
				return 0;
			}
			Rect view = viewRect.rect;
			Rect bounds = ContentBounds();
			float viewMin = axis == 0 ? view.xMin : view.yMin;
			float contentMin = axis == 0 ? bounds.xMin : bounds.yMin;
			float hidden = axis == 0 ? bounds.width - view.width : bounds.height - view.height;
			if (hidden <= 0)
			{
				return viewMin > contentMin ? 1 : 0;
			}
			return (viewMin - contentMin) / hidden;
		}

		protected virtual void SetNormalizedPosition(float value, int axis)
		{
			if (m_Content == null)
			{
				return;
			}
			Rect view = viewRect.rect;
			Rect bounds = ContentBounds();
			float viewMin = axis == 0 ? view.xMin : view.yMin;
			float contentMin = axis == 0 ? bounds.xMin : bounds.yMin;
			float hidden = axis == 0 ? bounds.width - view.width : bounds.height - view.height;
			float delta = viewMin - value * hidden - contentMin;
			if (Mathf.Abs(delta) <= 0.01f)
			{
				return;
			}
			Vector2 position = m_Content.anchoredPosition;
			if (axis == 0)
			{
				position.x += delta;
				_velocity.x = 0;
			}
			else
			{
				position.y += delta;
				_velocity.y = 0;
			}
			m_Content.anchoredPosition = position;
		}
	}
}
