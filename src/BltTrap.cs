/*
 * A thrown trap unit. fire loads stats and skill data for an avatar and level, then tweens the
 * object along a curved DOTween path to the target. On arrival it either installs, playing set
 * then looping idle and starting its states, or goes off at once. Going off spawns a scaled
 * explosion, plays a sound, reports to the game logic, runs an optional rollback once and releases
 * the unit. The idle state waits on target search, then switches to an attack state that runs the
 * same trigger routine. A static list lets pause and resume reach every live trap.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BltTrap : Agent {
    /// <summary>
    /// Filled in OnEnable and emptied in OnDisable; set_game_pause_trap walks it.
    /// </summary>
    public static List<BltTrap> m_listTrap = new List<BltTrap>();

    public string m_bulletStart = string.Empty;
    public string m_bulletSet = "down";
    public string m_bulletIdle = "idle";
    public string m_bulletHit = "hit";
    public string m_bulletEnd = string.Empty;

    public AudioClip m_audioHit = null;

    [HideInInspector]
    public _Fighter m_data;
    [HideInInspector]
    public Agent m_parent;
    [HideInInspector]
    public _AgentSkill m_skill;

    public float m_duration {
        get;
        private set;
    }

    public static void set_game_pause_trap(bool _pause)
    {
        if( true == _pause )
        {
            for( int i=0;i<m_listTrap.Count;++i )
            {
                m_listTrap[ i ].pause();
            }
        }
        else
        {
            for( int i=0;i<m_listTrap.Count;++i )
            {
                m_listTrap[ i ].resume();
            }
        }
    }

    private RollbackDelegate m_rollback = null;

    private Tween m_tween = null;

    public void OnEnable() {
        m_listTrap.Add(this);
        enable_agent(false);
    }

    public void OnDisable() {
        disable_agent();
        m_listTrap.Remove(this);
    }

    /// <summary>
    /// Straight-throw variant: it takes the skill directly, flies the three-point path of co_fire
    /// and leaves any stored rollback as it is.
    /// </summary>
    public void fire(ref _AgentSkill _skill, string _avatar, int _level, Vector3 _ptFrom, Vector3 _ptTo, bool _withFire = false) {
        m_unitType = E_UNIT_TYPE.BULLET;

        m_skill = _skill;

        m_nLevel = _level;
        m_data = FighterInfoLoader.instance().get_data(_avatar);
        m_unitStat = m_data.stat;
        // Per-level values are copied into this unit's own m_curData, which the critical roll in
        // co_state_idle later reads.
        m_unitStat.copy_data(ref m_curData, m_nLevel);

        m_unitInfo = m_data.info;
        m_unitInfo.reset_data(_level);

        transform.localPosition = _ptFrom;
        gameObject.SetActive(true);

        StartCoroutine(co_fire(_ptFrom, _ptTo, _withFire));
    }

    /// <summary>
    /// Arch variant: the skill is looked up by index after the info is reset to the level, and the
    /// rollback is kept until the trap goes off.
    /// </summary>
    public void fire(int _skillId, string _avatar, int _level, Vector3 _ptFrom, Vector3 _ptTo, bool _withFire = false, RollbackDelegate _rollback = null) {
        m_unitType = E_UNIT_TYPE.BULLET;

        m_data = FighterInfoLoader.instance().get_data(_avatar);
        m_unitStat = m_data.stat;
        m_unitStat.copy_data(ref m_curData, _level);

        m_unitInfo = m_data.info;
        m_unitInfo.reset_data(_level);

        m_skill = m_unitInfo.arrSkills[_skillId];
        m_nLevel = _level;

        m_rollback = _rollback;

        transform.localPosition = _ptFrom;
        gameObject.SetActive(true);

        StartCoroutine(co_fire_arch(_ptFrom, _ptTo, _withFire));
    }

    private IEnumerator co_fire(Vector3 _ptFrom, Vector3 _ptTo, bool _withFire) {
        yield return StartCoroutine(co_wait_for_time(0.0f));

        float targetDis = Vector2.Distance(_ptFrom, _ptTo);
        // Flight time grows with distance, e.g. 400 units gives (400 + 240) / 700 × 1.5 ≈ 1.37 s.
        float duration = ((targetDis + 240.0f) / 700.0f) * 1.5f;

        float fHeight = 50.0f;

        Vector3 [] arrPoints = new Vector3[ 3 ];
        // For a throw from (0,0) to (400,0) the end is (400,-10); point 0 is 37.5% of the way
        // there lifted 50, (150, 46.25); point 1 is halfway from point 0 to the end lifted 33,
        // (275, 51.1). The object jumps to point 0 first because the path starts there, not at
        // _ptFrom.
        arrPoints[ 2 ] = new Vector2(_ptTo.x, _ptTo.y - 10.0f);
        arrPoints[ 0 ] = Vector3.Lerp(_ptFrom, arrPoints[ 2 ], 0.375f );
        arrPoints[ 0 ] += new Vector3( 0.0f, fHeight, 0.0f );

        arrPoints[ 1 ] = Vector3.Lerp(arrPoints[ 0 ], arrPoints[ 2 ], 0.5f );
        arrPoints[ 1 ] += new Vector3( 0.0f, fHeight * 0.66f, 0.0f );

        transform.localPosition = arrPoints[ 0 ];

        if (true == _withFire)
        {
            // With _withFire the trap flies with an InBack ease and goes off on arrival; otherwise
            // it eases in and installs. timeScale is taken from the game speed at launch.
            m_tween = transform.DOLocalPath( arrPoints, duration, PathType.CatmullRom, PathMode.TopDown2D, 10 ).OnComplete(cb_fire_trap_set).SetEase(Ease.InBack).SetId(m_tagTween);
        }
        else
        {
            m_tween = transform.DOLocalPath( arrPoints, duration, PathType.CatmullRom, PathMode.TopDown2D, 10 ).OnComplete(cb_install_trap).SetEase(Ease.InSine).SetId(m_tagTween);
        }

        m_tween.timeScale = KgGameLogic.get_game_speed();

        yield return null;
    }

    private IEnumerator co_fire_arch(Vector3 _ptFrom, Vector3 _ptTo, bool _withFire ) {
        yield return StartCoroutine(co_wait_for_time(0.0f));

        float targetDis = Vector2.Distance(_ptFrom, _ptTo);
        float duration = ((targetDis + 200.0f) / 700.0f) * 1.5f;

        float diffY = _ptFrom.y - _ptTo.y;
        float minY = _ptTo.y;
        // minY + diffY is always the higher of the two y values, so the arch peak is set above
        // whichever end is higher.
        if (diffY < 0.0f) {
            diffY = -diffY;
            minY = _ptFrom.y;
        }

        // The extra lift is 30 per 240 units of distance, never below 15. From (0,0) to (480,100),
        // distance ≈ 490, disRate ≈ 2.04, so cy ≈ 100 + 61 = 161 and the duration is ≈ 1.48 s.
        float disRate = Vector2.Distance(_ptFrom, _ptTo) / 240.0f;
        if (disRate < 0.5f) {
            disRate = 0.5f;
        }

        float cy = minY + diffY + (30.0f * disRate);
        float cx = (_ptFrom.x + _ptTo.x) * 0.5f;

        // a and b are the quarter and three-quarter x positions between the ends, 120 and 360 in
        // that example; both use height cy.
        float a = (_ptFrom.x + cx) * 0.5f;
        float b = (_ptTo.x + cx) * 0.5f;

        _fire_arch3(_ptFrom, _ptTo, a, b, cy, cy, duration, _withFire);
    }

    private void _fire_arch3(Vector3 _ptFrom, Vector3 _ptTo, float xa, float xb, float ya, float yb, float duration, bool _withFire ) {
        // Samples Helper.bezierat_in in t steps of 0.125 between the exact endpoints, giving nine
        // points for the Catmull-Rom path to pass through.
        Vector3[] vPath = new Vector3[9];
        vPath[ 0 ] = _ptFrom;
        vPath[ 1 ] = new Vector3( Helper.bezierat_in(_ptFrom.x, xa, xb, _ptTo.x, 0.125f), Helper.bezierat_in(_ptFrom.y, ya, yb, _ptTo.y, 0.125f), 0.0f );
        vPath[ 2 ] = new Vector3( Helper.bezierat_in(_ptFrom.x, xa, xb, _ptTo.x, 0.25f), Helper.bezierat_in(_ptFrom.y, ya, yb, _ptTo.y, 0.25f), 0.0f );
        vPath[ 3 ] = new Vector3( Helper.bezierat_in(_ptFrom.x, xa, xb, _ptTo.x, 0.375f), Helper.bezierat_in(_ptFrom.y, ya, yb, _ptTo.y, 0.375f), 0.0f );
        vPath[ 4 ] = new Vector3( Helper.bezierat_in(_ptFrom.x, xa, xb, _ptTo.x, 0.5f), Helper.bezierat_in(_ptFrom.y, ya, yb, _ptTo.y, 0.5f), 0.0f );
        vPath[ 5 ] = new Vector3( Helper.bezierat_in(_ptFrom.x, xa, xb, _ptTo.x, 0.625f), Helper.bezierat_in(_ptFrom.y, ya, yb, _ptTo.y, 0.625f), 0.0f );
        vPath[ 6 ] = new Vector3( Helper.bezierat_in(_ptFrom.x, xa, xb, _ptTo.x, 0.75f), Helper.bezierat_in(_ptFrom.y, ya, yb, _ptTo.y, 0.75f), 0.0f );
        vPath[ 7 ] = new Vector3( Helper.bezierat_in(_ptFrom.x, xa, xb, _ptTo.x, 0.875f), Helper.bezierat_in(_ptFrom.y, ya, yb, _ptTo.y, 0.875f), 0.0f );
        vPath[ 8 ] = _ptTo;

        if (true == _withFire)
        {
            m_tween = transform.DOLocalPath( vPath, duration, PathType.CatmullRom, PathMode.TopDown2D, 10 ).OnComplete(cb_fire_trap_set).SetEase(Ease.InBack).SetId(m_tagTween);
        }
        else
        {
            m_tween = transform.DOLocalPath( vPath, duration, PathType.CatmullRom, PathMode.TopDown2D, 10 ).OnComplete(cb_install_trap).SetEase(Ease.InSine).SetId(m_tagTween);
        }
        m_tween.timeScale = KgGameLogic.get_game_speed();
    }

    private void cb_install_trap() {
        // Set plays once and idle is queued behind it to loop; start_state then starts the unit's
        // state flow.
        m_skeletonUnit.state.SetAnimation( 0, m_bulletSet, false );
        m_skeletonUnit.state.AddAnimation( 0, m_bulletIdle, true, 0.0f );
        
        start_state();
    }

    private void cb_fire_trap_set() {
        StartCoroutine( co_fire_trap( true ) );
    }
    private void cb_fire_trap() {
        StartCoroutine(co_fire_trap());
    }

    private IEnumerator co_fire_trap(bool _set = false) {
        if (true == _set)
        {
            // When arriving with _withFire, the set animation plays first, and the value set_ani
            // returns is waited before the hit.
            yield return StartCoroutine(co_wait_for_time(set_ani(m_bulletSet)));
        }
        set_ani(m_bulletHit);

        GameObject fx = PrefabPool.instance().pop_unit("imgExp", "prefab", "/atlasAni/");
        if (true == s_vOrgScale.Equals(Vector3.zero)) {
            s_vOrgScale = fx.transform.localScale;
        }

        // Level 2 gives rate 1.4: the effect sits 154 units below the trap at 1.4 times the cached
        // base scale, whose static field is shared by all traps.
        float fRate = 1.0f + 0.2f * m_nLevel;
        fx.transform.localPosition = gameObject.transform.localPosition + new Vector3(0.0f, -110.0f * fRate);
        fx.transform.localScale = s_vOrgScale * fRate;
        fx.SetActive(true);
        PrefabPool.instance().return_to_pool("imgExp", fx, 3.0f);

        SoundPool.instance().play_sound("tower3_shoot_1-1", null);

        KgGameLogic.instance().finalize_trap(this);

        if( null != m_rollback )
        {
            // The rollback is cleared after the call so a later trigger does not run it again.
            m_rollback();
            m_rollback = null;
        }

        yield return StartCoroutine(co_wait_for_time(0.0f));

        release(0.0f);
    }
    private void cb_finalize() {
        release(0.0f);
    }

    protected override IEnumerator co_state_idle() {
        // compute attack
        yield return StartCoroutine(co_wait_for_time(0.0f));
        set_ani(m_idle, true);

        int skillId = get_next_skill_id();
        // A negative id from get_next_skill_id falls back to skill 0.
        if (skillId < 0) {
            skillId = 0;
        }
        _AgentSkill skill = m_unitInfo.arrSkills[ skillId ];

        // Waits one co_wait_for_time(0) per pass for as long as search_target returns true; skill
        // is passed by ref, so the search can change it.
        while (true == search_target(ref skill)) {
            yield return StartCoroutine(co_wait_for_time(0.0f));
        }
        pop_next_skill_id();
        // The hit is critical when the random roll is at most the critical rate in m_curData.
        skill.isCritical = m_rand.rand() <= m_curData.fCriticalRate;

        // The attack runs co_fire_trap without the set step, so the trap goes off directly with
        // the hit animation.
        m_stateSequence.new_state("attack", co_fire_trap(), null, false, true);
    }
    private IEnumerator co_state_neutralized() {
        while (true) {
            // 더이상 idle 상태가 되지 않도록
            yield return StartCoroutine(co_wait_for_time(0.0f));
        }
    }

    private IEnumerator h2_s1_b_1(object [] param) {
        yield return null;
    }

    private static Vector3 s_vOrgScale = Vector3.zero;
}
