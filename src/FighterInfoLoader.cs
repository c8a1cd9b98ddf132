/*
 * Loads fighter definitions from an encrypted XML resource into a list held by a lazily created
 * scene singleton, and defines the per-level stat and skill records that data fills. Each fighter
 * element's attributes set its identity and rewards, KgUnit helpers fill its unit info, stats and
 * skills, and its growth elements become per-level float arrays keyed by stat name. At runtime,
 * add_growth_data builds a leveled copy of the base stats from that growth table, and copy_data
 * turns per-level arrays into single current values. The reset_data methods reinitialize trigger
 * counts and cooldowns by the same level rule.
 */
using UnityEngine;
using System.Xml;
using System;

public struct _AgentSkill
{
	public string id;
	public int index;
	public float fCoolTime;	// 쿨타임.
	public int openLevel;		// 스킬 오픈 레벨.
	public int gainExp;		// 스킬 사용시 얻는 경험치.
	public string weapon;		// 사용 가능한 무기 타입. 서로 다른 무기타입은 컴마로 구분 ( 나이프, 리볼버, 머신건, 라이플, 스나이퍼, 쇼트건, 랜처 ).
	public string element;		// 스킬 타입. ( 노말, 몬스터, 특수 )
	public string[] motion;		// 모션 이름.
	public float[] motionRate;
	public float[] motionDelay;	// Deprecated. 사용 시 데이터 체크 필요.
	public int[] motionSound;	// Deprecated. 사용 시 데이터 체크 필요.
	public int[] rate;			// Deprecated. 사용 시 데이터 체크 필요.
	public int noRateSkill;	// Deprecated. 사용 시 데이터 체크 필요.
	public string criEffect;
	public string execFunc;	// executor function name.
	public string launcher;	// 스킬 생성 위치.
	public string bullet;		// 스킬 종류 ( 발사체, 슬래쉬 ).
	public float fRange;		// 사거리.
	public float fExecuteDelay;// 스킬 간 텀.
	public int skillForNoTarget;	// 타겟 없을 경우 사용.
	public bool isPassive;		// 패시브 스킬.
	public bool isPool;		// 풀링 발사체.
	public _TargetParam mainTarget;
	public System.Collections.Generic.Dictionary<string, _TargetParam> targets;
	public System.Collections.Generic.Dictionary<string, _FuncParam> funcs;
	public System.Collections.Generic.Dictionary<string, float[]> growth;
	public int price;
	public int maxLevel;
	public int level;
	public bool isCritical;

	/// <summary>
	/// Only isCritical and mainTarget are reset; every other field keeps its loaded value, so a
	/// skill copy can be reused between uses.
	/// </summary>
	public void init()
	{
		isCritical = false;
		mainTarget.init();
	}
}

public struct _TriggerParam
{
	public string id;
	public int index;
	public string type;		// startup, damage, attack, hit, ap, die, skill, dispose, skip.
	public string op;			// 조건 자리, add, sub, under, over, equal, skillid, weapon
	public string[] value;			// 조건 값.
	public float[] fCount;				// 트리거 사용 가능 횟수.
	public float fDelay;		// 트리거 신호가 입력되도 1회 이전에는 효과 발동하지 않음.
	public float fDuration;	// 20회 밖에 발동하지 않지만 4초 동안 1번만 발동한다 이런 거.
	public float[] fCoolTime;		// 20회 밖에 발동하지 않지만 4초마다 1번씩 발동한다 이런 거.
	public int openLevel;		// 스킬 오픈 레벨.
	public int nSkill;			// 트리거 발동할 스킬.
	public bool isLoop;		// 트리거 반복 여부.
	public bool isIdle;		// 아이들시에만 발동.
	public string execute;		// 트리거 실행 구문.
	public System.Collections.Generic.Dictionary<string, string> param;	// 실행 구문 파라메터.

	public int pooIndex;
	public float fRemainCount;	// 남은 트리거 사용 가능 횟수.
	public float fCurDelay;	// 확률 체크 성공 후 일정時간 딜레이.
	public float fCurCoolTime;

	/// <summary>
	/// Picks index min(Length-1, _level) in each array, so levels past the table reuse the last
	/// entry: fCount {3,5,8} gives 5 at level 1 and 8 at level 7. Both arrays must be non-empty and
	/// _level non-negative, or the index is out of range. fCurDelay is left untouched.
	/// </summary>
	public void reset_data(int _level)
	{
		int length = fCount.Length-1;
		if( length > _level ) length = _level;
		fRemainCount = fCount[length];
		length = fCoolTime.Length-1;
		if( length > _level ) length = _level;
		fCurCoolTime = fCoolTime[length];
	}
}

