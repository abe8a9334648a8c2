/*
 * Generic coroutine-driven tween: a normalised time moves toward a target each frame, and
 * subclasses map it onto a property of the component. Awake captures the current property as start
 * and the serialized finish value as end. Play starts TweenCoroutine on this behaviour or on a
 * supplied CoroutineManager, and Stop halts it on the same host. Disabling the object mid-tween
 * stops it and resets it to the start.
 */
using System;
using System.Collections;
using UnityEngine;

public abstract class UITweener<T, U> : IUITweener where T : Component
{
    [SerializeField] protected T _obj;
    [SerializeField] protected AnimationCurve _speedCurve = new AnimationCurve();
    [SerializeField] protected U _finishValue;
    [SerializeField] protected bool _startOnAwake = true;
    [SerializeField] protected bool _loop;
    [SerializeField] protected bool _unclamped;
    [SerializeField] protected float _time = 1.0f;
    [SerializeField] protected float _delay;

    [SerializeField]
    protected bool _reverseIgnoreDelay;

    public float Value => _currentTimeValue;
    /// <summary>
    /// True while a coroutine handle is held; cleared by Stop and at natural completion.
    /// </summary>
    public override bool Active => _currentCoroutine != null;

    protected bool _initialized;
    protected float _currentTimeValue;
    protected Coroutine _currentCoroutine;

    protected abstract U GetValue(float time);
    protected abstract float GetTimeValue();
    protected abstract U GetCurrentValue();
    protected abstract void OnTweenObj(float time);
    protected abstract bool Equals(U a, U b);

    /// <summary>
    /// Value captured at initialisation; the two current values are the endpoints interpolated
    /// between.
    /// </summary>
    protected U _startValue;
    protected U _currentStartValue;
    protected U _currentFinishValue;

    private CoroutineManager _coroutineManager;

    private Action _finishCallback;

    protected virtual void Awake()
    {
        if (_obj == null)
        {
            enabled = false;
            return;
        }
        InitializeValues(true);
    }

    public override void InitializeValues(bool force = false)
    {
        if (!_initialized || force)
        {
            _startValue = _currentStartValue = GetCurrentValue();
            _currentFinishValue = CheckFinishValue(_finishValue);
            // Marked initialised only when the endpoints differ; otherwise OnTween does nothing
            // and a later non-forced call captures them again.
            _initialized = !Equals(_currentStartValue, _currentFinishValue);
        }
    }
    protected virtual U CheckFinishValue(U finishValue) => finishValue;

    protected virtual void Start()
    {
        if (_startOnAwake)
        {
            Play();
        }
    }

    protected virtual void OnDisable()
    {
        if (Active)
        {
            // Resetting here returns the property to its start value.
            Stop(true);
        }
    }

    protected virtual void NormalizeTime(ref float time) => time = Mathf.Clamp01(time);

    protected virtual void CheckValue(ref float value)
    {
        if (!_unclamped)
        {
            value = Mathf.Clamp01(value);
        }
    }

    public override void Play(bool forward = true, CoroutineManager coroutineManager = null, Action callback = null)
    {
        InitializeValues(false);
        // Stop must run before the host is replaced, because it stops the coroutine on the host
        // that started it.
        Stop();
        _coroutineManager = coroutineManager;
        _finishCallback = callback;
        // Resumes from the property's current value, so an interrupted tween continues rather than
        // jumping to an end.
        _currentTimeValue = GetTimeValue();

        // Forward runs until time exceeds 1, backward until it drops below 0.
        StartTween(forward, forward ? 1 : 0);
    }

    public virtual void Play(float time)
    {
        InitializeValues(false);
        _currentTimeValue = GetTimeValue();

        // Direction comes from comparing target and current time: from 0.3 toward 0.8 plays
        // forward. The previous host and callback are kept.
        bool forward = time > _currentTimeValue;
        StartTween(forward, time);
    }

    public override void Stop(bool reset = false)
    {
        InitializeValues(false);

        if (Active)
        {
            if (_coroutineManager != null)
            {
                _coroutineManager.StopCoroutine(_currentCoroutine);
            }
            else
            {
                StopCoroutine(_currentCoroutine);
            }
            _currentCoroutine = null;
        }

        if (reset)
        {
            Reset();
        }
    }

    public override void Reset()
    {
        InitializeValues(false);
        _currentTimeValue = 0.0f;
        OnTween(_currentTimeValue);
    }

    protected virtual void StartTween(bool forward, float finishTime)
    {
        Stop();

        if (_coroutineManager != null)
        {
            _currentCoroutine = _coroutineManager.StartCoroutine(TweenCoroutine(forward, finishTime));
        }
        else if (gameObject != null && this != null && gameObject.activeSelf)
        {
            _currentCoroutine = StartCoroutine(TweenCoroutine(forward, finishTime));
        }
    }
    
    protected virtual IEnumerator TweenCoroutine(bool forward, float finishTime)
    {
        var expectant = new WaitForSeconds(_delay);
        // Reverse playback skips the initial delay when _reverseIgnoreDelay is set.
        if (forward || !_reverseIgnoreDelay)
        {
            if (_delay > 0.001f)
            {
                yield return expectant;
            }
        }

        while (true)
        {
            if (forward)
            {
                // Example: a 2-second duration at 60 frames per second adds about 0.0083 per
                // frame, reaching 1 after about 120 frames.
                _currentTimeValue += Time.deltaTime / _time;
            }
            else
            {
                _currentTimeValue -= Time.deltaTime / _time;
            }

            OnTween(_currentTimeValue);

            // The check follows OnTween, so the last applied time may lie just past finishTime.
            if (forward ? _currentTimeValue > finishTime : _currentTimeValue < finishTime)
            {
                if (_loop)
                {
                    // Looping restarts one frame's step in from the starting end, keeping the same
                    // direction.
                    _currentTimeValue = forward ? Time.deltaTime / _time : 1.0f - Time.deltaTime / _time;
                    if (_delay > 0.001f)
                    {
                        yield return expectant;
                    }
                }
                else
                {
                    break;
                }
            }
            yield return null;
        }

        // Called only on natural completion; Stop does not invoke it. The callback and the handle
        // are cleared before it runs, so a Play made inside it keeps its own.
        var callback = _finishCallback;
        _finishCallback = null;
        _currentCoroutine = null;
        AdvancedMethods.SafeInvoke(callback);
    }

    public virtual void SetFinishValue(U value)
    {
        // Stops without resetting, then forces a fresh capture so the current property value
        // becomes the new start.
        Stop();

        _finishValue = value;

        InitializeValues(true);
    }

    public virtual U GetFinishValue()
    {
        return _finishValue;
    }

    public override void OnTween(float time)
    {
        // Ignored when there is no target or the endpoints were equal at initialisation.
        if (_obj != null && _initialized)
        {
            OnTweenObj(time);
        }
    }
}
