/*
 * Holds the target, owner and skill of a fired shot and exposes a fixed flight time and target y
 * offset through getters. Enabled bullets join the shared bullet list.
 */
using System.Collections.Generic;
using UnityEngine;

public class Bullet : KgUnit {
    [HideInInspector]
    public Agent m_target;
    [HideInInspector]
    public Agent m_parent;
    [HideInInspector]
    public _AgentSkill m_skill;

    public const float fDeathRayDelay = 0.35f;

    private const float m_fFlyTime = 0.55f;
    private const float m_fTargetYOffset = 10.0f;

    private bool m_bSkill = false;

    public float get_duration() {
        return m_fFlyTime;
    }

    public float get_target_y_offset() {
        return m_fTargetYOffset;
    }

    public bool is_skill_fire() {
        return m_bSkill;
    }

    public void OnEnable() {
        enable_unit();
        s_listBullet.Add(this);
    }

    public void OnDisable() {
        s_listBullet.Remove(this);
        disable_unit();
    }

    /// <summary>
    /// Marks the bullet as a skill shot, which is_skill_fire reports.
    /// </summary>
    public void init(ref _AgentSkill _skill, Agent _target) {
        m_skill = _skill;
        m_target = _target;
        m_bSkill = true;
    }

    /// <summary>
    /// Reports to the game logic before releasing with no delay.
    /// </summary>
    public void on_finalize() {
        KgGameLogic.instance().finalize_bullet(this);
        release(0.0f);
    }
}
