/*
 * Drives a tweener from scroll progress. UITweenLinkerSimple records a starting normalized
 * position and, on every scroll change after Initialize, passes the tweener the clamped vertical
 * distance from it. With _checkSharingWindow set, the sharing-menu signal plays the tweener with
 * true and scroll updates are ignored until the zoom-out signal stops it. UITweenLinker measures
 * progress toward the far end of the scroll range instead or, given a RectTransform, the world
 * distance that rect has moved relative to its own height.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Briralix.Polygon2d
{
    public class UITweenLinkerSimple : MonoBehaviour
    {
        protected virtual void Awake()
        {
            _signalBus.Subscribe<ShowSharingMenuWithImageSignal>(OnShowSharingMenu);
            _signalBus.Subscribe<OnSharingZoomoutSignal>(OnSharingZoomout);
        }

        protected virtual IEnumerator Start()
        {
            yield return null;
            // Reads the start again a frame later, replacing any value Initialize took earlier.
            _startPosition = _scrollRect.normalizedPosition;
        }

        public virtual void Initialize()
        {
            _startPosition = _scrollRect.normalizedPosition;
            // Each call adds another listener, so repeated calls deliver every update more than
            // once.
            _scrollRect.onValueChanged.AddListener(OnScrollRectValueChange);
        }

        protected virtual void OnShowSharingMenu(ShowSharingMenuWithImageSignal signal)
        {
            if (_checkSharingWindow)
            {
                _sharingOpened = true;
                _tweener.Play(true, null);
            }
        }

        protected virtual void OnSharingZoomout()
        {
            if (_checkSharingWindow)
            {
                _tweener.Stop();
                _sharingOpened = false;
            }
        }
            
        protected virtual void OnScrollRectValueChange(Vector2 position)
        {
            if (_checkSharingWindow && _sharingOpened)
                return;

            // Distance in normalized units: moving from 1 to 0.7 gives 0.3, and Clamp01 keeps
            // results in 0..1.
            _curDistance = Mathf.Clamp01(Mathf.Abs(position.y - _startPosition.y));

            if (_curDistance >= 0 && _curDistance <= 1)
            {
                _tweener.OnTween(_curDistance);
            }
        }

        [SerializeField] protected ScrollRect _scrollRect;
        [SerializeField] protected IUITweener _tweener;
        [SerializeField] protected bool _checkSharingWindow = false;

        protected Vector2 _startPosition;
        protected float _curDistance;

        protected bool _sharingOpened;

        [Inject] protected readonly SignalBus _signalBus = null;
    }

    public class UITweenLinker : UITweenLinkerSimple
    {
        public override void Initialize()
        {
            base.Initialize();
            // _maxPosition is the room left up to 1 on each axis: a start of 0.2 leaves 0.8.
            _maxPosition = Vector2.one - _startPosition;
        }

        /// <summary>
        /// With a rect, progress comes from its world position; with null, from the scroll rect's
        /// normalized position.
        /// </summary>
        public virtual void Initialize(RectTransform rect)
        {
            _mainRect = rect;

            if (_mainRect != null)
            {
                // Only the start is taken on this path; the rect branch below never reads
                // _maxPosition.
                _startPosition = _mainRect.position;
            }
            else
            {
                _startPosition = _scrollRect.normalizedPosition;
                _maxPosition = Vector2.one - _startPosition;
            }
            

            // This adds a listener on every call, just like the base Initialize.
            _scrollRect.onValueChanged.AddListener(OnScrollRectValueChange);
        }

        protected override IEnumerator Start()
        {
            yield return null;

            // Refreshes the start a frame after Start; with neither a rect nor a scroll rect set,
            // nothing changes.
            if (_mainRect != null)
            {
                _startPosition = _mainRect.position;
            }
            else if (_scrollRect != null)
            {
                _startPosition = _scrollRect.normalizedPosition;
                _maxPosition = Vector2.one - _startPosition;
            }
        }
            
        protected override void OnScrollRectValueChange(Vector2 position)
        {
            if (_checkSharingWindow && _sharingOpened)
                return;

            if (_mainRect)
            {
                var heght = _mainRect.rect.height;
                // Only movement in the configured direction counts: bottom-to-top needs the rect
                // at or above its start, otherwise progress is 0.
                if((_bottomToTop && _mainRect.position.y >= _startPosition.y) || (!_bottomToTop && _mainRect.position.y <= _startPosition.y))
                {
                    // Example: moving 50 units on a 200-high rect gives 0.25 with _koef 1 and 0.5
                    // with _koef 2.
                    _curDistance = Mathf.Clamp01(Vector2.Distance(_mainRect.position, _startPosition) * _koef / heght);
                }
                else
                {
                    _curDistance = 0;
                }
            }
            else
            {
                if (_scrollRect.vertical)
                {
                    if (!_bottomToTop)
                    {
                        // Progress from the start toward 1, e.g. start 0.2, position 0.6 and room
                        // 0.8 give 0.5.
                        _curDistance = Mathf.Clamp01((_scrollRect.verticalNormalizedPosition - _startPosition.y) / _maxPosition.y);
                    }
                    else
                    {
                        // Progress from the start toward 0, e.g. start 0.8 and position 0.2 give
                        // 0.75.
                        _curDistance = Mathf.Clamp01((_startPosition.y - _scrollRect.verticalNormalizedPosition) / _startPosition.y);
                    }
                }
                else if (_scrollRect.horizontal)
                {
                    // Horizontal uses the x room; a scroll rect with neither axis enabled keeps
                    // the previous _curDistance.
                    _curDistance = Mathf.Clamp01((_scrollRect.horizontalNormalizedPosition - _startPosition.x) / _maxPosition.x);
                }
            }
            

            if (_curDistance >= 0 && _curDistance <= 1)
            {
                _tweener.OnTween(_curDistance);
            }
        }

        /// <summary>
        /// Scales rect-based progress; larger values reach 1 after less movement.
        /// </summary>
        [SerializeField] protected float _koef = 1;
        [SerializeField] protected bool _bottomToTop = true;

        private RectTransform _mainRect;
        private Vector2 _maxPosition;
    }
}
