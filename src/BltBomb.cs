/*
 * Drives a pooled projectile that flies to a point and then acts on arrival. The fire overloads
 * reset per-shot state, place and activate the object, and start a coroutine. After a zero-length
 * wait, that coroutine builds a DOTween move scaled by the game speed: arcs go through _fire_arch,
 * straight shots through co_fire_direct and cannon shells through co_fire_cannon. Non-cannon
 * flights end in cb_finalize, which spawns a crack effect and then starts the ground-fire loop,
 * applies splash damage, or hands the bomb to finalize_bomb before release. Cannon shells end in
 * co_next_cannon instead, which scatters smaller direct bombs.
 */
using System.Collections;
using UnityEngine;
using DG.Tweening;

public class BltBomb : KgUnit
{
    /// <summary>
    /// Duration of the straight vertical SUPER drop and of the cannon path; arcs and direct shots
    /// compute their own times.
    /// </summary>
    public float m_fFlyTime = 0.6f;

    public AudioClip m_audioHit                 = null;
    [HideInInspector] public Agent m_parent     = null;
    [HideInInspector] public _AgentSkill m_skill;
    [HideInInspector] public Agent m_target     = null;

    /// <summary>
    /// Splash damage set only by the second fire_direct overload; every other entry point resets it
    /// to zero, so cb_finalize passes the bomb to finalize_bomb instead of damaging monsters
    /// itself.
    /// </summary>
    private float m_fDamage = 0f;
    
    /// <summary>
    /// Impact centre of a cannon shell, kept so co_next_cannon can scatter follow-up bombs around
    /// it after the shell has hidden itself.
    /// </summary>
    private Vector3 m_vDestPos = new Vector3();
    /// <summary>
    /// When true, cb_finalize starts the ground-fire loop instead of releasing at once.
    /// </summary>
    private bool m_withFire = false;
    /// <summary>
    /// True only while co_check_with_fire is ticking; read through is_ground_fire.
    /// </summary>
    private bool m_isGroundFireOn = false;
    /// <summary>
    /// Total running time for co_check_with_fire and co_next_cannon, compared against the sum of
    /// delays times game speed; set through set_last_time.
    /// </summary>
    private float m_fLastTime = 0;
    /// <summary>
    /// Interval between ticks in both loops; co_next_cannon jitters it by up to 0.05 either way.
    /// </summary>
    private float m_fTriggerTime = 0;
    /// <summary>
    /// Start and end Y of the current flight, interpolated by update_dir to derive the sorting
    /// order.
    /// </summary>
    private float m_startY = 0;
    private float m_endY = 0;
    /// <summary>
    /// Only co_fire_cannon assigns this, so update_dir adjusts sorting order only once a cannon
    /// path has been created.
    /// </summary>
    private Tween   m_tween = null;

    public enum EITEM_BOMB
    {
	    NONE,
	    BIG,
	    SUPER,
        MEGA,
    }

    public float get_duration() { return m_fFlyTime; }
    public bool  is_ground_fire() { return m_isGroundFireOn; }

    public void set_last_time(float _time)   { m_fLastTime = _time; }
    public void set_trigger_time(float _time)   { m_fTriggerTime = _time; }

    /// <summary>
    /// Registers in the shared s_listBullet after enable_unit; OnDisable removes it before
    /// disable_unit, the reverse order.
    /// </summary>
    public void OnEnable() {
        enable_unit();
        s_listBullet.Add(this);
    }
    public void OnDisable() {
         s_listBullet.Remove(this);
        disable_unit();
    }
    
