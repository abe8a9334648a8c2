/*
 * Tweens a RectTransform's anchoredPosition between the start and finish vectors along
 * _speedCurve. With _unclamped set, curve values outside 0 to 1 carry the position past either
 * end.
 */
using UnityEngine;

public class UIRectTransformTweenPositition : Briralix.UIRectTransformTweenPosition
{
}

namespace Briralix
{
    public class UIRectTransformTweenPosition : UIRectTransformTween<Vector2>
    {
        protected override void OnTweenObj(float time)
        {
            _obj.anchoredPosition = GetValue(time);
        }

        protected override float GetTimeValue()
        {
            // Progress comes from the distance to the finish. Example: start (0,0), finish (100,0)
            // and current (40,0) give 1 - 60/100 = 0.4.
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
            return _obj.anchoredPosition;
        }

        protected override bool Equals(Vector2 a, Vector2 b)
        {
            // Positions less than 0.001 apart count as equal.
            return Vector2.Distance(a, b) < 0.001f;
        }
    }
}
