/*
 * Base behaviour for a battlefield unit built on KgUnit: Spine animation, health, attacker
 * bookkeeping, skill triggers, target searches and damage, for agents kept in three static
 * registries of towers, allies and enemies. The Unity lifecycle wires it up: Awake caches skeleton
 * data, OnEnable resets stats and builds the idle and trigger states, and OnDisable tears down
 * states, tweens and attacker links. While the game runs, Update ticks the sequence and passive
 * state managers, and co_state_trigger polls trigger conditions each frame. A skill resolves
 * targets through get_skill_target and the tower, warrior or monster gatherers, then calc_damage
 * rolls a value and calls damage on the target, which updates HP, hands out experience and runs
 * the death path. Level-dependent data arrays are read at m_nLevel clamped to their last entry,
 * and the empty virtual methods are hooks for derived classes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Spine.Unity;
using Spine;

public class Agent : KgUnit
{
    /// <summary>
    /// Tints used by co_damaged: the brighter red is set first and the darker red one step later,
    /// before the skeleton goes back to white.
    /// </summary>
    protected static Color COLOR_DAMAGE = new Color(0.75f, 0.0f, 0.0f, 1.0f);
    protected static Color COLOR_DAMAGE2 = new Color(0.5f, 0.0f, 0.0f, 1.0f);

    public static float s_fDelayBetweenLaunchers = 0.125f;
    protected static Color32 s_colorAreaActivated = new Color32(0xff, 0x1e, 0x35, 0x86);

    public bool m_isAttackInTheAir;

    protected static int[] s_expLevel = { 100, 220, 370, 570, 820, 1140, 1470, 1870, 2370 };
    protected static int[] s_expPerTowerLevel = { 100, 300, 800, 2000, 3500, 5000, 7000, 9000, 12000 };

    protected static Vector2[] s_posY = {
        new Vector2(30.0f, 12.0f),
        new Vector2(34.0f, -16.0f),
        new Vector2(38.0f, 16.0f),
        new Vector2(44.0f, 0.0f),
        new Vector2(38.0f, -20.0f),
        new Vector2(64.0f, 0.0f),
        new Vector2(58.0f, 6.0f),
        new Vector2(60.0f, -18.0f)
    };
    /// <summary>
    /// Fill image of the health bar; its parent is the whole bar, which update_hp, enable_agent and
    /// dead show or hide.
    /// </summary>
    public Transform m_progBG;
    
    public GameObject m_shadow;
    public Transform m_back;
    public Transform m_unit;
    public Transform m_effect;
    public Transform m_front;
    public SkeletonAnimation m_skeletonUnit;
    public MeshRenderer m_meshUnit;
    public Launcher[] m_launchers;
    /// <summary>
    /// The looping source is stopped on pause and on disable, restarted on resume only while sound
    /// is on, and its pitch follows the speed set in _set_speed.
    /// </summary>
    public AudioSource m_audioSourceLoop;
    public AudioSource m_audioSource;
    /// <summary>
    /// _co_dead plays the first clip as the death sound, but only when the array has more than one
    /// entry.
    /// </summary>
    public AudioClip[] m_audioClip;
    public Button m_btnTower;
    [HideInInspector]
    public Button m_btnSite
    {
        get;
        set;
    }

    /// <summary>
    /// When a target search finds a monster with this flag set, the search clears its m_isInvisible
    /// and tints it white. Towers skip monsters whose m_isInvisible is still set.
    /// </summary>
    public bool m_isInvisibleToTower = false;
    protected bool m_isInvisible = false;
    /// <summary>
    /// The immunity flags are read on the attacking agent in calc_damage. m_immuneMagic stops "map"
    /// and "amap" damage, and m_immunePhysic stops every other kind.
    /// </summary>
    public bool m_immunePhysic = false;
    public bool m_immuneMagic = false;
    /// <summary>
    /// Index into a skill's growth arrays, used directly without clamping in search_target and
    /// calc_damage.
    /// </summary>
    [HideInInspector] public int m_nGrowthLevel;
    [HideInInspector] public int m_nExp;
    /// <summary>
    /// Unattackable agents are skipped by every target search and by the self-destruct blast, and
    /// update_attacker drops them; enable_agent clears the flag.
    /// </summary>
    [HideInInspector] public bool m_isUnAttackable;
    /// <summary>
    /// set_target and add_attacker compare sides so that a unit never targets or registers its own
    /// side; side 1 takes the monster branch of co_dead.
    /// </summary>
    [HideInInspector] public int m_side;
    [HideInInspector] public int m_grade = 1;
    /// <summary>
    /// Local offset of the "d_pos" child of m_unit, or zero when that child is absent; hit effects
    /// are placed here and get_damage_pos mirrors it by facing.
    /// </summary>
    [HideInInspector] public Vector3 m_posDamage;
    [HideInInspector] public _UnitInfo m_unitInfo;
    [HideInInspector] public _UnitStat m_unitStat;
    [HideInInspector] public string m_strDataKey = string.Empty;
    [HideInInspector] public _UnitCurStat m_curData;
    /// <summary>
    /// m_curRate.fAttackRangeP scales and fAttackRange adds to each search radius before the
    /// ellipse test.
    /// </summary>
    [HideInInspector] public _UnitCurStatRate m_curRate = new _UnitCurStatRate();
    [HideInInspector] public Dictionary<int, _UnitCurStatRate> m_skillBuff = new Dictionary<int, _UnitCurStatRate>();

    /// <summary>
    /// HP stays in 0..m_fMaxHp after add_hp, add_hp_p and update_hp; damage subtracts first and
    /// leaves the clamping to update_hp.
    /// </summary>
    protected float m_fHp;
    protected float m_fMaxHp;
    protected E_ATTACK_TYPE m_attackType;
    
    private SkeletonData m_skeletonData;
    /// <summary>
    /// The sequence manager runs one main coroutine at a time (idle, attack, move_back), the
    /// trigger manager runs co_state_trigger, and the passive manager holds the skills added by
    /// add_passive_skill.
    /// </summary>
    protected KgStateManager m_stateSequence = new KgStateManager();
    protected KgStateManager m_stateTrigger = new KgStateManager();
    protected KgStatePassiveManager m_statePassive = new KgStatePassiveManager();

    /// <summary>
    /// True while the delayed tween from start_cool_time is running.
    /// </summary>
    protected bool m_isCoolTime;
    protected Tween m_tweenCoolTime;
    /// <summary>
    /// Current opponent. When this unit's type is below TOWER, set_target also registers it in the
    /// target's m_listAttacker, and release_attacker and disable_agent undo that link.
    /// </summary>
    protected Agent m_target;
    /// <summary>
    /// While set, calc_damage deals nothing and damage takes nothing, so the unit can neither hit
    /// nor be hit.
    /// </summary>
    protected bool m_isInvinsible;

    protected Tween m_tweenMove;
    
    protected bool m_isMovePaused;
    /// <summary>
    /// Position at the previous update_dir call; m_vDirection is the normalized move made since
    /// then.
    /// </summary>
    protected Vector3 m_vOldPos;
    protected Vector3 m_vDirection;

    /// <summary>
    /// Home point: check_attacker walks the unit back here when it has nothing to fight, and
    /// check_barrack_area measures from it.
    /// </summary>
    [HideInInspector] public Vector3 m_vStandByPos;
    protected Vector3 m_vLookAt;

    /// <summary>
    /// Queue of skill ids read from the front by get_next_skill_id. Enter skills seed it in _Start,
    /// non-loop triggers push to its front, and arrLoopSkill refills it when empty.
    /// </summary>
    protected List<int> m_listSkillLoop = new List<int>();
    protected RandomDewdney m_rand = new RandomDewdney();

    /// <summary>
    /// Opposing agents that targeted this unit from within its first move range; add_attacker keeps
    /// it free of duplicates and of same-side agents.
    /// </summary>
    protected List<Agent> m_listAttacker = new List<Agent>();
    /// <summary>
    /// Static registries shared by all agents, walked by set_game_pause, get_target_tower,
    /// get_target_warrior and the self-destruct blast in damage.
    /// </summary>
    public static List<Agent> s_listTower = new List<Agent>();
    public static List<Agent> s_listAlly = new List<Agent>();
    public static List<Agent> s_listEnemy = new List<Agent>();

    protected float m_targetDirectionX = 10000.0f;
    /// <summary>
    /// Facing, 1 for right and -1 for left. set_direction sets it and mirrors m_unit, and
    /// get_damage_pos uses it to flip the damage offset.
    /// </summary>
    protected float m_fDirection = 1.0f;
    protected int m_idSite = -1;
    protected Vector3 m_orgScale;
    /// <summary>
    /// Name of the idle animation. co_state_idle loops it, and play_ani queues it after a one-shot
    /// animation.
    /// </summary>
    public string m_idle = "idle";

    public TowerProc.eTowerType m_towerType = TowerProc.eTowerType.eTYPE_NONE;
    [HideInInspector] public bool m_isSimulate = false;
    /// <summary>
    /// Divisors of the ellipse test in check_area(Vector3) and check_barrack_area. Separate x and y
    /// values let the area be wider than it is tall.
    /// </summary>
    protected float m_areaXrp;
    protected float m_areaYrp;

    /// <summary>
    /// A unit counts as valid only when it exists and is not dead.
    /// </summary>
    public static bool is_valid(Agent warTarget)
    {
        if (null == warTarget || warTarget.is_dead())
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// OnBuffUI is called every unpaused Update and cleared on enable. OnBuff is called at the
    /// start of every accepted damage call, and enable_agent points it at init_buff.
    /// </summary>
    public BuffDelegate OnBuffUI;
    public BuffDelegate OnBuff;

    /// <summary>
    /// Pauses or resumes every registered tower, ally and enemy; units in none of the three lists
    /// are left untouched.
    /// </summary>
    public static void set_game_pause(bool _pause)
    {
        if (true == _pause)
        {
            for (int i = 0; i < s_listTower.Count; ++i)
            {
                s_listTower[i].pause();
            }

            for (int i = 0; i < s_listAlly.Count; ++i)
            {
                s_listAlly[i].pause();
            }

            for (int i = 0; i < s_listEnemy.Count; ++i)
            {
                s_listEnemy[i].pause();
            }            
        }
        else
        {
            for (int i = 0; i < s_listTower.Count; ++i)
            {
                s_listTower[i].resume();
            }

            for (int i = 0; i < s_listAlly.Count; ++i)
            {
                s_listAlly[i].resume();
            }

            for (int i = 0; i < s_listEnemy.Count; ++i)
            {
                s_listEnemy[i].resume();
            }
        }
    }

    public float get_max_hp()
    {
        return m_fMaxHp;
    }

    public float get_hp()
    {
        return m_fHp;
    }

    /// <summary>
    /// Healing a unit already at full HP returns false and changes nothing. Otherwise the value is
    /// added and clamped, e.g. max 100, hp 90, +20 gives 110, clamped to 100, returning true.
    /// Negative values always apply, down to 0.
    /// </summary>
    public bool add_hp(float _hp)
    {
        if (0.0f < _hp && m_fHp == m_fMaxHp)
        {
            return false;
        }

        m_fHp += _hp;
        if (m_fHp > m_fMaxHp)
        {
            m_fHp = m_fMaxHp;
        }

        if (m_fHp < 0.0f)
        {
            m_fHp = 0.0f;
        }

        return true;
    }

    /// <summary>
    /// Same as add_hp, but _hp is a fraction of max HP: with max 200 and _hp 0.25 the unit gains
    /// 50.
    /// </summary>
    public bool add_hp_p(float _hp)
    {
        if (0.0f < _hp && m_fHp == m_fMaxHp)
        {
            return false;
        }

        m_fHp += (m_fMaxHp * _hp);
        if (m_fHp > m_fMaxHp)
        {
            m_fHp = m_fMaxHp;
        }

        if (m_fHp < 0.0f)
        {
            m_fHp = 0.0f;
        }

        return true;
    }

    public _UnitCurStat get_data()
    {
        return m_curData;
    }
    /// <summary>
    /// co_state_idle sets this false and the base co_state_attack sets it true.
    /// </summary>
    public bool isReadyToFight { get; protected set; }

    public int get_id_site()
    {
        return m_idSite;
    }

    private void Awake()
    {
        _Awake();
    }

    /// <summary>
    /// Runs init_unit, seeds the unit's own RNG, remembers the skeleton's scale and the damage
    /// offset, and caches the skeleton data for animation lookups.
    /// </summary>
    protected void _Awake()
    {
        init_unit();

        // UnityEngine.Random.Range with ints excludes the upper bound, so both random seeds fall
        // in 1001..65534.
        m_rand.init(UnityEngine.Random.Range(1001, 65535), 9999, (uint)UnityEngine.Random.Range(1001, 65535), 10000);

        // The original scale is restored after the shrink in co_damaged and on every enable.
        m_orgScale = m_skeletonUnit.transform.localScale;

        Transform tr = m_unit.Find("d_pos");
        if (tr != null)
        {
            m_posDamage = tr.localPosition;
        }
        else
        {
            m_posDamage = Vector3.zero;
        }

        if (m_skeletonUnit != null)
        {
            // Cached so that play_ani, set_ani and co_dead can look up animation durations without
            // reloading the asset.
            m_skeletonData = m_skeletonUnit.skeletonDataAsset.GetSkeletonData(true);
        }
    }

    private void Start()
    {
        _Start();
    }

    /// <summary>
    /// Subscribes to Spine events, which start coroutines through handle_spine_event, and queues
    /// the unit's enter skills so they run before any loop skill.
    /// </summary>
    protected void _Start()
    {
        if (m_skeletonUnit != null && m_skeletonUnit.state != null)
        {
            m_skeletonUnit.state.Event += handle_spine_event;

            // Enter skills go in before get_next_skill_id first runs; it only refills from
            // arrLoopSkill once this queue is empty.
            if (m_unitInfo.arrEnterSkill != null && (m_unitInfo.arrEnterSkill.Length > 0))
            {
                for (int i = 0, nSize = m_unitInfo.arrEnterSkill.Length; i < nSize; ++i)
                {
                    m_listSkillLoop.Add(m_unitInfo.arrEnterSkill[i]);
                }
            }

            m_skeletonUnit.skeleton.SetSlotsToSetupPose();
        }
    }

    private void Update()
    {
        // Nothing ticks while the game is paused or the unit is stunned or frozen. The trigger
        // manager is not ticked here; start_state updates it once to start its loop.
        if (KgGameLogic.is_game_paused() || m_isNeutralized)
        {
            return;
        }

        m_stateSequence.update_state();
        m_statePassive.update_state();

        if (OnBuffUI != null)
        {
			OnBuffUI(this);
        }
    }

    private void OnDestroy()
    {
        _Destroy();
    }

    /// <summary>
    /// Unsubscribes the Spine event handler added in _Start, so a destroyed unit gets no more
    /// animation events.
    /// </summary>
    protected void _Destroy()
    {
        if (m_skeletonUnit != null && m_skeletonUnit.state != null)
        {
            m_skeletonUnit.state.Event -= handle_spine_event;
        }
    }

    void OnEnable()
    {
        enable_agent();
    }

	/// <summary>
	/// Resets a unit for (re)use: movement and attackability flags, health bar, shadow and scale.
	/// It clears OnBuffUI, points OnBuff at init_buff and rebuilds the idle and trigger states
	/// through new_state.
	/// </summary>
	protected void enable_agent(bool _dead = false)
	{
		enable_unit();

		m_isMovePaused = false;
		
		// Passing _dead = true keeps the current level and experience; the default resets both to
		// zero.
		if (false == _dead)
		{
			m_nLevel = 0;
			m_nExp = 0;
		}

		m_isUnAttackable = false;

		if (null != m_progBG)
		{
			m_progBG.parent.gameObject.SetActive(true);
		}

        if (null != m_shadow)
        {
            m_shadow.SetActive(true);
        }

        if (null != m_skeletonUnit)
        {
            m_skeletonUnit.transform.localScale = m_orgScale;
        }

        OnBuffUI = null;
        OnBuff = init_buff;

        new_state();
	}

    void OnDisable()
    {
        disable_agent();
    }

    /// <summary>
    /// Full teardown, used on disable and on death. It clears all three state managers, coroutines,
    /// pending Invokes and both tweens, and resets the flags. It then cuts the attacker links in
    /// both directions, hides pooled children, stops the loop sound and calls disable_unit.
    /// </summary>
    protected void disable_agent()
    {
        m_stateSequence.clear_state();
        m_stateTrigger.clear_state();
        m_statePassive.clear_state();

        // Stops the trigger coroutine, damage flashes, damage-over-time and buffs started on this
        // component, so none of them can act on a disabled unit.
        StopAllCoroutines();
        CancelInvoke();

        if (null != m_tweenCoolTime)
        {
            m_tweenCoolTime.Kill();
            m_tweenCoolTime = null;
        }

        if (null != m_tweenMove)
        {
            m_tweenMove.Kill();
            m_tweenMove = null;
        }

        m_isCoolTime = false;
        m_isMovePaused = false;
        m_isNeutralized = false;

        // Each attacker is told to drop this unit as its target before the list is cleared, and
        // this unit's own target then drops it from its attacker list.
        for (int i = 0; i < m_listAttacker.Count; ++i)
        {
            m_listAttacker[i].release_attacker(this);
        }

        m_listAttacker.Clear();

        if (null != m_target)
        {
            m_target.release_attacker(this);
            m_target = null;
        }

        // Children of m_back and m_effect are hidden rather than destroyed; effects spawned by
        // co_damaged and co_dot_damage are parented under m_effect.
        for (int i = 0; i < m_back.childCount; ++i)
        {
            m_back.GetChild(i).gameObject.SetActive(false);
        }

        for (int i = 0; i < m_effect.childCount; ++i)
        {
            m_effect.GetChild(i).gameObject.SetActive(false);
        }

        if (null != m_audioSourceLoop && null != m_audioSourceLoop.clip)
        {
            m_audioSourceLoop.Stop();
        }

        disable_unit();
    }

    //pause 되었을 때 쓰임.
    protected override void _pause()
    {
        // Freezes the skeleton by zeroing its time scale; _resume rebuilds the scale from
        // m_unitTimeScale and timeScale.
        m_skeletonUnit.timeScale = 0.0f;

        if (null != m_audioSourceLoop && null != m_audioSourceLoop.clip)
        {
            m_audioSourceLoop.Stop();
        }
    }

    protected override void _resume()
    {
        // The skeleton scale is the unit's own multiplier times the current speed, e.g. 1.2 × 2
        // gives 2.4.
        float timeScale = this.timeScale;
        m_skeletonUnit.timeScale = m_unitTimeScale * timeScale;

        if (Globals.instance().soundOn == true)
        {
            if (null != m_audioSourceLoop && null != m_audioSourceLoop.clip)
            {
                m_audioSourceLoop.Play();
            }
        }
    }

    /// <summary>
    /// Applies a new speed to everything this agent animates itself: the skeleton (times
    /// m_unitTimeScale), the cooldown and move tweens, and the pitch of both audio sources, then
    /// gives derived classes a hook.
    /// </summary>
    protected override void _set_speed(float _timeScale)
    {
        m_skeletonUnit.timeScale = m_unitTimeScale * _timeScale;

        _set_speed_agent(_timeScale);

        if (null != m_tweenCoolTime)
        {
            m_tweenCoolTime.timeScale = _timeScale;
        }

        if (null != m_tweenMove)
        {
            m_tweenMove.timeScale = _timeScale;
        }

        if (null != m_audioSourceLoop && null != m_audioSourceLoop.clip)
        {
            m_audioSourceLoop.pitch = _timeScale;
        }

        if (null != m_audioSource)
        {
            m_audioSource.pitch = _timeScale;
        }
    }

    protected virtual void _set_speed_agent(float _timeScale)
    {

    }

    /// <summary>
    /// Data speed scaled by the current time scale: with fSpeed 40 at time scale 2 it returns 80.
    /// </summary>
    public float get_move_speed()
    {
        return (m_curData.fSpeed * timeScale);
    }

    public virtual void init_data(string strKey, bool _simulate = false) { }

    /// <summary>
    /// The base returns null. get_skill_target only accepts a warrior's out-of-range target when
    /// this returns a tower, so warriors need an override for that path.
    /// </summary>
    public virtual Agent get_parent_tower()
    {
        return null;
    }

    public virtual Vector3 get_base_pos()
    {
        return m_vStandByPos;
    }

    public virtual void move_to_stand_by_pos(Vector3 vStandByPos)
    {

    }

    public Agent get_target()
    {
        return m_target;
    }

    /// <summary>
    /// The first live target the skill found, or null.
    /// </summary>
    protected Agent get_first_target(ref _AgentSkill skill)
    {
        // Entries are checked in list order with is_valid, so null and dead entries are skipped; a
        // null list returns null straight away.
        if (null == skill.mainTarget.curTarget)
        {
            return null;
        }

        for (int i = 0; i < skill.mainTarget.curTarget.Count; ++i)
        {
            if (is_valid(skill.mainTarget.curTarget[i]))
            {
                return skill.mainTarget.curTarget[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Holds m_isCoolTime for _time seconds at this unit's time scale.
    /// </summary>
    protected void start_cool_time(float _time)
    {
        // Kill(false) stops the previous tween without completing it, so its OnComplete never runs
        // and cannot clear the new tween. Calling this again restarts the full wait.
        if (null != m_tweenCoolTime)
        {
            m_tweenCoolTime.Kill(false);
        }

        m_isCoolTime = true;
        // The delayed callback clears the flag, and OnComplete then drops the tween reference so
        // _set_speed and disable_agent stop touching it.
        m_tweenCoolTime = DOVirtual.DelayedCall(_time, () =>
        {
            m_isCoolTime = false;
        }).OnComplete(() =>
        {
            m_tweenCoolTime = null;
        });

        // The tween starts at the unit's current time scale; later speed changes reach it through
        // _set_speed.
        m_tweenCoolTime.timeScale = timeScale;
    }

    /// <summary>
    /// Ignores a repeat of the current target and any unit on the same side. Units with type below
    /// TOWER also register in the new target's attacker list, and derived classes then react
    /// through _check_move.
    /// </summary>
    public void set_target(Agent _target)
    {
        if (m_target == _target || _target.m_side == m_side)
        {
            return;
        }

        m_target = _target;
        if (null != m_target && m_unitType < E_UNIT_TYPE.TOWER)
        {
            m_target.add_attacker(this);
        }

        _check_move();
    }

    protected virtual void _check_move()
    {

    }

    public int get_attacker_count()
    {
        return m_listAttacker.Count;
    }

    public void add_attacker(Agent _fighter)
    {
        if (_fighter.m_side == m_side)
        {
            return;
        }

        // Attackers farther away than this unit's first move range are not recorded, although
        // their own m_target still points here.
        float fRange = Vector3.Distance(_fighter.transform.localPosition, gameObject.transform.localPosition);
        if (fRange > m_unitStat.fMoveRange[0])
        {
            return;
        }

        for (int i = m_listAttacker.Count - 1; i >= 0; --i)
        {
            if (m_listAttacker[i] == _fighter)
            {
                return;
            }
        }

        m_listAttacker.Add(_fighter);
        _add_attacker(_fighter);
    }

    protected virtual void _add_attacker(Agent _fighter)
    {

    }

    /// <summary>
    /// Returns the attacker's index in m_listAttacker, -1 if it is only this unit's current target,
    /// and -2 if it is neither.
    /// </summary>
    public int get_attacker_index(Agent _fighter)
    {
        for (int i = m_listAttacker.Count - 1; i >= 0; --i)
        {
            if (m_listAttacker[i] == _fighter)
            {
                return i;
            }
        }

        if (m_target == _fighter)
        {
            return -1;
        }

        return -2;
    }

    /// <summary>
    /// Removes _target from the attacker list. If it was also the current target, the target is
    /// cleared, _release_attacker runs, and the first remaining attacker becomes the new target.
    /// The trailing block does the same when _target was only the current target.
    /// </summary>
    public void release_attacker(Agent _target)
    {
        for (int i = m_listAttacker.Count - 1; i >= 0; --i)
        {
            if (m_listAttacker[i] == _target)
            {
                m_listAttacker.Remove(_target);

                if (m_target == _target)
                {
                    m_target = null;
                    _release_attacker(_target);
                    if (m_listAttacker.Count > 0)
                    {
                        m_target = m_listAttacker[0];
                    }
                }

                return;
            }
        }

        if (m_target == _target)
        {
            m_target = null;
            _release_attacker(_target);
            if (m_listAttacker.Count > 0)
            {
                m_target = m_listAttacker[0];
            }
        }
    }

    protected virtual void _release_attacker(Agent _target)
    {

    }

    /// <summary>
    /// Walks backwards so that removals do not skip entries, dropping null, dead or unattackable
    /// attackers. Non-null ones are also asked to release this unit before removal.
    /// </summary>
    public void update_attacker()
    {
        for (int i = m_listAttacker.Count - 1; i >= 0; --i)
        {
            if (is_valid(m_listAttacker[i]) == false || true == m_listAttacker[i].m_isUnAttackable)
            {
                if (null != m_listAttacker[i])
                {
                    m_listAttacker[i].release_attacker(this);
                    m_listAttacker.Remove(m_listAttacker[i]);
                }
                else
                {
                    m_listAttacker.RemoveAt(i);
                }
            }
        }
    }

    /// <summary>
    /// Returns true when it started a walk home, i.e. the unit has no target (or its target just
    /// became invalid) and no attackers, and is more than 1 unit from m_vStandByPos. Beyond 128
    /// units it calls move_to_stand_by_pos; nearer it switches the sequence state to move_back. At
    /// 1 unit or less it does nothing and returns false.
    /// </summary>
    protected virtual bool check_attacker()
    {
        if (null == m_target)
        {
            if(get_attacker_count() == 0)
            {
                float fDistance = Vector2.Distance(transform.localPosition, m_vStandByPos);
                if (fDistance > 1.0f)
                {
                    if (fDistance > 128.0f)
                    {
                        move_to_stand_by_pos(m_vStandByPos);
                    }
                    else
                    {
                        m_stateSequence.new_state("move_back", co_state_move_back());
                    }                   

                    return true;
                }
            }
        }
        else if (true != is_valid(m_target))
        {
            // An invalid target is dropped and the attacker list purged before deciding whether to
            // head home.
            m_target = null;
            update_attacker();

            if (get_attacker_count() == 0)
            {
                float fDistance = Vector2.Distance(transform.localPosition, m_vStandByPos);
                if (fDistance > 1.0f)
                {
                    if (fDistance > 128.0f)
                    {
                        move_to_stand_by_pos(m_vStandByPos);
                    }
                    else
                    {
                        m_stateSequence.new_state("move_back", co_state_move_back());
                    }

                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Rebuilds m_curData from m_unitStat for the current level. Since enable_agent sets OnBuff to
    /// this, every hit resets current stats unless OnBuff is replaced.
    /// </summary>
    public virtual void init_buff(Agent _target)
    {
        m_unitStat.copy_data(ref m_curData, m_nLevel);
    }

    /// <summary>
    /// Starting over means no cooldown, idle as the sequence state and a fresh trigger loop.
    /// start_state must follow for the states to run.
    /// </summary>
    public virtual void new_state()
    {
        m_isCoolTime = false;

        m_stateSequence.init(this);
        m_stateSequence.new_state("idle", co_state_idle());

        m_stateTrigger.init(this);
        m_stateTrigger.new_state("trigger", co_state_trigger());
    }

    public string get_sequence_state_name()
    {
        return m_stateSequence.m_name;
    }

    /// <summary>
    /// The trigger manager is updated once right after starting so its loop begins now; later
    /// frames are driven by that coroutine, not by Update.
    /// </summary>
    public virtual void start_state()
    {
        m_stateSequence.start_state();
        m_stateTrigger.start_state();
        m_stateTrigger.update_state();

        m_statePassive.start_state();
    }

    public virtual void stop_state()
    {
        m_stateSequence.stop_state();
        m_stateTrigger.stop_state();
        m_statePassive.stop_state();
    }

    /*
	 * Sequence State
	 */
    protected virtual IEnumerator co_state_idle()
    {
        // Marks the unit not ready to fight and switches to the idle loop unless it is already
        // playing.
        isReadyToFight = false;
        yield return StartCoroutine(co_wait_for_time(0.0f));

        if (m_skeletonUnit.AnimationName != m_idle)
        {
            set_ani(m_idle, true);
        }
    }

    protected virtual IEnumerator co_state_move_to_target(_AgentSkill _skill)
    {
        yield return StartCoroutine(co_wait_for_time(0.0f));
    }


    /// <summary>
    /// Base attack state only marks the unit ready to fight; derived classes replace the real
    /// behaviour.
    /// </summary>
    protected virtual IEnumerator co_state_attack(_AgentSkill skill, bool isMoveToStandByPos = false, string stateName = "attack")
    {
        isReadyToFight = true;
        yield return StartCoroutine(co_wait_for_time(0.0f));
    }

    protected virtual IEnumerator co_state_damage()
    {
        yield return StartCoroutine(co_wait_for_time(0.0f));
    }

    protected virtual IEnumerator co_state_move_back()
    {
        yield return StartCoroutine(co_wait_for_time(0.0f));
    }

    /// <summary>
    /// Runs forever while the trigger state is active, once per frame. Each trigger with uses left
    /// and an open level first counts down its delay, then its cooldown, and fires only when both
    /// are used up and check_trigger passes.
    /// </summary>
    protected IEnumerator co_state_trigger()
    {
        yield return StartCoroutine(co_wait_for_time(0.0f));

        while (true)
        {
            // Time advanced this frame, scaled by game speed so that delays shrink faster at
            // higher speeds.
            float diffTime = Time.deltaTime * KgGameLogic.get_game_speed();

            for (int i = 0; i < m_unitInfo.arrTrigger.Length; ++i)
            {                
                var trigger = m_unitInfo.arrTrigger[i];

                // A count of zero or less marks the trigger as used up; it never fires again until
                // the data is reset.
                if (trigger.fRemainCount <= 0.0f)
                {
                    continue;
                }

                // Triggers stay locked until the unit reaches their open level.
                if (trigger.openLevel > m_nLevel)
                {
                    continue;
                }

                if (trigger.fCurDelay > 0.0f)
                {
                    trigger.fCurDelay -= diffTime;
                    // The decremented delay is stored back so the countdown carries into the next
                    // frame.
                    m_unitInfo.arrTrigger[i] = trigger;
                    continue;
                }

                if (trigger.fCurCoolTime > 0.0f)
                {
                    trigger.fCurCoolTime -= diffTime;
                    m_unitInfo.arrTrigger[i] = trigger;
                    continue;
                }

                if (false == check_trigger(ref trigger))
                {
                    continue;
                }

                // Firing uses one charge and restarts the delay, so the next firing waits for the
                // delay and then the new cooldown.
                trigger.fRemainCount -= 1.0f;
                trigger.fCurDelay = trigger.fDelay;

                // The cooldown comes from the array slot for the current level, capped at the last
                // slot: with three entries and level 5 it uses index 2.
                int idx = trigger.fCoolTime.Length - 1;
                if (idx > m_nLevel)
                {
                    idx = m_nLevel;
                }

                trigger.fCurCoolTime = trigger.fCoolTime[idx];
                m_unitInfo.arrTrigger[i] = trigger;

                // run_triggered_skill takes the local copy, so changes it makes to fRemainCount
                // are written back to the array afterwards.
                run_triggered_skill(ref trigger);
                m_unitInfo.arrTrigger[i] = trigger;
            }

            yield return StartCoroutine(co_wait_for_time(0.0f));
        }
    }

    /// <summary>
    /// A loop trigger becomes a passive skill and zeroes its count so it never fires again. An idle
    /// trigger starts an attack only while the sequence state is idle, and otherwise the firing is
    /// lost. A named execute method is invoked by name. Any other trigger puts its skill at the
    /// front of the skill queue so it runs next.
    /// </summary>
    protected void run_triggered_skill(ref _TriggerParam trigger)
    {        
        if (trigger.isLoop)
        {
            trigger.fRemainCount = 0.0f;
            add_passive_skill(trigger.nSkill);
        }
        else if (trigger.isIdle == true)
        {
            if (m_stateSequence.m_name == "idle")
            {
                m_stateSequence.new_state("attack", co_state_attack(m_unitInfo.arrSkills[trigger.nSkill]));
            }
        }
        else if (null != trigger.execute)
        {
            // MonoBehaviour.Invoke with zero delay calls the named method on this component on a
            // later frame.
            Invoke(trigger.execute, 0.0f);
        }
        else
        {
            m_listSkillLoop.Insert(0, trigger.nSkill);
        }
    }

    /// <summary>
    /// Returns true when the trigger's condition holds now. "Dead" needs HP at or below zero,
    /// "HP_P" compares HP percent with value[0], "Time" always passes, and "Distance" looks for a
    /// unit inside the scaled ellipse. Any other type returns false.
    /// </summary>
    protected bool check_trigger(ref _TriggerParam trigger)
    {
        if (trigger.type == "Dead")
        {
            if (m_fHp <= 0.0f)
            {
                return true;
            }
        }
        else if (trigger.type == "HP_P")
        {
            // HP as a percentage: 30 of 120 is 25. An op other than <, <=, > or >= falls back to
            // an exact equality test against value[0].
            float fHpP = (m_fHp / m_fMaxHp) * 100.0f;

            if (trigger.op == "<")
            {
                if (fHpP < float.Parse(trigger.value[0], System.Globalization.CultureInfo.InvariantCulture))
                {
                    return true;
                }
            }
            else if (trigger.op == "<=")
            {
                if (fHpP <= float.Parse(trigger.value[0], System.Globalization.CultureInfo.InvariantCulture))
                {
                    return true;
                }
            }
            else if (trigger.op == ">")
            {
                if (fHpP > float.Parse(trigger.value[0], System.Globalization.CultureInfo.InvariantCulture))
                {
                    return true;
                }
            }
            else if (trigger.op == ">=")
            {
                if (fHpP >= float.Parse(trigger.value[0], System.Globalization.CultureInfo.InvariantCulture))
                {
                    return true;
                }
            }
            else if (fHpP == float.Parse(trigger.value[0], System.Globalization.CultureInfo.InvariantCulture))
            {
                return true;
            }
        }
        else if (trigger.type == "Time")
        {
            return true;
        }
        else if (trigger.type == "Distance")
        {
            // The radius comes from the value array at the level index, capped at its last entry.
            int idx = trigger.value.Length - 1;
            if (idx > m_nLevel)
            {
                idx = m_nLevel;
            }

            float fRange = float.Parse(trigger.value[idx], System.Globalization.CultureInfo.InvariantCulture);

            // Example: value 100 with fAttackRangeP 0.2 and fAttackRange 10 gives 100 + 20 + 10 =
            // 130. The vertical radius is 97.5, and both are squared (16900 and 9506.25) before
            // check_area.
            fRange = fRange + (fRange * m_curRate.fAttackRangeP);
            fRange = fRange + m_curRate.fAttackRange;
            float fRadius = fRange * 0.75f;

            fRange *= fRange;
            fRadius *= fRadius;

            // Without a "side" parameter the search covers monsters; "side" 0 searches
            // WarriorProc.s_listWarriors instead.
            int nSide = 1;
            if (trigger.param.ContainsKey("side"))
            {
                nSide = int.Parse(trigger.param["side"]);
            }

            if (nSide == 0) //my side
            {
                for (int i = WarriorProc.s_listWarriors.Count - 1; i >= 0; --i)
                {
                    if (check_area(WarriorProc.s_listWarriors[i].transform.localPosition, fRange, fRadius) == true)
                    {
                        return true;
                    }
                }
            }
            else
            {
                // Monsters failing is_valid are skipped; one live monster inside the area is
                // enough.
                for (int i = MonProc.s_listMonster.Count - 1; i >= 0; --i)
                {
                    var agent = MonProc.s_listMonster[i];
                    if (is_valid(agent) == false)
                    {
                        continue;
                    }

                    if (check_area(agent.transform.localPosition, fRange, fRadius) == true)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        return false;
    }

    /// <summary>
    /// Initialises the passive manager and registers each listed passive skill.
    /// </summary>
    public void init_passive()
    {
        m_statePassive.init(this);

        if (null != m_unitInfo.arrPassiveSkill)
        {
            for (int i = 0; i < m_unitInfo.arrPassiveSkill.Length; ++i)
            {
                int nSkill = m_unitInfo.arrPassiveSkill[i];
                add_passive_skill(nSkill);
            }
        }
    }

    /// <summary>
    /// Skills without execFunc are ignored. The cooldown is the skill's own fCoolTime unless its
    /// exec function has a "rollback" parameter, whose first value replaces it.
    /// </summary>
    public void add_passive_skill(int skillId)
    {
        var skill = m_unitInfo.arrSkills[skillId];
        if (null == skill.execFunc)
        {
            return;
        }

        float fCoolTime = skill.fCoolTime;

        if (skill.funcs.ContainsKey(skill.execFunc))
        {
            if (skill.funcs[skill.execFunc].param.ContainsKey("rollback"))
            {
                fCoolTime = float.Parse(skill.funcs[skill.execFunc].param["rollback"][0], System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        m_statePassive.new_state(skill.execFunc, ref skill, fCoolTime, null);
    }

    /// <summary>
    /// Does nothing for an empty execFunc. Otherwise it waits fExecuteDelay at the unit's time and
    /// then starts the coroutine named by execFunc, passing an array holding the skill.
    /// </summary>
    protected IEnumerator co_execute_func(_AgentSkill skill)
    {
        if (skill.execFunc == string.Empty)
        {
            yield break;
        }

        yield return StartCoroutine(co_wait_for_time(skill.fExecuteDelay));
        StartCoroutine(skill.execFunc, new object[] { skill });
    }

    //다음 실행할 skill 을 순서대로 제공한다.
    protected int get_next_skill_id()
    {
        // Peeks at the front of the skill queue without removing it, so callers must call
        // pop_next_skill_id afterwards. An empty queue is refilled from arrLoopSkill, or with the
        // sentinel -1 when the unit has no loop skills.
        if (m_listSkillLoop.Count == 0)
        {
            if (m_unitInfo.arrLoopSkill != null)
            {
                for (int i = 0, nSize = m_unitInfo.arrLoopSkill.Length; i < nSize; ++i)
                {
                    m_listSkillLoop.Add(m_unitInfo.arrLoopSkill[i]);
                }
            }
            else
            {
                m_listSkillLoop.Add(-1);
            }
        }

        int nSkill = m_listSkillLoop[0];

        return nSkill;
    }

    //get_next_skill_id 호출하고 반드시 pop 해줘야 한다...
    protected void pop_next_skill_id()
    {
        // Safe on an empty queue; only the front entry is removed.
        if (m_listSkillLoop.Count > 0)
        {
            m_listSkillLoop.RemoveAt(0);
        }
    }

    /// <summary>
    /// Resolves the skill's targets in place, possibly swapping in another skill. It returns false
    /// when at least one target was found and true when none was, or false when the skill has no
    /// main target type.
    /// </summary>
    protected virtual bool search_target(ref _AgentSkill skill)
    {
        if (skill.mainTarget.type == null)
        {
            return false;
        }

        // Proc roll: the growth "rate" plus the level-clamped rate give a threshold. A roll of
        // 0..99 above it swaps in noRateSkill, e.g. rate 30 keeps the skill on rolls 0..30, 31
        // chances in 100.
        if (skill.rate != null)
        {
            int rate = 0;
            if (skill.growth.ContainsKey("rate"))
            {
                rate = (int)skill.growth["rate"][m_nGrowthLevel];
            }

            int idx = skill.rate.Length - 1;

            if (idx > m_nLevel)
            {
                idx = m_nLevel;
            }

            rate += skill.rate[idx];

            if (UnityEngine.Random.Range(0, 100) > rate)
            {
                skill = m_unitInfo.arrSkills[skill.noRateSkill];
            }
        }

        // skill.init runs before the search and prepares the skill for this use.
        skill.init();
        int cntTarget = get_skill_target(ref skill.mainTarget);

        // When nothing is found, the skillForNoTarget alternative is searched and replaces the
        // skill only if it finds a target. Index 0 cannot be used as this fallback because the
        // test is > 0.
        if (0 == cntTarget && skill.skillForNoTarget > 0)
        {
            var newSkill = m_unitInfo.arrSkills[skill.skillForNoTarget];
            cntTarget = get_skill_target(ref newSkill.mainTarget);
            if (0 < cntTarget)
            {
                skill = newSkill;
            }
        }

        if(0 < cntTarget)
        {
            return false;
        }
        
        
        return true;
    }

    /// <summary>
    /// Fills target.curTarget or target.curPos and returns how many were found, capped by the
    /// level-clamped nCount. "Pos" and "Self" yield one entry at once. Moving or target-keeping
    /// skills try the current m_target first, and then the side-specific gatherer fills the rest.
    /// </summary>
    protected int get_skill_target(ref _TargetParam target)
    {
        int idx = target.nCount.Length - 1;
        if (idx > m_nLevel)
        {
            idx = m_nLevel;
        }

        int cntTarget = target.nCount[idx];

        // "Pos" adds one point offset from this unit by level-clamped x and y parameters, ignoring
        // the count.
        if (target.type[0] == "Pos")
        {
            if (null == target.curPos)
            {
                target.curPos = new List<Vector3>();
            }

            int idxX = target.param["x"].Length - 1;
            if (idxX > m_nLevel)
            {
                idxX = m_nLevel;
            }

            target.curPos.Add(transform.localPosition + new Vector3(float.Parse(target.param["x"][idxX], System.Globalization.CultureInfo.InvariantCulture), float.Parse(target.param["y"][idxX], System.Globalization.CultureInfo.InvariantCulture)));
            return 1;
        }


        if (target.type[0] == "Self")
        {
            if (null == target.curTarget)
            {
                target.curTarget = new List<Agent>();
            }

            target.curTarget.Add(this);
            return 1;
        }
        


        // The current target is kept only if valid, attackable and reachable: a flying target
        // needs a skill that hits flyers, and it must be within move range or inside the scaled
        // area. Otherwise m_target is cleared.
        if (target.isMove || target.isKeepTarget)
        {
            if (null == target.curTarget)
            {
                target.curTarget = new List<Agent>();
            }

            if (is_valid(m_target) && false == m_target.m_isUnAttackable)
            {
                if (false == m_target.m_unitInfo.isFlying || true == target.isFly)
                {
                    // "All" adds the current target and raises the count to 1000, so the early
                    // return below does not fire and the gatherers still add further units.
                    if (target.type[0] == "All")
                    {
                        target.curTarget.Add(m_target);
                        cntTarget = 1000;
                    }
                    else if (Vector3.Distance(this.transform.localPosition, m_target.transform.localPosition) <= m_unitStat.fMoveRange[0])
                    {
                        target.curTarget.Add(m_target);
                    }
                    else
                    {
                        int idxRadius = target.fRx.Length - 1;
                        if (idxRadius > m_nLevel)
                        {
                            idxRadius = m_nLevel;
                        }

                        float fRange = target.fRx[idxRadius];

                        fRange = fRange + (fRange * m_curRate.fAttackRangeP);
                        fRange = fRange + m_curRate.fAttackRange;
                        float fRadius = fRange * 0.75f;

                        fRadius *= fRadius;
                        fRange *= fRange;

                        // A warrior measures its out-of-range target from its parent tower's home
                        // point rather than from itself, and without a parent tower it adds
                        // nothing.
                        if (m_unitType == E_UNIT_TYPE.WARRIOR)
                        {
                            Agent parentTower = get_parent_tower();
                            if (null != parentTower && true == check_area(parentTower.m_vStandByPos, m_target.transform.localPosition, fRange, fRadius))
                            {
                                target.curTarget.Add(m_target);
                            }
                        }
                        else if (true == check_area(m_target.transform.localPosition, fRange, fRadius))
                        {
                            target.curTarget.Add(m_target);
                        }
                    }
                }
                else
                {
                    m_target = null;
                }
            }
            else
            {
                m_target = null;
            }

            // If the kept target already fills the requested count, the search ends here without
            // gathering more.
            if (0 < cntTarget && cntTarget == target.curTarget.Count)
            {
                return target.curTarget.Count;
            }
        }


        List<Target> listTarget = new List<Target>();

        if (target.param.ContainsKey("tower"))
        {
            if (null == target.curTarget)
            {
                target.curTarget = new List<Agent>();
            }

            get_target_tower(ref listTarget, target);
        }
        else if (target.mySide && 0 == m_side || false == target.mySide && 1 == m_side)
        {
            // && binds tighter than ||, so warriors are gathered for own-side skills on side 0 or
            // enemy-side skills on side 1; every other case gathers monsters.
            get_target_warrior(ref listTarget, target);
        }
        else
        {
            get_target_monster(ref listTarget, target);
        }

        // With a "Random" second type, random entries are removed until only the requested count
        // is left.
        if((target.type.Length > 1) && (target.type[1] == "Random"))
        {
            while(listTarget.Count > cntTarget)
            {
                listTarget.RemoveAt(UnityEngine.Random.Range(0, listTarget.Count - 1));
            }
        }
        
        // "TargetPos" aims ahead of each target: its position plus its direction times one second
        // of real time (1 / game speed) times its move speed, plus a dx, dy offset. At game speed
        // 2, move speed 80 and direction (1, 0), the aim point moves 40 along x.
        if (target.type[0] == "TargetPos")
        {
            if (null == target.curTarget)
            {
                target.curTarget = new List<Agent>();
            }

            if (null == target.curPos)
            {
                target.curPos = new List<Vector3>();
            }

            int idxDx = target.param["dx"].Length - 1;
            if (idxDx > m_nLevel)
            {
                idxDx = m_nLevel;
            }

            float fGameSpeed = KgGameLogic.get_game_speed();
            for (int i = 0; i < listTarget.Count && i < cntTarget; ++i)
            {
                var monTarget = listTarget[i].m_agent;
                target.curTarget.Add(monTarget);

                Vector3 vPos = monTarget.transform.localPosition;
                float _duration = 1.0f / fGameSpeed;

                vPos += (monTarget.get_direction() * (_duration * monTarget.get_move_speed()));
                vPos.z = 0.0f;

                target.curPos.Add(vPos + new Vector3(float.Parse(target.param["dx"][idxDx], System.Globalization.CultureInfo.InvariantCulture), float.Parse(target.param["dy"][idxDx], System.Globalization.CultureInfo.InvariantCulture)));
            }

            return target.curPos.Count;
        }
        else
        {
            if (null == target.curTarget)
            {
                target.curTarget = new List<Agent>();
            }

            for (int i = 0; i < listTarget.Count && i < cntTarget; ++i)
            {
                target.curTarget.Add(listTarget[i].m_agent);
            }
        }

        // Moving or target-keeping skills make the first found unit this unit's target,
        // registering as its attacker.
        if (target.isMove || target.isKeepTarget)
        {
            if (target.curTarget.Count > 0)
            {
                set_target(target.curTarget[0]);
            }
        }

        return target.curTarget.Count;
    }

    /// <summary>
    /// Collects live, attackable towers whose type is listed in the "tower" parameter (Archer,
    /// Barrack, Cannon, Magic; unknown names map to eTYPE_NONE). Area types keep only towers inside
    /// the scaled ellipse; other types keep every match with sort key 0.
    /// </summary>
    protected void get_target_tower(ref List<Target> curTarget, _TargetParam target)
    {
        int cntTower = target.param["tower"].Length;
        TowerProc.eTowerType[] arrTower = new TowerProc.eTowerType[cntTower];

        for (int i = 0; i < cntTower; ++i)
        {
            switch (target.param["tower"][i])
            {
                case "Archer": arrTower[i] = TowerProc.eTowerType.eTYPE_ARCHER; break;
                case "Barrack": arrTower[i] = TowerProc.eTowerType.eTYPE_BARRACK; break;
                case "Cannon": arrTower[i] = TowerProc.eTowerType.eTYPE_CANNON; break;
                case "Magic": arrTower[i] = TowerProc.eTowerType.eTYPE_MAGIC; break;
                default: arrTower[i] = TowerProc.eTowerType.eTYPE_NONE; break;
            }
        }

        if (target.type[0] == "Area" || target.type[0] == "TargetPos")
        {
            int idxRx = target.fRx.Length - 1;

            if (idxRx > m_nLevel)
            {
                idxRx = m_nLevel;
            }

            float fRx = target.fRx[idxRx];

            fRx = fRx + (fRx * m_curRate.fAttackRangeP);
            fRx = fRx + m_curRate.fAttackRange;
            // The vertical radius is three quarters of the horizontal one, and both are squared
            // before check_area.
            float fRy = fRx * 0.75f;

            fRy *= fRy;
            fRx *= fRx;

            for (int i = s_listTower.Count - 1; i >= 0; --i)
            {
                Agent tower = s_listTower[i];
                if (null == tower || tower.is_dead() || tower.m_isUnAttackable)
                {
                    continue;
                }

                // isCmp stays true when the tower's type is not in the list, and such towers are
                // skipped.
                bool isCmp = true;
                for (int j = 0; j < cntTower; ++j)
                {
                    if (arrTower[j] == tower.m_towerType)
                    {
                        isCmp = false;
                        break;
                    }
                }

                if (true == isCmp)
                {
                    continue;
                }


                // Flying rules: a skill that hits flyers skips ground units unless it also hits
                // ground, and a skill that does not hit flyers skips flying units.
                if (true == target.isFly)
                {
                    if (false == target.isGround && false == tower.m_unitInfo.isFlying)
                    {
                        continue;
                    }
                }
                else if (tower.m_unitInfo.isFlying)
                {
                    continue;
                }

                if (check_area(tower.transform.localPosition, fRx, fRy) == true)
                {
                    // With "Near" the sort key is the distance from this unit; otherwise it is the
                    // registry index.
                    if (target.type.Length > 1 && target.type[1] == "Near")
                    {
                        curTarget.Add(new Target(tower, Vector2.Distance(transform.localPosition, tower.transform.localPosition)));
                    }
                    else
                    {
                        curTarget.Add(new Target(tower, i));
                    }
                }
            }

            // The list is only sorted for "Near" or "Idx"; other orders keep the registry walk,
            // last entry first.
            if (target.type.Length > 1)
            {
                if (target.type[1] == "Near" || target.type[1] == "Idx")
                {
                    curTarget.Sort();
                }
            }
        }
        else
        {
            for (int i = s_listTower.Count - 1; i >= 0; --i)
            {
                Agent tower = s_listTower[i];
                if (null == tower || tower.is_dead() || tower.m_isUnAttackable)
                {
                    continue;
                }

                bool isCmp = true;
                for (int j = 0; j < cntTower; ++j)
                {
                    if (arrTower[j] == tower.m_towerType)
                    {
                        isCmp = false;
                        break;
                    }
                }

                if (true == isCmp)
                {
                    continue;
                }

                if (true == target.isFly)
                {
                    if (false == target.isGround && false == tower.m_unitInfo.isFlying)
                    {
                        continue;
                    }
                }
                else if (tower.m_unitInfo.isFlying)
                {
                    continue;
                }

                curTarget.Add(new Target(tower, 0.0f));
            }

        }
    }

    /// <summary>
    /// Same filtering as get_target_tower but over s_listAlly with no type filter. Area types apply
    /// the scaled ellipse and optional sorting; other types take every live, attackable ally that
    /// passes the flying rules.
    /// </summary>
    protected void get_target_warrior(ref List<Target> curTarget, _TargetParam target)
    {
        if (target.type[0] == "Area" || target.type[0] == "TargetPos")
        {
            int idxRx = target.fRx.Length - 1;
            if (idxRx > m_nLevel)
            {
                idxRx = m_nLevel;
            }

            float fRx = target.fRx[idxRx];

            fRx = fRx + (fRx * m_curRate.fAttackRangeP);
            fRx = fRx + m_curRate.fAttackRange;
            float fRy = fRx * 0.75f;

            fRy *= fRy;
            fRx *= fRx;

            for (int i = s_listAlly.Count - 1; i >= 0; --i)
            {
                Agent ally = s_listAlly[i];
                if (null == ally || ally.is_dead() || true == ally.m_isUnAttackable)
                {
                    continue;
                }

                if (true == target.isFly)
                {
                    if (false == target.isGround && false == ally.m_unitInfo.isFlying)
                    {
                        continue;
                    }
                }
                else if (ally.m_unitInfo.isFlying)
                {
                    continue;
                }

                if (check_area(ally.transform.localPosition, fRx, fRy) == true)
                {
                    if (target.type.Length > 1 && target.type[1] == "Near")
                    {
                        curTarget.Add(new Target(ally, Vector2.Distance(transform.localPosition, ally.transform.localPosition)));
                    }
                    else
                    {
                        curTarget.Add(new Target(ally, i));
                    }
                }
            }

            if (target.type.Length > 1)
            {
                if (target.type[1] == "Near" || target.type[1] == "Idx")
                {
                    curTarget.Sort();
                }
            }
        }
        else
        {
            for (int i = s_listAlly.Count - 1; i >= 0; --i)
            {
                Agent ally = s_listAlly[i];
                if (null == ally || ally.is_dead() || true == ally.m_isUnAttackable)
                {
                    continue;
                }

                if (true == target.isFly)
                {
                    if (false == target.isGround && false == ally.m_unitInfo.isFlying)
                    {
                        continue;
                    }
                }
                else if (ally.m_unitInfo.isFlying)
                {
                    continue;
                }

                curTarget.Add(new Target(ally, 0.0f));
            }
        }
    }

    /// <summary>
    /// Gathers monsters from MonProc.s_listMonster, skipping dead, unattackable and (for tower
    /// searchers) invisible ones and applying the flying rules. Finding a monster that is invisible
    /// to towers makes it visible. Area types keep only monsters inside the scaled ellipse and may
    /// sort by distance or index.
    /// </summary>
    protected void get_target_monster(ref List<Target> curTarget, _TargetParam target)
    {
        if (target.type[0] == "Area" || target.type[0] == "TargetPos")
        {
            int idxRx = target.fRx.Length - 1;

            if (idxRx > m_nLevel)
            {
                idxRx = m_nLevel;
            }

            float fRx = target.fRx[idxRx];

            fRx = fRx + (fRx * m_curRate.fAttackRangeP);
            fRx = fRx + m_curRate.fAttackRange;
            float fRy = fRx * 0.75f;

            fRy *= fRy;
            fRx *= fRx;

            for (int i = MonProc.s_listMonster.Count - 1; i >= 0; --i)
            {
                MonProc monster = MonProc.s_listMonster[i];
                if (null == monster || monster.is_dead() || monster.m_isUnAttackable)
                {
                    continue;
                }

                // Only towers are blocked by invisibility; other units still find invisible
                // monsters.
                if (m_unitType == E_UNIT_TYPE.TOWER && monster.m_isInvisible == true)
                {
                    continue;
                }

                if (true == target.isFly)
                {
                    if (false == target.isGround && false == monster.m_unitInfo.isFlying)
                    {
                        continue;
                    }
                }
                else if (monster.m_unitInfo.isFlying)
                {
                    continue;
                }

                if (check_area(monster.transform.localPosition, fRx, fRy) == true)
                {
                    // Being inside a searcher's area reveals the monster: its invisibility ends
                    // and its tint is reset to white.
                    if (monster.m_isInvisibleToTower == true)
                    {
                        monster.m_isInvisible = false;
                        monster.m_skeletonUnit.skeleton.SetColor(Color.white);
                    }

                    if (target.type.Length > 1 && target.type[1] == "Near")
                    {
                        curTarget.Add(new Target(monster, Vector2.Distance(transform.localPosition, monster.transform.localPosition)));
                    }
                    else
                    {
                        curTarget.Add(new Target(monster, i));
                    }
                }
            }

            if (target.type.Length > 1)
            {
                if (target.type[1] == "Near" || target.type[1] == "Idx")
                {
                    if(curTarget.Count > 0)
                    {
                        curTarget.Sort();
                    }
                }
            }
        }
        else
        {
            for (int i = MonProc.s_listMonster.Count - 1; i >= 0; --i)
            {
                MonProc monster = MonProc.s_listMonster[i];
                if (null == monster || monster.is_dead() || monster.m_isUnAttackable)
                {
                    continue;
                }

                if (m_unitType == E_UNIT_TYPE.TOWER && monster.m_isInvisible == true)
                {
                    continue;
                }

                if (true == target.isFly)
                {
                    if (false == target.isGround && false == monster.m_unitInfo.isFlying)
                    {
                        continue;
                    }
                }
                else if (monster.m_unitInfo.isFlying)
                {
                    continue;
                }

                if (monster.m_isInvisibleToTower == true)
                {
                    monster.m_isInvisible = false;
                    monster.m_skeletonUnit.skeleton.SetColor(Color.white);
                }

                curTarget.Add(new Target(monster, 0.0f));
            }
        }
    }

    /// <summary>
    /// Variant that measures the area from _myPos instead of this unit's position. "Near" distances
    /// are still taken from this unit, invisibility is not checked, and non-area types add nothing.
    /// </summary>
    protected void get_target_monster(ref List<Target> curTarget, _TargetParam target, Vector3 _myPos)
    {
        if (target.type[0] == "Area" || target.type[0] == "TargetPos")
        {
            int idxRx = target.fRx.Length - 1;

            if (idxRx > m_nLevel)
            {
                idxRx = m_nLevel;
            }

            float fRx = target.fRx[idxRx];

            fRx = fRx + (fRx * m_curRate.fAttackRangeP);
            fRx = fRx + m_curRate.fAttackRange;
            float fRy = fRx * 0.75f;

            fRy *= fRy;
            fRx *= fRx;

            for (int i = MonProc.s_listMonster.Count - 1; i >= 0; --i)
            {
                MonProc monster = MonProc.s_listMonster[i];
                if (null == monster || monster.is_dead() || monster.m_isUnAttackable)
                {
                    continue;
                }

                if (true == target.isFly)
                {
                    if (false == target.isGround && false == monster.m_unitInfo.isFlying)
                    {
                        continue;
                    }
                }
                else if (monster.m_unitInfo.isFlying)
                {
                    continue;
                }

                if (check_area(_myPos, monster.transform.localPosition, fRx, fRy) == true)
                {
                    if (monster.m_isInvisibleToTower == true)
                    {
                        monster.m_isInvisible = false;
                        monster.m_skeletonUnit.skeleton.SetColor(Color.white);
                    }

                    if (target.type.Length > 1 && target.type[1] == "Near")
                    {
                        curTarget.Add(new Target(monster, Vector2.Distance(transform.localPosition, monster.transform.localPosition)));
                    }
                    else
                    {
                        curTarget.Add(new Target(monster, i));
                    }
                }
            }

            if (target.type.Length > 1)
            {
                if (target.type[1] == "Near" || target.type[1] == "Idx")
                {
                    if (curTarget.Count > 0)
                    {
                        curTarget.Sort();
                    }
                }
            }
        }
    }

    /*
	 * Calc Functions
	 */
    public void fn_melee(ref _AgentSkill skill, string paramKey, float _rate = 1.0f)
    {
        // Applies the damage function named paramKey to every unit in the matching target list:
        // the per-key entry in skill.targets if there is one, else the main target. Missing funcs
        // or an unknown key do nothing.
        if (skill.funcs == null)
        {
            return;
        }

        if (false == skill.funcs.ContainsKey(paramKey))
        {
            return;
        }

        _FuncParam func = skill.funcs[paramKey];
        _TargetParam target;

        if (skill.targets.ContainsKey(paramKey))
        {
            target = skill.targets[paramKey];
        }
        else
        {
            target = skill.mainTarget;
        }

        TowerProc.eTowerType towerType = TowerProc.eTowerType.eTYPE_NONE;
        // The weapon name picks the tower type passed to damage, which selects the hit and death
        // effects; other weapons pass eTYPE_NONE.
        switch(skill.weapon)
        {
            case "Arrow": towerType = TowerProc.eTowerType.eTYPE_ARCHER; break;
            case "Bomb": towerType = TowerProc.eTowerType.eTYPE_CANNON; break;
            case "Magic": towerType = TowerProc.eTowerType.eTYPE_MAGIC; break;
            default: break;
        }

        if(null != target.curTarget)
        {            
            for (int i = 0; i < target.curTarget.Count; ++i)
            {
                var monTarget = target.curTarget[i];
                calc_damage(ref func, monTarget, target.isMove, skill.growth, 1.0f, skill.isCritical, towerType);
            }
        }
    }

    /// <summary>
    /// Rolls damage on this attacker's stats and applies it to monTarget. An invalid target returns
    /// false, and when the skill moves also releases it. The first matching parameter picks the
    /// formula: "map", "amap", "ap_p", "aap", or base attack with optional "ap". The result is
    /// reduced by the target's defence, scaled, maybe made critical, floored at 1 and passed to
    /// damage.
    /// </summary>
    public bool calc_damage(ref _FuncParam func, Agent monTarget, bool isMove, Dictionary<string, float[]> growth, float _rate = 1.0f, bool isCritical = false, TowerProc.eTowerType _weaponType = TowerProc.eTowerType.eTYPE_NONE, GameObject _bullet = null)
    {
        if (false == is_valid(monTarget))
        {
            if (isMove)
            {
                release_attacker(monTarget);
            }
            return false;
        }

        if (m_isInvinsible == true)
        {
            return false;
        }

        float fDamage = 0;
        float fTargetDp = 0;

        if (func.param.ContainsKey("map"))
        {
            if (m_immuneMagic)
            {
                return false;
            }

            int idx = func.param["map"].Length - 1;
            if (idx > m_nLevel)
            {
                idx = m_nLevel;
            }

            // Magic range is the unit's current magic power plus the level-clamped "map" and
            // "map_max" values, plus integer-truncated growth bonuses.
            float fMap = m_curData.fMap + float.Parse(func.param["map"][idx], System.Globalization.CultureInfo.InvariantCulture);
            float fMapMax = m_curData.fMapMax + float.Parse(func.param["map_max"][idx], System.Globalization.CultureInfo.InvariantCulture);

            if (null != growth)
            {
                if (growth.ContainsKey("map"))
                {
                    fMap += (int)growth["map"][m_nGrowthLevel];
                }

                if (growth.ContainsKey("map_max"))
                {
                    fMapMax += (int)growth["map_max"][m_nGrowthLevel];
                }
            }

            // Accuracy lifts the minimum toward the maximum: min 10, max 20 and accuracy 0.5 give
            // a roll between 15 and 20, so accuracy 1 always rolls the maximum.
            float fRate = (fMapMax - fMap) * m_curData.fAccuracy;
            fMap += fRate;

            fDamage = UnityEngine.Random.Range(fMap, fMapMax);
            fTargetDp = monTarget.m_curData.fMdp;
        }
        else if (func.param.ContainsKey("amap"))
        {
            if (m_immuneMagic)
            {
                return false;
            }

            int idx = func.param["amap"].Length - 1;
            if (idx > m_nLevel)
            {
                idx = m_nLevel;
            }

            // Same as "map" except the base value is read from "amap"; the maximum still comes
            // from "map_max" and defence is still magic defence.
            float fMap = m_curData.fMap + float.Parse(func.param["amap"][idx], System.Globalization.CultureInfo.InvariantCulture);
            float fMapMax = m_curData.fMapMax + float.Parse(func.param["map_max"][idx], System.Globalization.CultureInfo.InvariantCulture);

            if (null != growth)
            {
                if (growth.ContainsKey("map"))
                {
                    fMap += (int)growth["map"][m_nGrowthLevel];
                }

                if (growth.ContainsKey("map_max"))
                {
                    fMapMax += (int)growth["map_max"][m_nGrowthLevel];
                }
            }

            float fRate = (fMapMax - fMap) * m_curData.fAccuracy;
            fMap += fRate;

            fDamage = UnityEngine.Random.Range(fMap, fMapMax);
            fTargetDp = monTarget.m_curData.fMdp;
        }
        else if (func.param.ContainsKey("ap_p"))
        {
            if (m_immunePhysic)
            {
                return false;
            }

            int idx = func.param["ap_p"].Length - 1;
            if (idx > m_nLevel)
            {
                idx = m_nLevel;
            }

            // Damage based on the attacker's own max HP: ap_p "10" with max HP 200 gives fAp 20
            // and half 10. Accuracy 0.5 gives fRate 10 (capped at fAp), so the range is 20..30;
            // growth is added and the minimum is then capped at fAp.
            float fRatio = float.Parse(func.param["ap_p"][idx], System.Globalization.CultureInfo.InvariantCulture) * 0.01f;
            float fAp = m_fMaxHp * fRatio;
            float fRatio2 = fAp * 0.5f;

            float fRate = (fAp) * m_curData.fAccuracy;
            if (fAp < fRate)
            {
                fRate = fAp;
            }

            float fApMax = fAp + fRate;
            float fApMin = fRatio2 + fRate;

            if (growth != null)
            {
                if (growth.ContainsKey("ap"))
                {
                    fApMin += (int)growth["ap"][m_nGrowthLevel];
                }

                if (growth.ContainsKey("ap_max"))
                {
                    fApMax += (int)growth["ap_max"][m_nGrowthLevel];
                }
            }

            if (fAp < fApMin)
            {
                fApMin = fAp;
            }

            fDamage = UnityEngine.Random.Range(fApMin, fApMax);
            fTargetDp = monTarget.m_curData.fDp;
        }
        else if (func.param.ContainsKey("aap"))
        {
            if (m_immunePhysic)
            {
                return false;
            }

            int idx = func.param["aap"].Length - 1;
            if (idx > m_nLevel)
            {
                idx = m_nLevel;
            }

            // Absolute attack from parameters only; unlike the other physical formulas it ignores
            // m_curData.fAp.
            float fAp = float.Parse(func.param["aap"][idx], System.Globalization.CultureInfo.InvariantCulture);
            float fApMax = float.Parse(func.param["ap_max"][idx], System.Globalization.CultureInfo.InvariantCulture);

            if (null != growth)
            {
                if (growth.ContainsKey("ap"))
                {
                    fAp += (int)growth["ap"][m_nGrowthLevel];
                }

                if (growth.ContainsKey("ap_max"))
                {
                    fApMax += (int)growth["ap_max"][m_nGrowthLevel];
                }
            }

            float fRate = (fApMax - fAp) * m_curData.fAccuracy;

            fAp += fRate;
            fDamage = UnityEngine.Random.Range(fAp, fApMax);
            fTargetDp = monTarget.m_curData.fDp;
        }
        else
        {
            if (m_immunePhysic)
            {
                return false;
            }

            // Default physical attack: current stats plus growth plus optional level-clamped
            // "ap"/"ap_max" parameters, then the same accuracy lift.
            float fApMax = m_curData.fApMax;
            float fAp = m_curData.fAp;

            if (null != growth)
            {
                if (growth.ContainsKey("ap"))
                {
                    fAp += (int)growth["ap"][m_nGrowthLevel];
                }

                if (growth.ContainsKey("ap_max"))
                {
                    fApMax += (int)growth["ap_max"][m_nGrowthLevel];
                }
            }

            if (func.param.ContainsKey("ap"))
            {
                int idx = func.param["ap"].Length - 1;
                if (idx > m_nLevel)
                {
                    idx = m_nLevel;
                }

                fAp += float.Parse(func.param["ap"][idx], System.Globalization.CultureInfo.InvariantCulture);
                fApMax += float.Parse(func.param["ap_max"][idx], System.Globalization.CultureInfo.InvariantCulture);
            }

            float fRate = (fApMax - fAp) * m_curData.fAccuracy;
            fAp += fRate;

            fDamage = UnityEngine.Random.Range(fAp, fApMax);
            fTargetDp = monTarget.m_curData.fDp;
        }

        // Defence reduces damage by 100 / (100 + defence), then (_rate + fDamage) scales it: 50
        // against defence 25 gives 40, and with a fDamage bonus of 0.1 gives 44.
        fDamage = ((fDamage * 100.0f) / (100 + fTargetDp)) * (_rate + m_curData.fDamage);

        if(true == isCritical)
        {
            fDamage *= m_curData.fCritical;
        }

        // Every successful hit deals at least 1 damage.
        if (fDamage < 1.0f)
        {
            fDamage = 1.0f;
        }

        monTarget.damage(this, fDamage, _weaponType, _bullet);
        return true;
    }

    /// <summary>
    /// Finds the point on a waypoint path nearest to ptTowerPos. Waypoints with an UnAttackable
    /// component are skipped, and positions are scaled by 1.25. The nearest waypoint and the
    /// segments to its neighbours are sampled, and the closest candidate wins. A zero vector counts
    /// as "no candidate", so Vector2.zero is returned when no waypoint qualifies.
    /// </summary>
    protected Vector2 calculate_closest_point_through_path(Vector2 ptTowerPos, Transform[] vPoints)
    {
        Vector2 vClosest = Vector2.zero;
        Vector2 vPrev = Vector2.zero;
        Vector2 vNext = Vector2.zero;
        float fMinDistance = 10000.0f;

        for (int i = 0; i < vPoints.Length; ++i)
        {
            if (null != vPoints[i].GetComponent<UnAttackable>())
            {
                continue;
            }

            // Waypoint positions are scaled by 1.25 to put them in the tower's coordinates, and
            // neighbour points get the same scale.
            Vector3 vPoint = vPoints[i].localPosition * 1.25f;
            float fDistance = Vector2.Distance(ptTowerPos, vPoint);
            if (fDistance < fMinDistance)
            {
                fMinDistance = fDistance;
                vClosest = vPoint;

                if (i > 0)
                {
                    vPrev = vPoints[i - 1].localPosition * 1.25f;
                }

                if (i < vPoints.Length - 1)
                {
                    vNext = vPoints[i + 1].localPosition * 1.25f;
                }
            }
        }

        Vector2 vOnPrevLine = Vector2.zero;
        if (false == vPrev.Equals(Vector2.zero))
        {
            vOnPrevLine = find_shortest_pos_on_line(ptTowerPos, vClosest, vPrev, 10);
        }

        Vector2 vOnNextLine = Vector2.zero;
        if (false == vNext.Equals(Vector2.zero))
        {
            vOnNextLine = find_shortest_pos_on_line(ptTowerPos, vClosest, vNext, 10);
        }

        Vector2 vResult = Vector2.zero;
        fMinDistance = 10000.0f;

        Vector2[] arrCandidate = new Vector2[3];
        arrCandidate[0] = vClosest;
        arrCandidate[1] = vOnPrevLine;
        arrCandidate[2] = vOnNextLine;

        // Candidates equal to zero are ignored, so a neighbour or waypoint that lies exactly at
        // the origin is never chosen.
        for (int i = 0; i < 3; ++i)
        {
            if (arrCandidate[i].Equals(Vector2.zero))
            {
                continue;
            }

            float fDistance = Vector2.Distance(arrCandidate[i], ptTowerPos);
            if (fDistance < fMinDistance)
            {
                fMinDistance = fDistance;
                vResult = arrCandidate[i];
            }
        }

        return vResult;
    }

    /// <summary>
    /// Samples cntDensity evenly spaced points from vLineA toward vLineB and returns the closest
    /// one. With density 10 the fractions are 0, 0.1, … 0.9, so vLineB itself is never sampled.
    /// </summary>
    private Vector2 find_shortest_pos_on_line(Vector2 vPos, Vector2 vLineA, Vector2 vLineB, int cntDensity)
    {
        float fMinDistance = 10000.0f;
        Vector2 vPoint = new Vector2(0.0f, 0.0f);
        Vector2 vResult = new Vector2(0.0f, 0.0f);

        for (int i = 0; i < cntDensity; ++i)
        {
            vPoint = Vector2.Lerp(vLineA, vLineB, i * (1.0f / cntDensity));
            float fDistance = Vector2.Distance(vPoint, vPos);
            if (fDistance < fMinDistance)
            {
                fMinDistance = fDistance;
                vResult = vPoint;
            }
        }

        return vResult;
    }

    /// <summary>
    /// Ellipse test around this unit: dx² / m_areaXrp + dy² / m_areaYrp must be below 1. With
    /// divisors 10000 and 5625, an offset of (60, 45) gives 0.36 + 0.36 = 0.72, inside; points
    /// exactly on the edge count as outside.
    /// </summary>
    public bool check_area(Vector3 _position)
    {
        float fDx = transform.localPosition.x - _position.x;
        float fDy = transform.localPosition.y - _position.y;
        float fValue = (fDx * fDx) / m_areaXrp + (fDy * fDy) / m_areaYrp;

        return fValue < 1.0f;
    }

    /// <summary>
    /// Same ellipse test as check_area, but centred on the home point m_vStandByPos.
    /// </summary>
    public bool check_barrack_area(Vector3 _position)
    {
        float fDx = m_vStandByPos.x - _position.x;
        float fDy = m_vStandByPos.y - _position.y;
        float fValue = (fDx * fDx) / m_areaXrp + (fDy * fDy) / m_areaYrp;

        return fValue < 1.0f;
    }

    /// <summary>
    /// Plays a one-shot animation on track 0, updates facing, stores the skill on the animation for
    /// handle_spine_event, and optionally queues the idle loop after it. It returns the animation's
    /// duration, or 0 when the skeleton data has no animation of that name.
    /// </summary>
    protected float play_ani(string _ani, ref _AgentSkill _skill, bool _addIdle = true)
    {
        m_skeletonUnit.state.SetAnimation(0, _ani, false);
        update_dir();

        Spine.Animation ani = m_skeletonData.FindAnimation(_ani);
        if (null == ani)
        {
            return 0.0f;
        }

        // Spine events fired by this animation hand this skill to the coroutine they start.
        ani.m_skill = _skill;

        if (_addIdle)
        {
            m_skeletonUnit.state.AddAnimation(0, m_idle, true, 0.0f);
        }

        return ani.duration;
    }

    /// <summary>
    /// Like play_ani but without the skill or a queued idle; _loop picks a looping animation. It
    /// returns the duration, 0 if unknown.
    /// </summary>
    protected float set_ani(string _ani, bool _loop = false)
    {
        m_skeletonUnit.state.SetAnimation(0, _ani, _loop);
        update_dir();

        Spine.Animation ani = m_skeletonData.FindAnimation(_ani);
        if (null == ani)
        {
            return 0.0f;
        }

        return ani.duration;
    }

    protected void add_ani(string _ani, bool _loop = true, float _delay = 0.0f)
    {
        m_skeletonUnit.state.AddAnimation(0, _ani, _loop, _delay);
    }

    /// <summary>
    /// Each Spine event starts the coroutine named after the event, passing the skill stored on the
    /// playing animation. Events on an inactive object are dropped, since Unity cannot start
    /// coroutines there.
    /// </summary>
    protected void handle_spine_event(TrackEntry entry, Spine.Event e)
    {
        if (!gameObject.activeSelf)
        {
            return;
        }

        StartCoroutine(e.Data.Name, new object[] { entry.animation.m_skill });
    }

    /// <summary>
    /// Stops Update from ticking states and pauses the unit until un_stun.
    /// </summary>
    public void stun()
    {
        m_isNeutralized = true;
        pause();
    }

    public void un_stun()
    {
        m_isNeutralized = false;
        resume();
    }

    /// <summary>
    /// Like stun, but also fades the "front/imgIce" overlay in from transparent over 0.3 seconds.
    /// </summary>
    public void freeze()
    {
        Image imgIce = transform.Find("front/imgIce").GetComponent<Image>();
        imgIce.enabled = true;
        imgIce.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
        imgIce.DOFade(1.0f, 0.3f);

        m_isNeutralized = true;
        pause();
    }

    /// <summary>
    /// Fades the ice overlay out over 0.3 seconds and disables it once the fade completes, then
    /// lifts the neutralized state and resumes the unit.
    /// </summary>
    public void un_freeze()
    {
        Image imgIce = transform.Find("front/imgIce").GetComponent<Image>();
        imgIce.DOFade(0.0f, 0.3f).OnComplete(() => { imgIce.enabled = false; });

        m_isNeutralized = false;
        resume();
    }

    /// <summary>
    /// Damage over time: reads the level-clamped count, delay and duration, waits the delay, then
    /// hits the skill's targets count times, one hit per duration. The loop stops early on game
    /// over or once this unit is dead.
    /// </summary>
    public IEnumerator co_dot_damage(_AgentSkill _skill, string _func)
    {
        _FuncParam func = _skill.funcs[_func];

        int idx = func.param["count"].Length - 1;
        if (idx > m_nLevel)
        {
            idx = m_nLevel;
        }
        int count = int.Parse(func.param["count"][idx]);

        idx = func.param["delay"].Length - 1;
        if (idx > m_nLevel)
        {
            idx = m_nLevel;
        }
        float delay = float.Parse(func.param["delay"][idx], System.Globalization.CultureInfo.InvariantCulture);
        yield return StartCoroutine(co_wait_for_time(delay));

        idx = func.param["duration"].Length - 1;
        if (idx > m_nLevel)
        {
            idx = m_nLevel;
        }
        float duration = float.Parse(func.param["duration"][idx], System.Globalization.CultureInfo.InvariantCulture);

        while (KgGameLogic.s_isGameOver == false && 0 < count)
        {
            if (is_valid(this) == false)
            {
                yield break;
            }

            // Each tick applies _func to the skill's current targets; a blood effect is then shown
            // on this unit.
            fn_melee(ref _skill, _func);
            --count;

            GameObject fx = PrefabPool.instance().pop_unit("Eff_Blood", "prefab", "/Effect/");
            fx.transform.SetParent(m_effect, false);
            fx.transform.localPosition = get_damage_pos();
            // Sorting orders follow the same depth rule as update_dir (480 minus the rounded y),
            // two and three steps higher so the spray sits just in front.
            fx.transform.Find("Bllod_Part/Par_Blood Spray").GetComponent<ParticleSystemRenderer>().sortingOrder = 482 - (int)(transform.localPosition.y + 0.5f);
            fx.transform.Find("Bllod_Part/Par_Blood").GetComponent<ParticleSystemRenderer>().sortingOrder = 483 - (int)(transform.localPosition.y + 0.5f);
            fx.SetActive(true);
            // The effect returns to the pool 0.25 seconds before the next tick.
            PrefabPool.instance().return_to_pool("Eff_Blood", fx, duration - 0.25f);

            yield return StartCoroutine(co_wait_for_time(duration));
        }
    }

    /// <summary>
    /// Converts an absolute speed into a fraction of the level-clamped base speed before buffing:
    /// base 40 and speedA 30 give (40 - 30) / 40 = 0.25. The same value is removed after duration.
    /// </summary>
    public IEnumerator co_speed_a_buff(float speedA, float duration)
    {
        int idx = m_unitStat.fSpeed.Length - 1;
        if (idx > m_nLevel)
        {
            idx = m_nLevel;
        }

        float speed = (m_unitStat.fSpeed[idx] - speedA) / m_unitStat.fSpeed[idx];

        add_speed(speed);
        yield return StartCoroutine(co_wait_for_time(duration));
        sub_speed(speed);
    }

    /// <summary>
    /// Applies speed for duration, then removes the same amount.
    /// </summary>
    public IEnumerator co_speed_p_buff(float speed, float duration)
    {
        add_speed(speed);
        yield return StartCoroutine(co_wait_for_time(duration));
        sub_speed(speed);
    }

    /// <summary>
    /// Uses Unity's WaitForSeconds instead of co_wait_for_time, so the stun length does not go
    /// through the unit's waiting helper.
    /// </summary>
    public IEnumerator co_stun(float _duration)
    {
        stun();

        yield return new WaitForSeconds(_duration);

        un_stun();
    }

    public void on_ready_reset_stand_by_pos()
    {
        transform.Find("imgArea").gameObject.SetActive(true);
    }

    public void on_cancel_reset_stand_by_pos()
    {
        transform.Find("imgArea").gameObject.SetActive(false);
    }

    /// <summary>
    /// Returns a displacement, not a position: direction × duration × game speed × move speed. The
    /// result is added to the current position by callers.
    /// </summary>
    public Vector3 predict_position(float _duration)
    {
        return (get_direction() * (_duration * KgGameLogic.get_game_speed() * get_move_speed()));
    }

    /// <summary>
    /// Mirrors the damage offset by facing: (12, 40) with facing -1 gives (-12, 40).
    /// </summary>
    public Vector3 get_damage_pos()
    {
        Vector3 vDamagePos = m_posDamage;
        vDamagePos.x = vDamagePos.x * m_fDirection;
        return vDamagePos;
    }

    /// <summary>
    /// Falls back to the unit's own object when there is no "d_pos" child.
    /// </summary>
    public GameObject get_damage_pos_object()
    {
        Transform tr = m_unit.Find("d_pos");
        if (tr != null)
        {
            return tr.gameObject;
        }
        else
        {
            return gameObject;
        }
    }

    /// <summary>
    /// Clamps HP and refreshes the bar. At zero or below the unit dies; at full HP the bar is
    /// hidden; anywhere between it is shown. The fill is HP / max HP, e.g. 30 / 120 gives 0.25.
    /// </summary>
    public void update_hp(TowerProc.eTowerType bulletType = TowerProc.eTowerType.eTYPE_NONE, GameObject bullet = null)
    {
        if (m_fHp <= 0.0f)
        {
            m_fHp = 0.0f;

            dead(bulletType, bullet);
        }
        else if (m_fMaxHp <= m_fHp)
        {
            m_fHp = m_fMaxHp;

            if (null != m_progBG)
            {
                m_progBG.parent.gameObject.SetActive(false);
            }
        }
        else
        {
            if (null != m_progBG)
            {
                m_progBG.parent.gameObject.SetActive(true);
            }
        }

        if (null != m_progBG)
        {
            m_progBG.GetComponent<Image>().fillAmount = m_fHp / m_fMaxHp;
        }
    }

    /// <summary>
    /// Applies damage unless the unit is invincible, dead or inactive, in which case it returns
    /// false. It runs OnBuff, subtracts HP, flashes the sprite on survival, and on a kill gives the
    /// attacker experience and lets summoners spawn units. HP is then refreshed, and a dying unit
    /// with self_destruct damages nearby allies.
    /// </summary>
    public bool damage(Agent _attacker, float fDamage, TowerProc.eTowerType bulletType = TowerProc.eTowerType.eTYPE_NONE, GameObject bullet = null)
    {
        if (true == m_isInvinsible)
        {
            return false;
        }

        if (is_dead() || false == isActiveAndEnabled)
        {
            return false;
        }

        // OnBuff runs before the HP change; by default it is init_buff, which rebuilds m_curData.
        OnBuff(this);
        m_fHp -= fDamage;

        if (m_fHp > 0.0f)
        {
            if (fDamage > 0.0f)
            {
                StartCoroutine(co_damaged(bulletType, bullet));
            }
        }
        else if (null != _attacker)
        {
            // The killing blow gives the attacker this unit's giveExp, which update_exp may share
            // with nearby heroes.
            _attacker.update_exp(m_unitInfo.giveExp);

            // An attacker of monster type or higher whose first skill has "summon" spawns count
            // copies of the named monster. The level index is clamped with this victim's m_nLevel.
            if (true == (_attacker.m_unitType >= E_UNIT_TYPE.MONSTER) && _attacker.m_unitInfo.arrSkills[0].funcs.ContainsKey("summon"))
            {
                MonProc mon = (MonProc)_attacker;
                _FuncParam func = _attacker.m_unitInfo.arrSkills[0].funcs["summon"];

                int idx = func.param["summon"].Length - 1;
                if (idx > m_nLevel)
                {
                    idx = m_nLevel;
                }

                string summon = func.param["summon"][idx];

                idx = func.param["count"].Length - 1;
                if (idx > m_nLevel)
                {
                    idx = m_nLevel;
                }
                int count = int.Parse(func.param["count"][idx]);

                for (int i = 0; i < count; ++i)
                {
                    KgGameLogic.instance().summon_monster(summon, mon);
                }
            }
        }

        update_hp(bulletType, bullet);

        //꺼질 경우 주변을 폭발시킨다..
        if (m_fHp <= 0.0f && m_unitInfo.arrSkills[0].funcs.ContainsKey("self_destruct"))
        {
            // The blast radius defaults to 100 and can be set by a level-clamped "radius"
            // parameter. It is a plain circle, not the flattened ellipse used elsewhere.
            _FuncParam func = m_unitInfo.arrSkills[0].funcs["self_destruct"];
            float fRadius = 100.0f;
            if(func.param.ContainsKey("radius"))
            {
                int idx = func.param["radius"].Length - 1;
                if (idx > m_nLevel)
                {
                    idx = m_nLevel;
                }

                fRadius = float.Parse(func.param["radius"][idx], System.Globalization.CultureInfo.InvariantCulture);
            }

            // Each live, attackable ally in range takes calc_damage from this dying unit with no
            // growth bonuses.
            for(int i = 0; i < s_listAlly.Count; ++i)
            {
                Agent ally = s_listAlly[i];
                float fDistance = Vector2.Distance(ally.transform.localPosition, transform.localPosition);
                if(false == ally.is_dead() && false == ally.m_isUnAttackable && fRadius > fDistance)
                {
                    calc_damage(ref func, ally, false, null);
                }
            }
        }


        return true;
    }

    /// <summary>
    /// Hit feedback: red tint and a shrink to 87.5% scale, an arrow or magic hit effect at the
    /// "death" bone (or the damage offset), a darker tint one step later, then white and the
    /// original scale.
    /// </summary>
    protected IEnumerator co_damaged(TowerProc.eTowerType bulletType, GameObject bullet)
    {
        yield return StartCoroutine(co_wait_for_time(0.0f));

        m_skeletonUnit.skeleton.SetColor(COLOR_DAMAGE);
        m_skeletonUnit.transform.localScale = m_orgScale * 0.875f;

        if (bulletType == TowerProc.eTowerType.eTYPE_ARCHER)
        {
            GameObject fx = PrefabPool.instance().pop_unit("Eff_Hit_Arrow", "prefab", "/Effect/");
            fx.transform.SetParent(m_effect, false);

            Bone bone = m_skeletonUnit.skeleton.FindBone("death");
            if (bone != null)
            {
                fx.transform.position = m_skeletonUnit.transform.TransformPoint(new Vector3(bone.WorldX, bone.WorldY));
            }
            else
            {
                fx.transform.localPosition = m_posDamage;
            }

            fx.SetActive(true);

            PrefabPool.instance().return_to_pool("Eff_Hit_Arrow", fx, 2.0f);
        }
        else if (bulletType == TowerProc.eTowerType.eTYPE_MAGIC)
        {
            GameObject fx = PrefabPool.instance().pop_unit("Eff_Hit_Magic", "prefab", "/Effect/");
            fx.transform.SetParent(m_effect, false);

            Bone bone = m_skeletonUnit.skeleton.FindBone("death");
            if (bone != null)
            {
                fx.transform.position = m_skeletonUnit.transform.TransformPoint(new Vector3(bone.WorldX, bone.WorldY));
            }
            else
            {
                fx.transform.localPosition = m_posDamage;
            }

            fx.SetActive(true);

            PrefabPool.instance().return_to_pool("Eff_Hit_Magic", fx, 2.0f);
        }

        yield return StartCoroutine(co_wait_for_time(0.0f));

        m_skeletonUnit.skeleton.SetColor(COLOR_DAMAGE2);
        yield return StartCoroutine(co_wait_for_time(0.0f));

        m_skeletonUnit.skeleton.SetColor(Color.white);
        m_skeletonUnit.transform.localScale = m_orgScale;
    }

    /// <summary>
    /// Marks the unit dead and tears it down through disable_agent, so states stop and attacker
    /// links are cut. It hides the bar and shadow, runs the _dead hook and resets speed to 1. The
    /// death coroutine starts only while the object is still active and enabled.
    /// </summary>
    public void dead(TowerProc.eTowerType bulletType, GameObject _bullet)
    {
        m_isDied = true;
        disable_agent();

        if (null != m_progBG)
        {
            m_progBG.parent.gameObject.SetActive(false);
        }
            
        if (null != m_shadow)
        {
            m_shadow.SetActive(false);
        }
        
        _dead();
        // Speed goes back to 1 so buffs or slows active at death do not change the death
        // animation.
        update_speed(1.0f);

        if (isActiveAndEnabled)
        {
            StartCoroutine(co_dead(bulletType, _bullet));
        }
    }

    public virtual void _dead()
    {

    }

    /// <summary>
    /// Side 1 units report the kill, play "death" with an effect chosen by the killing weapon, then
    /// optionally loop "death_idle" for 3 seconds and play "death_end" before release. Other sides
    /// go through _co_dead.
    /// </summary>
    protected virtual IEnumerator co_dead(TowerProc.eTowerType bulletType, GameObject _bullet)
    {
        yield return StartCoroutine(co_wait_for_time(0.0f));

        if (m_side == 1)
        {
            KgGameLogic.instance().StartCoroutine(KgGameLogic.instance().co_monster_killed(gameObject));

            float duration = set_ani("death");

            if (bulletType == TowerProc.eTowerType.eTYPE_CANNON)
            {
                Bone bone = m_skeletonUnit.skeleton.FindBone("death");
                if (bone != null)
                {
                    Vector3 vPos = m_skeletonUnit.transform.TransformPoint(new Vector3(bone.WorldX, bone.WorldY));

                    GameObject fx = PrefabPool.instance().pop_unit("Eff_DeathByCannon", "prefab", "/Effect/");
                    fx.transform.SetParent(m_effect, false);
                    fx.transform.position = vPos;
                    fx.SetActive(true);

                    PrefabPool.instance().return_to_pool("Eff_DeathByCannon", fx, 3.0f);
                }
            }
            else if (bulletType == TowerProc.eTowerType.eTYPE_ARCHER)
            {
                Bone bone = m_skeletonUnit.skeleton.FindBone("death_archer");
                if (bone != null)
                {
                    GameObject fx = PrefabPool.instance().pop_unit("Eff_DeathByArcher", "prefab", "/Effect/");
                    fx.transform.SetParent(m_effect, false);
                    fx.SetActive(true);

                    BoneFollower follower = fx.GetComponent<BoneFollower>();
                    follower.followBoneRotation = false;
                    follower.boneName = "death_archer";
                    follower.SkeletonRenderer = m_skeletonUnit;

                    // The archer effect follows the "death_archer" bone and uses the unit's
                    // sorting order so it layers with the body.
                    fx.transform.Find("spineEff").GetComponent<MeshRenderer>().sortingOrder = m_meshUnit.sortingOrder;

                    PrefabPool.instance().return_to_pool("Eff_DeathByArcher", fx, 3.25f);
                }
            }
            else if (bulletType == TowerProc.eTowerType.eTYPE_MAGIC)
            {
                Bone bone = m_skeletonUnit.skeleton.FindBone("death");
                if (bone != null)
                {
                    Vector3 vPos = m_skeletonUnit.transform.TransformPoint(new Vector3(bone.WorldX, bone.WorldY));

                    GameObject fx = PrefabPool.instance().pop_unit("Eff_DeathByMagic", "prefab", "/Effect/");
                    fx.transform.SetParent(m_effect, false);
                    fx.transform.position = vPos;
                    fx.SetActive(true);

                    PrefabPool.instance().return_to_pool("Eff_DeathByMagic", fx, 3.0f);
                }
            }

            // Waits the full death animation; set_ani returned 0 if the skeleton has no "death"
            // animation.
            yield return StartCoroutine(co_wait_for_time(duration));

            Spine.Animation ani = m_skeletonData.FindAnimation("death_idle");
            if (ani != null)
            {
                m_skeletonUnit.state.SetAnimation(0, "death_idle", true);
                yield return StartCoroutine(co_wait_for_time(3.0f));
                yield return StartCoroutine(co_wait_for_time(set_ani("death_end")));
            }

            m_skeletonUnit.skeleton.SetColor(Color.white);
            // The release delay is 0.5 seconds after the last animation finishes.
            release(0.5f);
            yield break;
        }

        float fWait = 0.0f;

        m_skeletonUnit.skeleton.SetColor(Color.white);
        
        _co_dead(fWait);
    }

    /// <summary>
    /// Plays "death", plays the death sound when sound is on, and releases the unit half a second
    /// after the animation ends.
    /// </summary>
    protected virtual void _co_dead(float _wait)
    {
        _wait = _wait + set_ani("death");

        if (Globals.instance().soundOn == true && null != m_audioSource && m_audioClip.Length > 1 && null != m_audioClip[0])
        {
            m_audioSource.PlayOneShot(m_audioClip[0]);
        }

        release(_wait + 0.5f);
    }

    /// <summary>
    /// Adds experience to this unit. A warrior also shares the amount with live heroes within its
    /// 200 by 150 ellipse: each hero's m_nExp gets an integer share, and _update_exp is called with
    /// the full amount.
    /// </summary>
    public void update_exp(int _giveExp)
    {
        if (null == this)
        {
            return;
        }

        if (m_unitType == E_UNIT_TYPE.WARRIOR)
        {
            List<HeroProc> listEnemy = new List<HeroProc>();
            for (int i = 0; i < HeroProc.s_listHero.Count; ++i)
            {
                if (null == HeroProc.s_listHero[i])
                {
                    continue;
                }

                HeroProc hero = HeroProc.s_listHero[i].GetComponent<HeroProc>();

                if (null == hero || true == hero.is_dead())
                {
                    continue;
                }

                // Squared radii are passed, matching the squared divisors of the ellipse test.
                if (check_area(hero.transform.localPosition, 200.0f * 200.0f, 150.0f * 150.0f))
                {
                    listEnemy.Add(hero);
                }
            }

            if (listEnemy.Count > 0)
            {
                // Integer division drops the remainder: 100 experience among 3 heroes gives 33
                // each.
                int exp = _giveExp / listEnemy.Count;

                for (int i = 0; i < listEnemy.Count; ++i)
                {
                    HeroProc hero = listEnemy[i];
                    hero.m_nExp += exp;
                    hero._update_exp(_giveExp);
                }
            }
        }

        m_nExp += _giveExp;
        _update_exp(_giveExp);
    }

    public virtual void _update_exp(int _giveExp)
    {

    }

    /// <summary>
    /// Direction is the normalized movement since the last call; Unity's Normalize gives zero when
    /// the unit has not moved.
    /// </summary>
    public void update_dir()
    {
        m_vDirection = transform.localPosition - m_vOldPos;
        m_vDirection.Normalize();

        _update_dir();

        m_vOldPos = transform.localPosition;

        if (null != m_meshUnit)
        {
            // Depth by height: lower on screen means a larger sorting order, drawn in front. y 100
            // gives 380, and y 99.6 rounds to 100 and also gives 380.
            m_meshUnit.sortingOrder = 480 - (int)(m_vOldPos.y + 0.5f);
        }
    }

    protected virtual void _update_dir()
    {

    }

    /// <summary>
    /// Faces right when the look-at x is greater and left when smaller, mirroring m_unit; equal x
    /// keeps the current facing.
    /// </summary>
    protected void set_direction(float fCurX, float fLookAtX)
    {
        if (fCurX == fLookAtX)
        {
            return;
        }

        if (fCurX < fLookAtX)
        {
            m_fDirection = 1;
        }
        else
        {
            m_fDirection = -1;
        }

        m_unit.localScale = new Vector3(m_fDirection, 1.0f, 1.0f);
    }

    public Vector3 get_direction()
    {
        return m_vDirection;
    }

    public float direction()
    {
        return m_fDirection;
    }
}
