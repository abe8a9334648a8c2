/*
 * Links a vertical controller ScrollRect to a snapping page scroller on the same object. Each
 * scroll change maps the controller's normalized y to a value, mirrored for top and bottom
 * linkers. That value both moves the snap container and picks the opened, closed or blocked page.
 * User drags, landing on the opened page and page events suspend or resume this mapping through
 * _manualDragEvent. An optional second snap scroller can force the blocked page, and unrestricted
 * controller movement jumps straight to it.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Zenject;

namespace Briralix.Polygon2d
{
	[RequireComponent(typeof(ScrollRect))]
	public class UIScrollSnapLinker : MonoBehaviour, IBeginDragHandler, IEndDragHandler
	{
		[SerializeField]
		private ScrollRect _controllerScrollRect;

		[SerializeField]
		private bool _isTop;

		[SerializeField]
		private float _sensitivity = 1;

		[SerializeField]
		private float _activateSize = 1;

		[SerializeField]
		private float _scrollValue = 0.5f;

		[SerializeField]
		private int _closedPage;

		[SerializeField]
		private int _openedPage;

		[SerializeField]
		private int _startingScreen;

		[SerializeField]
		private ScrollSnapBase _antiScrollSnap;

		[SerializeField]
		private int _blockManualPageSelect = -1;

		[Inject]
		private readonly CoroutineManager _coroutineManager;

		[Inject]
		private readonly SignalBus _signalBus;

		/// <summary>
		/// The page this linker last selected; it can differ from the snap scroller's CurrentPage
		/// when ChangePage runs without setCurrentPage.
		/// </summary>
		private int _currentPage;
		
		private ScrollSnapBase _scrollSnap;

		private float _targetPosition;
		
		private Coroutine _setPositionCoroutine;

		/// <summary>
		/// While true, controller scrolling neither moves nor re-pages the snap scroller.
		/// </summary>
		private bool _manualDragEvent;

		/// <summary>
		/// The last processed controller position; positive infinity forces the next update past
		/// the small-move filter.
		/// </summary>
		private Vector2 _currentPosition;

		private float _currentValue;
		private float _currentValueWithSpeed;

		private bool _unrestricted;

		private void Awake()
		{
			_scrollSnap = GetComponent<ScrollSnapBase>();
			
			_signalBus.Subscribe<OnSharingZoomoutFinishedSignal>(UpdateScrollRect);
			
			if (_scrollSnap != null)
			{
				_controllerScrollRect.onValueChanged.AddListener(UpdateScrollRect);
				_scrollSnap.OnSelectionPageChangedEvent.AddListener(OnPageSelect);
				_scrollSnap.OnSelectionChangeStartEvent.AddListener(OnSelectionChangeStartEvent);
				_scrollSnap.OnSelectionChangeEndEvent.AddListener(OnSelectionChangeEndEvent);
				_scrollSnap.StartingScreen = _startingScreen;
			}
			
			if (_antiScrollSnap != null)
			{
				_antiScrollSnap.OnSelectionPageChangedEvent.AddListener(OnAntiScrollSnapSelectionChangeStartEvent);
			}
			
			// Overwrites the serialized _closedPage with 1, and the linker starts on that page.
			_closedPage = 1;
			_currentPage = _closedPage;
		}

		private void OnDisable()
		{
			_controllerScrollRect.onValueChanged.RemoveListener(UpdateScrollRect);
			
			if (_scrollSnap != null)
			{
				_scrollSnap.OnSelectionPageChangedEvent.RemoveListener(OnPageSelect);
				_scrollSnap.OnSelectionChangeStartEvent.RemoveListener(OnSelectionChangeStartEvent);
				_scrollSnap.OnSelectionChangeEndEvent.RemoveListener(OnSelectionChangeEndEvent);
			}
			
			if (_antiScrollSnap != null)
			{
				_antiScrollSnap.OnSelectionPageChangedEvent.RemoveListener(OnAntiScrollSnapSelectionChangeStartEvent);
			}
		}

		protected void OnAntiScrollSnapSelectionChangeStartEvent(int page)
		{
			// The other scroller reaching the blocked page forces this one there too; when it
			// leaves while this one sits on it, this one re-syncs from the controller.
			if (page == _blockManualPageSelect)
			{
				ChangePage(_blockManualPageSelect, true, true);
			}
			else if (_currentPage == _blockManualPageSelect)
			{
				UpdateScrollRect();
			}
		}

		private void Start()
		{
			// Starts as if the controller sat at the top, y = 1.
			UpdateScrollRect(Vector2.up);
		}

		private void OnSelectionChangeStartEvent()
		{
		}

		private void OnSelectionChangeEndEvent(int page)
		{
			_manualDragEvent = false;
			
			// A settled page other than the opened one resumes tracking and forces a fresh update.
			if (page != _openedPage)
			{
				UpdateScrollRect();
			}
		}

		private void ChangePage(int page, bool setCurrentPage = false, bool force = false)
		{
			// force skips both the same-page checks and re-issues the change to the snap scroller.
			if (page != _currentPage || force)
			{
				if (setCurrentPage)
				{
					_currentPage = page;
				}
				if (page != _scrollSnap.CurrentPage || force)
				{
					_scrollSnap.ChangePage(page);
				}
			}
		}

		private void OnPageSelect(int page)
		{
			if (page != _currentPage)
			{
				_manualDragEvent = false;
				
				_currentPage = page;
				
				// Landing manually on the blocked page bounces back to the closed page.
				if (page == _blockManualPageSelect)
				{
					ChangePage(_closedPage, true);
				}
				else if (page == _openedPage)
				{
					_manualDragEvent = true;
				}
			}
		}

		private void UpdateScrollRect()
		{
			_currentPosition = Vector2.positiveInfinity;
			UpdateScrollRect(_controllerScrollRect.normalizedPosition);
		}

		private void UpdateScrollRect(Vector2 position)
        {
            // The first update moves to the blocked page. The next finds it current, forces the
            // change again and latches _unrestricted, so later updates do nothing until movement
            // is restricted again.
            if (_controllerScrollRect.movementType == ScrollRect.MovementType.Unrestricted)
			{
				if (!_unrestricted)
				{
					_unrestricted = _currentPage == _blockManualPageSelect;
					ChangePage(_blockManualPageSelect, true, _unrestricted);
				}
                return;
			}
			
			_unrestricted = false;

			// Top: y 1 gives 0.5 and y 0.5 gives 0. Bottom: y 0 gives 0.5 and y 0.5 gives 1.
			_currentValue = _isTop ? position.y - 0.5f : 0.5f + position.y;
			_currentValueWithSpeed = _currentValue * _sensitivity;

			if (_antiScrollSnap != null && _antiScrollSnap.CurrentPage == _blockManualPageSelect)
			{
				return;
			}
			
            // Ignores moves smaller than 0.001 in normalized units since the last processed
            // position.
            if (Mathf.Abs(Vector2.Distance(_currentPosition, position)) < 0.001f)
            {
                return;
            }

			if (_manualDragEvent)
			{
				return;
			}

			if (_scrollSnap.CurrentPage == _openedPage)
            {
                return;
            }
            
			if (_isTop)
			{
				// On overscroll past the top the container follows _currentValue; for example, y
				// 1.3 gives 0.8.
				if (position.y > 1)
				{
					if (_scrollSnap.CurrentPage != _openedPage)
					{
						SetPosition(Mathf.Clamp01(_currentValue));
						CheckPage(false);
					}
				}
				else if (position.y < 0)
				{
					CheckPage(false);
				}
				else
				{
					CheckPage(false);

					if (_scrollSnap.CurrentPage != _openedPage)
					{
						// While not on the opened page, the top linker caps the snap position at
						// 0.5.
						SetPosition(Mathf.Clamp(position.y, 0, 0.5f));
					}
					else
					{
						SetPosition(Mathf.Clamp01(position.y));
					}
				}
			}
			else
			{
				if (position.y > 1)
				{
					CheckPage(false);
				}
				else if (position.y < 0)
				{
					if (_scrollSnap.CurrentPage != _openedPage)
					{
						SetPosition(Mathf.Clamp01(_currentValue));
						CheckPage(false);
					}
				}
				else
				{
					CheckPage(false);
					
					if (position.y > 0.5)
					{
						SetPosition(Mathf.Clamp01(position.y));
					}
					else
					{
						if (_scrollSnap.CurrentPage != _openedPage)
						{
							SetPosition(Mathf.Clamp(position.y, 0.5f, 1));
						}
						else
						{
							SetPosition(Mathf.Clamp01(position.y));
						}
					}
				}
			}

			_currentPosition = position;
		}
		
		private void CheckPage(bool force = false)
		{
			if (_isTop)
			{
				// Opening uses the scaled value: with _sensitivity 2 and _activateSize 1, top y 1
				// gives 0.5 × 2 = 1 and opens, without updating _currentPage.
				if (_currentValueWithSpeed >= _activateSize)
				{
					ChangePage(_openedPage, false, force);
				}
				else if (_currentValue <= 0)
				{
					ChangePage(_blockManualPageSelect, true, force);
				}
				else if (_currentValue >= 1)
				{
					ChangePage(_openedPage, true, force);
				}
				else
				{
					if (_scrollSnap.CurrentPage == _blockManualPageSelect)
					{
						if (_currentValue >= 0.5f)
						{
							ChangePage(_closedPage, true, force);
						}
					}
					else if (_scrollSnap.CurrentPage == _openedPage)
					{
						if (_currentValue < 0.5f)
						{
							ChangePage(_closedPage, true, force);
						}
					}
				}
			}
			else
			{
				// Bottom mirror: opens when the scaled value is at or below _activateSize; for
				// example, _sensitivity 1 and _activateSize 0.2 open at y -0.3.
				if (_currentValueWithSpeed <= _activateSize)
				{
					ChangePage(_openedPage, false, force);
				}
				else if (_currentValue >= 1)
				{
					ChangePage(_blockManualPageSelect, true, force);
				}
				else
				{
					if (_scrollSnap.CurrentPage == _blockManualPageSelect)
					{
						if (_currentValue <= 0.5f) 
						{
							ChangePage(_closedPage, true, force);
						}
					}
					else if (_scrollSnap.CurrentPage == _openedPage)
					{
						if (_currentValue > 0.5) 
						{
							ChangePage(_closedPage, true, force);
						}
					}
				}
			}
		}
		
		private void SetPosition(float position)
		{
			_targetPosition = Mathf.Clamp01(position);
			
			// Both branches pass disableLerp false, so the lerp flag is left as it is.
			if (_scrollSnap._lerp)
			{
				SetScrollSnapPosition(_targetPosition, false);
			}
			else
			{
				SetScrollSnapPosition(_targetPosition, false);
			}
		}
		
		private void SetScrollSnapPosition(float position, bool disableLerp = false)
		{
			_scrollSnap._scroll_rect.verticalNormalizedPosition = position;
			
			// Retargets the lerp to where the container now sits, so lerping does not move it away
			// from the position just set.
			_scrollSnap._lerp_target = _scrollSnap._screensContainer.localPosition;
			_scrollSnap._lerp &= !disableLerp;
		}

		public void OnBeginDrag(PointerEventData eventData)
		{
			_manualDragEvent = true;
		}

		public void OnEndDrag(PointerEventData eventData)
		{
			// Releasing a drag on the opened page keeps tracking suspended.
			if (_scrollSnap.CurrentPage != _openedPage)
			{
				_manualDragEvent = false;
			}
		}
	}
}
