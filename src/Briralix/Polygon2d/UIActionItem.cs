/*
 * Base class for UI buttons that each stand for a LayerSymbolItem. SetSymbol must be called first:
 * it stores the symbol and the item's place in the row, makes the button fire a SetSymbolSignal,
 * and subscribes the item to that signal and to PlayViewerTweenSignal. Every item hears each
 * SetSymbolSignal, so the clicked item grows with a small bounce and the previously active one
 * shrinks. The first non-full PlayViewerTweenSignal slides each item in, staggered by its index.
 * Injected services are read through static properties on the instance stored by the first Awake,
 * so all items share that instance's dependencies.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using Zenject;
using System;

namespace Briralix.Polygon2d
{
    public abstract class UIActionItem : MonoBehaviour
    {
        /// <summary>
        /// These read the injected fields of _instance, so using them before any item's Awake has
        /// run throws because _instance is still null.
        /// </summary>
        protected static GameConfig _gameConfig => _instance.gameConfig;
        protected static CoroutineManager _coroutineManager => _instance.coroutineManager;
        protected static TutorialManager _tutorialManager => _instance.tutorialManager;
        protected static SignalBus _signalBus => _instance.signalBus;

        [SerializeField]
        protected Vector3 _startPosition = new Vector3(0f, -100f, 0f);
        [SerializeField]
        protected Vector3 _finishPosition = Vector3.zero;
        [SerializeField]
        protected float _movementSpeed = 2f;
        [SerializeField]
        protected bool _autoSelect = true;

        [SerializeField]
        protected Button _button;
        [SerializeField]
        protected RectTransform _container;
        [SerializeField]
        protected RectTransform _rectTransform;

        [Inject]
        private readonly GameConfig gameConfig;
        [Inject]
        private readonly CoroutineManager coroutineManager;
        [Inject]
        private readonly TutorialManager tutorialManager;
        [Inject]
        private readonly SignalBus signalBus;

        private static UIActionItem _instance;

        protected LayerSymbolItem _symbol;

        /// <summary>
        /// Lets the slide-in run only once, on the first non-full PlayViewerTweenSignal.
        /// </summary>
        protected bool _firstStart = true;
        protected bool _isActive;

        protected Coroutine _scalingCoroutine;
        protected Coroutine _moovingCoroutine;

        protected int _index;
        protected int _itemsCount;

        protected virtual void Awake()
        {
            if (_instance == null)
            {
                _instance = this;
            }
        }
        /// <summary>
        /// Default gate passed along with SetSymbolSignal: it invokes the callback at once, and
        /// subclasses can override it to run checks first.
        /// </summary>
        public virtual void CanUseChecker(Action callback) => callback.SafeInvoke();

        public virtual void SetSymbol(LayerSymbolItem symbol, int index, int count = 1)
        {
            _index = index;
            _itemsCount = count;
            _symbol = symbol;
            // Hands this item's flag to the symbol; OnSetSymbol later ignores any signal whose
            // symbol has AutoSelect false.
            _symbol.AutoSelect = _autoSelect;
            _button.onClick.AddListener(SelectSymbol);
            _signalBus.Subscribe<SetSymbolSignal>(OnSetSymbol);
            _signalBus.Subscribe<PlayViewerTweenSignal>(PlayViewerTween);
        }

        protected virtual void PlayViewerTween(PlayViewerTweenSignal signal)
        {
            if (_firstStart && !signal.Full)
            {
                _firstStart = false;
                if (_coroutineManager != null)
                {
                    _moovingCoroutine = _coroutineManager.StartCoroutine(MoovingEffectCoroutine(_startPosition, _finishPosition, true));
                }
            }
        }

        protected virtual IEnumerator MoovingEffectCoroutine(Vector3 startPosition, Vector3 finishPosition, bool waiting)
        {
            _container.localPosition = startPosition;
            if (waiting)
            {
                // Staggers items by their share of the row: with 4 items, index 2 waits 0.1 * 2 /
                // 4 = 0.05 s.
                yield return new WaitForSeconds(0.1f * _index / _itemsCount);
            }
            var distance = Vector3.Distance(startPosition, finishPosition);
            var startDistance = distance;
            // The loop stops within 1 unit of the target, so a start and finish closer than that
            // skip the movement entirely.
            while (distance > 1f)
            {
                // The lerp factor is the fraction already covered plus a per-frame step. At the
                // start, with distance 100 of 100 and deltaTime * speed = 0.033, t = 0.033. On the
                // next frame 96.7 remains, so t = 0.033 + 0.033 = 0.066.
                _container.localPosition = Vector3.Lerp(startPosition, finishPosition, Time.deltaTime * _movementSpeed + (1f - distance / startDistance));
                yield return null;

                // The coroutine runs on the shared CoroutineManager and can outlive this item, so
                // it stops instead of touching a destroyed container.
                if (_container == null)
                {
                    yield break;
                }

                distance = Vector3.Distance(_container.localPosition, finishPosition);
            }
            _moovingCoroutine = null;
            yield break;
        }

        protected virtual void SelectSymbol() => _signalBus.Fire(new SetSymbolSignal(_symbol, CanUseChecker));

        protected virtual void OnSetSymbol(SetSymbolSignal signal) => OnSetSymbol(signal.SymbolItem);

        /// <summary>
        /// A null symbol deselects every item. A symbol with AutoSelect false leaves every item's
        /// state unchanged.
        /// </summary>
        protected virtual void OnSetSymbol(LayerSymbolItem symbol)
        {
            if (symbol != null && !symbol.AutoSelect)
            {
                return;
            }

            // Scaling happens only when the active state changes, so selecting the same symbol
            // again does not restart the animation.
            var oldStatus = _isActive;
            _isActive = symbol == _symbol;
            if (_isActive)
            {
                if (oldStatus == false)
                {
                    OnScaleSymbolItem(_gameConfig.UISymbolEnabledSize, true);
                }
            }
            else if (oldStatus == true)
            {
                OnScaleSymbolItem(_gameConfig.UISymbolDisabledSize, false);
            }
        }

        protected virtual void OnScaleSymbolItem(Vector2 scale, bool fakeScale = false, float speed = 10f, Action callback = null)
        {
            // Only one size animation runs per item; a new target cancels the one in progress,
            // along with its callback.
            if (_scalingCoroutine != null)
            {
                _coroutineManager.StopCoroutine(_scalingCoroutine);
            }
            _scalingCoroutine = _coroutineManager.StartCoroutine(OnScaleSymbolItemCoroutine(scale, fakeScale, speed, callback));
        }

        protected virtual IEnumerator OnScaleSymbolItemCoroutine(Vector2 scale, bool fakeScale, float speed, Action callback = null)
        {
            if (fakeScale)
            {
                // With fakeScale the item first overshoots to 105% and then settles back; for
                // example, a 100x100 target first grows toward 105x105.
                var faceScaleValue = scale * 1.05f;
                while (Vector2.Distance(_rectTransform.sizeDelta, faceScaleValue) > 1f)
                {
                    // Lerping from the current size by a per-frame factor eases out. The loop ends
                    // once the size is within 1 unit, so the final size can stay slightly off
                    // target.
                    _rectTransform.sizeDelta = Vector2.Lerp(_rectTransform.sizeDelta, faceScaleValue, Time.deltaTime * speed);
                    // The parent's layout is marked dirty each frame so sibling items reflow
                    // around the changing size.
                    LayoutRebuilder.MarkLayoutForRebuild(transform.parent.GetComponent<RectTransform>());
                    yield return null;
                }
            }
            while (Vector2.Distance(_rectTransform.sizeDelta, scale) > 1f)
            {
                _rectTransform.sizeDelta = Vector2.Lerp(_rectTransform.sizeDelta, scale, Time.deltaTime * speed);
                LayoutRebuilder.MarkLayoutForRebuild(transform.parent.GetComponent<RectTransform>());
                yield return null;
            }
            // Runs only when the final size is reached, never if a newer scale stopped this
            // coroutine.
            callback.SafeInvoke();
        }

        protected virtual void OnDestroy()
        {
            if (_instance != this)
            {
                _signalBus.TryUnsubscribe<SetSymbolSignal>(OnSetSymbol);
                _signalBus.TryUnsubscribe<PlayViewerTweenSignal>(PlayViewerTween);
            }
        }
    }
}