    /// <summary>
    /// Aims at a moving agent by leading it. Example at game speed 1 and a distance of 400: fTime =
    /// (400 + 300) / 700 * 0.625 = 0.625, so the aim point shifts 0.625 times the target's move
    /// speed along its direction; only x and y of that shift are applied.
    /// </summary>
    public void fire(ref _AgentSkill _skill, int _level, int _posIndex, Vector3 _ptFrom, Agent _target, bool _withFire = false, EITEM_BOMB _type = EITEM_BOMB.NONE )
    {
        m_fDamage   = 0f;
        m_skill     = _skill;
        m_target    = _target;
        m_withFire = _withFire;

        transform.localPosition = _ptFrom;
		// Kept hidden until co_fire has done its wait, reset the position and enabled the
		// renderer.
		gameObject.GetComponent<SpriteRenderer>().enabled = false;
		gameObject.SetActive(true);

		Vector3 ptTo	        = _target.transform.localPosition;
		float fDist = Vector2.Distance(_ptFrom, ptTo);
		float fTime = (fDist + 300) / 700 * 0.625f / KgGameLogic.get_game_speed();
		Vector3 ptOffset		= _target.get_direction() * (fTime* _target.get_move_speed());

		ptTo += new Vector3(ptOffset.x, ptOffset.y, 0);
		StartCoroutine(co_fire(_level, _posIndex, _ptFrom, ptTo, _type));
    }
    /// <summary>
    /// Fixed-point variant; m_target is cleared so no agent is tied to this shot.
    /// </summary>
    public void fire(ref _AgentSkill _skill, int _level, int _posIndex, Vector3 _ptFrom, Vector3 _ptTo, bool _withFire = false, EITEM_BOMB _type = EITEM_BOMB.NONE )
    {
        m_fDamage   = 0f;
        m_skill     = _skill;
        m_target    = null;
        m_withFire = _withFire;

        transform.localPosition = _ptFrom;
		gameObject.GetComponent<SpriteRenderer>().enabled = false;
		gameObject.SetActive(true);
		StartCoroutine(co_fire(_level, _posIndex, _ptFrom, _ptTo, _type));
    }
//------------------------------------------------------------------
    IEnumerator co_fire(int _level, int _posIndex, Vector3 _ptFrom, Vector3 _ptTo, EITEM_BOMB _eType)
    {
        yield return StartCoroutine(co_wait_for_time(0.0f));

        m_startY = _ptFrom.y;
        m_endY = _ptTo.y;

        transform.localPosition = _ptFrom;
        GetComponent<SpriteRenderer>().enabled = true;

        // Level is clamped to 1..3 here, which keeps cb_finalize's crack scale between 1.125 and
        // 1.375; fire_cannon and fire_direct set the level without clamping.
        _level = Mathf.Clamp(_level, 1, 3);
        _adjust_with_level(_level);

        if (_eType == EITEM_BOMB.SUPER)
        {
            // SUPER shots drop straight along Y only, keeping x, for m_fFlyTime scaled by game
            // speed.
            Tween fly = transform.DOLocalMoveY(_ptTo.y, m_fFlyTime).SetEase(Ease.Linear).OnUpdate(() => { update_dir(); }).OnComplete(cb_finalize).SetId(m_tagTween);
            fly.timeScale = KgGameLogic.get_game_speed();
        }
        else
        {
            // fHY ends as the lower of the two Y values and fHeight as their gap, so fHY + fHeight
            // is the higher Y.
            float fHeight = _ptFrom.y - _ptTo.y;
            float fHY = _ptTo.y;
            if(fHeight < 0){
                fHeight = -fHeight;
                fHY = _ptFrom.y;
            }


            float fDelta = _ptTo.x - _ptFrom.x;

            // BIG raises the rate to 0.75; NONE, SUPER-less MEGA and any other type keep 0.5.
            float bombRate = 0.5f;

            if (_eType == EITEM_BOMB.BIG)
            {
                bombRate = 0.75f;
            }
            
            
            // The control-point height depends on the launch slot. Example with |fDelta| = 200 and
            // bombRate 0.5: slots 0 and 6 rise 2.75 * 0.5 * 200 * 0.5 = 137.5 above the start,
            // slots 1 and 5 rise 62.5, slots 2 and 4 dip 0.25 * 0.25 * 200 * 0.5 = 6.25 below it,
            // slot 3 sits 30 below the higher endpoint, and any other slot sits 60 above it.
            float xHalf = _ptFrom.y;
            if (_posIndex == 0 || _posIndex == 6)
            {
                xHalf = (float)(xHalf + (float)2.75 * 0.5f * Mathf.Abs(fDelta) * bombRate);
            }
            else if (_posIndex == 1 || _posIndex == 5)
            {
                xHalf = (float)(xHalf + (float)1.25 * 0.5f * Mathf.Abs(fDelta) * bombRate);
            }
            else if (_posIndex == 2 || _posIndex == 4)
            {
                xHalf = (float)(xHalf - (float)0.25 * 0.25f * Mathf.Abs(fDelta) * (1-bombRate) );
            }
            else if (_posIndex == 3)
            {
                xHalf = fHY + fHeight - 60 * (1-bombRate);
            }
            else
            {
                xHalf = fHY + fHeight + 120 * bombRate;
            }


            // Both inner control points share that height and sit at 40% and 70% of the horizontal
            // distance.
            _fire_arch( _ptFrom, _ptTo , (_ptFrom.x + fDelta* 0.4f), (_ptFrom.x + fDelta*0.7f) ,  xHalf , xHalf );
        }
    }
    /// <summary>
    /// Splits the curve into two chained paths sampled from Helper.bezierat_in at steps of 0.125
    /// and gives each a share of the flight time proportional to its polyline length, so the bomb
    /// moves at a roughly even speed across the join.
    /// </summary>
    void _fire_arch(Vector3 _ptFrom, Vector3 _ptTo , float xa , float xb ,float ya , float yb ){
        Vector3[] array1 = new Vector3[4];

        array1[0]		= _ptFrom; 
		
        array1[1]       = new Vector3(Helper.bezierat_in(_ptFrom.x, xa, xb, _ptTo.x, 0.125f), Helper.bezierat_in(_ptFrom.y, ya, yb, _ptTo.y, 0.125f), 0);
		array1[2]       = new Vector3(Helper.bezierat_in(_ptFrom.x, xa, xb, _ptTo.x, 0.25f ), Helper.bezierat_in(_ptFrom.y, ya, yb, _ptTo.y, 0.25f ), 0);
		array1[3]       = new Vector3(Helper.bezierat_in(_ptFrom.x, xa, xb, _ptTo.x, 0.375f), Helper.bezierat_in(_ptFrom.y, ya, yb, _ptTo.y, 0.375f), 0);


        float fLen      = Vector2.Distance(array1[0], array1[1]);
		fLen			+= Vector2.Distance(array1[1], array1[2]);
		fLen			+= Vector2.Distance(array1[2], array1[3]);

        Vector3[] array2 = new Vector3[5];

		array2[0]		= new Vector3(Helper.bezierat_in(_ptFrom.x, xa, xb, _ptTo.x, 0.5f  ), Helper.bezierat_in(_ptFrom.y, ya, yb, _ptTo.y, 0.5f  ), 0);
		array2[1]		= new Vector3(Helper.bezierat_in(_ptFrom.x, xa, xb, _ptTo.x, 0.625f), Helper.bezierat_in(_ptFrom.y, ya, yb, _ptTo.y, 0.625f), 0);
		array2[2]		= new Vector3(Helper.bezierat_in(_ptFrom.x, xa, xb, _ptTo.x, 0.75f ), Helper.bezierat_in(_ptFrom.y, ya, yb, _ptTo.y, 0.75f ), 0);
		array2[3]		= new Vector3(Helper.bezierat_in(_ptFrom.x, xa, xb, _ptTo.x, 0.875f), Helper.bezierat_in(_ptFrom.y, ya, yb, _ptTo.y, 0.875f), 0);
		array2[4]		= _ptTo;

        // The hop from array1[3] to array2[0] is counted in the second segment's length.
        float fLen2		= Vector2.Distance(array1[3], array2[0]);		
		fLen2			+= Vector2.Distance(array2[0], array2[1]);
		fLen2			+= Vector2.Distance(array2[1], array2[2]);
		fLen2			+= Vector2.Distance(array2[2], array2[3]);
		fLen2			+= Vector2.Distance(array2[3], array2[4]);
		float fTotal	= fLen + fLen2;

		// 비행 시간 계산
		float fDist = Vector2.Distance(_ptFrom, _ptTo);
        // Example: a 500-unit throw takes (500 + 200) / 700 * 2 = 2 seconds; with lengths 300 and
        // 500 the first path gets 0.75 s and the second 1.25 s, before game-speed scaling.
        float fTime = (fDist + 200) / 700 * 2;

		Sequence seq = DOTween.Sequence();
		seq.Append(transform.DOLocalPath(array1, fTime * (fLen / fTotal), PathType.CatmullRom, PathMode.TopDown2D).SetEase(Ease.Linear).OnUpdate(() => { update_dir(); }));
		seq.Append(transform.DOLocalPath(array2, fTime * (fLen2 / fTotal), PathType.CatmullRom, PathMode.TopDown2D).SetEase(Ease.Linear).OnUpdate(() => { update_dir(); }).OnComplete(cb_finalize));

		// Tag and time scale apply to the whole sequence; only the second path's completion calls
		// cb_finalize.
		seq.SetId(m_tagTween);
		seq.timeScale = KgGameLogic.get_game_speed();
    }

