/*
 * Tweens a graphic's color between the color read on initialization and the finish color,
 * measuring progress as the remaining RGBA distance.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions.ColorPicker;

namespace Briralix
{
    [RequireComponent(typeof(MaskableGraphic))]
    public class UIImageColorTween: UITweener<MaskableGraphic, Color>
    {
        protected override void OnTweenObj(float time) => _obj.color= GetValue(time);

        /// <summary>
        /// From the current color: with start black (0,0,0,1), finish white and current gray 0.5,
        /// this gives 1 − 0.866/1.732 = 0.5.
        /// </summary>
        protected override float GetTimeValue() => 1 - Vector4.Distance(GetCurrentValue(), _currentFinishValue)
                                                       / Vector4.Distance(_currentStartValue, _currentFinishValue);

        /// <summary>
        /// Color.Lerp clamps, so the curve cannot push past either end.
        /// </summary>
        protected override Color GetValue(float time) => Color.Lerp(_currentStartValue, _currentFinishValue, _speedCurve.Evaluate(time));

        protected override Color GetCurrentValue() => _obj != null ? _obj.color : Color.white;

        /// <summary>
        /// Exact comparison, so only identical colors count as equal.
        /// </summary>
        protected override bool Equals(Color a, Color b) => a.Equals(b);
    }
}
