/*
 * Screen helpers: orientation switching, plus aspect, scale and safe-area queries read from
 * Unity's Screen class. The public orientation methods only invoke their callbacks; the coroutines
 * that change orientation are private.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using Briralix;

public class ScreenManager
{
    [Inject]
    private readonly CoroutineManager _coroutineManager;

    // Our game was designed for 1920x1080 so with this exact resolution, we will still have a scale coef = 1f for this resolution
    private const float HorizontalResolution = 1920f;
    private const float ScaleCoef = 3413.299f;

    public void SupportAllOrientation(Action callback)
    {
        callback?.Invoke();
    }

    private static IEnumerator SupportAllOrientationCoroutine(Action callback)
    {
        Screen.autorotateToLandscapeLeft = true;
        Screen.autorotateToLandscapeRight = true;
        Screen.autorotateToPortrait = true;
        Screen.autorotateToPortraitUpsideDown = true;

        Screen.orientation = ScreenOrientation.AutoRotation;

        // Need to wait at least 2 frames or screen.orientation will be ignored
        yield return null;
        yield return null;
        yield return null;

        callback.Invoke();
    }

    public void ResetAutorotate(Action completeHandler = null)
    {
        completeHandler?.Invoke();
    }

    private IEnumerator ResetAutorotateCoroutine(Action completeHandler = null)
    {
        yield return null;

        Screen.orientation = ScreenOrientation.Portrait;

        // Waits until Unity reports Portrait before calling back, so the handler sees the final
        // orientation.
        yield return new WaitUntil(() => Screen.orientation == ScreenOrientation.Portrait);

        completeHandler?.Invoke();
    }

    public static float GetScreenAspect()
    {
        // The float cast avoids integer division.
        return (float) Screen.width / Screen.height;
    }

    public static float GetScaleCoef()
    {
        // Example: a 1080x1920 screen has aspect 0.5625, which gives 1920 / 0.5625 / 3413.299 ≈
        // 1.0; a taller 1080x2340 screen gives about 1.22.
        return HorizontalResolution / GetScreenAspect() / ScaleCoef;
    }

    public static Rect GetSafeArea()
    {
        var safeArea = Screen.safeArea;

        return safeArea;
    }
}
