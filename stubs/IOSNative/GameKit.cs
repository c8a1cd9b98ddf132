// Stand-in for iOS Native's GameKit saved games, Game Center, iCloud data, popups and logger (ISN_GameSaves, GK_*, GameCenterManager, iCloudData, IOSNativePopUpManager, ISN_Logger): saves are files in Application.persistentDataPath/GameKitSaves; answers come on the next frame.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using SA.Common.Models;
using SA.Common.Pattern;

public class GK_SavedGame
{
	public string Name { get; private set; }
	public byte[] Data { get; private set; }
	public event Action<GK_SaveDataLoaded> ActionDataLoaded;

	public GK_SavedGame(string name) { Name = name; }

	public void LoadData()
	{
		string path = ISN_GameSaves.PathOf(Name);
		bool found = File.Exists(path);
		if (found)
			Data = File.ReadAllBytes(path);
		GK_SaveDataLoaded res = new GK_SaveDataLoaded(this, found ? null : new Error(1, "Saved game not found: " + Name));
		StubServices.NextFrame.Post(() => { if (ActionDataLoaded != null) ActionDataLoaded(res); });
	}
}

public class GK_SaveResult : Result
{
	public GK_SavedGame SavedGame { get; private set; }
	public GK_SaveResult(GK_SavedGame save, Error error = null) : base(error) { SavedGame = save; }
}

public class GK_SaveDataLoaded : Result
{
	public GK_SavedGame SavedGame { get; private set; }
	public GK_SaveDataLoaded(GK_SavedGame save, Error error = null) : base(error) { SavedGame = save; }
}

public class GK_SaveRemoveResult : Result
{
	public string SaveName { get; private set; }
	public GK_SaveRemoveResult(string name, Error error = null) : base(error) { SaveName = name; }
}

public class GK_FetchResult : Result
{
	public List<GK_SavedGame> SavedGames { get; private set; }
	public GK_FetchResult(List<GK_SavedGame> saves, Error error = null) : base(error) { SavedGames = saves; }
}

public class GK_SavesResolveResult : Result
{
	public List<GK_SavedGame> SavedGames { get; private set; }
	public GK_SavesResolveResult(List<GK_SavedGame> saves, Error error = null) : base(error) { SavedGames = saves; }
}

// One local player's GameKit saves: a file per save name.
public class ISN_GameSaves : Singleton<ISN_GameSaves>
{
	public static event Action<GK_SaveResult> ActionGameSaved;
	public static event Action<GK_FetchResult> ActionSavesFetched;
	public static event Action<GK_SaveRemoveResult> ActionSaveRemoved;
	public static event Action<GK_SavesResolveResult> ActionSavesResolved;

	public static string Folder { get { return Path.Combine(Application.persistentDataPath, "GameKitSaves"); } }
	internal static string PathOf(string name) { return Path.Combine(Folder, name + ".sav"); }

	public void SaveGame(byte[] data, string name)
	{
		Directory.CreateDirectory(Folder);
		File.WriteAllBytes(PathOf(name), data ?? new byte[0]);
		GK_SaveResult res = new GK_SaveResult(new GK_SavedGame(name));
		StubServices.NextFrame.Post(() => { if (ActionGameSaved != null) ActionGameSaved(res); });
	}

	public void FetchSavedGames()
	{
		List<GK_SavedGame> list = new List<GK_SavedGame>();
		if (Directory.Exists(Folder))
			foreach (string f in Directory.GetFiles(Folder, "*.sav"))
				list.Add(new GK_SavedGame(Path.GetFileNameWithoutExtension(f)));
		list.Sort((a, b) => string.CompareOrdinal(a.Name, b.Name));
		GK_FetchResult res = new GK_FetchResult(list);
		StubServices.NextFrame.Post(() => { if (ActionSavesFetched != null) ActionSavesFetched(res); });
	}

	public void DeleteSavedGame(string name)
	{
		bool found = File.Exists(PathOf(name));
		if (found)
			File.Delete(PathOf(name));
		GK_SaveRemoveResult res = new GK_SaveRemoveResult(name, found ? null : new Error(1, "Saved game not found: " + name));
		StubServices.NextFrame.Post(() => { if (ActionSaveRemoved != null) ActionSaveRemoved(res); });
	}

	// A file per name cannot conflict, so this just writes the chosen data under each save's name.
	public void ResolveConflictingSavedGames(List<GK_SavedGame> conflicts, byte[] data)
	{
		List<GK_SavedGame> list = new List<GK_SavedGame>();
		Directory.CreateDirectory(Folder);
		foreach (GK_SavedGame s in conflicts)
		{
			if (list.Exists(x => x.Name == s.Name))
				continue;
			File.WriteAllBytes(PathOf(s.Name), data ?? new byte[0]);
			list.Add(new GK_SavedGame(s.Name));
		}
		GK_SavesResolveResult res = new GK_SavesResolveResult(list);
		StubServices.NextFrame.Post(() => { if (ActionSavesResolved != null) ActionSavesResolved(res); });
	}
}

public static class GameCenterManager
{
	/// <summary>
	/// Nothing in this stub raises OnAuthFinished, so its handlers never run, whereas iOS Native
	/// raises it when Game Center sign-in finishes.
	/// </summary>
	public static event Action<Result> OnAuthFinished;
}

public class iCloudData
{
	public string Key { get; private set; }
	public byte[] BytesValue { get; private set; }
	public bool IsEmpty { get { return BytesValue == null || BytesValue.Length == 0; } }
	public iCloudData(string key, byte[] value) { Key = key; BytesValue = value; }
}

public static class IOSNativePopUpManager
{
	/// <summary>
	/// This stub only writes to the Unity log, whereas iOS Native shows a native alert with the
	/// title and message.
	/// </summary>
	public static void showMessage(string title, string message) { Debug.Log("[popup] " + title + ": " + message); }
}

public static class ISN_Logger
{
	public static void Log(string message, LogType logType) { Debug.Log(message); }
}

// Marks a static method that native code calls back (AOT); nothing calls it here.
[AttributeUsage(AttributeTargets.Method)]
public class MonoPInvokeCallbackAttribute : Attribute
{
	public MonoPInvokeCallbackAttribute(Type type) { }
}
