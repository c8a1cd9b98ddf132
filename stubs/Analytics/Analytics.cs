// Stand-in for Unity Analytics (UnityEngine.Analytics): CustomEvent records each event in memory and sends nothing.
using System.Collections.Generic;

namespace UnityEngine.Analytics
{
	public enum AnalyticsResult { Ok, NotInitialized, AnalyticsDisabled, TooManyItems, SizeLimitReached, TooManyRequests, InvalidData, UnsupportedPlatform }

	public static class Analytics
	{
		// Every event sent so far, oldest first: its name and a copy of its parameters.
		public static readonly List<KeyValuePair<string, Dictionary<string, object>>> events = new List<KeyValuePair<string, Dictionary<string, object>>>();

		public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
		{
			Dictionary<string, object> copy = eventData != null ? new Dictionary<string, object>(eventData) : new Dictionary<string, object>();
			lock (events)
				events.Add(new KeyValuePair<string, Dictionary<string, object>>(customEventName, copy));
			return AnalyticsResult.Ok;
		}
	}
}
