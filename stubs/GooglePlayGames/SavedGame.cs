// Stand-in for Google Play Games saved games (GooglePlayGames.BasicApi.SavedGame): each saved game is Application.persistentDataPath/savedgames/<filename>.json;
// calls answer AuthenticationError while the player is not signed in. Callbacks run at once.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

namespace GooglePlayGames.BasicApi.SavedGame
{
	public enum SavedGameRequestStatus
	{
		Success = 1,
		TimeoutError = -1,
		InternalError = -2,
		AuthenticationError = -3,
		BadInputError = -4
	}

	public enum ConflictResolutionStrategy
	{
		UseLongestPlaytime,
		UseOriginal,
		UseUnmerged,
		UseManual,
		UseLastKnownGood,
		UseMostRecentlySaved
	}

	public interface ISavedGameMetadata
	{
		string Filename { get; }
		string Description { get; }
		TimeSpan TotalTimePlayed { get; }
	}

	public interface ISavedGameClient
	{
		void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy, Action<SavedGameRequestStatus, ISavedGameMetadata> callback);
		void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback);
		void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData, Action<SavedGameRequestStatus, ISavedGameMetadata> callback);
		void Delete(ISavedGameMetadata metadata);
		void FetchAllSavedGames(DataSource source, Action<SavedGameRequestStatus, List<ISavedGameMetadata>> callback);
	}

	public struct SavedGameMetadataUpdate
	{
		public string UpdatedDescription { get; private set; }
		public TimeSpan? UpdatedPlayedTime { get; private set; }

		public class Builder
		{
			private string _description;
			private TimeSpan? _playedTime;

			public Builder WithUpdatedDescription(string description)
			{
				_description = description;
				return this;
			}

			public Builder WithUpdatedPlayedTime(TimeSpan newPlayedTime)
			{
				_playedTime = newPlayedTime;
				return this;
			}

			public SavedGameMetadataUpdate Build()
			{
				return new SavedGameMetadataUpdate { UpdatedDescription = _description, UpdatedPlayedTime = _playedTime };
			}
		}
	}

	internal class SavedGameFile : ISavedGameMetadata
	{
		[JsonIgnore]
		public string Filename { get; set; }
		public string Description { get; set; }
		public TimeSpan TotalTimePlayed { get; set; }
		public byte[] Data { get; set; } = new byte[0];
	}

	internal class SavedGameClient : ISavedGameClient
	{
		private readonly PlayGamesPlatform _platform;

		private static string Folder => Path.Combine(Application.persistentDataPath, "savedgames");

		public SavedGameClient(PlayGamesPlatform platform)
		{
			_platform = platform;
		}

		/// <summary>
		/// The source and resolutionStrategy arguments are ignored: each name has one local copy,
		/// so no conflict arises, and a name with no file yet opens as an empty saved game with no
		/// data.
		/// </summary>
		public void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy, Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
		{
			callback(Status(), Status() == SavedGameRequestStatus.Success ? Load(filename) : null);
		}

		/// <summary>
		/// The plugin needs the metadata of a saved game opened beforehand. This stub instead
		/// rereads the file by name whether or not it was opened, so it returns whatever was last
		/// committed.
		/// </summary>
		public void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback)
		{
			completedCallback(Status(), Status() == SavedGameRequestStatus.Success ? Load(metadata.Filename).Data : null);
		}

		public void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData, Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
		{
			if (Status() != SavedGameRequestStatus.Success)
			{
				callback(Status(), null);
				return;
			}
			var file = new SavedGameFile
			{
				Filename = metadata.Filename,
				Description = updateForMetadata.UpdatedDescription ?? metadata.Description,
				TotalTimePlayed = updateForMetadata.UpdatedPlayedTime ?? metadata.TotalTimePlayed,
				Data = updatedBinaryData
			};
			Directory.CreateDirectory(Folder);
			File.WriteAllText(PathOf(file.Filename), JsonConvert.SerializeObject(file));
			callback(SavedGameRequestStatus.Success, file);
		}

		public void Delete(ISavedGameMetadata metadata)
		{
			File.Delete(PathOf(metadata.Filename));
		}

		public void FetchAllSavedGames(DataSource source, Action<SavedGameRequestStatus, List<ISavedGameMetadata>> callback)
		{
			if (Status() != SavedGameRequestStatus.Success)
			{
				callback(Status(), new List<ISavedGameMetadata>());
				return;
			}
			var files = Directory.Exists(Folder) ? Directory.GetFiles(Folder, "*.json") : new string[0];
			callback(SavedGameRequestStatus.Success, files.Select(f => (ISavedGameMetadata) Load(Path.GetFileNameWithoutExtension(f))).ToList());
		}

		private SavedGameRequestStatus Status()
		{
			return _platform.localUser.authenticated ? SavedGameRequestStatus.Success : SavedGameRequestStatus.AuthenticationError;
		}

		private static string PathOf(string filename)
		{
			return Path.Combine(Folder, filename + ".json");
		}

		private static SavedGameFile Load(string filename)
		{
			var file = File.Exists(PathOf(filename)) ? JsonConvert.DeserializeObject<SavedGameFile>(File.ReadAllText(PathOf(filename))) : new SavedGameFile();
			file.Filename = filename;
			return file;
		}
	}
}