    /// <summary>
    /// Single five-point variant at quarter steps with InOutSine easing; a 400-unit flight takes
    /// (400 + 200) / 600 = 1 second before game-speed scaling.
    /// </summary>
    void _fire_arch2(Vector3 _ptFrom, Vector3 _ptTo , float xa , float xb ,float ya , float yb ){
        Vector3[] array = new Vector3[5];

		array[0]		= _ptFrom;
		array[1]		= new Vector3(Helper.bezierat_in(_ptFrom.x, xa, xb, _ptTo.x, 0.25f), Helper.bezierat_in(_ptFrom.y, ya, yb, _ptTo.y, 0.25f), 0);
		array[2]		= new Vector3(Helper.bezierat_in(_ptFrom.x, xa, xb, _ptTo.x, 0.50f), Helper.bezierat_in(_ptFrom.y, ya, yb, _ptTo.y, 0.50f), 0);
		array[3]		= new Vector3(Helper.bezierat_in(_ptFrom.x, xa, xb, _ptTo.x, 0.75f), Helper.bezierat_in(_ptFrom.y, ya, yb, _ptTo.y, 0.75f), 0);
		array[4]		= _ptTo;


		// 비행 시간 계산
		float fDist = Vector2.Distance(_ptFrom, _ptTo);
        float flyTime = (fDist + 200) / 600;

        Sequence seq = DOTween.Sequence();
		seq.Append(transform.DOLocalPath(array, flyTime, PathType.CatmullRom, PathMode.TopDown2D ).SetEase(Ease.InOutSine).OnUpdate( ()=> {  update_dir(); }).OnComplete( cb_finalize ).SetId(m_tagTween));
		
		seq.timeScale = KgGameLogic.get_game_speed();
    }

//------------------------------------------------------------------------
    public void fire_cannon(ref _AgentSkill _skill, int _level, Vector3 _ptFrom, Vector3 _ptTo)
    {
        // Cannon shells set neither m_target nor m_withFire, so both keep whatever the previous
        // shot left.
        m_fDamage   = 0f;
        m_skill     = _skill;

        transform.localPosition = _ptFrom;
        gameObject.SetActive(true);

        _adjust_with_level(_level);
        StartCoroutine(co_fire_cannon(_ptFrom, _ptTo));
    }


