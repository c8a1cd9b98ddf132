// Stand-in for Google Play Games (GooglePlayGames, .BasicApi): the platform signs in a local player; its saved games live in a local folder.
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;

namespace GooglePlayGames.BasicApi
{
	public enum DataSource { ReadCacheOrNetwork, ReadNetworkOnly }

	// Saved games are always on in the stand-in, so the configuration holds nothing.
	public struct PlayGamesClientConfiguration
	{
		public class Builder
		{
			public Builder EnableSavedGames() { return this; }
			public PlayGamesClientConfiguration Build() { return new PlayGamesClientConfiguration(); }
		}
	}
}

namespace GooglePlayGames
{
	public class PlayGamesPlatform : Local
	{
		// The local player: sign-in always succeeds, on the next frame.
		public class LocalPlayer : Local.User
		{
			public LocalPlayer() { userName = "LocalPlayer"; }

			public override void Authenticate(Action<bool, string> callback)
			{
				StubServices.NextFrame.Post(() => {
					authenticated = true;
					if (callback != null) callback(true, "");
				});
			}
		}

		static PlayGamesPlatform s_instance;
		public static bool DebugLogEnabled;

		ISavedGameClient m_savedGame;

		public static PlayGamesPlatform Instance
		{
			get { return s_instance ?? (s_instance = new PlayGamesPlatform()); }
		}

		PlayGamesPlatform() { m_user = new LocalPlayer(); }

		// The configuration changes nothing here: saved games are always on.
		public static void InitializeInstance(PlayGamesClientConfiguration config)
		{
			if (s_instance == null)
				s_instance = new PlayGamesPlatform();
		}

		public static PlayGamesPlatform Activate()
		{
			Social.Active = Instance;
			return Instance;
		}

		public ISavedGameClient SavedGame
		{
			get { return m_savedGame ?? (m_savedGame = new LocalSavedGameClient(this)); }
		}
	}
}
