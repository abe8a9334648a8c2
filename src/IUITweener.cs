/*
 * Non-generic base so callers can drive any tweener alike: initialise, play in either direction
 * with an optional coroutine host and callback, stop, reset or sample a time.
 */
using System;
using UnityEngine;

public abstract class IUITweener : MonoBehaviour
{
    public abstract bool Active { get; }

    public abstract void InitializeValues(bool force = false);

    public abstract void Play(bool forward = true, CoroutineManager coroutineManager = null, Action callback = null);
    public abstract void Stop(bool reset = false);
    public abstract void Reset();

    public abstract void OnTween(float value);
}