public struct _Fighter
{
	public string id;
	public string name;
	public _UnitInfo info;
	public _UnitStat stat;
	public System.Collections.Generic.Dictionary<string, float[]> growth;
	public int nLife;
	public int nRewardGold;
	public int maxOpponent;
	public bool isCollected;
	public bool isOpen;

	/// <summary>
	/// Works on a copy, then for each stat key in growth adds growth[key][_growthLevel] to every
	/// per-level entry. _growthLevel is not clamped, so it must be a valid index into each growth
	/// array. Only hp, ap, ap_max, dp, map, map_max and mdp are multiplied by _rate, whether or not
	/// they have growth; speed, range, heal, accuracy, critical and cri_rate only get the addition.
	/// </summary>
	public void add_growth_data( ref _UnitStat curStat, int _growthLevel, float _rate = 1f )
	{
		// The loops below change curStat's arrays in place, and the floor checks read stat as the
		// unchanged base, so the two must not share arrays; plain struct assignment would share
		// them.
		curStat = Helper.DeepCopy<_UnitStat>(stat) ;
		// 레벨에 따라 증가된 값 반영.
		if( growth.ContainsKey("hp") )
		{
			for( int i = 0; i < curStat.fHp.Length; ++i )
			{
				curStat.fHp[i] += growth["hp"][_growthLevel];
				curStat.fHp[i] *= _rate;
			}
		}
		else if( _rate != 1 ) for( int i = 0; i < curStat.fHp.Length; ++i ) curStat.fHp[i] *= _rate;
		if( growth.ContainsKey("speed") ) for( int i = 0; i < curStat.fSpeed.Length; ++i ) curStat.fSpeed[i] += growth["speed"][_growthLevel];
		if( growth.ContainsKey("range") ) for( int i = 0; i < curStat.fMoveRange.Length; ++i ) curStat.fMoveRange[i] += growth["range"][_growthLevel];
		if( growth.ContainsKey("heal") ) for( int i = 0; i < curStat.fHeal.Length; ++i ) curStat.fHeal[i] += growth["heal"][_growthLevel];
		if( growth.ContainsKey("ap") )
		{
			for( int i = 0; i < curStat.fAp.Length; ++i )
			{
				curStat.fAp[i] += growth["ap"][_growthLevel];
				curStat.fAp[i] *= _rate;
				// A stat that starts at 1 or more never drops below 1 after scaling: base 1.5 plus
				// growth 0.2 at rate 0.5 gives 0.85, which is raised to 1. A base below 1 may fall
				// freely.
				if( stat.fAp[i] >= 1 && curStat.fAp[i] < 1 ) curStat.fAp[i] = 1;
			}
		}
		else if( _rate != 1 ) for( int i = 0; i < curStat.fAp.Length; ++i ) curStat.fAp[i] *= _rate;
		if( growth.ContainsKey("ap_max") )
		{
			for( int i = 0; i < curStat.fApMax.Length; ++i )
			{
				curStat.fApMax[i] += growth["ap_max"][_growthLevel];
				curStat.fApMax[i] *= _rate;
				if( stat.fApMax[i] >= 1 && curStat.fApMax[i] < 1 ) curStat.fApMax[i] = 1;
			}
		}
		else if( _rate != 1 && curStat.fApMax != null ) for( int i = 0; i < curStat.fApMax.Length; ++i ) curStat.fApMax[i] *= _rate;
		if( growth.ContainsKey("dp") )
		{
			for( int i = 0; i < curStat.fDp.Length; ++i )
			{
				curStat.fDp[i] += growth["dp"][_growthLevel];
				curStat.fDp[i] *= _rate;
				if( stat.fDp[i] >= 1 && curStat.fDp[i] < 1 ) curStat.fDp[i] = 1;
			}
		}
		else if( _rate != 1 ) for( int i = 0; i < curStat.fDp.Length; ++i ) curStat.fDp[i] *= _rate;
		if( growth.ContainsKey("map") )
		{
			for( int i = 0; i < curStat.fMap.Length; ++i )
			{
				curStat.fMap[i] += growth["map"][_growthLevel];
				curStat.fMap[i] *= _rate;
				if( stat.fMap[i] >= 1 && curStat.fMap[i] < 1 ) curStat.fMap[i] = 1;
			}
		}
		else if( _rate != 1 ) for( int i = 0; i < curStat.fMap.Length; ++i ) curStat.fMap[i] *= _rate;
		if( growth.ContainsKey("map_max") )
		{
			for( int i = 0; i < curStat.fMapMax.Length; ++i )
			{
				curStat.fMapMax[i] += growth["map_max"][_growthLevel];
				curStat.fMapMax[i] *= _rate;
				if( stat.fMapMax[i] >= 1 && curStat.fMapMax[i] < 1 ) curStat.fMapMax[i] = 1;
			}
		}
		else if( _rate != 1 && curStat.fMapMax != null ) for( int i = 0; i < curStat.fMapMax.Length; ++i ) curStat.fMapMax[i] *= _rate;
		if( growth.ContainsKey("mdp") )
		{
			for( int i = 0; i < curStat.fMdp.Length; ++i )
			{
				curStat.fMdp[i] += growth["mdp"][_growthLevel];
				curStat.fMdp[i] *= _rate;
				if( stat.fMdp[i] >= 1 && curStat.fMdp[i] < 1 ) curStat.fMdp[i] = 1;
			}
		}
		else if( _rate != 1 ) for( int i = 0; i < curStat.fMdp.Length; ++i ) curStat.fMdp[i] *= _rate;
		// These three stats only add growth, with no rate and no floor.
		if( growth.ContainsKey("accuracy") ) for( int i = 0; i < curStat.fAccuracy.Length; ++i ) curStat.fAccuracy[i] += growth["accuracy"][_growthLevel];
		if( growth.ContainsKey("critical") ) for( int i = 0; i < curStat.fCritical.Length; ++i ) curStat.fCritical[i] += growth["critical"][_growthLevel];
		if( growth.ContainsKey("cri_rate") ) for( int i = 0; i < curStat.fCriticalRate.Length; ++i ) curStat.fCriticalRate[i] += growth["cri_rate"][_growthLevel];
	}
}

