/*
 * Runs one battle stage as a scene singleton. Start waits for DataManager to finish loading, then
 * loads the stage data and map canvas and folds the player's upgrade buffs into meteor, hon-energy
 * and hon-slot modifiers. It also spawns up to two heroes and builds the path buttons, splines and
 * portals, then enables input and polls check_game_end once a second. start_wave schedules each
 * monster of a wave as a DOTween delayed call tagged m_tagCallMon, and the wave's last scheduled
 * monster starts co_wave_end, which advances m_idxCurWave. Pause state and game speed are static,
 * and most coroutines here measure game time through co_wait_for_time. Taps on the battlefield are
 * routed by m_touchMode, which returns to EWAIT_NONE after each action or cancel; once no monsters
 * remain after the last wave, co_finalize_game_play scores stars, grants rewards and shows the win
 * popup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BezierSolution;
using CodeStage.AntiCheat.ObscuredTypes;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Analytics;
using UnityEngine.UI;
using Random = UnityEngine.Random;

/// <summary>
/// Awake writes s_instance unconditionally, so if two of these exist in a scene the later Awake
/// wins and instance() returns that one.
/// </summary>
public class KgGameLogic : MonoBehaviour
{
	/// <summary>
	/// Set in Awake and cleared in OnDestroy, so instance() returns null before the battle object
	/// wakes or after it is destroyed.
	/// </summary>
	static KgGameLogic			s_instance				= null;
	
	public ScenePlay m_scenePlay;
	
	public Transform m_scene;
	public Transform m_sceneRoot;
	public Transform m_btnStart;
	public Transform m_boundary;
	public Image m_lifeWarning;

	public Transform[] m_goldPath;
	public Transform m_iconGold;
	public Text m_textGold;

	public Transform m_finalWave;

	public Transform m_btnMegaBomb;
	public NewMonList m_newMonList;
	
	/// <summary>
	/// Both roots are looked up by name under m_sceneRoot in co_init_step2_stage: monsters, portals
	/// and effects go under m_rootBattle, while heroes and towers go under m_rootTouch.
	/// </summary>
	[HideInInspector] public Transform m_rootBattle;
	[HideInInspector] public Transform m_rootTouch;
	[HideInInspector] public GameObject m_mapCanvas;
	/// <summary>
	/// Zero-based index into m_curLevelData.listWaves of the wave being played. co_wave_end
	/// advances it after a wave's last monster is scheduled, and it can reach listWaves.Count,
	/// which check_game_end treats as every wave being finished.
	/// </summary>
	[HideInInspector] public ObscuredInt m_idxCurWave;
	/// <summary>
	/// Counts calls to start_wave and is incremented before the wave is triggered; wave selection
	/// itself uses m_idxCurWave.
	/// </summary>
	[HideInInspector] public ObscuredInt m_idCurWave;
	[HideInInspector] public ObscuredInt m_loopWave;
	/// <summary>
	/// Starts at the stage's nLife in init_step1 and drops by each leaking monster's nLife in
	/// decrease_life. At the end of the battle it is compared with the star2 and star3 thresholds.
	/// </summary>
	[HideInInspector] public ObscuredInt m_curGameLife;
	/// <summary>
	/// Stars earned by this clear (1 to 5), set in co_finalize_game_play; m_prevClearStar holds the
	/// stored value from before the clear so first-clear rewards can be detected.
	/// </summary>
	[HideInInspector] public ObscuredInt m_cntClearStar;
	[HideInInspector] public ObscuredInt m_prevClearStar;
	public GameObject m_curTower		{ get; set; }
	public GameObject m_curHero			{ get; set; }
	public GameObject m_curHero2		{ get; set; }
	public GameObject m_curPet			{ get; set; }
	/// <summary>
	/// True only while the freeze item is running; every other item path and every cancel path sets
	/// it back to false before sending finish_use_item.
	/// </summary>
	[HideInInspector] public bool m_isItemWorking;
	[HideInInspector] public _StageLevel m_curLevelData;

	/// <summary>
	/// Meteor modifiers are summed from upgrade buffs in Start. Values ending in A are flat
	/// additions and values ending in P are fractions (a buff percent divided by 100) applied to
	/// the base; co_fire_thunderbolt reads the damage, range and stun values.
	/// </summary>
	public float m_meteorDamageA;
	public float m_meteorDamageP;
	public float m_meteorRangeA;
	public float m_meteorRangeP;
	public float m_meteorCooltimeA;
	public float m_meteorCooltimeP;
	public float m_meteorStun;
	
    /// <summary>
    /// Summed in Start from "HonEnergy" buffs using the same flat-versus-percent scheme as the
    /// meteor fields.
    /// </summary>
    public float m_honEnergyCooltimeA;
    public float m_honEnergyCooltimeP;

    /// <summary>
    /// Filled by co_finalize_game_play after a win: exactly one of m_firstRewards and
    /// m_defaultRewards is non-null, and m_randomRewards is always set.
    /// </summary>
    [HideInInspector] public List<ItemUserData>        m_firstRewards;
	[HideInInspector] public List<ItemUserData>        m_defaultRewards;
	[HideInInspector] public List<ItemUserData>        m_randomRewards;
	/// <summary>
	/// m_listPortal and m_listStart stay index-aligned, one entry per path root that has children.
	/// A path whose start point names an earlier path gets that earlier path's portal and start
	/// button appended again instead of new ones.
	/// </summary>
	[HideInInspector] public List<GameObject>			m_listPortal;
	[HideInInspector] public List<FollowButton>		m_listStart;
	/// <summary>
	/// One end button per path root, in path order. show_hon_path shows or hides them together with
	/// m_listSpline for hon summoning.
	/// </summary>
	List<FollowButton>				m_listEnd;
	List<BezierSpline>              m_listSpline;
	/// <summary>
	/// Maps each buff target name (for example "Meteor" or "HonSlot") to every owned buff that
	/// lists it as a target; it is built once in Start.
	/// </summary>
	[HideInInspector] public Dictionary<string, List<_UpgradeBuff>>            m_dicUpgradeBuff;
	
	public ObscuredFloat			REINFORCE_DELAY				= 15.0f;		//LV2 이후 부터 증원 병사 소환 시간 (초)
	public ObscuredInt				NUM_REINFORCE				= 2;			//LV3 이후부터 증원 병사 수
	public ObscuredFloat			MASS_ARCHER_DELAY			= 30.0f;		//대량 화살 쿨타임 (초) 
	public ObscuredFloat			MASS_ARCHER_TIME			= 3.0f;			//대량 화살 시전 시간 (초)
	public ObscuredFloat			MASS_ARCHER_DAMAGE			= 50.0f;		//대량 화살 화살 1개당 데미지
	public ObscuredFloat			MASS_ARCHER_RADIUS			= 40.0f;		//대량 화살 화살 1개당 탄착의 랜덤 범위(반지름)
    public int						MAX_SPEED_X					= 2;
    public int						MAX_STAR					= 5;		//3성,4성(도전난이도),5성(전설난이도)	
	public ObscuredFloat            BOMB_AFFECT_RADIUS			= 100.0f;	//폭탄 공격력을 반을수 있는 기본 반지름
	
	/// <summary>
	/// Copied from Globals.m_level only when no named mode is set; in a named mode it keeps its
	/// default and m_mode names the stage instead.
	/// </summary>
	private ObscuredInt				m_idStageLevel;
	/// <summary>
	/// Changed only through update_gold, which also refreshes the UI and tweens the displayed
	/// number.
	/// </summary>
	private ObscuredInt				m_curGameGold;
	/// <summary>
	/// Set when a boss wave is triggered and cleared by co_monster_killed after any monster kill.
	/// </summary>
	bool						    m_bBossBattle;
	bool						    m_bAwakeFinished;

	/// <summary>
	/// Starts at 1 in Start and gains the "count" value of each owned HonSlot buff.
	/// </summary>
	public ObscuredInt				m_honSoltCount				= 1;
	/// <summary>
	/// Every Button under the map's btnSites, including inactive ones. Their interactable flag
	/// follows the touch mode, and hero-move taps inside one of their rects are refused.
	/// </summary>
	UnityEngine.UI.Button[]			m_arrBtnSites;
	/// <summary>
	/// Multiplier passed with the random rewards: 0.5 for one star, 0.7 for two, 1.0 for three or
	/// for Challenge and Hard clears.
	/// </summary>
	[HideInInspector] public ObscuredFloat			m_rewardRate				= 1.0f;
	/// <summary>
	/// Active-skill time of hero 1, taken from its unit info "active_time" plus the growth value at
	/// the hero's growth level; m_activeTime2 is the same for hero 2.
	/// </summary>
	[HideInInspector] public ObscuredInt				m_activeTime1				= 0;

	[HideInInspector] public ObscuredInt				m_activeTime2				= 0;

	/// <summary>
	/// Children of this object's pointMassArcher node, used as random launch points by
	/// co_fire_mass_archers.
	/// </summary>
	Transform[]						m_massArcherPoints;

	/// <summary>
	/// Shared counter for DOTween ids. generate_tween_tag pre-increments it, so the first id handed
	/// out is 1001 and ids never repeat while the app runs.
	/// </summary>
	static int						s_nTweenTag					= 1000;
	/// <summary>
	/// Id for menu and item tweens such as the freeze timer; m_tagCallMon is the id for monster
	/// spawn calls, which lets freeze slow spawns without touching menu tweens.
	/// </summary>
	public int						m_tagMenu;
	int								m_tagCallMon;
	
	/// <summary>
	/// Game time that advances only while unpaused; it is static and reset to zero in Start.
	/// </summary>
	static float					s_curGameTime				= 0.0f;
	
	/// <summary>
	/// Monster key chosen for a hon summon; an empty string means nothing is selected and path-end
	/// taps do nothing.
	/// </summary>
	[HideInInspector] public string					m_selectedHon				= string.Empty;
	
	/// <summary>
	/// Indexed by path order for both the end-button label colour and the spline gizmo colour, so
	/// the map's path roots must not exceed the nine entries.
	/// </summary>
	static UnityEngine.Color[]		s_colorPath					= new UnityEngine.Color[]
	{
		UnityEngine.Color.red,
		UnityEngine.Color.green,
		UnityEngine.Color.blue,
		UnityEngine.Color.cyan,
		UnityEngine.Color.magenta,
		new UnityEngine.Color(1.0f, 1.0f, 0f),
		UnityEngine.Color.white,
		UnityEngine.Color.grey,
		UnityEngine.Color.black
	};
    /// <summary>
    /// Alternates between 1 and 2 in on_btn_game_speed; s_curGameSpeed is derived from it as 1.0 or
    /// 1.5.
    /// </summary>
    public static int s_curGameSpeedIndex = 1;
	static float					s_curGameSpeed				= 1.0f;
	static bool						s_isGamePaused				= false;
	/// <summary>
	/// Set on a loss in decrease_life or on a win in co_finalize_game_play. It makes check_game_end
	/// and onTouchEnded return early.
	/// </summary>
	public static bool				s_isGameOver				= false;
	/// <summary>
	/// False until the first start_wave; co_navigate_path keeps previewing paths only while it is
	/// false.
	/// </summary>
	public static bool				s_isGameStarted				= false;
	
	/// <summary>
	/// While true, update_game_speed leaves spawn tweens at the near-zero scale set by freeze, so
	/// changing speed cannot thaw pending spawns.
	/// </summary>
	bool							m_isFreezing;

	/// <summary>
	/// Previous position of the path-preview effect, used by update_dir_path to work out its
	/// heading.
	/// </summary>
	Vector3							m_prevPos;
	
	/// <summary>
	/// Collects each mercenary object created by summon_warrior.
	/// </summary>
	List<GameObject>				m_listDeathAngels			= new List<GameObject>();

	/// <summary>
	/// The action that the next battlefield tap completes. EWAIT_NONE leaves site buttons usable,
	/// and every other value disables them so the tap reaches onTouchEnded.
	/// </summary>
	public enum E_WAIT_TOUCH
	{
		EWAIT_NONE					= 0,
		EWAIT_SUMMON_MERCENARY		= 1,
		EWAIT_THUNDERBOLT			= 2,
		EWAIT_RESET_BARRACK_POS		= 3,
		EWAIT_HERO_MOVE				= 4,
		EWAIT_HERO_ACTIVE			= 5,
		EWAIT_HERO2_MOVE		    = 6,
		EWAIT_HERO2_ACTIVE			= 7,

		EWAIT_ADD_GOLD				= 8, 
		EWAIT_ADD_LIFE				= 9,
		EWAIT_FREEZE				= 10,
		EWAIT_BIG_BOMB				= 11,
		EWAIT_SUPER_BOMB			= 12,
		EWAIT_MEGA_BOMB				= 13,
		EWAIT_SMALL_BOMB			= 14,
		NUM
	}



	E_WAIT_TOUCH		m_touchMode;
	
	public static KgGameLogic instance()
	{
		return s_instance;
	}

	/// <summary>
	/// Pre-increments, so the first id handed out is 1001 and two callers never receive the same
	/// id.
	/// </summary>
	public static int generate_tween_tag()
	{
		return ++s_nTweenTag;
	}

	public ObscuredInt get_stage_level()		{ return m_idStageLevel; }
	public ObscuredInt get_game_gold()			{ return m_curGameGold; }
	public bool is_boss_battle()				{ return m_bBossBattle; }
	public bool is_awaked						{ get { return m_bAwakeFinished; } }

    /// <summary>
    /// Registers the singleton in Awake, before any Start runs, so other components can reach the
    /// battle from their own Start.
    /// </summary>
    private void Awake()
    {
        s_instance = this;
    }

    /// <summary>
    /// Runs as a coroutine. init_step1 must run before init_slots because both read m_curLevelData,
    /// and co_init_step2_stage must finish before hero and path setup because it creates
    /// m_mapCanvas, m_rootBattle and m_rootTouch.
    /// </summary>
    IEnumerator Start()
	{
		Debug.Log("Start...");
		TowerInfoLoader.instance().load();

		// Clamps the stored level to at least 1 before it is used to load stage data and look up
		// star records.
		if((int)Globals.instance().m_level < 1)
		{
			Globals.instance().m_level = 1;
		}

	    // Non-story difficulties are gated by the best stars already earned on this level. Fewer
	    // than 3 stars forces Story, exactly 3 forces Challenge, and 4 or more keeps the chosen
	    // difficulty. For example, a level cleared with 3 stars and Hard selected plays as
	    // Challenge.
	    if (Globals.instance().m_eDifficulty != Globals.DIFFICULTY.Story)
	    {
		    int clearState = Globals.instance().get_clear_state_star((int)Globals.instance().m_level);
		    if (clearState < 3)
		    {
			    // 무조건 스토리 난이도부터 시작해야함
				Globals.instance().m_eDifficulty = Globals.DIFFICULTY.Story;
		    }
		    else if (clearState < 4)
		    {
			    // 전설 난이도 진입 전에 도전난이도를 깨야함
				Globals.instance().m_eDifficulty = Globals.DIFFICULTY.Challenge;
			}
	    }

        s_curGameTime = 0.0f;

		// Polls once per frame; everything below reads user and upgrade data from DataManager.
		while(!DataManager.instance().m_isLoaded)
		{
			yield return null;
		}

		Globals.instance().m_isBattle = true;
		Globals.instance().m_isWinBattle = false;
		s_isGameStarted = false;
		init_step1();
		init_slots();
		yield return StartCoroutine(co_init_step2_stage());

		// The first four names are tower upgrades looked up in m_upgradeTower and the rest are
		// unit upgrades looked up in m_upgradeUnit, so the i < 4 test depends on this order.
		List<string> listType = new List<string>(){"Barrack", "Archer", "Cannon", "Magic", "Hon", "Meteor"};
		m_dicUpgradeBuff = new Dictionary<string, List<_UpgradeBuff>>();
		for(int i = 0; i < listType.Count; i++)
		{
			_UpgradeInfo info;
			if(i < 4)
				info = UpgradeInfoLoader.instance().m_upgradeTower[listType[i]];
			else
				info = UpgradeInfoLoader.instance().m_upgradeUnit[listType[i]];

			// For each skill j, a user level lv applies that skill's first lv levels, capped at
			// the number of levels defined. Each buff in those levels is added under every target
			// it names. Example: lv 2 on a skill with 3 levels applies levels 0 and 1, and a buff
			// with two targets appears in both targets' lists.
			for(int j = 0; j < info.skills.Count; j++)
			{
				var user = DataManager.instance().get_upgrade_user_data(j, listType[i]);
				if(user != null && user.lv > 0)
				{
					_UpgradeSkill skill = info.skills[j];
					for(int k = 0; k < user.lv && k < skill.levels.Count; k++)
					{
						_UpgradeLevel level = skill.levels[k];
						for(int b = 0; b < level.buffs.Count; b++)
						{
							_UpgradeBuff buff = level.buffs[b];
							for(int t = 0; t < buff.target.Length; t++)
							{
								if(!m_dicUpgradeBuff.ContainsKey(buff.target[t]))
								{
									m_dicUpgradeBuff[buff.target[t]] = new List<_UpgradeBuff>();
								}

								m_dicUpgradeBuff[buff.target[t]].Add(buff);
							}
						}
					}
				}
			}
		}

		// Each buff adds to at most one field: the first key found in the order ap, ap_p, arx,
		// arx_p, using the first string of that key. Percent keys are divided by 100, so an ap_p
		// of "20" adds 0.2. InvariantCulture makes "1.5" parse the same on every device locale.
		m_meteorDamageA = 0f;
		m_meteorDamageP = 0f;
		m_meteorRangeA = 0f;
		m_meteorRangeP = 0f;
		
		if (instance().m_dicUpgradeBuff.ContainsKey("Meteor"))
		{
			List<_UpgradeBuff> lstBuff = instance().m_dicUpgradeBuff["Meteor"];
			for (int i = 0; i < lstBuff.Count; i++)
			{
				if (lstBuff[i].dicStat.ContainsKey("ap"))
				{
					m_meteorDamageA += float.Parse(lstBuff[i].dicStat["ap"][0], System.Globalization.CultureInfo.InvariantCulture);
				}
				else if (lstBuff[i].dicStat.ContainsKey("ap_p"))
				{
					m_meteorDamageP += float.Parse(lstBuff[i].dicStat["ap_p"][0], System.Globalization.CultureInfo.InvariantCulture)*0.01f;
				}
				else if (lstBuff[i].dicStat.ContainsKey("arx"))
				{
					m_meteorRangeA += float.Parse(lstBuff[i].dicStat["arx"][0], System.Globalization.CultureInfo.InvariantCulture);
				}
				else if (lstBuff[i].dicStat.ContainsKey("arx_p"))
				{
					m_meteorRangeP += float.Parse(lstBuff[i].dicStat["arx_p"][0], System.Globalization.CultureInfo.InvariantCulture)*0.01f;
				}
			}
		}
		
		// Cooldown buffs use the same scheme: "cooltime" is summed as a flat value and
		// "cooltime_p" is summed as a fraction.
		m_meteorCooltimeA = 0f;
		m_meteorCooltimeP = 0f;
		if (instance().m_dicUpgradeBuff.ContainsKey("MeteorCooltime"))
		{
			List<_UpgradeBuff> lstBuff = instance().m_dicUpgradeBuff["MeteorCooltime"];
			for (int i = 0; i < lstBuff.Count; i++)
			{
				if (lstBuff[i].dicStat.ContainsKey("cooltime"))
				{
					m_meteorCooltimeA += float.Parse(lstBuff[i].dicStat["cooltime"][0], System.Globalization.CultureInfo.InvariantCulture);
				}
				else if (lstBuff[i].dicStat.ContainsKey("cooltime_p"))
				{
					m_meteorCooltimeP += float.Parse(lstBuff[i].dicStat["cooltime_p"][0], System.Globalization.CultureInfo.InvariantCulture)*0.01f;
				}
			}
		}
		
		// Stun seconds from every MeteorTarget buff are summed; a total above zero makes
		// co_fire_thunderbolt stun each monster it hits.
		m_meteorStun = 0f;
		if (instance().m_dicUpgradeBuff.ContainsKey("MeteorTarget"))
		{
			List<_UpgradeBuff> lstBuff = instance().m_dicUpgradeBuff["MeteorTarget"];
			for (int i = 0; i < lstBuff.Count; i++)
			{
				if (lstBuff[i].dicStat.ContainsKey("stun"))
				{
					m_meteorStun += float.Parse(lstBuff[i].dicStat["stun"][0], System.Globalization.CultureInfo.InvariantCulture);
				}
			}
		}
		
		m_honEnergyCooltimeA = 0f;
		m_honEnergyCooltimeP = 0f;
		if (instance().m_dicUpgradeBuff.ContainsKey("HonEnergy"))
		{
			List<_UpgradeBuff> lstBuff = instance().m_dicUpgradeBuff["HonEnergy"];
			for (int i = 0; i < lstBuff.Count; i++)
			{
				if (lstBuff[i].dicStat.ContainsKey("cooltime"))
				{
					m_honEnergyCooltimeA += float.Parse(lstBuff[i].dicStat["cooltime"][0], System.Globalization.CultureInfo.InvariantCulture);
				}
				else if (lstBuff[i].dicStat.ContainsKey("cooltime_p"))
				{
					m_honEnergyCooltimeP += float.Parse(lstBuff[i].dicStat["cooltime_p"][0], System.Globalization.CultureInfo.InvariantCulture)*0.01f;
				}
			}
		}

		// Reset to one slot before buffs add theirs, so restarting the stage does not stack counts
		// from an earlier run.
		m_honSoltCount = 1;
		if (instance().m_dicUpgradeBuff.ContainsKey("HonSlot"))
		{
			List<_UpgradeBuff> lstBuff = instance().m_dicUpgradeBuff["HonSlot"];
			for (int i = 0; i < lstBuff.Count; i++)
			{
				if (lstBuff[i].dicStat.ContainsKey("count"))
				{
					m_honSoltCount += int.Parse(lstBuff[i].dicStat["count"][0]);
				}
			}
		}
		
		// Both raycasters stay off during the opening camera moves so taps cannot reach the map or
		// the scene UI; they are switched back on just before play resumes.
		m_scene.GetComponent<GraphicRaycaster>().enabled = false;
		m_mapCanvas.GetComponent<GraphicRaycaster>().enabled = false;

		Analytics.CustomEvent("EnterLevel", new Dictionary<string, object>
		{{"level", m_idStageLevel}});

		// GetComponentsInChildren includes heroPos itself at index 0, so hero 1 stands on entry 1
		// and hero 2 on entry 2. Positions are scaled by 1.25 to match the scene root, which is
		// sized 1.25 times the map canvas.
		Transform[] arrHeroPos = m_mapCanvas.transform.Find("heroPos").GetComponentsInChildren<Transform>();
		Vector3 posHero = Vector3.zero;
		if(arrHeroPos.Length > 1)
			posHero = arrHeroPos[1].localPosition * 1.25f;

		GameObject hero = null;
		// Hero 1 appears only if the stage allows it, a hero is chosen, and the user owns data for
		// that hero; otherwise hero stays null and the camera pan to a hero is skipped.
		if (false == m_curLevelData.disableHero1 && Globals.instance().firstHeroIndex > 0)
		{
			UnitUserData userData = DataManager.instance().get_unit_user_data(Globals.instance().firstHeroIndex, "Hero");
			if(null != userData)
			{
				string strKey = "hero" + Globals.instance().firstHeroIndex;
				hero = BundleManager.instance().instantiate_resource<GameObject>("avatar", strKey, "/Warrior/");
				hero.transform.SetParent(m_rootTouch, false);
				
				HeroProc heroProc = hero.GetComponent<HeroProc>();
				heroProc.init(posHero, FighterInfoLoader.instance().get_data(strKey), userData.gLv);
				heroProc.m_posIndex = 5;

				heroProc.m_btnUI = m_scenePlay.m_btnHero1.GetComponent<UnityEngine.UI.Button>();
				heroProc.m_btnActiveUI = m_scenePlay.m_btnActive1.GetComponent<UnityEngine.UI.Button>();

				heroProc.m_skeletonSelect.gameObject.SetActive(true);
				hero.GetComponent<AStar>().init();
				m_curHero = hero;

				// Clears any listeners already on the hero's select button, then makes a tap call
				// on_btn_hero_move on ScenePlay after 0.1 seconds through Invoke.
				var btnSelect = hero.transform.Find("btnSelect").GetComponent<Button>();
				btnSelect.onClick.RemoveAllListeners();
				btnSelect.onClick.AddListener(() =>
				{
					m_scenePlay.Invoke("on_btn_hero_move", 0.1f);
				});

				// Preloads three pooled instances of the skill effect or bullet that only these
				// two heroes use, so the first cast does not load them.
				if(strKey == "hero1")
				{
					PrefabPool.instance().init_pool("eff_h1_s2", 3, 3, "prefab", "/Skill/"); // 갈리안3 공격 이펙트
				}
				else if(strKey == "hero2")
				{
					PrefabPool.instance().init_pool("blt_Trap", 3, 3, "prefab", "/Bullet/"); // 카일라 함정
				}

				Transform tLv = m_scenePlay.m_btnHero1.Find("Text_Level");
				if(tLv != null)
					heroProc.m_textLevel = tLv.GetComponent<UnityEngine.UI.Text>();

				// Active time is the base "active_time" from unit info plus the growth entry at
				// the user's growth level. Example: a base of 10 with growth 3 at that level gives
				// 13.
				m_activeTime1 = int.Parse(heroProc.m_unitInfo.dicInfo["active_time"]);
				if(heroProc.m_data.growth.ContainsKey("active_time"))
					m_activeTime1 = m_activeTime1 + (int)heroProc.m_data.growth["active_time"][userData.gLv];
			}
			// The hero and skill icons are set even when the user has no data for the hero, as
			// long as the stage allows hero 1 and an index is chosen.
			Transform tIcon = m_scenePlay.m_btnHero1.Find("RawIconBG/RawIcon");
			if(tIcon != null)
				tIcon.GetComponent<RawImage>().texture = BundleManager.instance().load_resource<Texture>("image", "Icon_Hero_R_" + Globals.instance().firstHeroIndex, "/Picture/");
			
			m_scenePlay.m_btnActive1.GetComponent<RawImage>().texture = 
				BundleManager.instance().load_resource<Texture>("image", "icon_skill_hero" + Globals.instance().firstHeroIndex + "_1", "/03_Skill/");
		}

		// Hero 2 is also left out on Hard difficulty. If heroPos has fewer than three entries,
		// hero 2 reuses hero 1's position.
		if (false == m_curLevelData.disableHero2 && Globals.instance().secondHeroIndex > 0 && Globals.instance().m_eDifficulty != Globals.DIFFICULTY.Hard)
		{
			if(arrHeroPos.Length > 2)
				posHero = arrHeroPos[2].localPosition * 1.25f;

			UnitUserData userData = DataManager.instance().get_unit_user_data(Globals.instance().secondHeroIndex, "Hero");
			if(null != userData)
			{
				string strKey = "hero" + Globals.instance().secondHeroIndex;
				GameObject hero2 = BundleManager.instance().instantiate_resource<GameObject>("avatar", strKey, "/Warrior/");
				hero2.transform.SetParent(m_rootTouch, false);
				
				HeroProc heroProc = hero2.GetComponent<HeroProc>();
				heroProc.init(posHero, FighterInfoLoader.instance().get_data(strKey), userData.gLv);
				heroProc.m_posIndex = 5;

				heroProc.m_btnUI = m_scenePlay.m_btnHero2.GetComponent<UnityEngine.UI.Button>();
				heroProc.m_btnActiveUI = m_scenePlay.m_btnActive2.GetComponent<UnityEngine.UI.Button>();

				hero2.GetComponent<AStar>().init();
				m_curHero2 = hero2;

				var btnSelect = hero2.transform.Find("btnSelect").GetComponent<Button>();
				btnSelect.onClick.RemoveAllListeners();
				btnSelect.onClick.AddListener(() =>
				{
					m_scenePlay.Invoke("on_btn_hero2_move", 0.1f);
				});

				if(strKey == "hero1")
				{
					PrefabPool.instance().init_pool("eff_h1_s2", 3, 3, "prefab", "/Skill/"); // 갈리안3 공격 이펙트
				}
				else if(strKey == "hero2")
				{
					PrefabPool.instance().init_pool("blt_Trap", 3, 3, "prefab", "/Bullet/"); // 카일라 함정
				}

				Transform tLv = m_scenePlay.m_btnHero2.Find("Text_Level");
				if(tLv != null)
					heroProc.m_textLevel = tLv.GetComponent<UnityEngine.UI.Text>();

				m_activeTime2 = int.Parse(heroProc.m_unitInfo.dicInfo["active_time"]);
				if(heroProc.m_data.growth.ContainsKey("active_time"))
					m_activeTime2 = m_activeTime2 + (int)heroProc.m_data.growth["active_time"][userData.gLv];
			}
			Transform tIcon = m_scenePlay.m_btnHero2.Find("RawIconBG/RawIcon");
			if(tIcon != null)
				tIcon.GetComponent<RawImage>().texture = BundleManager.instance().load_resource<Texture>("image", "Icon_Hero_R_" + Globals.instance().secondHeroIndex, "/Picture/");
			
			m_scenePlay.m_btnActive2.GetComponent<RawImage>().texture = 
				BundleManager.instance().load_resource<Texture>("image", "icon_skill_hero" + Globals.instance().secondHeroIndex + "_1", "/03_Skill/");
		}		
        
		PinchZoom pinchZoom = m_sceneRoot.GetComponent<PinchZoom>();
		// Negates the hero's world position and converts it into the zoom parent's space, so the
		// root shifts to bring the hero into view.
		if(hero)
		{
			pinchZoom.set_pos(m_sceneRoot.GetComponent<PinchZoom>().transform.parent.InverseTransformPoint(hero.transform.position  * -1.0f));
		}

		// Holds on the opening view before the camera moves to the last portal.
		yield return new WaitForSeconds(1.75f);

		// Starts at the current root position, and each new portal below overwrites it, so the
		// camera ends on the last new portal.
		Vector3 movePos = m_sceneRoot.localPosition;
		// Counts how many paths end at the same PathEnd id so their end buttons can be fanned out
		// instead of stacking.
		Dictionary<int, int> dicPathCount = new Dictionary<int, int>();
		m_listSpline = new List<BezierSpline>();
		m_listEnd = new List<FollowButton>();

		// Each child of imgBG that has children is one path: its children are the path's points in
		// order, with the first as the start and the last as the end.
		Transform rootPath = m_mapCanvas.transform.Find("imgBG");
		for (int i = 0; i < rootPath.childCount; i++)
		{
			Transform tRoot = rootPath.GetChild(i);
			if (tRoot.childCount > 0)
			{
				Transform tEnd = tRoot.GetChild(tRoot.childCount - 1);
				GameObject objEnd = BundleManager.instance().instantiate_resource<GameObject>("s_play", "Button_HonPath", "/Prefabs/");
				FollowButton followEnd = objEnd.GetComponent<FollowButton>();
				followEnd.transform.SetParent(m_boundary, false);
				followEnd.transform.position = tEnd.position;
				followEnd.gameObject.SetActive(false);
				followEnd.m_rectBoundry = (RectTransform)m_boundary;
				followEnd.m_startPos = tEnd;

				// The n-th path sharing an end id is offset by n/2 steps of 76 units, negated when
				// n is odd. Counts 1, 2, 3 and 4 give offsets of 0, +76, -76 and +152, along x
				// when m_dx is 1 and along y otherwise.
				PathEnd pathEnd = tEnd.GetComponent<PathEnd>();
				if (pathEnd)
				{
					if (false == dicPathCount.ContainsKey(pathEnd.m_id))
						dicPathCount[pathEnd.m_id] = 0;

					dicPathCount[pathEnd.m_id]++;
					int delta = dicPathCount[pathEnd.m_id] / 2;
					if (1 == (dicPathCount[pathEnd.m_id] % 2))
						delta = -delta;

					if (1 == pathEnd.m_dx)
						followEnd.m_delta = new Vector3(76 * delta, 0);
					else
						followEnd.m_delta = new Vector3(0, 76 * delta);
				}

				// The label shows the 1-based path number in the same colour as the path's spline.
				Text textEnd = objEnd.transform.Find("Text").GetComponent<UnityEngine.UI.Text>();
				if (textEnd)
				{
					textEnd.color = s_colorPath[i];
					textEnd.text = (i + 1).ToString();
				}
				
				// Copies the path number into a fresh local each iteration; a C# for-loop variable
				// is shared across iterations, so capturing i would give every button the final
				// value.
				int pathID = i + 1;
				followEnd.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(()=>
				{
					on_start_hon_monster(pathID);
				});
				
				m_listEnd.Add(followEnd);

				// One spline control point per path point, shifted diagonally so overlapping paths
				// stay distinguishable. delta2 is (i+1)/2, negated when odd: paths 0 to 5 get 0,
				// -1, -1, 2, 2 and -3, times 5 units. The spline stays hidden until a hon monster
				// is selected.
				GameObject objSpline = new GameObject();
				BezierSpline spline = objSpline.AddComponent<BezierSpline>();
				spline.transform.SetParent(m_mapCanvas.transform, false);
				spline.Initialize(tRoot.childCount);
				int delta2 = (i + 1) / 2;
				if (1 == (delta2 % 2))
					delta2 = -delta2;
				for(int t = 0; t < tRoot.childCount; t++)
				{
					Transform tBend = tRoot.GetChild(t);
					spline[t].localPosition = tBend.localPosition + new Vector3(5 * delta2, 5 * delta2);
				}
				spline.gizmoColor = s_colorPath[i];
				spline.DrawSplineWithLineRenderer(false);
				spline.gameObject.SetActive(false);
				m_listSpline.Add(spline);

				// If the start point has a child, its name is the 1-based index of an earlier path
				// whose portal and start button are reused, and only when that many portals exist.
				// Otherwise a new hidden portal and a start button that calls on_btn_start_wave
				// are created at this start point.
				Transform tStart = tRoot.GetChild(0);
				if (tStart.childCount > 0)
				{
					int ref_id = int.Parse(tStart.GetChild(0).name);
					if (m_listPortal.Count >= ref_id)
					{
						m_listPortal.Add(m_listPortal[ref_id - 1]);
						m_listStart.Add(m_listStart[ref_id - 1]);
					}
				}
				else
				{
					GameObject objPortal = BundleManager.instance().instantiate_resource<GameObject>("s_play", "portal", "/Prefabs/");
					objPortal.transform.SetParent(m_rootBattle, false);
					objPortal.transform.position = tStart.position;
					objPortal.SetActive(false);
					m_listPortal.Add(objPortal);
					
					movePos = pinchZoom.get_available_pos(pinchZoom.transform.parent.InverseTransformPoint(tStart.position * -1.0f));
					
					objEnd = BundleManager.instance().instantiate_resource<GameObject>("s_play", "Button_FollowStart", "/Prefabs/");
					followEnd = objEnd.GetComponent<FollowButton>();
					followEnd.transform.SetParent(m_boundary, false);
					followEnd.transform.position = tStart.position;
					followEnd.gameObject.SetActive(false);
					followEnd.m_rectBoundry = (RectTransform)m_boundary;
					followEnd.m_startPos = objPortal.transform;
					followEnd.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(()=>
					{
						m_scenePlay.on_btn_start_wave(true);
					});
					
					m_listStart.Add(followEnd);
				}
			}
		}

		// Pans to the last new portal over 0.5 seconds and waits out the tween before showing the
		// first wave preview.
		m_sceneRoot.DOLocalMove(movePos, 0.5f);
		yield return new WaitForSeconds(0.5f);

		m_scenePlay.show_next_wave_prog(m_curLevelData.listWaves[m_idxCurWave], true);
		m_scene.GetComponent<GraphicRaycaster>().enabled = true;
		m_mapCanvas.GetComponent<GraphicRaycaster>().enabled = true;

		// resume applies the current game speed to every system. check_game_end then runs every
		// second after a 1-second delay, and the path preview loops until the first wave starts.
		resume();
		s_isGameOver = false;
		InvokeRepeating("check_game_end", 1.0f, 1.0f);
		m_bAwakeFinished = true;

		Debug.Log("Start end");
		StartCoroutine(co_navigate_path());

		enable_ui_touch_for_skill(true);
	}

	/// <summary>
	/// Killing both tween groups stops pending monster spawns and the freeze timer from calling
	/// into this object after it is gone.
	/// </summary>
	private void OnDestroy()
	{
		Debug.Log("info : game logic destroyed.....");

		DOTween.Kill(m_tagMenu);
		DOTween.Kill(m_tagCallMon);
		s_instance = null;
	}

	/// <summary>
	/// An empty m_mode loads the numbered stage at the current difficulty; any other m_mode loads
	/// the stage of that name. Gold is set through update_gold so the displayed number tweens and
	/// the UI refreshes.
	/// </summary>
	void init_step1()
	{
		if (Globals.instance().m_mode == string.Empty)
		{
			m_idStageLevel = Globals.instance().m_level;
			StageInfoLoader.instance().load(m_idStageLevel, Globals.instance().m_eDifficulty, true);
			m_curLevelData = StageInfoLoader.instance().m_stage;
			Debug.Log(string.Format("Loaded Level {0} successed.", m_idStageLevel));
		}
		else
		{
			StageInfoLoader.instance().load(Globals.instance().m_mode, true);
			m_curLevelData = StageInfoLoader.instance().m_stage;
			Debug.Log(string.Format("Loaded Level {0} successed.", Globals.instance().m_mode));
		}

		// Hides hero 2's button and active-skill root when the stage disables hero 2 or no second
		// hero is chosen.
		if (true == m_curLevelData.disableHero2 || Globals.instance().secondHeroIndex == 0)
		{
			m_scenePlay.m_btnHero2.gameObject.SetActive(false);
			m_scenePlay.m_btnActive2Root.gameObject.SetActive(false);
		}
		else
		{
			m_scenePlay.m_btnHero2.gameObject.SetActive(true);
			m_scenePlay.m_btnActive2Root.gameObject.SetActive(true);
		}

		m_idCurWave = 0;
		m_idxCurWave = 0;
		// m_loopWave is set to the number of waves in the stage.
		m_loopWave = m_curLevelData.listWaves.Count;
		m_curGameLife = m_curLevelData.nLife;
		update_gold(m_curLevelData.nGold);
	}

	/// <summary>
	/// Loads the map canvas for the numbered stage or the named mode, parents it under the scene
	/// root, and sizes the root to 1.25 times the canvas. The map paths, mass-archer points and
	/// tween ids are set up with a frame yielded between steps.
	/// </summary>
	IEnumerator co_init_step2_stage()
	{
		Debug.Log("co_init_step2_stage start:" + Globals.instance().m_mode);
		m_rootBattle = m_sceneRoot.Find("battle");
		m_rootTouch = m_sceneRoot.Find("touch");

		if (Globals.instance().m_mode == string.Empty)
			m_mapCanvas = BundleManager.instance().stage_resource<GameObject>("CanvasLevel_" + m_idStageLevel);
		else
			m_mapCanvas = BundleManager.instance().stage_resource<GameObject>("CanvasLevel_" + Globals.instance().m_mode);

		Vector2 size = m_mapCanvas.GetComponent<RectTransform>().sizeDelta;
		m_sceneRoot.GetComponent<RectTransform>().sizeDelta = size*1.25f;
		m_mapCanvas.GetComponent<Canvas>().worldCamera = Camera.main;
		m_mapCanvas.transform.SetParent(m_sceneRoot, false);
		
		// Wires every site button to ScenePlay.menu_callback; the same buttons are cached for
		// enabling, disabling and hero-move hit tests.
		Helper.alloc_callback(m_mapCanvas.transform.Find("btnSites").gameObject, m_scenePlay.menu_callback);
		m_arrBtnSites = m_mapCanvas.transform.Find("btnSites").gameObject.GetComponentsInChildren<Button>(true);
		
		SpriteRenderer[] trees = m_mapCanvas.transform.Find("Tree").GetComponentsInChildren<SpriteRenderer>(true);
		for (int i = 0; i < trees.Length; i++)
		{
			// Sorting order is 480 minus the rounded battle-local y, so objects lower on screen
			// draw over higher ones. Example: y of 100.4 gives (int)100.9 = 100, so the order is
			// 380. Adding 0.5 and truncating rounds to the nearest value only for non-negative y.
			trees[i].sortingOrder = 480 - (int)(local_position(trees[i].transform.position).y + 0.5f);
		}
		SpriteRenderer[] lamps = m_mapCanvas.transform.Find("Goal").GetComponentsInChildren<SpriteRenderer>(true);
		for (int i = 0; i < lamps.Length; i++)
		{
			lamps[i].sortingOrder = 480 - (int)(local_position(lamps[i].transform.position).y + 0.5f);
			ParticleSystemRenderer[] psRenderer = lamps[i].transform.GetComponentsInChildren<ParticleSystemRenderer>(true);
			for (int j = 0; j < psRenderer.Length; j++)
			{
				// Particles in a lamp draw one step above their lamp.
				psRenderer[j].sortingOrder = lamps[i].sortingOrder + 1;
			}
		}
		
		// The Zone collider, when the map has one, is handed to ScenePlay as its raycast filter.
		Transform collider = m_mapCanvas.transform.Find("Zone");
		if(collider != null)
		{
			m_scenePlay.m_collider = collider.GetComponent<Collider2DRaycastFilter>();
		}

        yield return null;
	    
		AMap.instance().set_map_path(m_mapCanvas.transform);
		
		yield return null;

		// The pointMassArcher node is looked up on this object, not on the map canvas.
		m_massArcherPoints = new Transform[transform.Find("pointMassArcher").transform.childCount];
		for (int i = 0; i < transform.Find("pointMassArcher").transform.childCount; i++)
		{
			m_massArcherPoints[i] = transform.Find("pointMassArcher").transform.GetChild(i);
		}

		m_cntClearStar = 0;
        m_curTower = null;
        m_isItemWorking = false;
        // Fresh tween ids are taken per battle, so OnDestroy's kills and the freeze time scale
        // affect only this battle's tweens.
        m_tagMenu = generate_tween_tag();
        m_tagCallMon = generate_tween_tag();

        yield return null;
	}
	
	/// <summary>
	/// Until the first wave starts, flies a pooled arrow effect along each path in turn at 1000
	/// units per second with a 0.5-second gap. Example: a path 2500 units long tweens for 2.5
	/// seconds and the loop waits 3.0 seconds. Game start is checked every frame, and the effect is
	/// returned to the pool on exit.
	/// </summary>
	IEnumerator co_navigate_path()
	{
		GameObject objEffect = PrefabPool.instance().pop_unit("Eff_NavigatePath", "s_play", "/Prefabs/");
		objEffect.transform.SetParent(m_rootBattle, false);

		int maxPath = AMap.instance().max_path();
		while(false == s_isGameStarted)
		{
			for(int i = 0; i < maxPath; i++)
			{
				Transform[] arrPath = AMap.instance().get_path_points(i);
				float fDis = 0.0f;
				Vector3[] arrPoints = new Vector3[arrPath.Length];
				for (int j = 0; j < arrPoints.Length; j++)
				{
					// Scales the path points by 1.25 to match the enlarged scene root, the same
					// factor used for monster paths.
					arrPoints[j] = arrPath[j].localPosition * 1.25f;
					if(j > 0)
						fDis += Vector2.Distance(arrPoints[j - 1], arrPoints[j]);
				}

				objEffect.transform.localPosition = arrPoints[0];
				objEffect.SetActive(true);

				float fDuration = fDis / 1000.0f;
				m_prevPos = objEffect.transform.localPosition;
				// Catmull-Rom rounds the corners of the path; OnUpdate turns the effect toward its
				// direction of travel every frame.
				objEffect.transform.DOLocalPath(arrPoints, fDuration, PathType.CatmullRom, PathMode.TopDown2D).SetEase(Ease.Linear).OnUpdate(()=>
				{
					update_dir_path(objEffect.transform);
				}).OnComplete(()=>
				{
					objEffect.SetActive(false);
				});

				fDuration += 0.5f;
				// Counts down raw deltaTime, so the preview ignores game speed and pause.
				while(fDuration >= 0.0f)
				{
					yield return null;
					fDuration -= Time.deltaTime;
					if(s_isGameStarted)
					{
						PrefabPool.instance().return_to_pool("Eff_NavigatePath", objEffect, 0.125f);
						yield break;
					}
				}
				yield return null;
			}
		}

		PrefabPool.instance().return_to_pool("Eff_NavigatePath", objEffect, 0.125f);
	}

	/// <summary>
	/// prev minus current points backward along the motion, so 180 degrees is added to face
	/// forward. Example: moving right gives a direction of (-1, 0), Atan2 gives 180, and the final
	/// angle is 360, which faces right.
	/// </summary>
	void update_dir_path(Transform tr)
	{
		Vector3 dirDestination = m_prevPos - tr.localPosition;
		float angDestination = Mathf.Atan2(dirDestination.y, dirDestination.x) * Mathf.Rad2Deg;
		tr.eulerAngles = new Vector3(0, 0, angDestination + 180);

		m_prevPos = tr.localPosition;
	}

	void Update () 
	{
		// s_curGameTime advances only while the game is unpaused.
		if (is_game_paused())
			return;
		
		s_curGameTime += Time.deltaTime;
	}
	
	/// <summary>
	/// Locks both skill slots, the hon summon button and the item book until start_wave unlocks
	/// them according to the stage flags. Hero lock states follow the stage's disable flags.
	/// </summary>
	void init_slots()
	{
		m_scenePlay.m_btnSlot1.GetComponent<UnityEngine.UI.Button>().interactable = false;
		m_scenePlay.m_btnSlot1.Find("imgLock").gameObject.SetActive(true);

		m_scenePlay.m_btnSlot2.GetComponent<UnityEngine.UI.Button>().interactable = false;
		m_scenePlay.m_btnSlot2.Find("imgLock").gameObject.SetActive(true);
		
		// If hero 1 is allowed but empty and hero 2 is chosen but disabled here, the second hero
		// moves into slot 1 so it can still play.
		if (false == m_curLevelData.disableHero1 && Globals.instance().firstHeroIndex == 0 && Globals.instance().secondHeroIndex > 0 && m_curLevelData.disableHero2)
		{
			Globals.instance().firstHeroIndex = Globals.instance().secondHeroIndex;
			Globals.instance().secondHeroIndex = 0;
		}
		
		m_scenePlay.m_btnHero1.gameObject.SetActive(Globals.instance().firstHeroIndex > 0);
		if (true == m_curLevelData.disableHero1)
		{
			m_scenePlay.m_btnHero1.GetComponent<UnityEngine.UI.Button>().interactable = false;
			m_scenePlay.m_btnHero1.Find("imgLock").gameObject.SetActive(true);
		}
		else
		{
			m_scenePlay.m_btnHero1.GetComponent<UnityEngine.UI.Button>().interactable = true;
			m_scenePlay.m_btnHero1.Find("imgLock").gameObject.SetActive(false);
		}

		m_scenePlay.m_btnHero2.gameObject.SetActive(Globals.instance().secondHeroIndex > 0);
		if (true == m_curLevelData.disableHero2)
		{
			m_scenePlay.m_btnHero2.GetComponent<UnityEngine.UI.Button>().interactable = false;
			m_scenePlay.m_btnHero2.Find("imgLock").gameObject.SetActive(true);
		}
		else
		{
			m_scenePlay.m_btnHero2.GetComponent<UnityEngine.UI.Button>().interactable = true;
			m_scenePlay.m_btnHero2.Find("imgLock").gameObject.SetActive(false);
		}
		
		if (true == m_curLevelData.disableHon)
		{
			m_scenePlay.m_btnSummonHon.gameObject.SetActive(false);
		}
		else
		{
			m_scenePlay.m_btnSummonHon.gameObject.SetActive(true);
			m_scenePlay.m_btnSummonHon.GetComponent<UnityEngine.UI.Button>().interactable = false;
			m_scenePlay.m_btnSummonHon.Find("imgLock").gameObject.SetActive(true);
		}

		m_scenePlay.m_btnItemBook.GetComponent<UnityEngine.UI.Toggle>().interactable = false;
		m_scenePlay.m_btnItemBook.Find("imgLock").gameObject.SetActive(true);
	}
	
	public void on_btn_game_speed()
	{
        // Toggles the index between 1 and 2: (1 % 2) + 1 = 2 and (2 % 2) + 1 = 1. Speed is 1 +
        // (index - 1) * 0.5, so 1.0 or 1.5.
        s_curGameSpeedIndex = (s_curGameSpeedIndex % 2) + 1;
		s_curGameSpeed = 1.0f + (float)((s_curGameSpeedIndex - 1) * 0.5f);

		// Reapplies the current pause state to agents, pets, traps and bullets; while paused the
		// new speed is stored but 0 is pushed instead.
		Agent.set_game_pause(s_isGamePaused);
		PetProc.set_game_pause_pet(s_isGamePaused);
		BltTrap.set_game_pause_trap(s_isGamePaused);
		KgUnit.set_game_pause_bullet(s_isGamePaused);

		Globals.instance().gameSpeed = s_curGameSpeedIndex;
		update_game_speed(s_isGamePaused ? 0.0f : s_curGameSpeed);
	}
	
	public static float get_game_speed()
	{
		return s_curGameSpeed;
	}

    public static int get_speed_index()
    {
        return s_curGameSpeedIndex;
    }

	public static bool is_game_paused()
	{
		return s_isGamePaused;
	}

	/// <summary>
	/// Sets the static pause flag, freezes each unit class and pushes a speed of 0 to every system
	/// that update_game_speed drives.
	/// </summary>
	public void pause()
	{
		s_isGamePaused = true;
		Agent.set_game_pause(true);
		PetProc.set_game_pause_pet(true);
		BltTrap.set_game_pause_trap(true);
		KgUnit.set_game_pause_bullet(true);

		update_game_speed(0.0f);
	}

	/// <summary>
	/// Clears the pause flag and restores the current speed, 1.0 or 1.5, everywhere pause set it to
	/// 0.
	/// </summary>
	public void resume()
	{
		s_isGamePaused = false;
		Agent.set_game_pause(false);
		PetProc.set_game_pause_pet(false);
		BltTrap.set_game_pause_trap(false);
		KgUnit.set_game_pause_bullet(false);

		update_game_speed(s_curGameSpeed);
	}

	/// <summary>
	/// Sends one speed value to ScenePlay, the prefab pool, menu tweens, spawn tweens and atlas
	/// animations. Spawn tweens are skipped while freezing so freeze's tiny time scale is kept.
	/// </summary>
	public void update_game_speed(float speed)
	{
		m_scenePlay.set_update_speed(speed);

		PrefabPool.instance().set_update_speed(speed);

		Helper.tween_time_scale(m_tagMenu, speed);
		if(false == m_isFreezing)
			Helper.tween_time_scale(m_tagCallMon, speed);

		AtlasAnimator.set_update_speed(speed);
	}
	
	/// <summary>
	/// Waits in game time: each frame subtracts deltaTime times game speed, and the countdown
	/// stalls while paused. Example: a 3-second wait at 1.5x ends after about 2 real seconds.
	/// </summary>
	public static IEnumerator co_wait_for_time(float _time = 0.0f)
	{
		while (is_game_paused())
			yield return null;
		
		while(0.0f < _time)
		{
			yield return null;
			_time -= Time.deltaTime * get_game_speed();

			while (is_game_paused())
				yield return null;
		}
	}
	
	public Vector2 local_position(Vector3 _posWorld)
	{
		return m_rootBattle.InverseTransformPoint(_posWorld);
	}
	
	public Vector2 world_position(Vector3 _posLocal)
	{
		return m_rootBattle.TransformPoint(_posLocal);
	}
	
	/// <summary>
	/// When a monster reaches a point whose path and index match a stage event, the event monster
	/// spawns on the event's destination path. Every matching event fires, so one waypoint can
	/// spawn several monsters.
	/// </summary>
	public void on_way_point_changed(int idxPoint, MonProc mon)
	{
		if(m_curLevelData.listEvents.Count <= 0)
			return;

		for(int i = 0; i < m_curLevelData.listEvents.Count; i++)
		{
			_StageEvent evt = m_curLevelData.listEvents[i];
			if(mon.m_idPath == evt.id_src_path && idxPoint == evt.idx_event_point)
			{
				start_monster(evt.strEventMonId, evt.id_dest_path, false);
			}
		}
	}

    public void decrease_life(MonProc _mon)
	{
		// Once life has reached zero, later leaks are ignored so the loss popup is shown only
		// once.
		if(m_curGameLife <= 0)
			return;

		m_curGameLife = m_curGameLife - _mon.m_data.nLife;
		gameObject.SendMessage("refresh_ui");

		// Fraction of the stage's starting life that has been lost. Above one half, the warning
		// image flashes to 0.875 times that fraction and fades out. Example: nLife 20 and 8 left
		// gives 0.6, so alpha is 0.525.
		float fPercent = (float)(m_curLevelData.nLife - m_curGameLife) / (float)m_curLevelData.nLife;
		if(fPercent > 0.5f)
		{
			m_lifeWarning.DOKill();
			Color col = m_lifeWarning.color;
			col.a = 0.875f * fPercent;
			m_lifeWarning.color = col;
			m_lifeWarning.DOFade(0.0f, 0.5f);
		}

		// The battle is lost when life runs out, or at once when any boss leaks regardless of life
		// left.
		if (m_curGameLife <= 0 || _mon.m_isBoss)
		{
            if (Globals.instance().musicOn)
            {
                Camera.main.GetComponent<AudioSource>().Stop();
            }
            
			s_isGameOver = true;
			pause();
			m_scenePlay.show_popup("popupLose", true, false);

			Analytics.CustomEvent("LoseLevel", new Dictionary<string, object>
			{
				{"level", m_idStageLevel},
				{"cur_gold", m_curGameGold},
				{"cur_idx_wave", m_idxCurWave},
			});
		}
		else
		{
			SoundPool.instance().play_sound("ingame_stage_life1", null, 1f);
		}
	}
	
	/// <summary>
	/// Returns early when the value is unchanged, so there is no refresh or tween. Otherwise the
	/// label tweens from the old value to the new one over 0.3 seconds.
	/// </summary>
	public void update_gold(ObscuredInt newGold)
	{
		if (m_curGameGold == newGold)
			return;
		int loldGold = m_curGameGold;
		m_curGameGold = newGold;
        
		if (null != m_textGold)
		{
            Helper.tween_number(m_textGold, loldGold, (int)newGold, 0.3f);
		}

		gameObject.SendMessage("refresh_ui");
	}
	
	/// <summary>
	/// Ignores objects without FarmGold and farms already marked received.
	/// </summary>
	public void add_gold_from_farm(GameObject _obj)
	{
		FarmGold farmGold = _obj.GetComponent<FarmGold>();
		if (null == farmGold)
			return;

		if (false == farmGold.m_received)
		{
			StartCoroutine(co_add_gold_from_world(farmGold.m_reward, _obj.transform.position));
		}
	}
	
	/// <summary>
	/// Gold comes from the fighter data under the monster's data key; a reward of 0 or less shows
	/// no coin. Any kill clears the boss flag.
	/// </summary>
	public IEnumerator co_monster_killed(GameObject objMon)
	{
		yield return StartCoroutine(co_wait_for_time(0f));

		int nReward = FighterInfoLoader.instance().get_data(objMon.GetComponent<MonProc>().m_strDataKey).nRewardGold;
		if(nReward > 0)
			yield return StartCoroutine(co_add_gold_from_world(nReward, objMon.transform.position));

		if (m_bBossBattle)
		{
			m_bBossBattle = false;
		}
	}
	
	/// <summary>
	/// After the optional delay, shows a coin of size fSize at the world position, waits one second
	/// of game time, then adds the gold. The sum uses the gold at that moment, so overlapping coins
	/// do not overwrite each other.
	/// </summary>
	public IEnumerator co_add_gold_from_world(int addGold, Vector3 vStartPos, float fDelay = 0.0f, float fSize = 42.0f)
	{
		yield return StartCoroutine(co_wait_for_time(fDelay));

		GameObject objGold = PrefabPool.instance().pop_unit("sprGold", "s_play", "/Prefabs/");
		vStartPos.z = 0.0f;
		objGold.transform.localScale = new Vector3(fSize, fSize, 1.0f);
		objGold.transform.position = vStartPos;
		objGold.SetActive(true);
		objGold.GetComponent<Spine.Unity.SkeletonAnimation>().state.SetAnimation(0, "play1", false);

		yield return StartCoroutine(co_wait_for_time(1f));
		update_gold(m_curGameGold + addGold);
		SoundPool.instance().play_sound("gold_charged", null, 0.5f);
		PrefabPool.instance().return_to_pool("sprGold", objGold, 0.25f);

		if (null != m_iconGold)
		{
			m_iconGold.DOKill();
			m_iconGold.localScale = Vector3.one;
			// Two yoyo loops scale the gold icon to 1.25 and back once.
			m_iconGold.DOScale(1.25f, 0.0625f).SetLoops(2, LoopType.Yoyo);
		}
	}
	
	/// <summary>
	/// Starting any wave ends the path preview. The first wave, with m_idxCurWave at 0, unlocks the
	/// slots, hon summon and item book according to the stage flags and starts their cooldown
	/// timers.
	/// </summary>
	public void start_wave()
	{
		s_isGameStarted = true;
        
		m_idCurWave++;

		trigger_wave(m_idxCurWave);
		m_scenePlay.clear_selected();

		if (m_idxCurWave == 0)
		{
			if (true == m_curLevelData.disableSummon)
			{
				m_scenePlay.m_btnSlot1.GetComponent<UnityEngine.UI.Button>().interactable = false;
				m_scenePlay.m_btnSlot1.Find("imgLock").gameObject.SetActive(true);
			}
			else
			{
				m_scenePlay.m_btnSlot1.GetComponent<UnityEngine.UI.Button>().interactable = true;
				m_scenePlay.m_btnSlot1.Find("imgLock").gameObject.SetActive(false);
			}

			if (true == m_curLevelData.disableThunder)
			{
				m_scenePlay.m_btnSlot2.GetComponent<UnityEngine.UI.Button>().interactable = false;
				m_scenePlay.m_btnSlot2.Find("imgLock").gameObject.SetActive(true);
			}
			else
			{
				m_scenePlay.m_btnSlot2.GetComponent<UnityEngine.UI.Button>().interactable = true;
				m_scenePlay.m_btnSlot2.Find("imgLock").gameObject.SetActive(false);
			}

			if (true == m_curLevelData.disableHon)
			{
				m_scenePlay.m_btnSummonHon.GetComponent<UnityEngine.UI.Button>().interactable = false;
				m_scenePlay.m_btnSummonHon.Find("imgLock").gameObject.SetActive(true);
			}
			else
			{
				m_scenePlay.m_btnSummonHon.GetComponent<UnityEngine.UI.Button>().interactable = true;
				m_scenePlay.m_btnSummonHon.Find("imgLock").gameObject.SetActive(false);
			}

            m_scenePlay.regen_slot1(true);
            m_scenePlay.regen_slot2();            
            m_scenePlay.regen_hero_active();
            m_scenePlay.regen_hero2_active();
            m_scenePlay.regen_summon_hon();
            m_scenePlay.start_hon_cost();
			
			if (true == m_curLevelData.disableItem)
			{
				m_scenePlay.m_btnItemBook.GetComponent<UnityEngine.UI.Toggle>().interactable = false;
				m_scenePlay.m_btnItemBook.Find("imgLock").gameObject.SetActive(true);
			}
			else
			{
				m_scenePlay.m_btnItemBook.GetComponent<UnityEngine.UI.Toggle>().interactable = true;
				m_scenePlay.m_btnItemBook.Find("imgLock").gameObject.SetActive(false);
			}
		}

		// The final-wave banner goes with the last wave, or with the one before it when the last
		// wave is a boss. Example: 10 waves ending in a boss show the banner at index 8.
		int nLastIdWave = m_curLevelData.listWaves.Count - 1;
		if (m_curLevelData.listWaves[nLastIdWave].isBoss)
			nLastIdWave--;

		if (nLastIdWave == m_idxCurWave)
		{
			// 마지막 웨이브 표시 연출
			StartCoroutine(co_final_wave_action());
		}

	}

	/// <summary>
	/// Fades the banner in over 0.5 seconds while its scale pulses in ten 0.5-second yoyo loops. It
	/// fades out after 3 seconds and is hidden one second later, all in game time.
	/// </summary>
	IEnumerator co_final_wave_action()
	{
		yield return StartCoroutine(co_wait_for_time(0f));
		m_finalWave.gameObject.SetActive(true);
		Helper.set_cascade_opacity(m_finalWave, 0.0f);
		Helper.tween_cascade_opacity(m_finalWave, 1.0f, 0.5f, false);
		m_finalWave.DOScale(1.2f, 0.5f).SetLoops(10, LoopType.Yoyo);
		
		yield return StartCoroutine(co_wait_for_time(3f));
		Helper.tween_cascade_opacity(m_finalWave, 0.0f, 1.0f, false);
		
		yield return StartCoroutine(co_wait_for_time(1f));
		m_finalWave.DOKill();
		m_finalWave.gameObject.SetActive(false);		
	}

	/// <summary>
	/// Ignores out-of-range indices. Each attack becomes a delayed call of fDelay times the wave's
	/// fTimeScale, tagged m_tagCallMon so speed changes, freeze and OnDestroy reach it.
	/// </summary>
	void trigger_wave(int idxWave)
	{
		if(idxWave < 0 || idxWave >= m_curLevelData.listWaves.Count)
			return;

		gameObject.SendMessage("refresh_ui");
		_StageWave wave = m_curLevelData.listWaves[idxWave];

		if (wave.isBoss)
		{
			m_bBossBattle = true;

            gameObject.SendMessage("refresh_item_ui");
		}

		for (int i = 0; i < wave.listPathAttacks.Count; i++)
		{
			_StagePathAttack pathAttack = wave.listPathAttacks[i];
			int idPath = pathAttack.id;
			for(int j = 0; j < pathAttack.listttacks.Count; j++)
			{
				_StageAttack attack = pathAttack.listttacks[j];
				float scale = wave.fTimeScale;
				// Example: an fDelay of 4 with a time scale of 0.5 waits 2 seconds, and at 1.5x
				// speed that is about 1.33 real seconds. The false argument makes the call follow
				// Unity's time scale.
				var tween = DOVirtual.DelayedCall(attack.fDelay * scale, () => start_monster(new string(attack.strMonName.ToCharArray()), idPath, attack.isLastAttackInThisWave), false).SetId(m_tagCallMon);
				tween.timeScale = get_game_speed();
			}
		}
	}

	/// <summary>
	/// Path ids are 1-based and AMap paths are 0-based. The monster is popped from the pool before
	/// the path is checked. Each monster gets a random lane of +30, 0 or -30 in y.
	/// </summary>
	void start_monster(string strMonName, int pathId, bool lastOne)
	{
		GameObject objMon = PrefabPool.instance().pop_unit(strMonName, "avatar", "/Monster/");
		objMon.transform.SetParent(m_rootBattle, false);

		Transform[] path = AMap.instance().get_path_points(pathId - 1);
		if(path == null)
		{
			return;
		}

		Vector3[] destination = new Vector3[path.Length];
		int high = UnityEngine.Random.Range(0, 3);
		float deltaY = 0.0f;

		if(high == 0)
		{
			deltaY = 30.0f;
		}
		else if (high == 2)
		{
			deltaY = -30.0f;
		}

		for (int i = 0; i < destination.Length; i++)
		{
			// Integer Random.Range excludes its maximum, so each point is jittered by -20 to 19 in
			// x and -15 to 14 in y around the lane.
			destination[i] = path[i].localPosition * 1.25f + new Vector3(UnityEngine.Random.Range(-20, 20), deltaY + UnityEngine.Random.Range(-15, 15));
		}

		objMon.GetComponent<MonProc>().start_wave(pathId, destination, path, strMonName, 0.0f, 0.0f);
		
		// The attack flagged as the wave's last one starts co_wave_end, which is what moves play
		// to the next wave.
		if (lastOne)
		{
			StartCoroutine(co_wave_end());
		}
	}
	
	/// <summary>
	/// One second after the last spawn, closes every active portal and advances the wave index. It
	/// stops without a preview when no waves remain or the next wave is a boss; otherwise it shows
	/// the next wave's progress one second later.
	/// </summary>
	IEnumerator co_wave_end()
	{
		yield return StartCoroutine(co_wait_for_time(1f));

		for(int i = 0; i < m_listPortal.Count; i++)
		{
			if(m_listPortal[i].activeSelf)
			{
				m_listPortal[i].GetComponent<Animator>().SetTrigger("Close");
			}
		}

		m_idxCurWave += 1;
		if (m_idxCurWave >= m_curLevelData.listWaves.Count)
		{
			yield break;
		}
	
		if (m_curLevelData.listWaves[m_idxCurWave].isBoss)
		{
			yield break;
		}

		yield return StartCoroutine(co_wait_for_time(1f));
		_StageWave wave = m_curLevelData.listWaves[m_idxCurWave];
		m_scenePlay.show_next_wave_prog(wave, false);
	}
	
	/// <summary>
	/// Spawns the child on its parent's path with fresh jitter and a "born" entry.
	/// </summary>
	public void summon_monster(string strMonName, MonProc _parent)
	{
		int pathId = _parent.m_idPath;

		GameObject objMon = PrefabPool.instance().pop_unit(strMonName, "avatar", "/Monster/");
		objMon.transform.SetParent(m_rootBattle, false);

		Transform[] path = AMap.instance().get_path_points(pathId - 1);
		if(path == null)
		{
			return;
		}

		_Fighter summolData = FighterInfoLoader.instance().get_data(strMonName);
				
		Vector3[] destination = new Vector3[path.Length];
		for (int i = 0; i < destination.Length; i++)
		{
			destination[i] = path[i].localPosition * 1.25f + new Vector3(UnityEngine.Random.Range(-20, 20), UnityEngine.Random.Range(-15, 15));
		}

		// Parent elapsed time times parent speed is the distance travelled, and dividing by the
		// child's base speed gives the time the child would need for it. Example: 10 s at speed 30
		// with a child speed of 60 gives 5, passed as 4.
		float scale = _parent.get_waved_time() * _parent.m_curData.fSpeed / summolData.stat.fSpeed[0];

		objMon.GetComponent<MonProc>().start_wave(pathId, destination, path, strMonName, scale - 1.0f, 0.0f, "born");
		objMon.GetComponent<MonProc>().update_dir();
	}
	
	/// <summary>
	/// Selecting a hon monster shows every path end and spline; a tap on an end button calls
	/// on_start_hon_monster with that path.
	/// </summary>
	public void start_hon_monster(string strMonName)
	{
		m_selectedHon = strMonName;
		show_hon_path(true);
	}
	
	public void stop_hon_monster()
	{
		m_selectedHon = string.Empty;
		show_hon_path(false);
	}
	
	
	/// <summary>
	/// Hides the paths first, so a tap with nothing selected still closes the chooser. Points are
	/// reversed, so the hon monster walks from the path end back toward the start, with wider
	/// jitter of -40 to 39 in x and -30 to 29 in y. The selection is cleared after spawning.
	/// </summary>
	public void on_start_hon_monster(int pathId)
	{
		show_hon_path(false);
		
		if (m_selectedHon == string.Empty)
			return;

		GameObject objMon = PrefabPool.instance().pop_unit(m_selectedHon, "avatar", "/Monster/");
		objMon.transform.SetParent(m_rootBattle, false);

		Transform[] path = AMap.instance().get_path_points(pathId - 1);
		if(path == null)
		{
			return;
		}
				
		Vector3[] destination = new Vector3[path.Length];
		for (int i = 0; i < destination.Length; i++)
		{
			destination[i] = path[destination.Length - 1 - i].localPosition * 1.25f + new Vector3(UnityEngine.Random.Range(-40, 40), UnityEngine.Random.Range(-30, 30));
		}
		
		objMon.GetComponent<MonProc>().start_hon(pathId, destination, path, m_selectedHon, 0.0f);
		m_selectedHon = string.Empty;
	}
	
	/// <summary>
	/// A hit needs a living, attackable target. Poison arrows hand off to co_damage_with_poison;
	/// others deal melee damage through the parent using the skill's bullet key, with a null key
	/// replaced by an empty string first. A miss leaves a ground arrow and releases the arrow after
	/// 3 seconds.
	/// </summary>
	public IEnumerator co_finalize_archer(BltArrow arrow)
	{
		yield return StartCoroutine(co_wait_for_time(0f));

		if (null != arrow.m_target && false == arrow.m_target.is_dead() && !arrow.m_target.m_isUnAttackable)
		{
			SoundPool.instance().play_sound(arrow.m_audioHit, arrow.transform, 1.0f);

			if (arrow.get_poison_duration() > 0.0f)
			{
				yield return StartCoroutine(co_damage_with_poison(arrow));
			}
			else
			{
                if (string.IsNullOrEmpty(arrow.m_skill.bullet) == false)
                {
                    arrow.m_parent.fn_melee(ref arrow.m_skill, arrow.m_skill.bullet, 1.0f);
                }
                else
                {
                    arrow.m_skill.bullet = string.Empty;
                    arrow.m_parent.fn_melee(ref arrow.m_skill, arrow.m_skill.bullet, 1.0f);
                }
			}

			arrow.release(0.125f);
		}
		else
		{
			show_missed_arrow_shot(KgGameLogic.instance().local_position(arrow.transform.position), true);
			arrow.release(3.0f);
		}
	}
    
    /// <summary>
    /// The ground arrow is opaque for 2 seconds and then fades over 1.5; it is returned at 3.75
    /// seconds so the fade finishes first. Its flip is chosen at random.
    /// </summary>
    void show_missed_arrow_shot(Vector2 ptPos, bool withSound)
    {
		if (withSound)
			SoundPool.instance().play_sound("arrow_miss", null, 1.0f);

        string strSprArrowGround = string.Format("sprArrowGround{0}", UnityEngine.Random.Range(0, 1));
        GameObject objArrow_ground = PrefabPool.instance().pop_unit(strSprArrowGround, "prefab", "/Bullet/");
        objArrow_ground.transform.localPosition = ptPos;
        objArrow_ground.GetComponent<SpriteRenderer>().color = Color.white;
        objArrow_ground.SetActive(true);
        
        Sequence missArrowSeq = DOTween.Sequence();
        missArrowSeq.AppendInterval(2.0f);
        missArrowSeq.Append(objArrow_ground.GetComponent<SpriteRenderer>().DOFade(0.0f, 1.5f));
        PrefabPool.instance().return_to_pool(strSprArrowGround, objArrow_ground, 2.0f + 1.5f + 0.25f);
        objArrow_ground.GetComponent<SpriteRenderer>().flipX = (0 == UnityEngine.Random.Range(0, 2));
    }
    
    /// <summary>
    /// Damages only the first monster found within 30 units of the arrow, then stops; a miss leaves
    /// a silent ground arrow.
    /// </summary>
    public IEnumerator co_finalize_mass_archer(BltArrow arrow)
    {
        yield return StartCoroutine(co_wait_for_time(0f));
        
        float fDamage = arrow.get_damage();
        for (int i = 0; i < MonProc.s_listMonster.Count; i++)
        {
            if (MonProc.s_listMonster[i] == null)
                continue;
            float dist = Vector2.Distance(MonProc.s_listMonster[i].transform.localPosition, arrow.transform.localPosition);
            if (30.0f > dist)
            {
                SoundPool.instance().play_sound(arrow.m_audioHit, arrow.transform, 1.0f);
                MonProc.s_listMonster[i].damage(null, fDamage, KgUnit.eTowerType.eTYPE_ARCHER);
                arrow.release(0f);
                yield break;
            }
        }
        
        show_missed_arrow_shot(local_position(arrow.transform.position), false);		
        arrow.release(3.0f);
    }
    
    /// <summary>
    /// Deals one tick at once, then one per hit delay until the elapsed time reaches the duration
    /// or the target dies. Example: a delay of 0.5 and a duration of 2 ticks at 0, 0.5, 1.0 and 1.5
    /// seconds, four ticks in all.
    /// </summary>
    IEnumerator co_damage_with_poison(BltArrow arrow)
    {
        yield return StartCoroutine(co_wait_for_time(0f));
        
        if(null == arrow || null == arrow.m_target || arrow.m_target.is_dead() && false == arrow.m_target.m_isUnAttackable)
        {
            arrow.release(0.0f);
            yield break;
        }
        
        GameObject fx = PrefabPool.instance().pop_unit("fx_poisoning", "prefab", "/Bullet/");
        fx.transform.SetParent(arrow.m_target.transform, false);
        fx.transform.localPosition = Vector3.zero;
        fx.SetActive(true);
        float fElTime = 0.0f;
        
        while(true)
        {
            arrow.m_target.damage(arrow.m_parent, arrow.get_poision_damage_per_hit(), KgUnit.eTowerType.eTYPE_ARCHER);
            if (arrow.m_target.is_dead())
                break;
            
            yield return StartCoroutine(co_wait_for_time(arrow.get_poison_hit_delay()));
            fElTime += arrow.get_poison_hit_delay();
            if (fElTime >= arrow.get_poison_duration())
                break;
        }
        
        PrefabPool.instance().return_to_pool("fx_poisoning", fx, 1f);
        arrow.release(0f);
    }
    
    /// <summary>
    /// Bullets whose key has no func entry are ignored. The radius comes from the func's "radius"
    /// entry at the parent's level, capped at the last entry; without one, BOMB_AFFECT_RADIUS
    /// applies. Damage falls off linearly: with radius 100 and distance 25, the factor is 0.75.
    /// </summary>
    public void finalize_bomb(BltBomb bltBomb)
	{
		if (false == bltBomb.m_skill.funcs.ContainsKey(bltBomb.m_skill.bullet))
			return;

		_FuncParam skillFunc = bltBomb.m_skill.funcs[bltBomb.m_skill.bullet];
        float bombAffectRadius = (float) BOMB_AFFECT_RADIUS;
        if (skillFunc.param.ContainsKey("radius") && bltBomb.m_parent != null)
        {
            int len = skillFunc.param["radius"].Length - 1;
            if (len > bltBomb.m_parent.m_nLevel)
                len = bltBomb.m_parent.m_nLevel;

            bombAffectRadius = float.Parse(skillFunc.param["radius"][len], System.Globalization.CultureInfo.InvariantCulture);
        }

        for (int i = 0; i < MonProc.s_listMonster.Count; i++)
        {
            MonProc monster = MonProc.s_listMonster[i];
            if (monster == null)
                continue;

            float dist = Vector2.Distance(monster.transform.localPosition, bltBomb.transform.localPosition);
            if (false == monster.is_dead() && false == monster.m_isUnAttackable && bombAffectRadius > dist)
            {
                bltBomb.m_parent.calc_damage(ref skillFunc, monster, false, bltBomb.m_skill.growth, (bombAffectRadius - dist) / bombAffectRadius, bltBomb.m_skill.isCritical, KgUnit.eTowerType.eTYPE_CANNON, bltBomb.gameObject);
            }
        }
    }
    
    /// <summary>
    /// Uses the fixed BOMB_AFFECT_RADIUS with the same linear falloff and no tower type. Skills
    /// flagged as ground fire skip the crack mark, hit sound and camera shake.
    /// </summary>
    public void finalize_skill(GameObject objBomb)
    {
        BltSkill bltSkill = objBomb.GetComponent<BltSkill>();
        if (false == bltSkill.m_skill.funcs.ContainsKey(bltSkill.m_skill.bullet))
            return;
        
        _FuncParam skillFunc = bltSkill.m_skill.funcs[bltSkill.m_skill.bullet];
        for (int i = 0; i < MonProc.s_listMonster.Count; i++)
        {
            MonProc monster = MonProc.s_listMonster[i];
            if (monster == null)
                continue;
            float dist = Vector2.Distance(monster.transform.localPosition, objBomb.transform.localPosition);
            if (false == monster.is_dead() && false == monster.m_isUnAttackable && (float)BOMB_AFFECT_RADIUS > dist)
            {
                bltSkill.m_parent.calc_damage(ref skillFunc, monster, false, bltSkill.m_skill.growth, ((float)BOMB_AFFECT_RADIUS - dist) / (float)BOMB_AFFECT_RADIUS, bltSkill.m_skill.isCritical, KgUnit.eTowerType.eTYPE_NONE);
            }
        }

        if (false == bltSkill.is_ground_fire())
        {
            GameObject mark = PrefabPool.instance().pop_unit("Eff_Cannon_Crack", "prefab", "/Effect/");
            mark.transform.localPosition = objBomb.transform.localPosition;
            mark.SetActive(true);
            PrefabPool.instance().return_to_pool("Eff_Cannon_Crack", mark, 3f);
            SoundPool.instance().play_sound(bltSkill.m_audioHit, bltSkill.transform, 1.0f);
            m_scene.transform.DOShakePosition(0.3f, 1.0f, 10);
        }
    }

    /// <summary>
    /// The radius is fRx at the trap's level, capped at the last entry. Every monster inside takes
    /// full damage (factor 1.0), and a bomb mark stays for 2 seconds before fading.
    /// </summary>
    public void finalize_trap(BltTrap bltSkill)
	{
		if (false == bltSkill.m_skill.funcs.ContainsKey(bltSkill.m_skill.bullet))
			return;

        _FuncParam skillFunc = bltSkill.m_skill.funcs[bltSkill.m_skill.bullet];
        int len = bltSkill.m_skill.mainTarget.fRx.Length - 1;
        if (len > bltSkill.m_nLevel)
            len = bltSkill.m_nLevel;

        float r = bltSkill.m_skill.mainTarget.fRx[len];

        for (int i = 0; i < MonProc.s_listMonster.Count; i++)
        {
            MonProc monster = MonProc.s_listMonster[i];
            if (monster == null)
                continue;

            float dist = Vector2.Distance(monster.transform.localPosition, bltSkill.transform.localPosition);
            if (false == monster.is_dead() && false == monster.m_isUnAttackable && r > dist)
            {
                bltSkill.m_parent.calc_damage(ref skillFunc, monster, false, bltSkill.m_skill.growth, 1.0f, bltSkill.m_skill.isCritical, KgUnit.eTowerType.eTYPE_NONE);
            }
        }

        GameObject objMark = PrefabPool.instance().pop_unit("sprBombMark", "prefab", "/Effect/");
        objMark.GetComponent<SpriteRenderer>().color = new Color(1f, 1f, 1f, 0.8f);
        objMark.transform.localPosition = bltSkill.transform.localPosition;
        objMark.SetActive(true);
        StartCoroutine(co_hide_mark(objMark));

        if (bltSkill.m_audioHit)
        {
            SoundPool.instance().play_sound(bltSkill.m_audioHit, bltSkill.transform, 1.0f);
        }
    }
    
    /// <summary>
    /// Computes the radius and falloff as finalize_bomb does, and always leaves a cannon crack for
    /// 3 seconds.
    /// </summary>
    public void finalize_bullet(Bullet bltBomb)
    {
        if (false == bltBomb.m_skill.funcs.ContainsKey(bltBomb.m_skill.bullet))
            return;

        _FuncParam skillFunc = bltBomb.m_skill.funcs[bltBomb.m_skill.bullet];
        
        float bombAffectRadius = (float)BOMB_AFFECT_RADIUS;
        if (skillFunc.param.ContainsKey("radius") && bltBomb.m_parent != null)
        {
            int len = skillFunc.param["radius"].Length - 1;
            if (len > bltBomb.m_parent.m_nLevel)
                len = bltBomb.m_parent.m_nLevel;

            bombAffectRadius = float.Parse(skillFunc.param["radius"][len], System.Globalization.CultureInfo.InvariantCulture);
        }

        for (int i = 0; i < MonProc.s_listMonster.Count; i++)
        {
            MonProc monster = MonProc.s_listMonster[i];
            if (monster == null)
                continue;

            float dist = Vector2.Distance(monster.transform.localPosition, bltBomb.transform.localPosition);
            if (false == monster.is_dead() && false == monster.m_isUnAttackable && bombAffectRadius > dist)
                bltBomb.m_parent.calc_damage(ref skillFunc, monster, false, bltBomb.m_skill.growth, (bombAffectRadius - dist) / bombAffectRadius, bltBomb.m_skill.isCritical, KgUnit.eTowerType.eTYPE_CANNON, bltBomb.gameObject);
        }

        GameObject mark = PrefabPool.instance().pop_unit("Eff_Cannon_Crack", "prefab", "/Effect/");
        mark.transform.localPosition = bltBomb.transform.localPosition;
        mark.SetActive(true);
        PrefabPool.instance().return_to_pool("Eff_Cannon_Crack", mark, 3f);
    }

    /// <summary>
    /// Keeps the mark for 2 seconds of game time, fades it over 1 second, and returns it at 1.25
    /// seconds so the fade completes.
    /// </summary>
    IEnumerator co_hide_mark(GameObject mark)
    {
        yield return StartCoroutine(co_wait_for_time(2f));
        mark.GetComponent<SpriteRenderer>().DOFade(0f, 1f);
        PrefabPool.instance().return_to_pool("sprBombMark", mark, 1.25f);
    }
    
    /// <summary>
    /// On a hit, deals melee damage through the parent. If the parent's m_targetSpeedDuration is
    /// above zero, it also starts that speed buff on the target and shows an explosion for 2
    /// seconds.
    /// </summary>
    public void finalize_magic(BltMagic magicBall)
    {
        if (null != magicBall.m_targetMon && !magicBall.m_targetMon.is_dead() && !magicBall.m_targetMon.m_isUnAttackable)
        {
            magicBall.m_parent.fn_melee(ref magicBall.m_skill, magicBall.m_skill.bullet, 1.0f);
            MagicTower towerProc = magicBall.m_parent as MagicTower;

            if (towerProc.m_targetSpeedDuration > 0.0f)
            {
                magicBall.m_targetMon.StartCoroutine(magicBall.m_targetMon.co_speed_a_buff(towerProc.m_targetSpeedA, towerProc.m_targetSpeedDuration));
            }
            
            GameObject mark = PrefabPool.instance().pop_unit("Magic_Explosion", "prefab", "/Effect/");
            mark.transform.localPosition = magicBall.transform.localPosition;
            mark.SetActive(true);
            PrefabPool.instance().return_to_pool("Magic_Explosion", mark, 2f);
        }
        else
        {
            show_missed_magic_shot(local_position(magicBall.transform.position), true);
        }
    }
    
    void show_missed_magic_shot(Vector2 ptPos, bool withSound)
    {
    }
    
    /// <summary>
    /// Damages living warriors within fArea with linear falloff. Example: 200 center damage, area
    /// 100 and distance 40 give 120.
    /// </summary>
    public void finalize_boss_attack(Vector2 vPos, float fCenterDamage, float fArea)
    {
        for (int i = 0; i < WarriorProc.s_listWarriors.Count; i++)
        {
            float dist = Vector2.Distance(vPos, WarriorProc.s_listWarriors[i].transform.localPosition);
            if (false == WarriorProc.s_listWarriors[i].is_dead() && fArea > dist)
            {
                float dmg = fCenterDamage * ((fArea - dist) / fArea);
                WarriorProc.s_listWarriors[i].damage(null, dmg, KgUnit.eTowerType.eTYPE_NONE);
            }
        }
    }
    
    /// <summary>
    /// Pops a tower flagged as a simulation, initialises it from the key and shows its range image
    /// for placement preview.
    /// </summary>
    public GameObject simulate_tower(string strKey, Vector3 vTowerPos, UnityEngine.UI.Button btnSite, int idSite, bool isSkipBuidTime = false)
    {
		GameObject objTower = PrefabPool.instance().pop_unit(strKey, "tower");
        objTower.transform.SetParent(m_rootTouch, false);
		objTower.transform.position = vTowerPos;
		objTower.GetComponent<Agent>().m_isSimulate = true;
		objTower.GetComponent<Agent>().init_data(strKey, true);
		objTower.SetActive(true);
		objTower.transform.Find("imgArea").gameObject.SetActive(true);
		return objTower;
	}
    
    /// <summary>
    /// Builds without a standby position or previous tower.
    /// </summary>
    public GameObject build_tower(string strKey, Vector3 vTowerPos, UnityEngine.UI.Button btnSite, int idSite)
    {
        return build_tower(strKey, vTowerPos, Vector3.zero, btnSite, idSite, null);
    }

    public GameObject build_tower(string strKey, Vector3 vTowerPos, Vector3 vStandByPos, UnityEngine.UI.Button btnSite, int idSite, Agent prevTower = null, bool isSkipBuidTime = false)
    {
        // Disables the site button so the occupied site cannot be tapped again.
        btnSite.enabled = false;

        // The first two characters of the key pick the tower class: AT, CT, BT or MT.
        string strTowerType = strKey.Substring(0, 2);
		GameObject objTower = PrefabPool.instance().pop_unit(strKey, "tower");
        objTower.transform.SetParent(m_rootTouch, false);
		objTower.transform.position = vTowerPos;
        BarrackTower oBP = objTower.GetComponent<BarrackTower>();
        // When a barrack replaces another, the new one takes the old standby position. Each
        // warrior slot still alive keeps its assigned target and has its launcher started with the
        // old barrack.
        if (oBP && null != prevTower)
        {
            oBP.init(strKey, prevTower.m_vStandByPos, btnSite, idSite, isSkipBuidTime);
            BarrackTower oldBP = prevTower.GetComponent<BarrackTower>();
            for (int i = 0; i < oldBP.m_warriors.Length; i++)
            {
                if (oldBP.m_warriors[i] && !oldBP.m_warriors[i].is_dead())
                {
                    oBP.m_assignedTargets[i] = oldBP.m_assignedTargets[i];
                    oBP.m_barrackLaunchers[i].m_isSetWarrior = true;
                    oBP.m_barrackLaunchers[i].init(oBP.m_data.nGrade, oBP.apply_random_offset(oldBP.m_vStandByPos, i), oBP.m_unitInfo.arrSkills[0].fCoolTime, oBP, i, oldBP);
                }
            }
        }
        else
        {
            if (strTowerType == "AT")
            {
                objTower.GetComponent<ArcherTower>().init(strKey, vStandByPos, btnSite, idSite, isSkipBuidTime);
            }
            else if (strTowerType == "CT")
            {
                // CT_1 and CT_2 use CannonTower; every other CT key uses CannonTower1.
                if (strKey == "CT_1" || strKey == "CT_2")
                {
                    objTower.GetComponent<CannonTower>().init(strKey, vStandByPos, btnSite, idSite, isSkipBuidTime);
                }
                else
                {
                    objTower.GetComponent<CannonTower1>().init(strKey, vStandByPos, btnSite, idSite, isSkipBuidTime);
                }
            }
            else if (strTowerType == "BT")
            {
                objTower.GetComponent<BarrackTower>().init(strKey, vStandByPos, btnSite, idSite, isSkipBuidTime);
            }
            else if (strTowerType == "MT")
            {
                objTower.GetComponent<MagicTower>().init(strKey, vStandByPos, btnSite, idSite, isSkipBuidTime);
            }
        }
        
        if (!isSkipBuidTime)
            SoundPool.instance().play_sound("tower4_shoot_2", null, 1f);

        Helper.alloc_callback(objTower, m_scenePlay.menu_callback);

        // During the level 1 tutorial build step, a call-wave prompt is scheduled for one second
        // later.
        if((int)Globals.instance().m_level == 1 
		   && TutorialProc.instance().getCurStep() == TutorialProc.STEP.BUILD_TOWER)
		{
			DOVirtual.DelayedCall(1.0f,cb_callwaveTutorail);
		}

        return objTower;
    }

	/// <summary>
	/// Checks the conditions again after the delay, pointing at the first start button only if no
	/// wave has started and no monsters exist.
	/// </summary>
	private void cb_callwaveTutorail()
	{
		if((int)Globals.instance().m_level == 1 
			                     && m_idxCurWave == 0 
			                     && MonProc.s_listMonster.Count == 0
			                     && TutorialProc.instance().getCurStep() == TutorialProc.STEP.BUILD_TOWER)
		{
			TutorialProc.instance().point(m_listStart[0].transform.position,TutorialProc.STEP.PNT_CALL_WAVE);
		}
	}
    
    /// <summary>
    /// Runs once a second and does nothing until no monsters remain. It ends the game once
    /// m_idxCurWave has passed the last wave, and in a named mode it reports the wave reached when
    /// it beats the stored high score.
    /// </summary>
    void check_game_end()
	{
		if(s_isGameOver)
			return;

		if (MonProc.s_listMonster.Count == 0)
		{
			// While the last wave is a boss and no monsters are present, the poll is restarted
			// with a 5-second first delay.
			if (m_idxCurWave == m_curLevelData.listWaves.Count - 1)	
			{
				if (m_curLevelData.listWaves[m_idxCurWave].isBoss)
				{
					CancelInvoke("check_game_end");
					InvokeRepeating("check_game_end", 5.0f, 1.0f);
				}
			}

			if(m_idxCurWave >= m_curLevelData.listWaves.Count)
			{
				CancelInvoke("check_game_end");
				StartCoroutine(co_finalize_game_play());
			}
            
            if (Globals.instance().m_mode != string.Empty && Globals.instance().m_infinityHighScore < m_idxCurWave)
            {
                Social.ReportScore(m_idxCurWave, "YOUR_LEADERBOARD_ID", success => { });
            }
		}
	}

	/// <summary>
	/// Marks the game over at once so polling and touches stop, and yields one frame if the boss
	/// flag is still set.
	/// </summary>
	IEnumerator co_finalize_game_play()
	{
		s_isGameOver = true;
		if(m_bBossBattle)
			yield return null;

		// Read before save_star so the stars earned before this clear decide between first and
		// default rewards.
		m_prevClearStar = Globals.instance().get_clear_state_star((int)Globals.instance().m_level);
		m_cntClearStar = 1;
		m_rewardRate = 0.5f;
		// Stars come from remaining life. Example: with star3 at 15 and star2 at 8, 10 life on
		// Story gives 2 stars and a rate of 0.7. Challenge and Hard overwrite the result with 4 or
		// 5 stars at full rate.
		if (m_curGameLife >= m_curLevelData.star3)
		{
			m_cntClearStar = 3;
			m_rewardRate = 1.0f;
		}
		else if (m_curGameLife >= m_curLevelData.star2)
		{
			m_cntClearStar = 2;
			m_rewardRate = 0.7f;
		}

		if (Globals.instance().m_eDifficulty == Globals.DIFFICULTY.Challenge)
		{
			m_cntClearStar = 4;
			m_rewardRate = 1.0f;
		}
		else if (Globals.instance().m_eDifficulty == Globals.DIFFICULTY.Hard)
		{
			m_cntClearStar = 5;
			m_rewardRate = 1.0f;
		}
		
		Globals.instance().m_isWinBattle = true;
		Globals.instance().save_star(m_cntClearStar);

		// First rewards are granted on the first clear (previous stars 0), the first Challenge
		// clear (previous 3) or the first Hard clear (previous 4); every other clear grants
		// default rewards.
		if ((int)m_prevClearStar == 0 
		    || (Globals.instance().m_eDifficulty == Globals.DIFFICULTY.Challenge && (int)m_prevClearStar == 3) 
		    || (Globals.instance().m_eDifficulty == Globals.DIFFICULTY.Hard && (int)m_prevClearStar == 4))
		{
			m_firstRewards = m_curLevelData.firstReward.get_reward();
			m_defaultRewards = null;
			DataManager.instance().m_userData.add_item(m_firstRewards);
		}
		else
		{
			m_firstRewards = null;
			m_defaultRewards = m_curLevelData.defaultReward.get_reward();
			DataManager.instance().m_userData.add_item(m_defaultRewards);			
		}

		m_randomRewards = m_curLevelData.randomReward.get_reward();
		DataManager.instance().m_userData.add_item(m_randomRewards, m_rewardRate);
		DataManager.instance().save_etc();

        if (Globals.instance().musicOn)
        {
            Camera.main.GetComponent<AudioSource>().Stop();
        }

		// Clearing level 10, 20 or 30 unlocks mercenary 2, 3 or 4 if the user lacks it; levels 40
		// and 50 only report achievements.
		int merIndex = 0;
		if ((int)Globals.instance().m_level == 10)
		{
			merIndex = 2;
			if (GpgsCloud.instance().Authenticated)
			{
				Social.ReportProgress("YOUR_ACHIEVEMENT_ID_1", 100, null);
			}
		}
		else if ((int)Globals.instance().m_level == 20)
		{
			merIndex = 3;
			if (GpgsCloud.instance().Authenticated)
			{
				Social.ReportProgress("YOUR_ACHIEVEMENT_ID_2", 100, null);
			}
		}
		else if ((int)Globals.instance().m_level == 30)
		{
			merIndex = 4;
			if (GpgsCloud.instance().Authenticated)
			{
				Social.ReportProgress("YOUR_ACHIEVEMENT_ID_3", 100, null);
			}
		}
		else if ((int)Globals.instance().m_level == 40)
		{
			if (GpgsCloud.instance().Authenticated)
			{
				Social.ReportProgress("YOUR_ACHIEVEMENT_ID_4", 100, null);
			}
		}
		else if ((int)Globals.instance().m_level == 50)
		{
			if (GpgsCloud.instance().Authenticated)
			{
				Social.ReportProgress("YOUR_ACHIEVEMENT_ID_5", 100, null);
			}
		}
		
		if (Globals.instance().m_eDifficulty == Globals.DIFFICULTY.Challenge && Globals.instance().cleared_all_challenge())
		{
			if (GpgsCloud.instance().Authenticated)
			{
				Social.ReportProgress("YOUR_ACHIEVEMENT_ID_6", 100, success => { });
			}
		}else if (Globals.instance().m_eDifficulty == Globals.DIFFICULTY.Hard && Globals.instance().cleared_all_hard())
		{
			if (GpgsCloud.instance().Authenticated)
			{
				Social.ReportProgress("YOUR_ACHIEVEMENT_ID_7", 100, success => { });
			}
		}
		
		if (merIndex > 0)
		{
			UnitUserData mercenaryUserData = DataManager.instance().get_unit_user_data(merIndex, "Mercenary");
			if (mercenaryUserData == null)
			{
				DataManager.instance().m_userData.add_unit(new UnitUserData(merIndex, "Mercenary"));
				DataManager.instance().save_etc_data5();

				Transform tr = m_scenePlay.show_popup("popupNewMercenary", true, false);
				if (tr != null)
				{
					PopupNewMercenary popupNewMercenary = tr.GetComponent<PopupNewMercenary>();
					popupNewMercenary.set_key(merIndex);
				}
			}
		}
		
		// Waits until no popup is open, such as the new-mercenary popup, before showing the win
		// popup.
		while (PopupManager.instance().curPopup != null)
		{
			yield return null;
		}
		m_scenePlay.show_popup("popupWin", true, false);

		Analytics.CustomEvent("WinLevel", new Dictionary<string, object>
		{
			{"level", m_idStageLevel},
			{"star", m_cntClearStar},
			{"cur_life", m_curGameLife},
			{"cur_gold", m_curGameGold},
		});
	}

	/// <summary>
	/// End buttons and splines are shown and hidden together.
	/// </summary>
	void show_hon_path(bool _show)
	{
		for(int i = 0; i < m_listEnd.Count; i++)
		{
			m_listEnd[i].gameObject.SetActive(_show);
		}

		for(int i = 0; i < m_listSpline.Count; i++)
		{
			m_listSpline[i].gameObject.SetActive(_show);
		}
	}
	
	//아이템 눌러주시오
    public void on_btn_add_gold_item()
    {
        // Every item button works the same way: tapping it with no action pending enters its touch
        // mode, and tapping while any mode is pending cancels that mode instead.
        if (get_touch_mode() == E_WAIT_TOUCH.EWAIT_NONE)
        {
            set_touch_mode(E_WAIT_TOUCH.EWAIT_ADD_GOLD);
        }
        else
        {
            on_touch_cancel();
        }
    }

    public void on_btn_add_gold_item_cancel()
    {
        on_touch_cancel();
    }
    
    public void on_btn_add_life_item()
    {
        if (get_touch_mode() == E_WAIT_TOUCH.EWAIT_NONE) {
            set_touch_mode(E_WAIT_TOUCH.EWAIT_ADD_LIFE);

        }
        else
        {
            on_touch_cancel();
        }
    }

    public void on_btn_add_gold_life_cancel()
    {
        on_touch_cancel();
    }

    public void on_btn_freeze_all()
    {
        if (get_touch_mode() == E_WAIT_TOUCH.EWAIT_NONE)
        {
            set_touch_mode(E_WAIT_TOUCH.EWAIT_FREEZE);

        }
        else
        {
            on_touch_cancel();
        }
    }


    public void on_btn_freeze_cancel()
    {
        on_touch_cancel();
    }

    public void on_btn_small_bomb_item()
    {
        if (get_touch_mode() == E_WAIT_TOUCH.EWAIT_NONE)
        {
			set_touch_mode(E_WAIT_TOUCH.EWAIT_SMALL_BOMB);

        }
        else
        {
            on_touch_cancel();
        }
    }

    public void on_btn_small_bomb_cancel()
    {
        on_touch_cancel();
    }


    public void on_btn_big_bomb_item()
    {
        if (get_touch_mode() == E_WAIT_TOUCH.EWAIT_NONE)
        {
            set_touch_mode(E_WAIT_TOUCH.EWAIT_BIG_BOMB);

        }
        else
        {
            on_touch_cancel();
        }
    }


    public void on_btn_big_bomb_cancel()
    {
        on_touch_cancel();
    }

    public void on_btn_super_bomb_item()
    {
        if (get_touch_mode() == E_WAIT_TOUCH.EWAIT_NONE)
        {
            set_touch_mode(E_WAIT_TOUCH.EWAIT_SUPER_BOMB);

        }
        else
        {
            on_touch_cancel();
        }
    }

    public void on_btn_super_bomb_cancel()
    {
        on_touch_cancel();
    }

    public void on_btn_mega_bomb_item()
    {
        if (get_touch_mode() == E_WAIT_TOUCH.EWAIT_NONE)
        {
            set_touch_mode(E_WAIT_TOUCH.EWAIT_MEGA_BOMB);

        }
        else
        {
            on_touch_cancel();
        }
    }


    public void on_btn_mega_bomb_cancel()
    {
        on_touch_cancel();
    }
    // *** 아이템 처리 함수

    public E_WAIT_TOUCH get_touch_mode()
	{
		return m_touchMode;
	}

	/// <summary>
	/// EWAIT_NONE re-enables the site buttons; every other mode disables them so the next tap
	/// reaches onTouchEnded instead of a tower site.
	/// </summary>
	public void set_touch_mode(E_WAIT_TOUCH mode)
	{
		m_touchMode = mode;
		switch (mode)
		{
			case E_WAIT_TOUCH.EWAIT_NONE:
				enable_ui_touch_for_skill(true);
				break;
			case E_WAIT_TOUCH.EWAIT_SUMMON_MERCENARY:
			case E_WAIT_TOUCH.EWAIT_THUNDERBOLT:
			case E_WAIT_TOUCH.EWAIT_HERO_MOVE:
			case E_WAIT_TOUCH.EWAIT_HERO_ACTIVE:
			case E_WAIT_TOUCH.EWAIT_HERO2_MOVE:
			case E_WAIT_TOUCH.EWAIT_HERO2_ACTIVE:
            case E_WAIT_TOUCH.EWAIT_ADD_GOLD:
            case E_WAIT_TOUCH.EWAIT_ADD_LIFE:
            case E_WAIT_TOUCH.EWAIT_FREEZE:
            case E_WAIT_TOUCH.EWAIT_BIG_BOMB:
            case E_WAIT_TOUCH.EWAIT_SUPER_BOMB:
            case E_WAIT_TOUCH.EWAIT_MEGA_BOMB:
			case E_WAIT_TOUCH.EWAIT_RESET_BARRACK_POS:
			default:
				enable_ui_touch_for_skill(false);
				break;
		}
	}
	
	public void enable_ui_touch_for_skill(bool bEnable)
	{
		for (int i = 0; i < m_arrBtnSites.Length; i++)
			m_arrBtnSites[i].interactable = bEnable;
	}

    /// <summary>
    /// Undoes the pending mode: slot and hero modes call their ScenePlay cancel, a barrack cancels
    /// its standby reset, and items clear the working flag and send finish_use_item. The mode then
    /// returns to none.
    /// </summary>
    public void on_touch_cancel()
    {
        switch (m_touchMode)
        {
            case E_WAIT_TOUCH.EWAIT_SUMMON_MERCENARY:
                m_scenePlay.on_socket1_x();
                break;
            case E_WAIT_TOUCH.EWAIT_THUNDERBOLT:
                m_scenePlay.on_socket2_x();
                break;
            case E_WAIT_TOUCH.EWAIT_RESET_BARRACK_POS:
                if(m_curTower != null)
				{
					var barrack = m_curTower.GetComponent<BarrackTower>();
					if(barrack != null)
					{
						barrack.on_cancel_reset_stand_by_pos();
					}
				}
                break;
			case E_WAIT_TOUCH.EWAIT_HERO_MOVE:
				m_scenePlay.on_hero_move_cancel();
				break;
			case E_WAIT_TOUCH.EWAIT_HERO_ACTIVE:
				m_scenePlay.on_hero_active_cancel();
				break;
			case E_WAIT_TOUCH.EWAIT_HERO2_MOVE:
				m_scenePlay.on_hero2_move_cancel();
				break;
			case E_WAIT_TOUCH.EWAIT_HERO2_ACTIVE:
				m_scenePlay.on_hero2_active_cancel();
				break;
            case E_WAIT_TOUCH.EWAIT_ADD_GOLD:
                m_isItemWorking = false;
                gameObject.SendMessage("finish_use_item");
                break;
            case E_WAIT_TOUCH.EWAIT_ADD_LIFE:
                m_isItemWorking = false;
                gameObject.SendMessage("finish_use_item");
                break;
            case E_WAIT_TOUCH.EWAIT_FREEZE:
                m_isItemWorking = false;
                gameObject.SendMessage("finish_use_item");
                break;
            case E_WAIT_TOUCH.EWAIT_SMALL_BOMB:
                m_isItemWorking = false;
                gameObject.SendMessage("finish_use_item");
                break;
            case E_WAIT_TOUCH.EWAIT_BIG_BOMB:
                m_isItemWorking = false;
                gameObject.SendMessage("finish_use_item");
                break;
            case E_WAIT_TOUCH.EWAIT_SUPER_BOMB:
                m_isItemWorking = false;
                gameObject.SendMessage("finish_use_item");
                break;
            case E_WAIT_TOUCH.EWAIT_MEGA_BOMB:
                m_isItemWorking = false;
                gameObject.SendMessage("finish_use_item");
                break;
        }

        set_touch_mode(E_WAIT_TOUCH.EWAIT_NONE);
    }
    
    public void onTouchBegan(Vector2 vClicked)
	{
	}

	/// <summary>
	/// Converts the tap into battle-local space. Each mode decides whether the tap completes the
	/// action; most reset the mode afterward.
	/// </summary>
	public void onTouchEnded(Vector2 vClicked)
	{
		if(s_isGameOver)
			return;

		Vector2 vLocal = local_position(vClicked);
		switch (m_touchMode)
		{
			case E_WAIT_TOUCH.EWAIT_SUMMON_MERCENARY:
				Image imgMercenary = m_scenePlay.m_btnSlot1.Find("imgProg").GetComponent<Image>();
				// The summon and thunder slots act only when their cooldown fill has fully
				// drained; otherwise the tap is ignored and the mode stays pending.
				if (imgMercenary.fillAmount <= Mathf.Epsilon) {
                    TutorialProc.instance().hide();
                    StartCoroutine(co_summon_mercenary(vLocal));
					m_scenePlay.regen_slot1(false);
					set_touch_mode(E_WAIT_TOUCH.EWAIT_NONE);
				}
				break;
			case E_WAIT_TOUCH.EWAIT_THUNDERBOLT:
				Image imgMeteor = m_scenePlay.m_btnSlot2.Find("imgProg").GetComponent<Image>();
				if (imgMeteor.fillAmount <= Mathf.Epsilon)
				{
                    TutorialProc.instance().hide();
                    StartCoroutine(co_fire_thunderbolt(vLocal));
					m_scenePlay.regen_slot2();
					set_touch_mode(E_WAIT_TOUCH.EWAIT_NONE);
				}
				break;
			case E_WAIT_TOUCH.EWAIT_RESET_BARRACK_POS:
				// A rejected standby position plays an error sound and keeps the mode so the
				// player can tap again.
				if (null != m_curTower && m_curTower.GetComponent<BarrackTower>().reset_stand_by_pos(vLocal))
				{
					SoundPool.instance().play_sound("ingame_tower_1", null, 1f);
					set_touch_mode(E_WAIT_TOUCH.EWAIT_NONE);
				}
				else
				{
					SoundPool.instance().play_sound("error", null, 1f);
				}
				break;
			case E_WAIT_TOUCH.EWAIT_HERO_MOVE:
				if(m_curHero == null)
				{
					set_touch_mode(E_WAIT_TOUCH.EWAIT_NONE);
					return;
				}
				
				HeroProc heroProc = m_curHero.GetComponent<HeroProc>();
				if(heroProc.is_dead())
				{
					m_scenePlay.on_hero_move_cancel();
					set_touch_mode(E_WAIT_TOUCH.EWAIT_NONE);
					return;
				}
				
				Vector3 vClicked3 = vClicked;
				for (int i = 0; i < m_arrBtnSites.Length; i++)
				{
					// A tap inside any site button's rect is refused with a sound and keeps the
					// mode, so heroes cannot be sent onto tower sites.
					if( m_arrBtnSites[i].GetComponent<RectTransform>().rect.Contains(vClicked3 - m_arrBtnSites[i].transform.position))
					{
						SoundPool.instance().play_sound("arrow_miss", null, 1f);
						return;
					}
				}

				heroProc.move_to_stand_by_pos(vLocal);
				SoundPool.instance().play_sound("ingame_tower_1", null, 1f);
				GameObject objEffect = PrefabPool.instance().pop_unit("EFF_Click", "prefab", "/Effect/");
				objEffect.transform.localPosition = vLocal;
				objEffect.SetActive(true);
				PrefabPool.instance().return_to_pool("EFF_Click", objEffect, 1f);

				m_scenePlay.on_hero_move_cancel();
				set_touch_mode(E_WAIT_TOUCH.EWAIT_NONE);
				break;
			case E_WAIT_TOUCH.EWAIT_HERO_ACTIVE:
				if(m_curHero == null)
				{
					set_touch_mode(E_WAIT_TOUCH.EWAIT_NONE);
					return;
				}
				
				HeroProc heroProc2 = m_curHero.GetComponent<HeroProc>();
				if(heroProc2.is_dead())
				{
					m_scenePlay.on_btn_hero_active_cancel();
					set_touch_mode(E_WAIT_TOUCH.EWAIT_NONE);
					return;
				}

				// On success the hero's skill cooldown restarts; on failure the skill selection is
				// cancelled. In both cases the mode resets.
				if(heroProc2.active_skill(vLocal))
				{
					SoundPool.instance().play_sound("arrow_miss", null, 1f);
					GameObject objEffect2 = PrefabPool.instance().pop_unit("EFF_Click", "prefab", "/Effect/");
					objEffect2.transform.localPosition = vLocal;
					objEffect2.SetActive(true);
					PrefabPool.instance().return_to_pool("EFF_Click", objEffect2, 1f);
					m_scenePlay.regen_hero_active();
				}
				else
				{
					SoundPool.instance().play_sound("error", null, 1f);
					m_scenePlay.on_btn_hero_active_cancel();
				}

				set_touch_mode(E_WAIT_TOUCH.EWAIT_NONE);
				break;
			case E_WAIT_TOUCH.EWAIT_HERO2_MOVE:
				if(m_curHero2 == null)
				{
					set_touch_mode(E_WAIT_TOUCH.EWAIT_NONE);
					return;
				}
				
				HeroProc heroProc3 = m_curHero2.GetComponent<HeroProc>();
				if(heroProc3.is_dead())
				{
					m_scenePlay.on_btn_hero2_move_cancel();
					set_touch_mode(E_WAIT_TOUCH.EWAIT_NONE);
					return;
				}
				
				Vector3 vClicked32 = vClicked;
				for (int i = 0; i < m_arrBtnSites.Length; i++)
				{
					if( m_arrBtnSites[i].GetComponent<RectTransform>().rect.Contains(vClicked32 - m_arrBtnSites[i].transform.position))
					{
						SoundPool.instance().play_sound("arrow_miss", null, 1f);
						return;
					}
				}

				heroProc3.move_to_stand_by_pos(vLocal);
				SoundPool.instance().play_sound("ingame_tower_1", null, 1f);
				GameObject objEffect22 = PrefabPool.instance().pop_unit("EFF_Click", "prefab", "/Effect/");
				objEffect22.transform.localPosition = vLocal;
				objEffect22.SetActive(true);
				PrefabPool.instance().return_to_pool("EFF_Click", objEffect22, 1f);

				m_scenePlay.on_btn_hero2_move_cancel();
				set_touch_mode(E_WAIT_TOUCH.EWAIT_NONE);
				break;
			case E_WAIT_TOUCH.EWAIT_HERO2_ACTIVE:
				if(m_curHero2 == null)
				{
					set_touch_mode(E_WAIT_TOUCH.EWAIT_NONE);
					return;
				}
				
				HeroProc heroProc4 = m_curHero2.GetComponent<HeroProc>();
				if(heroProc4.is_dead())
				{
					m_scenePlay.on_btn_hero2_active_cancel();
					set_touch_mode(E_WAIT_TOUCH.EWAIT_NONE);
					return;
				}

				if(heroProc4.active_skill(vLocal))
				{
					SoundPool.instance().play_sound("arrow_miss", null, 1f);
					GameObject objEffect4 = PrefabPool.instance().pop_unit("EFF_Click", "prefab", "/Effect/");
					objEffect4.transform.localPosition = vLocal;
					objEffect4.SetActive(true);
					PrefabPool.instance().return_to_pool("EFF_Click", objEffect4, 1f);
					m_scenePlay.regen_hero2_active();
				}
				else
				{
					SoundPool.instance().play_sound("error", null, 1f);
					m_scenePlay.on_btn_hero2_active_cancel();
				}

				set_touch_mode(E_WAIT_TOUCH.EWAIT_NONE);
				break;
            case E_WAIT_TOUCH.EWAIT_ADD_GOLD:
                GameObject objEffectA = PrefabPool.instance().pop_unit("EFF_Click", "prefab", "/Effect/");
                objEffectA.transform.localPosition = vLocal;
                objEffectA.SetActive(true);
                PrefabPool.instance().return_to_pool("EFF_Click", objEffectA, 1f);

                // Gold and life items consume one item and save it. The amount is the item's
                // fValue, shown as floating text and added through the coin animation.
                _ItemInfo itemInfo = ItemInfoLoader.instance().find_item_by_id((int)E_ITEM.ADD_GOLD, "InGame");
                GameObject objText = PrefabPool.instance().pop_unit("Text_Gold", "s_play", "/Prefabs/");
				objText.transform.DOKill();
                objText.transform.localPosition = vLocal;
				objText.GetComponent<Text>().text = "+" + itemInfo.fValue;
				objText.GetComponent<Text>().color = Color.green;
                objText.SetActive(true);
                objText.transform.DOLocalMoveY(vLocal.y + 90f, 2f);
                PrefabPool.instance().return_to_pool("Text_Gold", objText, 2.0f);
                
				StartCoroutine(co_add_gold_from_world((int)itemInfo.fValue, vClicked, 0f, 70f));

				DataManager.instance().m_userData.delete_item((int)E_ITEM.ADD_GOLD, "InGame", 1);
                DataManager.instance().save_etc_data1();
                m_isItemWorking = false;
                gameObject.SendMessage("finish_use_item");

				Analytics.CustomEvent("UseItem", new Dictionary<string, object>
				{
					{"level", m_idStageLevel},
					{"name", "AddGold"},
					{"cur_idx_wave", m_idxCurWave},
				});

				m_scenePlay.check_close_slot();
                set_touch_mode(E_WAIT_TOUCH.EWAIT_NONE);
                break;

            case E_WAIT_TOUCH.EWAIT_ADD_LIFE:
                GameObject objEffectB = PrefabPool.instance().pop_unit("EFF_Click", "prefab", "/Effect/");
                objEffectB.transform.localPosition = vLocal;
                objEffectB.SetActive(true);
                PrefabPool.instance().return_to_pool("EFF_Click", objEffectB, 1f);

                _ItemInfo itemInfo2 = ItemInfoLoader.instance().find_item_by_id((int)E_ITEM.ADD_LIFE, "InGame");
                int num = (int) itemInfo2.fValue;
                GameObject objText2 = PrefabPool.instance().pop_unit("Text_Gold", "s_play", "/Prefabs/");
				objText2.transform.DOKill();
                objText2.transform.localPosition = vLocal;
                objText2.GetComponent<Text>().text = "+" + num;
                objText2.GetComponent<Text>().color = Color.red;
                objText2.SetActive(true);
                objText2.transform.DOLocalMoveY(vLocal.y + 90f, 2f);
                PrefabPool.instance().return_to_pool("Text_Gold", objText2, 2.0f);

				StartCoroutine(m_scenePlay.co_add_life_with_item(num));
                SoundPool.instance().play_sound("gold_charged", null, 1.0f);

                DataManager.instance().m_userData.delete_item((int)E_ITEM.ADD_LIFE, "InGame", 1);
                DataManager.instance().save_etc_data1();
                m_isItemWorking = false;
                gameObject.SendMessage("finish_use_item");

				Analytics.CustomEvent("UseItem", new Dictionary<string, object>
				{
					{"level", m_idStageLevel},
					{"name", "AddLife"},
					{"cur_life", m_curGameLife},
					{"cur_idx_wave", m_idxCurWave},
				});

				m_scenePlay.check_close_slot();
                set_touch_mode(E_WAIT_TOUCH.EWAIT_NONE);
                break;

            case E_WAIT_TOUCH.EWAIT_FREEZE:
                // Freeze keeps m_isItemWorking true for its whole duration. The item is consumed
                // right away, and cb_finish_freeze ends the effect after fValue seconds on a menu
                // tween scaled by the speed at the moment of use.
                m_isItemWorking = true;
                DataManager.instance().m_userData.delete_item((int)E_ITEM.FREEZE_ALL, "InGame", 1);
                DataManager.instance().save_etc_data1();
                gameObject.SendMessage("finish_use_item");
                
				freeze(true);

                _ItemInfo itemInfoFrz = ItemInfoLoader.instance().find_item_by_id((int)E_ITEM.FREEZE_ALL, "InGame");
                float fTime = (float) itemInfoFrz.fValue;
                var tween = DOVirtual.DelayedCall(fTime, () => cb_finish_freeze(), false).SetId(m_tagMenu);
				tween.timeScale = get_game_speed();

               	Analytics.CustomEvent("UseItem", new Dictionary<string, object>
				{
					{"level", m_idStageLevel},
					{"name", "Freezer"},
					{"cur_idx_wave", m_idxCurWave},
				});
				
				m_scenePlay.check_close_slot();
				set_touch_mode(E_WAIT_TOUCH.EWAIT_NONE);
				break;

            case E_WAIT_TOUCH.EWAIT_SMALL_BOMB:
	            // The small and big bombs share co_fire_big_bomb, differing only in the item id
	            // whose values set damage and radius.
	            StartCoroutine(co_fire_big_bomb((int)E_ITEM.BOMB_ALL5, vLocal));
		        Analytics.CustomEvent("UseItem", new Dictionary<string, object>
		        {
			        {"level", m_idStageLevel},
			        {"name", "SmallBomb"},
			        {"cur_idx_wave", m_idxCurWave},
		        });
		        DataManager.instance().m_userData.delete_item((int)E_ITEM.BOMB_ALL5, "InGame", 1);
		        DataManager.instance().save_etc_data1();
		        m_isItemWorking = false;
		        gameObject.SendMessage("finish_use_item");
		        
				m_scenePlay.check_close_slot();
                set_touch_mode(E_WAIT_TOUCH.EWAIT_NONE);
                break;

	        case E_WAIT_TOUCH.EWAIT_BIG_BOMB:
				StartCoroutine(co_fire_big_bomb((int)E_ITEM.BOMB_ALL, vLocal));
		        Analytics.CustomEvent("UseItem", new Dictionary<string, object>
		        {
			        {"level", m_idStageLevel},
			        {"name", "BigBomb"},
			        {"cur_idx_wave", m_idxCurWave},
		        });
		        DataManager.instance().m_userData.delete_item((int)E_ITEM.BOMB_ALL, "InGame", 1);
		        DataManager.instance().save_etc_data1();
		        m_isItemWorking = false;
		        gameObject.SendMessage("finish_use_item");
                
				m_scenePlay.check_close_slot();
                set_touch_mode(E_WAIT_TOUCH.EWAIT_NONE);
                break;

            case E_WAIT_TOUCH.EWAIT_SUPER_BOMB:
				StartCoroutine(co_fire_super_bomb((int)E_ITEM.SUPER_BOMB, vLocal));
                Analytics.CustomEvent("UseItem", new Dictionary<string, object>
                {
                    {"level", m_idStageLevel},
                    {"name", "SuperBomb"},
					{"cur_idx_wave", m_idxCurWave},
                });
                DataManager.instance().m_userData.delete_item((int)E_ITEM.SUPER_BOMB, "InGame", 1);
                DataManager.instance().save_etc_data1();
                m_isItemWorking = false;
                gameObject.SendMessage("finish_use_item");
                
				m_scenePlay.check_close_slot();
                set_touch_mode(E_WAIT_TOUCH.EWAIT_NONE);
                break;

            case E_WAIT_TOUCH.EWAIT_MEGA_BOMB:
				StartCoroutine(co_fire_mega_bomb((int)E_ITEM.MEGA_BOMB));
                Analytics.CustomEvent("UseItem", new Dictionary<string, object>
                {
                    {"level", m_idStageLevel},
                    {"name", "MegaBomb"},
					{"cur_idx_wave", m_idxCurWave},
                });
                DataManager.instance().m_userData.delete_item((int)E_ITEM.MEGA_BOMB, "InGame", 1);
                DataManager.instance().save_etc_data1();
                m_isItemWorking = false;
                gameObject.SendMessage("finish_use_item");
                
				m_scenePlay.check_close_slot();
                set_touch_mode(E_WAIT_TOUCH.EWAIT_NONE);
                break;
        }
    }
	
	/// <summary>
	/// Flies the summon effect in an arc from a point off to the side and waits for it to land
	/// before any mercenary appears.
	/// </summary>
	IEnumerator co_summon_mercenary(Vector2 vSummonPos)
	{
		yield return StartCoroutine(co_wait_for_time(0f));

		GameObject	effSummon = PrefabPool.instance().pop_unit("EFF_SummonMercenary", "avatar", "/Warrior/");
		effSummon.transform.SetParent(m_rootBattle, false);

		effSummon.transform.localPosition = vSummonPos;
		effSummon.SetActive(true);

		var spine = effSummon.GetComponent<Spine.Unity.SkeletonAnimation>();
		spine.state.SetAnimation(0, "enter", true);

		var mesh = effSummon.GetComponent<MeshRenderer>();
		mesh.sortingLayerName = "Bullet";
		SoundPool.instance().play_sound("tower_build_2-1", null, 1f);
		
		effSummon.transform.DOKill();

		float fFlyTime = 1.0f;
		// Targets right of the world origin are approached from a point converted from (-650,
		// -100), and others from one converted from (650, -100).
		Vector3 vFrom = 0.0f < world_position(vSummonPos).x ? local_position(new Vector3(-650, -100)) : local_position(new Vector3(650, -100));
		float fMid = 0.5f;
		float fHeight = 30.0f;
		// The arc's middle point rises by 30 plus 0.3 times the flight distance, capped at a local
		// y of 290. Example: a distance of 400 raises it by 150.
		float fDistOffset = 0.3f * Vector2.Distance(vFrom, vSummonPos);

		Vector3[] arrPoints = new Vector3[3];
		arrPoints[0] = vFrom;
		arrPoints[2] = vSummonPos;
		arrPoints[1] = Vector3.Lerp(arrPoints[0], arrPoints[2], fMid);

		arrPoints[1] = new Vector3(arrPoints[1].x, arrPoints[1].y + fHeight + fDistOffset);
		float limit = 290f;
		if (arrPoints[1].y > limit) arrPoints[1].y = limit;
		
		effSummon.transform.localScale = new Vector3(100, 100);
		effSummon.transform.DOScale(new Vector3(40, 40), fFlyTime).SetEase(Ease.Linear).timeScale = get_game_speed();

		effSummon.transform.localPosition = arrPoints[0];
		effSummon.transform.DOLocalPath(arrPoints, fFlyTime, PathType.CatmullRom, PathMode.TopDown2D).SetEase(Ease.Linear).timeScale = get_game_speed();

		yield return StartCoroutine(co_wait_for_time(fFlyTime));
		
		mesh.sortingLayerName = "Default";
		spine.state.SetAnimation(0, "hit", false);
		PrefabPool.instance().return_to_pool("EFF_SummonMercenary", effSummon.gameObject, 1f);

	    // The summon count and lifetime come from the chosen mercenary's data. Two or three are
	    // placed at fixed offsets of 30 units, 0.1 seconds apart; any other count places one.
	    string strId = "mer" + Globals.instance().firstMercenaryIndex;
	    var mercenary = FighterInfoLoader.instance().get_data(strId);
	    float lifeTime = float.Parse(mercenary.info.dicInfo["life_time"], System.Globalization.CultureInfo.InvariantCulture);
	    int count = int.Parse(mercenary.info.dicInfo["summon_count"]);

	    if (count == 2)
	    {
	        summon_warrior(vSummonPos + new Vector2(-30, -30), lifeTime);
	        yield return StartCoroutine(co_wait_for_time(0.1f));
	        summon_warrior(vSummonPos + new Vector2(30, 30), lifeTime);
	    }
	    else if (count == 3)
	    {
	        summon_warrior(vSummonPos + new Vector2(-30, -30), lifeTime);
	        yield return StartCoroutine(co_wait_for_time(0.1f));
	        summon_warrior(vSummonPos + new Vector2(30, 30), lifeTime);
	        yield return StartCoroutine(co_wait_for_time(0.1f));
	        summon_warrior(vSummonPos + new Vector2(30, -30), lifeTime);
	    }
	    else
	    {
	        summon_warrior(vSummonPos, lifeTime);
	    }
    }

    /// <summary>
    /// Starts the mercenary at the summon point, sends it to stand there and records it in
    /// m_listDeathAngels.
    /// </summary>
    void summon_warrior(Vector2 vSummonPos, float _lifeTime)
    {
        var vClicked = vSummonPos;

        string strKey = "mer" + Globals.instance().firstMercenaryIndex;
        GameObject objMercenary = PrefabPool.instance().pop_unit(strKey, "avatar", "/Warrior/");
        objMercenary.transform.SetParent(m_rootBattle, false);

        objMercenary.GetComponent<MercenaryProc>().init(null, vSummonPos, null, 0, strKey, _lifeTime);
        objMercenary.GetComponent<MercenaryProc>().move_to_stand_by_pos(vClicked);
        m_listDeathAngels.Add(objMercenary);
    }

    /// <summary>
    /// After the bolt effect and 0.25 seconds, hits every valid monster in range. Range is 100 * (1
    /// + P) + A and damage is 180 * (1 + P) + A; with a P of 0.2 and an A of 10, damage is 226.
    /// </summary>
    IEnumerator co_fire_thunderbolt(Vector2 vTargetPos)
	{
		yield return StartCoroutine(co_wait_for_time(0f));

		GameObject objEff = PrefabPool.instance().pop_unit("Skill_ThunderBolt", "prefab", "/Skill/");
        objEff.transform.SetParent(m_rootBattle, false);
		objEff.transform.localPosition = vTargetPos;
		objEff.SetActive(true);
		SoundPool.instance().play_sound("ingame_effect_skill_3-2", null, 1.0f);
		PrefabPool.instance().return_to_pool("Skill_ThunderBolt", objEff, 2.0f);

		yield return StartCoroutine(co_wait_for_time(0.25f));

        float fRange = 100f;
        fRange += fRange * m_meteorRangeP + m_meteorRangeA;
		float fDamage = 180f;
        fDamage += fDamage * m_meteorDamageP + m_meteorDamageA;
		for (int i = 0; i < MonProc.s_listMonster.Count; i++)
		{
			if(false == Agent.is_valid(MonProc.s_listMonster[i]))
				continue;

			float fDist = Vector2.Distance(MonProc.s_listMonster[i].transform.localPosition, vTargetPos);
			if (fRange > fDist)
			{
			    if (m_meteorStun > 0f)
			    {
			        MonProc.s_listMonster[i].StartCoroutine(MonProc.s_listMonster[i].co_stun(m_meteorStun));
			    }
				MonProc.s_listMonster[i].damage(null, fDamage, KgUnit.eTowerType.eTYPE_NONE);
				// Yields a frame after each hit, spreading the damage over several frames.
				yield return null;
			}
		}
	}

	/// <summary>
	/// Freezing stops every valid monster, scales spawn tweens to 0.001 and pauses the
	/// disabled-image tweens on start buttons. Unfreezing reverses each step, and its cancel call
	/// also resets the touch mode.
	/// </summary>
	void freeze(bool isFreeze)
	{
		m_isFreezing = isFreeze;
		if(isFreeze)
		{
			for (int i = 0; i < MonProc.s_listMonster.Count; i++)
			{
				if(Agent.is_valid(MonProc.s_listMonster[i]))
					MonProc.s_listMonster[i].GetComponent<MonProc>().freeze();
			}
            
			// A tiny scale is used instead of killing the tweens, so pending spawns resume where
			// they were after the freeze.
			Helper.tween_time_scale(m_tagCallMon, 0.001f);

			for(int i = 0; i < m_listStart.Count; i++)
			{
				Image imgDisable = m_listStart[i].transform.Find("imgDisabled").GetComponent<Image>();
				imgDisable.DOPause();
			}
		}
		else
		{
			on_btn_freeze_cancel();
			for (int i = 0; i < MonProc.s_listMonster.Count; i++)
			{
				if(Agent.is_valid(MonProc.s_listMonster[i]))
					MonProc.s_listMonster[i].GetComponent<MonProc>().un_freeze();
			}
			Helper.tween_time_scale(m_tagCallMon, s_curGameSpeed);

			for(int i = 0; i < m_listStart.Count; i++)
			{
				Image imgDisable = m_listStart[i].transform.Find("imgDisabled").GetComponent<Image>();
				imgDisable.DOPlay();
			}
		}
	}

	/// <summary>
	/// Returns the touch mode to none before unfreezing, so the cancel inside freeze(false) finds
	/// no pending mode.
	/// </summary>
	void cb_finish_freeze()
	{
		set_touch_mode(E_WAIT_TOUCH.EWAIT_NONE);
		m_isItemWorking = false;
		gameObject.SendMessage("finish_use_item");
		
		freeze(false);
	}
    
    /// <summary>
    /// Uses the same arc flight as the mercenary summon, then after 0.25 seconds leaves a crack.
    /// Living, attackable monsters within the item's fValue2 radius take fValue damage with no
    /// falloff.
    /// </summary>
    IEnumerator co_fire_big_bomb(int idItem, Vector2 vTargetPos)
    {
        yield return StartCoroutine(co_wait_for_time(0f));
        
        GameObject		effSummon = PrefabPool.instance().pop_unit("EFF_SummonMercenary", "avatar", "/Warrior/");
        effSummon.transform.SetParent(m_rootBattle, false);
        effSummon.transform.localPosition = vTargetPos;
        effSummon.SetActive(true);
        var spine = effSummon.GetComponent<Spine.Unity.SkeletonAnimation>();
        spine.state.SetAnimation(0, "enter", true);
        var mesh = effSummon.GetComponent<MeshRenderer>();
        mesh.sortingLayerName = "Bullet";
        
        effSummon.transform.DOKill();
        
        float fFlyTime = 1.0f;
        Vector3 vFrom = 0.0f < world_position(vTargetPos).x ? local_position(new Vector3(-650, -100)) : local_position(new Vector3(650, -100));
        float fMid = 0.5f;
        float fHeight = 30.0f;
        float fDistOffset = 0.3f * Vector2.Distance(vFrom, vTargetPos);
        
        Vector3[] arrPoints = new Vector3[3];
        arrPoints[0] = vFrom;
        arrPoints[2] = vTargetPos;
        arrPoints[1] = Vector3.Lerp(arrPoints[0], arrPoints[2], fMid);
        
        arrPoints[1] = new Vector3(arrPoints[1].x, arrPoints[1].y + fHeight + fDistOffset);
        float limit = 290f;
        if (arrPoints[1].y > limit) arrPoints[1].y = limit;
        
        effSummon.transform.localScale = new Vector3(100, 100);
        effSummon.transform.DOScale(new Vector3(40, 40), fFlyTime).SetEase(Ease.Linear).timeScale = get_game_speed();
        
        effSummon.transform.localPosition = arrPoints[0];
        effSummon.transform.DOLocalPath(arrPoints, fFlyTime, PathType.CatmullRom, PathMode.TopDown2D).SetEase(Ease.Linear).timeScale = get_game_speed();
        
        yield return StartCoroutine(co_wait_for_time(fFlyTime));
        
        mesh.sortingLayerName = "Default";
        spine.state.SetAnimation(0, "hit", false);
        PrefabPool.instance().return_to_pool("EFF_SummonMercenary", effSummon.gameObject, 1f);

        yield return StartCoroutine(co_wait_for_time(0.25f));

		GameObject mark = PrefabPool.instance().pop_unit("Eff_Cannon_Crack", "prefab", "/Effect/");
		mark.transform.localPosition = vTargetPos;
		mark.SetActive(true);
		PrefabPool.instance().return_to_pool("Eff_Cannon_Crack", mark, 3f);

        _ItemInfo oItem = ItemInfoLoader.instance().find_item_by_id(idItem, "InGame");
        float fDamage = (float) oItem.fValue;
        float radius = (float) oItem.fValue2;
		for (int i = 0; i < MonProc.s_listMonster.Count; i++)
		{
			MonProc monster = MonProc.s_listMonster[i];
            if (monster == null)
                continue;

		    float dist = Vector2.Distance(monster.transform.localPosition, vTargetPos);
		    if (false == monster.is_dead() && false == monster.m_isUnAttackable && radius > dist)
		    {
		        monster.damage(null, fDamage, KgUnit.eTowerType.eTYPE_CANNON);
		    }
        }
    }
    
    /// <summary>
    /// Drops eight bombs from 400 units above random points within -100 to 99 in x and -50 to 49 in
    /// y of the target, spaced 0.15 to 0.35 seconds apart.
    /// </summary>
    IEnumerator co_fire_super_bomb(int idItem, Vector2 vTargetPos)
    {
        yield return StartCoroutine(co_wait_for_time(0f));
        
        _ItemInfo oItem = ItemInfoLoader.instance().find_item_by_id(idItem, "InGame");
        float fDamage = (float)oItem.fValue;
        int cntSuperBomb = 8;
        for (int i = 0; i < cntSuperBomb; i++)
        {
            BltBomb oBomb = PrefabPool.instance().pop_unit("blt_bomb_6", "prefab", "/Bullet/").GetComponent<BltBomb>();
			Vector3 vTo = vTargetPos + new Vector2(Random.Range(-100, 100), Random.Range(-50, 50));
            oBomb.fire_direct(2, vTo + new Vector3(0, 400f),  vTo, fDamage);
            
            float fDelay = Random.Range(0.15f, 0.35f);
            yield return StartCoroutine(co_wait_for_time(fDelay));
        }
    }
    
    /// <summary>
    /// Shows the mega-bomb image, lowers it, shakes it and then the scene, about 5.5 seconds of
    /// game time in all. It then deals fValue damage to every valid monster regardless of distance
    /// and restores the image's position.
    /// </summary>
    IEnumerator co_fire_mega_bomb(int idItem)
    {
        yield return StartCoroutine(co_wait_for_time(0f));
        
        _ItemInfo oItem = ItemInfoLoader.instance().find_item_by_id(idItem, "InGame");
        float fDamage = (float)oItem.fValue;
        Vector3 vOrgPos = m_btnMegaBomb.position;
        m_btnMegaBomb.gameObject.SetActive(true);

        m_btnMegaBomb.GetComponent<Image>().DOFade(0.4f, 0.2f);
        yield return StartCoroutine(co_wait_for_time(1f));

        var tween = m_btnMegaBomb.DOLocalMoveY(0, 1.5f);
        tween.timeScale = get_game_speed();
        yield return StartCoroutine(co_wait_for_time(1.5f));

        m_btnMegaBomb.DOShakePosition(1f, 10f, 10);
        yield return StartCoroutine(co_wait_for_time(1f));
        m_scene.transform.DOShakePosition(1.2f, 30, 10);
        yield return StartCoroutine(co_wait_for_time(1f));
        m_btnMegaBomb.GetComponent<Image>().DOFade(0f, 0.2f);
        
        for (int i = 0; i < MonProc.s_listMonster.Count; i++)
        {
            if (Agent.is_valid(MonProc.s_listMonster[i]))
            {
                MonProc.s_listMonster[i].damage(null, fDamage, KgUnit.eTowerType.eTYPE_CANNON);
            }
        }
        yield return StartCoroutine(co_wait_for_time(1f));
        m_btnMegaBomb.position = vOrgPos;
        m_btnMegaBomb.gameObject.SetActive(false);
        
        yield return StartCoroutine(co_wait_for_time(2f));
    }
    
    /// <summary>
    /// Fires three arrows per volley from random launch points every 0.1 to 0.2 seconds until
    /// MASS_ARCHER_TIME has elapsed, then returns the touch mode to none.
    /// </summary>
    IEnumerator co_fire_mass_archers(Vector2 vTargetPos)
    {
        yield return StartCoroutine(co_wait_for_time(0f));
        
        float fElTime = 0.0f;
        while (true)
        {
            fire_single_archer(local_position(m_massArcherPoints[UnityEngine.Random.Range(0, m_massArcherPoints.Length)].position), vTargetPos);
            fire_single_archer(local_position(m_massArcherPoints[UnityEngine.Random.Range(0, m_massArcherPoints.Length)].position), vTargetPos);
            fire_single_archer(local_position(m_massArcherPoints[UnityEngine.Random.Range(0, m_massArcherPoints.Length)].position), vTargetPos);
            SoundPool.instance().play_sound("tower2_shoot_1-1", null, 1f);
            
            float fDelay = UnityEngine.Random.Range(0.1f, 0.2f);
            yield return StartCoroutine(co_wait_for_time(fDelay));
            
            fElTime += fDelay;
            if (fElTime >= (float) MASS_ARCHER_TIME)
            {
                break;
            }
        }
        
        set_touch_mode(E_WAIT_TOUCH.EWAIT_NONE);
    }
    
    private void fire_single_archer(Vector2 vFrom, Vector2 vTo)
    {
        float fDispRange = (float)MASS_ARCHER_RADIUS;
        BltArrow oArrow = PrefabPool.instance().pop_unit("blt_arrow_1", "prefab", "/Bullet/").GetComponent<BltArrow>();
        oArrow.m_parent = null;
        // The scatter is chosen separately on each axis, so arrows land within a square of side
        // twice MASS_ARCHER_RADIUS rather than a circle.
        oArrow.fire((float)MASS_ARCHER_DAMAGE, null, vFrom, new Vector2(vTo.x + UnityEngine.Random.Range(-fDispRange, fDispRange), vTo.y + UnityEngine.Random.Range(-fDispRange, fDispRange)), true);
    }
}
