/*
 * Tweens a RectTransform's Euler angles from their value at initialisation to the finish angles,
 * interpolating component by component, with per-axis switches that hold disabled axes still.
 */
using UnityEngine;

public class UIRectTransformTweenRotate : UIRectTransformTween<Vector3>
{
    [SerializeField] private bool _x = true;
    [SerializeField] private bool _y = true;
    [SerializeField] private bool _z = true;

    protected override void OnTweenObj(float time)
    {
        _obj.eulerAngles = GetValue(time);
    }

    protected override float GetTimeValue()
    {
        // Equal endpoints would make the distance ratio 0/0, so the duration field is returned
        // instead.
        if (_currentStartValue == _currentFinishValue) return _time;
        return 1.0f - Vector3.Distance(GetCurrentValue(), _currentFinishValue) / Vector3.Distance(_currentStartValue, _currentFinishValue);
    }

    protected override Vector3 GetValue(float time)
    {
        Vector3 tempValue;
        // Unclamped lets curve values outside 0..1 overshoot past either endpoint.
        if (_unclamped)
        {
            tempValue = Vector3.LerpUnclamped(_currentStartValue, _currentFinishValue, _speedCurve.Evaluate(time));
        }
        else
        {
            tempValue = Vector3.Lerp(_currentStartValue, _currentFinishValue, _speedCurve.Evaluate(time));
        }

        // Disabled axes keep the angle captured at initialisation rather than the interpolated
        // one.
        if (!_x || !_y || !_z)
        {
            tempValue = new Vector3(
                !_x ? _startValue.x : tempValue.x,
                !_y ? _startValue.y : tempValue.y,
                !_z ? _startValue.z : tempValue.z);
        }
        return tempValue;
    }

    protected override Vector3 GetCurrentValue()
    {
        return _obj.eulerAngles;
    }

    protected override bool Equals(Vector3 a, Vector3 b)
    {
        // Angles within 0.001 of each other count as equal.
        return Vector3.Distance(a, b) < 0.001f;
    }
}
