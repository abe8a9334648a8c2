/*
 * Scales the object up through the UIRectTransformTweenScale when it is pressed and scales it back
 * down on release. A press clears the drag flag. If a drag then begins, OnEndDrag handles the
 * release instead of OnPointerUp, so the object stays enlarged until the drag ends.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Zenject;

/// <summary>
/// Класс увеличения размера объекта во время перетягивания
/// </summary>
[RequireComponent(typeof(UIRectTransformTweenScale))]
public class UIDraggingScaling : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IBeginDragHandler, IEndDragHandler
{
    [SerializeField]
    private UIRectTransformTweenScale _tweener;

    [Inject]
    private readonly CoroutineManager _coroutineManger;

    private bool _dragiing;

    public void OnPointerDown(PointerEventData eventData)
    {
        _dragiing = false;
        _tweener.Play(true, _coroutineManger, null);
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if (!_dragiing)
        {
            _tweener.Play(false, _coroutineManger, null);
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
            _tweener.Play(false, _coroutineManger, null);
        }
    }
}
