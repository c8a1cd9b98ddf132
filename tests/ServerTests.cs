using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Xunit;

/// The coupon popup checks a 16-character code with the coupon server and grants its package; the reward
/// popup asks the reward server for the player's gems. The servers are the stand-in on 127.0.0.1 (stubs/Servers).
public class ServerTests
{
	static readonly string[] Lobby = { "wait 8" };

	/// A run with the servers' stand-in answering on a free local port, the game's hosts sent there.
	static string WithServers(string dataDir, Action<Assembly> inContext, params string[] steps)
	{
		var probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		StubServers.Handle servers = StubServers.Start(port);
		Environment.SetEnvironmentVariable("GAME_SERVER_HOSTS", servers.hostsSetting);
		try { return Start.Run(dataDir, inContext, Lobby.Concat(steps).ToArray()).Replace("\r", ""); }
		finally
		{
			Environment.SetEnvironmentVariable("GAME_SERVER_HOSTS", null);
			servers.Stop();
		}
	}

	[Fact]
	public void AKnownCouponGrantsItsPackageOnceAndAWrongOneDoesNotMatch()
	{
		Assembly stubs = null;
		string log = WithServers(Start.NewDataDir(), a => stubs = a, "click PopupManager.on_popnadd_popup popupCoupon",
			"click InputField.set_text COUPON0000000004", "click PopupCoupon.on_btn_ok", "wait 0.1",
			"click PopupItemInfo.m_description", "click PopupItemInfo.on_btn_close", "wait 0.1", "click InputField.text", "click Globals.curGold",
			"click InputField.set_text COUPON0000000009", "click PopupCoupon.on_btn_ok", "wait 0.1", "click PopupOkCancel.getName", "click Globals.curGold");

		// Server group 04 is the game's group C: Coupon package 3, three Big Bombs and 500 gold (itemData.xml).
		Assert.Contains("OK04\n[start] PopupItemInfo.m_description -> You received Big Bomb x3,\nGold x500.\n", log);
		Assert.Contains("[start] InputField.text -> \n[start] Globals.curGold -> 500\nERR\n[start] PopupOkCancel.getName -> notMatchCoupon\n[start] Globals.curGold -> 500", log);
		Assert.Equal(3, InGame.ItemCount(stubs, 4));
		Assert.Equal("COUPON0000000004", (string)InGame.Instance(stubs, "DataManager").m_userData.m_coupon["Coupon_C"]);
	}

	[Fact]
	public void AShortCodeIsRefusedBeforeAnyRequestAndAnUnreachableServerGrantsNothing()
	{
		// No server and no hosts: a request would fail to resolve the host and log it.
		string log = Start.Run(Start.NewDataDir(), Lobby[0], "click PopupManager.on_popnadd_popup popupCoupon",
			"click InputField.set_text COUPON00001", "click PopupCoupon.on_btn_ok", "wait 0.1", "click PopupOkCancel.getName",
			"click PopupOkCancel.on_btn_ok", "wait 0.2",
			"click InputField.set_text COUPON0000000004", "click PopupCoupon.on_btn_ok", "wait 0.1", "click Globals.curGold", "click PopupCoupon.m_button activeSelf").Replace("\r", "");

		Assert.Contains("[start] PopupOkCancel.getName -> coupon16\n", log);
		Assert.Equal(1, log.Split("Cannot resolve destination host").Length - 1);
		Assert.EndsWith("Cannot resolve destination host\n[start] Globals.curGold -> 0\n[start] PopupCoupon.m_button -> True", log.TrimEnd());
	}

	[Fact]
	public void TheRewardCheckGrantsTheGemsTheServerAnswersOnce()
	{
		string log = WithServers(Start.NewDataDir(), null, "click PopupManager.on_popnadd_popup popupReward",
			"click PopupReward.on_btn_ok", "wait 0.1", "click PopupItemInfo.m_description", "click Globals.curGems",
			"click PopupItemInfo.on_btn_close", "wait 0.1", "click PopupReward.on_btn_ok", "wait 0.1", "click PopupOkCancel.getName", "click Globals.curGems");

		Assert.Contains("100\n[start] PopupItemInfo.m_description -> You received Gems x100.\n[start] Globals.curGems -> 100100200\n", log);
		Assert.EndsWith("0\n[start] PopupOkCancel.getName -> supportFail\n[start] Globals.curGems -> 100100200", log.TrimEnd());
	}
}
