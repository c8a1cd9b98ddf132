/*
 * Base MonoBehaviour for game units. It parses unit and skill definitions from XML into _UnitInfo
 * and _UnitStat records, and it handles per-unit speed, pausing, timed waits, release and
 * elliptical range tests. The static loaders take a fighter XML node: load_unit_info_xml reads its
 * info and variable children, and load_skill_xml reads its trigger, skill, growth, target and func
 * children. At runtime the effective time scale is the base scale times the global game speed.
 * Every change to it goes both to the overridable _set_speed hook and to the DOTween tweens that
 * carry the unit's tag. Awake creates that tag, OnEnable resets the flags and scale so reused
 * instances start fresh, and OnDisable kills tweens; co_wait_for_time drives delayed release in
 * unit-scaled time.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using System;

using DG.Tweening;

/// <summary>
/// Subclasses can override the protected virtual hooks _set_speed, _pause and _resume; the base
/// versions do nothing.
/// </summary>
public class KgUnit: MonoBehaviour
{
    /// <summary>
    /// Member values are explicit and leave gaps (4 to 10, 11 to 20), so a stored or serialized
    /// number keeps its meaning if members are inserted between them.
    /// </summary>
    public enum E_UNIT_TYPE
    {
        NONE = 0,
        HERO = 1,
        WARRIOR = 2,
        MERCENARY = 3,
        HON = 4,
        MONSTER = 10,
        BOSS = 11,
        TOWER = 20,
        BULLET = 21,
        EFFECT = 22,

        MAX = 23,
    }

    public enum E_ELEMENT
    {
        NONE,
        LIGHT,
        DARK,
        FIRE,
        WATER,
        WIND,

        MAX,
    }

    public enum E_WEAPON
    {
        NONE,
        FIST,
        SWORD,
        SPEAR,
        AX,
        WHIP,
        BOW,
        BOOMERANG,
        BOMB,
        GUN,
        ROD,
        MAX,
    }

    public enum E_SIDE
    {
        Ally,
        Enemy,
    }

    public enum E_ATTACK_TYPE
    {
        NONE,
        PHYSICA,
        MAGIC,
        MAX
    }

    /// <summary>
    /// These are public and not hidden, so they appear in the Unity inspector and are serialized
    /// with the object.
    /// </summary>
    public KgUnit.E_UNIT_TYPE   m_unitType;
    public KgUnit.E_ELEMENT     m_element;

    /// <summary>
    /// check_area with a _TargetParam uses this as the index into fRx, clamped to the last entry.
    /// </summary>
    [HideInInspector]
    public int                  m_nLevel;

    /// <summary>
    /// Created once in Awake; the speed methods retime every tween carrying this tag, and OnDisable
    /// kills them together.
    /// </summary>
    [HideInInspector]
    public int                  m_tagTween;

    /// <summary>
    /// enable_unit clears these flags on every activation; m_isReleased lets release run once per
    /// activation, and m_isNeutralized holds co_wait_for_time countdowns unless they are high
    /// priority.
    /// </summary>
    protected bool              m_isDied;
    protected bool              m_isReleased;
    public bool                 m_isStoped;

    protected bool              m_isNeutralized;

    public float                m_unitTimeScale = 1f;
    /// <summary>
    /// The 1.25 initializer is replaced with 1 by enable_unit, which runs on every OnEnable; after
    /// that, add_speed multiplies this value and sub_speed divides it.
    /// </summary>
    [HideInInspector]
    public float                m_baseTimeScale = 1f * 1.25f;

    /// <summary>
    /// Static, so one list is shared by every KgUnit; set_game_pause_bullet walks it to pause or
    /// resume each entry.
    /// </summary>
    public static List<KgUnit>  s_listBullet = new List<KgUnit>();

    /// <summary>
    /// When empty, release destroys the object; any other value is the key under which the object
    /// goes back to PrefabPool.
    /// </summary>
    [HideInInspector]
    public string               m_prefabType = string.Empty;

    /// <summary>
    /// eNUM_TYPE equals 5, one past eTYPE_MAGIC, because the members after eTYPE_NONE = 0 count on
    /// from it.
    /// </summary>
    public enum eTowerType
    {
        eTYPE_NONE = 0,

        eTYPE_ARCHER,
        eTYPE_BARRACK,
        eTYPE_CANNON,
        eTYPE_MAGIC,

        eNUM_TYPE,
    }

    /// <summary>
    /// Fills _info from every info child of nodeFighter and _stat from every variable child,
    /// matching attributes by exact, case-sensitive name. If there are several such children, later
    /// ones overwrite fields set by earlier ones. A malformed number makes int.Parse or float.Parse
    /// throw, which leaves _info and _stat partly filled.
    /// </summary>
    public static void load_unit_info_xml(ref _UnitInfo _info, ref _UnitStat _stat, XmlNode nodeFighter)
    {
        // dicInfo is rebuilt on each call, so unknown info attributes from an earlier load don't
        // carry over. The other fields are only overwritten when their attribute is present.
        _info.dicInfo = new Dictionary<string, string>();
        XmlNodeList nodeInfo = nodeFighter.SelectNodes("info");
        for (int i = 0; i < nodeInfo.Count; ++i)
        {
            XmlAttributeCollection attrList = nodeInfo[i].Attributes;
            for (int j = 0; j < attrList.Count; ++j)
            {
                XmlAttribute attr = attrList[j];
                if (attr.Name == "race")
                {
                    _info.race = attr.InnerText;
                }
                else if (attr.Name == "element")
                {
                    _info.element = attr.InnerText;
                }
                else if (attr.Name == "weapon")
                {
                    _info.weapon = attr.InnerText;
                }
                else if (attr.Name == "fly")
                {
                    // Only the exact text "true" sets isFlying; "True" or "1" give false.
                    _info.isFlying = attr.InnerText == "true";
                }
                else if (attr.Name == "give_exp")
                {
                    // int.Parse gets no culture argument here, so it uses the current culture,
                    // unlike the float parses below, which use InvariantCulture.
                    _info.giveExp = int.Parse(attr.InnerText);
                }
                else if (attr.Name == "enter_skill")
                {
                    // Colon-separated ids become an int array in the same order, e.g. "3:7" gives
                    // {3, 7}. An empty attribute splits into one empty string, on which int.Parse
                    // throws.
                    string[] strTempList = attr.InnerText.Split(new char[] { ':' });
                    _info.arrEnterSkill = new int[strTempList.Length];
                    for (int k = 0; k < strTempList.Length; ++k)
                    {
                        _info.arrEnterSkill[k] = int.Parse(strTempList[k]);
                    }
                }
                else if (attr.Name == "loop_skill")
                {
                    string[] strTempList = attr.InnerText.Split(new char[] { ':' });
                    _info.arrLoopSkill = new int[strTempList.Length];
                    for (int k = 0; k < strTempList.Length; ++k)
                    {
                        _info.arrLoopSkill[k] = int.Parse(strTempList[k]);
                    }
                }
                else if (attr.Name == "passive_skill")
                {
                    string[] strTempList = attr.InnerText.Split(new char[] { ':' });
                    _info.arrPassiveSkill = new int[strTempList.Length];
                    for (int k = 0; k < strTempList.Length; ++k)
                    {
                        _info.arrPassiveSkill[k] = int.Parse(strTempList[k]);
                    }
                }
                else if (attr.Name == "open_skill")
                {
                    // Each open skill id gets a matching entry of -1 in a parallel level array of
                    // the same length.
                    string[] strTempList = attr.InnerText.Split(new char[] { ':' });
                    _info.arrOpenSkill = new int[strTempList.Length];
                    _info.arrOpenSkillLevel = new int[strTempList.Length];
                    for (int k = 0; k < strTempList.Length; ++k)
                    {
                        _info.arrOpenSkill[k] = int.Parse(strTempList[k]);
                        _info.arrOpenSkillLevel[k] = -1;
                    }
                }
                else
                {
                    // Any other info attribute is kept as raw text keyed by its name; a repeated
                    // name keeps the last value read.
                    _info.dicInfo[attr.Name] = attr.InnerText;
                }
            }
        }

        {
            // Each stat is a colon-separated float list parsed with InvariantCulture, so "1.5"
            // reads the same under any system locale; e.g. hp="100:150:200" gives fHp = {100, 150,
            // 200}.
            XmlNodeList nodeVarList = nodeFighter.SelectNodes("variable");
            for (int i = 0; i < nodeVarList.Count; ++i)
            {
                XmlAttributeCollection attrList = nodeVarList[i].Attributes;
                for (int j = 0; j < attrList.Count; ++j)
                {
                    XmlAttribute attr = attrList[j];
                    // Variable attributes not named in this chain are ignored; unlike info, there
                    // is no fallback dictionary for them.
                    if (attr.Name == "hp")
                    {
                        string[] strTempList = attr.InnerText.Split(new char[] { ':' });
                        _stat.fHp = new float[strTempList.Length];
                        for (int k = 0; k < strTempList.Length; ++k)
                        {
                            _stat.fHp[k] = float.Parse(strTempList[k], System.Globalization.CultureInfo.InvariantCulture);
                        }
                    }
                    else if(attr.Name == "speed")
                    {
                        string[] strTempList = attr.InnerText.Split(new char[] { ':' });
                        _stat.fSpeed = new float[strTempList.Length];
                        for (int k = 0; k < strTempList.Length; ++k)
                        {
                            _stat.fSpeed[k] = float.Parse(strTempList[k], System.Globalization.CultureInfo.InvariantCulture);
                        }
                    }
                    else if (attr.Name == "range")
                    {
                        string[] strTempList = attr.InnerText.Split(new char[] { ':' });
                        _stat.fMoveRange = new float[strTempList.Length];
                        for (int k = 0; k < strTempList.Length; ++k)
                        {
                            _stat.fMoveRange[k] = float.Parse(strTempList[k], System.Globalization.CultureInfo.InvariantCulture);
                        }
                    }
                    else if (attr.Name == "heal")
                    {
                        string[] strTempList = attr.InnerText.Split(new char[] { ':' });
                        _stat.fHeal = new float[strTempList.Length];
                        for (int k = 0; k < strTempList.Length; ++k)
                        {
                            _stat.fHeal[k] = float.Parse(strTempList[k], System.Globalization.CultureInfo.InvariantCulture);
                        }
                    }
                    else if (attr.Name == "ap")
                    {
                        string[] strTempList = attr.InnerText.Split(new char[] { ':' });
                        _stat.fAp = new float[strTempList.Length];
                        for (int k = 0; k < strTempList.Length; ++k)
                        {
                            _stat.fAp[k] = float.Parse(strTempList[k], System.Globalization.CultureInfo.InvariantCulture);
                        }
                    }
                    else if (attr.Name == "ap_max")
                    {
                        string[] strTempList = attr.InnerText.Split(new char[] { ':' });
                        _stat.fApMax = new float[strTempList.Length];
                        for (int k = 0; k < strTempList.Length; ++k)
                        {
                            _stat.fApMax[k] = float.Parse(strTempList[k], System.Globalization.CultureInfo.InvariantCulture);
                        }
                    }
                    else if (attr.Name == "dp")
                    {
                        string[] strTempList = attr.InnerText.Split(new char[] { ':' });
                        _stat.fDp = new float[strTempList.Length];
                        for (int k = 0; k < strTempList.Length; ++k)
                        {
                            _stat.fDp[k] = float.Parse(strTempList[k], System.Globalization.CultureInfo.InvariantCulture);
                        }
                    }
                    else if (attr.Name == "map")
                    {
                        string[] strTempList = attr.InnerText.Split(new char[] { ':' });
                        _stat.fMap = new float[strTempList.Length];
                        for (int k = 0; k < strTempList.Length; ++k)
                        {
                            _stat.fMap[k] = float.Parse(strTempList[k], System.Globalization.CultureInfo.InvariantCulture);
                        }
                    }
                    else if (attr.Name == "map_max")
                    {
                        string[] strTempList = attr.InnerText.Split(new char[] { ':' });
                        _stat.fMapMax = new float[strTempList.Length];
                        for (int k = 0; k < strTempList.Length; ++k)
                        {
                            _stat.fMapMax[k] = float.Parse(strTempList[k], System.Globalization.CultureInfo.InvariantCulture);
                        }
                    }
			        else if (attr.Name == "mdp")
			        {
				        string[] strTempList = attr.InnerText.Split(new char[] { ':' });
				        _stat.fMdp = new float[strTempList.Length];
				        for( int k=0; k<strTempList.Length; ++k )
				        {
					        _stat.fMdp[k] = float.Parse( strTempList[k] , System.Globalization.CultureInfo.InvariantCulture);
				        }
			        }
			        else if (attr.Name == "accuracy")
			        {
				        string[] strTempList = attr.InnerText.Split(new char[] { ':' });
				        _stat.fAccuracy = new float[strTempList.Length];
				        for( int k=0; k<strTempList.Length; ++k )
				        {
					        // Accuracy is scaled by 0.01 on load, so "90" is stored as 0.9.
					        _stat.fAccuracy[k] = float.Parse( strTempList[k] , System.Globalization.CultureInfo.InvariantCulture) * 0.01f;
				        }
			        }
			        else if (attr.Name == "critical")
			        {
				        string[] strTempList = attr.InnerText.Split(new char[] { ':' });
				        _stat.fCritical = new float[strTempList.Length];
				        for( int k=0; k<strTempList.Length; ++k )
				        {
					        _stat.fCritical[k] = float.Parse( strTempList[k] , System.Globalization.CultureInfo.InvariantCulture);
				        }
			        }
			        else if (attr.Name == "cri_rate")
			        {
				        string[] strTempList = attr.InnerText.Split(new char[] { ':' });
				        _stat.fCriticalRate = new float[strTempList.Length];
				        for( int k=0; k<strTempList.Length; ++k )
				        {
					        // cri_rate is scaled by 100 on load, so "0.05" is stored as 5.
					        _stat.fCriticalRate[k] = float.Parse( strTempList[k] , System.Globalization.CultureInfo.InvariantCulture)  * 100f;
				        }
			        }
                }
            }
        }
    }

    /// <summary>
    /// Builds _info.arrTrigger from the trigger children, then _info.arrSkills from the skill
    /// children, each skill with its growth table, main and keyed targets, and funcs. Array lengths
    /// equal the node counts, so a node with no such children gets empty arrays, not null.
    /// Attribute names must match exactly, and a parse failure throws and leaves _info partly
    /// filled.
    /// </summary>
    public static void load_skill_xml(ref _UnitInfo _info, XmlNode nodeFighter)
    {
        XmlNodeList nodeTriggerList = nodeFighter.SelectNodes("trigger");
        _info.arrTrigger = new _TriggerParam[nodeTriggerList.Count];
        for (int i = 0; i < nodeTriggerList.Count; ++i)
        {
            XmlNode nodeTrigger = nodeTriggerList[i];

            // Defaults are set before the attributes are read, so a trigger without open_level,
            // loop or idle gets 0, false, false and an empty param dictionary.
            _info.arrTrigger[i] = new _TriggerParam();

            _info.arrTrigger[i].openLevel = 0;
            _info.arrTrigger[i].isLoop = false;
            _info.arrTrigger[i].isIdle = false;
            _info.arrTrigger[i].param = new Dictionary<string, string>();

            XmlAttributeCollection attrList = nodeTrigger.Attributes;
            for (int j = 0; j < attrList.Count; ++j)
            {
                XmlAttribute attr = attrList[j];

                if (attr.Name == "id")
                {
                    _info.arrTrigger[i].id = attr.InnerText;
                }
                else if (attr.Name == "type")
                {
                    _info.arrTrigger[i].type = attr.InnerText;
                }
                else if (attr.Name == "op")
                {
                    _info.arrTrigger[i].op = attr.InnerText;
                }
                else if (attr.Name == "value")
                {
                    // Value entries stay strings, e.g. "a:b" gives {"a", "b"}.
                    string[] strTempList = attr.InnerText.Split(new char[] { ':' });
                    _info.arrTrigger[i].value = new string[strTempList.Length];
                    for (int k = 0; k < strTempList.Length; ++k)
                    {
                        _info.arrTrigger[i].value[k] = strTempList[k];
                    }
                }
                else if (attr.Name == "count")
                {
                    string[] strTempList = attr.InnerText.Split(new char[] { ':' });
                    _info.arrTrigger[i].fCount = new float[strTempList.Length];
                    for (int k = 0; k < strTempList.Length; ++k)
                    {
                        _info.arrTrigger[i].fCount[k] = float.Parse(strTempList[k], System.Globalization.CultureInfo.InvariantCulture);
                        // The comparison is exact, so only a parsed value of exactly -1 is
                        // replaced, and it becomes 100000000.
                        if (-1 == _info.arrTrigger[i].fCount[k])
                        {
                            _info.arrTrigger[i].fCount[k] = 100000000;
                        }
                    }
                    // The remaining count starts from the first entry after the replacement, e.g.
                    // "-1:5" gives fCount {100000000, 5} and fRemainCount 100000000.
                    _info.arrTrigger[i].fRemainCount = _info.arrTrigger[i].fCount[0];
                }
                else if (attr.Name == "delay")
                {
                    _info.arrTrigger[i].fDelay = float.Parse(attr.InnerText, System.Globalization.CultureInfo.InvariantCulture);
                }
                else if (attr.Name == "duration")
                {
                    _info.arrTrigger[i].fDuration = float.Parse(attr.InnerText, System.Globalization.CultureInfo.InvariantCulture);
                }
                else if (attr.Name == "coolTime")
                {
                    string[] strTempList = attr.InnerText.Split(new char[] { ':' });
                    _info.arrTrigger[i].fCoolTime = new float[strTempList.Length];
                    for (int k = 0; k < strTempList.Length; ++k)
                    {
                        _info.arrTrigger[i].fCoolTime[k] = float.Parse(strTempList[k], System.Globalization.CultureInfo.InvariantCulture);
                    }
                    // The current cool time starts at the first entry, e.g. "4:3" gives fCoolTime
                    // {4, 3} and fCurCoolTime 4.
                    _info.arrTrigger[i].fCurCoolTime = _info.arrTrigger[i].fCoolTime[0];
                }
                else if (attr.Name == "open_level")
                {
                    // Trigger open levels are stored one lower than written, so open_level="1"
                    // becomes 0, the same as the default; skill open levels further down are
                    // stored as written.
                    _info.arrTrigger[i].openLevel = int.Parse(attr.InnerText) - 1;
                }
                else if (attr.Name == "skill")
                {
                    _info.arrTrigger[i].nSkill = int.Parse(attr.InnerText);
                }
                else if (attr.Name == "loop")
                {
                    // bool.Parse accepts "true" or "false" in any letter case and throws on
                    // anything else, unlike the exact "true" comparisons used for fly, active and
                    // passive.
                    _info.arrTrigger[i].isLoop = bool.Parse(attr.InnerText);
                }
                else if (attr.Name == "idle")
                {
                    _info.arrTrigger[i].isIdle = bool.Parse(attr.InnerText);
                }
                else if (attr.Name == "exec")
                {
                    _info.arrTrigger[i].execute = attr.InnerText;
                }
                else
                {
                    // Unrecognised trigger attributes are kept as raw text keyed by name.
                    _info.arrTrigger[i].param[attr.Name] = attr.InnerText;
                }
            }
        }

        // These are reset once, before the skill loop. Any skill with active="true" sets
        // activeSkill to its own index, so the last such skill wins, and with none activeSkill
        // stays 0. Every touch attribute overwrites activeTouch, so the last one read decides.
        _info.activeTouch = false;
        _info.activeSkill = 0;
        //!<.스킬 정보 로드
        XmlNodeList nodeSkillList = nodeFighter.SelectNodes("skill");
        _info.arrSkills = new _AgentSkill[nodeSkillList.Count];
        for (int i = 0; i < nodeSkillList.Count; ++i)
        {
            XmlNode nodeSkill = nodeSkillList[i];
            // The id falls back to "1" when a skill has no id attribute, so two such skills end up
            // with the same id.
            string id = "1";

            _info.arrSkills[i] = new _AgentSkill();

            _info.arrSkills[i].openLevel = 0;
            _info.arrSkills[i].fExecuteDelay = 0f;
            XmlAttributeCollection attrList = nodeSkill.Attributes;
            for (int j = 0; j < attrList.Count; ++j)
            {
                XmlAttribute attr = attrList[j];
                if (attr.Name == "id")
                {
                    id = attr.InnerText;
                }
                else if (attr.Name == "coolTime")
                {
                    _info.arrSkills[i].fCoolTime = float.Parse(attr.InnerText, System.Globalization.CultureInfo.InvariantCulture);
                }
                else if (attr.Name == "open_level")
                {
                    _info.arrSkills[i].openLevel = int.Parse(attr.InnerText);
                }
                else if (attr.Name == "price")
                {
                    _info.arrSkills[i].price = int.Parse(attr.InnerText);
                }
                else if (attr.Name == "max_level")
                {
                    _info.arrSkills[i].maxLevel = int.Parse(attr.InnerText);
                }
                else if (attr.Name == "gain_exp")
                {
                    _info.arrSkills[i].gainExp = int.Parse(attr.InnerText);
                }
                else if (attr.Name == "element")
                {
                    _info.arrSkills[i].element = attr.InnerText;
                }
                else if (attr.Name == "weapon")
                {
                    _info.arrSkills[i].weapon= attr.InnerText;
                }
                else if (attr.Name == "motion")
                {
                    // motion keeps the split strings as they are, while motion_rate, motion_delay,
                    // motion_sound and rate parse each entry into a number.
                    _info.arrSkills[i].motion = attr.InnerText.Split(new char[] { ':' });
                }
                else if (attr.Name == "motion_rate")
                {
                    string[] strTempList = attr.InnerText.Split(new char[] { ':' });
                    _info.arrSkills[i].motionRate = new float[strTempList.Length];
                    for (int k = 0; k < strTempList.Length; ++k)
                    {
                        _info.arrSkills[i].motionRate[k] = float.Parse(strTempList[k], System.Globalization.CultureInfo.InvariantCulture);
                    }
                }
                else if (attr.Name == "motion_delay")
                {
                    string[] strTempList = attr.InnerText.Split(new char[] { ':' });
                    _info.arrSkills[i].motionDelay = new float[strTempList.Length];
                    for (int k = 0; k < strTempList.Length; ++k)
                    {
                        _info.arrSkills[i].motionDelay[k] = float.Parse(strTempList[k], System.Globalization.CultureInfo.InvariantCulture);
                    }
                }
                else if (attr.Name == "motion_sound")
                {
                    string[] strTempList = attr.InnerText.Split(new char[] { ':' });
                    _info.arrSkills[i].motionSound = new int[strTempList.Length];
                    for (int k = 0; k < strTempList.Length; ++k)
                    {
                        _info.arrSkills[i].motionSound[k] = int.Parse(strTempList[k]);
                    }
                }
                else if (attr.Name == "rate")
                {
                    string[] strTempList = attr.InnerText.Split(new char[] { ':' });
                    _info.arrSkills[i].rate = new int[strTempList.Length];
                    for (int k = 0; k < strTempList.Length; ++k)
                    {
                        _info.arrSkills[i].rate[k] = int.Parse(strTempList[k]);
                    }
                }
                else if (attr.Name == "no_rate")
                {
                    _info.arrSkills[i].noRateSkill = int.Parse(attr.InnerText);
                }
                else if (attr.Name == "cri_effect")
                {
                    _info.arrSkills[i].criEffect = attr.InnerText;
                }
                else if (attr.Name == "exec")
                {
                    _info.arrSkills[i].execFunc = attr.InnerText;
                }
                else if (attr.Name == "launcher")
                {
                    _info.arrSkills[i].launcher = attr.InnerText;
                }
                else if (attr.Name == "bullet")
                {
                    _info.arrSkills[i].bullet = attr.InnerText;
                }
                else if (attr.Name == "exec_delay")
                {
                    _info.arrSkills[i].fExecuteDelay = float.Parse(attr.InnerText, System.Globalization.CultureInfo.InvariantCulture);
                }
                else if (attr.Name == "no_target")
                {
                    _info.arrSkills[i].skillForNoTarget = int.Parse(attr.InnerText);
                }
                else if (attr.Name == "active")
                {
                    if (attr.InnerText == "true")
                    {
                        _info.activeSkill = i;
                    }
                }
                else if (attr.Name == "touch")
                {
                    _info.activeTouch = bool.Parse(attr.InnerText);
                }
                else if (attr.Name == "passive")
                {
                    _info.arrSkills[i].isPassive = attr.InnerText == "true";
                }
            }

            // index records the skill's position in arrSkills, which follows the order of the
            // skill nodes under nodeFighter.
            _info.arrSkills[i].id = id;
            _info.arrSkills[i].index = i;
            // skill lv up
            {
                // Growth nodes are selected from nodeFighter, not nodeSkill, so each skill gets
                // its own dictionary built from the same fighter-level growth entries.
                XmlNodeList growList = nodeFighter.SelectNodes("growth");
                _info.arrSkills[i].growth = new Dictionary<string, float[]>();
                for (int j = 0; j < growList.Count; ++j)
                {
                    XmlAttributeCollection list = growList[j].Attributes;
                    for (int k = 0; k < list.Count; ++k)
                    {
                        XmlAttribute attr = list[k];
                        // Each growth attribute becomes a float list keyed by its name; if the
                        // same name appears in several growth nodes, the last list read is kept.
                        string[] strTempList = attr.InnerText.Split(new char[] { ':' });
                        float[] values = new float[strTempList.Length];
                        // This branch parses the same way as the default branch below; accuracy
                        // here is not scaled by 0.01 the way it is in load_unit_info_xml.
                        if (attr.Name == "dp" || attr.Name == "mdp" || attr.Name == "accuracy" )
                        {
                            for (int h = 0; h < strTempList.Length; ++h)
                            {
                                values[h] = float.Parse(strTempList[h], System.Globalization.CultureInfo.InvariantCulture);
                            }
                            _info.arrSkills[i].growth[attr.Name] = values;

                        }
                        else if ( attr.Name == "cri_rate" )
                        {
                            // cri_rate growth entries are multiplied by 100, e.g. "0.02" becomes
                            // 2, the same scaling as the cri_rate stat.
                            for (int h = 0; h < strTempList.Length; ++h)
                            {
                                values[h] = float.Parse(strTempList[h], System.Globalization.CultureInfo.InvariantCulture) * 100f;
                            }
                            _info.arrSkills[i].growth[attr.Name] = values;
                        }
                        else
                        {
                            for (int h = 0; h < strTempList.Length; ++h)
                            {
                                values[h] = float.Parse(strTempList[h], System.Globalization.CultureInfo.InvariantCulture);
                            }
                            _info.arrSkills[i].growth[attr.Name] = values;
                        }
                    }
                }
            }

            // target load
            {
                // Each target starts with isGround true, and isFly, isMove, mySide and
                // isKeepTarget false; type, nCount and fRx stay unset unless their attributes
                // exist.
                XmlNodeList nodeTargetList = nodeSkill.SelectNodes("target");
                _info.arrSkills[i].targets = new Dictionary<string, _TargetParam>();
                for (int j = 0; j < nodeTargetList.Count; ++j)
                {
                    XmlNode nodeTarget = nodeTargetList[j];

                    _TargetParam sTarget = new _TargetParam();
                    sTarget.isFly = false;
                    sTarget.isGround = true;
                    sTarget.isMove = false;
                    sTarget.mySide = false;
                    sTarget.key = string.Empty;
                    sTarget.param = new Dictionary<string, string[]>();
                    sTarget.isKeepTarget = false;

                    // A target with no id, or with id "0", becomes mainTarget; the others go into
                    // targets by id. A repeated id, or several targets without an id, keep the
                    // last one read.
                    string key = "0";

                    XmlAttributeCollection attrTargetList = nodeTarget.Attributes;
                    for (int k = 0; k < attrTargetList.Count; ++k)
                    {
                        XmlAttribute attr = attrTargetList[k];

                        if (attr.Name == "id")
                        {
                            key = attr.InnerText;
                        }
                        else if (attr.Name == "type")
                        {
                            sTarget.type = attr.InnerText.Split(new char[] { ':' });
                        }
                        else if (attr.Name == "count")
                        {
                            string[] strTempList = attr.InnerText.Split(new char[] { ':' });
                            sTarget.nCount = new int[strTempList.Length];
                            for (int h = 0; h < strTempList.Length; ++h)
                            {
                                sTarget.nCount[h] = int.Parse(strTempList[h]);
                                // A count of -1 becomes 1000 here, not the 100000000 used for
                                // trigger counts.
                                if (-1 == sTarget.nCount[h])
                                {
                                    sTarget.nCount[h] = 1000;
                                }
                            }
                        }
                        else if (attr.Name == "fly")
                        {
                            sTarget.isFly = bool.Parse(attr.InnerText);
                        }
                        else if (attr.Name == "ground")
                        {
                            sTarget.isGround = bool.Parse(attr.InnerText);
                        }
                        else if (attr.Name == "move")
                        {
                            sTarget.isMove = bool.Parse(attr.InnerText);
                        }
                        else if (attr.Name == "keep")
                        {
                            sTarget.isKeepTarget = bool.Parse(attr.InnerText);
                        }
                        else if (attr.Name == "side")
                        {
                            // Only side="my" sets mySide; any other text leaves it false.
                            sTarget.mySide = attr.InnerText == "my";
                        }
                        else if (attr.Name == "rx")
                        {
                            string[] strTempList = attr.InnerText.Split(new char[] { ':' });
                            sTarget.fRx = new float[strTempList.Length];
                            for (int h = 0; h < strTempList.Length; ++h)
                            {
                                sTarget.fRx[h] = float.Parse(strTempList[h], System.Globalization.CultureInfo.InvariantCulture);
                            }
                        }
                        else if (attr.Name == "key")
                        {
                            sTarget.key = attr.InnerText;
                        }
                        else
                        {
                            // Unrecognised target attributes are kept as split string arrays keyed
                            // by attribute name.
                            sTarget.param[attr.Name] = attr.InnerText.Split(new char[] { ':' });
                        }
                    }
                    sTarget.id = key;
                    if (key == "0")
                    {
                        _info.arrSkills[i].mainTarget = sTarget;
                    }
                    else
                    {
                        _info.arrSkills[i].targets[key] = sTarget;
                    }
                }
            }

            // func load
            {
                XmlNodeList nodeFuncList = nodeSkill.SelectNodes("func");
                _info.arrSkills[i].funcs = new Dictionary<string, _FuncParam>();
                for (int j = 0; j < nodeFuncList.Count; ++j)
                {
                    XmlNode nodeFunc = nodeFuncList[j];

                    _FuncParam sTarget = new _FuncParam();
                    sTarget.param = new Dictionary<string, string[]>();

                    // A func without an id gets key "1", and a func with a key already in the
                    // dictionary replaces the earlier one.
                    string key = "1";

                    XmlAttributeCollection attrFuncList = nodeFunc.Attributes;
                    for (int k = 0; k < attrFuncList.Count; ++k)
                    {
                        XmlAttribute attr = attrFuncList[k];
                        if (attr.Name == "id")
                        {
                            key = attr.InnerText;
                        }
                        else if (attr.Name == "type")
                        {
                            sTarget.type = attr.InnerText;
                        }
                        else
                        {
                            sTarget.param[attr.Name] = attr.InnerText.Split(new char[] { ':' });
                        }
                    }
                    sTarget.id = key;
                    _info.arrSkills[i].funcs[key] = sTarget;
                }
            }
        }
    }

    /// <summary>
    /// Calls pause or resume on each unit currently in s_listBullet; through update_speed, each
    /// call drives that unit's speed to 0 or back to its current timeScale.
    /// </summary>
    public static void set_game_pause_bullet(bool _pause)
    {
        if (_pause)
        {
            for (int i = 0; i < s_listBullet.Count; ++i)
            {
                s_listBullet[i].pause();
            }
        }
        else
        {
            for (int i = 0; i < s_listBullet.Count; ++i)
            {
                s_listBullet[i].resume();
            }
        }
    }

    /// <summary>
    /// The effective scale is the base scale times the global game speed, e.g. base 1.25 with game
    /// speed 2 gives 2.5. The setter stores only the base, then passes the combined value to
    /// _set_speed and to every tween tagged m_tagTween, so both follow the new value at once.
    /// </summary>
    public float timeScale {
        get { return m_baseTimeScale * KgGameLogic.get_game_speed(); }
        protected set {
            m_baseTimeScale = value;
            float result = timeScale;
            _set_speed(result);
            Helper.tween_time_scale(m_tagTween, result, true);
        }
    }

    public bool is_dead() { return m_isDied; }

    /// <summary>
    /// Awake runs before the first OnEnable, so the tween tag exists before enable_unit retimes
    /// tweens with it.
    /// </summary>
    void Awake() { init_unit(); }

    /// <summary>
    /// OnEnable runs on every activation, including reuse from a pool, so each reuse starts with
    /// scale 1 and cleared flags.
    /// </summary>
    void OnEnable() { enable_unit(); }

    void OnDisable() { disable_unit(); }

    protected void init_unit()
    {
        m_tagTween = KgGameLogic.generate_tween_tag();
    }

    protected void enable_unit()
    {
        // Assigning through the property resets the base to 1 and applies it right away, so any
        // add_speed factors from an earlier activation are dropped.
        timeScale = 1f;
        m_isDied = false;
        m_isNeutralized = false;
        m_isReleased = false;
    }

    protected void disable_unit()
    {
        // Kills tweens that target the transform and any that carry this unit's tag, so nothing
        // keeps animating the object while it is disabled or pooled.
        transform.DOKill();
        DOTween.Kill(m_tagTween);
    }

    /// <summary>
    /// Multiplies the base, e.g. base 1 with add_speed(1.5) gives 1.5, and game speed 2 then yields
    /// timeScale 3. sub_speed(1.5) divides the base back to 1, so paired calls with the same factor
    /// cancel up to float rounding, and repeated calls stack multiplicatively.
    /// </summary>
    public void add_speed(float _timeScale)
    {
        m_baseTimeScale *= _timeScale;
        float result = timeScale;
        _set_speed(result);
        Helper.tween_time_scale(m_tagTween, result, true);
    }
    
    /// <summary>
    /// Receives each new combined scale; the base version does nothing.
    /// </summary>
    protected virtual void _set_speed(float _timeScale) { }

    public void sub_speed(float _timeScale)
    {
        m_baseTimeScale /= _timeScale;
        float result = timeScale;
        _set_speed(result);
        Helper.tween_time_scale(m_tagTween, result, true);
    }

    /// <summary>
    /// Applies a factor on top of the current timeScale without storing it in the base: 0 pushes 0,
    /// and 1 pushes the unchanged timeScale. The next add_speed, sub_speed or timeScale assignment
    /// replaces whatever this pushed.
    /// </summary>
    public void update_speed(float _timeScale)
    {
        _timeScale *= timeScale;
        _set_speed(_timeScale);
        Helper.tween_time_scale(m_tagTween, _timeScale, true);
    }

    /// <summary>
    /// The subclass hook runs first, then the subclass speed and the tagged tweens go to 0; the
    /// base scale is kept, so resume can restore it.
    /// </summary>
    public void pause()
    {
        _pause();
        update_speed(0f);
    }

    protected virtual void _pause() { }

    /// <summary>
    /// Reapplies the current timeScale, which includes any game speed change made while the unit
    /// was paused.
    /// </summary>
    public void resume()
    {
        _resume();
        update_speed(1f);
    }

    protected virtual void _resume() { }

    /// <summary>
    /// Runs at most once per activation, since only enable_unit clears m_isReleased again. A pooled
    /// unit goes back to PrefabPool, with the delay passed to the pool. If no pool instance exists,
    /// the object is neither returned nor destroyed, although the flag is already set. An unpooled
    /// unit is destroyed after co_release's wait.
    /// </summary>
    public void release(float _delay = 0f)
    {
        if (m_isReleased)
            return;

        m_isReleased = true;

        if (string.Empty != m_prefabType)
        {
            if (null != PrefabPool.instance())
            {
                PrefabPool.instance().return_to_pool(m_prefabType, gameObject, _delay);
            }
        }
        else
        {
            StartCoroutine(co_release(_delay));
        }
    }

    /// <summary>
    /// The wait runs in this unit's time and holds during a game pause or neutralization, so the
    /// real delay before Destroy can be longer than _delay seconds.
    /// </summary>
    IEnumerator co_release(float _delay)
    {
        yield return StartCoroutine(co_wait_for_time(_delay));

        Destroy(gameObject);
    }

    /// <summary>
    /// First waits out any game pause, and any neutralization unless _isHighPriority is set, then
    /// counts _time down once per frame. High-priority waits scale by game speed only, and normal
    /// waits by this unit's timeScale; e.g. _time 1 with timeScale 2 ends after about 0.5 s of real
    /// time. With _time 0 and nothing holding it, it finishes without yielding a frame.
    /// </summary>
    public IEnumerator co_wait_for_time(float _time = 0f, bool _isHighPriority = false)
    {
        while (KgGameLogic.is_game_paused() || (m_isNeutralized && !_isHighPriority))
        {
            yield return null;
        }

        while (0f < _time)
        {
            // The frame is yielded before subtracting, so any positive _time waits at least one
            // frame.
            yield return null;
            if (_isHighPriority)
            {
                _time -= Time.deltaTime * KgGameLogic.get_game_speed();
            }
            else
            {
                _time -= Time.deltaTime * timeScale;
            }

            // This check runs after every subtraction, so a pause or neutralization that starts
            // mid-countdown also stops the clock.
            while (KgGameLogic.is_game_paused() || (m_isNeutralized && !_isHighPriority))
            {
                yield return null;
            }
        }
    }

    /// <summary>
    /// Returns whether the target lies strictly inside an axis-aligned ellipse around this unit's
    /// localPosition, ignoring z; r2x and r2y are squared radii. E.g. offset (3, 2) with r2x 16 and
    /// r2y 9 gives 9/16 + 4/9 ≈ 1.007, so the result is false. _posTarget must be in the same
    /// parent space as localPosition.
    /// </summary>
    public bool check_area(Vector3 _posTarget, float r2x, float r2y)
    {
        float cx = transform.localPosition.x - _posTarget.x;
        float cy = transform.localPosition.y - _posTarget.y;
        float result = cx * cx / r2x + cy * cy / r2y;

        return result < 1f;
    }
    
    /// <summary>
    /// The same squared-radius ellipse test, centred on _posMy instead of this unit's
    /// localPosition.
    /// </summary>
    protected bool check_area(Vector3 _posMy, Vector3 _posTarget, float r2x, float r2y)
    {
        float cx = _posMy.x - _posTarget.x;
        float cy = _posMy.y - _posTarget.y;
        float result = cx * cx / r2x + cy * cy / r2y;

        return result < 1f;
    }

    /// <summary>
    /// Takes a plain radius from target.fRx and squares it here. The entry is chosen by m_nLevel,
    /// clamped to the last index, and the y radius is 0.75 of the x radius; e.g. fRx {100, 120,
    /// 150} at level 5 uses 150 and 112.5. fRx comes only from an rx attribute and is otherwise
    /// unset.
    /// </summary>
    protected bool check_area(Vector3 _posTarget,ref _TargetParam target)
    {
        float cx = transform.localPosition.x - _posTarget.x;
        float cy = transform.localPosition.y - _posTarget.y;
        int tLv = target.fRx.Length - 1;
        if (tLv > m_nLevel)
            tLv = m_nLevel;
        float rx = target.fRx[tLv];
        float ry = rx * 0.75f;
        float result = (cx * cx) / (rx * rx) + (cy * cy) / (ry * ry);
        return result < 1f;
    }
}
