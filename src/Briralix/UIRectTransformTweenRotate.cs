/*
 * Tweens a RectTransform's Euler angles from the rotation read on initialization to the finish
 * rotation, with per-axis switches that hold an axis at its start angle.
 */
using UnityEngine;

namespace Briralix
{
    public class UIRectTransformTweenRotate: UIRectTransformTween<Vector3>
    {
	    [SerializeField] private bool _x= true;
	    [SerializeField] private bool _y= true;
	    [SerializeField] private bool _z= true;
	    
        protected override void OnTweenObj(float time) => _obj.eulerAngles = GetValue(time);

        protected override float GetTimeValue()
        {
            // Equal ends would give zero over zero below, so the configured play time is returned
            // instead.
            if (_currentStartValue == _currentFinishValue)
                return _time;

            return 1 - Vector3.Distance(GetCurrentValue(), _currentFinishValue)
                     / Vector3.Distance(_currentStartValue, _currentFinishValue);
        }

        /// <summary>
        /// With _unclamped, curve values outside 0..1 overshoot past either end; otherwise Lerp
        /// clamps them.
        /// </summary>
        protected override Vector3 GetValue(float time)
        {
	        Vector3 v;
            if (_unclamped)
                v = Vector3.LerpUnclamped(_currentStartValue, _currentFinishValue, _speedCurve.Evaluate(time));
            else
                v = Vector3.Lerp(_currentStartValue, _currentFinishValue, _speedCurve.Evaluate(time));

            // Locked axes take _startValue from the last InitializeValues: with _z off, start
            // (0,0,30) and finish (90,90,90) give (45,45,30) halfway on a linear curve.
            if (!_x || !_y || !_z)
	            v = new Vector3(!_x ? _startValue.x : v.x,
		            !_y ? _startValue.y : v.y,
		            !_z ? _startValue.z : v.z);
            
            return v;
        }

        protected override Vector3 GetCurrentValue() => _obj.eulerAngles;

        protected override bool Equals(Vector3 a, Vector3 b) => Vector3.Distance(a, b) < 0.001f;
    }
}
