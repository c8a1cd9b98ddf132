// Stand-in for Unity Ads (UnityEngine.Advertisements): no ad is ever ready unless a test switches ads on; a shown ad finishes on the next frame.
using System;

namespace UnityEngine.Advertisements
{
	public enum ShowResult { Failed, Skipped, Finished }

	public class ShowOptions
	{
		public Action<ShowResult> resultCallback { get; set; }
	}

	public static class Advertisement
	{
		// TEST ONLY: when true, every placement has an ad ready and showing it finishes. Internal, so the game
		// cannot set it, and the start's click skips the stand-ins' non-public members: only a test reaches it.
		internal static bool testAdsAvailable;

		public static bool isInitialized { get; private set; }
		static bool isShowing;

		public static void Initialize(string gameId, bool testMode = false) { isInitialized = true; }

		public static bool IsReady(string placementId = null) { return isInitialized && testAdsAvailable && !isShowing; }

		public static void Show(string placementId = null, ShowOptions showOptions = null)
		{
			bool ready = IsReady(placementId);
			if (ready)
				isShowing = true;
			StubServices.NextFrame.Post(() => {
				isShowing = false;
				if (showOptions != null && showOptions.resultCallback != null)
					showOptions.resultCallback(ready ? ShowResult.Finished : ShowResult.Failed);
			});
		}
	}
}
