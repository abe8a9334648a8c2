/*
 * Abstract MonoBehaviour contract for UI tweens: timing through PlayTime and Delay, Play with
 * optional direction, coroutine runner and completion callback, Stop with optional reset, and
 * OnTween to apply one tween value.
 */
using UnityEngine;

namespace Briralix
{
    public abstract class IUITweener : MonoBehaviour
    {
        public abstract bool Active { get; }
        public abstract float PlayTime { get; set; }
        public abstract float Delay { get; set; }
        public abstract void InitializeValues(bool force = false);
        public abstract void Play(bool forward = true, CoroutineManager coroutineManager = null, System.Action callback = null);
        public abstract void Stop(bool reset = false);
        public abstract void Reset();
        public abstract void OnTween(float value);
    }
}
