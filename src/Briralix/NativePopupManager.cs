/*
 * Shows native popups and a rate-us prompt with localized text, and tracks a timed preloader
 * coroutine. The ShowPopup overloads narrow into one another: a single button becomes a key
 * dictionary, keys become localized strings, and the last overload builds and shows the MNPopup.
 * Rate-us choices are sent to analytics, and rating or declining saves a flag in user prefs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Briralix.Localization;
using Briralix.Polygon2d;
using UnityEngine;
using Zenject;

namespace Briralix
{
	public class NativePopupManager 
	{
		[Inject] private readonly LocalizationManager _localizationManager;
		[Inject] private readonly Polygon2d.GameConfig _gameConfig;
		[Inject] private readonly CoroutineManager _coroutineManager;
		private Coroutine _showPreloaderCoroutine;

		public void ShowPopup(LocalizationKey title, LocalizationKey text, LocalizationKey buttonText = LocalizationKey.ok, Action buttonCallback = null, Action dismissCallback = null)
		{
			// A null buttonCallback leaves this empty, so buttonText is ignored and the final
			// overload adds a default OK button instead.
			var dict = new Dictionary<LocalizationKey, Action>();
			if (buttonCallback != null)
			{
				dict.Add(buttonText, buttonCallback);
			}
			ShowPopup(title, text, dict, dismissCallback);
		}

		public void ShowPopup(LocalizationKey title, LocalizationKey text, Dictionary<LocalizationKey, Action> callbacks, Action dismissCallback = null)
		{
			var dict = new Dictionary<string, Action>();
			if (callbacks != null)
			{
				foreach (var callback in callbacks)
				{
					// Dictionary.Add throws if two keys localize to the same text.
					dict.Add(_localizationManager.GetValue(callback.Key), callback.Value);
				}
			}
	        // Passes false because every string here is already localized.
	        ShowPopup(_localizationManager.GetValue(title),  _localizationManager.GetValue(text), false, dict, dismissCallback);
		}

		public void ShowPopup(string title, string text, bool localize = true, Dictionary<string, Action> callbacks = null, Action dismissCallback = null)
		{
			if (localize)
			{
				title = _localizationManager.GetValue(title);
				text = _localizationManager.GetValue(text);
			}
			var popup = new MNPopup(title, text);
			// A popup without buttons gets an OK button that does nothing.
			if (callbacks == null || callbacks.Count == 0)
			{
				popup.AddAction(_localizationManager.GetValue(LocalizationKey.ok), () => { });
			}
			else
			{
				foreach (var callback in callbacks)
				{
					
					// With localize false, the keys are shown exactly as given.
					popup.AddAction(localize ? _localizationManager.GetValue(callback.Key) : callback.Key, () =>
					{
						callback.Value?.Invoke();
					});
				}
			}
			
			if(dismissCallback != null)
				popup.AddDismissListener(dismissCallback.Invoke);

			popup.Show();
		}

		public void ShowRate()
		{
			var popup = new MNRateUsPopup(
				_localizationManager.GetValue(LocalizationKey.rate_us_popup_title),
				_localizationManager.GetValue(LocalizationKey.rate_us_popup_text),
				_localizationManager.GetValue(LocalizationKey.rate_us_popup_remind),
				_localizationManager.GetValue(LocalizationKey.rate_us_popup_ok),
				_localizationManager.GetValue(LocalizationKey.rate_us_popup_no)
			);
			popup.SetAndroidAppUrl($"market://details?id={_gameConfig.AndroidUrlId}");
			// Remind and dismiss only log to analytics. They leave the shown flag unset, unlike
			// rate and decline.
			popup.AddRemindListener(() =>
			{
				AnalyticsManager.LogRateUs("remind");
			});

			popup.AddRateUsListener(() =>
			{
				UserPrefsManager.SetBoolean(GameEnums.UserPrefsKeys.RateUsPopupIsShown, true);
				AnalyticsManager.LogRateUs("rate_us");
			});
			popup.AddDeclineListener(() =>
			{
				UserPrefsManager.SetBoolean(GameEnums.UserPrefsKeys.RateUsPopupIsShown, true);
				AnalyticsManager.LogRateUs("declined");

			});
			popup.AddDismissListener(() =>
			{
				AnalyticsManager.LogRateUs("dismissed");
			});

			AnalyticsManager.LogRateUsShown();
			popup.Show();
		}

		public void ShowPreloader(float time = 3f)
		{
			// Calling again restarts the timer from zero instead of running two timers.
			if (_showPreloaderCoroutine != null)
			{
				_coroutineManager.StopCoroutine(_showPreloaderCoroutine);
			}

			_showPreloaderCoroutine = _coroutineManager.StartCoroutine(ShowPreloaderCoroutine(time));
			return;
		}

		/// <summary>
		/// While this timer runs, _showPreloaderCoroutine is non-null; it is cleared once time
		/// seconds have passed.
		/// </summary>
		private IEnumerator ShowPreloaderCoroutine(float time)
		{
			yield return new WaitForSeconds(time);
			_showPreloaderCoroutine = null;
		}

		public void HidePreloader()
		{
			// Cancels a running timer. Calling it with no timer running does nothing.
			if (_showPreloaderCoroutine != null)
			{
				_coroutineManager.StopCoroutine(_showPreloaderCoroutine);
				_showPreloaderCoroutine = null;
			}

			_showPreloaderCoroutine = null;
		}
	}
}
