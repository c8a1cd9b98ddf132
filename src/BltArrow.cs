/*
 * Moves a pooled arrow or shot sprite from a start point to a target with a DOTween tween, turning
 * it to face its motion, and then hands off the hit. Each public fire method stores the target or
 * skill, places the object at the start with both sprites hidden, activates it, and starts a
 * coroutine. That coroutine waits on co_wait_for_time before building the tween. On every tween
 * update, update_dir rotates the arrow and, after a few updates, lifts the tail's sorting through
 * set_middle. On completion, a cb_finalize callback calls set_end, then hands the arrow to a
 * game-logic finalizer or, for gun and big shots, applies the parent's fn_melee and releases the
 * object.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;

public class BltArrow : KgUnit
{
	public SpriteRenderer	m_head;
	public SpriteRenderer	m_tail;
	public AudioClip		m_audioHit;

	[HideInInspector] public Agent			m_parent		= null;
	[HideInInspector] public _AgentSkill	m_skill;
	[HideInInspector] public Agent			m_target		= null;

	/// <summary>
	/// Set only by the damage overload of fire and exposed through get_damage; skill shots carry
	/// their data in m_skill instead.
	/// </summary>
	float					m_fDamage		= 0.0f;
	/// <summary>
	/// True after fire_gun_shot or fire_big_shot and false after the damage overload of fire; the
	/// skill overload of fire and fire_arch leave it as it was.
	/// </summary>
	bool					m_bSkill		= false;
	float					m_fPoisonDuration		= 0.0f;
	float					m_fPoisonHitDelay		= 0.0f;
	float					m_fPoisonDamagePerHit	= 0.0f;

	public float fDeathRayDelay = 0.35f;
	public float m_fFlyTime = 1.0f;
	public float m_fTargetYOffset = 10.0f;

	/// <summary>
	/// Last position seen by update_dir; every fire method seeds it with the start point so the
	/// first update measures from there.
	/// </summary>
	Vector3					m_prevPos		= Vector3.zero;
	bool					m_bMassArcher	= false;
	Tween					m_tween			= null;
	/// <summary>
	/// When true, set_middle leaves the tail's sorting alone; only set_start_tower_over sets it.
	/// </summary>
	bool					m_isHide		= false;
	/// <summary>
	/// Counts update_dir calls since the last set_start variant; set_middle runs from the third
	/// call on.
	/// </summary>
	int						m_count			= 0;

	public float get_damage() { return m_fDamage; }
	public float get_duration() { return m_fFlyTime; }
	public float get_target_y_offset() { return m_fTargetYOffset; }
	public bool is_skill_fire() { return m_bSkill; }
	public float get_poison_duration() { return m_fPoisonDuration; }
	public float get_poison_hit_delay() { return m_fPoisonHitDelay; }
	public float get_poision_damage_per_hit() { return m_fPoisonDamagePerHit; }

	//------------------------------------------------------------------------
	public void OnEnable()
	{
		// Poison values are zeroed on every enable, so set_poision only sticks after activation;
		// fire's SetActive(true) on an inactive object triggers this reset.
		enable_unit();
		m_fPoisonDuration = 0.0f;
		m_fPoisonHitDelay = 0.0f;
		m_fPoisonDamagePerHit = 0.0f;
		KgUnit.s_listBullet.Add(this);
	}

	//------------------------------------------------------------------------
	public void OnDisable()
	{
		KgUnit.s_listBullet.Remove(this);
		disable_unit();
	}

	//------------------------------------------------------------------------
	public void set_start(int _order)
	{
		// Head and tail share the caller's order on the Default layer, and resetting m_isHide and
		// m_count lets set_middle lift the tail later.
		m_head.sortingLayerName = "Default";
		m_head.sortingOrder = _order;
		m_tail.sortingLayerName = "Default";
		m_tail.sortingOrder = _order;
		m_isHide = false;
		m_count = 0;
	}

	//------------------------------------------------------------------------
	public void set_start_tower(int _order = 0)
	{
		// The head starts on the Effect layer at order 1000, while the tail keeps the given order
		// until set_middle lifts it.
		m_head.sortingLayerName = "Effect";
		m_head.sortingOrder = 1000;
		m_tail.sortingLayerName = "Default";
		m_tail.sortingOrder = _order;
		m_isHide = false;
		m_count = 0;
	}

	//------------------------------------------------------------------------
	public void set_start_tower_over(int _order)
	{
		// Same sorting as set_start, but m_isHide keeps set_middle from ever lifting the tail.
		m_head.sortingLayerName = "Default";
		m_head.sortingOrder = _order;
		m_tail.sortingLayerName = "Default";
		m_tail.sortingOrder = _order;
		m_isHide = true;
		m_count = 0;
	}

	//------------------------------------------------------------------------
	public void set_middle()
	{
		if (m_isHide) {
			return;
		}
		m_tail.sortingLayerName = "Effect";
		m_tail.sortingOrder = 1000;
	}

	//------------------------------------------------------------------------
	public void set_end(int _order)
	{
		// Drops the head behind everything on the BG layer, gives the tail the given order, then
		// clamps the resting angle into the 210 to 330 degree band.
		m_head.sortingLayerName = "BG";
		m_head.sortingOrder = -1;
		m_tail.sortingLayerName = "Default";
		m_tail.sortingOrder = _order;

		// eulerAngles.z lies in 0 to 360; 0 to 90 maps to 330, 90 to 210 maps to 210, above 330
		// maps to 330, and 210 to 330 is kept, so an arrow landing at 45 degrees rests at 330
		// while one at 250 stays.
		float z = transform.eulerAngles.z;
		if (z < 90.0f)
		{
			z = 330.0f;
		}
		else if (z < 180.0f)
		{
			z = 210.0f;
		}
		else if (z < 210.0f)
		{
			z = 210.0f;
		}
		else if (z > 330.0f)
		{
			z = 330.0f;
		}

		transform.eulerAngles = new Vector3(0.0f, 0.0f, z);
	}

	//------------------------------------------------------------------------
	public void set_poision(float fTotalDuration, float fHitDelay, float fDamagePerHit)
	{
		m_fPoisonDuration		= fTotalDuration;
		m_fPoisonDamagePerHit	= fDamagePerHit;
		m_fPoisonHitDelay		= fHitDelay;
	}

	//------------------------------------------------------------------------
	public void fire(float _damage, Agent _target, Vector3 _ptFrom, Vector3 _ptTo, bool _bMassArcher = false)
	{
		// Plain shot with a fixed flight time of m_fFlyTime regardless of distance.
		m_fDamage		= _damage;
		m_bSkill		= false;
		m_target		= _target;
		m_bMassArcher	= _bMassArcher;
		transform.localPosition	= _ptFrom;
		m_prevPos		= _ptFrom;
		m_head.enabled	= false;
		m_tail.enabled	= false;
		gameObject.SetActive(true);

		StartCoroutine(co_fire(_ptFrom, _ptTo));
	}

	//------------------------------------------------------------------------
	IEnumerator co_fire(Vector3 _ptFrom, Vector3 _ptTo)
	{
		// The tween is built only after co_wait_for_time finishes, so the sprites stay hidden
		// until then.
		yield return StartCoroutine(co_wait_for_time());

		_fire_arch(_ptFrom, _ptTo, m_fFlyTime);
	}

	//------------------------------------------------------------------------
	public void fire(ref _AgentSkill _skill, Agent _target, Vector3 _ptFrom, Vector3 _ptGuess, bool _bMassArcher = false)
	{
		// _ptGuess becomes the aim point if the target has died by the time the wait ends.
		m_skill		= _skill;
		m_target	= _target;
		m_bMassArcher = _bMassArcher;
		transform.localPosition	= _ptFrom;
		m_prevPos	= _ptFrom;
		m_head.enabled	= false;
		m_tail.enabled	= false;
		gameObject.SetActive(true);

		StartCoroutine(co_fire(_ptFrom, _target, _ptGuess));
	}

	//------------------------------------------------------------------------
	IEnumerator co_fire(Vector3 _ptFrom, Agent _target, Vector3 _ptPrev)
	{
		yield return StartCoroutine(co_wait_for_time());

		Vector3			ptTo			= _target.transform.localPosition;
		float			targetDis		= Vector2.Distance(_ptFrom, ptTo);
		// Flight time grows with distance: at 460 units and game speed 1, (460 + 240) / 700 * 2 =
		// 2.0 seconds.
		float			duration		= (targetDis + 240.0f) / 700.0f * 2.0f / KgGameLogic.get_game_speed();

		if (_target.is_dead())
		{
			ptTo = _ptPrev;
		}
		else
		{
			// Leads a live target by get_direction scaled by its move speed times the flight time;
			// z is zeroed to keep the path flat.
			ptTo += _target.get_direction() * (duration * _target.get_move_speed());
			ptTo.z = 0.0f;
		}

		// get_damage_pos is added in both cases, including the dead-target guess.
		ptTo += _target.get_damage_pos();

		_fire_arch(_ptFrom, ptTo, duration);
	}

	//------------------------------------------------------------------------
	void _fire_arch(Vector3 _ptFrom, Vector3 _ptTo, float duration = 0.75f)
	{
		// yd becomes the absolute y difference and yt the lower y, so yt + yd is the higher
		// endpoint and the arc peaks above it.
		float yd	= _ptFrom.y - _ptTo.y;
		float yt		= _ptTo.y;
		if (yd < 0.0f)
		{
			yd = -yd;
			yt = _ptFrom.y;
		}

		// d is the distance in 240-unit steps, floored at 0.5 so short shots still rise at least
		// 15 units; from (0,0) to (480,0), d = 2, y = 60, x = 240, xa = 120, xb = 360.
		float d		= Vector2.Distance(_ptFrom, _ptTo) / 240.0f;
		if (d < 0.5f)
		{
			d = 0.5f;
		}

		float y		= yt + yd + (30.0f * d);
		float x		= (_ptFrom.x + _ptTo.x) * 0.5f;
		float xa	= (_ptFrom.x + x) * 0.5f;
		float xb	= (_ptTo.x + x) * 0.5f;

		_fire_arch(_ptFrom, _ptTo, xa, xb, y, y, duration);
	}

	//------------------------------------------------------------------------
	void _fire_arch(Vector3 _ptFrom, Vector3 _ptTo, float xa, float xb, float ya, float yb, float duration)
	{
		// Samples each axis through Helper.bezierat_in, using the start, (xa, ya), (xb, yb) and
		// the end, at t = 0.25, 0.5 and 0.75, and runs a Catmull-Rom path through those five
		// points.
		Vector3[]	points;

		points			= new Vector3[5];
		points[0]		= _ptFrom;
		points[1]		= new Vector3(
				Helper.bezierat_in(_ptFrom.x, xa, xb, _ptTo.x, 0.25f),
				Helper.bezierat_in(_ptFrom.y, ya, yb, _ptTo.y, 0.25f), 0.0f);
		points[2]		= new Vector3(
				Helper.bezierat_in(_ptFrom.x, xa, xb, _ptTo.x, 0.50f),
				Helper.bezierat_in(_ptFrom.y, ya, yb, _ptTo.y, 0.50f), 0.0f);
		points[3]		= new Vector3(
				Helper.bezierat_in(_ptFrom.x, xa, xb, _ptTo.x, 0.75f),
				Helper.bezierat_in(_ptFrom.y, ya, yb, _ptTo.y, 0.75f), 0.0f);
		points[4]		= _ptTo;

		// Initial facing points toward the first sampled point, so the arrow is already aimed when
		// its sprites appear.
		Vector3 delta	= points[1] - points[0];
		float angle	= Mathf.Atan2(delta.y, delta.x) * Mathf.Rad2Deg;
		transform.eulerAngles = new Vector3(0.0f, 0.0f, angle);

		m_head.enabled	= true;
		m_tail.enabled	= true;
		m_tween = transform.DOLocalPath(points, duration, PathType.CatmullRom, PathMode.TopDown2D).
				SetEase(Ease.InSine).OnUpdate(() =>
				{
					update_dir();
				}).OnComplete(cb_finalize).SetId(m_tagTween);
		m_tween.timeScale = KgGameLogic.get_game_speed();
	}

	//------------------------------------------------------------------------
	public void fire_arch(ref _AgentSkill _skill, Agent _target, Vector3 _ptFrom, Vector3 _ptGuess, bool _bMassArcher = false)
	{
		// Same setup as the skill overload of fire, but the flight goes through co_fire_arch and
		// the two-segment _fire_arch3.
		m_skill		= _skill;
		m_target	= _target;
		m_bMassArcher = _bMassArcher;
		transform.localPosition	= _ptFrom;
		m_prevPos	= _ptFrom;
		m_head.enabled	= false;
		m_tail.enabled	= false;
		gameObject.SetActive(true);

		StartCoroutine(co_fire_arch(_ptFrom, _target, _ptGuess));
	}

	//------------------------------------------------------------------------
	IEnumerator co_fire_arch(Vector3 _ptFrom, Agent _target, Vector3 _ptPrev)
	{
		yield return StartCoroutine(co_wait_for_time());

		Vector3			ptTo			= _target.transform.localPosition;
		float			targetDis		= Vector2.Distance(_ptFrom, ptTo);
		// Shorter timing than co_fire: at 500 units and speed 1, (500 + 200) / 700 * 1.5 = 1.5
		// seconds.
		float			duration		= (targetDis + 200.0f) / 700.0f * 1.5f / KgGameLogic.get_game_speed();

		if (_target.is_dead())
		{
			ptTo = _ptPrev;
		}
		else
		{
			ptTo += _target.get_direction() * (duration * _target.get_move_speed());
			ptTo.z = 0.0f;
		}
		// Raises the aim point by m_fTargetYOffset instead of adding get_damage_pos.
		ptTo.y += m_fTargetYOffset;

		_fire_arch3(_ptFrom, ptTo, duration);
	}

	//------------------------------------------------------------------------
	void _fire_arch2(Vector3 _ptFrom, Vector3 _ptTo, float duration = 0.75f)
	{
		// Jump height is 23% of the horizontal span with a floor of 10, so a 200-unit span gives
		// 46; the fixed 35-degree tilt holds until update_dir turns the arrow.
		float		dx = Mathf.Abs(_ptFrom.x - _ptTo.x);
		float		h = dx * 0.23f;
		if (h < 10.0f)
		{
			h = 10.0f;
		}

		transform.eulerAngles	= new Vector3(0.0f, 0.0f, 35.0f);

		m_head.enabled	= true;
		m_tail.enabled	= true;
		Tween tween = transform.DOLocalJump(_ptTo, h, 1, duration).
				OnUpdate(() =>
				{
					update_dir();
				}).OnComplete(cb_finalize).SetId(m_tagTween);
		tween.timeScale = KgGameLogic.get_game_speed();
	}

	//------------------------------------------------------------------------
	void _fire_arch3(Vector3 _ptFrom, Vector3 _ptTo, float duration = 0.75f)
	{
		// Computes the same arc controls as _fire_arch; only the path construction differs.
		float yd	= _ptFrom.y - _ptTo.y;
		float yt		= _ptTo.y;
		if (yd < 0.0f)
		{
			yd = -yd;
			yt = _ptFrom.y;
		}

		float d		= Vector2.Distance(_ptFrom, _ptTo) / 240.0f;
		if (d < 0.5f)
		{
			d = 0.5f;
		}

		float y		= yt + yd + (30.0f * d);
		float x		= (_ptFrom.x + _ptTo.x) * 0.5f;
		float xa	= (_ptFrom.x + x) * 0.5f;
		float xb	= (_ptTo.x + x) * 0.5f;

		_fire_arch3(_ptFrom, _ptTo, xa, xb, y, y, duration);
	}

	//------------------------------------------------------------------------
	void _fire_arch3(Vector3 _ptFrom, Vector3 _ptTo, float xa, float xb, float ya, float yb, float duration)
	{
		// Splits the curve at t = 0.5 into two paths sampled every 0.125; points2 starts past the
		// midpoint because points1 already ends there.
		Vector3[]	points1;

		points1			= new Vector3[5];
		points1[0]		= _ptFrom;
		points1[1]		= new Vector3(
				Helper.bezierat_in(_ptFrom.x, xa, xb, _ptTo.x, 0.125f),
				Helper.bezierat_in(_ptFrom.y, ya, yb, _ptTo.y, 0.125f), 0.0f);
		points1[2]		= new Vector3(
				Helper.bezierat_in(_ptFrom.x, xa, xb, _ptTo.x, 0.25f),
				Helper.bezierat_in(_ptFrom.y, ya, yb, _ptTo.y, 0.25f), 0.0f);
		points1[3]		= new Vector3(
				Helper.bezierat_in(_ptFrom.x, xa, xb, _ptTo.x, 0.375f),
				Helper.bezierat_in(_ptFrom.y, ya, yb, _ptTo.y, 0.375f), 0.0f);
		points1[4]		= new Vector3(
				Helper.bezierat_in(_ptFrom.x, xa, xb, _ptTo.x, 0.50f),
				Helper.bezierat_in(_ptFrom.y, ya, yb, _ptTo.y, 0.50f), 0.0f);

		float dis1 = Vector2.Distance(points1[0], points1[1]);
		dis1 += Vector2.Distance(points1[1], points1[2]);
		dis1 += Vector2.Distance(points1[2], points1[3]);
		dis1 += Vector2.Distance(points1[3], points1[4]);

		Vector3[]	points2;

		points2			= new Vector3[4];
		points2[0]		= new Vector3(
				Helper.bezierat_in(_ptFrom.x, xa, xb, _ptTo.x, 0.625f),
				Helper.bezierat_in(_ptFrom.y, ya, yb, _ptTo.y, 0.625f), 0.0f);
		points2[1]		= new Vector3(
				Helper.bezierat_in(_ptFrom.x, xa, xb, _ptTo.x, 0.75f),
				Helper.bezierat_in(_ptFrom.y, ya, yb, _ptTo.y, 0.75f), 0.0f);
		points2[2]		= new Vector3(
				Helper.bezierat_in(_ptFrom.x, xa, xb, _ptTo.x, 0.875f),
				Helper.bezierat_in(_ptFrom.y, ya, yb, _ptTo.y, 0.875f), 0.0f);
		points2[3]		= _ptTo;

		float dis2 = Vector2.Distance(points1[4], points2[0]);
		dis2 += Vector2.Distance(points2[0], points2[1]);
		dis2 += Vector2.Distance(points2[1], points2[2]);
		dis2 += Vector2.Distance(points2[2], points2[3]);

		// Each half gets a share of the duration equal to its share of the total polyline length,
		// so with linear easing the speed stays about even; dis1 = 300, dis2 = 200 and duration
		// 1.5 give 0.9 and 0.6 seconds.
		float total = dis1 + dis2;

		Vector3 delta	= points1[1] - points1[0];
		float angle	= Mathf.Atan2(delta.y, delta.x) * Mathf.Rad2Deg;
		transform.eulerAngles = new Vector3(0.0f, 0.0f, angle);

		m_head.enabled	= true;
		m_tail.enabled	= true;

		Sequence mySequence = DOTween.Sequence();
		mySequence.Append(transform.DOLocalPath(points1, duration * (dis1 / total), PathType.CatmullRom, PathMode.TopDown2D)
				.SetEase(Ease.Linear).OnUpdate(() =>
				{
					update_dir();
				}));
		mySequence.Append(transform.DOLocalPath(points2, duration * (dis2 / total), PathType.CatmullRom, PathMode.TopDown2D)
				.SetEase(Ease.Linear).OnUpdate(() =>
				{
					update_dir();
				}).OnComplete(cb_finalize));
		// Only the second path calls cb_finalize; the sequence carries the tween id and the
		// game-speed timeScale.
		mySequence.SetId(m_tagTween).timeScale = KgGameLogic.get_game_speed();
	}

	//------------------------------------------------------------------------
	public void fire_gun_shot(ref _AgentSkill _skill, Agent monTarget, Vector3 _ptFrom, Vector3 _ptTo)
	{
		// Marks a skill shot whose hit co_finalize_gun_shot applies through the parent's fn_melee
		// rather than through the game logic.
		m_skill			= _skill;
		m_bSkill		= true;
		m_target		= monTarget;
		transform.localPosition	= _ptFrom;
		m_prevPos		= _ptFrom;
		m_head.enabled	= false;
		m_tail.enabled	= false;
		gameObject.SetActive(true);

		StartCoroutine(co_fire_gun_shot(_ptFrom, _ptTo));
	}

	//------------------------------------------------------------------------
	IEnumerator co_fire_gun_shot(Vector3 _ptFrom, Vector3 _ptTo)
	{
		yield return StartCoroutine(co_wait_for_time());

		Vector3 vDir = _ptTo - _ptFrom;
		float angle = Mathf.Atan2(vDir.y, vDir.x) * Mathf.Rad2Deg;
		transform.eulerAngles = new Vector3(0.0f, 0.0f, angle);

		m_head.enabled	= true;
		m_tail.enabled	= true;
		// The straight linear move always lasts fDeathRayDelay, so longer shots travel faster.
		Tween tween = transform.DOLocalMove(_ptTo, fDeathRayDelay)
			.SetEase(Ease.Linear).OnUpdate(() =>
			{
				update_dir();
			}).OnComplete(cb_finalize_gun_shot)
			.SetId(m_tagTween);
		tween.timeScale = KgGameLogic.get_game_speed();
	}

	//------------------------------------------------------------------------
	public void fire_big_shot(ref _AgentSkill _skill, Agent monTarget, Vector3 _ptFrom, Vector3 _ptTo)
	{
		// Same flight as fire_gun_shot; only the completion callback differs.
		m_skill			= _skill;
		m_bSkill		= true;
		m_target		= monTarget;
		transform.localPosition	= _ptFrom;
		m_prevPos		= _ptFrom;
		m_head.enabled	= false;
		m_tail.enabled	= false;
		gameObject.SetActive(true);

		StartCoroutine(co_fire_big_shot(_ptFrom, _ptTo));
	}

	//------------------------------------------------------------------------
	IEnumerator co_fire_big_shot(Vector3 _ptFrom, Vector3 _ptTo)
	{
		yield return StartCoroutine(co_wait_for_time());

		Vector3 vDir = _ptTo - _ptFrom;
		float angle = Mathf.Atan2(vDir.y, vDir.x) * Mathf.Rad2Deg;
		transform.eulerAngles = new Vector3(0.0f, 0.0f, angle);

		m_head.enabled	= true;
		m_tail.enabled	= true;
		Tween tween = transform.DOLocalMove(_ptTo, fDeathRayDelay)
			.SetEase(Ease.Linear).OnUpdate(() =>
			{
				update_dir();
			}).OnComplete(cb_finalize_big_shot)
			.SetId(m_tagTween);
		tween.timeScale = KgGameLogic.get_game_speed();
	}

	//------------------------------------------------------------------------
	void cb_finalize()
	{
		// Tail order is 480 minus the landing y rounded, so lower landings draw in front; y =
		// 100.4 gives 380, and for negative y the cast truncates toward zero rather than rounding
		// down.
		set_end(480 - (int)(transform.localPosition.y + 0.5f));
		StartCoroutine(co_finalize());
	}

	//------------------------------------------------------------------------
	IEnumerator co_finalize()
	{
		yield return StartCoroutine(co_wait_for_time());

		// m_bMassArcher, stored by the fire call, picks which game-logic finalizer receives this
		// arrow.
		if (m_bMassArcher)
		{
			yield return StartCoroutine(KgGameLogic.instance().co_finalize_mass_archer(this));
		}
		else
		{
			yield return StartCoroutine(KgGameLogic.instance().co_finalize_archer(this));
		}
	}

	//------------------------------------------------------------------------
	void cb_finalize_gun_shot()
	{
		set_end(480 - (int)(transform.localPosition.y + 0.5f));
		StartCoroutine(co_finalize_gun_shot());
	}

	//------------------------------------------------------------------------
	public IEnumerator co_finalize_gun_shot()
	{
		yield return StartCoroutine(co_wait_for_time());

		// The hit, sound and effect apply only to a target that is present, alive and attackable;
		// release(0.125) runs in every case.
		if (null != m_target && !m_target.is_dead() && !m_target.m_isUnAttackable)
		{
			SoundPool.instance().play_sound(m_audioHit, transform, 1.0f);

			// A null bullet name is swapped for an empty string before fn_melee receives it.
			if (null == m_skill.bullet)
			{
				m_skill.bullet = string.Empty;
			}

			m_parent.fn_melee(ref m_skill, m_skill.bullet);

			// The hit effect is placed at the target and returned to the pool after 2 seconds.
			GameObject objReady = PrefabPool.instance().pop_unit("Eff_Hit_Arrow", "prefab", "/Effect/");
			objReady.transform.localPosition = m_target.transform.localPosition;
			objReady.SetActive(true);
			PrefabPool.instance().return_to_pool("Eff_Hit_Arrow", objReady, 2.0f);
		}

		release(0.125f);
	}

	//------------------------------------------------------------------------
	void cb_finalize_big_shot()
	{
		set_end(480 - (int)(transform.localPosition.y + 0.5f));
		StartCoroutine(co_finalize_big_shot());
	}

	//------------------------------------------------------------------------
	public IEnumerator co_finalize_big_shot()
	{
		// Same steps as co_finalize_gun_shot.
		yield return StartCoroutine(co_wait_for_time());

		if (null != m_target && !m_target.is_dead() && !m_target.m_isUnAttackable)
		{
			SoundPool.instance().play_sound(m_audioHit, transform, 1.0f);

			if (null == m_skill.bullet)
			{
				m_skill.bullet = string.Empty;
			}

			m_parent.fn_melee(ref m_skill, m_skill.bullet);

			GameObject objReady = PrefabPool.instance().pop_unit("Eff_Hit_Arrow", "prefab", "/Effect/");
			objReady.transform.localPosition = m_target.transform.localPosition;
			objReady.SetActive(true);
			PrefabPool.instance().return_to_pool("Eff_Hit_Arrow", objReady, 2.0f);
		}

		release(0.125f);
	}

	//------------------------------------------------------------------------
	void update_dir()
	{
		// The vector from the current position back to the previous one points against the motion,
		// so adding 180 degrees faces forward; moving right gives atan2 of 180 and a facing of
		// 360.
		Vector3 vDir = m_prevPos - transform.localPosition;
		float angle = Mathf.Atan2(vDir.y, vDir.x) * Mathf.Rad2Deg;
		transform.eulerAngles = new Vector3(0.0f, 0.0f, angle + 180.0f);
		m_prevPos = transform.localPosition;

		// From the third update after a set_start variant, set_middle lifts the tail onto the
		// Effect layer.
		++m_count;
		if (m_count > 2)
		{
			set_middle();
		}
	}
}
