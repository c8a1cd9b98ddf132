/*
 * Queues Google Play Games cloud saves and loads and runs them one at a time. Save and Load add
 * requests to separate lists. When idle, they start the item at index 0. Each asynchronous
 * callback removes index 0 and starts the next item until the list is empty. m_working marks an
 * operation in flight and m_work records which queue owns it, so saves are refused while loads run
 * and loads while saves run. After the last load, local data is saved and language-dependent UI is
 * refreshed.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.SocialPlatforms.GameCenter;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using UnityEngine.Events;

/// <summary>
/// Pairs a saved-game name with the bytes to commit under it.
/// </summary>
public struct _CloudSaveData
{
	public string saveName;
	public byte[] saveData;

	public _CloudSaveData(string _name, byte[] _data)
	{
		saveName	= _name;
		saveData	= _data;
	}
}

public class GpgsCloud
{
	public enum EWork
	{
		eNone,
		eSave,
		eLoad
	}

	/// <summary>
	/// Created lazily by instance(), but the public constructor still allows other instances, each
	/// with its own queues.
	/// </summary>
	private static GpgsCloud s_instance = null;

	private bool m_working = false;
	/// <summary>
	/// Becomes eSave or eLoad when a batch starts and returns to eNone only when that queue
	/// empties.
	/// </summary>
	EWork m_work = EWork.eNone;

	List<_CloudSaveData> m_listSaveData = new List<_CloudSaveData>();
	List<_CloudLoadData> m_listLoadData = new List<_CloudLoadData>();
	
	public GpgsCloud(){
	}
	
	public static GpgsCloud instance(){
		if (s_instance == null){
			s_instance	= new GpgsCloud();
		}
		return s_instance;
	}
	
	public bool Authenticated { // 인증이 되어 있나 체크 
		get { return Social.Active.localUser.authenticated; }
	}
	
	public bool Working {
		get { return m_working; }
	}

	// Save Data
	public bool Save(ref _CloudSaveData _data)
	{
	
		if(m_work == EWork.eLoad){
			return false;
		}

		// Local user is authenticated
		if (Authenticated){
			// Starts at 1 because index 0 may already be in flight, so a same-name request is
			// appended instead of altering it. A match at index 1 or beyond replaces that pending
			// entry and queues nothing new.
			for(int i = 1; i < m_listSaveData.Count; i++){

				if(m_listSaveData[i].saveName == _data.saveName){
					// Overwrite 
					m_listSaveData[i] = _data;
					return true;
				}
			}
			m_listSaveData.Add(_data);
			// A running chain picks up the new entry from its callback, so only an idle instance
			// starts one here.
			if(m_working)
				return true;
			SaveToCloud();
			return true;
		}
		// Local user is not authenticated
		else{
			Debug.Log("Not authenticated!");
			return false;
		}

	}
	
	/// <summary>
	/// Always works on m_listSaveData[0], so the list must not be empty when this is called.
	/// </summary>
	void SaveToCloud()
	{
		Debug.Log("Saving progress to the cloud... filename: " + m_listSaveData[0].saveName);
		
		m_working = true;
		m_work = EWork.eSave;
		((PlayGamesPlatform)Social.Active).SavedGame.OpenWithAutomaticConflictResolution(m_listSaveData[0].saveName, 
																						 DataSource.ReadCacheOrNetwork, 
																						 ConflictResolutionStrategy.UseLongestPlaytime, 
																						 OnSaveGameData);
	}
	
	void OnSaveGameData(SavedGameRequestStatus status, ISavedGameMetadata game)
	{
		if (status == SavedGameRequestStatus.Success){
		
			// An empty builder commits the bytes without changing any metadata.
			SavedGameMetadataUpdate.Builder builder = new SavedGameMetadataUpdate.Builder();
			SavedGameMetadataUpdate updatedMetadata = builder.Build();
			((PlayGamesPlatform)Social.Active).SavedGame.CommitUpdate(game,
																	  updatedMetadata, 
																	  m_listSaveData[0].saveData, 
																	  OnSavedGameData);
		}
		else{
			Debug.LogWarning("Error opening game: " + status);
			
			// A failed open drops that entry and moves on, so one bad name does not stall the rest
			// of the queue.
			m_listSaveData.RemoveAt(0);
			if(m_listSaveData.Count > 0){
				SaveToCloud();
			}
			else{
				m_working = false;
				m_work = EWork.eNone;
			}
		}
	}
	
	void OnSavedGameData(SavedGameRequestStatus status, ISavedGameMetadata game)
	{
		if (status == SavedGameRequestStatus.Success){
			Debug.Log("Game " + game.Description + " written");
		}
		else{
			Debug.LogWarning("Error saving game: " + status);
		}
		
		// Runs whether or not the commit succeeded; a failed write is logged, not retried.
		m_listSaveData.RemoveAt(0);
		
		if(m_listSaveData.Count > 0){
			SaveToCloud();
		}
		else{
			m_working = false;
			m_work = EWork.eNone;
		}
		
	}
	
	// Load Data 
	public bool Load(string _savedName, UnityAction<byte[]> unityAction)
	{
		
		// Loads are refused while a save chain is running, mirroring Save.
		if(m_work == EWork.eSave){
			return false;
		}
		
		if (Authenticated){
			_CloudLoadData loadData;
			loadData.savedName = _savedName;
			loadData.callback = unityAction;
			m_listLoadData.Add(loadData);
			
			if(m_working)
				return true;
				
			LoadFromCloud();
			return true;
		}
		// Local user is not authenticated
		else{
			Debug.Log("Not authenticated!");
			return false;
		}
	}
	
	void LoadFromCloud()
	{
		Debug.Log("Loading game progress from the cloud.");
		m_working = true;
		m_work = EWork.eLoad;
		
		((PlayGamesPlatform)Social.Active).SavedGame.OpenWithAutomaticConflictResolution(m_listLoadData[0].savedName, 
																						 DataSource.ReadCacheOrNetwork, 
																						 ConflictResolutionStrategy.UseLongestPlaytime, 
																						 OnLoadGameData);
	}
	
	void OnLoadGameData(SavedGameRequestStatus status, ISavedGameMetadata game)
	{
		if (status == SavedGameRequestStatus.Success){
			((PlayGamesPlatform)Social.Active).SavedGame.ReadBinaryData(game, SavedGameLoaded);
		}
		else{
			Debug.LogWarning("Error opening game: " + status);
			
			m_listLoadData.RemoveAt(0);
			if(m_listLoadData.Count > 0){
				LoadFromCloud();
			}
			else{
				m_work = EWork.eNone;
				m_working = false;
			}
		}
	}
	
	void SavedGameLoaded(SavedGameRequestStatus status, byte[] data)
	{
		if (status == SavedGameRequestStatus.Success){
			Debug.Log("SaveGameLoaded, success=" + status);
			
			// The caller's callback runs only on a successful read; on failure the request is
			// dropped without notifying it.
			m_listLoadData[0].callback.Invoke(data);
		}
		else{
			Debug.LogWarning("Error reading game: " + status);
		}
		
		m_listLoadData.RemoveAt(0);
		if(m_listLoadData.Count > 0){
			LoadFromCloud();
		}
		else{
			// Once the load queue is empty, local data is saved, the selected language is applied,
			// and every TranslateText object and the lobby are refreshed; m_working is cleared
			// only after the text refresh.
			m_work = EWork.eNone;
			DataManager.instance().save();
			LocalTextLoader.instance().set_language((SystemLanguage)Globals.instance().selectedLanguage);
			TranslateText[] arrTranslateText = GameObject.FindObjectsOfType<TranslateText>();
			for (int i = 0; i < arrTranslateText.Length; i++)
			{
				arrTranslateText[i].update_ui();
			}
			m_working = false;
			SceneLobby.instance().update_ui(true);
		}
	}
	
	public void showUI()
	{
		ILocalUser	localUser = Social.localUser;
		// Opens the selector with a no-op callback, so whichever slot is chosen goes unused.
		ShowSaveSystemUI(localUser, (SelectUIStatus status, ISavedGameMetadata game) => {});
	}
	
	private static System.Action<SelectUIStatus, ISavedGameMetadata> atk;
	void ShowSaveSystemUI(ILocalUser user, System.Action<SelectUIStatus, ISavedGameMetadata> callback)
	{
		// At most three saves are listed, and the user may create or delete slots from this UI.
		uint maxDisplayedSavedGames = 3;
		bool showCreateSaveUI = true;
		bool showDeleteSaveUI = true;

		
		ISavedGameClient savedGame = PlayGamesPlatform.Instance.SavedGame;
		if (savedGame != null)
		{
			savedGame.ShowSelectSavedGameUI(user.userName + "'s saves", maxDisplayedSavedGames, showCreateSaveUI, showDeleteSaveUI, (SelectUIStatus status, ISavedGameMetadata saveGame) =>
			{
				// Every outcome, selected or not, is passed to the callback.
				if (status != SelectUIStatus.SavedGameSelected)
				{
					Debug.LogWarning("Saved game UI closed without selection: " + status);
				}
				if (callback != null)
				{
					callback(status, saveGame);
				}
			});
		}
		else
		{
			Debug.LogError("Save Game client is null...");
		}
	}
}