public struct _UnitInfo
{
	public string race;
	public string element;
	public string weapon;

	public bool isFlying;
	public int giveExp;
	public int activeSkill;
	public bool activeTouch;

	public System.Collections.Generic.Dictionary<string, string> dicInfo;
	public _AgentSkill[] arrSkills;
	public int[] arrEnterSkill;
	public int[] arrLoopSkill;
	public int[] arrPassiveSkill;
	public int[] arrOpenSkill;
	public int[] arrOpenSkillLevel;
	public _TriggerParam[] arrTrigger;

	/// <summary>
	/// arrTrigger must be non-null. Every open-skill level is set to -1, whatever its earlier
	/// value.
	/// </summary>
	public void reset_data( int _level )
	{
		for( int i = 0; i < arrTrigger.Length; ++i )
		{
			arrTrigger[i].reset_data(_level);
		}

		if( arrOpenSkillLevel != null )
			for( int i = 0; i < arrOpenSkillLevel.Length; ++i ) arrOpenSkillLevel[i] = -1;
	}
}

/// <summary>
/// Each field holds one value per level; a single-entry array applies to every level.
/// </summary>
[System.Serializable]
public struct _UnitStat
{
	public float[] fHp;
	public float[] fSpeed;
	public float[] fMoveRange;
	public float[] fHeal;	// 초당 회복량.
	public float[] fAp;
	public float[] fApMax;
	public float[] fDp;
	public float[] fMap;
	public float[] fMapMax;
	public float[] fMdp;
	public float[] fAccuracy;
	public float[] fCritical;
	public float[] fCriticalRate;

	/// <summary>
	/// For each stat, reads index min(Length-1, _level): with fHp {100,120}, level 0 gives 100 and
	/// level 5 gives 120. Every array except fApMax and fMapMax must be non-empty; those two become
	/// 0 when null. fDamage is always reset to 0.
	/// </summary>
	public void copy_data( ref _UnitCurStat _curStat, int _level  )
	{
		int length = fHp.Length-1;
		if( length > _level ) length = _level;

		_curStat.fHp = fHp[length];

		length = fSpeed.Length-1;
		if( length > _level ) length = _level;

		_curStat.fSpeed = fSpeed[length];

		length = fMoveRange.Length-1;
		if( length > _level ) length = _level;

		_curStat.fMoveRange = fMoveRange[length];

		length = fHeal.Length-1;
		if( length > _level ) length = _level;

		_curStat.fHeal = fHeal[length];

		length = fAp.Length-1;
		if( length > _level ) length = _level;

		_curStat.fAp = fAp[length];

		if( fApMax == null )
		{
			_curStat.fApMax = 0;
		}
		else
		{
			length = fApMax.Length-1;
			if( length > _level ) length = _level;

			_curStat.fApMax = fApMax[length];
		}


		length = fDp.Length-1;
		if( length > _level ) length = _level;

		_curStat.fDp = fDp[length];

		length = fMap.Length-1;
		if( length > _level ) length = _level;

		_curStat.fMap = fMap[length];

		if( fMapMax == null )
		{
			_curStat.fMapMax = 0;
		}
		else
		{
			length = fMapMax.Length-1;
			if( length > _level ) length = _level;

			_curStat.fMapMax = fMapMax[length];
		}

		length = fMdp.Length-1;
		if( length > _level ) length = _level;

		_curStat.fMdp = fMdp[length];

		length = fAccuracy.Length-1;
		if( length > _level ) length = _level;

		_curStat.fAccuracy = fAccuracy[length];

		length = fCritical.Length-1;
		if( length > _level ) length = _level;

		_curStat.fCritical = fCritical[length];

		length = fCriticalRate.Length-1;
		if( length > _level ) length = _level;

		_curStat.fCriticalRate = fCriticalRate[length];

		_curStat.fDamage = 0;
	}

