/*
 * Three xUnit facts check game code from outside: a scripted lobby run whose log reports the
 * ticker's message counts, the object pool's pop order and two-step trim, and the Dewdney sequence
 * for fixed seeds.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class WidgetTests
{
	[Fact]
	public void TickerStacksLobbyMessagesThenHandsThemBackAndRestartsAtTheTop()
	{
		// The lobby's free chest with no reward video: after 2 s each tap puts "ads_failed" on the ticker.
		string log = Start.Run(Start.NewDataDir(), "wait 8",
			"click SceneLobby.on_btn_free_chest", "click SceneLobby.on_btn_free_chest", "wait 2.5",
			"click TickerMessage.m_last", "click TickerMessage.m_root childCount", "wait 4",
			"click TickerMessage.m_root childCount", "click SceneLobby.on_btn_free_chest", "wait 2.5",
			"click TickerMessage.m_last");
		// Two taps 2.5 s apart from the ad failure leave two stacked messages.
		Assert.Contains("[start] TickerMessage.m_last -> 2\n[start] TickerMessage.m_root -> 2\n", log.Replace("\r", ""));
		// Four seconds later every message has been handed back.
		Assert.Contains("[start] TickerMessage.m_root -> 0\n", log.Replace("\r", ""));
		Assert.EndsWith("[start] TickerMessage.m_last -> 1", log.Replace("\r", "").TrimEnd());
	}

	[Fact]
	public void ObjectPoolHandsBackWhatWasPushedAndTrimsOnlyOnASecondCallAboveMax()
	{
		var made = new List<Material>();
		var pool = new BaseObjectPool<Material>(2, () => { var m = new Material(); made.Add(m); return m; }, 3);
		Material a = pool.pop(), b = pool.pop(), c = pool.pop();
		// The pool builds two items up front, pops the later one first, then builds a third when
		// empty.
		Assert.Equal(new[] { made[1], made[0], made[2] }, new[] { a, b, c });
		pool.push(a);
		Assert.Same(a, pool.pop());

		foreach (Material m in new[] { a, b, c, new Material() }) pool.push(m);
		pool.delete_last();
		// Four items is above the maximum of 3, yet one call alone leaves them.
		Assert.Equal(4, pool.To_Array().Length);
		pool.delete_last();
		Assert.Equal(3, pool.To_Array().Length);
		// A pop between two calls disarms the trim.
		pool.delete_last();
		pool.push(a);
		pool.push(b);
		pool.delete_last();
		pool.pop();
		pool.delete_last();
		Assert.Equal(4, pool.To_Array().Length);
	}

	[Fact]
	public void DewdneySequenceFollowsItsSeedWithAnOddStepAndNoOverflow()
	{
		var r = new RandomDewdney();
		r.init(5, 3, 7, 100);
		var even = new RandomDewdney();
		even.init(5, 3, 6, 100);
		Assert.Equal(new[] { 22, 73, 26 }, new[] { r.rand(), r.rand(), r.rand() });
		// Step 6 repeats step 7's output (5*3+7 = 22, then 73, then 226 mod 100 = 26), so the step
		// is made odd.
		Assert.Equal(new[] { 22, 73, 26 }, new[] { even.rand(), even.rand(), even.rand() });
		// The secure key's range: start * m passes int.MaxValue.
		var key = new RandomDewdney();
		key.init(999999, 32767, 1, 1000000);
		// 999999*32767+1 = 32766967234, and mod 1000000 that gives 967234.
		Assert.Equal(967234, key.rand());
	}
}
