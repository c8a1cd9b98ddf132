/*
 * Drives a cannon tower that turns among eight facings toward enemies and fires from the launcher
 * that matches its facing. init loads stats, upgrade buffs and an elliptical attack range through
 * init_data, places the tower, and then calls on_start, either at once or after a build delay, to
 * arm the launchers and start the state machine. While the cooldown runs, the idle coroutine turns
 * the barrel toward a tracked target or sweeps it at random; it then searches for a target and
 * hands over to the attack coroutine. The attack coroutine leads the target, turns in steps, plays
 * the firing motion and restarts the cooldown. The per-launcher handlers send their shots through
 * co_fire_cannon, which reads the m_shiftIndex and m_vAttackTo values that the attack state leaves
 * behind.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Spine.Unity;
using DG.Tweening;
using com.ootii.Messages;
using UnityEngine.UI;

/// <summary>
/// Facing is an index from 0 to 7 that steps clockwise, as traced through get_cannon_shift_index: 0
/// up-right, 1 right, 2 down-right, 3 down, 4 down-left, 5 left, 6 up-left, 7 up (positive y). The
/// animation names end in that index plus one.
/// </summary>
public class CannonTower : Agent {    
    /// <summary>
    /// Holds every enabled, non-simulated cannon tower; each is added in OnEnable and removed in
    /// OnDisable, together with the shared tower list.
    /// </summary>
    public static List<CannonTower> s_listCannonTower = new List<CannonTower>();

    /// <summary>
    /// Both arrays are indexed by facing, so each needs at least eight entries. m_launcherPos gives
    /// the shot origin for a facing and m_fireEffect gives its muzzle flash.
    /// </summary>
    public Transform[] m_launcherPos;
    public GameObject[] m_fireEffect;

    public SkeletonAnimation m_skeletonInsignia;

    [HideInInspector] public _TowerData m_data;

    /// <summary>
    /// Step intervals, in seconds scaled by game speed: the slow idle sweep, the fast pace used
    /// both for tracking a target and for medium sweeps, and the pause per step while turning
    /// before a shot.
    /// </summary>
    public float c_shiftTime = 0.1875f;
    public float c_shiftTimeFast = 0.125f;
    public float c_shiftTimeAttack = 0.0625f;

    // cooltime
    float m_cooltimeA = 0f;
    /// <summary>
    /// The flat seconds (A) and the fraction (P) added to each skill cooldown, summed from
    /// CannonCooltime upgrades in init_data.
    /// </summary>
    float m_cooltimeP = 0f;

    /// <summary>
    /// Apart from the reset to 0 in on_start, this only ever moves by one step, with wrap-around,
    /// so every turn animates through neighbouring frames.
    /// </summary>
    int m_shiftIndex = 0;
    /// <summary>
    /// The predicted impact point, computed in co_state_attack and read later by co_fire_cannon
    /// each time a launcher fires.
    /// </summary>
    Vector3 m_vAttackTo;
    string m_curIdle = "idle_01";
    
    public int[] m_curSkillLevel
    {
        get;
        set;
    }

    /// <summary>
    /// Simulated copies only enable the unit and return early, so they never appear in the static
    /// tower lists.
    /// </summary>
    void OnEnable () {

        if (m_isSimulate)
        {
            enable_unit();
            return;
        }

        s_listTower.Add(this);
        s_listCannonTower.Add(this);

        enable_agent(false);
    }

    void OnDisable()
    {
        if (m_isSimulate)
        {
            disable_unit();
            return;
        }

        disable_agent();

        s_listTower.Remove(this);
        s_listCannonTower.Remove(this);
    }

    public override Vector3 get_base_pos()
    {
        return transform.localPosition;
    }

    /// <summary>
    /// Only the insignia is rescaled here, to the unit time scale multiplied by the requested
    /// scale.
    /// </summary>
    protected override void _set_speed_agent(float _timeScale)
    {
        if (m_skeletonInsignia)
        {
            m_skeletonInsignia.timeScale = m_unitTimeScale * _timeScale;
        }
    }

    public override void init_data(string strKey, bool _simulate = false)
    {        
        // Loads the tower record for strKey and derives the stats and info for the current
        // m_nLevel from it.
        m_strDataKey = strKey;
        m_data = TowerInfoLoader.instance().get_data(strKey);
        m_unitStat = m_data.stat;        
        m_unitStat.copy_data(ref m_curData, m_nLevel);
        m_unitInfo = m_data.info;
        m_unitInfo.reset_data(m_nLevel);
        m_grade = m_data.nGrade;

        // update temporary
        m_curRate.clear();
        m_skillBuff.Clear();

        // get cannon
        if (KgGameLogic.instance().m_dicUpgradeBuff.ContainsKey("Cannon"))
        {
            // Upgrades with a negative skill id apply to the whole tower. The others are grouped
            // into one rate per skill id, so two upgrades for skill 1 build up in the same entry.
            List<_UpgradeBuff> curBuff = KgGameLogic.instance().m_dicUpgradeBuff["Cannon"];
            for (int i = 0; i < curBuff.Count; i++)
            {
                // normal, hp, damage
                if (curBuff[i].skill < 0)
                {
                    m_curRate.update_buff(curBuff[i], strKey);
                }
                else
                {
                    _UnitCurStatRate skillRate;
                    // Reads any existing rate for this skill, updates it and stores it back; the
                    // write also adds the entry the first time.
                    if (!m_skillBuff.TryGetValue(curBuff[i].skill, out skillRate))
                        skillRate = new _UnitCurStatRate();
                    skillRate.update_buff(curBuff[i], strKey);
                    m_skillBuff[curBuff[i].skill] = skillRate;
                }
            }
        }
        
        // General buffs are folded into m_curData only after every upgrade has been read;
        // per-skill rates stay in m_skillBuff.
        m_curData.update_rate(m_curRate);

        // The cooldown modifiers restart from zero each time, so repeated calls do not add up.
        m_cooltimeA = 0;
        m_cooltimeP = 0;
        // get cannon cooltime
        if (KgGameLogic.instance().m_dicUpgradeBuff.ContainsKey("CannonCooltime"))
        {
            List<_UpgradeBuff> curBuff = KgGameLogic.instance().m_dicUpgradeBuff["CannonCooltime"];
            for (int i = 0; i < curBuff.Count; i++)
            {
                // A flat cooltime entry is checked first, and cooltime_p only when there is none.
                // The invariant culture makes a decimal point parse the same under any device
                // locale.
                if (curBuff[i].dicStat.ContainsKey("cooltime"))
                {                    
                    m_cooltimeA += float.Parse(curBuff[i].dicStat["cooltime"][0], System.Globalization.CultureInfo.InvariantCulture);
                }
                else if (curBuff[i].dicStat.ContainsKey("cooltime_p"))
                {
                    // Percent points become a fraction: 15 becomes 0.15.
                    m_cooltimeP += float.Parse(curBuff[i].dicStat["cooltime_p"][0], System.Globalization.CultureInfo.InvariantCulture) * 0.01f;
                }
            }
        }
        
        // Area
        _TargetParam param = m_data.info.arrSkills[0].mainTarget;
        // Range grows with level but stops at the last table entry. With four entries, level 6
        // uses index 3 and level 2 uses index 2.
        int count = param.fRx.Length - 1;
        if (count > m_nLevel) count = m_nLevel;
        m_areaXrp = param.fRx[count];

        // The percent bonus is applied before the flat one: base 200, fAttackRangeP 0.1 and
        // fAttackRange 20 give 200 + 20 + 20 = 240.
        m_areaXrp += m_areaXrp * m_curRate.fAttackRangeP;
        m_areaXrp += m_curRate.fAttackRange;

        // The vertical radius is three quarters of the horizontal one, which makes the range an
        // ellipse.
        m_areaYrp = m_areaXrp * 0.75f;
        
        var tResult = transform.Find("imgArea");
        var rArea = (RectTransform)tResult.transform;
        // Scale is radius / 200, so a radius of 240 gives 1.2. This has to happen before the radii
        // are squared below.
        rArea.localScale = new Vector3(m_areaXrp / 200, m_areaXrp / 200, 0);
        // From here on both radii hold squared values: 240 becomes 57600 and its vertical 180
        // becomes 32400.
        m_areaXrp *= m_areaXrp;
        m_areaYrp *= m_areaYrp;

        if(_simulate)
        {
            m_meshUnit.sortingLayerName = "Effect";
            m_meshUnit.sortingOrder = 100;
        }
        else
        {
            // Towers lower on screen draw in front. A localPosition.y of 120.6 rounds to 121 and
            // gives order 359, and the front canvas sits 10 above that, at 369.
            m_meshUnit.sortingOrder = 480 - (int)(transform.localPosition.y + 0.5f);
            if (m_front)
            {
                var tCanvas = m_front.GetComponent<Canvas>();
                tCanvas.sortingOrder = 480 - (int)(transform.localPosition.y + 0.5f) + 10;

                m_front.localPosition = Vector3.zero;
            }
        }
    }

    /// <summary>
    /// Places a newly built tower: it stores the build site, loads the data, picks the stand-by
    /// position, then shows the tower and calls on_start once the tower is ready.
    /// </summary>
    public void init(string strKey, Vector3 vStandByPos, Button site, int idSite, bool isSkipBuildTime)
    {
        m_unitType = E_UNIT_TYPE.TOWER;

        m_btnSite = site;
        m_idSite = idSite;

        init_data(strKey);

        // Keeps the insignia drawn just above the tower body, so this must follow init_data, which
        // sets the body's order.
        m_skeletonInsignia.GetComponent<MeshRenderer>().sortingOrder = m_meshUnit.sortingOrder + 1;
        m_skeletonInsignia.state.SetAnimation(0, "idle", true);

        // 탑의 대기 위치 설정
        if (vStandByPos.Equals(Vector3.zero))       // Zero Point가 들어오면 최단거리 적들의 위치와 가장 가까운 탑의 위치 확보
        {
            // With no paths, or no point within 100000 units, the stand-by position stays at the
            // zero vector.
            float fMin = 100000f;
            int nCount = AMap.instance().max_path();
            Vector2 vStandPoint = Vector2.zero;
            // Keeps the closest point from whichever path lies nearest to the tower.
            for (int i = 0; i < nCount; i++)
            {
                var vPoint = calculate_closest_point_through_path(transform.localPosition, AMap.instance().get_path_points(i));
                float fDist = Vector2.Distance(transform.localPosition, vPoint);
                if (fMin > fDist)
                {
                    fMin = fDist;
                    vStandPoint = vPoint;
                }
            }
            m_vStandByPos = new Vector3(vStandPoint.x, vStandPoint.y, 0);

        }
        else
        {
            m_vStandByPos = vStandByPos;
        }
        
        // The tower button stays disabled until on_start has finished setup.
        m_btnTower.interactable = false;

        transform.Find("imgArea").gameObject.SetActive(false);                

        // Skipping the build shows and starts the tower at once. Otherwise the smoke starts now,
        // the tower appears after 0.3 s, and it starts after 1 s.
        if (isSkipBuildTime)
        {
            gameObject.SetActive(true);
            on_start();
        }
        else
        {
            // Passing true makes DOTween ignore Unity's time scale. The tween's own timeScale is
            // set to the current game speed instead, and m_tagTween tags it as one of the tower's
            // tweens.
            DOVirtual.DelayedCall(0.3f, () => {
                Transform parSite = m_btnSite.transform.Find("Par_Site");
                if (parSite != null)
                    parSite.gameObject.SetActive(false);
                gameObject.SetActive(true);
                }, true).SetId(m_tagTween).timeScale = KgGameLogic.get_game_speed();

            GameObject fxBuildSmoke = PrefabPool.instance().pop_unit("Eff_Build", "tower");
            // The smoke is placed 16 units above the tower's position.
            fxBuildSmoke.transform.position = new Vector2(this.transform.position.x,this.transform.position.y + 16f);
            fxBuildSmoke.SetActive(true);
            DOVirtual.DelayedCall(1f,
                () => {
                    SoundPool.instance().play_sound("tower_build_3-1");

                    // The smoke goes back under the same pool key it was taken from, before
                    // on_start runs.
                    PrefabPool.instance().return_to_pool("Eff_Build", fxBuildSmoke);
                    on_start();
                }, true).SetId(m_tagTween).timeScale = KgGameLogic.get_game_speed();
        }        
    }

    /// <summary>
    /// Arms the launchers with the tower's grade and resets the facing to 0 before the passive and
    /// the state machine start; the button is enabled last.
    /// </summary>
    protected void on_start()
    {
        for (int i = 0; i < m_launchers.Length; i++)        
            m_launchers[i].init(m_grade);                

        m_shiftIndex = 0;

        init_passive();
        start_state();

        m_btnTower.interactable = true;
    }

    /// <summary>
    /// Idle has two phases. While the cooldown runs it only turns; then it searches, and once
    /// search_target returns false it rolls the critical and switches to the attack state.
    /// </summary>
    protected override IEnumerator co_state_idle()
    {
        yield return StartCoroutine(co_wait_for_time(0f, false));

        // Shows the idle frame for the current facing, so facing 2 plays idle_03.
        m_curIdle = "idle_0" + (m_shiftIndex + 1);
        m_skeletonUnit.state.SetAnimation(0, m_curIdle, true);

        yield return StartCoroutine(co_wait_for_time(0f, false));

        int count = 0;
        int nRand = 0;
        int nPPrevRand = -1;
        int nPrevRand = -1;
        // The timers count down in game-scaled time measured from prevTime. count and the random
        // picks are shared with _state_idle_shift, so a sweep carries on after tracking ends.
        float curShiftTime = c_shiftTime;
        float shiftTime = c_shiftTime;
        float prevTime = Time.time;

        while (m_isCoolTime)
        {            
            yield return StartCoroutine(co_wait_for_time(0f, false));

            if (is_valid(m_target))
            {
                // At game speed 2, 0.05 s of real time removes 0.1 s from the timer.
                curShiftTime -= (Time.time - prevTime) * KgGameLogic.get_game_speed();
                prevTime = Time.time;
                
                if (curShiftTime <= 0f)
                {
                    curShiftTime = c_shiftTimeFast;

                    // Each time the fast timer runs out, the barrel moves one step toward the
                    // target's sector, so it lags behind targets that move quickly.
                    int index = get_cannon_shift_index(m_target.transform.localPosition);
                    int diff = m_shiftIndex - index;

                    if (diff != 0)
                    {
                        // count is the shortest number of steps around the ring of eight: facings
                        // 7 and 1 give diff 6 and count 2.
                        if (Mathf.Abs(diff) > 4)
                            count = 8 - Mathf.Abs(diff);
                        else
                            count = Mathf.Abs(diff);

                        // The barrel turns clockwise when diff is above 4 or between -3 and -1,
                        // and counterclockwise otherwise, including at exactly 4 or -4. From 7
                        // toward 1 it goes to 0; from 3 toward 1 it goes to 2.
                        if ((diff >= 0 && diff > 4) || (diff < 0 && diff > -4))
                        {
                            m_shiftIndex = (m_shiftIndex + 1) % 8;

                            m_curIdle = "idle_0" + (m_shiftIndex + 1);
                            m_skeletonUnit.state.SetAnimation(0, m_curIdle, false);                            
                        }
                        else
                        {
                            // Adding 7 modulo 8 steps back by one with wrap-around: 0 becomes 7.
                            m_shiftIndex = (m_shiftIndex + 7) % 8;

                            m_curIdle = "idle_0" + (m_shiftIndex + 1);
                            m_skeletonUnit.state.SetAnimation(0, m_curIdle, false);                            
                        }
                    }
                }
            }
            else
            {
                _state_idle_shift( ref count,  ref  nRand,  ref  nPrevRand,  ref  nPPrevRand,  ref  shiftTime,  ref  curShiftTime,  ref  prevTime);
            }
        }

        // search target        
        int skillId = get_next_skill_id();
        _AgentSkill skill = m_unitInfo.arrSkills[skillId];

        // The same tracking and sweeping go on for as long as search_target keeps returning true.
        while (search_target(ref skill))
        {            
            yield return StartCoroutine(co_wait_for_time(0f, false));

            if (is_valid(m_target))
            {
                curShiftTime -= (Time.time - prevTime) * KgGameLogic.get_game_speed();
                prevTime = Time.time;

                if (curShiftTime <= 0f)
                {
                    curShiftTime = c_shiftTimeFast;

                    int index = get_cannon_shift_index(m_target.transform.localPosition);
                    int diff = m_shiftIndex - index;

                    if (diff != 0)
                    {
                        if (Mathf.Abs(diff) > 4)
                            count = 8 - Mathf.Abs(diff);
                        else
                            count = Mathf.Abs(diff);

                        if ((diff >= 0 && diff > 4) || (diff < 0 && diff > -4))
                        {
                            m_shiftIndex = (m_shiftIndex + 1) % 8;

                            m_curIdle = "idle_0" + (m_shiftIndex + 1);
                            m_skeletonUnit.state.SetAnimation(0, m_curIdle, false);
                        }
                        else
                        {
                            m_shiftIndex = (m_shiftIndex + 7) % 8;

                            m_curIdle = "idle_0" + (m_shiftIndex + 1);
                            m_skeletonUnit.state.SetAnimation(0, m_curIdle, false);
                        }
                    }
                }
            }
            else
            {
                _state_idle_shift(ref count, ref nRand, ref nPrevRand, ref nPPrevRand, ref shiftTime, ref curShiftTime, ref prevTime);
            }
        }        

        // The skill id is popped only after the search loop ends, and the critical roll happens
        // once here, before the attack.
        pop_next_skill_id();
        skill.isCritical = m_rand.rand() <= m_curData.fCriticalRate;

        m_stateSequence.new_state("attack", co_state_attack(skill), null);
    }

    /// <summary>
    /// Sorts the target's offset from the tower into eight sectors bounded by y = 2x, y = x/2, y =
    /// -x/2 and y = -2x. The sectors are unequal: straight sides span about 53 degrees and
    /// diagonals about 37.
    /// </summary>
    int get_cannon_shift_index(Vector3 _targetPos)
    {
        // 거리 차이가 얼마나 나든 방향은 방향이잖아? 그러니깐 방향을 구하면 답은 나오지.

        _targetPos -= transform.localPosition;
        float h = 2 * _targetPos.x;
        float hp = 0.5f * _targetPos.x;

        // The cone between y = x/2 and y = 2x gives 0 when x is positive and 4 when x is negative.
        // For (1, 1), y lies between 0.5 and 2, which gives 0.
        if (_targetPos.y < h)
        {
            if (_targetPos.y > hp)
                return 0;
        }
        else if (_targetPos.y < hp)
            return 4;

        float hpn = -0.5f * _targetPos.x;

        // Next comes the cone between y = -x/2 and y = x/2: 1 on the right, 5 on the left.
        if (_targetPos.y < hp)
        {
            if (_targetPos.y > hpn)
                return 1;
        }
        else if (_targetPos.y < hpn)
            return 5;

        float hn = -2f * _targetPos.x;

        // Then the cone between y = -2x and y = -x/2: 2 down-right, 6 up-left.
        if (_targetPos.y < hpn)
        {
            if (_targetPos.y > hn)
                return 2;
        }
        else if (_targetPos.y < hn)
            return 6;

        // What is left is the vertical pair: 7 above both steep lines, and 3 for everything else,
        // including a zero offset.
        if (_targetPos.y > hn && _targetPos.y > h)
            return 7;

        return 3;
    }

    /// <summary>
    /// Random idle sweep. Each time the timer runs out one tick is used up. When the ticks run out,
    /// a new run of ticks and a new action are chosen: 0 turns counterclockwise, 1 turns clockwise,
    /// and 2 to 5 hold still.
    /// </summary>
    void _state_idle_shift(ref int count, ref int nRand, ref int nPrevRand, ref int nPPrevRand, ref float shiftTime, ref float curShiftTime, ref float prevTime)
    {
        curShiftTime -= (Time.time - prevTime) * KgGameLogic.get_game_speed();
        prevTime = Time.time;

        if (curShiftTime <= 0f)
        {
            curShiftTime = shiftTime;
            count -= 1;
            
            if (count <= 0)
            {
                // Random.Range with integers excludes the upper bound, so count is 3 to 7.
                count = UnityEngine.Random.Range(3, 8);

                // After a counterclockwise run the next pick is always a hold (2 to 5). After one
                // clockwise run it may turn clockwise again, but two clockwise runs in a row force
                // a hold.
                if (nPrevRand == 0)
                {
                    if (nPPrevRand == 0)
                        nRand = 2;
                    else
                        nRand = UnityEngine.Random.Range(2, 6) % 6;
                }
                else if (nPrevRand == 1)
                {
                    if (nPPrevRand == 1)
                        nRand = 2;
                    else
                        nRand = UnityEngine.Random.Range(1, 5);
                }
                else
                {
                    nRand = UnityEngine.Random.Range(0, 4);
                }

                nPPrevRand = nPrevRand;
                nPrevRand = nRand;
                
                // Longer turning runs spin faster: a count of 3 or 4 uses c_shiftTime, 5 or 6 uses
                // c_shiftTimeFast, and 7 uses c_shiftTimeAttack.
                if (nRand <= 1)
                {
                    if (count < 5)
                    {
                        shiftTime = c_shiftTime;
                    }
                    else if (count < 7)
                    {
                        shiftTime = c_shiftTimeFast;
                    }
                    else
                    {
                        shiftTime = c_shiftTimeAttack;
                    }
                }
                else
                {
                    // Holds tick at the slow rate. A hold straight after a turn, which nPPrevRand
                    // now records, gets three extra ticks: a count of 4 becomes 7, about 1.3 s at
                    // 0.1875 s each.
                    shiftTime = c_shiftTime;

                    if (nPPrevRand == 0 || nPPrevRand == 1)
                        count += 3;
                }
            }

            // The chosen action applies on every tick of the run, not only when it is picked, so a
            // clockwise run of 5 turns five steps.
            if (nRand == 0)
            {
                m_shiftIndex = (m_shiftIndex + 7) % 8;

                m_curIdle = "idle_0" + (m_shiftIndex + 1);
                m_skeletonUnit.state.SetAnimation(0, m_curIdle, false);
            }
            else if (nRand == 1)
            {
                m_shiftIndex = (m_shiftIndex + 1) % 8;

                m_curIdle = "idle_0" + (m_shiftIndex + 1);
                m_skeletonUnit.state.SetAnimation(0, m_curIdle, false);
            }
        }
    }
    
    /// <summary>
    /// Waits out the cooldown, aims where the first current target will be, turns step by step to
    /// that sector, fires through the skill's motion, then restarts the cooldown and returns to
    /// idle.
    /// </summary>
    protected override IEnumerator co_state_attack(_AgentSkill skill, bool isMoveToStandByPos = false, string stateName = "attack")
    {
        yield return StartCoroutine(co_wait_for_time(0f, false));

        while (m_isCoolTime)
        {
            yield return StartCoroutine(co_wait_for_time(0f, false));
        }

        Agent target = null;
        // An invalid first target ends the attack and returns to idle; the target is released
        // first if the skill moves to it or keeps it.
        if (skill.mainTarget.curTarget.Count > 0)
        {
            target = skill.mainTarget.curTarget[0];
            if (!is_valid(target))
            {                
                if (skill.mainTarget.isMove || skill.mainTarget.isKeepTarget)
                {
                    release_attacker(target);
                }
                m_stateSequence.new_state("idle", co_state_idle(), null);
                yield break;
            }
        }
        
        // Flight time estimate: a target 500 units away gives (500 + 200) / 700 * 1.5 = 1.5 s at
        // game speed 1 and 0.75 s at speed 2.
        Vector3 ptFrom = m_launcherPos[m_shiftIndex].localPosition;
        m_vAttackTo = target.transform.localPosition;
        float duration = (Vector2.Distance(ptFrom, m_vAttackTo) + 200) / 700 * 1.5f / KgGameLogic.get_game_speed();
        // Leads the target along its direction by that time multiplied by its move speed, so 1.5 s
        // at speed 40 aims 60 units ahead. z is cleared to keep the point flat.
        m_vAttackTo += target.get_direction() * (duration * target.get_move_speed());
        m_vAttackTo.z = 0;
                
        // The barrel turns toward the predicted point with the idle direction rule, but takes all
        // count steps now, pausing c_shiftTimeAttack after each one.
        int index = get_cannon_shift_index(m_vAttackTo);
        float prevTime = Time.time;
        int count = 0;
        int diff = 0;
        diff = m_shiftIndex - index;

        if (diff != 0)
        {
            if (Mathf.Abs(diff) > 4)
                count = 8 - Mathf.Abs(diff);
            else
                count = Mathf.Abs(diff);

            if ((diff >= 0 && diff > 4) || (diff < 0 && diff > -4))
            {
                for (int i = 1; i <= count; i++)
                {
                    m_shiftIndex = (m_shiftIndex + 1) % 8;

                    m_curIdle = "idle_0" + (m_shiftIndex + 1);
                    m_skeletonUnit.state.SetAnimation(0, m_curIdle, false);

                    yield return StartCoroutine(co_wait_for_time(c_shiftTimeAttack, false));
                }
            }
            else
            {
                for (int i = 1; i <= count; i++)
                {
                    m_shiftIndex = (m_shiftIndex + 7) % 8;

                    m_curIdle = "idle_0" + (m_shiftIndex + 1);
                    m_skeletonUnit.state.SetAnimation(0, m_curIdle, false);
                    yield return StartCoroutine(co_wait_for_time(c_shiftTimeAttack, false));
                }
            }
            
        }

        // The skill function runs as a separate coroutine and is not waited on.
        if (skill.execFunc != null)
            StartCoroutine(co_execute_func(skill));

        if (skill.motion.Length > 0)
        {
            // The motion name uses the final facing, so motion fire at facing 4 plays fire_05.
            string motion = skill.motion[0] + "_0" + (m_shiftIndex + 1);
            m_skeletonUnit.state.SetAnimation(0, motion, false);
            m_skeletonInsignia.state.SetAnimation(0, "attack", false);
            m_fireEffect[m_shiftIndex].SetActive(true);
            // The flash is hidden one second later at the facing captured now, even if the barrel
            // turns in between.
            StartCoroutine(co_hide_fire_effect(m_shiftIndex));
            

            Spine.Animation ani = m_skeletonUnit.skeletonDataAsset.GetSkeletonData(true).FindAnimation(motion);

            // for animation callback
            ani.m_skill = skill;            

            m_curIdle = "idle_0" + (m_shiftIndex + 1);
            // Idle for the same facing is queued to loop after the shot, and the coroutine waits
            // the full length of the firing animation.
            m_skeletonUnit.state.AddAnimation(0, m_curIdle, true, 0f);
            m_skeletonInsignia.state.AddAnimation(0, "idle", true, 0f);
             
            yield return StartCoroutine(co_wait_for_time(ani.duration));
        }

        // Any running cooldown tween is killed first, so only one tween can clear m_isCoolTime.
        if (m_tweenCoolTime != null)
            m_tweenCoolTime.Kill();

        m_isCoolTime = true;

        // Cooldown is base + base × P + A: base 2 s, P 0.2 and A 0.5 give 2.9 s. The timeScale set
        // below makes it play at game speed.
        m_tweenCoolTime = DOVirtual.DelayedCall(skill.fCoolTime + (skill.fCoolTime * m_cooltimeP) + m_cooltimeA, () =>
        {
            m_isCoolTime = false;
        }, true).OnComplete(() => { m_tweenCoolTime = null; });

        m_tweenCoolTime.timeScale = KgGameLogic.get_game_speed();

        m_stateSequence.new_state("idle", co_state_idle(), null);
    }

    /// <summary>
    /// Holds the tower in a state that only yields each frame and never ends on its own.
    /// </summary>
    IEnumerator co_state_neutralized()
    {
        while (true)
        {
            yield return StartCoroutine(co_wait_for_time(0f, false));
        }
    }            

    /// <summary>
    /// _index is the facing at the time of the shot, not the current one.
    /// </summary>
    IEnumerator co_hide_fire_effect(int _index)
    {
        yield return StartCoroutine(co_wait_for_time(1f, false));
        m_fireEffect[_index].SetActive(false);
    }

    /// <summary>
    /// Fires only for skills that have a launcher. Each launcher is moved to _pos and shoots once
    /// at every current target, with a pause of fBltGapTime after each launcher.
    /// </summary>
    IEnumerator co_fire_cannon(_AgentSkill skill, Vector3 _pos)
    {
        yield return StartCoroutine(co_wait_for_time(0f, false));

        Agent target = null;
        if (skill.launcher != null)
        {
            for (int i = 0; i < m_launchers.Length; i++)
            {

                for (int j = 0; j < skill.mainTarget.curTarget.Count; j++)
                {

                    target = skill.mainTarget.curTarget[j];

                    if (target == null)
                        continue;

                    
                    // An unusable target is released if held. It is then skipped for multi-target
                    // skills; otherwise a new search runs, which skips this slot when
                    // search_target returns true and otherwise fires at the first new target.
                    if (target.is_dead() || target.m_isUnAttackable || !check_area(target.transform.localPosition))
                    {
                        if (skill.mainTarget.isMove || skill.mainTarget.isKeepTarget)
                        {
                            release_attacker(target);
                        }

                        if (skill.mainTarget.nCount[0] > 1)
                            continue;

                        if (search_target(ref skill) == true)
                            continue;
                        
                        target = skill.mainTarget.curTarget[0];
                    }

                    // The clip plays once per shot, so several targets or launchers play it
                    // several times.
                    if (Globals.instance().soundOn && this.m_audioSource && m_audioClip != null && m_audioClip.Length > 0)
                        m_audioSource.PlayOneShot(m_audioClip[0]);

                    m_launchers[i].transform.localPosition = _pos;

                    // Every shot aims at the shared predicted point m_vAttackTo with the current
                    // facing.
                    m_launchers[i].fire_pos(target, ref skill, m_vAttackTo, m_shiftIndex);

                }

                yield return StartCoroutine(co_wait_for_time(m_data.fBltGapTime, false));
            }
        }
    }

    /// <summary>
    /// ct1_a_N fires from m_launcherPos[N - 1]. Each handler takes the skill from param[0], so
    /// callers must pass it first.
    /// </summary>
    IEnumerator ct1_a_1(params object[] param)
    {
        _AgentSkill skill = (_AgentSkill)param[0];
        yield return StartCoroutine(co_fire_cannon(skill, m_launcherPos[0].localPosition));        
    }

    IEnumerator ct1_a_2(params object[] param)
    {
        _AgentSkill skill = (_AgentSkill)param[0];
        yield return StartCoroutine(co_fire_cannon(skill, m_launcherPos[1].localPosition));                        
    }

    IEnumerator ct1_a_3(params object[] param)
    {
        _AgentSkill skill = (_AgentSkill)param[0];
        yield return StartCoroutine(co_fire_cannon(skill, m_launcherPos[2].localPosition));        
    }

    IEnumerator ct1_a_4(params object[] param)
    {
        _AgentSkill skill = (_AgentSkill)param[0];
        yield return StartCoroutine(co_fire_cannon(skill, m_launcherPos[3].localPosition));        
    }

    IEnumerator ct1_a_5(params object[] param)
    {
        _AgentSkill skill = (_AgentSkill)param[0];
        yield return StartCoroutine(co_fire_cannon(skill, m_launcherPos[4].localPosition));
    }

    IEnumerator ct1_a_6(params object[] param)
    {
        _AgentSkill skill = (_AgentSkill)param[0];
        yield return StartCoroutine(co_fire_cannon(skill, m_launcherPos[5].localPosition));        
    }

    IEnumerator ct1_a_7(params object[] param)
    {
        _AgentSkill skill = (_AgentSkill)param[0];
        yield return StartCoroutine(co_fire_cannon(skill, m_launcherPos[6].localPosition));                
    }

    IEnumerator ct1_a_8(params object[] param)
    {
        _AgentSkill skill = (_AgentSkill)param[0];
        yield return StartCoroutine(co_fire_cannon(skill, m_launcherPos[7].localPosition));        
    }

    // type 2
    IEnumerator ct2_a_1(params object[] param)
    {
        // The type 2 handlers read the skill the same way, and each fires from the launcher
        // position that its own body indexes.
        _AgentSkill skill = (_AgentSkill)param[0];
        yield return StartCoroutine(co_fire_cannon(skill, m_launcherPos[1].localPosition));
    }

    IEnumerator ct2_a_2(params object[] param)
    {
        _AgentSkill skill = (_AgentSkill)param[0];
        yield return StartCoroutine(co_fire_cannon(skill, m_launcherPos[1].localPosition));
    }

    IEnumerator ct2_a_3(params object[] param)
    {
        _AgentSkill skill = (_AgentSkill)param[0];
        yield return StartCoroutine(co_fire_cannon(skill, m_launcherPos[2].localPosition));
    }

    IEnumerator ct2_a_4(params object[] param)
    {
        _AgentSkill skill = (_AgentSkill)param[0];
        yield return StartCoroutine(co_fire_cannon(skill, m_launcherPos[3].localPosition));
    }

    IEnumerator ct2_a_5(params object[] param)
    {
        _AgentSkill skill = (_AgentSkill)param[0];
        yield return StartCoroutine(co_fire_cannon(skill, m_launcherPos[4].localPosition));
    }

    IEnumerator ct2_a_6(params object[] param)
    {
        _AgentSkill skill = (_AgentSkill)param[0];
        yield return StartCoroutine(co_fire_cannon(skill, m_launcherPos[5].localPosition));
    }

    IEnumerator ct2_a_7(params object[] param)
    {
        _AgentSkill skill = (_AgentSkill)param[0];
        yield return StartCoroutine(co_fire_cannon(skill, m_launcherPos[6].localPosition));
    }

    IEnumerator ct2_a_8(params object[] param)
    {
        _AgentSkill skill = (_AgentSkill)param[0];
        yield return StartCoroutine(co_fire_cannon(skill, m_launcherPos[7].localPosition));
    }
}
