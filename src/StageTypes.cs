// Level records that StageInfoLoader fills from levelData_<id> (read by KgGameLogic, ScenePlay, PopupMapSelect).
// PopupMapSelect names the stage reward _stageReward: the same type as _StageReward.
global using _stageReward = _StageReward;
using System.Collections.Generic;

/// <summary>
/// One level: life, gold, star limits, what is disabled, rewards, events and waves. idLevel 0
/// means nothing is loaded. A class (PopupMapSelect starts its copy as null); serializable, so a
/// component's field of this type is filled as Unity fills it (StageInfoLoader.m_stage).
/// </summary>
[System.Serializable]
public class _StageLevel
{
	public int idLevel;
	public int nLife;
	public int nGold;
	public int star1;
	public int star2;
	public int star3;
	public int nMaxTowerGrade;
	public string[] disableTower;
	public bool disableSummon;
	public bool disableThunder;
	public bool disableHero1;
	public bool disableHero2;
	public bool disablePet;
	public bool disableHon;
	public bool disableItem;
	public _StageReward firstReward;
	public _StageReward defaultReward;
	public _StageReward randomReward;
	public List<_StageWave> listWaves;
	public List<_StageEvent> listEvents;
	// Monster counts per wave, index-aligned with listWaves.
	public List<Dictionary<string, int>> listMonster;
}

/// <summary>
/// A path switch: monsters strEventMonId reaching point idx_event_point of path id_src_path go on
/// along path id_dest_path.
/// </summary>
public struct _StageEvent
{
	public int id_src_path;
	public int id_dest_path;
	public int idx_event_point;
	public string strEventMonId;
}

public struct _StageWave
{
	public float fDelay;
	public float fTimeScale;
	public bool isBoss;
	public List<_StagePathAttack> listPathAttacks;
}

/// The spawns of one wave on one path (id is 1-based).
public struct _StagePathAttack
{
	public int id;
	public List<_StageAttack> listttacks;
}

/// One monster spawn; fDelay is seconds from the wave start.
public struct _StageAttack
{
	public string strMonName;
	public float fDelay;
	public bool isLastAttackInThisWave;
}
