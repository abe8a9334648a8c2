/*
 * Base behaviour for a selectable UI item bound to a LayerSymbolItem: it slides its container into
 * place on the first non-full viewer tween and resizes its RectTransform when a symbol is
 * selected. A click fires a SetSymbolSignal that every subscribed item handles, so each item
 * decides on its own whether it became active. Injected services are reached through static
 * properties backed by the first instance to wake. SetSymbol must run first, as it assigns the
 * symbol and subscribes to the signals.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public abstract class UIActionItem : MonoBehaviour
{
    [Inject] private readonly GameConfig gameConfig;
    [Inject] private readonly CoroutineManager coroutineManager;
    [Inject] private readonly TutorialManager tutorialManager;
    [Inject] private readonly SignalBus signalBus;

    [SerializeField] protected Button _button;
    [SerializeField] protected RectTransform _container;
    [SerializeField] protected RectTransform _rectTransform;
    [SerializeField] protected Vector3 _startPosition = new Vector3(0, -100, 0);
    [SerializeField] protected Vector3 _finishPosition = Vector3.zero;
    [SerializeField] protected float _movementSpeed = 2;
    [SerializeField] protected bool _autoSelect = true;

    /// <summary>
    /// Throws if no item has woken yet; all items read the services injected into the first one.
    /// </summary>
    protected static GameConfig _gameConfig => _instance.gameConfig;
    protected static CoroutineManager _coroutineManager => _instance.coroutineManager;
    protected static TutorialManager _tutorialManager => _instance.tutorialManager;
    protected static SignalBus _signalBus => _instance.signalBus;

    private static UIActionItem _instance;

    protected LayerSymbolItem _symbol;
    protected bool _isActive;
    protected bool _firstStart = true;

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
    /// The base check lets use proceed at once through the callback; SelectSymbol passes this
    /// method along in the signal.
    /// </summary>
    public virtual void CanUseChecker(System.Action callback)
    {
        callback.SafeInvoke();   
    }

    public virtual void SetSymbol(LayerSymbolItem symbol, int index, int count = 1)
    {
        _index = index;
        _itemsCount = count;

        _symbol = symbol;
        _symbol.AutoSelect = _autoSelect;

        _button.onClick.AddListener(SelectSymbol);

        _signalBus.Subscribe<SetSymbolSignal>(OnSetSymbol);
        _signalBus.Subscribe<PlayViewerTweenSignal>(PlayViewerTween);
    }

    protected virtual void PlayViewerTween(PlayViewerTweenSignal signal)
    {
        // Slides in once per item, and only on a non-full tween.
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
            // Staggers items: index 3 of 10 waits 0.1 * 3 / 10 = 0.03 seconds.
            yield return new WaitForSeconds(0.1f * _index / _itemsCount);
        }
        var distance = Vector3.Distance(startPosition, finishPosition);
        var startDistance = distance;
        while (distance > 1)
        {
            // The factor adds the fraction already covered to a per-frame step: 100 units total,
            // 40 left, speed 2 and 0.016 s frames give 0.6 + 0.032 = 0.632 of the path.
            _container.localPosition = Vector3.Lerp(startPosition, finishPosition, Time.deltaTime * _movementSpeed + (1f - distance / startDistance));
            yield return null;
            // The coroutine runs on the shared CoroutineManager and can outlive the container, so
            // it exits once the container is destroyed.
            if(_container == null)
            {
                yield break;
            }
            distance = Vector3.Distance(_container.localPosition, finishPosition);
        }
        _moovingCoroutine = null;
    }

    protected virtual void SelectSymbol()
    {
        _signalBus.Fire(new SetSymbolSignal(_symbol, CanUseChecker));
    }

    protected virtual void OnSetSymbol(SetSymbolSignal signal)
    {
        OnSetSymbol(signal.SymbolItem);
    }

    protected virtual void OnSetSymbol(LayerSymbolItem symbol)
    {
        // AutoSelect off leaves all items unchanged; a null symbol deactivates the active item,
        // which then shrinks.
        if (symbol != null && !symbol.AutoSelect) return;

        var wasActive = _isActive;
        _isActive = symbol == _symbol;

        if (_isActive)
        {
            OnScaleSymbolItem(_gameConfig.UISymbolEnabledSize, true);
        }
        else if (wasActive)
        {
            OnScaleSymbolItem(_gameConfig.UISymbolDisabledSize);
        }
    }

    protected virtual void OnScaleSymbolItem(Vector2 scale, bool fakeScale = false, float speed = 10, System.Action callback = null)
    {
        // Stopping the previous run keeps two loops from fighting over sizeDelta; the stopped
        // run's callback then never fires.
        if (_scalingCoroutine != null)
        {
            _coroutineManager.StopCoroutine(_scalingCoroutine);
        }
        _scalingCoroutine = _coroutineManager.StartCoroutine(OnScaleSymbolItemCoroutine(scale, fakeScale, speed, callback));
    }

    protected virtual IEnumerator OnScaleSymbolItemCoroutine(Vector2 scale, bool fakeScale, float speed, System.Action callback = null)   
    {
        if (fakeScale)
        {
            // Overshoots to 105% first, e.g. 100x100 grows to 105x105, then settles back.
            var faceScaleValue = scale * 1.05f;
            while (Vector2.Distance(_rectTransform.sizeDelta, faceScaleValue) > 1)
            {
                // Easing toward the target ends within 1 unit; marking the parent for rebuild lets
                // siblings reflow each frame.
                _rectTransform.sizeDelta = Vector2.Lerp(_rectTransform.sizeDelta, faceScaleValue, Time.deltaTime * (speed));
                LayoutRebuilder.MarkLayoutForRebuild(transform.parent.GetComponent<RectTransform>());
                yield return null;
            }
        }

        while (Vector2.Distance(_rectTransform.sizeDelta, scale) > 1)
        {
            _rectTransform.sizeDelta = Vector2.Lerp(_rectTransform.sizeDelta, scale, Time.deltaTime * (speed));
            LayoutRebuilder.MarkLayoutForRebuild(transform.parent.GetComponent<RectTransform>());
            yield return null;
        }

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
