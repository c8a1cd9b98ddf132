/*
 * Projectile unit for magic-tower attacks. While active it sits in s_listBullet and runs one of
 * four firing modes: a death ray, a ball that leads its target, a beam that deals damage over
 * time, and a falling area blast. Each fire_ method stores the skill and target, places and
 * activates the object, then starts a coroutine. The ball and fall modes tween the local position
 * under m_tagTween, scaled by game speed, and end in cb_finalize or cb_finalize_fall. The beam
 * loops until m_isStoped is set, its duration runs out, or the target is lost.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;
using CodeStage.AntiCheat.ObscuredTypes;

public class BltMagic : KgUnit
{
	public float c_fBltSpeed = 500.0f;
	public AudioClip m_audioHit;
	public Spine.Unity.SkeletonAnimation	m_spine;
	public GameObject	m_effect;

	public float		m_fFlyTime = 0.55f;
	public float		m_fTargetYOffset = 0.1f;
	[HideInInspector] public Agent		m_targetMon;
	[HideInInspector] public Agent		m_parent;
	[HideInInspector] public _AgentSkill m_skill;
	/// <summary>
	/// When true, a beam tick that kills the target also deals splash damage around it.
	/// </summary>
	[HideInInspector] public bool		m_isExplosion = false;
	/// <summary>
	/// For fall mode, this is both the prefix of the Spine animation names and the key into
	/// m_skill.funcs.
	/// </summary>
	[HideInInspector] public string		m_bullet = null;
	/// <summary>
	/// Previous position that update_dir aims from. The fire modes seed it so the first call faces
	/// the flight direction.
	/// </summary>
	Vector3 m_oldPos = Vector3.zero;
	bool	m_bSkill = false;

	public float get_duration()							{ return m_fFlyTime; }
	public float get_target_y_offset()					{ return m_fTargetYOffset; }
	public bool	 is_skill_fire()						{ return m_bSkill; }

	/// <summary>
	/// OnEnable runs on every activation, including the SetActive(true) inside each fire_ method
	/// when the object was inactive. So m_isExplosion only takes effect if it is set after firing.
	/// </summary>
	public	void OnEnable()
	{
		enable_unit();
		s_listBullet.Add(this);
		m_isExplosion = false;
		if (m_effect)
		{
			m_effect.SetActive(true);
		}
	}

	public	void OnDisable()
	{
		s_listBullet.Remove(this);
		disable_unit();
	}

	public	void fire_magic_death_ray(	ref _AgentSkill _skill,
										Agent _monTarget,
										Vector3 _ptFrom,
										Vector3 _ptTo)
	{
		m_skill = _skill;
		m_bSkill = true;
		m_targetMon = _monTarget;

		SpriteRenderer sr = GetComponent<SpriteRenderer>();
		sr.color = Color.red;

		// Stretches the sprite along x to span both points and centres it between them. For
		// example, points 3 units apart give an x scale of 300.
		transform.localScale = new Vector3(100.0f * Vector2.Distance(_ptTo, _ptFrom), 1.0f);
		transform.localPosition = Vector2.Lerp(_ptTo, _ptFrom, 0.5f);

		gameObject.SetActive(true);

		StartCoroutine(co_fire_magic_death_ray(_ptFrom, _ptTo));
	}

	IEnumerator co_fire_magic_death_ray(Vector3 _ptFrom, Vector3 _ptTo)
	{
		yield return StartCoroutine(co_wait_for_time(0.0f, false));

		// m_oldPos becomes a point one unit from _ptFrom toward _ptTo, so update_dir turns the ray
		// along the line between the two points.
		Vector3 vDir = (_ptFrom - _ptTo);
		vDir.Normalize();
		m_oldPos = _ptFrom - vDir;
		update_dir();

		yield return StartCoroutine(co_wait_for_time(0.0f, false));

		cb_finalize();
	}

	public	void fire_magic_ball(	ref _AgentSkill _skill,
									Agent _monTarget,
									Vector3 _ptFrom)
	{
		m_skill = _skill;
		m_bSkill = true;
		m_targetMon = _monTarget;
		transform.localPosition = _ptFrom;
		gameObject.SetActive(true);
		
		StartCoroutine(co_fire_magic_ball(_ptFrom, _monTarget));
	}
	
	IEnumerator co_fire_magic_ball(Vector3 ptFrom, Agent _target)
	{
		yield return StartCoroutine(co_wait_for_time(0.0f, false));

		Vector3 ptTo = _target.transform.localPosition;
		// The flight time grows with distance and shrinks with game speed. For example, a 450-unit
		// distance at speed 1 gives (450+250)/700 = 1.0 s, and at speed 2 it gives 0.5 s.
		float fDuration = ((Vector3.Distance(ptFrom, ptTo) + 250) / 700.0f) / KgGameLogic.get_game_speed();
		// Leads the target: the aim point moves by its direction times its speed over the flight
		// time, so the ball lands where the target will be.
		ptTo += _target.get_direction() * (fDuration * _target.get_move_speed());
		ptTo += _target.get_damage_pos();
		ptTo.z = 0;

		Vector3 vDir = (ptTo - ptFrom);
		vDir.Normalize();
		// Seeding m_oldPos one unit behind the start makes update_dir face the ball toward ptTo.
		// It is oriented only once, not during the tween.
		m_oldPos = ptFrom - vDir;
		update_dir();

		Tween tween = transform.DOLocalMove(ptTo, fDuration)
							   .SetEase(Ease.InOutQuad)
							   .OnComplete(cb_finalize)
							   .SetId(m_tagTween);
		tween.timeScale = KgGameLogic.get_game_speed();
	}

	public	void fire_magic_beam(	ref _AgentSkill _skill,
									Agent _monTarget,
									Vector3 _ptFrom)
	{
		EffectSettings f = GetComponent<EffectSettings> ();
		f.Target = _monTarget.get_damage_pos_object();
		f.IsHomingMove = false;
		// Clearing m_isStoped lets the beam loop run. MagicTower's attack state waits on this flag
		// before returning to idle.
		m_isStoped = false;

		m_skill = _skill;
		m_bSkill = true;
		m_targetMon = _monTarget;
		transform.localPosition = _ptFrom;
		gameObject.SetActive(true);

		StartCoroutine(co_fire_magic_beam(_ptFrom, _monTarget));
	}
	
	IEnumerator co_fire_magic_beam(Vector3 ptFrom, Agent _target)
	{
		yield return StartCoroutine(co_wait_for_time(0.0f, false));

		GameObject fx = PrefabPool.instance().pop_unit("eff_magic_tower", "s_play", "/Prefabs/");
		fx.transform.position = transform.position;
		fx.transform.localScale = new Vector3(0.5F, 0.5F);
		fx.SetActive(true);

		GameObject fxTarget = PrefabPool.instance().pop_unit("eff_magic_tower", "s_play", "/Prefabs/");
		fxTarget.transform.SetParent(m_targetMon.transform, false);
		fxTarget.transform.localPosition = m_targetMon.get_damage_pos();
		fxTarget.transform.localScale = new Vector3(0.25F, 0.25F);
		fxTarget.SetActive(true);

		MagicTower tower =  (MagicTower)m_parent;
		// Tick interval in seconds. For example, m_cooltimeTypeAP 0.1 and m_cooltimeTypeAA 0.2
		// give 1.3 s.
		float fTime = 1 + tower.m_cooltimeTypeAP * 1 + tower.m_cooltimeTypeAA * 1;
		_FuncParam	func = m_skill.funcs[m_skill.bullet];
		float fRemainTime = float.Parse(func.param["duration"][0], System.Globalization.CultureInfo.InvariantCulture);
		float fLevelTime = fRemainTime;
		// Walks the "damage" list once per tick and then holds on the last entry. With
		// ["10","20"], the ticks deal 10, 20, 20 and so on.
		int nIndex = 0;

		while (!m_isStoped && fRemainTime > 0)
		{
			yield return StartCoroutine(co_wait_for_time(0.0f, false));

			if(null == m_targetMon || m_targetMon.is_dead() || m_targetMon.m_isUnAttackable)
			{
				break;
			}

			fRemainTime -= Time.deltaTime;

			// A tick fires each time elapsed time passes the interval; the mark moves back by one
			// interval per tick, so ticks keep the same spacing.
			if (fLevelTime - fRemainTime > fTime)
			{
				// With a 1.3 s interval and a 4 s duration, ticks fire when elapsed time passes
				// 1.3, 2.6 and 3.9, which makes three ticks. At most one tick fires per frame.
				fLevelTime -= fTime;
				cb_beam_damage(float.Parse(func.param["damage"][nIndex], System.Globalization.CultureInfo.InvariantCulture));
				nIndex++;
				if (nIndex >= func.param["damage"].Length)
				{
					nIndex = func.param["damage"].Length - 1;
				}

				// Each tick widens the collision line on the "Ray" child.
				var script = transform.Find("Ray").GetComponent<LineProjectileCollision2D>();
				script.inc_width();
			}
		}
		// Marks the beam finished, so cb_beam_damage ignores later calls and the tower's attack
		// state can continue.
		m_isStoped = true;

		PrefabPool.instance().return_to_pool("eff_magic_tower", fxTarget, 0.125f);
		PrefabPool.instance().return_to_pool("eff_magic_tower", fx, 0.125f);
		release(0.125f);
	}

	public	void fire_magic_fall(	ref _AgentSkill		_skill,
									Agent				_monTarget,
									Vector3				_ptFrom,
									Vector3				_ptTo,
									string				_fall)
	{
		m_skill = _skill;
		m_bSkill = true;
		m_targetMon = _monTarget;
		transform.localPosition = _ptFrom;
		gameObject.SetActive(true);
		m_bullet = _fall;

		StartCoroutine(co_fire_magic_fall(_ptFrom, _ptTo, _monTarget));
	}
	
	IEnumerator co_fire_magic_fall(Vector3 ptFrom, Vector3 _ptTo, Agent _target)
	{
		m_isStoped = false;

		if(m_spine)
		{
			// If this bullet has a "_start" animation, it plays and its length is waited out
			// before the drop. With a Spine object but no such animation, the drop begins with no
			// wait at all.
			var ani = m_spine.skeletonDataAsset.GetSkeletonData (true).FindAnimation(m_bullet + "_start");
			if (null != ani)
			{
				m_spine.state.SetAnimation(0, m_bullet + "_start", false);
				yield return StartCoroutine(co_wait_for_time(ani.duration, false));
			}
		}
		else
		{
			yield return StartCoroutine(co_wait_for_time(0.0f, false));
		}

		// The drop always takes 0.5 s of game time, whatever the distance.
		float fDuration = 0.5f / KgGameLogic.get_game_speed();

		if (m_spine)
		{
			m_spine.state.SetAnimation(0, m_bullet + "_idle", false);
		}

		Tween tween = transform.DOLocalMove(_ptTo, fDuration)
								.SetEase(Ease.InOutQuad)
								.OnComplete(cb_finalize_fall)
								.SetId(m_tagTween);
		tween.timeScale = KgGameLogic.get_game_speed();
	}

	// call back
	void cb_finalize()
	{
		// Hands the finished shot to the game logic before the object releases itself 0.125 s
		// later.
		KgGameLogic.instance().finalize_magic(this);
		release(0.125f);
	}

	void cb_finalize_fall()
	{
		m_isStoped = true;

		if (m_effect)
		{
			m_effect.SetActive(false);
		}

		float fD = 0.0f;
		if (m_spine)
		{
			var ani = m_spine.skeletonDataAsset.GetSkeletonData (true).FindAnimation(m_bullet + "_end");
			if (null != ani)
			{
				m_spine.state.SetAnimation(0, m_bullet + "_end", false);
				fD = ani.duration;
			}
		}
		// "wood" deals no damage and grants 100 gold instead. Release waits for any "_end"
		// animation to finish.
		if (m_bullet == "wood")
		{
			KgGameLogic.instance().update_gold((ObscuredInt)((int)KgGameLogic.instance().get_game_gold() + 100));
			release(0.25f + fD);
			return;
		}

		// A bullet with no matching funcs entry ends without dealing damage.
		if (!m_skill.funcs.ContainsKey(m_bullet))
		{
			release(0.25f + fD);
			return;
		}

		_FuncParam func = m_skill.funcs[m_bullet];
		// Radius is 100 unless the entry lists per-level values. These are indexed by the parent's
		// level and clamped to the last entry: with ["80","100","120"], level 1 gives 100 and
		// level 5 gives 120.
		float fRadius = 100.0f;
		if (func.param.ContainsKey("radius") && m_parent != null)
		{
			int nIdx = func.param["radius"].Length - 1;
			if (nIdx > m_parent.m_nLevel)
			{
				nIdx = m_parent.m_nLevel;
			}
			fRadius = float.Parse(func.param["radius"][nIdx], System.Globalization.CultureInfo.InvariantCulture);
		}

		for (int n = 0; n < MonProc.s_listMonster.Count; n++)
		{
			MonProc mon = MonProc.s_listMonster[n];
			if (null == mon)
			{
				continue;
			}

			// Distance is measured from the target's position, not the landing point.
			float fDist = Vector2.Distance(mon.transform.localPosition, m_targetMon.transform.localPosition);
			if (!mon.is_dead() && !mon.m_isUnAttackable && fRadius > fDist)
			{
				// Damage falls off linearly to zero at the edge. With radius 100 and distance 25
				// the factor is 0.75. Monsters exactly on the edge are skipped.
				m_parent.calc_damage(ref func, mon, false, m_skill.growth, (fRadius - fDist) / fRadius, m_skill.isCritical, KgUnit.eTowerType.eTYPE_MAGIC, gameObject);
			}
		}
		release(0.125f + fD);
	}

	void cb_beam_damage(float _fDamage)
	{
		// After the beam stops, late ticks do nothing.
		if (m_isStoped)
			return;
		m_targetMon.damage(null, _fDamage, KgUnit.eTowerType.eTYPE_NONE, null);

		if(m_isExplosion)
		{
			if (m_targetMon.is_dead())
			{
				// Missing splash data returns early, so that tick also spawns no explosion effect.
				if (!m_skill.funcs.ContainsKey(m_skill.bullet))
				{
					return;
				}

				// 범위내 적들에게 폭발 대미지
				_FuncParam func = m_skill.funcs[m_skill.bullet];
				float fRadius = 100.0f;
				if (func.param.ContainsKey("radius") && m_parent != null)
				{
					int nIdx = func.param["radius"].Length - 1;
					if (nIdx > m_parent.m_nLevel)
					{
						nIdx = m_parent.m_nLevel;
					}
					fRadius = float.Parse(func.param["radius"][nIdx], System.Globalization.CultureInfo.InvariantCulture);
				}

				for (int n = 0; n < MonProc.s_listMonster.Count; n++)
				{
					MonProc mon = MonProc.s_listMonster[n];
					if (null == mon)
					{
						continue;
					}
					
					float fDist = Vector2.Distance(mon.transform.localPosition, m_targetMon.transform.localPosition);
					if (!mon.is_dead() && !mon.m_isUnAttackable && fRadius > fDist)
					{
						m_parent.calc_damage(ref func, mon, false, m_skill.growth, (fRadius - fDist) / fRadius, m_skill.isCritical, KgUnit.eTowerType.eTYPE_MAGIC, gameObject);
					}
				}
			}
		}

		// Every other tick, killing or not, spawns an explosion effect at the target, which is
		// returned after 2 s.
		GameObject	fx = PrefabPool.instance().pop_unit("Magic_Explosion", "prefab", "/Effect/");
		fx.transform.localPosition = m_targetMon.transform.localPosition;
		fx.SetActive(true);
		PrefabPool.instance().return_to_pool("Magic_Explosion", fx, 2.0f);
	}

	void update_dir()
	{
		Vector3 vDir = m_oldPos - transform.localPosition;
		// The angle of old-minus-current plus 180° points the sprite from the previous position
		// toward the current one.
		float fRot_Z = Mathf.Atan2(vDir.y, vDir.x) * Mathf.Rad2Deg;
		transform.eulerAngles = new Vector3(0.0F, 0.0F, fRot_Z + 180.0F);
		m_oldPos = transform.localPosition;
	}
}
