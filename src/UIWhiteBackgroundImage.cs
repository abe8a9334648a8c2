/*
 * Places this background just behind a target. Activate moves this object under the given parent
 * as its first child, reparents the target under itself while keeping its world position, enables
 * raycast blocking and plays the background tween in. Deactivate only stops blocking and plays the
 * tween out. Reset needs a prior Activate; it returns the target to the stored parent and moves
 * this object to the scene root.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zenject;

public class UIWhiteBackgroundImage : MonoBehaviour
{
    [SerializeField]
    private Image _image;

    [SerializeField]
    private IUITweener _backgroundTweener;

    [Inject]
    private readonly CoroutineManager _coroutineManager;

    private Transform _target;
    private Transform _parent;

    public void Activate(Transform parent, Transform target)
    {
        _image.raycastTarget = true;

        _parent = parent;
        _target = target;

        transform.SetParent(parent, false);
        target.SetParent(transform, true);
        transform.SetSiblingIndex(0);

        _backgroundTweener.Play(true, _coroutineManager, null);
    }

    public void Deactivate()
    {
        _image.raycastTarget = false;
        _backgroundTweener.Play(false, _coroutineManager, null);
    }

    public void Reset()
    {
        _target.SetParent(_parent, true);
        transform.SetParent(null, false);
        transform.SetSiblingIndex(0);
    }
}
