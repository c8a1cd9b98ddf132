// Tower records and a unit's current stats with the upgrade buffs on them (TowerInfoLoader, KgUnit, Agent, the towers).
// NewMonList names a fighter record FighterInfo: the same type as _Fighter.
global using FighterInfo = _Fighter;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// One tower from towerData. A missing tower comes back with an empty id.
/// </summary>
public struct _TowerData
{
	public string id;
	public float fBltGapTime;
	public ObscuredInt nBuyGold;
	public ObscuredInt nSellGold;
	public int nGrade;
	public int nTier;
	public string[] strNextTower;
	public string strIcon;
	public _UnitInfo info;
	public _UnitStat stat;
}

/// <summary>
/// A skill's named function (the func element): its type and its other attributes split on ':'.
/// </summary>
public struct _FuncParam
{
	public string id;
	public string type;
	public Dictionary<string, string[]> param;
}

/// <summary>
/// A unit's stats at its current level (_UnitStat.copy_data), with upgrade buffs applied by
/// update_rate.
/// </summary>
public struct _UnitCurStat
{
	public float fHp;
	public float fSpeed;
	public float fMoveRange;
	public float fHeal;
	public float fAp;
	public float fApMax;
	public float fDp;
	public float fMap;
	public float fMapMax;
	public float fMdp;
	public float fAccuracy;
	public float fCritical;
	public float fCriticalRate;
	public float fDamage;

	/// <summary>
	/// Adds each percent, then each flat bonus: ap 100 with 10% and +5 gives 115.
	/// </summary>
	public void update_rate(_UnitCurStatRate _rate)
	{
		fHp += fHp * _rate.fHpP + _rate.fHp;
		fSpeed += fSpeed * _rate.fSpeedP + _rate.fSpeed;
		fAp += fAp * _rate.fApP + _rate.fAp;
		fApMax += fApMax * _rate.fApP + _rate.fAp;
		fDp += fDp * _rate.fDpP + _rate.fDp;
		fMap += fMap * _rate.fMapP + _rate.fMap;
		fMapMax += fMapMax * _rate.fMapP + _rate.fMap;
		fMdp += fMdp * _rate.fMdpP + _rate.fMdp;
	}
}

/// <summary>
/// Summed upgrade buffs for one unit: a flat bonus and a percent (stored as a fraction) per stat.
/// The buff attributes are the stat names, "arx" for attack range, and a "_p" suffix for percent.
/// </summary>
public class _UnitCurStatRate
{
	public float fHp, fHpP;
	public float fSpeed, fSpeedP;
	public float fAp, fApP;
	public float fDp, fDpP;
	public float fMap, fMapP;
	public float fMdp, fMdpP;
	public float fAttackRange, fAttackRangeP;

	public void clear()
	{
		fHp = fHpP = fSpeed = fSpeedP = fAp = fApP = fDp = fDpP = 0;
		fMap = fMapP = fMdp = fMdpP = fAttackRange = fAttackRangeP = 0;
	}

	/// <summary>
	/// Adds the buff if it names no ids or names _key (a tower id such as "AT_2").
	/// </summary>
	public void update_buff(_UpgradeBuff _buff, string _key)
	{
		if (_buff.id != null && System.Array.IndexOf(_buff.id, _key) < 0)
			return;
		if (_buff.dicStat == null)
			return;

		add(_buff.dicStat, "hp", ref fHp, ref fHpP);
		add(_buff.dicStat, "speed", ref fSpeed, ref fSpeedP);
		add(_buff.dicStat, "ap", ref fAp, ref fApP);
		add(_buff.dicStat, "dp", ref fDp, ref fDpP);
		add(_buff.dicStat, "map", ref fMap, ref fMapP);
		add(_buff.dicStat, "mdp", ref fMdp, ref fMdpP);
		add(_buff.dicStat, "arx", ref fAttackRange, ref fAttackRangeP);
	}

	static void add(Dictionary<string, string[]> _stat, string _name, ref float _flat, ref float _percent)
	{
		string[] v;
		if (_stat.TryGetValue(_name, out v))
			_flat += float.Parse(v[0], System.Globalization.CultureInfo.InvariantCulture);
		if (_stat.TryGetValue(_name + "_p", out v))
			_percent += float.Parse(v[0], System.Globalization.CultureInfo.InvariantCulture) * 0.01f;
	}
}
