/*
 * Shows a random cheer phrase in a fading panel on OnCheerSignal and hides it early on
 * OnSharingZoominSignal. The tweener fades in with no delay, then fades out after a delay taken
 * from remote config. _shown blocks overlapping shows and tells the fade-in callback whether a
 * forced hide happened meanwhile.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using Briralix.Localization;

namespace Briralix.Polygon2d
{
    public class UICheerPanel : MonoBehaviour, IInitializable
	{
		[SerializeField] private LocalizationKey _cheerTextKey = LocalizationKey.cheer_texts;

		[Inject] private readonly GameConfig _gameConfig;
		[Inject] private readonly SignalBus _signalBus;
		[Inject] private readonly LocalizationManager _localizationManager;
		[Inject] private readonly CoroutineManager _coroutineManager;

		[SerializeField] private UICanvasAlphaTween _tweener;
		[SerializeField] private Text _cheerText;
		private bool _shown;

		public void Initialize()
		{
			_signalBus.Subscribe<OnCheerSignal>(ShowCheerText);
			_signalBus.Subscribe<OnSharingZoominSignal>(ForceHideText);
		}
		private void ShowCheerText()
		{
			if (_shown) { return; }
			// The localized value holds '|'-separated phrases. For example, "A|B" gives two
			// entries, and the integer Random.Range excludes its upper bound, so the index is 0 or
			// 1.
			string[] texts = _localizationManager.GetValue(_cheerTextKey).Split('|');
			_cheerText.text = texts[UnityEngine.Random.Range(0, texts.Length)];
			_tweener.Delay = 0f;
			_shown = true;
			_tweener.Play(true, _coroutineManager, () =>
			{
				if (_shown)
				{
					_tweener.Delay = _gameConfig.GetRemoteConfigValue<float>(GameEnums.RemoteConfigs.cheer_element_time);
					_tweener.Play(false, _coroutineManager, () =>
					{
						_shown = false;
						_tweener.OnTween(0f);
					});
				}
			});
		}
		private void ForceHideText()
		{
			_shown = false;
			_tweener.Delay = 0f;
			_tweener.Play(false, _coroutineManager, () =>
			{
				_shown = false;
				_tweener.OnTween(0f);
			});
		}
	}
}
