// Records the data loaders fill: texts (LocalTextLoader), stage-map positions (MapSelectInfoLoader), upgrades (UpgradeInfoLoader), and the InGame item ids.
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;

/// One text in the chosen language.
public struct _LocalText
{
	public string strText;
}

/// <summary>
/// Where a stage's gate sits on the map (x, y) in area areaID, and the camera position (cx, cy,
/// cz) for it. A missing stage comes back with id -1.
/// </summary>
public struct _MapSelectInfo
{
	public int id;
	public int areaID;
	public int x;
	public int y;
	public int cx;
	public int cy;
	public int cz;
}

/// An upgrade tree of one tower or unit type.
public struct _UpgradeInfo
{
	public int id;
	public string type;
	public string icon;
	public List<_UpgradeSkill> skills;
}

/// One upgrade skill and its levels in buying order.
public struct _UpgradeSkill
{
	public int id;
	public string icon;
	public bool isLocked;
	public List<_UpgradeLevel> levels;
}

/// <summary>
/// One level of an upgrade skill: its price (gold, gems, gate stones = stars, items), the buffs it
/// gives, and the shown value (value, empty if none; prev is the value before level 1).
/// </summary>
public struct _UpgradeLevel
{
	public int level;
	public ObscuredInt money;
	public ObscuredInt cash;
	public ObscuredInt gateStone;
	public string value;
	public float prev;
	public List<_UpgradeBuff> buffs;
	public List<_UpgradeNeedItem> needItems;
}

/// Ids of the "InGame" items (ScenePlay picks the touch mode by the same ids).
public enum E_ITEM
{
	ADD_GOLD = 1,
	ADD_LIFE = 2,
	FREEZE_ALL = 3,
	BOMB_ALL = 4,
	SUPER_BOMB = 5,
	MEGA_BOMB = 6,
	BOMB_ALL5 = 7,
}
