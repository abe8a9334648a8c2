// Stand-in for Google Play Games (GooglePlayGames, GooglePlayGames.BasicApi): the platform signs in as a local player, unless the player
// refuses (environment variable PLAY_GAMES_SIGN_IN=refused on the device); saved games are kept as JSON files (description, played time,
// data in base64) under Application.persistentDataPath/savedgames.
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
	public class PlayGamesPlatform : ISocialPlatform
	{
		private static PlayGamesPlatform _instance;

		private readonly PlayGamesClientConfiguration _configuration;
		private readonly ISavedGameClient _savedGame;

		/// <summary>
		/// Setting this changes nothing in this stub; in the plugin it turns on the plugin's debug
		/// logging.
		/// </summary>
		public static bool DebugLogEnabled { get; set; }

		public static PlayGamesPlatform Instance => _instance ??= new PlayGamesPlatform(PlayGamesClientConfiguration.DefaultConfiguration);

		public ILocalUser localUser { get; } = new PlayerUser();

		private class PlayerUser : ILocalUser
		{
			public bool authenticated { get; private set; }

			/// <summary>
			/// The callback runs synchronously, before Authenticate returns, where the plugin
			/// finishes sign-in later.
			/// </summary>
			public void Authenticate(System.Action<bool> callback)
			{
				authenticated = System.Environment.GetEnvironmentVariable("PLAY_GAMES_SIGN_IN") != "refused";
				callback?.Invoke(authenticated);
			}
		}

		public ISavedGameClient SavedGame => _configuration.IsSavedGamesEnabled ? _savedGame : null;

		private PlayGamesPlatform(PlayGamesClientConfiguration configuration)
		{
			_configuration = configuration;
			_savedGame = new SavedGameClient(this);
		}

		public static void InitializeInstance(PlayGamesClientConfiguration configuration)
		{
			_instance = new PlayGamesPlatform(configuration);
		}

		public static PlayGamesPlatform Activate()
		{
			Social.Active = Instance;
			return Instance;
		}
	}
}

namespace GooglePlayGames.BasicApi
{
	public enum DataSource
	{
		ReadCacheOrNetwork,
		ReadNetworkOnly
	}

	public struct PlayGamesClientConfiguration
	{
		public static readonly PlayGamesClientConfiguration DefaultConfiguration = new Builder().Build();

		public bool IsSavedGamesEnabled { get; private set; }

		public class Builder
		{
			private bool _enableSavedGames;

			public Builder EnableSavedGames()
			{
				_enableSavedGames = true;
				return this;
			}

			public PlayGamesClientConfiguration Build()
			{
				return new PlayGamesClientConfiguration { IsSavedGamesEnabled = _enableSavedGames };
			}
		}
	}
}
