/*
 * Base class for main menu tab pages. Activate turns on the grid content and plays every canvas
 * tweener forward. Deactivate plays them backward. Only one tweener carries a completion callback,
 * so OnStatusChanged runs once per switch, and subclasses override it to act after the transition.
 * When deactivation finishes, the grid content is switched off.
 */
using UnityEngine;
using Zenject;

namespace Briralix.Polygon2d
{
    public class UIMainTabPage : MonoBehaviour
    {
        public GameEnums.MainMenuTabs GetTabId { get { return _tabId; } }

        [SerializeField] protected CanvasGroup _canvasGroup;
        [SerializeField] private IUITweener[] _canvasTweeners;
        [SerializeField] private GameObject _gridContent;
        [SerializeField] private GameEnums.MainMenuTabs _tabId;

        [Inject] private readonly CoroutineManager _coroutineManager;


        public virtual void Activate()
        {
            if (_gridContent != null)
                _gridContent.gameObject.SetActive(true);

            SetStatus(true);
        }

        public virtual void Deactivate()
        {
            SetStatus(false);
        }

        /// <summary>
        /// Only the first tweener gets the callback, so OnStatusChanged fires once even when
        /// several tweens run side by side.
        /// </summary>
        protected virtual void SetStatus(bool status)
        {
            if (_canvasTweeners.Length > 0)
            {
                var callbackCalled = false;
                foreach (var tweener in _canvasTweeners)
                {
                    if (callbackCalled)
                    {
                        tweener.Play(status, _coroutineManager, null);
                    }
                    else
                    {
                        tweener.Play(status, _coroutineManager, () => OnStatusChanged(status));
                        callbackCalled = true;
                    }
                }
            }
            else
            {
                // With no tweeners the change is instant: alpha becomes 1 or 0, and interactable
                // and blocksRaycasts follow the status. OnStatusChanged is not called in this
                // branch.
                _canvasGroup.alpha = status ? 1 : 0;
                _canvasGroup.interactable = _canvasGroup.blocksRaycasts = status;
            }
        }

        /// <summary>
        /// The grid is hidden only after the hide transition reports completion, so its content
        /// stays visible while fading out.
        /// </summary>
        protected virtual void OnStatusChanged(bool status)
        {
            if (!status && _gridContent != null)
                _gridContent.gameObject.SetActive(false);
        }
    }
}
