/*
 * Full-screen backing image placed behind a target transform. Activate puts itself under the given
 * parent, moves the target inside itself, and becomes the parent's first child so it draws beneath
 * the other children. It then fades in and starts catching raycasts. Deactivate fades out and
 * stops catching raycasts but keeps the hierarchy. Reset returns the target to the parent saved by
 * Activate, so Activate must have run first.
 */
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Briralix.Polygon2d
{
    public class UIWhiteBackgroundImage : MonoBehaviour
    {
        [SerializeField] private Image _image;
        [SerializeField] private IUITweener _backgroundTweener;

        [Inject] private readonly CoroutineManager _coroutineManager;

        Transform _target;
        Transform _parent;
        public void Activate(Transform parent, Transform target)
        {
            _image.raycastTarget = true;
            _parent = parent;
            _target = target;

            transform.SetParent(parent, false);
            // Passing true keeps the target's world position while its parent changes, so it does
            // not jump on screen.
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
            // The image is detached to the scene root with its local values kept.
            transform.SetParent(null, false);
            transform.SetSiblingIndex(0);
        }
    }
}
