// Stand-in for Google Play Games saved games (GooglePlayGames.BasicApi.SavedGame): each save is a file in Application.persistentDataPath/PlayGamesSaves; answers come on the next frame.
using System;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using GooglePlayGames.BasicApi;

namespace GooglePlayGames.BasicApi.SavedGame
{
	public enum ConflictResolutionStrategy { UseLongestPlaytime, UseOriginal, UseUnmerged }

	public enum SavedGameRequestStatus
	{
		Success = 1,
		TimeoutError = -1,
		InternalError = -2,
		AuthenticationError = -3,
		BadInputError = -4
	}

	public enum SelectUIStatus
	{
		SavedGameSelected = 1,
		UserClosedUI = 2,
		InternalError = -1,
		TimeoutError = -2,
		AuthenticationError = -3,
		BadInputError = -4
	}

	public interface ISavedGameMetadata
	{
		bool IsOpen { get; }
		string Filename { get; }
		string Description { get; }
	}

	public struct SavedGameMetadataUpdate
	{
		public class Builder
		{
			public SavedGameMetadataUpdate Build() { return new SavedGameMetadataUpdate(); }
		}
	}

	public interface ISavedGameClient
	{
		void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy,
			Action<SavedGameRequestStatus, ISavedGameMetadata> callback);
		void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData,
			Action<SavedGameRequestStatus, ISavedGameMetadata> callback);
		void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback);
		void ShowSelectSavedGameUI(string uiTitle, uint maxDisplayedSavedGames, bool showCreateSaveUI, bool showDeleteSaveUI,
			Action<SelectUIStatus, ISavedGameMetadata> callback);
	}

	public class LocalSavedGameMetadata : ISavedGameMetadata
	{
		public bool IsOpen { get; set; }
		public string Filename { get; set; }
		public string Description { get; set; }
	}

	// One local player's saves: a file per save name.
	public class LocalSavedGameClient : ISavedGameClient
	{
		static readonly Regex s_validName = new Regex("^[a-zA-Z0-9\\-._~]{1,100}$");
		readonly UnityEngine.SocialPlatforms.ISocialPlatform m_platform;

		public LocalSavedGameClient(UnityEngine.SocialPlatforms.ISocialPlatform platform) { m_platform = platform; }

		public static string Folder { get { return Path.Combine(Application.persistentDataPath, "PlayGamesSaves"); } }

		static string DataPath(string filename) { return Path.Combine(Folder, filename + ".sav"); }

		static LocalSavedGameMetadata Meta(string filename, bool open)
		{
			return new LocalSavedGameMetadata { Filename = filename, IsOpen = open, Description = "" };
		}

		/// <summary>
		/// source and resolutionStrategy are ignored in this stub, since one file per name never
		/// conflicts, whereas the Play Games client reads by DataSource and resolves conflicts by
		/// the given strategy.
		/// </summary>
		public void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy,
			Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
		{
			SavedGameRequestStatus status = SavedGameRequestStatus.Success;
			if (!m_platform.localUser.authenticated)
				status = SavedGameRequestStatus.AuthenticationError;
			else if (filename == null || !s_validName.IsMatch(filename))
				status = SavedGameRequestStatus.BadInputError;
			ISavedGameMetadata meta = status == SavedGameRequestStatus.Success ? Meta(filename, true) : null;
			StubServices.NextFrame.Post(() => callback(status, meta));
		}

		/// <summary>
		/// updateForMetadata is ignored in this stub, so no description, played time or cover image
		/// is stored, whereas the Play Games client applies them to the saved game's metadata.
		/// </summary>
		public void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData,
			Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
		{
			SavedGameRequestStatus status = Check(metadata);
			ISavedGameMetadata result = null;
			if (status == SavedGameRequestStatus.Success)
			{
				Directory.CreateDirectory(Folder);
				File.WriteAllBytes(DataPath(metadata.Filename), updatedBinaryData ?? new byte[0]);
				((LocalSavedGameMetadata)metadata).IsOpen = false;
				result = Meta(metadata.Filename, false);
			}
			StubServices.NextFrame.Post(() => callback(status, result));
		}

		public void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback)
		{
			SavedGameRequestStatus status = Check(metadata);
			byte[] data = null;
			if (status == SavedGameRequestStatus.Success)
			{
				// A save that was never written reads as empty, as a freshly opened snapshot does.
				string path = DataPath(metadata.Filename);
				data = File.Exists(path) ? File.ReadAllBytes(path) : new byte[0];
			}
			StubServices.NextFrame.Post(() => completedCallback(status, data));
		}

		// No picker is drawn: the player picks the most recently written save, or creates a new one.
		public void ShowSelectSavedGameUI(string uiTitle, uint maxDisplayedSavedGames, bool showCreateSaveUI, bool showDeleteSaveUI,
			Action<SelectUIStatus, ISavedGameMetadata> callback)
		{
			if (!m_platform.localUser.authenticated)
			{
				StubServices.NextFrame.Post(() => callback(SelectUIStatus.AuthenticationError, null));
				return;
			}
			string latest = null;
			if (Directory.Exists(Folder))
			{
				DateTime when = DateTime.MinValue;
				foreach (string f in Directory.GetFiles(Folder, "*.sav"))
				{
					DateTime t = File.GetLastWriteTimeUtc(f);
					if (latest == null || t > when) { latest = f; when = t; }
				}
			}
			ISavedGameMetadata meta = Meta(latest != null ? Path.GetFileNameWithoutExtension(latest) : "", false);
			StubServices.NextFrame.Post(() => callback(SelectUIStatus.SavedGameSelected, meta));
		}

		SavedGameRequestStatus Check(ISavedGameMetadata metadata)
		{
			if (!m_platform.localUser.authenticated)
				return SavedGameRequestStatus.AuthenticationError;
			if (!(metadata is LocalSavedGameMetadata) || !metadata.IsOpen)
				return SavedGameRequestStatus.BadInputError;
			return SavedGameRequestStatus.Success;
		}
	}
}
