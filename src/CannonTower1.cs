/*
 * Runs a cannon tower: it loads stats and upgrade buffs, builds itself after a short delay with a
 * smoke effect, then cycles between an idle state that waits for a target and an attack state that
 * fires shells, lays mines or deals area damage before a cooldown. init sets up data and the
 * stand-by point, and on_start runs either at once or after a one-second tween; it sets up the
 * launchers and starts the state machine. The idle and attack coroutines hand control to each
 * other through m_stateSequence. The cooldown flag cleared by a DOTween delay gates each attack,
 * and mines occupy a three-slot array that each mine frees through a rollback callback.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Spine;
using Spine.Unity;
using DG.Tweening;
using TBoneCoroutines;

public class CannonTower1 : Agent
{
	#region SerializeField
	public SkeletonAnimation	m_spineFront;
	public SkeletonAnimation	m_spineCenter;
	public SkeletonAnimation	m_spineBottom;
	/// <summary>
	/// Launcher skeletons are hidden in init and shown only when an idle pass prepares a "homing"
	/// skill.
	/// </summary>
	public SkeletonAnimation[]	m_spineLauncher;
	/// <summary>
	/// Its world position, converted to local space, is the start point of every mine.
	/// </summary>
	public Launcher				m_launcherMine;
	#endregion //SerializeField


	[HideInInspector]
	public _TowerData m_data;
    /// <summary>
    /// Registry of live, non-simulated cannon towers, kept in step with s_listTower by OnEnable and
    /// OnDisable.
    /// </summary>
    public static List<CannonTower1> s_listCannonTower = new List<CannonTower1>();

    /// <summary>
    /// Flat seconds added to every cooldown, while m_cooltimeP scales it: fCoolTime 2, P 0.1 and A
    /// 0.5 give 2 + 0.2 + 0.5 = 2.7 seconds.
    /// </summary>
    private float		m_cooltimeA = 0;
	private float		m_cooltimeP = 0;
	/// <summary>
	/// Set by co_fire_mine when all three mine slots are taken, so the attack skips its motion.
	/// </summary>
	private bool		m_mineSkip	= false;

	/// <summary>
	/// One slot per stand position; null marks a free slot.
	/// </summary>
	private BltTrap[]	m_listMine = new BltTrap[3];
	/// <summary>
	/// Paired by index with standPosY and the mine slots, so slot 1 lands at the stand-by point
	/// plus (-20, -10).
	/// </summary>
	private int[]		standPosX	= new int[]{ 0 , -20 , 20 };
	private int[]		standPosY	= new int[]{ 20 , -10 , -15 };

	public int[] m_curSkillLevel { get; set; }


	#region unity_event
	private void OnEnable()
	{
		// Simulated units only do unit bookkeeping and never join the tower registries.
		if(m_isSimulate)
		{
			enable_unit();
			return;
		}

		s_listTower.Add(this);
        s_listCannonTower.Add(this);
        enable_agent(false);
	}

	private void OnDisable()
	{
		if(m_isSimulate)
		{
			disable_unit();
			return;
		}

		disable_agent();
		s_listTower.Remove(this);
        s_listCannonTower.Remove(this);
    }

	public override Vector3 get_base_pos (){
		return transform.localPosition;
	}

	#endregion


	protected override void _set_speed_agent(float _timeScale)
	{
		// Each skeleton's speed is the unit's own scale times the game scale; the launcher entries
		// have no null check.
		if(m_spineFront != null) m_spineFront.timeScale		= m_unitTimeScale * _timeScale;
		if(m_spineCenter != null) m_spineCenter.timeScale	= m_unitTimeScale * _timeScale;
		if(m_spineBottom != null) m_spineBottom.timeScale	= m_unitTimeScale * _timeScale;

		for(int i=0;i<m_spineLauncher.Length;i++)
		{
			m_spineLauncher[i].timeScale	= m_unitTimeScale * _timeScale;
		}
	}

	/// <summary>
	/// Stats are copied for the current level before the upgrade rates are applied. Buffs under
	/// "Cannon" with a negative skill change the tower-wide rate, and the rest go to a per-skill
	/// entry in m_skillBuff.
	/// </summary>
	public override void init_data(string strKey , bool _simulate = false)
	{
		m_strDataKey		= strKey;
		m_data				= TowerInfoLoader.instance().get_data(strKey);
		m_unitStat			= m_data.stat;
		m_unitStat.copy_data(ref m_curData,m_nLevel);

		m_unitInfo			= m_data.info;
		m_unitInfo.reset_data(m_nLevel);

		m_grade				= m_data.nGrade;

		m_curRate.clear();
		m_skillBuff.Clear();

		// update_upgrade
		if(KgGameLogic.instance().m_dicUpgradeBuff.ContainsKey("Cannon"))
		{
			List<_UpgradeBuff>	listBuff	= KgGameLogic.instance().m_dicUpgradeBuff["Cannon"];
			for(int i=0;i<listBuff.Count;i++)
			{
				if(listBuff[i].skill < 0)
				{
					m_curRate.update_buff(listBuff[i],strKey);
				}
				else
				{
					if(!m_skillBuff.ContainsKey(listBuff[i].skill))
						m_skillBuff[listBuff[i].skill] = new _UnitCurStatRate();
					m_skillBuff[listBuff[i].skill].update_buff(listBuff[i],strKey);
				}
			}
		}
		m_curData.update_rate(m_curRate);

		// Reset before summing, so calling init_data again does not stack cooldown buffs.
		m_cooltimeA = 0;
		m_cooltimeP = 0;

		if(KgGameLogic.instance().m_dicUpgradeBuff.ContainsKey("CannonCooltime"))
		{
			List<_UpgradeBuff>	listBuff	= KgGameLogic.instance().m_dicUpgradeBuff["CannonCooltime"];
			for(int i=0;i<listBuff.Count;i++)
			{
				if(listBuff[i].dicStat.ContainsKey("cooltime"))
				{
					// Entries under "cooltime" add seconds. Entries under "cooltime_p" are
					// percentages, so 10 becomes 0.1. A buff carrying both keys counts only its
					// "cooltime".
					m_cooltimeA += float.Parse(listBuff[i].dicStat["cooltime"][0], System.Globalization.CultureInfo.InvariantCulture);
				}
				else if(listBuff[i].dicStat.ContainsKey("cooltime_p"))
				{
					m_cooltimeP += float.Parse(listBuff[i].dicStat["cooltime_p"][0], System.Globalization.CultureInfo.InvariantCulture) * 0.01f;
				}
			}
		}

		_TargetParam param	=	m_data.info.arrSkills[0].mainTarget;
		// Clamps the level to the last range entry: with three entries in fRx and m_nLevel 5,
		// index 2 is used.
		int level	= param.fRx.Length - 1;
		if(level > m_nLevel)
		{
			level	= m_nLevel;
		}
		m_areaXrp		= param.fRx[level];
		// The percentage applies before the flat bonus: base 200, fAttackRangeP 0.1 and
		// fAttackRange 20 give 220, then 240, with a Y radius of 180.
		m_areaXrp		= m_areaXrp + m_areaXrp * m_curRate.fAttackRangeP;
		m_areaXrp		= m_areaXrp + m_curRate.fAttackRange;
		m_areaYrp		= m_areaXrp * 0.75f;
		RectTransform rtArea = (RectTransform)(transform.Find("imgArea").transform);
		// The range image uses the unsquared radius at 200 units per scale step, so 240 gives a
		// scale of 1.2.
		rtArea.localScale = new Vector3(m_areaXrp/200.0f,m_areaXrp/200.0f, 0.0f);
		// From here on m_areaXrp and m_areaYrp hold squared radii.
		m_areaXrp		= m_areaXrp * m_areaXrp;
		m_areaYrp		= m_areaYrp * m_areaYrp;

		if(_simulate)
		{
			m_meshUnit.sortingLayerName = "Effect";
			m_meshUnit.sortingOrder = 100;
		}
		else
		{
			// Sorting order falls as y rises, so lower towers draw over higher ones; y 100.4 gives
			// 480 - 100 = 380, and the front canvas sits 10 above that.
			m_meshUnit.sortingOrder		= 480 - (int)(transform.localPosition.y + 0.5f);
			if(m_front != null){
				Canvas imgCanvas = m_front.GetComponent<Canvas>();
				imgCanvas.sortingOrder =  480 - (int)(transform.localPosition.y + 0.5f) + 10 ;
				m_front.localPosition = Vector3.zero;
			}
		}
	}

	public void init(string strKey , Vector3 vStandByPos , UnityEngine.UI.Button site , int idSite , bool isSkipBuildTime)
	{
		m_unitType	= E_UNIT_TYPE.TOWER;

		m_btnSite	= site;
		m_idSite	= idSite;

		// init_data
		init_data(strKey, false);
		// The layers stack above the base order: launchers +1 or +3, center +2, front +4.
		if(null != m_spineFront){
			m_spineFront.GetComponent<MeshRenderer>().sortingOrder = m_meshUnit.sortingOrder+4;
			m_spineFront.state.SetAnimation(0, m_idle, true);
		}
		if(null != m_spineCenter){
			m_spineCenter.GetComponent<MeshRenderer>().sortingOrder = m_meshUnit.sortingOrder+2;
			m_spineCenter.state.SetAnimation(0, m_idle, true);
		}
		for(int i=0;i<m_spineLauncher.Length;i++)
		{
			if(i>1){	// a타워 위에 발사체로 덮임
				m_spineLauncher[i].GetComponent<MeshRenderer>().sortingOrder = m_meshUnit.sortingOrder + 3;
			}else{
				m_spineLauncher[i].GetComponent<MeshRenderer>().sortingOrder = m_meshUnit.sortingOrder + 1;
			}
			
			m_spineLauncher[i].gameObject.SetActive(false);
		}
		
		// update - standby-pos
		if(vStandByPos.Equals(Vector3.zero))
		{
			float	fResult		= 100000.0f;
			int		nMaxPath	= AMap.instance().max_path();
			Vector2	v2NextPos	= Vector2.zero;
			for(int i=0;i<nMaxPath;i++)
			{
				Vector2 vClosetPoint	= calculate_closest_point_through_path(transform.localPosition, AMap.instance().get_path_points(i));
				float result			= Vector2.Distance(transform.localPosition, vClosetPoint);
				if(fResult > result)
				{
					fResult		= result;
					v2NextPos	= vClosetPoint;
				}
			}
			m_vStandByPos	= new Vector3(v2NextPos.x , v2NextPos.y , 0.0f);
		}
		else
		{
			m_vStandByPos	= vStandByPos;
		}

		// Stays disabled until on_start, so the tower cannot be tapped while building.
		m_btnTower.interactable	= false;
		transform.Find("imgArea").gameObject.SetActive(false);
		// Skipping build time starts at once. Otherwise the object appears after 0.3 seconds, and
		// after 1.0 second the smoke returns to the pool and on_start runs. Both tweens carry
		// m_tagTween and run at game speed.
		if(isSkipBuildTime)
		{
			gameObject.SetActive(true);
			on_start();
		}
		else
		{
			DOVirtual.DelayedCall(0.3f, () => {
				Transform parSite	= m_btnSite.transform.Find("Par_Site");
				if(parSite != null)
				{
					parSite.gameObject.SetActive(false);
				}
				gameObject.SetActive(true);
			}).SetId(m_tagTween).timeScale = KgGameLogic.get_game_speed();

			GameObject fxBuildSmoke	= PrefabPool.instance().pop_unit("Eff_Build" , "tower" , null);
			fxBuildSmoke.transform.position	= new Vector2(transform.position.x , transform.position.y + 16.0f);
			fxBuildSmoke.SetActive(true);
			DOVirtual.DelayedCall(1.0f, () => {
				SoundPool.instance().play_sound("tower_build_4" , null , 1.0f);
				PrefabPool.instance().return_to_pool("Eff_Build" , fxBuildSmoke , 1.0f);
				on_start();
			}).SetId(m_tagTween).timeScale = KgGameLogic.get_game_speed();
		}

	}

	public Vector3 apply_random_offset(Vector3 vStandByPos , int index)
	{
		// Index must be 0 to 2, matching the offset arrays.
		return new Vector3(vStandByPos.x + standPosX[index], vStandByPos.y + standPosY[index] , 0.0f);
	}

	/// <summary>
	/// Needs init_data first, since launchers are set up with m_grade.
	/// </summary>
	protected void on_start()
	{
		for(int i=0;i<m_launchers.Length;i++)
		{
			m_launchers[i].init(m_grade);
		}
		init_passive();
		start_state();
		m_btnTower.interactable = true;
	}

	#region co_state define
	protected override IEnumerator		co_state_idle()
	{
		yield return StartCoroutine(co_wait_for_time(0.0f));

        m_skeletonUnit.state.SetAnimation(0, m_idle, true);
		if(m_spineCenter)
		{
			m_spineCenter.state.SetAnimation(0, m_idle, true);
		}
		if(m_spineFront)
		{
			m_spineFront.state.SetAnimation(0, m_idle, true);
		}

        // A negative id falls back to skill 0.
        int skillId			= get_next_skill_id();
		if(0 > skillId)
			skillId         = 0;

		_AgentSkill skill	= m_unitInfo.arrSkills[skillId];

        if( skill.launcher == "homing")
        {
			for(int i=0; i<m_spineLauncher.Length; i++){
				m_spineLauncher[i].gameObject.SetActive(true);
				m_spineLauncher[i].state.SetAnimation(0, "reload", false);
				m_spineLauncher[i].state.AddAnimation(0, "idle", true, 0);
			}
	        yield return StartCoroutine(co_wait_for_time(1.0f));
        }
        // Yields a frame for as long as search_target returns true, and moves on once it returns
        // false.
        while (search_target(ref skill))
		{
			yield return StartCoroutine(co_wait_for_time(0.0f));
		}

		pop_next_skill_id();
		// Critical when the roll is at most fCriticalRate.
		skill.isCritical	= m_rand.rand() <= m_curData.fCriticalRate;
		
		m_stateSequence.new_state("attack" , co_state_attack(skill) );
    }

	/// <summary>
	/// Waits out the cooldown, then starts the fire coroutine without waiting for it, so firing
	/// overlaps the motion animation.
	/// </summary>
	protected override IEnumerator		co_state_attack(_AgentSkill skill,bool isMoveToStandByPos=false ,string stateName="attack" )
	{
		yield return StartCoroutine(co_wait_for_time(0.0f));
		while(m_isCoolTime)
		{
			yield return StartCoroutine(co_wait_for_time(0.0f)); 
		}
		// Read right after StartCoroutine: co_fire_mine runs until its first yield, so when every
		// slot is full it sets this flag before the check below.
		m_mineSkip	= false;
		if(null != skill.launcher)
		{
			if("mine" == skill.launcher)
			{
				StartCoroutine(co_fire_mine(skill));
			}
            else
            {
                StartCoroutine(co_fire_cannon(skill));
            }
        }
		else if(null != skill.execFunc)
		{
			StartCoroutine(co_execute_func(skill));
		}

		if(0 < skill.motion.Length && !m_mineSkip)
        { 
            
            int				nMotionIndex =  UnityEngine.Random.Range(0, skill.motion.Length-1);
            string			motion		= skill.motion[nMotionIndex];
			m_skeletonUnit.state.SetAnimation(0, motion, false);
			// The skill is stored on the Animation found in skeleton data, and waiting
			// ani.duration holds the state until the motion ends.
			Spine.Animation	ani			= m_skeletonUnit.skeletonDataAsset.GetSkeletonData(true).FindAnimation(motion);
			ani.m_skill					= skill;
			
			m_skeletonUnit.state.AddAnimation(0, m_idle, true,0);
			if(m_spineCenter)
			{
				m_spineCenter.state.SetAnimation(0, motion, false);
				m_spineCenter.state.AddAnimation(0, m_idle, true,0);
			}
			if(m_spineFront)
			{
				m_spineFront.state.SetAnimation(0, motion, false);
				m_spineFront.state.AddAnimation(0, m_idle, true,0);
			}
			if(m_spineBottom)
			{
				m_spineBottom.state.SetAnimation(0, motion, false);
				m_spineBottom.state.AddAnimation(0, m_idle, true,0);
			}
			yield return StartCoroutine(co_wait_for_time(ani.duration));
		}

		// Kill(false) drops any earlier cooldown tween without running its callbacks.
		if(null != m_tweenCoolTime)
			m_tweenCoolTime.Kill(false);
		m_isCoolTime	= true;
		m_tweenCoolTime	= DOVirtual.DelayedCall( skill.fCoolTime + skill.fCoolTime * m_cooltimeP + m_cooltimeA , () => {
			m_isCoolTime	= false;
		} ).OnComplete( () => {
			m_tweenCoolTime	= null;
		} );

		m_tweenCoolTime.timeScale	= KgGameLogic.get_game_speed();

		m_stateSequence.new_state("idle" , co_state_idle() );
	}

	/// <summary>
	/// Yields a frame forever, so the agent does nothing while this state runs.
	/// </summary>
	IEnumerator		co_state_neutralized()
	{
		while(true)
		{
			yield return StartCoroutine(co_wait_for_time(0.0f));			
		}
	}
	#endregion //co_state define
	#region func
	/// <summary>
	/// For each launcher it plays "hit", waits 0.125 seconds, fires at every current target, then
	/// waits fBltGapTime before the next launcher.
	/// </summary>
	private IEnumerator	co_fire_cannon(_AgentSkill skill )
	{
		yield return StartCoroutine(co_wait_for_time(skill.fExecuteDelay));
		Agent		target	= null;
		for(int i=0;i<m_launchers.Length;i++)
		{
			m_spineLauncher[i].AnimationState.SetAnimation(0, "hit", false);
			
			yield return StartCoroutine(co_wait_for_time(0.125f));
			for(int c=0 ;  c < skill.mainTarget.curTarget.Count ; c++)
			{
				target		= skill.mainTarget.curTarget[c];
				// check target is valid
				if(target == null)
					continue;
				// A target that is dead, unattackable or out of range is released for moving or
				// kept targets. Multi-target skills (nCount[0] above 1) skip it, and a
				// single-target skill searches again, using the new first target when
				// search_target returns false.
				if(target.is_dead() || target.m_isUnAttackable || !check_area(target.transform.localPosition))
				{
					if(skill.mainTarget.isMove || skill.mainTarget.isKeepTarget)
					{
						release_attacker(target);
					}
					
					// Non - split
					if(1 < skill.mainTarget.nCount[0])
						continue;
					// search
	                if(search_target(ref skill))
					{
						continue;
					}
					target		= skill.mainTarget.curTarget[0];

				}
				if(Globals.instance().soundOn && m_audioSource != null && m_audioClip != null && m_audioClip.Length > 0)
				{
					m_audioSource.PlayOneShot(m_audioClip[0]);
				}
				m_launchers[i].fire(target, ref skill, target.transform.localPosition , 0);
				
			}
			
			yield return StartCoroutine(co_wait_for_time(m_data.fBltGapTime));
		}
	}
	/// <summary>
	/// Fills the first free slot after fExecuteDelay, placing at most one mine per call.
	/// </summary>
	private IEnumerator co_fire_mine(_AgentSkill skill)
	{
		for(int i=0;i<m_listMine.Length;i++)
		{
			// search next - empty mine
			if(null == m_listMine[i])
			{
				yield return StartCoroutine(co_wait_for_time(skill.fExecuteDelay));
				// sound
				if(Globals.instance().soundOn && m_audioSource != null && m_audioClip != null && m_audioClip.Length > 0)
				{
					m_audioSource.PlayOneShot(m_audioClip[0]);
				}

				// pop bullet
				BltTrap bullet = PrefabPool.instance().pop_unit("blt_cannon_mine" , "prefab" , "/Bullet/").GetComponent< BltTrap >();
				bullet.m_parent		= this;
				// A copy of i, so the rollback clears this mine's slot rather than the loop
				// variable's final value.
				int	idx				= i;
				RollbackDelegate	rollback	= () => {
					m_listMine[idx]	= null;
				};
				bullet.fire(0, "trapC5", 1, KgGameLogic.instance().local_position(m_launcherMine.transform.position), 
					apply_random_offset(m_vStandByPos , i) , false , rollback );
				m_listMine[i]	= bullet;
				yield break;
			}
		}
		m_mineSkip	= true;
	}
	#endregion

	#region host_calls
	/// <summary>
	/// Each host call casts param[0] to the _AgentSkill it runs.
	/// </summary>
	private IEnumerator ct3_a_1(object[] param) { // co_fire_cannon   
		_AgentSkill skill                       = (_AgentSkill)param[0];
		yield return StartCoroutine(co_fire_cannon(skill));
	}

	/// <summary>
	/// Damages every valid, attackable monster inside the area with the skill's exec function, adds
	/// a spark that returns to the pool after 1 second, and plays clip 1 at the monster.
	/// </summary>
	private IEnumerator ct4_a_1(object[] param) { // co_execute_func   
		_AgentSkill skill                       = (_AgentSkill)param[0];
		if(skill.funcs.ContainsKey(skill.execFunc))
		{
			_FuncParam fParam   = skill.funcs[skill.execFunc];
			for(int i  = 0 ; i < MonProc.s_listMonster.Count ; i++)
			{
				MonProc monTarget	= MonProc.s_listMonster[i];
				if(is_valid(monTarget) &&
					!monTarget.m_isUnAttackable &&
					check_area(monTarget.transform.localPosition))
				{
					calc_damage(ref fParam , monTarget , false , skill.growth, 1.0f, skill.isCritical);
					GameObject effect		= PrefabPool.instance().pop_unit("Eff_Cannon_spark" , "prefab" , "/Effect/");
					// worldPositionStays false, so the damage position is local to the monster's
					// effect node.
					effect.transform.SetParent(monTarget.m_effect , false);
					effect.transform.localPosition	=monTarget.get_damage_pos();
					effect.SetActive(true);
					PrefabPool.instance().return_to_pool("Eff_Cannon_spark" , effect , 1.0f);
					SoundPool.instance().play_sound(m_audioClip[1] , monTarget.transform , 1.0f);
				}
			}
		}
		yield return  null ;

	}

	private IEnumerator ct5_a_1(object[] param) { // co_fire_cannon   
		_AgentSkill skill                       = (_AgentSkill)param[0];
		yield return StartCoroutine(co_fire_cannon(skill));
	}

	private IEnumerator ct5_s1_1(object[] param) { // co_fire_mine   
		_AgentSkill skill                       = (_AgentSkill)param[0];
		yield return StartCoroutine(co_fire_mine(skill));
	}

	private IEnumerator ct5_s2_1(object[] param) { // co_fire_mine   
		_AgentSkill skill                       = (_AgentSkill)param[0];
		yield return StartCoroutine(co_fire_mine(skill));
	}

	/// <summary>
	/// Same area damage as ct4_a_1.
	/// </summary>
	private IEnumerator ct6_a_1(object[] param) { // co_execute_func   
		_AgentSkill skill                       = (_AgentSkill)param[0];
		if(skill.funcs.ContainsKey(skill.execFunc))
		{
			_FuncParam fParam   = skill.funcs[skill.execFunc];
			for(int i  = 0 ; i < MonProc.s_listMonster.Count ; i++)
			{
				MonProc monTarget	= MonProc.s_listMonster[i];
				if(is_valid(monTarget) &&
					!monTarget.m_isUnAttackable &&
					check_area(monTarget.transform.localPosition))
				{
					calc_damage(ref fParam , monTarget , false , skill.growth, 1.0f, skill.isCritical);
					GameObject effect		= PrefabPool.instance().pop_unit("Eff_Cannon_spark" , "prefab" , "/Effect/");
					effect.transform.SetParent(monTarget.m_effect , false);
					effect.transform.localPosition	=monTarget.get_damage_pos();
					effect.SetActive(true);
					PrefabPool.instance().return_to_pool("Eff_Cannon_spark" , effect , 1.0f);
					SoundPool.instance().play_sound(m_audioClip[1] , monTarget.transform , 1.0f);
				}
			}
		}
		yield return  null ;

	}

	private IEnumerator ct6_s1_1(object[] param) { // co_fire_mine   
		_AgentSkill skill                       = (_AgentSkill)param[0];
		yield return StartCoroutine(co_fire_mine(skill));
	}

	#endregion
}
