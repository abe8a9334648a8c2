// Stand-in for the Unity engine's UI (UnityEngine.UI): Selectable and its kinds (Button, Toggle, Slider); pointer events change state and fire the events.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[Serializable]
	public struct ColorBlock
	{
		public Color normalColor;
		public Color highlightedColor;
		public Color pressedColor;
		public Color selectedColor;
		public Color disabledColor;
		public float colorMultiplier;
		public float fadeDuration;

		public static ColorBlock defaultColorBlock => new ColorBlock
		{
			normalColor = new Color32(255, 255, 255, 255),
			highlightedColor = new Color32(245, 245, 245, 255),
			pressedColor = new Color32(200, 200, 200, 255),
			selectedColor = new Color32(245, 245, 245, 255),
			disabledColor = new Color32(200, 200, 200, 128),
			colorMultiplier = 1f,
			fadeDuration = 0.1f
		};
	}

	public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
	{
		public enum Transition
		{
			None,
			ColorTint,
			SpriteSwap,
			Animation
		}

		protected enum SelectionState
		{
			Normal,
			Highlighted,
			Pressed,
			Selected,
			Disabled
		}

		[SerializeField] private Transition m_Transition = Transition.ColorTint;
		[SerializeField] private ColorBlock m_Colors = ColorBlock.defaultColorBlock;
		[SerializeField] private Graphic m_TargetGraphic;
		[SerializeField] private bool m_Interactable = true;

		[NonSerialized] private bool _pointerDown;
		[NonSerialized] private bool _pointerInside;

		public Transition transition
		{
			get => m_Transition;
			set => m_Transition = value;
		}

		public ColorBlock colors
		{
			get => m_Colors;
			set => m_Colors = value;
		}

		public Graphic targetGraphic
		{
			get => m_TargetGraphic;
			set => m_TargetGraphic = value;
		}

		public bool interactable
		{
			get => m_Interactable;
			set
			{
				m_Interactable = value;
				DoStateTransition(currentSelectionState, false);
			}
		}

		/// <summary>
		/// Never gives Selected in this stub, which has no select or deselect handling, unlike
		/// Unity, where the EventSystem's current selection yields Selected, so selectedColor is
		/// never applied here.
		/// </summary>
		protected SelectionState currentSelectionState
		{
			get
			{
				if (!IsInteractable())
				{
					return SelectionState.Disabled;
				}
				if (_pointerDown)
				{
					return SelectionState.Pressed;
				}
				return _pointerInside ? SelectionState.Highlighted : SelectionState.Normal;
			}
		}

		/// Interactable when its own flag and every CanvasGroup above it allow it.
		public virtual bool IsInteractable()
		{
			if (!m_Interactable)
			{
				return false;
			}
			foreach (var group in GetComponentsInParent<CanvasGroup>())
			{
				if (!group.interactable)
				{
					return false;
				}
				if (group.ignoreParentGroups)
				{
					break;
				}
			}
			return true;
		}

		protected override void OnEnable()
		{
			DoStateTransition(currentSelectionState, true);
		}

		protected override void OnDisable()
		{
			_pointerDown = false;
			_pointerInside = false;
		}

		protected virtual void DoStateTransition(SelectionState state, bool instant)
		{
			// Only ColorTint has an effect in this stub, while SpriteSwap and Animation do
			// nothing, unlike Unity, which swaps sprites or sets animator triggers for them.
			if (!gameObject.activeInHierarchy || m_Transition != Transition.ColorTint || m_TargetGraphic == null)
			{
				return;
			}
			Color tint;
			switch (state)
			{
				case SelectionState.Highlighted:
					tint = m_Colors.highlightedColor;
					break;
				case SelectionState.Pressed:
					tint = m_Colors.pressedColor;
					break;
				case SelectionState.Selected:
					tint = m_Colors.selectedColor;
					break;
				case SelectionState.Disabled:
					tint = m_Colors.disabledColor;
					break;
				default:
					tint = m_Colors.normalColor;
					break;
			}
			m_TargetGraphic.CrossFadeColor(tint * m_Colors.colorMultiplier, instant ? 0f : m_Colors.fadeDuration, true, true);
		}

		public virtual void OnPointerDown(PointerEventData eventData)
		{
			// Reacts to any mouse button and never selects the object, unlike Unity, which reacts
			// only to the left button and makes the object the EventSystem's selection.
			_pointerDown = true;
			DoStateTransition(currentSelectionState, false);
		}

		public virtual void OnPointerUp(PointerEventData eventData)
		{
			_pointerDown = false;
			DoStateTransition(currentSelectionState, false);
		}

		public virtual void OnPointerEnter(PointerEventData eventData)
		{
			_pointerInside = true;
			DoStateTransition(currentSelectionState, false);
		}

		public virtual void OnPointerExit(PointerEventData eventData)
		{
			_pointerInside = false;
			DoStateTransition(currentSelectionState, false);
		}

		/// Whether a player could press it now: active, interactable, and no CanvasGroup above it
		/// blocks raycasts.
		public bool CanBePressed()
		{
			return IsActive() && IsInteractable() && Graphic.ReceivesRaycasts(this);
		}
	}

	public class Button : Selectable, IPointerClickHandler
	{
		[Serializable]
		public class ButtonClickedEvent : UnityEvent
		{
		}

		[SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

		public ButtonClickedEvent onClick
		{
			get => m_OnClick;
			set => m_OnClick = value;
		}

		/// Presses the button as a tap would: onClick fires when the button can be pressed.
		public bool Press()
		{
			if (!CanBePressed())
			{
				return false;
			}
			m_OnClick.Invoke();
			return true;
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Left)
			{
				Press();
			}
		}
	}

	public class Toggle : Selectable, IPointerClickHandler
	{
		[Serializable]
		public class ToggleEvent : UnityEvent<bool>
		{
		}

		[SerializeField] private bool m_IsOn;

		public ToggleEvent onValueChanged = new ToggleEvent();

		public bool isOn
		{
			get => m_IsOn;
			set
			{
				if (m_IsOn == value)
				{
					return;
				}
				m_IsOn = value;
				onValueChanged.Invoke(value);
			}
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Left && CanBePressed())
			{
				isOn = !isOn;
			}
		}
	}

	/// <summary>
	/// Has no drag or key handling, so only setting value changes it, unlike Unity's Slider, which
	/// follows pointer drags and navigation keys.
	/// </summary>
	public class Slider : Selectable
	{
		[Serializable]
		public class SliderEvent : UnityEvent<float>
		{
		}

		[SerializeField] private float m_MinValue;
		[SerializeField] private float m_MaxValue = 1f;
		[SerializeField] private bool m_WholeNumbers;
		[SerializeField] private float m_Value;

		public SliderEvent onValueChanged = new SliderEvent();

		public float value
		{
			get => m_Value;
			set
			{
				float clamped = Mathf.Clamp(value, m_MinValue, m_MaxValue);
				if (m_WholeNumbers)
				{
					clamped = Mathf.Round(clamped);
				}
				if (clamped == m_Value)
				{
					return;
				}
				m_Value = clamped;
				onValueChanged.Invoke(clamped);
			}
		}
	}
}
