/*
 * Tweens a UI graphic's colour from its colour at initialisation to the finish colour, measuring
 * progress as RGBA distance.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(MaskableGraphic))]
public class UIImageColorTween : UITweener<MaskableGraphic, Color>
{
	protected override void OnTweenObj (float time)
	{
		_obj.color = GetValue(time);
	}

	protected override float GetTimeValue()
	{
        // Progress comes from the remaining RGBA distance, so a colour halfway between start and
        // finish gives 0.5.
        return 1.0f - Vector4.Distance(GetCurrentValue(), _currentFinishValue) / Vector4.Distance(_currentStartValue, _currentFinishValue);
	}

	protected override Color GetValue(float time)
	{
		return Color.Lerp(_currentStartValue, _currentFinishValue, _speedCurve.Evaluate(time));
	}

	protected override Color GetCurrentValue()
	{
        if (_obj != null)
        {
            return _obj.color;
        }
        // White stands in when no graphic is assigned.
        return Color.white;
	}

	protected override bool Equals (Color a, Color b)
	{
		return a.Equals(b);
	}
}
