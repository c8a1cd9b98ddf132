/*
 * Moves a pooled projectile sprite to a set point with a linear DOTween move, then resolves the
 * hit through the firing agent. A fire method stores the skill and target, activates the object
 * and starts a coroutine that waits a frame, aims the sprite and starts the tween. Each tween
 * update re-aims the sprite along its travel, and completion fixes the resting angle and sorting
 * order, spawns the hit effect, calls fn_melee on m_parent and releases the bullet. The set_start
 * variants pick the sprite's first layer and whether it later moves to the Effect layer.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class BltBullet : KgUnit
{
    public SpriteRenderer m_head;
    
    public AudioClip m_audioHit;

    [HideInInspector] public Agent            m_parent;
    [HideInInspector] public _AgentSkill      m_skill;
    [HideInInspector] public Agent            m_target;

    private bool            m_bSkill;
    // Poision Bullet
    private float           m_fPoisonDuration;
    /// <summary>
    /// Poison values stay on the bullet for readers to pick up on impact. OnEnable zeroes them, so
    /// values set while the object is inactive are wiped when a fire method calls SetActive(true);
    /// set_poision has to come after the fire call.
    /// </summary>
    private float           m_fPoisonHitDelay;
    private float           m_fPoisonDamagePerHit;

    /// <summary>
    /// Position at the previous tween update; update_dir aims the sprite along the step from here
    /// to the current position.
    /// </summary>
    private Vector3         m_prevPos;
    private Tween           m_tween;
    /// <summary>
    /// When true, set_middle does nothing, so the sprite keeps its set_start_tower_over ordering
    /// for the whole flight.
    /// </summary>
    private bool            m_isHide;
    /// <summary>
    /// Counts tween updates since the last set_start call; the layer switch happens once it exceeds
    /// 2.
    /// </summary>
    private int             m_count = 0;

    /// <summary>
    /// Flight time in seconds for every shot, whatever the distance: 4 / 12.8 = 0.3125. Longer
    /// shots therefore fly faster.
    /// </summary>
    public float m_fFlyTime = (4.0f / 12.8f);

    public float get_duration()
    {
        return m_fFlyTime;
    }

    public bool is_skill_fire()
    {
        return m_bSkill;
    }

    public float get_poison_duration()
    {
        return m_fPoisonDuration;
    }
    
    public float get_poison_hit_delay()
    {
        return m_fPoisonHitDelay;
    }
    
    public float get_poision_damage_per_hit()
    {
        return m_fPoisonDamagePerHit;
    }

    public void OnEnable()
    {
        enable_unit();

        // Poision Bullet
        m_fPoisonDuration = 0;
        m_fPoisonHitDelay = 0;
        m_fPoisonDamagePerHit = 0;

        s_listBullet.Add(this);
    }

    public void OnDisable()
    {
        s_listBullet.Remove(this);
        disable_unit();
    }

    public void set_start(int _order)
    {
        m_head.sortingLayerName = "Default";
        m_head.sortingOrder = _order;
        m_isHide = false;
        m_count = 0;
    }

    public void set_start_tower(int _order = 0)
    {
        // The _order argument is ignored; tower shots start on the Effect layer at order 1000
        // right away.
        m_head.sortingLayerName = "Effect";
        m_head.sortingOrder = 1000;
        m_isHide = false;
        m_count = 0;
    }
    
    public void set_start_tower_over(int _order)
    {
        m_head.sortingLayerName = "Default";
        m_head.sortingOrder = _order;
        m_isHide = true;
        m_count = 0;
    }
    
    public void set_middle()
    {
        if (m_isHide)
        {
            return;
        }
        
        m_head.sortingLayerName = "Effect";
        m_head.sortingOrder = 1000;
    }

    public void set_end(int _order)
    {
        m_head.sortingLayerName = "Default";
        m_head.sortingOrder = _order;
        // eulerAngles.z lies in [0, 360), and the branches fold it into 210..330, the
        // downward-facing arc. For example, 45 becomes 330, 120 becomes 210, 250 stays 250 and 350
        // becomes 330.
        float z = transform.eulerAngles.z;
        if (z < 90f)
        {
            z = 330f;
        }
        else if (z < 180f)
        {
            z = 210f;
        }
        else if (z < 210f)
        {
            z = 210f;
        }
        else if (z > 330f)
        {
            z = 330f;
        }
        transform.eulerAngles = new Vector3(0f, 0f, z);
    }
    
    // Poision Bullet
    public void set_poision(float fTotalDuration, float fHitDelay, float fDamagePerHit)
    {
        m_fPoisonDuration = fTotalDuration;
        m_fPoisonDamagePerHit = fDamagePerHit;
        m_fPoisonHitDelay = fHitDelay;
    }
    
    public void fire_gun_shot(ref _AgentSkill _skill, Agent monTarget, Vector3 _ptFrom, Vector3 _ptTo)
    {
        m_skill    = _skill;
        m_bSkill   = true;
        m_target   = monTarget;
        transform.localPosition = _ptFrom;
        m_prevPos  = _ptFrom;

        m_head.enabled = false;
        gameObject.SetActive(true);

        StartCoroutine(co_fire_gun_shot(_ptFrom, _ptTo));
    }

    IEnumerator co_fire_gun_shot(Vector3 _ptFrom, Vector3 _ptTo)
    {
        // 프레임을 기다려 위치값이 정상적으로 된다.
        yield return StartCoroutine(co_wait_for_time(0));

        Vector3 vDir = _ptTo - _ptFrom;
        float angle = Mathf.Atan2(vDir.y, vDir.x) * Mathf.Rad2Deg;
        transform.eulerAngles = new Vector3(0, 0, angle);

        m_head.enabled = true;
        // SetId tags the tween with m_tagTween so DOTween can address it by id. timeScale copies
        // the game speed once at launch, so later speed changes do not reach a shot already in
        // flight.
        var tween =
            transform.DOLocalMove(_ptTo, m_fFlyTime).SetEase(Ease.Linear)
                .OnUpdate(() => { update_dir(); })
                .OnComplete(cb_finalize_gun_shot)
                .SetId(m_tagTween);
        tween.timeScale = KgGameLogic.get_game_speed();
    }

    public void fire_big_shot(ref _AgentSkill _skill, Agent monTarget, Vector3 _ptFrom, Vector3 _ptTo)
    {
        m_skill = _skill;
        m_bSkill = true;
        m_target = monTarget;
        transform.localPosition = _ptFrom;
        m_prevPos = _ptFrom;

        m_head.enabled = false;
        gameObject.SetActive(true);

        StartCoroutine(co_fire_big_shot(_ptFrom, _ptTo));
    }

    IEnumerator co_fire_big_shot(Vector3 _ptFrom, Vector3 _ptTo)
    {
        // 프레임을 기다려 위치값이 정상적으로 된다.
        yield return StartCoroutine(co_wait_for_time(0));

        Vector3 vDir = _ptTo - _ptFrom;
        float angle = Mathf.Atan2(vDir.y, vDir.x) * Mathf.Rad2Deg;
        transform.eulerAngles = new Vector3(0, 0, angle);

        m_head.enabled = true;
        var tween =
            transform.DOLocalMove(_ptTo, m_fFlyTime).SetEase(Ease.Linear)
                .OnUpdate(() => { update_dir(); })
                .OnComplete(cb_finalize_big_shot)
                .SetId(m_tagTween);
        tween.timeScale = KgGameLogic.get_game_speed();
    }

    /// <summary>
    /// The sorting order is 480 minus the landing y rounded, so lower bullets draw in front. For
    /// example, y = 100.3 gives (int)100.8 = 100 and order 380.
    /// </summary>
    void cb_finalize_gun_shot()
    {
        // 최종 마무리 위치
        set_end(480 - (int)(transform.localPosition.y + 0.5f));
        StartCoroutine(co_finalize_gun_shot());
    }

    public IEnumerator co_finalize_gun_shot()
    {
        // 프레임을 기다려 위치값이 정상적으로 된다.
        yield return StartCoroutine(co_wait_for_time(0));

        // 몬스터가 한번에 많이 죽을수도 있으니 몬스터가 있는지 체크
        if (null != m_target && !m_target.is_dead() && !m_target.m_isUnAttackable)
        {
            GameObject fx = PrefabPool.instance().pop_unit("Eff_Hit_Arrow", "prefab"); // 화살명중
            fx.transform.localPosition = m_target.transform.localPosition + m_target.get_damage_pos();
            fx.SetActive(true);
            PrefabPool.instance().return_to_pool("Eff_Hit_Arrow", fx, 0.75f);

            // fn_melee gets an empty string instead of null when the skill names no bullet. The
            // skill goes by ref, so any change fn_melee makes to it stays in m_skill.
            if (m_skill.bullet == null)
            {
                m_skill.bullet = string.Empty;
            }
            m_parent.fn_melee(ref m_skill, m_skill.bullet);
            yield return StartCoroutine(co_wait_for_time(0.125f));
            
            // 히트되는 사운드 넣을때 사용 
            SoundPool.instance().play_sound(m_audioHit, transform);
        }

        // This runs whether or not the target was still valid, so a bullet whose target died
        // mid-flight is released with no effect or damage.
        release(0.125f);
    }
    
    void cb_finalize_big_shot()
    {
        // 최종 마무리 위치
        set_end(480 - (int)(transform.localPosition.y + 0.5f));
        StartCoroutine(co_finalize_big_shot());
    }
    
    public IEnumerator co_finalize_big_shot()
    {
        // 프레임을 기다려 위치값이 정상적으로 된다.
        yield return StartCoroutine(co_wait_for_time(0));

        // 몬스터가 한번에 많이 죽을수도 있으니 몬스터가 있는지 체크
        if (null != m_target && !m_target.is_dead() && !m_target.m_isUnAttackable)
        {
            GameObject fx = PrefabPool.instance().pop_unit("Eff_Hit_Arrow", "prefab"); // 화살명중
            fx.transform.localPosition = m_target.transform.localPosition + m_target.get_damage_pos();
            fx.SetActive(true);
            PrefabPool.instance().return_to_pool("Eff_Hit_Arrow", fx, 0.75f);

            if (m_skill.bullet == null)
            {
                m_skill.bullet = string.Empty;
            }
            m_parent.fn_melee(ref m_skill, m_skill.bullet);
            yield return StartCoroutine(co_wait_for_time(0.125f));
            
            // 히트되는 사운드 넣을때 사용 
            SoundPool.instance().play_sound(m_audioHit, transform);
        }

        release(0.125f);
    }

    /// <summary>
    /// Aims the sprite along its motion: prev minus current points backward, and adding 180 turns
    /// it forward. For example, a step from (0,0) to (10,10) gives Atan2(-10,-10) = -135, plus 180
    /// = 45 degrees.
    /// </summary>
    void update_dir()
    {
        Vector3 vDir = m_prevPos - transform.localPosition;
        float angle = Mathf.Atan2(vDir.y, vDir.x) * Mathf.Rad2Deg;
        transform.eulerAngles = new Vector3(0, 0, angle + 180);

        m_prevPos = transform.localPosition;
        ++m_count;
        // From the third update on, the sprite moves to the Effect layer unless hidden; until then
        // it keeps its starting order.
        if (m_count > 2)
        {
            set_middle(); // 처음방향과 틀어짐 방지
        }
    }
}
