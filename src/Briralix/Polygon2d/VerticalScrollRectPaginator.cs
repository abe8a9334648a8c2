/*
 * Turns a vertical ScrollRect into a paged list. Each collected child of content becomes a page,
 * stacked top-down at viewport width, and a drag ends by snapping to a page or to an edge of a
 * tall page. UpdateLayout(true), which needs the pages from Init, caches each page's bounds as
 * normalized positions where 1 is the content top and 0 its bottom. On drag end a worker task
 * estimates where inertia would stop. NextPoint or BackPoint then picks the target, and
 * ScrollToPosition smooth-damps there. Special pages are entered only whole, and each page change
 * raises onPageChange.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

namespace Briralix.Polygon2d {
	public class VerticalScrollRectPaginator : ScrollRect, IScrollSnap {
		public delegate void PageSnapChange(int page, int previousPage);

		public event PageSnapChange onPageChange;

		private readonly List<Child> _pages = new List<Child>();

		/// <summary>
		/// Per-page cache filled by UpdateLayout(true): topPosition is greater than bottomPosition,
		/// and the activate positions are the thresholds a drag must pass to leave the page
		/// downward or upward.
		/// </summary>
		[Serializable]
		private class Child {
			internal RectTransform rectTransform;

			internal float activateTopPosition;
			internal float activateBottomPosition;
			
			internal float bottomPosition;
			internal float topPosition;

			internal bool special;

			internal Child(RectTransform rectTransform) {
				this.rectTransform = rectTransform;
			}
		}

		[SerializeField]
		private bool m_IgnoreInactiveChilds = true;

		[SerializeField]
		private RectTransform m_StartPage;

		[SerializeField]
		private RectTransform[] m_SpecialPages;

		[SerializeField]
		private CanvasGroup m_BackgroundImage;

		[SerializeField]
		private float m_activateTopFactor = 0.5f;

		[SerializeField]
		private float m_activateBottomFactor = 0.5f;

		[SerializeField]
		private bool m_forceLerp;

		/// <summary>
		/// Starts at -1, so OpenStartPage falls back to page 0 on the first layout when no start
		/// page is set.
		/// </summary>
		private int _currentPage = -1;
		private bool _onDrag;
		/// <summary>
		/// Set at each drag start and cleared once a drag-end estimate has led to a snap.
		/// </summary>
		private bool _onCorrect;
		private int _previousPage;

		private int _pagesCount;

		/// <summary>
		/// normalizedPosition at drag start; CheckPage compares its y with the estimated finish to
		/// tell the drag direction.
		/// </summary>
		private Vector2 _startDragPosition;

		private Coroutine _scrollToPositionCoroutine;
		private Coroutine _currentCoroutine;

		/// <summary>
		/// Written by the worker task in GetFinishPosition and read only after that task completes.
		/// </summary>
		private float _distance;

		private Task _task;

		protected override void Start() {
			base.Start();
			// Layout is skipped while the object is inactive; ReInit can run it later.
			if (gameObject.activeInHierarchy) {
				StartCoroutine(InitCoroutine());
			}
		}

		protected virtual IEnumerator InitCoroutine() {
			// The background stays opaque while pages are repositioned and turns transparent once
			// the start page is set.
			if (m_BackgroundImage != null) {
				m_BackgroundImage.alpha = 1f;
			}
			// Waits for end of frame so child rects are laid out before pages are collected; the
			// later yields separate the forced pass from the final size-only pass.
			yield return new WaitForEndOfFrame();
			Init();
			yield return null;
			UpdateLayout(true);
			OpenStartPage();
			if (m_BackgroundImage != null) {
				m_BackgroundImage.alpha = 0f;
			}
			yield return null;
			UpdateLayout(false);
		}

		protected virtual void Init() {
			_pages.Clear();
			foreach (RectTransform rT in content) {
				// With m_IgnoreInactiveChilds off, inactive children become pages too.
				if (!m_IgnoreInactiveChilds || rT.gameObject.activeSelf) {
					_pages.Add(new Child(rT));
				}
			}

			_pagesCount = _pages.Count;
		}

		public virtual void ReInit() {
			Init();
			if (gameObject.activeInHierarchy) {
				StartCoroutine(InitCoroutine());
			}
		}

		protected virtual void UpdateLayout(bool force) {
			_pagesCount = _pages.Count;
			if (_pages.Count > 0) {
				var viewRectRect = viewport.rect;
				var width = viewRectRect.width;

				var anchoredPosition = Vector2.zero;
				var sizeDelta = 0f;
				
				foreach (Child child in _pages) {
					if (force) {
						// The forced pass pins each page to the content's top-left and stacks
						// pages downward, so anchoredPosition.y runs 0, -h0, -(h0 + h1) and so on.
						child.rectTransform.anchorMin = Vector2.up;
						child.rectTransform.anchorMax = Vector2.up;
						child.rectTransform.pivot = Vector2.up;
						child.rectTransform.anchoredPosition = anchoredPosition;
						if (m_SpecialPages.Contains(child.rectTransform)) {
							child.special = true;
						}
					}

					// Every pass stretches pages to viewport width but keeps their height; the
					// content height becomes the sum of page heights.
					child.rectTransform.sizeDelta = new Vector2(width, child.rectTransform.sizeDelta.y);
					
					anchoredPosition -= new Vector2(0, child.rectTransform.rect.height);
					sizeDelta += child.rectTransform.rect.height;
				}

				if (force) {
					content.anchorMin = Vector2.up;
					content.anchorMax = Vector2.up;
				}

				content.sizeDelta = new Vector2(width, sizeDelta);

				if (force) {
					content.anchoredPosition = Vector2.zero;
					viewRectRect = viewport.rect;
					var height = viewRectRect.height;

					foreach (Child child in _pages) {
						var rect = child.rectTransform.rect;
						// Each threshold lies a factor of the page height below the page top. When
						// that offset reaches the viewport height and there is more than one page,
						// one viewport height is subtracted.
						var activateTopPosition = rect.height * m_activateTopFactor - child.rectTransform.anchoredPosition.y;
						if (activateTopPosition >= height && _pagesCount > 1) {
							activateTopPosition -= height;
						}

						rect = child.rectTransform.rect;
						var activateBottomPosition = rect.height * m_activateBottomFactor - child.rectTransform.anchoredPosition.y;
						if (activateBottomPosition + child.rectTransform.anchoredPosition.y >= height && _pagesCount > 1) {
							activateBottomPosition -= height;
						}

						var topPosition = -child.rectTransform.anchoredPosition.y;

						rect = child.rectTransform.rect;
						var bottomPosition = rect.height - child.rectTransform.anchoredPosition.y;

						// Offsets become 1 - offset / total height. Example with pages 400, 800
						// and 400 tall (total 1600): the middle page has top 1 - 400/1600 = 0.75
						// and bottom 1 - 1200/1600 = 0.25.
						child.activateTopPosition = Mathf.Clamp01(1f - activateTopPosition / sizeDelta);
						child.activateBottomPosition = Mathf.Clamp01(1f - activateBottomPosition / sizeDelta);

						child.topPosition = Mathf.Clamp01(1f - topPosition / sizeDelta);
						child.bottomPosition = Mathf.Clamp01(1f - bottomPosition / sizeDelta);
					}
				}
			}
		}

		private bool CheckPage(float position) {
			// Converts the estimated content offset to the same scale. A value below the start y
			// means the drag went toward later pages; an equal value changes nothing and returns
			// false.
			position /= content.rect.height;
			position = Mathf.Clamp01(1f - position);
			if (position < _startDragPosition.y) {
				return NextPoint(position);
			}

			return position > _startDragPosition.y && BackPoint(position);
		}

		public override void OnBeginDrag(PointerEventData eventData) {
			base.OnBeginDrag(eventData);
			_onDrag = true;
			_onCorrect = true;
			inertia = true;
			_startDragPosition = normalizedPosition;
		}

		public override void OnEndDrag(PointerEventData eventData) {
			base.OnEndDrag(eventData);
			_onDrag = false;
			var velocityY = velocity.y;
			// Only one finish estimate runs at a time; a new drag end replaces the pending one.
			if (_currentCoroutine != null) {
				StopCoroutine(_currentCoroutine);
			}
			if (gameObject.activeInHierarchy) {
				_currentCoroutine = StartCoroutine(GetFinishPosition(
					content.anchoredPosition.y,
					velocityY,
					decelerationRate,
					Time.unscaledDeltaTime,
					position => {
						if (_onCorrect) {
							_onCorrect = !CheckPage(position);
						}
					}
					));
			}
		}

		/// <summary>
		/// Treats the current scroll position as the finish. Exceptions, such as indexing _pages
		/// while no page is current, are logged rather than thrown.
		/// </summary>
		public void NextPoint() {
			try {
				NextPoint(verticalNormalizedPosition);
			} catch (Exception e) {
				DebugManager.LogException(e);
			}
		}

		public void BackPoint() {
			try {
				BackPoint(verticalNormalizedPosition);
			}     catch (Exception e) {
				DebugManager.LogException(e);
			}
		}

		/// <summary>
		/// Moves forward only when a next page exists and the finish is at or below the current
		/// page's activateBottomPosition. Entering a special page from a normal one must also pass
		/// that page's activateTopPosition. Even then, if the drag began nearer the current page's
		/// top than its bottom, it only settles on the current page's bottom. Returns true whenever
		/// a forward case was handled; otherwise it returns ResetPage's result.
		/// </summary>
		private bool NextPoint(float finishPosition) {
			if (_currentPage < _pagesCount - 1 &&
			    finishPosition <= _pages[_currentPage].activateBottomPosition) {
				if (!_pages[_currentPage].special &&
				    _pages[_currentPage + 1].special) {
					if (finishPosition <= _pages[_currentPage + 1].activateTopPosition) {
						if (Mathf.Abs(_startDragPosition.y - _pages[_currentPage].topPosition) <
						    Mathf.Abs(_startDragPosition.y - _pages[_currentPage].bottomPosition)) {
							ResetPage(_pages[_currentPage].bottomPosition);
						} else {
							SetPage(_currentPage + 1, finishPosition);
						}
					} else {
						ResetPage(finishPosition);
					}
				} else {
					SetPage(_currentPage + 1, finishPosition);
				}

				return true;
			}

			return ResetPage(finishPosition);
		}

		/// <summary>
		/// Mirror of NextPoint going back. Entering a special page from a normal one needs the
		/// finish at or above that page's activateBottomPosition; otherwise the current page is
		/// restored.
		/// </summary>
		private bool BackPoint(float finishPosition) {
			if (_currentPage > 0 &&
			    finishPosition >= _pages[_currentPage].activateTopPosition) {
				if (!_pages[_currentPage].special &&
				    _pages[_currentPage - 1].special) {
					if (finishPosition >= _pages[_currentPage - 1].activateBottomPosition) {
						SetPage(_currentPage - 1, finishPosition);
					} else {
						ResetPage(finishPosition);
					}
				} else {
					SetPage(_currentPage - 1, finishPosition);
				}

				return true;
			}

			return ResetPage(finishPosition);
		}

		private bool ResetPage(float finishPosition) {
			return ScrollToPage(_currentPage, finishPosition);
		}

		/// <summary>
		/// A page no taller than the viewport snaps only as the first page (to its top) or the last
		/// (to its bottom); a short middle page returns false. A tall page snaps to its nearer edge
		/// when the finish lies outside its range or m_forceLerp is set. Example: edges 0.75 and
		/// 0.25 with finish 0.2 go to 0.25; a finish inside the range leaves the scroll where
		/// inertia stops.
		/// </summary>
		private bool ScrollToPage(int page, float finishPosition) {
			if (page < 0 || page >= _pagesCount) {
				return false;
			}

			var child = _pages[page];

			if (child.rectTransform.rect.height <= viewport.rect.height) {
				if (page == 0) {
					ScrollToPosition(child.topPosition);
				} else if (page == _pagesCount - 1) {
					ScrollToPosition(child.bottomPosition);
				} else {
					return false;
				}

				return true;
			} else {
				if (m_forceLerp || finishPosition <= child.bottomPosition || finishPosition >= child.topPosition) {
					if (Mathf.Abs(finishPosition - child.bottomPosition) <
					    Mathf.Abs(finishPosition - child.topPosition)) {
						ScrollToPosition(child.bottomPosition);
					} else {
						ScrollToPosition(child.topPosition);
					}

					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Animated mode: a special page, or the only page, aligns through ScrollToPage to its top,
		/// except a last special page, which aligns to its bottom. A normal page reached from a
		/// special one goes to its top only when leaving page 0 for a page that is not the last.
		/// Between normal pages, the scroll moves only if the finish overshoots the target's edges.
		/// Forced mode cancels any pending estimate and jumps immediately; an out-of-range index
		/// falls back to animating to page 0.
		/// </summary>
		private void SetPage(int page, float finishPosition, bool force = false) {
			if (!force) {
				if (_pages[page].special || _pagesCount == 1) {
					if (page < _pagesCount - 1 || _pagesCount == 1) {
						ScrollToPage(page, _pages[page].topPosition);
					} else {
						ScrollToPage(page, _pages[page].bottomPosition);
					}
				} else {
					if (_pages[_currentPage].special) {
						if (_currentPage == 0 &&
						    page < _pagesCount - 1) {
							ScrollToPosition(_pages[page].topPosition);
						} else {
							ScrollToPosition(_pages[page].bottomPosition);
						}
					} else {
						if (finishPosition > _pages[page].topPosition) {
							ScrollToPosition(_pages[page].topPosition);
						} else if (finishPosition < _pages[page].bottomPosition) {
							ScrollToPosition(_pages[page].bottomPosition);
						}
					}
				}

				OnChangePage(page);
			} else {
				if (_currentCoroutine != null) {
					StopCoroutine(_currentCoroutine);
				}

				if (page >= 0 && page <= _pagesCount - 1) {
					if (_pagesCount == 1 ||
					    page < _pagesCount - 1 ||
					    _pages[page].rectTransform.rect.height >= viewport.rect.height) {
						// A forced jump uses the top edge, except for the last page of several
						// when it is shorter than the viewport, which uses its bottom edge.
						verticalNormalizedPosition = _pages[page].topPosition;
					} else {
						verticalNormalizedPosition = _pages[page].bottomPosition;
					}

					OnChangePage(page);
				} else {
					SetPage(0, finishPosition, false);
				}
			}
		}

		private void OnChangePage(int page) {
			// The previous page is recorded before the current one changes, so listeners receive
			// both.
			_previousPage = _currentPage;
			_currentPage = page;
			if (onPageChange != null) {
				onPageChange.Invoke(page, _previousPage);
			}
		}

		private void ScrollToPosition(float finishPosition) {
			// The direction of travel becomes the starting velocity sign given to SmoothDamp.
			if (verticalNormalizedPosition > finishPosition) {
				ScrollToPosition(finishPosition, -1);
			} else {
				ScrollToPosition(finishPosition, 1);
			}
		}

		private void ScrollToPosition(float position, float currentVelocity) {
			if (_scrollToPositionCoroutine != null) {
				StopCoroutine(_scrollToPositionCoroutine);
			}
			// Coroutines cannot start on an inactive object, so there the position is set
			// directly.
			if (gameObject.activeInHierarchy) {
				_scrollToPositionCoroutine = StartCoroutine(ScrollToPositionCoroutine(position, currentVelocity));
			} else {
				verticalNormalizedPosition = position;
			}
		}

		private IEnumerator ScrollToPositionCoroutine(float position, float currentVelocity) {
			// Inertia stays off during the animation until OnBeginDrag turns it back on;
			// elasticity serves as the smooth time.
			inertia = false;
			var currentElasticity = elasticity;
			var currentVerticalNormalizedPosition = verticalNormalizedPosition;
			// Ends within 0.001 of the target or as soon as a drag begins.
			while (!_onDrag && Mathf.Abs(currentVerticalNormalizedPosition - position) > 0.001f) {
				currentVerticalNormalizedPosition = verticalNormalizedPosition = Mathf.SmoothDamp(
					currentVerticalNormalizedPosition,
					position,
					ref currentVelocity,
					currentElasticity,
					float.PositiveInfinity,
					Time.deltaTime
				);
				yield return null;
			}

			_scrollToPositionCoroutine = null;
		}

		private IEnumerator GetFinishPosition(float position, float currentVelocity, float rate, float time, Action<float> callback) {
			_distance = position;
			// Repeats ScrollRect's deceleration off the main thread. Each step scales velocity by
			// rate^time, using the last unscaled frame time, and adds that step's travel to
			// _distance until speed falls below 1. Example: rate 0.135 and time 0.02 keep about
			// 96% of the speed per step.
			_task = Task.Run(() => {
				while (true) {
					currentVelocity *= Mathf.Pow(rate, time);

					if (Mathf.Abs(currentVelocity) < 1) {
						break;
					}

					_distance += currentVelocity * time;
				}
			});
			// Polled once per frame on the main thread; the callback then gets the estimated
			// offset.
			yield return new WaitUntil(() => _task.IsCompleted || _task.IsFaulted);
			
			_currentCoroutine = null;
			callback.Invoke(_distance);
		}

		public void ChangePage(int page) {
			// Out-of-range pages are ignored; the move is animated with a finish position of 0.
			if (page >= 0 && page < _pagesCount) {
				SetPage(page, 0);
			}
		}

		public int CurrentPage() {
			return _currentPage;
		}

		public void StartScreenChange() {
		}

		public void SetLerp(bool value) {
		}

		public void OpenStartPage() {
			if (m_StartPage != null &&
			    _pages.Any(i => i.rectTransform == m_StartPage)) {
				var index = _pages.FindIndex(i => i.rectTransform == m_StartPage);
				// Reapplies the start page when another page is current or the content is still
				// moving.
				if (_currentPage != index || Vector2.Distance(velocity, Vector2.zero) > 0.001f) {
					SetPage(index, 0, true);
				}
			} else if (_currentPage < 0 && _pagesCount > 0) {
				SetPage(0, 0, true);
			}
		}

		public void SetStartPage(RectTransform page) {
			// Only a page already in the list can become the start page; this does not navigate to
			// it.
			if (_pages.Any(i => i.rectTransform == page)) {
				m_StartPage = page;
			}
		}
	}
}
