/*
 * Connects the base ISyncWrapper record flow to Google Play Games saved games through Unity's
 * Social API. Initialize enables saved games, activates the platform when the user is not yet
 * signed in, and then authenticates. SaveRecord, ReadRecord and DeleteRecord each open the named
 * save from the network, resolving conflicts by longest playtime. Each one calls NextRequest(true)
 * as soon as the open returns, and then reports its result through the request's callback.
 * GetAllRecords and DeleteAllRecords do nothing unless the user is already authenticated.
 */
using System.Linq;

namespace Briralix.CloudHelper
{
	public class GooglePlayWrapper : ISyncWrapper
	{
		public override bool Authenticated
		{
			get
			{
				// Comes from Unity's Social local user, so it reflects sign-in on whichever
				// platform Social currently holds.
				return UnityEngine.Social.localUser.authenticated;
			}
		}
		/// <summary>
		/// finishCallback is only stored for the base class. initCallback runs at once if the user
		/// is already signed in, or later only if Authenticate succeeds. A failed sign-in only
		/// logs.
		/// </summary>
		public override void Initialize(System.Action initCallback, System.Action finishCallback)
		{
			_finishCallback = finishCallback;

			if (Authenticated == true)
			{
				initCallback();

				DebugManager.LogFormat("PlayGamesPlatform authenticated: {0}", true);
			}
			else
			{
				// Saved games are enabled in this configuration because every SavedGame call below
				// needs them. Activate then makes Play Games the platform behind
				// UnityEngine.Social.
				GooglePlayGames.PlayGamesPlatform
					.InitializeInstance(new GooglePlayGames
					.BasicApi.PlayGamesClientConfiguration.Builder()
					.EnableSavedGames()
					.Build());

				GooglePlayGames.PlayGamesPlatform.Activate();

				if (DebugModeManager.isDebugBuild)
					GooglePlayGames.PlayGamesPlatform.DebugLogEnabled = true;

				UnityEngine.Social.localUser.Authenticate((bool success) =>
				{
					if (success)
						initCallback();

					DebugManager.LogFormat("PlayGamesPlatform Authenticate: {0}", success);
				});
			}
		}
		/// <summary>
		/// If the user is not signed in, this returns without ever calling callback. A failed fetch
		/// passes null. Success passes a map from each file name to its total played time.
		/// </summary>
		public override void GetAllRecords(System.Action<System.Collections.Generic.Dictionary<string, System.TimeSpan>> callback)
		{
			if (Authenticated == false)
				return;

			GooglePlayGames.PlayGamesPlatform.Instance.SavedGame.FetchAllSavedGames(GooglePlayGames.BasicApi.DataSource.ReadNetworkOnly, (GooglePlayGames.BasicApi.SavedGame.SavedGameRequestStatus status, System.Collections.Generic.List<GooglePlayGames.BasicApi.SavedGame.ISavedGameMetadata> games) =>
			{
				if (status == GooglePlayGames.BasicApi.SavedGame.SavedGameRequestStatus.Success)
				{
					var names = games.ToDictionary(i => i.Filename, i => i.TotalTimePlayed);
					callback(names);
				}
				else
					callback(null);
			});
		}
		/// <summary>
		/// Adds one delete request per saved game, each with a no-op callback, so the deletions run
		/// through the base request list. A failed fetch is silently dropped.
		/// </summary>
		public override void DeleteAllRecords()
		{
			if (Authenticated == false)
				return;

			GooglePlayGames.PlayGamesPlatform.Instance.SavedGame.FetchAllSavedGames(GooglePlayGames.BasicApi.DataSource.ReadNetworkOnly, (GooglePlayGames.BasicApi.SavedGame.SavedGameRequestStatus status, System.Collections.Generic.List<GooglePlayGames.BasicApi.SavedGame.ISavedGameMetadata> games) =>
			{
				if (status == GooglePlayGames.BasicApi.SavedGame.SavedGameRequestStatus.Success)
				{
					foreach (GooglePlayGames.BasicApi.SavedGame.ISavedGameMetadata item in games)
					{
						var requestInfo = new DeleteRequestInfo(item.Filename, (string _, bool __) => { return; });
						AddToRequestList(requestInfo);
					}
				}
			});
		}

