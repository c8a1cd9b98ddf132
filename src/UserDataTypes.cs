// The player's saved records: DataManager writes them with BinaryFormatter (Helper.SerializeToByteArray).
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// Identity and the seeds of the save key (userData.dat). secureKey 0 means no player yet.
/// </summary>
[System.Serializable]
public class UserSecureData
{
	public int version;
	public int secureKey;
	public int randomS;
	public uint randomM;
	public uint randomK;
	public string name = string.Empty;
	public string name2 = string.Empty;
}

/// <summary>
/// Counters and settings (userData1.dat). Globals writes each value here when it changes, so the
/// starting values are the ones Globals starts with.
/// </summary>
[System.Serializable]
public class UserBaseData
{
	public ObscuredInt gold = 0;
	public ObscuredInt gem = 100100100;
	public ObscuredInt star = 100100100;
	public ObscuredInt trophy = 0;
	public ObscuredInt trophyOpen = 0;
	public bool soundOn = true;
	public bool musicOn = true;
	public int tutorialStep = 1;
	public ObscuredInt firstHero = 1;
	public ObscuredInt secondHero = 0;
	public ObscuredInt firstPet = 1;
	public ObscuredInt firstMercenary = 1;
	public ObscuredInt firstHon = 1;
	public ObscuredInt secondHon = 0;
	public ObscuredInt thirdHon = 0;
	public ObscuredInt fourthHon = 0;
	// 7-day and daily rewards: counts taken and the last day as yyyyMMdd (0 = never).
	public ObscuredInt first7 = 0;
	public ObscuredInt first7Time = 0;
	public ObscuredInt daily = 0;
	public ObscuredInt dailyTime = 0;
}

/// <summary>
/// An inventory entry. Entries with unique 0 stack by id within their type.
/// </summary>
[System.Serializable]
public class ItemUserData
{
	public int id;
	public string type;
	public ObscuredInt cnt;
	public int unique;

	public ItemUserData(int _id, string _type, int _cnt, int _unique = 0)
	{
		id = _id;
		type = _type;
		cnt = _cnt;
		unique = _unique;
	}
}

/// <summary>
/// An owned hero, pet, hon or mercenary with its level and experience. A mercenary is usable from
/// level 1, so one gained without numbers starts there.
/// </summary>
[System.Serializable]
public class UnitUserData
{
	public int id;
	public string type;
	public ObscuredInt gLv;
	public ObscuredInt gExp;

	public UnitUserData(int _id, string _type) : this(_id, _type, 0, 1) { }

	public UnitUserData(int _id, string _type, int _exp, int _lv)
	{
		id = _id;
		type = _type;
		gExp = _exp;
		gLv = _lv;
	}
}

/// <summary>
/// A bought upgrade: skill id within an upgrade type and its level.
/// </summary>
[System.Serializable]
public class UpgradeUserData
{
	public int id;
	public string type;
	public int lv;

	public UpgradeUserData(int _id, string _type, int _lv)
	{
		id = _id;
		type = _type;
		lv = _lv;
	}
}

/// <summary>
/// Id and count pair; the cleared-stage list keeps stage id and stars.
/// </summary>
[System.Serializable]
public struct _DataIC
{
	public int id;
	public ObscuredInt cnt;

	public _DataIC(int _id, int _cnt)
	{
		id = _id;
		cnt = _cnt;
	}
}
