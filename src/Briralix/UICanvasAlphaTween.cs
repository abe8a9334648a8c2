/*
 * Tweens a CanvasGroup's alpha from the start value to the finish value along _speedCurve. It can
 * also switch input blocking and interactivity on or off as the alpha crosses set bounds.
 */
using UnityEngine;
using System;

public class UICanvasAlphaTween : Briralix.UICanvasAlphaTween
{
}

namespace Briralix
{
    [RequireComponent(typeof(CanvasGroup))]
    public class UICanvasAlphaTween : UITweener<CanvasGroup, float>
    {
        [SerializeField]
        private bool _manageRaycasts = false;

        [SerializeField, Obsolete("Use _manageRaycasts")]
        private bool _controlRaycasts = false;

        protected override void OnTweenObj(float time)
        {
            _obj.alpha = GetValue(time);

            CheckRaycasts();
        }

        protected override float GetTimeValue()
        {
            // Recovers progress from the present alpha. Example: start 0, finish 1 and alpha 0.25
            // give 1 - 0.75/1 = 0.25. The result is linear in alpha and does not invert the curve.
            return 1.0f - Mathf.Abs(GetCurrentValue() - _currentFinishValue) / Mathf.Abs(_currentStartValue - _currentFinishValue);
        }

        protected override float GetValue(float time)
        {
            return Mathf.Lerp(_currentStartValue, _currentFinishValue, _speedCurve.Evaluate(time));
        }

        protected override float GetCurrentValue()
        {
            // Without a CanvasGroup the current value reads as 0.
            if (_obj != null)
                return _obj.alpha;
            return 0.0f;
        }

        public override void Reset()
        {
            base.Reset();
            CheckRaycasts();
        }

        /// <summary>
        /// Input turns off at alpha 0.15 or below and on at 0.85 or above. Between them it is
        /// unchanged, so a fade stopped midway keeps the last state. Either flag enables this.
        /// </summary>
        protected virtual void CheckRaycasts()
        {
            if (_manageRaycasts || _controlRaycasts)
            {
                if (_obj.alpha <= 0.15f)
                    _obj.blocksRaycasts = _obj.interactable = false;
                else if (_obj.alpha >= 0.85f)
                    _obj.blocksRaycasts = _obj.interactable = true;
            }
        }

        protected override bool Equals(float a, float b)
        {
            // Alphas within 0.001 count as equal.
            return Mathf.Abs(a - b) < 0.001f;
        }
    }
}
