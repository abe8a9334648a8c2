/*
 * Shows native dialogs. The ShowPopup overloads all end in the string version: the key-based ones
 * localize the title, text and button labels, then pass localize=false so the strings are not
 * looked up again. ShowRate builds a rate-us dialog that logs each outcome. ShowPreloader and
 * HidePreloader manage a single timed coroutine held in a field.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Zenject;
using UnityEngine;
using GameEnums;

public class NativePopupManager
{
    #region Variables

    #region Private

    [Inject] private readonly LocalizationManager _localizationManager;
    [Inject] private readonly GameConfig _gameConfig;
    [Inject] private readonly CoroutineManager _coroutineManager;

    /// <summary>
    /// Non-null only while a preloader timer runs. ShowPreloaderCoroutine clears it when the time
    /// elapses.
    /// </summary>
    private Coroutine _showPreloaderCoroutine;

    #endregion

    #region Public
    #endregion

    #endregion

    #region Events
    #endregion

    #region Event handlers
    #endregion

    #region Public methods

    public void ShowPopup(LocalizationKey title, LocalizationKey text, LocalizationKey buttonText = LocalizationKey.Ok, Action buttonCallback = null, Action dismissCallback = null)
    {
        var callbacks = new Dictionary<LocalizationKey, Action>();
        // Without a callback the dictionary stays empty, and the string overload then adds a plain
        // OK button in place of buttonText.
        if (buttonCallback != null)
        {
            callbacks.Add(buttonText, buttonCallback);
        }

        ShowPopup(title, text, callbacks, dismissCallback);
    }

    public void ShowPopup(LocalizationKey title, LocalizationKey text, Dictionary<LocalizationKey, Action> callbacks, 
        Action dismissCallback = null)
    {
        var convertCallbacks = new Dictionary<string, Action>();
        if (callbacks != null) 
        {
            foreach (var callback in callbacks) 
            {
                // Two keys that localize to the same text make Dictionary.Add throw
                // ArgumentException.
                convertCallbacks.Add(_localizationManager.GetValue(callback.Key), callback.Value);
            }
        }

        ShowPopup(_localizationManager.GetValue(title), _localizationManager.GetValue(text), false, convertCallbacks, dismissCallback);
    }

    public void ShowPopup(string title, string text, bool localize = true, Dictionary<string, Action> callbacks = null, 
        Action dismissCallback = null)
    {
        // With localize true, the title, the text and the callback keys are all treated as
        // localization keys rather than display text.
        if (localize)
        { 
            title = _localizationManager.GetValue(title);
            text = _localizationManager.GetValue(text);
        }

        var alert = new MNPopup(title, text);
        // A null or empty callbacks map still yields one OK button with an empty action.
        if (callbacks == null || callbacks.Count == 0)
        {
            alert.AddAction(_localizationManager.GetValue(LocalizationKey.Ok), () => { });
        }
        else
        {
            foreach (var callback in callbacks)
            {
                alert.AddAction(localize ? _localizationManager.GetValue(callback.Key) : callback.Key, () =>
                {
                    // The null-conditional invoke lets entries carry a null action, which then
                    // does nothing.
                    callback.Value?.Invoke();
                });
            }
        }

        if (dismissCallback != null)
        {
            alert.AddDismissListener(() => dismissCallback());
        }
        
        alert.Show();
    }

    public void ShowRate()
    {
        var rateUs = new MNRateUsPopup(_localizationManager.GetValue(LocalizationKey.RateUsTitle),
                                                           _localizationManager.GetValue(LocalizationKey.RateUsMessage),
                                                           _localizationManager.GetValue(LocalizationKey.RemindLater),
                                                           _localizationManager.GetValue(LocalizationKey.DeclineThanks),
                                                           _localizationManager.GetValue(LocalizationKey.RateUs));

        rateUs.SetAndroidAppUrl("market://details?id=" + _gameConfig.AndroidUrlId);

        rateUs.AddRemindListener(() =>
            {
                AnalyticsManager.LogRateUs("remind");
            });

        rateUs.AddRateUsListener(() =>
            {
                // Rating and declining both persist HideRateUsWindow; remind and dismiss only log
                // an event.
                UserPrefsManager.SetBoolean(UserPrefsKeys.HideRateUsWindow, true);
                AnalyticsManager.LogRateUs("rate_us");
            });

        rateUs.AddDeclineListener(() => 
            {
                UserPrefsManager.SetBoolean(UserPrefsKeys.HideRateUsWindow, true);
                AnalyticsManager.LogRateUs("declined");
            });

        rateUs.AddDismissListener(() => 
            {
                AnalyticsManager.LogRateUs("dismissed");
            });

        // The shown event is logged before Show, separately from the outcome listeners.
        AnalyticsManager.LogRateUsShown();

        rateUs.Show();
    }

    public void ShowPreloader(float time = 3)
    {
        // Restarts the timer: a running one is stopped first, so only one preloader coroutine is
        // tracked at a time.
        if (_showPreloaderCoroutine != null)
        {
            _coroutineManager.StopCoroutine(_showPreloaderCoroutine);
        }
        
        _showPreloaderCoroutine = _coroutineManager.StartCoroutine(ShowPreloaderCoroutine(time));
    }

    private IEnumerator ShowPreloaderCoroutine(float time)
    {
        yield return new WaitForSeconds(time);

        _showPreloaderCoroutine = null;
    }

    public void HidePreloader()
    {
        if (_showPreloaderCoroutine != null)
        {
            _coroutineManager.StopCoroutine(_showPreloaderCoroutine);
            _showPreloaderCoroutine = null;
        }

        _showPreloaderCoroutine = null;
    }
    #endregion

    #region Private methods
    #endregion
}