    /// <summary>
    /// Original crack scale, read once from the first popped crack and shared by all bombs; a zero
    /// vector means it has not been read yet.
    /// </summary>
    private static Vector3 s_vOrgScale = Vector3.zero;
    IEnumerator co_fire_cannon(Vector3 ptFrom, Vector3 ptTo)
    {
        yield return StartCoroutine(co_wait_for_time(0.0f));

        m_startY = ptFrom.y;
        m_endY = ptTo.y;

        float fHeight = 100f;

        m_vDestPos = ptTo;
        Vector3[] arrPoints = new Vector3[3];

        arrPoints[0] = ptFrom;
        // The shell aims 50 units above the impact point, and the middle waypoint is lifted 100
        // above the midpoint to form the lob.
        arrPoints[2] = new Vector2(ptTo.x, ptTo.y + 50);
        arrPoints[1] = Vector3.Lerp(arrPoints[0], arrPoints[2], 0.5f);
        arrPoints[1] = new Vector3(arrPoints[1].x, arrPoints[1].y + fHeight, arrPoints[1].z);

        // Stored in m_tween so update_dir can base sorting on its progress; completion goes to
        // cb_next_cannon rather than cb_finalize.
        m_tween = transform.DOLocalPath(arrPoints, m_fFlyTime, PathType.CatmullRom, PathMode.TopDown2D).SetEase(Ease.Linear).OnUpdate(() => { update_dir(); })
                            .OnComplete(cb_next_cannon).SetId(m_tagTween);
        m_tween.timeScale = KgGameLogic.get_game_speed();
    }

