/*
 * Claims daily rewards across three runs on one data directory. Between runs the saved claim dates
 * are moved back a day, so a later run counts as the next day without waiting on the clock.
 */
using System;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Xunit;

public class DailyRewardTests
{
	/// <summary>A day passes for the saved player: its daily and 7-day claim dates move one day back, in the
	/// file DataManager writes (userData1.dat, encrypted with the player's secure key).</summary>
	internal static void NextDay(string dir)
	{
		// The secure key comes from userData.dat through BinaryFormatter, and the data file's key
		// wraps it in fixed text, so both files must belong to the same saved player.
		UserSecureData secure;
		using (FileStream f = File.OpenRead(Path.Combine(dir, "userData.dat")))
			secure = (UserSecureData)new BinaryFormatter().Deserialize(f);
		string file = Path.Combine(dir, "userData1.dat"), key = "WDD^^.1" + secure.secureKey + "Hello~!";
		var data = Helper.Deserialize<UserBaseData>(Helper.Decrypt(File.ReadAllBytes(file), key));
		// A yyyyMMdd integer goes back one calendar day, so a first-of-month date rolls into the
		// previous month's last day, across year ends too. 0, an unset date, stays 0 rather than
		// failing to parse.
		Func<int, int> back = d => d == 0 ? 0 : int.Parse(DateTime.ParseExact(d.ToString(), "yyyyMMdd", CultureInfo.InvariantCulture).AddDays(-1).ToString("yyyyMMdd"));
		data.dailyTime = back(data.dailyTime);
		data.first7Time = back(data.first7Time);
		// Re-encrypted with the same key and serializer so the game reads the edited dates as its
		// own.
		File.WriteAllBytes(file, Helper.Encrypt(Helper.SerializeToByteArray(data), key));
	}

	static readonly string[] Claim = { "wait 8", "click PopupManager.on_add_popup popupDailyReward" };

	[Fact]
	public void TheDaysRewardIsGrantedOnceADayAndALaterDayGivesTheNext()
	{
		string dir = Start.NewDataDir();
		string first = Start.Run(dir, Claim[0], Claim[1], "click PopupDailyReward.on_btn_get_daily_reward 0", "click PopupItemInfo.m_description",
			"click PopupItemInfo.on_btn_close", "click PopupDailyReward.on_btn_get_daily_reward 1", "click Globals.curGold").Replace("\r", "");
		// The same day again: the second reward is not given yet.
		string again = Start.Run(dir, Claim[0], Claim[1], "click PopupDailyReward.on_btn_get_daily_reward 1", "click Globals.curGold",
			"click PopupManager.curPopup").Replace("\r", "");
		NextDay(dir);
		string next = Start.Run(dir, Claim[0], Claim[1], "click PopupDailyReward.on_btn_get_daily_reward 1", "click PopupItemInfo.m_description").Replace("\r", "");

		Assert.Contains("[start] PopupItemInfo.m_description -> You received Gold x200.\n[start] Globals.curGold -> 200\n", first);
		// The repeated claim leaves gold at 200, and the daily popup stays the current one.
		Assert.Contains("[start] Globals.curGold -> 200\n[start] PopupManager.curPopup -> popupDailyReward (GameObject)\n", again);
		Assert.True(next.Contains("[start] PopupItemInfo.m_description -> You received Bread x2.\n"), next);
	}
}
