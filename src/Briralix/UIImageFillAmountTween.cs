/*
 * Tweens an Image's fillAmount between the value read on initialization and the finish value.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Briralix
{
    [RequireComponent(typeof(Image))]
    public class UIImageFillAmountTween: UITweener<Image, float>
    {
        protected override void OnTweenObj(float time) => _obj.fillAmount= GetValue(time);

        /// <summary>
        /// With start 1, finish 0 and current 0.4, this gives 1 − 0.4/1 = 0.6, so a resumed tween
        /// continues from 60%.
        /// </summary>
        protected override float GetTimeValue() => 1 - Mathf.Abs(GetCurrentValue() - _currentFinishValue)
                                                       / Mathf.Abs(_currentStartValue - _currentFinishValue);

        protected override float GetValue(float time) => Mathf.Lerp(_currentStartValue, _currentFinishValue, _speedCurve.Evaluate(time));

        protected override float GetCurrentValue() => _obj.fillAmount;

        /// <summary>
        /// Values within 0.001 count as equal, so a start already at the finish leaves the tweener
        /// uninitialized.
        /// </summary>
        protected override bool Equals(float a, float b) => Mathf.Abs(a-b) < 0.001f;
    }
}