    public void fire_direct(ref _AgentSkill _skill, int _level, Vector3 _ptFrom, Vector3 _ptTo)
    {
        m_fDamage   = 0f;
        m_withFire = false;
        m_skill     = _skill;

        transform.localPosition = _ptFrom;
        gameObject.SetActive(true);

        _adjust_with_level(_level);
        StartCoroutine(co_fire_direct(_ptFrom, _ptTo));
    }
    /// <summary>
    /// Damage-carrying variant: a positive _damage makes cb_finalize deal splash damage itself. The
    /// Z rotation is the heading in degrees from Atan2, e.g. a target straight up gives 90.
    /// </summary>
    public void fire_direct( int _level, Vector3 _ptFrom, Vector3 _ptTo, float _damage  )
    {
        m_fDamage   = _damage;
        m_withFire = false;

        transform.localPosition = _ptFrom;
        gameObject.SetActive(true);

        Vector3 ptDist  = _ptTo - _ptFrom;
        float rad       = Mathf.Atan2(ptDist.y, ptDist.x) * Mathf.Rad2Deg;
        transform.eulerAngles = new Vector3(0, 0, rad);

        _adjust_with_level(_level);
        StartCoroutine(co_fire_direct(_ptFrom, _ptTo));
    }

    IEnumerator co_fire_direct(Vector3 ptFrom, Vector3 ptTo)
    {
        yield return StartCoroutine(co_wait_for_time(0.0f));
        // A fixed 0.5 s linear move regardless of distance, before game-speed scaling.
        Tween tween = transform.DOLocalMove(ptTo , 0.5f).SetEase(Ease.Linear).OnComplete(cb_finalize).SetId(m_tagTween);
        tween.timeScale = KgGameLogic.get_game_speed();
    }
//------------------------------------------------------------------------
    private void cb_finalize()
    {
        GameObject crack = PrefabPool.instance().pop_unit("Eff_Cannon_Crack", "prefab", "/Effect/");
        if (s_vOrgScale.Equals(Vector3.zero))
            s_vOrgScale = crack.transform.localScale;
        float fScaleRate = 1.0f + 0.125f * m_nLevel; // 1.125, 1.25, 1.375
        // The crack sits 10 times the scale rate below the bomb, e.g. 12.5 units at level 2.
        crack.transform.localPosition = transform.localPosition + new Vector3(0, fScaleRate * -10, 0);
        crack.transform.localScale = fScaleRate * s_vOrgScale;
        AudioSource source = crack.GetComponent<AudioSource>();
        // The hit clip is swapped in only when the effect has an AudioSource and a clip is
        // assigned; otherwise the prefab's own sound stays.
        if(source && m_audioHit)
        {
            source.clip = m_audioHit;
        }
        crack.SetActive(true);
        PrefabPool.instance().return_to_pool("Eff_Cannon_Crack", crack, 3f);


        if (m_withFire)
        {
            //  are used in item bomb
            transform.GetComponent<SpriteRenderer>().enabled = false;
            // The child sprite is hidden too, leaving only the ground mark visible during the fire
            // loop.
            transform.GetChild(0).GetComponent<SpriteRenderer>().enabled = false;
            StartCoroutine(co_check_with_fire());
        }
        else
        {
            if (m_fDamage > 0f)
            {
                GameObject wrapBoom = PrefabPool.instance().pop_unit("Eff_Cannon_Crack", "prefab", "/Effect/");
                wrapBoom.transform.localPosition = transform.localPosition;
                wrapBoom.SetActive(true);
                PrefabPool.instance().return_to_pool("Eff_Cannon_Crack", wrapBoom, 3f);

                // 몬스터 데미지 계산
                float  fDist = 300;
                // Every live, attackable monster strictly within 300 units of the impact takes the
                // full m_fDamage with no falloff; null entries are skipped.
                for (int ix = 0; ix < MonProc.s_listMonster.Count; ix++)
                {	
					MonProc mon = MonProc.s_listMonster[ix];
					if (mon == null)
						continue;

					float fLen = Vector2.Distance(mon.transform.localPosition, transform.localPosition);
									
                    if (!mon.is_dead() && !mon.m_isUnAttackable && fDist > fLen)
                    {
                        mon.damage(null, m_fDamage, KgUnit.eTowerType.eTYPE_CANNON);
                    }
                }
            }
            else
            {
                // Zero-damage bombs, including the bomblets co_next_cannon launches through the
                // skill overload of fire_direct, are resolved by finalize_bomb.
                KgGameLogic.instance().finalize_bomb(this);
            }
            // Both non-fire branches release here; the fire branch releases at the end of
            // co_check_with_fire.
            release();
        }
    }

    void cb_next_cannon()
    {
        transform.GetComponent<SpriteRenderer>().enabled = false;
        transform.GetChild(0).GetComponent<SpriteRenderer>().enabled = false;
        StartCoroutine( co_next_cannon() );
    }

