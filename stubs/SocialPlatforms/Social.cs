// Stand-in for Unity's Social API (UnityEngine.Social, UnityEngine.SocialPlatforms, .GameCenter): the active platform and its local user; reports answer at once.
using System;

namespace UnityEngine.SocialPlatforms
{
	public interface ILocalUser
	{
		string userName { get; }
		bool authenticated { get; }
		void Authenticate(Action<bool, string> callback);
	}

	public interface ISocialPlatform
	{
		ILocalUser localUser { get; }
		void ReportScore(long score, string board, Action<bool> callback);
		void ReportProgress(string achievementID, double progress, Action<bool> callback);
		void ShowAchievementsUI();
		void ShowLeaderboardUI();
	}

	// The platform active before a service is activated: there is no service, so sign-in fails.
	public class Local : ISocialPlatform
	{
		public class User : ILocalUser
		{
			public string userName { get; set; } = "";
			public bool authenticated { get; set; }

			/// <summary>
			/// Sign-in always fails in this stub, a frame later, and leaves authenticated false;
			/// Unity's Local platform instead signs the local user in and reports success.
			/// </summary>
			public virtual void Authenticate(Action<bool, string> callback)
			{
				StubServices.NextFrame.Post(() => { if (callback != null) callback(false, "No social platform is active"); });
			}
		}

		protected ILocalUser m_user;
		public virtual ILocalUser localUser { get { return m_user ?? (m_user = new User()); } }

		public void ReportScore(long score, string board, Action<bool> callback)
		{
			if (callback != null) callback(localUser.authenticated);
		}

		public void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			if (callback != null) callback(localUser.authenticated);
		}

		public void ShowAchievementsUI() { Debug.Log("Social: achievements UI (not shown)"); }
		public void ShowLeaderboardUI() { Debug.Log("Social: leaderboard UI (not shown)"); }
	}
}

namespace UnityEngine.SocialPlatforms.GameCenter
{
	// Named by the game's using line only.
	public class GameCenterPlatform : Local { }
}

namespace UnityEngine
{
	using UnityEngine.SocialPlatforms;

	public static class Social
	{
		static ISocialPlatform s_active;
		public static ISocialPlatform Active
		{
			get { return s_active ?? (s_active = new Local()); }
			set { s_active = value; }
		}

		public static ILocalUser localUser { get { return Active.localUser; } }
		public static void ReportScore(long score, string board, Action<bool> callback) { Active.ReportScore(score, board, callback); }
		public static void ReportProgress(string achievementID, double progress, Action<bool> callback) { Active.ReportProgress(achievementID, progress, callback); }
		public static void ShowAchievementsUI() { Active.ShowAchievementsUI(); }
		public static void ShowLeaderboardUI() { Active.ShowLeaderboardUI(); }
	}
}
