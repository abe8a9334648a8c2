/*
 * Checks text lookup and right-to-left mirroring in-process, plus one full game run under a German
 * locale. The nested Languages class installs itself as the static ILocalizationWrapper instance
 * when constructed and puts the previous one back on Dispose. Each using block therefore scopes a
 * fake set of dictionaries that LocalizationManager.Instance reads, and fields such as Key can
 * change mid-test with the next lookup seeing them. The last test instead swaps the static
 * instance through the Current reflection field and restores it, together with the UI culture, in
 * finally.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using Briralix.Localization;
using Briralix.Polygon2d;
using UnityEngine;
using Xunit;
using Zenject;

namespace Polygon2d.Tests
{
	/// <summary>LocalizationManager's lookups and the game's LocalizationWrapper, in-process on the game's own classes.</summary>
	public class LocalizationTests
	{
		/// <summary>
		/// The wrapper's private static _instance, read and written by reflection so a test can
		/// save, clear and restore it.
		/// </summary>
		private static readonly FieldInfo Current = typeof(ILocalizationWrapper).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static);

		// Localisation data as the wrapper hands it on: the current language and the default one.
		private sealed class Languages : ILocalizationWrapper, IDisposable
		{
			/// <summary>
			/// Field initializers run before the constructor body, so this captures the instance
			/// that was current before this object replaces it; Dispose hands it back.
			/// </summary>
			private readonly ILocalizationWrapper _previous = _instance;
			public string Key = "de";
			public readonly LocalizationModel Model = new LocalizationModel();
			public readonly LocalizationModel Default = new LocalizationModel();

			public Languages()
			{
				_instance = this;
			}

			protected override string getLocalizationKey() => Key;
			protected override string getDefaultLocalizationKey() => "en";
			protected override LocalizationModel getLocalization() => Model;
			protected override LocalizationModel getDefaultLocalization() => Default;
			protected override string replaceRemoteConfigValues(string text) => text;
			/// <summary>
			/// Only "he" is reported as mirrored, which is what the right-to-left test and its
			/// switch back to "en" rely on.
			/// </summary>
			protected override LocalizationItem getLocalizationItem(string key) => new LocalizationItem { Keys = new[] { key }, InverseAnchor = key == "he" };

			public void Dispose()
			{
				_instance = _previous;
			}
		}

		[Fact]
		public void TheGameSpeaksTheDevicesLanguageAndTheDefaultOneWhereATextIsMissing()
		{
			using (var game = new GameRun())
			{
				// The started game inherits this process's environment, so the child runs with a
				// German locale; finally clears it so later runs see none.
				Environment.SetEnvironmentVariable("LC_ALL", "de_DE.UTF-8");
				try
				{
					var run = game.Run("frames 60", "click acceptWelcomeButton", "frames 150", "click backButton", "frames 150");
					Assert.Contains("CreateNotification: id=1, ", run);
					Assert.DoesNotContain("title=daily_boosters, message=Your", run);
					// The notification title stays a key while its message is German, and a
					// default-language title appears too.
					Assert.Contains("title=daily_boosters, message=Deine Booster des Tages warten.", run);
					Assert.Contains("title=Your pictures are waiting", run);
				}
				finally
				{
					Environment.SetEnvironmentVariable("LC_ALL", null);
				}
			}
		}

		[Fact]
		public void ATextComesInTheCurrentLanguageElseTheDefaultLanguageElseTheDefaultDataElseItsKey()
		{
			using (var languages = new Languages())
			{
				// Worked lookups: "ok" is "Gut" from de; de's empty "Cancel" yields "Cancel";
				// "app_title" is missing from Model, so Default's en gives "Colours"; "hint" is
				// nowhere, so the key itself comes back.
				languages.Model.Localization = new Dictionary<string, Dictionary<string, string>>
				{
					{ "de", new Dictionary<string, string> { { "ok", "Gut" }, { "Cancel", "" } } },
					{ "en", new Dictionary<string, string> { { "ok", "OK" }, { "Cancel", "Cancel" } } }
				};
				languages.Default.Localization = new Dictionary<string, Dictionary<string, string>> { { "en", new Dictionary<string, string> { { "app_title", "Colours" } } } };
				var manager = LocalizationManager.Instance;

				Assert.Equal("Gut", manager.GetValue(LocalizationKey.ok));
				Assert.Equal("Cancel", manager.GetValue(LocalizationKey.Cancel));
				Assert.Equal("Colours", manager.GetValue(LocalizationKey.app_title));
				Assert.Equal("hint", manager.GetValue(LocalizationKey.hint));
				Assert.Equal("Rot", manager.GetValue(new Dictionary<string, string> { { "de", "Rot" }, { "en", "Red" } }));

				// Model has no "fr" table, so the same lookups now fall to the en entries: "OK"
				// and "Red".
				languages.Key = "fr";
				Assert.Equal("OK", manager.GetValue(LocalizationKey.ok));
				Assert.Equal("Red", manager.GetValue(new Dictionary<string, string> { { "de", "Rot" }, { "en", "Red" } }));
			}
		}

		[Fact]
		public void ARightToLeftLanguageMirrorsAlignmentsAnchorsAndScale()
		{
			// With "he", MiddleRight becomes MiddleLeft while UpperCenter is unchanged, an x
			// anchor of 0.2 becomes 1 − 0.2 = 0.8, and the x scale is negated.
			using (var languages = new Languages { Key = "he" })
			{
				var manager = LocalizationManager.Instance;
				Assert.Equal(TextAnchor.MiddleLeft, manager.GetTextAnchor(TextAnchor.MiddleRight));
				Assert.Equal(TextAnchor.UpperCenter, manager.GetTextAnchor(TextAnchor.UpperCenter));
				Assert.Equal(new Vector2(0.8f, 0.3f), manager.GetRectAnchor(new Vector2(0.2f, 0.3f)));
				Assert.Equal(new Vector2(-1f, 1f), manager.GetRectScale(Vector2.one));

				languages.Key = "en";
				Assert.Equal(TextAnchor.MiddleRight, manager.GetTextAnchor(TextAnchor.MiddleRight));
			}
		}

		[Fact]
		public void AnUnknownSystemLanguageGetsTheDefaultLanguageAndRemotePlaceholdersExpand()
		{
			// Points resource loading at the Resources folder beside the test assembly, so
			// GameConfig loads from there.
			Resources.Folder = Path.Combine(AppContext.BaseDirectory, "Resources");
			var gameConfig = Resources.Load<GameConfig>("GameConfig");
			var culture = CultureInfo.CurrentUICulture;
			var previous = Current.GetValue(null);
			try
			{
				CultureInfo.CurrentUICulture = new CultureInfo("en-GB");
				Assert.Equal("en", gameConfig.GetLocalizationKey());
				// sw-KE maps to SystemLanguage.Unknown, and the key then falls back to the
				// config's DefaultLocalizationKey.
				CultureInfo.CurrentUICulture = new CultureInfo("sw-KE");
				Assert.Equal(SystemLanguage.Unknown, Application.systemLanguage);
				Assert.Equal(gameConfig.DefaultLocalizationKey, gameConfig.GetLocalizationKey());

				// The game's wrapper, injected as GlobalInstaller does.
				Current.SetValue(null, null);
				// The wrapper type is reached by name; Inject fills it from the config, runtime
				// config and manager bound just above.
				var wrapper = typeof(GameConfig).Assembly.GetType("Briralix.Polygon2d.Localization.LocalizationWrapper").GetProperty("Instance").GetValue(null);
				var container = new DiContainer();
				container.BindInstance(gameConfig);
				container.BindInstance(RuntimeGameConfig.Instance);
				container.BindInstance(LocalizationManager.Instance);
				container.Inject(wrapper);
				var url = gameConfig.GetRemoteConfigValue(GameEnums.RemoteConfigs.sharing_url);
				Assert.NotEmpty(url);
				// Each [sharing_url] is replaced with the configured value, while an unknown name
				// in brackets is left as written.
				Assert.Equal("Play " + url + " at " + url + " [no_such_config]", ILocalizationWrapper.ReplaceRemoteConfigValues("Play [sharing_url] at [sharing_url] [no_such_config]"));
			}
			finally
			{
				// Restores the culture and the wrapper, since both are process-wide and the tests
				// share one process.
				CultureInfo.CurrentUICulture = culture;
				Current.SetValue(null, previous);
			}
		}
	}
}