	/// <summary>
	/// Same selection as the overload above, but only fHp is multiplied by _rate; 100 hp at rate
	/// 1.5 gives 150, while ap and dp stay unscaled, unlike add_growth_data.
	/// </summary>
	public void copy_data( ref _UnitCurStat _curStat, int _level, float _rate )
	{
		int length = fHp.Length-1;
		if( length > _level ) length = _level;

		_curStat.fHp = fHp[length] * _rate;

		length = fSpeed.Length-1;
		if( length > _level ) length = _level;

		_curStat.fSpeed = fSpeed[length];

		length = fMoveRange.Length-1;
		if( length > _level ) length = _level;

		_curStat.fMoveRange = fMoveRange[length];

		length = fHeal.Length-1;
		if( length > _level ) length = _level;

		_curStat.fHeal = fHeal[length];

		length = fAp.Length-1;
		if( length > _level ) length = _level;

		_curStat.fAp = fAp[length];

		if( fApMax == null )
		{
			_curStat.fApMax = 0;
		}
		else
		{
			length = fApMax.Length-1;
			if( length > _level ) length = _level;

			_curStat.fApMax = fApMax[length];
		}

		length = fDp.Length-1;
		if( length > _level ) length = _level;

		_curStat.fDp = fDp[length];

		length = fMap.Length-1;
		if( length > _level ) length = _level;

		_curStat.fMap = fMap[length];

		if( fMapMax == null )
		{
			_curStat.fMapMax = 0;
		}
		else
		{
			length = fMapMax.Length-1;
			if( length > _level ) length = _level;

			_curStat.fMapMax = fMapMax[length];
		}

		length = fMdp.Length-1;
		if( length > _level ) length = _level;

		_curStat.fMdp = fMdp[length];

		length = fAccuracy.Length-1;
		if( length > _level ) length = _level;

		_curStat.fAccuracy = fAccuracy[length];

		length = fCritical.Length-1;
		if( length > _level ) length = _level;

		_curStat.fCritical = fCritical[length];

		length = fCriticalRate.Length-1;
		if( length > _level ) length = _level;

		_curStat.fCriticalRate = fCriticalRate[length];

		_curStat.fDamage = 0;
	}
}

public class FighterInfoLoader : StaticObject
{
	static private FighterInfoLoader s_instance = null;
	/// <summary>
	/// Set once the singleton is destroyed, and never cleared, so instance() stops creating new
	/// objects from then on.
	/// </summary>
	static private bool s_appIsQuitting = false;


	[HideInInspector]
	public System.Collections.Generic.List<_Fighter > m_fighters = new System.Collections.Generic.List<_Fighter >();

	/// <summary>
	/// On first call, builds a GameObject carrying this component; Unity runs Awake during
	/// AddComponent, so the data is already loaded when the instance is returned. After OnDestroy
	/// it returns null, and callers must handle that.
	/// </summary>
	static public FighterInfoLoader instance()
	{
		if( s_appIsQuitting ) return null;

		if( null == s_instance )
		{
			GameObject instanceObject = new GameObject();
			instanceObject.name = "FighterInfoLoader";
			s_instance = instanceObject.AddComponent(typeof( FighterInfoLoader )) as FighterInfoLoader;
		}

		return s_instance;
	}

	/// <summary>
	/// _Awake runs before load, so load sees whatever the base class sets up.
	/// </summary>
	void Awake()
	{
		_Awake();
		load();
	}

	void OnDestroy()
	{
		if (s_instance == this)
			s_appIsQuitting = true;
	}

