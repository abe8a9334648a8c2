/*
 * Tweens a RectTransform's sizeDelta, not its scale, between the start and finish vectors along
 * _speedCurve. With _unclamped set, curve values outside 0 to 1 carry the size past either end.
 */
using UnityEngine;

public class UIRectTransformTweenScale : Briralix.UIRectTransformTweenScale
{
}

namespace Briralix
{
    public class UIRectTransformTweenScale : UIRectTransformTween<Vector2>
    {
        protected override void OnTweenObj(float time)
        {
            _obj.sizeDelta = GetValue(time);
        }

        protected override float GetTimeValue()
        {
            // Progress comes from the distance to the finish size. Example: start (0,0), finish
            // (0,50) and current (0,10) give 1 - 40/50 = 0.2.
            return 1.0f - Vector2.Distance(GetCurrentValue(), _currentFinishValue) / Vector2.Distance(_currentStartValue, _currentFinishValue);
        }

        protected override Vector2 GetValue(float time)
        {
            if (_unclamped)
                return Vector2.LerpUnclamped(_currentStartValue, _currentFinishValue, _speedCurve.Evaluate(time));
            return Vector2.Lerp(_currentStartValue, _currentFinishValue, _speedCurve.Evaluate(time));
        }

        protected override Vector2 GetCurrentValue()
        {
            return _obj.sizeDelta;
        }

        protected override bool Equals(Vector2 a, Vector2 b)
        {
            // Sizes less than 0.001 apart count as equal.
            return Vector2.Distance(a, b) < 0.001f;
        }
    }
}
