/*
 * Runs the battle screen's UI over a KgGameLogic: Awake sizes screen and camera, Start waits until
 * the logic is awake, and Update routes touches and the Escape key to popups or, as world
 * positions, to the logic. Most buttons cancel any pending touch mode, set a new one on the logic
 * and show an X button that undoes it. Cooldowns are radial fills tweened from 1 to 0 whose
 * completion re-enables the button. Their tweens carry one of four DOTween ids made in Start, so
 * game speed changes and OnDestroy reach them as groups. Hon energy refills from 0 to 10 through
 * chained delayed calls.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;
using System;
using DG.Tweening;
using CodeStage.AntiCheat.ObscuredTypes;
using Spine.Unity;

public class ScenePlay : MonoBehaviour {
    /// <summary>
    /// Item book state, used only by refresh_item_ui: IDLE when no item is selected, SELECTED when
    /// a picked item waits for its target touch, RUNNING when the logic reports the item is
    /// working.
    /// </summary>
    public enum STATE {
        IDLE,
        SELECTED,
        RUNNING
    }

    public KgGameLogic m_logic;

    bool m_bSaveBtnEnabled = false;
    public bool is_save_btn_enabled { get { return m_bSaveBtnEnabled; } }

    public Canvas m_canvas;
    public Canvas m_canvasPopup;
    public PopupQuit m_popupQuit;
    public GameObject m_popupWin;
    public GameObject m_popupLose;
    public PopupTowerBuild m_popupTowerBuild;
    public PopupTowerUpgrade m_popupTowerUpgrade;

    /// <summary>
    /// Optional filter; when set, handle_touch drops touches that fall outside its valid raycast
    /// area.
    /// </summary>
    [HideInInspector]
    public Collider2DRaycastFilter m_collider;

    /// <summary>
    /// Seconds of countdown before the next wave starts by itself; together with the
    /// gold-per-second rate it sets how much calling a wave early pays, see on_btn_start_wave.
    /// </summary>
    public float NEXT_WAVE_PROG_TIME = 20.0f;
    public float INCENTIVE_GOLD_FOR_FAST_CALL_PER_SEC = 3.0f;

    /// <summary>
    /// Popup last opened by show_popup; show_popup forgets it when found inactive, hide_popup
    /// clears it, and adjust_popup_build and refresh_ui act on it.
    /// </summary>
    PopupBase m_curPopup = null;

    public DynamicScrollView m_inventory;
    public Transform m_btnItemBook;
    public Button m_btnPopupX;

    [Header("SLOT1")]
    public Transform m_btnSlot1;
    public Transform m_btnSlot1X;
    [Header("SLOT2")]
    public Transform m_btnSlot2;
    public Transform m_btnSlot2X;
    [Header("HERO1")]
    public Transform m_btnHero1;
    public Transform m_btnHero1X;
    public Transform m_btnActive1;
    public Transform m_btnActive1X;
    public Transform m_btnActive1Root;
    [Header("HERO2")]
    public Transform m_btnHero2;
    public Transform m_btnHero2X;
    public Transform m_btnActive2;
    public Transform m_btnActive2X;
    public Transform m_btnActive2Root;

    public Transform m_btnSummonHon;
    public HonSlot[] m_honSlot;
    public RawImage m_rawPetIcon;
    public Slider m_sliderHonCost;
    public Text m_txtHonCost;
    public SkeletonGraphic m_spineHonCost;

    public SkeletonGraphic m_spineItemBook;

    /// <summary>
    /// Book index of the item picked and waiting or running; -1 means no item is selected.
    /// </summary>
    [HideInInspector]
    public int m_idxCurSelectedItem = -1;

    public Text m_stageLife;
    public Text m_waveCount;
    public Text m_stageDifficulty;
    public Text m_stageTitle;

    public Text m_game_speed;

    /// <summary>
    /// Half the scaled screen height in world units, set in Awake; 360 is the value for a 16:9
    /// screen at width 1280. It bounds popup placement in adjust_popup_build.
    /// </summary>
    int m_halfHeight = 360;

    /// <summary>
    /// Current hon energy, kept between 0 and 10; m_curHonCost holds the cost of the last summon so
    /// a cancel refunds the same amount.
    /// </summary>
    int m_honCost = 0;
    int m_curHonCost = 0;
    /// <summary>
    /// Pending delayed calls of the energy refill chain, kept so a spend or refund can kill them
    /// before restarting the chain.
    /// </summary>
    Tween m_tweenHonCost;
    Tween m_tweenHonCostInc;
    /// <summary>
    /// DOTween ids from KgGameLogic.generate_tween_tag in Start: wave countdowns, menu cooldowns,
    /// and one group per hero skill.
    /// </summary>
    int m_tagStart;
    int m_tagMenu;
    int m_tagActive1;
    int m_tagActive2;

    public Transform[] m_pos1;	// dev
    public Agent m_testAvatar;	// dev

    void Awake() {
        Application.targetFrameRate = Globals.instance().APP_FPS;
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        // Width is fixed at 1280 and height follows the aspect ratio with integer division: a
        // 2340x1080 screen gives 1280*1080/2340 = 590 and m_halfHeight 295, while 1920x1080 gives
        // 720 and 360.
        int minWidth = 1280;
        int minHeight = 1280 * Screen.height / Screen.width;

        Screen.SetResolution(minWidth, minHeight, true);
        m_halfHeight = minHeight / 2;

        // With the orthographic size equal to half the height, one world unit matches one pixel of
        // this 1280-wide resolution, which the fixed ±640 bounds in adjust_popup_build rely on.
        Camera.main.orthographicSize = m_halfHeight;

        var scrollView = GameObject.Find("scene/scroll").transform as RectTransform;
        scrollView.sizeDelta = new Vector2(minWidth, minHeight);

        // The fader fades out over half a second and is then disabled, so it no longer draws over
        // the scene.
        Image imgfader = m_canvasPopup.transform.Find("imgFader").GetComponent<Image>();
        imgfader.DOFade(0, 0.5f)
            .OnComplete(() => { imgfader.enabled = false; });

        // Game speed is restored from Globals before the label shows it.
        KgGameLogic.s_curGameSpeedIndex = Globals.instance().gameSpeed;
        m_game_speed.text = string.Format("X{0}", KgGameLogic.get_speed_index());
    }

    IEnumerator Start() {
        // android drag threshold
        int defaultValue = EventSystem.current.pixelDragThreshold;
        // The drag threshold is scaled to screen density relative to 160 dpi and never drops below
        // the default; a default of 10 at 480 dpi becomes 30.
        EventSystem.current.pixelDragThreshold = Mathf.Max(defaultValue, (int)(defaultValue * Screen.dpi / 160f));

        // Waits one frame at a time until the logic reports it is awake, since every step below
        // reads the logic's data.
        while(true) {
            if(m_logic.is_awaked)
                break;
            yield return null;
        }

        // Tags are made once here; set_update_speed and OnDestroy address the tweens through them,
        // so they must exist before any cooldown starts.
        m_tagStart = KgGameLogic.generate_tween_tag();
        m_tagMenu = KgGameLogic.generate_tween_tag();
        m_tagActive1 = KgGameLogic.generate_tween_tag();
        m_tagActive2 = KgGameLogic.generate_tween_tag();

        // Each hon slot is given the logic's slot count and its own index.
        for(int i = 0; i < m_honSlot.Length; ++i) {
            HonSlot hslot = m_honSlot[i];
            hslot.init((int)m_logic.m_honSoltCount, i);
        }

        m_honCost = 0;
        m_sliderHonCost.value = 0;
        m_txtHonCost.text = "0";

        // The stage title's parent panel starts hidden.
        if(null != m_stageTitle) {
            m_stageTitle.transform.parent.gameObject.SetActive(false);
        }

        // The item book and the top bar are drawn once the logic is ready, then the per-level
        // events start.
        refresh_item_ui();
        refresh_ui();
        StartCoroutine(co_processEvent());
    }

    /// <summary>
    /// Drops every pending selection: the touch mode, both socket X buttons (only where the level
    /// enables summon or thunder), both heroes' move and skill modes, and the picked item. Button
    /// handlers call it before entering a new mode.
    /// </summary>
    public void clear_selected() {
        if(m_logic.get_touch_mode() != KgGameLogic.E_WAIT_TOUCH.EWAIT_NONE) {
            m_logic.on_touch_cancel();
        }
        if(!(bool)m_logic.m_curLevelData.disableSummon)
            on_socket1_x();
        if(!(bool)m_logic.m_curLevelData.disableThunder)
            on_socket2_x();
        on_hero_move_cancel();
        on_hero_active_cancel();
        on_hero2_move_cancel();
        on_hero2_active_cancel();
        release_seleted_item();
    }

    /// <summary>
    /// One-off per-level events: level 1 points the tutorial at site 8 after a second; levels 2 and
    /// 4 show a tower-level notice once, using a PlayerPrefs flag set right after the popup so
    /// later plays skip it.
    /// </summary>
    IEnumerator co_processEvent() {
        switch((int)Globals.instance().m_level) {
        case 1:
            yield return new WaitForSeconds(1f);
            Transform btnSite = m_logic.m_mapCanvas.transform.Find("btnSites/btnSite8");
            TutorialProc.instance().point(btnSite.position, TutorialProc.STEP.BUILD_TOWER, true, true);
            break;
        case 2:
            if(PlayerPrefs.GetInt("noti_towerlevel_2",0) == 0) {
                yield return new WaitForSeconds(0.5f);
                PopupOkCancel.instance().show_msg_popup(string.Format(LocalTextLoader.instance().get_string("TowerOpened"), 2), gameObject, false, "popupTowerLevelNoti");
                PlayerPrefs.SetInt("noti_towerlevel_2", 1);
            }
            break;
        case 4:
            if(PlayerPrefs.GetInt("noti_towerlevel_3", 0) == 0) {
                yield return new WaitForSeconds(0.5f);
                PopupOkCancel.instance().show_msg_popup(string.Format(LocalTextLoader.instance().get_string("TowerOpened"), 3), gameObject, false, "popupTowerLevelNoti");
                PlayerPrefs.SetInt("noti_towerlevel_3", 1);
            }
            break;
        }
    }

    /// <summary>
    /// Keeps a build or upgrade popup on screen: the popup is taken to reach 132 units left and
    /// right, 140 below and 140+16 above its position, checked against ±640 and ±m_halfHeight. With
    /// m_halfHeight 360 and y = 300, 300+156-360 gives an overflow of 96, so the map and the popup
    /// both tween 96 down over half a second.
    /// </summary>
    void adjust_popup_build(Component caller, Vector3 curPos) {
        Vector3 overflow = Vector3.zero;

        if(curPos.y + 140 + 16 > m_halfHeight) {
            overflow.y = curPos.y + 140 + 16 - m_halfHeight;
        }
        else if(curPos.y - 140 < -m_halfHeight) {
            overflow.y = curPos.y - 140 + m_halfHeight;
        }

        if(curPos.x + 132 > 640) {
            overflow.x = curPos.x + 132 - 640;
        }
        else if(curPos.x - 132 < -640) {
            overflow.x = curPos.x - 132 + 640;
        }

        if(overflow.x != 0 || overflow.y != 0) {
            // The map target is clamped by PinchZoom.get_available_pos, so the map can move less
            // than the overflow; the completion handler therefore re-places the popup 16 above the
            // caller, which moved with the map.
            PinchZoom pz = KgGameLogic.instance().m_sceneRoot.GetComponent<PinchZoom>();
            Vector3 mapPos = pz.get_available_pos(pz.transform.parent.InverseTransformPoint(pz.transform.position - overflow));
            pz.transform.DOLocalMove(mapPos, 0.5f);
            m_curPopup.transform.DOLocalMove(m_curPopup.transform.localPosition - overflow, 0.5f)
                    .OnComplete(() => { if(null != m_curPopup) m_curPopup.transform.position = caller.transform.position + new Vector3(0, 16); });
        }
    }

    /// <summary>
    /// Dispatches map clicks by the caller's name: a "btnSite" prefix opens the build popup, a
    /// "btnT" prefix opens the upgrade popup for the tower two levels up, and "btnNone" closes
    /// everything.
    /// </summary>
    public void menu_callback(Component caller) {
        if(Globals.instance().m_level == 1) {
            TutorialProc.instance().hide();
        }

        if(caller.name.IndexOf("btnSite") == 0) {
            SoundPool.instance().play_sound("ui_memu_click2");

            if(m_logic.get_touch_mode() != KgGameLogic.E_WAIT_TOUCH.EWAIT_NONE) {
                m_logic.on_touch_cancel();
            }

            string str = caller.name;
            // Removes the 7 characters of "btnSite", leaving the site number, so "btnSite8" gives
            // 8; int.Parse throws if anything else follows.
            str = str.Remove(0, 7);

            // show_popup sets m_curPopup, which adjust_popup_build then moves, so the popup must
            // be shown before the adjustment.
            Transform trans = show_popup("popupSite_build", true, true);
            trans.position = caller.transform.position + new Vector3(0, 16);
            m_popupTowerBuild.init(caller.gameObject, int.Parse(str));
            adjust_popup_build(caller, m_curPopup.transform.position);
        }
        else if(caller.name.IndexOf("btnT") == 0) {
            SoundPool.instance().play_sound("ui_memu_click2");

            if(m_logic.get_touch_mode() != KgGameLogic.E_WAIT_TOUCH.EWAIT_NONE) {
                m_logic.on_touch_cancel();
            }

            Transform trans = show_popup("popupSite_upgrade", true, true);
            trans.position = caller.transform.position + new Vector3(0, 16);
            // The button sits two levels below the tower object, which carries the Agent.
            GameObject goTower = caller.transform.parent.parent.gameObject;
            m_popupTowerUpgrade.init(goTower.GetComponent<Agent>());
            // The tower is remembered so on_btn_close_all and hide_popup can hide its range area
            // again.
            m_logic.m_curTower = goTower;

            goTower.transform.Find("imgArea").gameObject.SetActive(true);

            adjust_popup_build(caller, m_curPopup.transform.position);
        }
        else if(caller.name == "btnNone") {
            on_btn_close_all();
        }
    }

    /// <summary>
    /// Also hides the selected tower's range marker before forgetting the tower.
    /// </summary>
    public void on_btn_close_all() {
        SoundPool.instance().play_sound("ui_memu_click2");

        if(null != m_logic.m_curTower) {
            m_logic.m_curTower.transform.Find("imgArea").gameObject.SetActive(false);
        }
        m_logic.m_curTower = null;

        PopupManager.instance().on_close_all_popup();

        if(m_logic.get_touch_mode() != KgGameLogic.E_WAIT_TOUCH.EWAIT_NONE) {
            m_logic.on_touch_cancel();
        }
    }

    public void on_debug_btn_reload() {
        SoundPool.instance().play_sound("ui_memu_click2");

        // Every tween is cleared and DOTween re-initialised before the reload so none outlive the
        // old scene.
        DOTween.Clear(true);
        DOTween.Init(false, true, LogBehaviour.ErrorsOnly);

        LoadScene.instance().on_play_scene();
    }

    public void on_debug_btn_force_call_next_wave() {
        SoundPool.instance().play_sound("ui_memu_click2");

        // Debug shortcut: advances both the wave id and the wave index by one and calls
        // update_gold with 100000.
        m_logic.m_idCurWave += 1;
        m_logic.m_idxCurWave += 1;
        m_logic.update_gold((ObscuredInt)100000);
    }

    public void on_debug_btn_reset_gold() {
        SoundPool.instance().play_sound("ui_memu_click2");

        m_logic.update_gold((ObscuredInt)10);
    }

    public void on_btn_game_pause() {
        SoundPool.instance().play_sound("ui_memu_click2");

        show_popup("popupPause", true);
    }

    public void on_btn_play_speed() {
        SoundPool.instance().play_sound("ui_memu_click2");

        TutorialProc.instance().hide();
        // Selections are cleared before the speed changes; the label then shows the new speed
        // index.
        clear_selected();

        m_logic.on_btn_game_speed();

        m_game_speed.text = string.Format("X{0}", KgGameLogic.get_speed_index());
    }

    /// <summary>
    /// Applies a new speed to each of the four tween groups through Helper.tween_time_scale, so
    /// countdowns and cooldowns already running follow the game speed.
    /// </summary>
    public void set_update_speed(float speed) {
        Helper.tween_time_scale(m_tagStart, speed, true);
        Helper.tween_time_scale(m_tagMenu, speed, true);
        Helper.tween_time_scale(m_tagActive1, speed, true);
        Helper.tween_time_scale(m_tagActive2, speed, true);
    }

    /// <summary>
    /// Shows the start button of each path the wave attacks; a path id n uses m_listStart[n-1], and
    /// ids past the end of the list are skipped. On the first wave the button has no countdown;
    /// otherwise its dark overlay empties over NEXT_WAVE_PROG_TIME and starts the wave when it is
    /// done.
    /// </summary>
    public void show_next_wave_prog(_StageWave _wave, bool _isFirst = false) {
        for(int i = 0; i < _wave.listPathAttacks.Count; ++i) {
            int idx = _wave.listPathAttacks[i].id - 1;
            if(m_logic.m_listStart.Count <= idx)
                continue;

            Transform traStart = m_logic.m_listStart[idx].transform;
            traStart.gameObject.SetActive(true);
            traStart.GetComponent<Button>().interactable = true;

            Image imgDisabled = traStart.transform.Find("imgDisabled").GetComponent<Image>();
            if(_isFirst) {
                imgDisabled.enabled = false;
                imgDisabled.fillAmount = 0;
            }
            else {
                imgDisabled.enabled = true;
                imgDisabled.fillAmount = 1.0f;
                // Killing first keeps a repeated call from stacking two countdowns on the same
                // image.
                imgDisabled.DOKill();
                // timeScale is set to the current game speed so the countdown lasts
                // NEXT_WAVE_PROG_TIME game seconds rather than real ones; the m_tagStart id lets
                // set_update_speed change it later.
                imgDisabled.DOFillAmount(0, NEXT_WAVE_PROG_TIME).SetId(m_tagStart)
                    .SetEase(Ease.Linear)
                    .OnComplete(() => { on_btn_start_wave(false); }).timeScale = KgGameLogic.get_game_speed();
                imgDisabled.color = new Color(0, 0, 0, 1);
            }
        }
    }

    /// <summary>
    /// Reached from a start button click or from the end of a countdown.
    /// </summary>
    public void on_btn_start_wave(bool _isClick = false) {
        if(m_logic.get_touch_mode() != KgGameLogic.E_WAIT_TOUCH.EWAIT_NONE) {
            m_logic.on_touch_cancel();
        }

        if(m_logic.m_idxCurWave == 0)
            SoundPool.instance().play_sound("ingame_effect_1");
        else
            SoundPool.instance().play_sound("ingame_stage_start_1");

        TutorialProc.instance().hide();

        float percent = 0;

        // Every start button is disabled and hidden and its countdown stopped; percent ends up
        // holding the overlay fill of the last button in the list.
        for(int i = 0; i < m_logic.m_listStart.Count; ++i) {
            Transform traStart = m_logic.m_listStart[i].transform;
            traStart.GetComponent<Button>().interactable = false;

            Image imgDisabled = traStart.transform.Find("imgDisabled").GetComponent<Image>();
            percent = imgDisabled.fillAmount;
            imgDisabled.DOKill();
            imgDisabled.enabled = false;
            traStart.gameObject.SetActive(false);
        }

        // Every portal is activated and sent its Open trigger.
        for(int i = 0; i < m_logic.m_listPortal.Count; ++i) {
            m_logic.m_listPortal[i].SetActive(true);
            m_logic.m_listPortal[i].GetComponent<Animator>().SetTrigger("Open");
        }

        // SendMessage reaches a start_wave method on any component of this GameObject.
        SendMessage("start_wave");

        if(m_logic.m_idxCurWave > 0) {
            // Gold for calling early is fill * rate * duration, that is seconds left times gold
            // per second: with the defaults and half the countdown left, 0.5*3*20 = 30 gold. A
            // countdown that ran out leaves fill 0 and pays nothing, and the first wave never
            // pays.
            int nIncentive = (int)(percent * INCENTIVE_GOLD_FOR_FAST_CALL_PER_SEC * NEXT_WAVE_PROG_TIME);
            if(nIncentive > 0) {
                StartCoroutine(m_logic.co_add_gold_from_world(nIncentive, m_logic.m_listStart[0].transform.position, 0.1f, 70.0f));
            }
        }
    }

    /// <summary>
    /// Toggles the summon socket: a press while its X shows cancels; otherwise it clears other
    /// selections, puts the logic into EWAIT_SUMMON_MERCENARY and shows the X.
    /// </summary>
    public void on_btn_socket1() {
        SoundPool.instance().play_sound("ui_memu_click2");

        if(m_btnSlot1X.gameObject.activeSelf) {
            on_btn_socket1_x();
            return;
        }

        if(m_logic.get_touch_mode() != KgGameLogic.E_WAIT_TOUCH.EWAIT_NONE) {
            m_logic.on_touch_cancel();
        }

        TutorialProc.instance().hide();
        StartCoroutine(co_trigger_touch_tutorial(1));
        clear_selected();

        SoundPool.instance().play_sound("ingame_effect_skill_2-1");

        m_logic.set_touch_mode(KgGameLogic.E_WAIT_TOUCH.EWAIT_SUMMON_MERCENARY);
        // Stops any tween on the button and restores its scale before marking it selected.
        m_btnSlot1.DOKill();
        m_btnSlot1.localScale = Vector3.one;
        m_btnSlot1X.gameObject.SetActive(true);
    }

    /// <summary>
    /// If the logic has already left the summon mode, on_touch_cancel undoes whatever mode is
    /// active; otherwise the mode is simply reset to NONE.
    /// </summary>
    void on_btn_socket1_x() {
        if(!m_btnSlot1X.gameObject.activeSelf)
            return;

        if(m_logic.get_touch_mode() != KgGameLogic.E_WAIT_TOUCH.EWAIT_SUMMON_MERCENARY) {
            m_logic.on_touch_cancel();
        }
        else {
            m_logic.set_touch_mode(KgGameLogic.E_WAIT_TOUCH.EWAIT_NONE);
        }
        on_socket1_x();
    }

    /// <summary>
    /// Hiding the X while it shows also runs cb_enable_socket1, which re-enables the button and
    /// zeroes its cooldown fill.
    /// </summary>
    public void on_socket1_x() {
        if(m_btnSlot1X.gameObject.activeSelf) {
            cb_enable_socket1();
        }
        m_btnSlot1X.gameObject.SetActive(false);
    }

    /// <summary>
    /// After 0.35 s, points the tutorial at the first monster when any exists; the socket 2 step
    /// also ends the tutorial half a second later.
    /// </summary>
    public IEnumerator co_trigger_touch_tutorial(int nSocket) {
        yield return new WaitForSeconds(0.35f);
        if(MonProc.s_listMonster.Count > 0) {
            if(nSocket == 1) {
                TutorialProc.instance().point(MonProc.s_listMonster[0].transform.position, TutorialProc.STEP.PLACE_REINFORCE, true, true);
            }
            else if(nSocket == 2) {
                TutorialProc.instance().point(MonProc.s_listMonster[0].transform.position, TutorialProc.STEP.ATTACK_MASS_ARCHER, true, true);
                yield return new WaitForSeconds(0.5f);
                TutorialProc.instance().fin();
            }
        }
    }

    /// <summary>
    /// Same toggle as on_btn_socket1 for the thunderbolt socket, also showing its icon while it
    /// waits for a target.
    /// </summary>
    public void on_btn_socket2() {
        SoundPool.instance().play_sound("ui_memu_click2");

        if(m_btnSlot2X.gameObject.activeSelf) {
            on_btn_socket2_x();
            return;
        }

        if(m_logic.get_touch_mode() != KgGameLogic.E_WAIT_TOUCH.EWAIT_NONE) {
            m_logic.on_touch_cancel();
        }

        TutorialProc.instance().hide();
        StartCoroutine(co_trigger_touch_tutorial(2));
        clear_selected();

        SoundPool.instance().play_sound("ingame_effect_skill_3-1");

        m_logic.set_touch_mode(KgGameLogic.E_WAIT_TOUCH.EWAIT_THUNDERBOLT);
        m_btnSlot2.DOKill();
        m_btnSlot2.localScale = Vector3.one;
        m_btnSlot2X.gameObject.SetActive(true);
        m_btnSlot2.Find("ThunderBolt_Icon").gameObject.SetActive(true);
    }

    void on_btn_socket2_x() {
        if(!m_btnSlot2X.gameObject.activeSelf)
            return;

        if(m_logic.get_touch_mode() != KgGameLogic.E_WAIT_TOUCH.EWAIT_THUNDERBOLT) {
            m_logic.on_touch_cancel();
        }
        else {
            m_logic.set_touch_mode(KgGameLogic.E_WAIT_TOUCH.EWAIT_NONE);
        }
        on_socket2_x();
    }

    public void on_socket2_x() {
        if(m_btnSlot2X.gameObject.activeSelf) {
            cb_enable_socket2();
        }
        m_btnSlot2X.gameObject.SetActive(false);
    }

    /// <summary>
    /// Toggle for moving the first hero: does nothing without a hero, cancels when the X shows,
    /// otherwise enters EWAIT_HERO_MOVE and highlights the hero.
    /// </summary>
    public void on_btn_hero_move() {
        if(null == m_logic.m_curHero)
            return;

        SoundPool.instance().play_sound("ui_memu_click2");

        if(m_btnHero1X.gameObject.activeSelf) {
            on_btn_hero_move_cancel();
            return;
        }

        if(m_logic.get_touch_mode() != KgGameLogic.E_WAIT_TOUCH.EWAIT_NONE) {
            m_logic.on_touch_cancel();
        }

        m_logic.set_touch_mode(KgGameLogic.E_WAIT_TOUCH.EWAIT_HERO_MOVE);
        m_logic.m_curHero.GetComponent<HeroProc>().set_select_effect(true);
        m_btnHero1X.gameObject.SetActive(true);
    }

    public void on_btn_hero_move_cancel() {
        if(!m_btnHero1X.gameObject.activeSelf)
            return;

        if(m_logic.get_touch_mode() != KgGameLogic.E_WAIT_TOUCH.EWAIT_HERO_MOVE) {
            m_logic.on_touch_cancel();
        }
        else {
            m_logic.set_touch_mode(KgGameLogic.E_WAIT_TOUCH.EWAIT_NONE);
        }
        on_hero_move_cancel();
    }

    /// <summary>
    /// Unity's implicit bool check on m_curHero also treats a destroyed hero as absent.
    /// </summary>
    public void on_hero_move_cancel() {
        m_btnHero1X.gameObject.SetActive(false);
        if(m_logic.m_curHero)
            m_logic.m_curHero.GetComponent<HeroProc>().set_select_effect(false);
    }

    /// <summary>
    /// Ignored while the cooldown overlay is still filled. Skills flagged activeTouch wait for a
    /// target touch with an X to cancel; others fire at once at Vector2.zero, and the cooldown
    /// starts only when active_skill returns true.
    /// </summary>
    public void on_btn_hero_active() {
        if(null == m_logic.m_curHero)
            return;

        Image imgProg = m_btnHero1.Find("imgProg").GetComponent<Image>();
        if(imgProg.fillAmount > Mathf.Epsilon)
            return;

        SoundPool.instance().play_sound("ui_memu_click2");

        HeroProc hp = m_logic.m_curHero.GetComponent<HeroProc>();
        if(hp.m_unitInfo.activeTouch) {
            if(m_logic.get_touch_mode() != KgGameLogic.E_WAIT_TOUCH.EWAIT_NONE) {
                m_logic.on_touch_cancel();
            }

            m_logic.set_touch_mode(KgGameLogic.E_WAIT_TOUCH.EWAIT_HERO_ACTIVE);
            (m_btnActive1X).gameObject.SetActive(true);
        }
        else {
            m_btnActive1X.gameObject.SetActive(false);
            if(hp.active_skill(Vector2.zero))
                regen_hero_active();
        }
    }

    public void on_btn_hero_active_cancel() {
        SoundPool.instance().play_sound("ui_memu_click2");

        if(!m_btnActive1X.gameObject.activeSelf)
            return;

        if(m_logic.get_touch_mode() != KgGameLogic.E_WAIT_TOUCH.EWAIT_HERO_ACTIVE) {
            m_logic.on_touch_cancel();
        }
        else {
            m_logic.set_touch_mode(KgGameLogic.E_WAIT_TOUCH.EWAIT_NONE);
        }
        on_hero_active_cancel();
    }

    public void on_hero_active_cancel() {
        m_btnActive1X.gameObject.SetActive(false);
    }

    /// <summary>
    /// Mirrors the first hero's move toggle for m_curHero2 with EWAIT_HERO2_MOVE.
    /// </summary>
    public void on_btn_hero2_move() {
        if(null == m_logic.m_curHero2)
            return;

        SoundPool.instance().play_sound("ui_memu_click2");

        if(m_btnHero2X.gameObject.activeSelf) {
            on_btn_hero2_move_cancel();
            return;
        }

        if(m_logic.get_touch_mode() != KgGameLogic.E_WAIT_TOUCH.EWAIT_NONE) {
            m_logic.on_touch_cancel();
        }

        m_logic.set_touch_mode(KgGameLogic.E_WAIT_TOUCH.EWAIT_HERO2_MOVE);
        m_logic.m_curHero2.GetComponent<HeroProc>().set_select_effect(true);
        m_btnHero2X.gameObject.SetActive(true);
    }

    public void on_btn_hero2_move_cancel() {
        if(!m_btnHero2X.gameObject.activeSelf)
            return;

        if(m_logic.get_touch_mode() != KgGameLogic.E_WAIT_TOUCH.EWAIT_HERO2_MOVE) {
            m_logic.on_touch_cancel();
        }
        else {
            m_logic.set_touch_mode(KgGameLogic.E_WAIT_TOUCH.EWAIT_NONE);
        }
        on_hero2_move_cancel();
    }

    public void on_hero2_move_cancel() {
        m_btnHero2X.gameObject.SetActive(false);
        if(m_logic.m_curHero2)
            m_logic.m_curHero2.GetComponent<HeroProc>().set_select_effect(false);
    }

    /// <summary>
    /// Second hero's skill button, following the same rules as on_btn_hero_active.
    /// </summary>
    public void on_btn_hero2_active() {
        if(null == m_logic.m_curHero2)
            return;

        Image imgProg = m_btnHero2.Find("imgProg").GetComponent<Image>();
        if(imgProg.fillAmount > Mathf.Epsilon)
            return;

        SoundPool.instance().play_sound("ui_memu_click2");

        HeroProc hp = m_logic.m_curHero2.GetComponent<HeroProc>();
        if(hp.m_unitInfo.activeTouch) {
            if(m_logic.get_touch_mode() != KgGameLogic.E_WAIT_TOUCH.EWAIT_NONE) {
                m_logic.on_touch_cancel();
            }

            m_logic.set_touch_mode(KgGameLogic.E_WAIT_TOUCH.EWAIT_HERO2_ACTIVE);
            (m_btnActive2X).gameObject.SetActive(true);
        }
        else {
            m_btnActive2X.gameObject.SetActive(false);
            if(hp.active_skill(Vector2.zero))
                regen_hero2_active();
        }
    }

    public void on_btn_hero2_active_cancel() {
        SoundPool.instance().play_sound("ui_memu_click2");

        if(!m_btnActive2X.gameObject.activeSelf)
            return;

        if(m_logic.get_touch_mode() != KgGameLogic.E_WAIT_TOUCH.EWAIT_HERO2_ACTIVE) {
            m_logic.on_touch_cancel();
        }
        else {
            m_logic.set_touch_mode(KgGameLogic.E_WAIT_TOUCH.EWAIT_NONE);
        }
        on_hero2_active_cancel();
    }

    public void on_hero2_active_cancel() {
        m_btnActive2X.gameObject.SetActive(false);
    }

    /// <summary>
    /// Spends the slot's cost first and starts the summon only if there was enough energy; indexes
    /// past the slot array are ignored. The cost is kept in m_curHonCost for a refund by
    /// on_cancel_summon_hon.
    /// </summary>
    public void on_btn_summon_hon(int _index) {
        if(m_honSlot.Length <= _index)
            return;

        if(m_logic.get_touch_mode() != KgGameLogic.E_WAIT_TOUCH.EWAIT_NONE) {
            m_logic.on_touch_cancel();
        }

        m_curHonCost = m_honSlot[_index].m_honCost;
        if(decrease_hon_cost(m_curHonCost)) {
            m_logic.start_hon_monster(m_honSlot[_index].m_hon);
        }
    }

    /// <summary>
    /// Refunds the last summon's cost and stops it; does nothing when no hon is selected.
    /// </summary>
    public void on_cancel_summon_hon() {
        if(m_logic.m_selectedHon == string.Empty)
            return;

        increase_hon_cost(m_curHonCost);
        m_logic.stop_hon_monster();
    }

    /// <summary>
    /// Shows the energy slider panel and syncs it with the current energy.
    /// </summary>
    public void on_btn_update_hon() {
        m_sliderHonCost.transform.parent.gameObject.SetActive(true);
        m_sliderHonCost.value = m_honCost;
        m_txtHonCost.text = m_honCost.ToString();
    }

    /// <summary>
    /// The inventory's active state decides whether this press opens or closes the book.
    /// </summary>
    public void on_btn_open_slot() {
        if(m_inventory.gameObject.activeSelf) {
            StartCoroutine(co_close_itembook());
        }
        else {
            StartCoroutine(co_open_itembook());
        }
    }

    /// <summary>
    /// Plays the open animation, waits 0.125 s, squashes every item to zero height while the list
    /// is still hidden so none flashes at full size, then shows the list and grows the items one
    /// per frame for a staggered reveal.
    /// </summary>
    IEnumerator co_open_itembook() {
        SoundPool.instance().play_sound("ingame_effect_item_1-1");

        yield return null;

        m_spineItemBook.AnimationState.SetAnimation(0, "open", false);
        m_spineItemBook.AnimationState.AddAnimation(0, "idle", true, 0);

        yield return new WaitForSeconds(0.125f);

        Transform viewRoot = m_inventory.m_scrollContent.transform;
        for(int i = 0; i < viewRoot.childCount; ++i) {
            ScrollViewItem item = viewRoot.GetChild(i).GetComponent<ScrollViewItem>();
            if(null == item)
                continue;

            item.transform.localScale = new Vector3(1, 0);
        }

        m_inventory.gameObject.SetActive(true);

        for(int i = 0; i < viewRoot.childCount; ++i) {
            yield return null;

            ScrollViewItem item = viewRoot.GetChild(i).GetComponent<ScrollViewItem>();
            if(null == item)
                continue;

            item.transform.DOScaleY(1, 0.125f);
        }
    }

    /// <summary>
    /// Hides the list a frame later and plays the close animation; unlike close_slot it leaves any
    /// touch mode in place.
    /// </summary>
    IEnumerator co_close_itembook() {
        SoundPool.instance().play_sound("ingame_effect_item_1-2");

        yield return null;

        m_inventory.gameObject.SetActive(false);

        m_spineItemBook.AnimationState.SetAnimation(0, "close", false);
    }

    /// <summary>
    /// Immediate close that also cancels a pending touch mode; check_close_slot uses it once the
    /// list has no items left.
    /// </summary>
    public void close_slot() {
        if(m_logic.get_touch_mode() != KgGameLogic.E_WAIT_TOUCH.EWAIT_NONE) {
            m_logic.on_touch_cancel();
        }

        m_inventory.gameObject.SetActive(false);

        m_spineItemBook.AnimationState.SetAnimation(0, "close", false);
    }

    public void check_close_slot() {
        Transform viewRoot = m_inventory.m_scrollContent.transform;
        if(viewRoot.childCount == 0) {
            close_slot();
        }
    }

    /// <summary>
    /// Starts the summon socket cooldown: REINFORCE_DELAY normally; with _full, 0.125 s once the
    /// tutorial has reached PNT_REINFORCE_BTN in enum order and 5 s before that. The button is
    /// disabled and its fill runs linearly from 1 to 0, then cb_enable_socket1 re-enables it.
    /// </summary>
    public void regen_slot1(bool _full) {
        if((bool)m_logic.m_curLevelData.disableSummon)
            return;

        float fRegenSec = m_logic.REINFORCE_DELAY;
        if(_full) {
            if((int)TutorialProc.instance().getCurStep() >= (int)TutorialProc.STEP.PNT_REINFORCE_BTN) {
                fRegenSec = 0.125f;
            }
            else {
                fRegenSec = 5f;
            }
        }

        m_btnSlot1.GetComponent<Button>().interactable = false;
        m_btnSlot1X.gameObject.SetActive(false);
        Image img = m_btnSlot1.Find("imgProg").GetComponent<Image>();
        img.enabled = true;
        img.fillAmount = 1.0f;
        img.DOFillAmount(0, fRegenSec).OnComplete(() => { cb_enable_socket1(); }).SetId(m_tagMenu).SetEase(Ease.Linear);
    }

    /// <summary>
    /// Reached from the end of the cooldown or from hiding the X; killing the fill tween covers the
    /// second case. It also points the tutorial at the button for its PNT_REINFORCE_BTN step.
    /// </summary>
    void cb_enable_socket1() {
        Image img = m_btnSlot1.Find("imgProg").GetComponent<Image>();
        img.DOKill();
        img.fillAmount = 0;

        m_btnSlot1.GetComponent<Button>().interactable = true;
        m_btnSlot1.localScale = Vector3.one;
        m_btnSlot1.GetComponent<Animator>().SetTrigger("ON");

        TutorialProc.instance().point(m_btnSlot1.position, TutorialProc.STEP.PNT_REINFORCE_BTN, false, false);
    }

    public void regen_slot2() {
        if((bool)m_logic.m_curLevelData.disableThunder)
            return;

        // The cooldown is the base delay scaled by (1 + m_meteorCooltimeP) plus m_meteorCooltimeA;
        // a base of 20 with P = -0.1 and A = -2 gives 20 - 2 - 2 = 16 s.
        float fMassCoolTime = m_logic.MASS_ARCHER_DELAY + m_logic.MASS_ARCHER_DELAY * m_logic.m_meteorCooltimeP + m_logic.m_meteorCooltimeA;

        m_btnSlot2.GetComponent<Button>().interactable = false;
        m_btnSlot2.Find("ThunderBolt_Icon").gameObject.SetActive(false);
        m_btnSlot2X.gameObject.SetActive(false);
        Image img = m_btnSlot2.Find("imgProg").GetComponent<Image>();
        img.enabled = true;
        img.fillAmount = 1.0f;
        img.DOFillAmount(0, fMassCoolTime).OnComplete(() => { cb_enable_socket2(); }).SetId(m_tagMenu).SetEase(Ease.Linear);
    }

    /// <summary>
    /// Same as cb_enable_socket1 for the thunder socket, also hiding its icon and pointing the
    /// tutorial at the PNT_MASS_ARCHER_BTN step.
    /// </summary>
    void cb_enable_socket2() {
        Image img = m_btnSlot2.Find("imgProg").GetComponent<Image>();
        img.DOKill();
        img.fillAmount = 0;

        m_btnSlot2.Find("ThunderBolt_Icon").gameObject.SetActive(false);
        m_btnSlot2.GetComponent<Button>().interactable = true;
        m_btnSlot2.localScale = Vector3.one;
        m_btnSlot2.GetComponent<Animator>().SetTrigger("ON");

        TutorialProc.instance().point(m_btnSlot2.position, TutorialProc.STEP.PNT_MASS_ARCHER_BTN, false, false);
    }

    public void regen_summon_hon() {
        if((bool)m_logic.m_curLevelData.disableHon)
            return;
    }

    void cb_enable_summon_hon() {
    }

    /// <summary>
    /// Starts the first hero's skill cooldown unless the level disables hero 1 or firstHeroIndex is
    /// below 1. The cooldown seconds are cast to int, so 12.7 becomes 12. Earlier m_tagActive1 and
    /// root tweens are killed, then the skill button root collapses vertically over 0.25 s.
    /// </summary>
    public void regen_hero_active() {
        if((bool)m_logic.m_curLevelData.disableHero1 || Globals.instance().firstHeroIndex < 1)
            return;

        m_btnActive1X.gameObject.SetActive(false);
        m_btnActive1.GetComponent<Button>().interactable = false;
        float fRegenSec = (int)m_logic.m_activeTime1;
        Image img = m_btnHero1.Find("imgProg").GetComponent<Image>();
        img.enabled = true;
        img.fillAmount = 1.0f;
        img.DOFillAmount(0, fRegenSec).OnComplete(() => { cb_enable_hero_active(); }).SetId(m_tagMenu).SetEase(Ease.Linear);

        DOTween.Kill(m_tagActive1);
        m_btnActive1Root.DOKill();
        m_btnActive1Root.DOScaleY(0, 0.25f).SetId(m_tagMenu);
    }

    /// <summary>
    /// When the cooldown ends the root expands again only for a living hero; a dead hero's button
    /// stays disabled.
    /// </summary>
    void cb_enable_hero_active() {
        Image img = m_btnHero1.Find("imgProg").GetComponent<Image>();
        img.DOKill();
        img.fillAmount = 0;

        if(!m_logic.m_curHero.GetComponent<HeroProc>().is_dead()) {
            m_btnActive1Root.DOScaleY(1, 0.25f).SetId(m_tagMenu).OnComplete(() => { cb_enable_hero_active_2(); });
        }
        else {
            m_btnActive1.GetComponent<Button>().interactable = false;
        }
    }

    /// <summary>
    /// Death is checked again because the hero can die during the 0.25 s expand.
    /// </summary>
    void cb_enable_hero_active_2() {
        if(!m_logic.m_curHero.GetComponent<HeroProc>().is_dead()) {
            m_btnActive1.GetComponent<Button>().interactable = true;
        }

        m_btnActive1.localScale = Vector3.one;
    }

    /// <summary>
    /// Same as regen_hero_active for the second hero, using secondHeroIndex and m_tagActive2.
    /// </summary>
    public void regen_hero2_active() {
        if((bool)m_logic.m_curLevelData.disableHero2 || Globals.instance().secondHeroIndex < 1)
            return;

        m_btnActive2X.gameObject.SetActive(false);
        m_btnActive2.GetComponent<Button>().interactable = false;
        float fRegenSec = (int)m_logic.m_activeTime2;
        Image img = m_btnHero2.Find("imgProg").GetComponent<Image>();
        img.enabled = true;
        img.fillAmount = 1.0f;
        img.DOFillAmount(0, fRegenSec).OnComplete(() => { cb_enable_hero2_active(); }).SetId(m_tagMenu).SetEase(Ease.Linear);

        DOTween.Kill(m_tagActive2);
        m_btnActive2Root.DOKill();
        m_btnActive2Root.DOScaleY(0, 0.25f).SetId(m_tagMenu);
    }

    void cb_enable_hero2_active() {
        Image img = m_btnHero2.Find("imgProg").GetComponent<Image>();
        img.DOKill();
        img.fillAmount = 0;

        if(!m_logic.m_curHero2.GetComponent<HeroProc>().is_dead()) {
            m_btnActive2Root.DOScaleY(1, 0.25f).SetId(m_tagMenu).OnComplete(() => { cb_enable_hero2_active_2(); });
        }
        else {
            m_btnActive2.GetComponent<Button>().interactable = false;
        }
    }

    void cb_enable_hero2_active_2() {
        if(!m_logic.m_curHero2.GetComponent<HeroProc>().is_dead()) {
            m_btnActive2.GetComponent<Button>().interactable = true;
        }
        m_btnActive2.localScale = Vector3.one;
    }

    /// <summary>
    /// Starts the energy refill chain: after the cooldown, 9.3 s scaled by (1 +
    /// m_honEnergyCooltimeP) plus m_honEnergyCooltimeA (P = 0.1 and A = 0 give 10.23 s),
    /// on_increase_hon_cost runs. Running the step through Invoke lets CancelInvoke in
    /// decrease_hon_cost and increase_hon_cost drop it if it has not run yet.
    /// </summary>
    public void start_hon_cost() {
        if((bool)m_logic.m_curLevelData.disableHon)
            return;

        float fHonCooltime = 9.3f;
        fHonCooltime += fHonCooltime * m_logic.m_honEnergyCooltimeP + m_logic.m_honEnergyCooltimeA;
        m_tweenHonCost = DOVirtual.DelayedCall(fHonCooltime, () => { Invoke(nameof(on_increase_hon_cost), 0); }).SetId(m_tagMenu);
    }

    /// <summary>
    /// First stage of one refill: moves the energy marker to the next cell, x = -234 + (m_honCost +
    /// 1) * 39, so at 3 energy it goes to -78, plays its enter animation, and below 10 schedules
    /// the increment 0.7 s later.
    /// </summary>
    void on_increase_hon_cost() {
        m_tweenHonCost = null;

        m_spineHonCost.transform.localPosition = new Vector3(-234 + (m_honCost + 1) * 39, 0);
        m_spineHonCost.AnimationState.SetAnimation(0, "enter", false);
        m_spineHonCost.AnimationState.AddAnimation(0, "idle", true, 0);

        if(m_honCost < 10) {
            m_tweenHonCostInc = DOVirtual.DelayedCall(0.7f, () => { Invoke(nameof(on_increase_hon_cost_inc), 0); }).SetId(m_tagMenu);
        }
        else {
            m_tweenHonCost = null;
        }
    }

    /// <summary>
    /// Adds one point, capped at 10, then refreshes the UI, which also restarts the chain.
    /// </summary>
    void on_increase_hon_cost_inc() {
        m_tweenHonCostInc = null;
        m_honCost++;
        if(m_honCost > 10) {
            m_honCost = 10;
        }
        update_hon_cost_ui();
    }

    /// <summary>
    /// Pushes the energy to every hon slot, the slider and the label; below 10 it keeps the marker
    /// visible and schedules the next refill, while at 10 it hides the marker and the chain stops.
    /// </summary>
    void update_hon_cost_ui() {
        for(int i = 0; i < m_honSlot.Length; ++i) {
            HonSlot hslot = m_honSlot[i];
            hslot.update_cost(m_honCost);
        }

        m_sliderHonCost.value = m_honCost;
        m_txtHonCost.text = m_honCost.ToString();

        if(m_honCost < 10) {
            float fHonCooltime = 9.3f;
            fHonCooltime += fHonCooltime * m_logic.m_honEnergyCooltimeP + m_logic.m_honEnergyCooltimeA;
            m_spineHonCost.gameObject.SetActive(true);
            m_tweenHonCost = DOVirtual.DelayedCall(fHonCooltime, () => { Invoke(nameof(on_increase_hon_cost), 0); }).SetId(m_tagMenu);
        }
        else {
            m_spineHonCost.gameObject.SetActive(false);
            m_tweenHonCost = null;
        }
    }

    /// <summary>
    /// Returns false without any change when energy is short. Otherwise stops the refill chain,
    /// subtracts, places the marker at -234 + m_honCost * 39 (7 - 4 = 3 gives -117) and restarts
    /// the chain through update_hon_cost_ui.
    /// </summary>
    bool decrease_hon_cost(int _cost) {
        if(m_honCost < _cost) {
            return false;
        }

        CancelInvoke(nameof(on_increase_hon_cost));
        CancelInvoke(nameof(on_increase_hon_cost_inc));
        if(null != m_tweenHonCost)
            m_tweenHonCost.Kill();
        if(null != m_tweenHonCostInc)
            m_tweenHonCostInc.Kill();

        m_honCost -= _cost;
        m_spineHonCost.transform.localPosition = new Vector3(-234 + m_honCost * 39, 0);
        update_hon_cost_ui();

        return true;
    }

    /// <summary>
    /// Adds a refund capped at 10 and restarts the chain the same way; at 10 or above it returns
    /// without change.
    /// </summary>
    void increase_hon_cost(int _cost) {
        if(m_honCost >= 10) {
            return;
        }

        CancelInvoke(nameof(on_increase_hon_cost));
        CancelInvoke(nameof(on_increase_hon_cost_inc));
        if(null != m_tweenHonCost)
            m_tweenHonCost.Kill();
        if(null != m_tweenHonCostInc)
            m_tweenHonCostInc.Kill();

        m_honCost += _cost;
        if(m_honCost > 10) {
            m_honCost = 10;
        }
        m_spineHonCost.transform.localPosition = new Vector3(-234 + m_honCost * 39, 0);
        update_hon_cost_ui();
    }

    /// <summary>
    /// Passes a touch to the logic only when it hits no UI: a hit on the main canvas, or on the
    /// popup canvas while its raycaster is enabled, ends it here, as does a point outside
    /// m_collider's valid area. The rest are converted to world space with z forced to 0.
    /// </summary>
    void handle_touch(_TouchEvent touchEvent) {
        PointerEventData pointerEventData = new PointerEventData(null);
        pointerEventData.position = new Vector2(touchEvent.pos.x, touchEvent.pos.y);

        GraphicRaycaster raycaster = m_canvas.GetComponent<GraphicRaycaster>();
        var results = new List<RaycastResult>();
        raycaster.Raycast(pointerEventData, results);

        if(results.Count > 0)
            return;

        var raycasterP = m_canvasPopup.GetComponent<GraphicRaycaster>();
        if(raycasterP.enabled) {
            var results2 = new List<RaycastResult>();
            raycasterP.Raycast(pointerEventData, results2);
            if(results2.Count > 0)
                return;
        }

        if(null != m_collider && !m_collider.IsRaycastLocationValid(pointerEventData.position, Camera.main))
            return;

        touchEvent.pos = Camera.main.ScreenToWorldPoint(new Vector3(pointerEventData.position.x, pointerEventData.position.y));
        touchEvent.pos.z = 0;

        // Only Began and Ended are passed on; Moved and the other phases are ignored.
        switch(touchEvent.touchPhase) {
        case TouchPhase.Began:
            m_logic.onTouchBegan((Vector2)touchEvent.pos);
            break;
        case TouchPhase.Moved:
            break;
        case TouchPhase.Ended:
            m_logic.onTouchEnded((Vector2)touchEvent.pos);
            break;
        }
    }

    void Update() {
        // Every active touch is forwarded each frame with its finger id, screen position and
        // phase.
        for(int i = 0; i < Input.touchCount; ++i) {
            Touch inputTouch = Input.GetTouch(i);
            _TouchEvent touchEvent = new _TouchEvent(inputTouch.fingerId, new Vector3(inputTouch.position.x, inputTouch.position.y, 0), inputTouch.phase);
            handle_touch(touchEvent);
        }

        // Escape handles one thing per press, in this order: a showing interstitial ad, the win or
        // lose popup (left open), any other popup, the tutorial, a selected hon, a pending touch
        // mode, an open item book, and otherwise the pause popup.
        if(Input.GetKeyDown(KeyCode.Escape)) {
            if(GoogleAdMob.instance().showInterstitial) {
                GoogleAdMob.instance().DestoryInterstitial();
            }
            else if(PopupManager.instance().curPopup == m_popupWin || PopupManager.instance().curPopup == m_popupLose) {

            }
            else if(PopupManager.instance().is_show_popup()) {
                PopupManager.instance().on_close_one_popup(true);
            }
            else if(TutorialProc.instance().m_isTurorial) {
                TutorialProc.instance().hide();
            }
            else if(m_logic.m_selectedHon != string.Empty) {
                on_cancel_summon_hon();
            }
            else if(m_logic.get_touch_mode() != KgGameLogic.E_WAIT_TOUCH.EWAIT_NONE) {
                m_logic.on_touch_cancel();
            }
            else if(m_inventory.gameObject.activeSelf) {
                StartCoroutine(co_close_itembook());
            }
            else {
                show_popup("popupPause", true);
            }
        }

        // m_isAdsLoading keeps one cb_check_ads pending at a time; the retry waits 30 s after an
        // ad error and 3 s otherwise.
        if(!m_isAdsLoading && !GoogleAdMob.instance().HasRequestInterstitial) {
            m_isAdsLoading = true;
            if(GoogleAdMob.instance().HasError) {
                Invoke(nameof(cb_check_ads), 30.0f);
            }
            else {
                Invoke(nameof(cb_check_ads), 3.0f);
            }
        }
    }

    private bool m_isAdsLoading = false;

    /// <summary>
    /// Clears the pending flag and requests an interstitial only when none is requested or showing.
    /// </summary>
    void cb_check_ads() {
        m_isAdsLoading = false;
        if(!GoogleAdMob.instance().HasRequestInterstitial && !GoogleAdMob.instance().showInterstitial) {
            GoogleAdMob.instance().RequestInterstitial();
        }
    }

    /// <summary>
    /// Kills all four tween groups so their completion callbacks do not run against this destroyed
    /// component.
    /// </summary>
    void OnDestroy() {
        DOTween.Kill(m_tagStart);
        DOTween.Kill(m_tagMenu);
        DOTween.Kill(m_tagActive1);
        DOTween.Kill(m_tagActive2);
    }

    /// <summary>
    /// Going to the background opens the pause popup unless the win or lose popup is showing.
    /// </summary>
    void OnApplicationPause(bool pause) {
        if(pause && PopupManager.instance().curPopup != m_popupWin && PopupManager.instance().curPopup != m_popupLose) {
            show_popup("popupPause", true);
        }
    }

    void on_popup_closed_ok() {
        if(PopupOkCancel.instance().getName() == "popupTowerLevelNoti") {
        }
    }

    IEnumerator co_show_item_launcher(string strPicName) {
        yield break;
    }

    /// <summary>
    /// Pulses the heart icon (ten 0.2 s yoyo loops of +0.3 scale) and counts the life label up
    /// every 0.1 s, then adds nAddCount to the logic's life. The counter starts at 1 and rises
    /// before each step, so for 5 the label shows life+2 through life+5.
    /// </summary>
    public IEnumerator co_add_life_with_item(int nAddCount) {
        RawImage imgHeart = GameObject.Find("Canvas/Menu_Root/dlgTop/Life_Star/Raw_Icon").GetComponent<RawImage>();
        if(null == imgHeart)
            yield break;

        imgHeart.transform.DOScale(0.3f, 0.2f).SetRelative().SetLoops(10, LoopType.Yoyo);

        int nCnt = 1;
        Text txtValue = GameObject.Find("Canvas/Menu_Root/dlgTop/Life_Star/Text_Value").GetComponent<Text>();
        while(true) {
            nCnt++;
            yield return new WaitForSeconds(0.1f);
            txtValue.text = string.Format("{0}", (int)m_logic.m_curGameLife + nCnt);

            if(nCnt >= nAddCount) {
                break;
            }
        }

        m_logic.m_curGameLife += nAddCount;

        yield return new WaitForSeconds(2.0f);
    }

    /// <summary>
    /// Updates the life label, stops when life is at or below 0, and otherwise shows the wave
    /// counter and difficulty.
    /// </summary>
    private void refresh_ui() {
        if(null != m_stageLife) {
            m_stageLife.text = string.Format("{0}", m_logic.m_curGameLife);
        }

        if((int)m_logic.m_curGameLife <= 0) {
            return;
        }

        // A boss as the last wave is left out of the total and the current wave id is capped at
        // it: with 11 waves ending in a boss the total is 10, and wave id 11 shows 10/10.
        int count = m_logic.m_curLevelData.listWaves.Count - 1;
        bool isBossWave = m_logic.m_curLevelData.listWaves[count].isBoss;
        int count0 = isBossWave ? m_logic.m_curLevelData.listWaves.Count - 1 : m_logic.m_curLevelData.listWaves.Count;
        int count1 = Mathf.Min((int)m_logic.m_idCurWave, count0);
        if(null != m_waveCount) {
            m_waveCount.text = string.Format("{0}/{1}", count1, count0);
        }
        if(null != m_stageDifficulty) {
            // The difficulty enum counts from 0 while the text keys count from 1, so 0 reads
            // "ui_mode1".
            m_stageDifficulty.text = string.Format("( {0} )", LocalTextLoader.instance().get_string("ui_mode" + ((int)Globals.instance().m_eDifficulty+1)));
        }

        // The open popup gets the same message only if it has a refresh_ui method.
        if(null != m_curPopup) {
            m_curPopup.SendMessage("refresh_ui", SendMessageOptions.DontRequireReceiver);
        }
    }

    /// <summary>
    /// Opens a child of the popup canvas by name and returns its transform, or null if absent.
    /// Asking for the popup already current returns it without replaying the animation, and single
    /// closes the others first. Skill touches on the UI stay disabled until hide_popup.
    /// </summary>
    public Transform show_popup(string popupName, bool single = false, bool enableMove = false) {
        Transform trans = m_canvasPopup.transform.Find(popupName);
        if(null == trans) {
            return null;
        }

        // A popup closed elsewhere can leave m_curPopup pointing at an inactive object, so it is
        // forgotten here.
        if(m_curPopup && !m_curPopup.isActiveAndEnabled) {
            m_curPopup = null;
        }
        if(m_curPopup == trans.GetComponent<PopupBase>()) {
            return trans;
        }

        if(m_curPopup && single) {
            PopupManager.instance().on_close_all_popup();
        }

        m_logic.enable_ui_touch_for_skill(false);

        m_curPopup = trans.GetComponent<PopupBase>();
        PopupManager.instance().on_add_popup(trans.gameObject);

        // Pops in from a tenth of full size over 0.25 s with overshoot.
        trans.localScale = new Vector3(0.1f, 0.1f);
        trans.DOScale(1, 0.25f).SetEase(Ease.OutBack);

        m_btnPopupX.gameObject.SetActive(true);
        // The close button's PinchMove drags this popup only when enableMove is set; otherwise it
        // is switched off and its target cleared.
        var pinchMove = m_btnPopupX.transform.GetComponent<PinchMove>();
        if(enableMove) {
            pinchMove.enabled = true;
            pinchMove.m_popup = trans;
        }
        else {
            pinchMove.enabled = false;
            pinchMove.m_popup = null;
        }

        return trans;
    }

    /// <summary>
    /// Forgets the current popup, hides the close button and re-enables skill touches. With _esc it
    /// also hides the tower range and cancels the touch mode, except while the second hero's skill
    /// waits for a target.
    /// </summary>
    public void hide_popup(bool _esc = false) {
        m_curPopup = null;

        if(_esc) {
            if(null != m_logic.m_curTower) {
                m_logic.m_curTower.transform.Find("imgArea").gameObject.SetActive(false);
            }
            m_logic.m_curTower = null;

            if(m_logic.get_touch_mode() != KgGameLogic.E_WAIT_TOUCH.EWAIT_HERO2_ACTIVE) {
                m_logic.on_touch_cancel();
            }
        }

        m_btnPopupX.gameObject.SetActive(false);
        m_logic.enable_ui_touch_for_skill(true);
    }

    /// <summary>
    /// Returns whether an item was selected, cancelling it if so.
    /// </summary>
    public bool release_seleted_item() {
        if(m_idxCurSelectedItem < 0) {
            return false;
        }

        cancel_item_action();
        return true;
    }

    /// <summary>
    /// Click handler for the item book: accepts only "btnItem" buttons whose parent holds a
    /// ScrollViewItem. A visible X means the item is waiting, so the click cancels it; otherwise
    /// other selections are cleared and the item is used.
    /// </summary>
    public void cb_items(Component caller) {
        if(caller.name != "btnItem")
            return;

        if(null == caller.transform.parent || null == caller.transform.parent.parent)
            return;

        ScrollViewItem item = caller.transform.parent.GetComponent<ScrollViewItem>();
        if(null == item)
            return;

        SoundPool.instance().play_sound("ui_memu_click2");

        if(caller.transform.Find("imgIcon/imgX").gameObject.activeSelf) {
            cancel_item_action();
        }
        else {
            clear_selected();
            execute_item_action(item);
        }
    }

    /// <summary>
    /// Clears the selection and redraws the item book.
    /// </summary>
    void finish_use_item() {
        m_idxCurSelectedItem = -1;
        refresh_item_ui();
    }

    /// <summary>
    /// Resets the mode to NONE directly rather than going through on_touch_cancel.
    /// </summary>
    private void cancel_item_action() {
        m_idxCurSelectedItem = -1;
        m_logic.set_touch_mode(KgGameLogic.E_WAIT_TOUCH.EWAIT_NONE);
        refresh_item_ui();
    }

    /// <summary>
    /// Uses the item at the book index only if the player holds at least one. Item ids 1 to 7 each
    /// put the logic into their own touch mode with a ticker message; ids 4 to 7 also name a
    /// launcher effect for co_show_item_launcher. The book is redrawn at the end so the X appears.
    /// </summary>
    private void execute_item_action(ScrollViewItem item) {
        if(null == item) {
            return;
        }

        ItemUserData pInfo = DataManager.instance().m_userData.get_item_by_index("InGame", item.m_index);
        if((int)pInfo.cnt <= 0) {
            return;
        }

        m_idxCurSelectedItem = item.m_index;

        _ItemInfo itemDef = ItemInfoLoader.instance().find_item_by_id(pInfo.id, "InGame");
        if(itemDef.id <= 0) {
            return;
        }

        string strParticle = string.Empty;
        switch(itemDef.id) {
        case 1:
            m_logic.set_touch_mode(KgGameLogic.E_WAIT_TOUCH.EWAIT_ADD_GOLD);
            TickerMessage.instance().add_text(LocalTextLoader.instance().get_string("ui_item_add_gold_start"));
            break;
        case 2:
            m_logic.set_touch_mode(KgGameLogic.E_WAIT_TOUCH.EWAIT_ADD_LIFE);
            TickerMessage.instance().add_text(LocalTextLoader.instance().get_string("ui_item_add_life_start"));
            break;
        case 3:
            m_logic.set_touch_mode(KgGameLogic.E_WAIT_TOUCH.EWAIT_FREEZE);
            TickerMessage.instance().add_text(LocalTextLoader.instance().get_string("ui_item_freeze_start"));
            break;
        case 4:
            m_logic.set_touch_mode(KgGameLogic.E_WAIT_TOUCH.EWAIT_BIG_BOMB);
            TickerMessage.instance().add_text(LocalTextLoader.instance().get_string("ui_item_big_bomb_start"));
            strParticle = "big_bomb_launcher";
            break;
        case 5:
            m_logic.set_touch_mode(KgGameLogic.E_WAIT_TOUCH.EWAIT_SUPER_BOMB);
            TickerMessage.instance().add_text(LocalTextLoader.instance().get_string("ui_item_super_bomb_start"));
            strParticle = "super_bomb_launcher";
            break;
        case 6:
            m_logic.set_touch_mode(KgGameLogic.E_WAIT_TOUCH.EWAIT_MEGA_BOMB);
            TickerMessage.instance().add_text(LocalTextLoader.instance().get_string("ui_item_mega_bomb_start"));
            strParticle = "mega_bomb_launcher";
            break;
        case 7:
            m_logic.set_touch_mode(KgGameLogic.E_WAIT_TOUCH.EWAIT_SMALL_BOMB);
            TickerMessage.instance().add_text(LocalTextLoader.instance().get_string("ui_item_big_bomb_start"));
            strParticle = "small_bomb_launcher";
            break;
        }

        if(!strParticle.Equals(string.Empty)) {
            StartCoroutine(co_show_item_launcher(strParticle));
        }

        refresh_item_ui();
    }

    /// <summary>
    /// Rebuilds the list from the user's in-game item count and restores the scroll position when
    /// the count is unchanged, so using an item does not make the list jump.
    /// </summary>
    private void refresh_item_ui() {
        Vector3 ablePos = m_inventory.m_scrollContent.transform.position;
        int oldCount = m_inventory.m_noOfItems;
        m_inventory.m_noOfItems = DataManager.instance().m_userData.get_item_count("InGame");

        m_inventory.initialize_list(false);
        if(oldCount == m_inventory.m_noOfItems) {
            m_inventory.m_scrollContent.transform.position = ablePos;
        }

        // The state is IDLE with no selection; with one it is RUNNING while the logic reports an
        // item working and SELECTED otherwise.
        ScenePlay.STATE eState = ScenePlay.STATE.IDLE;
        if(m_idxCurSelectedItem >= 0) {
            if(m_logic.m_isItemWorking) {
                eState = ScenePlay.STATE.RUNNING;
            }
            else {
                eState = ScenePlay.STATE.SELECTED;
            }
        }

        Transform viewRoot = m_inventory.m_scrollContent.transform;
        for(int i = 0; i < viewRoot.childCount; ++i) {

            ScrollViewItem item = viewRoot.GetChild(i).GetComponent<ScrollViewItem>();
            if(null == item)
                continue;

            // Indexes follow child order and match the user's item list at the same index, which
            // execute_item_action relies on.
            item.m_index = i;

            bool bSelected = (i == m_idxCurSelectedItem);
            ItemUserData pInfo = DataManager.instance().m_userData.get_item_by_index("InGame", i);
            _ItemInfo itemDef = ItemInfoLoader.instance().find_item_by_id(pInfo.id, "InGame");
            if(itemDef.id <= 0) {
                continue;
            }
            
            Button btnItem = item.transform.Find("btnItem").GetComponent<Button>();
            Image imgIcon = btnItem.transform.Find("imgIcon").GetComponent<Image>();
            if(null != imgIcon) {
                imgIcon.sprite = BundleManager.instance().load_resource<Sprite>("image", itemDef.strPicFile, "/03_Item/");
                // The X and the hit animation show only for the selected item while it waits for
                // its target.
                imgIcon.transform.Find("imgX").gameObject.SetActive(bSelected && eState == ScenePlay.STATE.SELECTED);
                if(bSelected && eState == ScenePlay.STATE.SELECTED) {
                    SkeletonGraphic spine = item.transform.Find("btnItem/spineItemBook").GetComponent<SkeletonGraphic>();
                    spine.AnimationState.SetAnimation(0, "hit", false);
                    spine.AnimationState.AddAnimation(0, "idle1", true, 0);
                }

                // While an item runs or during a boss battle every item is greyed and disabled;
                // otherwise each is enabled and its click listeners cleared.
                if(eState == ScenePlay.STATE.RUNNING || m_logic.is_boss_battle()) {
                    btnItem.interactable = false;
                    imgIcon.color = Color.gray;
                }
                else {
                    btnItem.interactable = true;
                    imgIcon.color = Color.white;
                    btnItem.onClick.RemoveAllListeners();
                }
            }
            // The count label shows how many of this item the user holds.
            Text txtCnt = imgIcon.transform.Find("imgNumBG/txtVal").GetComponent<Text>();
            if(null != txtCnt) {
                txtCnt.text = string.Format("{0}", pInfo.cnt);
            }
        }
        // cb_items is handed to Helper.alloc_callback with the list root after every refresh.
        Helper.alloc_callback(viewRoot.gameObject, cb_items);
    }
}
