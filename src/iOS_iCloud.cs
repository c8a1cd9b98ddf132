#define iOS

using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text;

public class iOS_iCloud : UnityEngine.MonoBehaviour 
{
	private UnityEngine.Events.UnityAction<byte[]> m_callback = null;
	private bool bInit = false;
	private bool m_isReceiving = false;

	public bool m_isWorking = false;

	private Dictionary<string, List<GK_SavedGame>> GameSaves = new Dictionary<string, List<GK_SavedGame>>();
	private Dictionary<string, List<GK_SavedGame>> SavesConflicts = new Dictionary<string, List<GK_SavedGame>>();

	//------------------------------------------------------------------------
	public static iOS_iCloud instance() { return s_instance; }
	
	static private iOS_iCloud s_instance = null;
	void Awake()
	{
		#if UNITY_EDITOR
		#elif UNITY_ANDROID
		#elif UNITY_IOS
		s_instance = this;
		#endif
	}

	void Start()
	{
		#if UNITY_EDITOR
		#elif UNITY_ANDROID
		#elif UNITY_IOS
		iCloudManager.OnCloudInitAction += OnCloundInitAction;
		iCloudManager.OnCloudDataReceivedAction += OnCloudDataReceivedAction;
		iCloudManager.OnStoreDidChangeExternally += HandleOnStoreDidChangeExternally;
		Debug.Log("iOS_iCloud Awake");
		#endif
	}

	private void HandleOnStoreDidChangeExternally(List<iCloudData> changedData)
	{
		foreach(var d in changedData)
		{
			Debug.Log("Cloud data with key:  " + d.Key + " was chnaged");
		}
	}

	public bool isInit() { return bInit; }
	
	public void save_data( string _key, byte[] _data )
	{
		#if UNITY_EDITOR
		#elif UNITY_ANDROID
		#elif UNITY_IOS
		Debug.Log("iCloud save_data :" + _key);
    	iCloudManager.Instance.SetData(_key, _data);
		
		#endif
	}

	public bool isReceiving 
	{
		get { return m_isReceiving; }
	}

	public void load_data( string _key, Action<iCloudData> _callback) 
	{
		#if UNITY_EDITOR
		#elif UNITY_ANDROID
		#elif UNITY_IOS
		Debug.Log("iCloud load_data :" + _key);
		m_isReceiving = true;
		iCloudManager.Instance.RequestDataForKey(_key, _callback);
		#endif
	}
	//------------------------------------------------------------------------
	// Unity Event
	void OnCloundInitAction(SA.Common.Models.Result result)
	{
		if(result.IsSucceeded == true)
		{
			Debug.Log("iCloud Initialization Success!");
		}
		else
		{
			Debug.Log("iCloud Initialization Failed!");
		}

		bInit = result.IsSucceeded;
	}

	void OnCloudDataReceivedAction(iCloudData data)
	{
		if(data.IsEmpty)
		{
			Debug.Log("iCloud data is empty - " + data.Key);
		}
		else
		{
			Debug.Log("iCloud " + data.Key + " : " + data.BytesValue.Length);
		}

		m_isReceiving = false;
	}

	void OnDestroy()
	{
		#if UNITY_EDITOR
		#elif UNITY_ANDROID
		#elif UNITY_IOS
		iCloudManager.OnCloudInitAction -= OnCloundInitAction;
		iCloudManager.OnCloudDataReceivedAction -= OnCloudDataReceivedAction;
		iCloudManager.OnStoreDidChangeExternally -= HandleOnStoreDidChangeExternally;
		#endif
	}

	//------------------------------------------------------------------------
	public void Save(string name, byte[] data)
	{
		Debug.Log("Start to save game!");
		m_isWorking = true;
		ISN_GameSaves.ActionGameSaved += HandleActionGameSaved;
		ISN_GameSaves.Instance.SaveGame(data, name);
	}

	public void Fetch()
	{
		Debug.Log("Start to fetch games!");
		m_isWorking = true;
		ISN_GameSaves.ActionSavesFetched += HandleActionSavesFetched;
		ISN_GameSaves.Instance.FetchSavedGames();
	}

	public void Delete(string name)
	{
		Debug.Log("Start to delete game by name!");
		ISN_GameSaves.ActionSaveRemoved += HandleActionSaveRemoved;
		ISN_GameSaves.Instance.DeleteSavedGame(name);
	}

	public void Load(string _name, UnityEngine.Events.UnityAction<byte[]> _callback)
	{
		Debug.Log("Start to load game!");
		m_isWorking = true;
		m_callback = _callback;
		
		GK_SavedGame save = GetLoadedSave(_name);
		if (save == null)
		{
			Debug.Log("You don't have any saved game!");
			m_isWorking = false;
			return;
		}
		
		save.ActionDataLoaded += HandleActionDataLoaded;
		save.LoadData();
	}
	
	private void ResolveConflicts()
	{
		Debug.Log("Trying to fix conflicts");
		List<GK_SavedGame> saves = GetConflict();
		if (saves == null)
		{
			Debug.Log("You don't have any conflicts!");
			return;
		}

		ISN_GameSaves.ActionSavesResolved += HandleActionSavesResolved;

		byte[] data = Encoding.UTF8.GetBytes("Some data after resolving");
		ISN_GameSaves.Instance.ResolveConflictingSavedGames(saves, data);
	}

