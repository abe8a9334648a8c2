/*
 * Calls the tweener with true on pointer down and with false on release. If a drag begins in
 * between, the release does nothing and the end of the drag calls it with false instead, so the
 * false call happens once per press.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Briralix.Polygon2d;
using Zenject;

namespace Briralix.Polygon2d
{
    [RequireComponent(typeof(UIRectTransformTweenScale))]
    public class UIDraggingScaling : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IBeginDragHandler, IEndDragHandler
    {
        [SerializeField] 
        private UIRectTransformTweenScale _tweener;
        
        [Inject]
        private readonly CoroutineManager _coroutineManger;

        /// <summary>
        /// Cleared on every press and set when a drag begins. It decides whether pointer up or end
        /// drag makes the false call.
        /// </summary>
        private bool _dragiing;

        public void OnPointerDown(PointerEventData eventData)
        {
            _dragiing = false;
            _tweener.Play(true, _coroutineManger);
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if (!_dragiing)
            {
                _tweener.Play(false, _coroutineManger);
            }
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            _dragiing = true;
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (_dragiing)
            {
                _tweener.Play(false, _coroutineManger);
            }
        }
       
    }
}
