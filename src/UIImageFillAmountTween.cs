/*
 * Tweens an Image's fill amount from its value at initialisation to the finish value.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class UIImageFillAmountTween : UITweener<Image, float>
{
	protected override void OnTweenObj (float time)
	{
		_obj.fillAmount = GetValue(time);
	}

	protected override float GetTimeValue()
	{
		// Example: start 0, finish 1 and current fill 0.25 give 1 - 0.75/1 = 0.25.
		return 1.0f - Mathf.Abs(GetCurrentValue() - _currentFinishValue) / Mathf.Abs(_currentStartValue - _currentFinishValue);
	}

	protected override float GetValue(float time)
	{
		return Mathf.Lerp(_currentStartValue, _currentFinishValue, _speedCurve.Evaluate(time));
	}

	protected override float GetCurrentValue()
	{
		return _obj.fillAmount;
	}

	protected override bool Equals (float a, float b)
	{
        // Fill amounts within 0.001 count as equal.
        return Mathf.Abs(a - b) < 0.001f;
	}
}
