// Part of the platform-service stand-ins (Play Games, Social, Unity IAP, StoreKit, GameKit, Ads): runs their answers on the next frame, as the real services answer later on the main thread.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace StubServices
{
	public static class NextFrame
	{
		static List<Action> s_queue = new List<Action>();

		public static void Post(Action action)
		{
			s_queue.Add(action);
			Player.onUpdate -= Run;
			Player.onUpdate += Run;
		}

		static void Run()
		{
			if (s_queue.Count == 0)
			{
				Player.onUpdate -= Run;
				return;
			}
			List<Action> now = s_queue;
			s_queue = new List<Action>();
			foreach (Action a in now)
			{
				try { a(); }
				catch (Exception e) { Debug.LogError(e.ToString()); }
			}
		}
	}
}
