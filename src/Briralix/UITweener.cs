/*
 * Drives a component's value over _time seconds, from a start captured from the object toward a
 * configurable finish, shaped by _speedCurve. Subclasses read and write the concrete value and
 * measure progress. This base keeps progress in _currentTimeValue and runs a coroutine that
 * advances it each frame and hands it to OnTween. Play derives progress from the object's current
 * value and runs toward 1 or 0, optionally on a CoroutineManager. Stop and Reset end a run, and a
 * callback fires when a non-looping run completes.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Briralix
{
	public abstract class UITweener<T, U>: IUITweener where T : Component
	{
		[SerializeField] protected T _obj;
		[SerializeField] protected bool _startOnAwake;
		[SerializeField] protected U _finishValue;
		[SerializeField] protected bool _loop;
		[SerializeField] protected bool _unclamped;
		[SerializeField] protected float _delay;
		[SerializeField] protected bool _reverseIgnoreDelay;

		[SerializeField] protected AnimationCurve _speedCurve= new AnimationCurve();
		[SerializeField] protected float _time= 1;

		protected bool _initialized;

		/// <summary>
		/// Progress: 0 at the start value and 1 at the finish value; during a run it can pass
		/// either end.
		/// </summary>
		protected float _currentTimeValue;
		protected Coroutine _currentCoroutine;
		/// <summary>
		/// Set together with _currentStartValue in InitializeValues and kept for subclasses such as
		/// the rotation tween.
		/// </summary>
		protected U _startValue;
		protected U _currentStartValue;
		protected U _currentFinishValue;
		/// <summary>
		/// Manager that started the running coroutine, if any; Stop must use the same one to end
		/// it.
		/// </summary>
		private CoroutineManager _coroutineManager;
		private System.Action _finishCallback;

		public float Value => _currentTimeValue;
		/// <summary>
		/// True while a coroutine handle is held; TweenCoroutine clears it when it finishes.
		/// </summary>
		public override bool Active => _currentCoroutine != null;
        public override float PlayTime { get => _time; set => _time= value; }
        public override float Delay { get => _delay; set => _delay= value; }

        protected abstract U GetValue(float time);
		protected abstract float GetTimeValue();
		protected abstract U GetCurrentValue();
		protected abstract void OnTweenObj(float time);
		protected abstract bool Equals(U a, U b);

        #region Unity messages
        /// <summary>
        /// Without a target the component disables itself, and Unity does not call Start while it
        /// stays disabled, so nothing plays.
        /// </summary>
        protected virtual void Awake()
        {
            if (_obj == null)
            {
                enabled= false;
                return;
            }
            InitializeValues(true);
        }

		/// <summary>
		/// Reads the start from the object's current value. _initialized stays false while start
		/// and finish are equal, so later unforced calls keep re-reading them and OnTween changes
		/// nothing until they differ.
		/// </summary>
		public override void InitializeValues(bool force = false)
        {
            if (!_initialized || force)
            {
                _startValue =
                    _currentStartValue = GetCurrentValue();
                _currentFinishValue = CheckFinishValue(_finishValue);
                _initialized = !Equals(_currentStartValue, _currentFinishValue);
            }
        }

		/// <summary>
		/// Hook for subclasses to adjust the finish value; the base returns it unchanged.
		/// </summary>
		protected virtual U CheckFinishValue(U finishValue) => finishValue;

		protected virtual void Start()
		{
			if (_startOnAwake)
                Play(callback: null);
        }
		/// <summary>
		/// Stopping with reset returns the object to its start value when it is disabled mid-run.
		/// </summary>
		protected virtual void OnDisable()
		{
			if(Active)
				Stop(true);
		}
		#endregion

		protected virtual void NormalizeTime(ref float time)	=> time= Mathf.Clamp01(time);
		protected virtual void CheckValue(ref float value)
        {
            if (!_unclamped)
                value= Mathf.Clamp01(value);
        }

        /// <summary>
        /// Stop runs before the manager is replaced, so a running coroutine is stopped through the
        /// one that started it. Progress comes from the object's current value, so a fill a quarter
        /// of the way along runs forward from 0.25 to 1.
        /// </summary>
        public override void Play(bool forward= true, CoroutineManager coroutineManager= null, System.Action callback= null)
        {
            Stop();

            _coroutineManager = coroutineManager;
            _finishCallback = callback;
            _currentTimeValue = GetTimeValue();
            StartTween(forward, forward ? 1 : 0);
        }

        /// <summary>
        /// Direction comes from comparing the target with current progress: at 0.3, a target of 0.8
        /// plays forward and 0.1 plays in reverse. The manager and callback from the last
        /// Play(bool) are kept.
        /// </summary>
        public virtual void Play(float time)
        {
            InitializeValues();
            _currentTimeValue = GetTimeValue();
            bool forward = time > _currentTimeValue;
            StartTween(forward, time);
        }

		public override void Stop(bool reset = false)
        {
            // Initializes first, so a tweener never initialized yet gets its start before a reset.
            InitializeValues();

            if (Active)
            {
	            if (_coroutineManager != null)
                    _coroutineManager.StopCoroutine(_currentCoroutine);
	            else
		            StopCoroutine(_currentCoroutine);
	            
                _currentCoroutine = null;
            }

            if (reset)
                Reset();
        }

		public override void Reset()
        {
            InitializeValues();
            // OnTween(0) applies the curve's value at 0, which is the start value for a curve that
            // begins at 0.
            _currentTimeValue = 0;
            OnTween(_currentTimeValue);
        }

		protected virtual void StartTween(bool forward, float finishTime)
        {
			Stop();
			// With a manager the coroutine runs on it; otherwise it runs only while this object is
			// active in the hierarchy, since Unity cannot start a coroutine on an inactive object,
			// and the tweener then stays inactive.
			if (_coroutineManager != null)
                _currentCoroutine = _coroutineManager.StartCoroutine(TweenCoroutine(forward, finishTime));
            else if (gameObject != null && this != null && gameObject.activeInHierarchy)
                _currentCoroutine = StartCoroutine(TweenCoroutine(forward, finishTime));
        }

		protected virtual System.Collections.IEnumerator TweenCoroutine(bool forward, float finishTime)
        {
            // If the game as been paused, this is NaN.
            if (float.IsNaN(_currentTimeValue))
                _currentTimeValue = 0;

            // A tween already at its end would finish inside StartCoroutine, before StartTween keeps the handle, and stay
            // Active for ever: one frame first.
            if (forward ? _currentTimeValue >= finishTime : _currentTimeValue <= finishTime)
                yield return null;

			// One WaitForSeconds serves the first delay and each loop restart; delays of 0.001 s
			// or less are skipped, and a reverse run skips the first one when _reverseIgnoreDelay
			// is set.
			var expectant = new WaitForSeconds(_delay);
			if (forward || !_reverseIgnoreDelay)
				if (_delay > 0.001f)
					yield return expectant;
			
            while(true)
            {
                // Each frame adds deltaTime / _time: with _time 2 at 50 fps that is 0.01 per
                // frame, about 100 frames from 0 to 1.
                if (forward)
                    _currentTimeValue += Time.deltaTime / _time;
                else
                    _currentTimeValue -= Time.deltaTime / _time;

                OnTween(_currentTimeValue);

                // The check is strict and comes after OnTween, so the last applied value has
                // already passed finishTime by up to one frame's step.
                if (forward ? _currentTimeValue > finishTime : _currentTimeValue < finishTime)
				{
                    if(!_loop)
						break;
					else
					{
						// A loop restarts one step in from 0 going forward, or from 1 in reverse,
						// whatever finishTime was.
						_currentTimeValue = forward ? Time.deltaTime / _time : 1 - Time.deltaTime / _time;
						if (_delay > 0.001f)
							yield return expectant;
					}
                }

                yield return null;
            }

			_currentCoroutine = null;
			if (_finishCallback != null)
			{
				// The callback and the handle are cleared before it runs, so a Play made inside it
				// keeps its own new callback and coroutine.
				var callback = _finishCallback;
				_finishCallback = null;
				callback.SafeInvoke();
            }
        }

		/// <summary>
		/// Forced reinitialization makes the new range start from wherever the object stands now,
		/// not from the first start.
		/// </summary>
		public virtual void SetFinishValue(U value)
		{
			Stop();
			_finishValue= value;
			InitializeValues(true);
		}

		public virtual U GetFinishValue() => _finishValue;

        /// <summary>
        /// Does nothing while the target is gone or InitializeValues has not found distinct start
        /// and finish values.
        /// </summary>
        public override void OnTween(float time)
        {
            if (_obj != null && _initialized)
                OnTweenObj(time);
        }
    }
}
