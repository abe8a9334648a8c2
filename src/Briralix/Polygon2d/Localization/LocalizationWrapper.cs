/*
 * Supplies the base localization logic with this game's data: current and default localization
 * models from the runtime config, locale keys from the game config, remote config values
 * substituted into text, and per-locale items. Its fields arrive by injection, so the lazily
 * created singleton must be injected before these overrides run.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Briralix.Localization;
using Zenject;


namespace Briralix.Polygon2d.Localization
{
	class LocalizationWrapper : ILocalizationWrapper
	{
		[Inject]
		private readonly GameConfig _gameConfig;

		[Inject]
		private readonly RuntimeGameConfig _runtimeGameConfig;

		[Inject]
		private readonly LocalizationManager _localizationManager;

		public static ILocalizationWrapper Instance
		{
			get
			{
				// Creates the shared wrapper on first access and returns that same object
				// afterwards.
				if (_instance == null)
					return _instance = new LocalizationWrapper();
				
				return _instance;
			}
		}
		

		protected override LocalizationModel getLocalization()
		{
			return _runtimeGameConfig.Localization;
		}

		protected override string getLocalizationKey()
		{
			return _gameConfig.GetLocalizationKey();
		}
		

		protected override LocalizationModel getDefaultLocalization()
		{
			return _runtimeGameConfig.DefaultLocalization;
		}

		protected override string getDefaultLocalizationKey()
		{
			return _gameConfig.DefaultLocalizationKey;
		}


		/// <summary>
		/// Replaces each bracketed token such as [Name] whose inner text parses as a
		/// GameEnums.RemoteConfigs value with what GetRemoteConfigValue returns for it. Tokens that
		/// do not parse stay as written. Matches come from the original text, so replacing every
		/// copy of a token at its first match leaves later copies nothing to change.
		/// </summary>
		protected override string replaceRemoteConfigValues(string text)
		{
			var remoteConfigPattern = @"\[([\w\d_]+)\]";
			var regexp = new Regex(remoteConfigPattern);
			var results = regexp.Matches(text);

			foreach (Match result in results)
			{
				Capture capture = result.Groups[1];
				var remoteConfig = Enum.TryParse<GameEnums.RemoteConfigs>(capture.Value, out var enumValue);

				if (remoteConfig)
				{
					text = text.Replace(result.Value, _gameConfig.GetRemoteConfigValue(enumValue, ""));
				}
			}
			
			return text;
		}

		protected override LocalizationItem getLocalizationItem(string locale)
		{
			// Picks the first item that lists this locale. If none does, it falls back to the
			// first item with an empty key list, and it returns null when neither exists.
			var localizationItem = _gameConfig.LocalizationLocales.FirstOrDefault(i => i.Keys.Contains(locale));
			if (localizationItem == null)
			{
				localizationItem = _gameConfig.LocalizationLocales.FirstOrDefault(i => i.Keys.Length == 0);
			}
			return localizationItem;
		}
	}
}