	/// <summary>
	/// Clearing first lets load be called again without duplicating fighters.
	/// </summary>
	public void load()
	{
		m_fighters.Clear();

		XmlDocument xmlDoc = new XmlDocument();
		xmlDoc.LoadXml(Helper.getTextFromEncryptedResource("common/Data/monsterData", "monsterData"));

		// 고용 가능한 몬스터 로드.
		XmlNodeList units = xmlDoc.GetElementsByTagName("fighter");
		for( int i = 0; i < units.Count; ++i )
		{
			XmlNode node = units[i];

			_Fighter monster = new _Fighter();
			// Defaults apply only when the matching attribute is absent: open, not collected, one
			// life.
			monster.isOpen = true;
			monster.isCollected = false;
			monster.nLife = 1;

			XmlAttributeCollection xmlAttributeCollectionFighter = node.Attributes;
			for( int j = 0; j < xmlAttributeCollectionFighter.Count; ++j )
			{
				XmlAttribute xmlAttribute = xmlAttributeCollectionFighter[j];
				if( xmlAttribute.Name == "id" ) monster.id = xmlAttribute.InnerText;
				else if( xmlAttribute.Name == "name" ) monster.name = xmlAttribute.InnerText;
				else if( xmlAttribute.Name == "life" ) monster.nLife = int.Parse(xmlAttribute.InnerText);
				else if( xmlAttribute.Name == "reward_gold" ) monster.nRewardGold = int.Parse(xmlAttribute.InnerText);
				else if( xmlAttribute.Name == "max_opponent" ) monster.maxOpponent = int.Parse(xmlAttribute.InnerText);
				else if( xmlAttribute.Name == "open" ) monster.isOpen = xmlAttribute.InnerText == "true";
			}

			// Unit info and stats are filled before skills are read into the same info.
			KgUnit.load_unit_info_xml( ref monster.info, ref monster.stat, node );
			KgUnit.load_skill_xml( ref monster.info, node );

			// A fighter with no critical stat gets the single-level value 2.
			if( monster.stat.fCritical == null ) monster.stat.fCritical = new float[] { 2 };

			monster.growth = new System.Collections.Generic.Dictionary<string, float[]>();
			XmlNodeList growthValues = node.SelectNodes("growth");

			for( int j = 0; j < growthValues.Count; ++j )
			{
				XmlAttributeCollection xmlAttributeCollection = growthValues[j].Attributes;
				
				for( int k = 0; k < xmlAttributeCollection.Count; ++k )
				{
					XmlAttribute xmlAttribute = xmlAttributeCollection[k];

					// Each attribute holds colon-separated per-level values: "10:20:30" becomes
					// {10,20,30}, indexed by growth level in add_growth_data.
					string[] vals =  xmlAttribute.InnerText.Split( new char[]{':'});
					float[] vls = new float[vals.Length];
					
					// dp, mdp and accuracy growth is divided by 100 ("5:10" becomes 0.05 and 0.1),
					// cri_rate is multiplied by 100 (0.1 becomes 10), and all other keys are kept
					// as written. Numbers use the invariant culture, so "." is the decimal sign
					// whatever the device locale. An attribute repeated in a later growth element
					// replaces the earlier array.
					if( xmlAttribute.Name == "dp" || xmlAttribute.Name == "mdp" || xmlAttribute.Name == "accuracy" )
					{
						for( int l = 0; l < vals.Length; ++l ) vls[l] = float.Parse( vals[l] , System.Globalization.CultureInfo.InvariantCulture) * 0.01f;
						monster.growth[xmlAttribute.Name] = vls;
					}
					else if( xmlAttribute.Name == "cri_rate" )
					{
						for( int l = 0; l < vals.Length; ++l ) vls[l] = float.Parse( vals[l] , System.Globalization.CultureInfo.InvariantCulture) * 100;
						monster.growth[xmlAttribute.Name] = vls;
					}
					else
					{
						for( int l = 0; l < vals.Length; ++l ) vls[l] = float.Parse( vals[l] , System.Globalization.CultureInfo.InvariantCulture);
						monster.growth[xmlAttribute.Name] = vls;
					}

				}
			}

			m_fighters.Add(monster);
			
		}
	}

	/// <summary>
	/// Searches in load order and returns the first fighter whose id matches by ordinal comparison.
	/// If none matches, it returns a blank fighter whose id is empty and whose growth and arrays
	/// are null, so callers must check id before using it.
	/// </summary>
	public _Fighter get_data( string strId )
	{
		for( int i = 0; i < m_fighters.Count; ++i )
		{
			if( m_fighters[i].id.Equals(strId) )
			{
				return m_fighters[i];
			}
		}

		return new _Fighter(){id=string.Empty};
	}


}
