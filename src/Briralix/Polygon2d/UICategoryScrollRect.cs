/*
 * Detects when a category scroll list starts moving fast and when it settles, and broadcasts those
 * moments as start-drag and end-drag signals keyed by the current list type. OnDrag compares the
 * scroll velocity on the active axis against a threshold set a frame after Start, and starts at
 * most one watcher coroutine at a time through the shared CoroutineManager. The watcher waits for
 * the velocity to fall back to the threshold, then fires the end signal and clears its handle so a
 * later drag can start another. SetListType fires an end signal at once, so listeners treat a
 * newly chosen list as at rest.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zenject;

namespace Briralix.Polygon2d
{
    [RequireComponent(typeof(ScrollRect))]
    public class UICategoryScrollRect : MonoBehaviour, IDragHandler
    {
        [SerializeField] ScrollRect _scrollRect;
        [SerializeField] string _listType;

        [Inject] readonly CoroutineManager _coroutineManager;
        [Inject] readonly SignalBus _signalBus;

        bool _draging;
        float _distance;
        Coroutine _scrollingCoroutine;


        bool _manualDrag;
        IEnumerator Start()
        {
            // Reads Screen.height one frame after Start; until then _distance is 0, so any
            // non-zero velocity counts as fast. A 1920-pixel-high screen gives a threshold of 192.
            yield return null;
            _distance = Screen.height / 10f;
        }

        public void SetListType(string listType)
        {
            _listType = listType;
            _signalBus.Fire(new OnUIImageListEndDragSignal(_listType));
        }

        public void OnDrag(PointerEventData data)
        {
            // While a watcher is running, further drag events are ignored.
            if(_scrollingCoroutine == null)
            {
                var velocity = Mathf.Abs(_scrollRect.vertical ? _scrollRect.velocity.y : _scrollRect.velocity.x);
                if (velocity > _distance)
                {
                    if (!_draging)
                    {
                        // _draging keeps the start signal from firing twice before the matching
                        // end signal.
                        _draging = true;
                        _signalBus.Fire(new OnUIImageListStartDragSignal(_listType));
                    }
                    // The watcher runs on the injected CoroutineManager instead of on this
                    // MonoBehaviour.
                    _scrollingCoroutine = _coroutineManager.StartCoroutine(WaitStoppedScrollRect());
                }
            }
        }


        protected virtual IEnumerator WaitStoppedScrollRect()
        {
            yield return new WaitUntil(() => 
            {
                var velocity = Mathf.Abs(_scrollRect.vertical ? _scrollRect.velocity.y : _scrollRect.velocity.x);
                // Both conditions must hold: no manual drag flag and velocity at or below the
                // threshold.
                return !_manualDrag && velocity <= _distance;
            });
            _draging = false;
            _signalBus.Fire(new OnUIImageListEndDragSignal(_listType));
            // Clearing the handle lets the next OnDrag start a new watcher.
            _scrollingCoroutine = null;
        }
    }


    public class OnUIImageListEndDragSignal
    {
        public readonly string ListType;

        public OnUIImageListEndDragSignal(string listType)
        {
            ListType = listType;
        }
    }

    public class OnUIImageListStartDragSignal
    {
        public readonly string ListType;

        public OnUIImageListStartDragSignal(string listType)
        {
            ListType = listType;
        }
    }


}