		protected override void SaveRecord(SaveRequestInfo requestInfo)
		{
			// UseLongestPlaytime keeps the version with more played time when copies conflict,
			// before anything is committed.
			GooglePlayGames.PlayGamesPlatform.Instance.SavedGame.OpenWithAutomaticConflictResolution(requestInfo.FileName, GooglePlayGames.BasicApi.DataSource.ReadNetworkOnly, GooglePlayGames.BasicApi.SavedGame.ConflictResolutionStrategy.UseLongestPlaytime, (GooglePlayGames.BasicApi.SavedGame.SavedGameRequestStatus status, GooglePlayGames.BasicApi.SavedGame.ISavedGameMetadata game) =>
			{
				// A false return means the open failed, so the failure is reported here. After a
				// successful open, the commit callback reports instead.
				if (OpenForSaveRecord(status, game, requestInfo.Data, requestInfo.Date, requestInfo.Callback) == false)
					requestInfo.Callback(requestInfo.FileName, false);
			});
		}
		private bool OpenForSaveRecord(GooglePlayGames.BasicApi.SavedGame.SavedGameRequestStatus status, GooglePlayGames.BasicApi.SavedGame.ISavedGameMetadata game, byte[] data, System.TimeSpan date,System.Action<string, bool> callback)
		{
			// Runs before the status check and before the commit finishes, so the request list
			// moves on whether or not the open succeeded.
			NextRequest(true);

			if (status == GooglePlayGames.BasicApi.SavedGame.SavedGameRequestStatus.Success)
			{
				GooglePlayGames.BasicApi.SavedGame.ISavedGameClient savedGameClient = GooglePlayGames.PlayGamesPlatform.Instance.SavedGame;
				GooglePlayGames.BasicApi.SavedGame.SavedGameMetadataUpdate.Builder builder = new GooglePlayGames.BasicApi.SavedGame.SavedGameMetadataUpdate.Builder();
				// The played time is set from the request's Date. GetAllRecords later returns this
				// value as TotalTimePlayed, and UseLongestPlaytime compares it; a Date of 2 hours
				// wins over 1 hour.
				builder = builder
					.WithUpdatedPlayedTime(date)
					.WithUpdatedDescription("Saved at " + System.DateTime.UtcNow);

				GooglePlayGames.BasicApi.SavedGame.SavedGameMetadataUpdate updatedMetadata = builder.Build();

				savedGameClient.CommitUpdate(game, updatedMetadata, data, (GooglePlayGames.BasicApi.SavedGame.SavedGameRequestStatus saveStatus, GooglePlayGames.BasicApi.SavedGame.ISavedGameMetadata meta) =>
				{
					// Success is reported only when the commit status is Success, under the opened
					// game's file name.
					callback(game.Filename, saveStatus == GooglePlayGames.BasicApi.SavedGame.SavedGameRequestStatus.Success);
				});
				return true;
			}
			return false;
		}

		protected override void ReadRecord(ReadRequestInfo requestInfo)
		{
			GooglePlayGames.PlayGamesPlatform.Instance.SavedGame.OpenWithAutomaticConflictResolution(requestInfo.FileName, GooglePlayGames.BasicApi.DataSource.ReadNetworkOnly, GooglePlayGames.BasicApi.SavedGame.ConflictResolutionStrategy.UseLongestPlaytime, (GooglePlayGames.BasicApi.SavedGame.SavedGameRequestStatus status, GooglePlayGames.BasicApi.SavedGame.ISavedGameMetadata game) =>
			{
				// When the open fails, the callback gets TimeSpan.Zero and null data.
				if (OpenForReadRecord(status, game, requestInfo.Callback) == false)
					requestInfo.Callback(requestInfo.FileName, System.TimeSpan.Zero, null);
			});
		}
		private bool OpenForReadRecord(GooglePlayGames.BasicApi.SavedGame.SavedGameRequestStatus status, GooglePlayGames.BasicApi.SavedGame.ISavedGameMetadata game, System.Action<string, System.TimeSpan, byte[]> callback)
		{
			NextRequest(true);

			if (status == GooglePlayGames.BasicApi.SavedGame.SavedGameRequestStatus.Success)
			{
				((GooglePlayGames.PlayGamesPlatform)UnityEngine.Social.Active).SavedGame.ReadBinaryData(game, (GooglePlayGames.BasicApi.SavedGame.SavedGameRequestStatus readStatus, byte[] data) =>
				{
					// A failed read still passes the name and played time but with null data, so
					// callers must check the data itself, not the time.
					if (readStatus == GooglePlayGames.BasicApi.SavedGame.SavedGameRequestStatus.Success)
					{
						callback(game.Filename, game.TotalTimePlayed, data);
					}
					else
						callback(game.Filename, game.TotalTimePlayed, null);
				});
				return true;
			}
			return false;
		}

		protected override void DeleteRecord(DeleteRequestInfo requestInfo)
		{
			GooglePlayGames.PlayGamesPlatform.Instance.SavedGame.OpenWithAutomaticConflictResolution(requestInfo.FileName, GooglePlayGames.BasicApi.DataSource.ReadNetworkOnly, GooglePlayGames.BasicApi.SavedGame.ConflictResolutionStrategy.UseLongestPlaytime, (GooglePlayGames.BasicApi.SavedGame.SavedGameRequestStatus status, GooglePlayGames.BasicApi.SavedGame.ISavedGameMetadata game) =>
			{
				// True means the open succeeded and Delete was issued. The delete's own outcome is
				// never awaited.
				requestInfo.Callback(requestInfo.FileName, OpenForDeleteRecord(status, game));
			});
		}
		private bool OpenForDeleteRecord(GooglePlayGames.BasicApi.SavedGame.SavedGameRequestStatus status, GooglePlayGames.BasicApi.SavedGame.ISavedGameMetadata game)
		{
			NextRequest(true);

			if (status == GooglePlayGames.BasicApi.SavedGame.SavedGameRequestStatus.Success)
			{
				GooglePlayGames.PlayGamesPlatform.Instance.SavedGame.Delete(game);
				return true;
			}
			return false;
		}
	}
}