    IEnumerator co_next_cannon()
    {
        yield return StartCoroutine(co_wait_for_time(0.0f));

        // Game speed is read once, so a change during the barrage does not alter how long it
        // lasts.
        float fTweenSpeed = KgGameLogic.get_game_speed() ;
        float fElTime = 0;

        while (true)
        {
            // Elapsed time is checked before spawning, so no bomb falls if the first delay already
            // reaches m_fLastTime. Example at speed 1 with trigger 0.2 and last 1.0: steps at 0.2,
            // 0.4, 0.6 and 0.8 each spawn a bomb and the jittered fifth step lands near 1.0,
            // giving about four or five bombs.
            float delay = (m_fTriggerTime + Random.Range(-0.05f, 0.05f) );
            fElTime += delay * fTweenSpeed;
            if (fElTime >= m_fLastTime)
                break;

            // Integer Random.Range excludes the upper bound, so this picks +1 or -1 evenly;
            // offsets land 10–90 units sideways and 10–20 units vertically from the impact centre.
            float fRateX = Random.Range(0, 2) == 0 ? 1 : -1;
            float fValX  = Random.Range(10f, 90f);

            float fRateY = Random.Range(0, 2) == 0 ? 1 : -1;
            float fValY  = Random.Range(10f, 20f);

            Vector3 vDest = new Vector3( m_vDestPos.x + (fRateX*fValX), m_vDestPos.y + (fRateY*fValY), 0);
            GameObject gameObj = PrefabPool.instance().pop_unit("blt_bomb_1", "prefab", "/Bullet/");
            
            BltBomb bomb = gameObj.GetComponent<BltBomb>();
            
            Vector3 vTarget = vDest;
        // 총알 쏘기
            bomb.fire_direct(ref m_skill, 2, transform.localPosition, vTarget);

            SoundPool.instance().play_sound("tower3_shoot_1-1", null, 1f);

            yield return StartCoroutine(co_wait_for_time(delay));
        }

        // The shell is destroyed rather than returned to the pool once the barrage ends.
        Destroy(this.gameObject);
    }

 //------------------------------------------------------------------------
    private void _adjust_with_level(int _level)
    {
        m_nLevel = _level;
    }

    /// <summary>
    /// The first finalize_bomb call happens before any wait, so ticks fall at 0, T, 2T and so on.
    /// Example with trigger 0.5, last 2.0 and speed 1: four calls, after which elapsed reaches 2.0
    /// and the loop stops. A positive m_fTriggerTime is needed for the elapsed total to grow and
    /// the loop to end.
    /// </summary>
    IEnumerator co_check_with_fire()
    {                  
        //  총알이 목표에 도착하면 체크 이펙트를 보여준다.
        yield return StartCoroutine(co_wait_for_time(0.0f));

        float fElTime = 0;
        transform.GetComponent<SpriteRenderer>().enabled = false;

        GameObject fxGround = PrefabPool.instance().pop_unit("sprBombMark", "prefab", "/Effect/");
        fxGround.transform.localPosition = transform.localPosition;

        Helper.set_cascade_opacity(fxGround.transform, 1);
        fxGround.SetActive(true);

        m_isGroundFireOn = true;

        float fTweenSpeed = KgGameLogic.get_game_speed() ;
        while (true)
        {
            KgGameLogic.instance().finalize_bomb(this);

            yield return StartCoroutine(co_wait_for_time(m_fTriggerTime));

            fElTime += m_fTriggerTime * fTweenSpeed;
            if (fElTime >= m_fLastTime)
                break;
        }
        
        // The mark fades over 0.5 before it is handed back to the pool.
        Helper.tween_cascade_opacity(fxGround.transform, 0f, 0.5f);
        PrefabPool.instance().return_to_pool("sprBombMark", fxGround, 1);

        // has fired
        m_isGroundFireOn = false;
        this.release();
    }
    
    void update_dir() {
        // Spins the sprite at 1000 degrees per second, clockwise as Z decreases.
        transform.eulerAngles += new Vector3( 0 , 0 , -1000 * Time.deltaTime);

        if (m_tween != null)
        {
            // Sorting order is 480 minus the rounded interpolated Y, so lower bombs draw in front;
            // e.g. Y 100 gives 380.
            float fCurY = Mathf.Lerp(m_startY, m_endY, m_tween.ElapsedPercentage());
            gameObject.GetComponent<SpriteRenderer>().sortingOrder = 480 - (int)(fCurY + 0.5f);
        }
    }
}
