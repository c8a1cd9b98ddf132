/*
 * A skill projectile driven by a Spine skeleton. fire places it at the start point, activates it
 * and plays the non-looping hit animation; after co_fire's wait it moves to the target and stores
 * a clamped level. Spine events from that animation are dispatched by name to coroutines on this
 * component, such as H01_S1_2, which spawns a scaled explosion effect, plays a sound, notifies the
 * game logic and releases the unit. Enabled instances sit in the shared bullet list.
 */
using System.Collections;
using System.Collections.Generic;
using Spine.Unity;
using UnityEngine;

public class BltSkill : KgUnit {
    public SkeletonAnimation m_skeletonUnit = null;
    public AudioClip m_audioHit = null;

    [HideInInspector]
    public Agent m_parent;
    [HideInInspector]
    public _AgentSkill m_skill;

    private bool m_isGroundFireOn = false;
    private float m_fFlyTime = 0.6f;
    private static Vector3 s_vOrgScale = Vector3.zero;

    public float get_duration() {
        return m_fFlyTime;
    }

    public bool is_ground_fire() {
        return m_isGroundFireOn;
    }

    void Start() {
        if (m_skeletonUnit && m_skeletonUnit.state != null) {
            // Subscribed here and removed in OnDestroy, so the handler is attached for the
            // lifetime of the object.
            m_skeletonUnit.state.Event += handle_spine_event;
            m_skeletonUnit.skeleton.SetSlotsToSetupPose();
        }
    }

    void OnDestroy() {
        if (m_skeletonUnit && m_skeletonUnit.state != null) {
            m_skeletonUnit.state.Event -= handle_spine_event;
        }
    }

    public void OnEnable() {
        enable_unit();
        s_listBullet.Add(this);
    }

    public void OnDisable() {
        s_listBullet.Remove(this);
        disable_unit();
    }

    public void fire(ref _AgentSkill _skill, int _level, Vector3 _ptFrom, Vector3 _ptTo) {
        m_skill = _skill;

        transform.localPosition = _ptFrom;
        gameObject.SetActive(true);
        if (m_skeletonUnit) {
            m_skeletonUnit.state.SetAnimation(0, "hit", false);
        }
        StartCoroutine(co_fire(_level, _ptFrom, _ptTo));
    }

    private IEnumerator co_fire(int _level, Vector3 _ptFrom, Vector3 _ptTo) {
        yield return StartCoroutine(co_wait_for_time(0.0f));

        // Clamping to 1..3 bounds the effect rate 1 + 0.2 × level to 1.2..1.6.
        m_nLevel = Mathf.Clamp(_level, 1, 3);
        transform.localPosition = _ptTo;
    }

    private void cb_damage() {
        GameObject fx = PrefabPool.instance().pop_unit("imgExp", "prefab", "/atlasAni/");
        // The base scale is cached once, in a static, from the first effect popped, so later
        // scaling multiplies that base rather than whatever scale a reused pooled effect still
        // carries.
        if (true == s_vOrgScale.Equals(Vector3.zero)) {
            s_vOrgScale = fx.transform.localScale;
        }

        // Level 3 gives rate 1.6: the effect sits 176 units below the skill at 1.6 times the base
        // scale.
        float fRate = 1.0f + 0.2f * m_nLevel;
        fx.transform.localPosition = gameObject.transform.localPosition + new Vector3(0.0f, -110.0f * fRate);
        fx.transform.localScale = s_vOrgScale * fRate;
        fx.SetActive(true);
        PrefabPool.instance().return_to_pool("imgExp", fx, 3.0f);

        SoundPool.instance().play_sound("tower3_shoot_1-1", null);

        KgGameLogic.instance().SendMessage("finalize_skill", gameObject);
    }

    private void cb_finalize() {
        release(0.0f);
    }

    protected void handle_spine_event(Spine.TrackEntry entry, Spine.Event e) {
        // Unity cannot start a coroutine on an inactive object, so events arriving after
        // deactivation are dropped.
        if (false == gameObject.activeSelf) {
            return;
        }

        // The event name must match a coroutine method on this class; e.g. an event named H01_S1_2
        // runs the method below.
        StartCoroutine(e.Data.Name);
    }

    private IEnumerator H01_S1_2() {
        GameObject fx = PrefabPool.instance().pop_unit("imgExp", "prefab", "/atlasAni/");
        if (true == s_vOrgScale.Equals(Vector3.zero)) {
            s_vOrgScale = fx.transform.localScale;
        }

        float fRate = 1.0f + 0.2f * m_nLevel;
        fx.transform.localPosition = gameObject.transform.localPosition + new Vector3(0.0f, -110.0f * fRate);
        fx.transform.localScale = s_vOrgScale * fRate;
        fx.SetActive(true);
        PrefabPool.instance().return_to_pool("imgExp", fx, 3.0f);

        SoundPool.instance().play_sound("tower3_shoot_1-1", null);

        KgGameLogic.instance().SendMessage("finalize_skill", gameObject);

        yield return StartCoroutine(co_wait_for_time(0.0f));

        release(1.5f);
    }
}