	//--------------------------------------------------------------------- 
	private GK_SavedGame GetLoadedSave(string saveGameName)
	{
		return GameSaves.ContainsKey(saveGameName) ? GameSaves[saveGameName][0] : null;
	}
	
	private List<GK_SavedGame> GetConflict()
	{
		List<GK_SavedGame> saves = null;
		foreach(List<GK_SavedGame> s in SavesConflicts.Values)
		{
			saves = s;
			return saves;
		}

		return saves;
	}
	
	private int GetConflictsCount()
	{
		Debug.Log("The total number of duplicates =" + SavesConflicts.Count.ToString());
		return SavesConflicts.Count;
	}
	
	private void CheckSavesOnDuplicates()
	{
		Dictionary<string, List<GK_SavedGame>> temp = new Dictionary<string, List<GK_SavedGame>>(GameSaves);

		foreach (KeyValuePair<string, List<GK_SavedGame>> item in temp)
		{
			if (item.Value.Count > 1)
			{
				if(!SavesConflicts.ContainsKey(item.Key))
				{
					SavesConflicts.Add(item.Key, item.Value);
				}
				GameSaves.Remove(item.Key);
			}
		}

		Debug.Log("------------------------------------------");
		Debug.Log("Duplicates " + SavesConflicts.Count);
		Debug.Log("Unique saves " + GameSaves.Count);
		Debug.Log("------------------------------------------");
	}
	
	private void HandleOnAuthFinished(SA.Common.Models.Result result) 
	{
		GameCenterManager.OnAuthFinished -= HandleOnAuthFinished;

		if (result.IsSucceeded) 
		{
			Debug.Log("Player Authed");
		} 
		else
		{
			IOSNativePopUpManager.showMessage("Game Center ", "Player authentication failed");
		}
	}

	private void HandleActionGameSaved(GK_SaveResult res)
	{
		ISN_GameSaves.ActionGameSaved -= HandleActionGameSaved;

		if (res.IsSucceeded) 
		{
			Debug.Log("Saved game with name " + res.SavedGame.Name);
			Debug.Log("------------------------------------------");
		} 
		else
		{
			Debug.Log("Failed: " + res.Error.Message);
		}
		
		m_isWorking = false;
	}
	
	private void HandleActionSaveRemoved(GK_SaveRemoveResult res)
	{
		ISN_GameSaves.ActionSaveRemoved -= HandleActionSaveRemoved;
		
		if (res.IsSucceeded) 
		{
			Debug.Log("Deleted game with name " + res.SaveName);
			Debug.Log("------------------------------------------");
		} 
		else
		{
			Debug.Log("Failed: " + res.Error.Message);
		}
	}
	
	private void HandleActionDataLoaded(GK_SaveDataLoaded res)
	{
		res.SavedGame.ActionDataLoaded -= HandleActionDataLoaded;
		
		if (res.IsSucceeded) 
		{
			Debug.Log("Data loaded. data Length: " + res.SavedGame.Data.Length); 
		} 
		else
		{
			Debug.Log("Failed: " + res.Error.Message);
		}

		if (m_callback != null)
		{
			m_callback.Invoke(res.SavedGame.Data);
			m_callback = null;
		}
		
		m_isWorking = false;

	}
	
	private void HandleActionSavesFetched(GK_FetchResult res)
	{
		ISN_GameSaves.ActionSavesFetched -= HandleActionSavesFetched;
		
		if (res.IsSucceeded) 
		{
			Debug.Log("Received " + res.SavedGames.Count + " game saves");
			foreach(GK_SavedGame s in res.SavedGames)
			{
				Debug.Log("The name of the save game " + s.Name);
			}
			Debug.Log("------------------------------------------");
			
			GameSaves .Clear();
			foreach(GK_SavedGame save in res.SavedGames)
			{
				if (!GameSaves.ContainsKey(save.Name))
				{
					GameSaves.Add(save.Name, new List<GK_SavedGame>());
				}
				GameSaves[save.Name].Add(save);
			}
			
			Debug.Log("Check the saves on duplicates");
			CheckSavesOnDuplicates();
		} 
		else
		{
			Debug.Log("Failed: " + res.Error.Message + " with code " + res.Error.Code);
		}
		
		m_isWorking = false;
	}

	private void HandleActionSavesResolved(GK_SavesResolveResult res)
	{
		ISN_GameSaves.ActionSavesResolved -= HandleActionSavesResolved;
		
		if (res.IsSucceeded)
		{
			Debug.Log("The conflict is resolved");
			foreach(GK_SavedGame save in res.SavedGames)
			{
				SavesConflicts.Remove(save.Name);
				
				if (!GameSaves.ContainsKey(save.Name))
				{
					GameSaves.Add(save.Name, new List<GK_SavedGame>());
					GameSaves[save.Name].Add(save);
				}
			}
			
			Debug.Log("------------------------------------------");
			Debug.Log("Duplicates " + SavesConflicts.Count);
			Debug.Log("Unique saves " + GameSaves.Count);
			Debug.Log("------------------------------------------");
			
			foreach(GK_SavedGame s in res.SavedGames)
			{
				Debug.Log("The name of the save game " + s.Name);
			}
		}
		else
		{
			Debug.Log("Failed: " + res.Error.Message);
		}
	}
}
