/*
 * Holds app-wide game state in a lazily created singleton component: currencies, settings,
 * selected team slots, tutorial progress, difficulty and stage-clear bookkeeping. Most persistent
 * values follow one pattern. A property setter stores the new value and refreshes a bound text
 * label if one is set. Only when the value changed does it copy the value into DataManager's base
 * data and call save_user_data1, while a matching Set_ method assigns without saving. Awake sets
 * the ObscuredPrefs crypto key before init_data reads encrypted prefs, so that order must hold.
 * Small counters drive the "Raw_New" badges on lobby menus, and the anti-cheat callbacks only
 * raise private flags and log.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using TMPro;
using DG.Tweening;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine.UI;
using UnityEngine.Analytics;

public class Globals : StaticObject
{
    /// <summary>
    /// Filled lazily by instance(); when this same object is destroyed, OnDestroy sets
    /// s_appIsQuitting so instance() stops creating new ones.
    /// </summary>
    static Globals s_instance = null;
    private static bool s_appIsQuitting = false;

    private bool CLEAR_ALL_USERDATA = false;
    /// <summary>
    /// Held in m_eDifficulty; get_difficulty_rate maps Story, Challenge and Hard to 0.75, 1.0 and
    /// 1.25.
    /// </summary>
    public enum DIFFICULTY { Story, Challenge, Hard }

    [HeaderAttribute("Other")]
    public string prefsKey = "PREFS_CRYPTO_KEY_PLACEHOLDER";
    public ObscuredString prefsKey2 = "PREFS_CRYPTO_KEY2_PLACEHOLDER";

    /// <summary>
    /// Current stage number, 1-based: save_star uses m_level - 1 as the index into the
    /// cleared-stage list, and set_last_map_id picks it.
    /// </summary>
    public ObscuredInt m_level { get; set; }
    [HideInInspector] public DIFFICULTY m_eDifficulty;
    [HideInInspector] public bool m_isBattle = false;
    [HideInInspector] public bool m_isWinBattle = false;
    bool m_firstRun;
    /// <summary>
    /// Loaded from the "firstRun" ObscuredPrefs int in init_data, where the default 1 means true.
    /// The setter ignores the assigned value and always clears the flag. Only the change from true
    /// to false writes firstRun 0 and the current local date-time text as acceptDate and then
    /// saves, so later assignments do nothing.
    /// </summary>
    public bool firstRun
    {
        get
        {
            return m_firstRun;
        }
        set
        {
            bool prev = m_firstRun;
            m_firstRun = false;

            if (prev != m_firstRun)
            {
                ObscuredPrefs.SetInt("firstRun", 0);
                ObscuredPrefs.SetString("acceptDate", System.DateTime.Now.ToString());
                ObscuredPrefs.Save();
            }
        }
    }

    public int APP_FPS = 60;

    /// <summary>
    /// Screen size captured once in Awake; these fields are not refreshed afterwards.
    /// </summary>
    int m_dw = 0;
    int m_dh = 0;
    public int deviceWidth
    {
        get { return m_dw; }
    }
    public int deviceHeight
    {
        get { return m_dh; }
    }

    public ObscuredString m_mode = string.Empty;
    [HideInInspector] string m_acceptDate = string.Empty;

    /// <summary>
    /// Key/value store persisted to PlayerPrefs as two strings, monster_k and monster_v; init_data
    /// rebuilds it from them.
    /// </summary>
    SaveDataTKV m_showMonsterInfo = new SaveDataTKV();
    SaveDataTKV m_newHonInfo = new SaveDataTKV();

    public string get_showMonsterInfo(string _key)
    {
        return m_showMonsterInfo.get_data(_key);
    }
    /// <summary>
    /// Each call rewrites both full strings and calls PlayerPrefs.Save, so the work grows with the
    /// number of stored entries.
    /// </summary>
    public void set_showMonsterInfo(string _key, string _value)
    {
        m_showMonsterInfo.set_data(_key, _value);

        PlayerPrefs.SetString("monster_k", m_showMonsterInfo.get_key_string());
        PlayerPrefs.SetString("monster_v", m_showMonsterInfo.get_string());
        PlayerPrefs.Save();
    }

    public string get_newHonInfo(string _key)
    {
        return m_newHonInfo.get_data(_key);
    }
    /// <summary>
    /// Same write-through as set_showMonsterInfo, under hon_k and hon_v.
    /// </summary>
    public void set_newHonInfo(string _key, string _value)
    {
        m_newHonInfo.set_data(_key, _value);

        PlayerPrefs.SetString("hon_k", m_newHonInfo.get_key_string());
        PlayerPrefs.SetString("hon_v", m_newHonInfo.get_string());
        PlayerPrefs.Save();
    }

    ObscuredInt m_curGems = 100100100;
    /// <summary>
    /// The setter animates the label from the old to the new amount over 0.3 s with linear easing,
    /// even when they are equal. It writes to DataManager only on a real change, so curGems += 0
    /// tweens but does not save.
    /// </summary>
    public ObscuredInt curGems
    {
        get
        {
            return m_curGems;
        }
        set
        {
            int prev = m_curGems;
            m_curGems = value;

            if (m_txtCurGem)
            {
                Helper.tween_number(m_txtCurGem, prev, m_curGems, 0.3f, string.Empty, Ease.Linear);
            }
            
            if (prev != m_curGems)
            {
                DataManager.instance().m_baseData.gem = m_curGems;
                DataManager.instance().save_user_data1();
            }
        }
    }
    [HideInInspector] public TextMeshProUGUI m_txtCurGem = null;
    /// <summary>
    /// Assigns without saving or tweening and writes the label at once with "n0" formatting; under
    /// an English culture 1234567 shows as 1,234,567.
    /// </summary>
    public void Set_curGems(int _value)
    {
        m_curGems = _value;
        if (m_txtCurGem)
        {
            m_txtCurGem.text = m_curGems.ToString("n0");
        }
    }

    ObscuredInt m_curGold = 0;
    /// <summary>
    /// Same pattern as curGems: tween the label, then save into m_baseData.gold only on change.
    /// </summary>
    public ObscuredInt curGold
    {
        get
        {
            return m_curGold;
        }
        set
        {
            int prev = m_curGold;
            m_curGold = value;

            if (m_txtCurGold)
            {
                Helper.tween_number(m_txtCurGold, prev, m_curGold, 0.3f, string.Empty, Ease.Linear);
            }

            if (prev != m_curGold)
            {
                DataManager.instance().m_baseData.gold = m_curGold;
                DataManager.instance().save_user_data1();
            }
        }
    }
    [HideInInspector] public TextMeshProUGUI m_txtCurGold = null;
    public void Set_curGold(int _value)
    {
        m_curGold = _value;
        if (m_txtCurGold)
        {
            m_txtCurGold.text = m_curGold.ToString("n0");
        }
    }

    ObscuredInt m_curStar = 100100100;
    public ObscuredInt curStar
    {
        get
        {
            return m_curStar;
        }
        set
        {
            int prev = m_curStar;
            m_curStar = value;

            if (m_txtCurStar)
            {
                Helper.tween_number(m_txtCurStar, prev, m_curStar, 0.3f, string.Empty, Ease.Linear);
            }

            if (prev != m_curStar)
            {
                DataManager.instance().m_baseData.star = m_curStar;
                DataManager.instance().save_user_data1();
            }
        }
    }
    [HideInInspector] public TextMeshProUGUI m_txtCurStar = null;
    public void Set_curStar(int _value)
    {
        m_curStar = _value;
        if (m_txtCurStar)
        {
            m_txtCurStar.text = m_curStar.ToString("n0");
        }
    }

    ObscuredInt m_curTrophy = 0;
    /// <summary>
    /// This label is a legacy UI Text and shows the count over a fixed 5 without a tween, so 3
    /// displays as "3/5". save_star increments this when a stage first reaches 3 or more stars.
    /// </summary>
    public ObscuredInt curTrophy
    {
        get
        {
            return m_curTrophy;
        }
        set
        {
            int prev = m_curTrophy;
            m_curTrophy = value;

            if (m_txtCurTrophy)
            {
                m_txtCurTrophy.text = m_curTrophy + "/5";
            }

            if (prev != m_curTrophy)
            {
                DataManager.instance().m_baseData.trophy = m_curTrophy;
                DataManager.instance().save_user_data1();
            }
        }
    }
    [HideInInspector] public Text m_txtCurTrophy = null;
    public void Set_curTrophy(int _value)
    {
        m_curTrophy = _value;
        if (m_txtCurTrophy)
        {
            m_txtCurTrophy.text = m_curTrophy + "/5";
        }
    }

    ObscuredInt m_curTrophyOpenCount = 0;
    /// <summary>
    /// Has no label; it only persists into m_baseData.trophyOpen when the value changes.
    /// </summary>
    public ObscuredInt curTrophyOpenCount
    {
        get
        {
            return m_curTrophyOpenCount;
        }
        set
        {
            int prev = m_curTrophyOpenCount;
            m_curTrophyOpenCount = value;
            
            if (prev != m_curTrophyOpenCount)
            {
                DataManager.instance().m_baseData.trophyOpen = m_curTrophyOpenCount;
                DataManager.instance().save_user_data1();
            }
        }
    }
    public void Set_curTrophyOpenCount(int _value)
    {
        m_curTrophyOpenCount = _value;
    }

    int m_selectedLanguage = (int)SystemLanguage.English;
    /// <summary>
    /// Stored in PlayerPrefs under "language" rather than DataManager. The field starts as English
    /// until init_data loads the saved value, defaulting to the device's system language.
    /// </summary>
    public int selectedLanguage
    {
        get
        {
            return m_selectedLanguage;
        }
        set
        {
            int prev = m_selectedLanguage;
            m_selectedLanguage = value;
            if (prev != m_selectedLanguage)
            {
                PlayerPrefs.SetInt("language", m_selectedLanguage);
                PlayerPrefs.Save();
            }
        }
    }
    int m_gameSpeed = 1;
    /// <summary>
    /// Also PlayerPrefs-backed under "gameSpeed" with default 1, written only on change.
    /// </summary>
    public int gameSpeed
    {
        get
        {
            return m_gameSpeed;
        }
        set
        {
            int prev = m_gameSpeed;
            m_gameSpeed = value;
            if (prev != m_gameSpeed)
            {
                PlayerPrefs.SetInt("gameSpeed", m_gameSpeed);
                PlayerPrefs.Save();
            }
        }
    }

    bool m_soundOn = true;
    /// <summary>
    /// soundOn and musicOn persist through DataManager like the currencies, while their Set_
    /// methods assign silently.
    /// </summary>
    public bool soundOn
    {
        get
        {
            return m_soundOn;
        }
        set
        {
            bool prev = m_soundOn;
            m_soundOn = value;
            
            if (prev != m_soundOn)
            {
                DataManager.instance().m_baseData.soundOn = m_soundOn;
                DataManager.instance().save_user_data1();
            }
        }
    }
    public void Set_soundOn(bool _value)
    {
        m_soundOn = _value;
    }

    bool m_musicOn = true;
    public bool musicOn
    {
        get
        {
            return m_musicOn;
        }
        set
        {
            bool prev = m_musicOn;
            m_musicOn = value;

            if (prev != m_musicOn)
            {
                DataManager.instance().m_baseData.musicOn = m_musicOn;
                DataManager.instance().save_user_data1();
            }
        }
    }
    public void Set_musicOn(bool _value)
    {
        m_musicOn = _value;
    }

    /// <summary>
    /// Starts at 1 and is saved into m_baseData.tutorialStep only when it changes.
    /// </summary>
    int m_tutorialStep = 1;
    public int tutorialStep
    {
        get
        {
            return m_tutorialStep;
        }
        set
        {
            int prev = m_tutorialStep;
            m_tutorialStep = value;

            if (prev != m_tutorialStep)
            {
                DataManager.instance().m_baseData.tutorialStep = m_tutorialStep;
                DataManager.instance().save_user_data1();
            }
        }
    }
    public void Set_tutorialStep(int _value)
    {
        m_tutorialStep = _value;
    }

    /// <summary>
    /// Hero, pet, mercenary and hon slot indices are ObscuredInt fields behind plain int
    /// properties, and each setter saves into its own m_baseData field when changed.
    /// </summary>
    ObscuredInt m_firstHeroIndex = 1;
    public int firstHeroIndex
    {
        get
        {
            return m_firstHeroIndex;
        }
        set
        {
            int prev = m_firstHeroIndex;
            m_firstHeroIndex = value;
            
            if (prev != m_firstHeroIndex)
            {
                DataManager.instance().m_baseData.firstHero = m_firstHeroIndex;
                DataManager.instance().save_user_data1();
            }
        }
    }
    public void Set_firstHeroIndex(int _value)
    {
        m_firstHeroIndex = _value;
    }

    ObscuredInt m_secondHeroIndex = 0;
    public int secondHeroIndex
    {
        get
        {
            return m_secondHeroIndex;
        }
        set
        {
            int prev = m_secondHeroIndex;
            m_secondHeroIndex = value;
            
            if (prev != m_secondHeroIndex)
            {
                DataManager.instance().m_baseData.secondHero = m_secondHeroIndex;
                DataManager.instance().save_user_data1();
            }
        }
    }
    public void Set_secondHeroIndex(int _value)
    {
        m_secondHeroIndex = _value;
    }

    ObscuredInt m_firstPetIndex = 1;
    public int firstPetIndex
    {
        get
        {
            return m_firstPetIndex;
        }
        set
        {
            int prev = m_firstPetIndex;
            m_firstPetIndex = value;
            
            if (prev != m_firstPetIndex)
            {
                DataManager.instance().m_baseData.firstPet = m_firstPetIndex;
                DataManager.instance().save_user_data1();
            }
        }
    }
    public void Set_firstPetIndex(int _value)
    {
        m_firstPetIndex = _value;
    }
    /// <summary>
    /// Plain field with no setter logic, so assigning it saves nothing here.
    /// </summary>
    public ObscuredInt selectedPetIndex = 1;

    ObscuredInt m_firstMercenaryIndex = 1;
    public int firstMercenaryIndex
    {
        get
        {
            return m_firstMercenaryIndex;
        }
        set
        {
            int prev = m_firstMercenaryIndex;
            m_firstMercenaryIndex = value;
            
            if (prev != m_firstMercenaryIndex)
            {
                DataManager.instance().m_baseData.firstMercenary = m_firstMercenaryIndex;
                DataManager.instance().save_user_data1();
            }
        }
    }
    public void Set_firstMercenaryIndex(int _value)
    {
        m_firstMercenaryIndex = _value;
    }

    ObscuredInt m_firstHonIndex = 1;
    public int firstHonIndex
    {
        get
        {
            return m_firstHonIndex;
        }
        set
        {
            int prev = m_firstHonIndex;
            m_firstHonIndex = value;

            if (prev != m_firstHonIndex)
            {
                DataManager.instance().m_baseData.firstHon = m_firstHonIndex;
                DataManager.instance().save_user_data1();
            }
        }
    }
    public void Set_firstHonIndex(int _value)
    {
        m_firstHonIndex = _value;
    }

    ObscuredInt m_secondHonIndex = 0;
    public int secondHonIndex
    {
        get
        {
            return m_secondHonIndex;
        }
        set
        {
            int prev = m_secondHonIndex;
            m_secondHonIndex = value;

            if (prev != m_secondHonIndex)
            {
                DataManager.instance().m_baseData.secondHon = m_secondHonIndex;
                DataManager.instance().save_user_data1();
            }
        }
    }
    public void Set_secondHonIndex(int _value)
    {
        m_secondHonIndex = _value;
    }

    ObscuredInt m_thirdHonIndex = 0;
    public int thirdHonIndex
    {
        get
        {
            return m_thirdHonIndex;
        }
        set
        {
            int prev = m_thirdHonIndex;
            m_thirdHonIndex = value;

            if (prev != m_thirdHonIndex)
            {
                DataManager.instance().m_baseData.thirdHon = m_thirdHonIndex;
                DataManager.instance().save_user_data1();
            }
        }
    }
    public void Set_thirdHonIndex(int _value)
    {
        m_thirdHonIndex = _value;
    }

    ObscuredInt m_fourthHonIndex = 0;
    public int fourthHonIndex
    {
        get
        {
            return m_fourthHonIndex;
        }
        set
        {
            int prev = m_fourthHonIndex;
            m_fourthHonIndex = value;

            if (prev != m_fourthHonIndex)
            {
                DataManager.instance().m_baseData.fourthHon = m_fourthHonIndex;
                DataManager.instance().save_user_data1();
            }
        }
    }
    public void Set_fourthHonIndex(int _value)
    {
        m_fourthHonIndex = _value;
    }

    /// <summary>
    /// Maps slots 3, 2 and 1 to the fourth, third and second index; every other slot value,
    /// including 0, negatives and values above 3, returns the first.
    /// </summary>
    public int get_hon_index(int _slot)
    {
        if (_slot == 3)
        {
            return m_fourthHonIndex;
        }
        else if (_slot == 2)
        {
            return m_thirdHonIndex;
        }
        else if (_slot == 1)
        {
            return m_secondHonIndex;
        }
        else
        {
            return m_firstHonIndex;
        }
    }
    /// <summary>
    /// Puts _index into one slot and clears it from at most one other slot. The other slots are
    /// checked in a fixed order that stops at the first match, which keeps one index out of two
    /// slots. Example: slots (5,7,0,0) and set_hon_index(2,7): third becomes 7, fourth is not 7,
    /// second is 7 and becomes 0, giving (5,0,7,0). Each property assignment saves on its own, so
    /// one move can save twice. Slot values other than 1 to 3 write the first slot.
    /// </summary>
    public void set_hon_index(int _slot, int _index)
    {
        if (_slot == 3)
        {
            fourthHonIndex = _index;

            if (thirdHonIndex == _index)
            {
                thirdHonIndex = 0;
            }
            else if (secondHonIndex == _index)
            {
                secondHonIndex = 0;
            }
            else if (firstHonIndex == _index)
            {
                firstHonIndex = 0;
            }
        }
        else if (_slot == 2)
        {
            thirdHonIndex = _index;

            if (fourthHonIndex == _index)
            {
                fourthHonIndex = 0;
            }
            else if (secondHonIndex == _index)
            {
                secondHonIndex = 0;
            }
            else if (firstHonIndex == _index)
            {
                firstHonIndex = 0;
            }
        }
        else if (_slot == 1)
        {
            secondHonIndex = _index;

            if (fourthHonIndex == _index)
            {
                fourthHonIndex = 0;
            }
            else if (thirdHonIndex == _index)
            {
                thirdHonIndex = 0;
            }
            else if (firstHonIndex == _index)
            {
                firstHonIndex = 0;
            }
        }
        else
        {
            firstHonIndex = _index;

            if (fourthHonIndex == _index)
            {
                fourthHonIndex = 0;
            }
            else if (thirdHonIndex == _index)
            {
                thirdHonIndex = 0;
            }
            else if (secondHonIndex == _index)
            {
                secondHonIndex = 0;
            }
        }
    }
    
    [HideInInspector] public ObscuredInt m_infinityHighScore = 0;

    /// <summary>
    /// Capacity values editable in the inspector; m_stageMax caps set_last_map_id.
    /// </summary>
    public int m_heroSlotLimit = 2;
    public int m_heroLimit = 4;
    public int m_heroMax = 4;
    public int m_petLimit = 2;
    public int m_petMax = 2;
    public int m_mercenaryLimit = 4;
    public int m_mercenaryMax = 4;
    public int m_honSlotLimit = 4;
    public int m_honLimit = 20;
    public int m_honMax = 26;
    public int m_stageMax = 50;
    
    /// <summary>
    /// On first use it creates a GameObject named "Globals" carrying this component. Once the
    /// registered instance has been destroyed it returns null instead of creating a replacement, so
    /// callers running during shutdown must handle null.
    /// </summary>
    public static Globals instance()
    {
        if (s_appIsQuitting)
        {
            return null;
        }

        if (null == s_instance)
        {
            GameObject go = new GameObject();
            go.name = "Globals";
            s_instance = go.AddComponent(typeof(Globals)) as Globals;
        }

        return s_instance;
    }

    /// <summary>
    /// When prefsKey is edited in the inspector during play, the key is re-applied at once; in edit
    /// mode nothing is set.
    /// </summary>
    private void OnValidate()
    {
        if (Application.isPlaying)
        {
            ObscuredPrefs.CryptoKey = this.prefsKey;
        }
    }

    /// <summary>
    /// Only the registered singleton marks the app as quitting, so destroying an extra Globals
    /// leaves instance() working.
    /// </summary>
    private void OnDestroy()
    {
        if (s_instance == this)
            s_appIsQuitting = true;
    }

    /// <summary>
    /// _Awake comes from StaticObject. After the screen size is captured, the crypto key and tamper
    /// callbacks are set before init_data, which reads ObscuredPrefs.
    /// </summary>
    private void Awake()
    {
        _Awake();

        m_dw = Screen.width;
        m_dh = Screen.height;

        ObscuredPrefs.CryptoKey = this.prefsKey;
        ObscuredPrefs.onAlterationDetected = SavesAlterationDetected;
        ObscuredPrefs.onPossibleForeignSavesDetected = ForeignSavesDetected;

        init_data();
    }

    /// <summary>
    /// Reloads the first-run flag, accept date, language, game speed and the monster info store.
    /// Currencies, sound and slot indices are not read here and keep their field values until their
    /// Set_ methods are called. Every call also sends a custom analytics event with the same fixed
    /// parameters.
    /// </summary>
    public void init_data()
    {
        m_firstRun = ObscuredPrefs.GetInt("firstRun", 1) == 1;
        m_acceptDate = ObscuredPrefs.GetString("acceptDate", string.Empty);
        m_selectedLanguage = PlayerPrefs.GetInt("language", (int)Application.systemLanguage);
        m_gameSpeed = PlayerPrefs.GetInt("gameSpeed", 1);
        m_showMonsterInfo.init("monster", PlayerPrefs.GetString("monster_k"), PlayerPrefs.GetString("monster_v"));

        string eventName = "KgPlayerPrefs";
        Dictionary<string, object> param = new Dictionary<string, object>();
        param.Add("Platform", "Android");
        Analytics.CustomEvent(eventName, param);
    }

    /// <summary>
    /// Initialises DOTween with recycling off and logging limited to errors.
    /// </summary>
    void Start()
    {
        DOTween.Init(false, true, LogBehaviour.ErrorsOnly);
    }

    /// <summary>
    /// Each detection handler sets its flag and logs; none of them stops play or changes saved
    /// data.
    /// </summary>
    public void OnSpeedHackDetected()
    {
        speedHackDetected = true;
        Debug.Log("Speed hack Detected!");
    }
    public void OnTimeCheatingDetected()
    {
        timeCheatingDetected = true;
        Debug.Log("Time cheating Detected!");
    }
    void OnTimeCheatingError()
    {
        // occurs when time provider fails to get proper time data.
        // helpful to distinguish between device problems and actual cheating.
        Debug.LogWarning("Could not get online time at Time Cheating Detector!");
    }
    public void OnInjectionDetected()
    {
        injectionDetected = true;
        Debug.Log("Injection Detected!");
    }
    public void OnInjectionDetectedWithCause(string cause)
    {
        injectionDetected = true;

        Debug.Log("Injection Detected! Cause: " + cause);
    }
    public void OnObscuredTypeCheatingDetected()
    {
        // if this happens - don't trust ObscuredPrefs to proper saves loading,
        // if you don't use these values they are harmless.
        obscuredTypeCheatDetected = true;
        Debug.Log("Obscured Vars Cheating Detected!");
    }
    public void OnWallHackDetected()
    {
        wallHackCheatDetected = true;
        Debug.Log("Wall hack Detected!");
    }

    // this method would be triggered if saved crypted prefences alteration detected.
    // see ObscuredPrefs for details
    void SavesAlterationDetected()
    {
        savesAlterationDetected = true;
    }

    // this method would be triggered if saved crypted prefences detected from another device.
    // see ObscuredPrefs for details
    void ForeignSavesDetected()
    {
        foreignSavesDetected = true;
    }

    /// <summary>
    /// Set by the handlers above and never cleared within this class.
    /// </summary>
    bool savesAlterationDetected = false;
    bool foreignSavesDetected = false;
    bool injectionDetected = false;
    bool speedHackDetected = false;
    bool timeCheatingDetected = false;
    bool obscuredTypeCheatDetected = false;
    bool wallHackCheatDetected = false;

    /// <summary>
    /// Multiplier for the current difficulty; the final return of 1.0 covers values outside the
    /// three named cases, such as an int cast to the enum.
    /// </summary>
    public float get_difficulty_rate()
    {
        switch(m_eDifficulty)
        {
            case DIFFICULTY.Story: return 0.75f;
            case DIFFICULTY.Challenge: return 1.0f;
            case DIFFICULTY.Hard: return 1.25f;
        }

        return 1.0f;
    }

    /// <summary>
    /// id is 1-based, so id 3 reads entry index 2, and ids beyond the list length report 0 stars.
    /// This relies on list position matching the stage id, which save_star keeps by appending only
    /// the next stage.
    /// </summary>
    public int get_clear_state_star(int id)
    {
        if (id > DataManager.instance().m_userData.m_listClearedStage.Count)
        {
            return 0;
        }

        return DataManager.instance().m_userData.m_listClearedStage[id - 1].cnt;
    }

    /// <summary>
    /// True for stages past the end of the list or whose stored count is 0.
    /// </summary>
    public bool is_first_clear_stage(int id)
    {
        if (id > DataManager.instance().m_userData.m_listClearedStage.Count)
        {
            return true;
        }

        return DataManager.instance().m_userData.m_listClearedStage[id - 1].cnt == 0;
    }

    /// <summary>
    /// Saves only the next unrecorded stage or one already recorded; a level more than one past the
    /// list end is ignored. Stars are awarded as the increase over the best previous count.
    /// </summary>
    public void save_star(ObscuredInt cntStar)
    {
        if (m_level > DataManager.instance().m_userData.m_listClearedStage.Count + 1)
        {
            return;
        }

        bool changedData = false;
        // First clear: with 3 entries and m_level 4, {id 4, cnt} is appended and all of cntStar
        // goes to curStar. Exactly 3 stars on a first clear also adds a trophy.
        if (m_level > DataManager.instance().m_userData.m_listClearedStage.Count)
        {
            _DataIC data;
            data = new _DataIC();
            data.id = m_level;
            data.cnt = cntStar;

            DataManager.instance().m_userData.m_listClearedStage.Add(data);

            changedData = true;

            if (cntStar == 3)
            {
                curTrophy++;
            }

            curStar += cntStar;
        }
        else if (DataManager.instance().m_userData.m_listClearedStage[m_level - 1].cnt < cntStar)
        {
            // The entry is read out, changed and stored back at the same index.
            _DataIC data = DataManager.instance().m_userData.m_listClearedStage[m_level - 1];
            // Example: stored 2 and new 4 gives diff 2 and curStar += 2. Since 4 >= 3 and 4 - 2 =
            // 2 < 3, a trophy is granted; improving from 3 to 5 grants none.
            int diff = cntStar - data.cnt;
            if (diff > 0)
            {
                curStar += diff;
            }

            data.cnt = cntStar;
            DataManager.instance().m_userData.m_listClearedStage[m_level - 1] = data;

            changedData = true;

            // cntStar - diff equals the previous stored count, so this fires only when the 3-star
            // line is crossed.
            if (cntStar >= 3 && cntStar - diff < 3)
            {
                curTrophy++;
            }
        }

        // clear_stage runs only when a record was added or improved, and it receives the new
        // count.
        if (changedData)
        {
            DataManager.instance().clear_stage(m_level, cntStar, true);
        }
    }

    /// <summary>
    /// Returns the id of the first recorded stage with 0 stars, or else the stage after the last
    /// recorded one, which is 1 when nothing is recorded. Unlike set_last_map_id, the result is not
    /// capped by m_stageMax.
    /// </summary>
    public int get_last_map_id()
    {
        for (int i = 0; i < DataManager.instance().m_userData.m_listClearedStage.Count; i++)
        {
            if (DataManager.instance().m_userData.m_listClearedStage[i].cnt == 0)
            {
                return DataManager.instance().m_userData.m_listClearedStage[i].id;
            }
        }

        return DataManager.instance().m_userData.m_listClearedStage.Count + 1;
    }

    public void set_last_map_id()
    {
        for (int i = 0; i < DataManager.instance().m_userData.m_listClearedStage.Count; i++)
        {
            if (DataManager.instance().m_userData.m_listClearedStage[i].cnt == 0)
            {
                m_level = DataManager.instance().m_userData.m_listClearedStage[i].id;
                return;
            }
        }

        m_level = DataManager.instance().m_userData.m_listClearedStage.Count + 1;
        // Example: 50 entries all with stars gives 51, which is capped back to 50 when m_stageMax
        // is 50.
        if (m_level > m_stageMax)
        {
            m_level = m_stageMax;
        }
    }

    /// <summary>
    /// Unsaved counters for the hero-room badge: the on_add methods increment, the on_open methods
    /// reset to zero, and both refresh the badge.
    /// </summary>
    int m_newCountHero = 0;
    int m_newCountHon = 0;
    int m_newCountMercenary = 0;

    public void on_add_hero()
    {
        m_newCountHero++;
        show_new_hero_room();
    }

    public void on_open_hero()
    {
        m_newCountHero = 0;
        show_new_hero_room();
    }

    public void on_add_hon()
    {
        m_newCountHon++;
        show_new_hero_room();
    }

    public void on_open_hon()
    {
        m_newCountHon = 0;
        show_new_hero_room();
    }

    public void on_add_mercenary()
    {
        m_newCountMercenary++;
        show_new_hero_room();
    }

    public void on_open_mercenary()
    {
        m_newCountMercenary = 0;
        show_new_hero_room();
    }

    /// <summary>
    /// The badge is shown when any of the three counters is non-zero. Without a lobby it returns
    /// early, but the counters have already changed, so the badge catches up on the next call made
    /// while the lobby exists.
    /// </summary>
    void show_new_hero_room()
    {
        if (SceneLobby.instance() == null)
        {
            return;
        }

        if (m_newCountHero == 0 && m_newCountHon == 0 && m_newCountMercenary == 0)
        {
            Transform raw = SceneLobby.instance().m_menuHeroRoom.Find("Raw_New");
            if (raw)
            {
                raw.gameObject.SetActive(false);
            }
        }
        else
        {
            Transform raw = SceneLobby.instance().m_menuHeroRoom.Find("Raw_New");
            if (raw)
            {
                raw.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Same badge scheme for the quest menu, driven by the first7 and daily counters.
    /// </summary>
    int m_newCountFirst7 = 0;
    int m_newCountDaily = 0;

    public void on_add_first7()
    {
        m_newCountFirst7++;
        show_new_quest();
    }

    public void on_open_first7()
    {
        m_newCountFirst7 = 0;
        show_new_quest();
    }

    public void on_add_daily()
    {
        m_newCountDaily++;
        show_new_quest();
    }

    public void on_open_daily()
    {
        m_newCountDaily = 0;
        show_new_quest();
    }

    void show_new_quest()
    {
        if (SceneLobby.instance() == null)
        {
            return;
        }

        if (m_newCountFirst7 == 0 && m_newCountDaily == 0)
        {
            Transform raw = SceneLobby.instance().m_menuQuest.Find("Raw_New");
            if (raw)
            {
                raw.gameObject.SetActive(false);
            }
        }
        else
        {
            Transform raw = SceneLobby.instance().m_menuQuest.Find("Raw_New");
            if (raw)
            {
                raw.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Same badge scheme for the shop menu, driven by the chest and in-game counters.
    /// </summary>
    int m_newCountChest = 0;
    int m_newCountInGame = 0;

    public void on_add_shop_chest()
    {
        m_newCountChest++;
        show_new_shop();
    }

    public void on_open_chest()
    {
        m_newCountChest = 0;
        show_new_shop();
    }

    public void on_add_shop_ingame()
    {
        m_newCountInGame++;
        show_new_shop();
    }

    public void on_open_ingame()
    {
        m_newCountInGame = 0;
        show_new_shop();
    }

    void show_new_shop()
    {
        if (SceneLobby.instance() == null)
        {
            return;
        }

        if (m_newCountChest == 0 && m_newCountInGame == 0)
        {
            Transform raw = SceneLobby.instance().m_menuShop.Find("Raw_New");
            if (raw)
            {
                raw.gameObject.SetActive(false);
            }
        }
        else
        {
            Transform raw = SceneLobby.instance().m_menuShop.Find("Raw_New");
            if (raw)
            {
                raw.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Requires at least 50 recorded stages and a count of at least 4 in every entry, while
    /// cleared_all_hard applies the same test with 5. The 50 is a literal and does not follow
    /// m_stageMax.
    /// </summary>
    public bool cleared_all_challenge()
    {
        if (DataManager.instance().m_userData.m_listClearedStage.Count < 50)
        {
            return false;
        }

        for (int i = 0; i < DataManager.instance().m_userData.m_listClearedStage.Count; i++)
        {
            if (DataManager.instance().m_userData.m_listClearedStage[i].cnt < 4)
            {
                return false;
            }
        }

        return true;
    }

    public bool cleared_all_hard()
    {
        if (DataManager.instance().m_userData.m_listClearedStage.Count < 50)
        {
            return false;
        }

        for (int i = 0; i < DataManager.instance().m_userData.m_listClearedStage.Count; i++)
        {
            if (DataManager.instance().m_userData.m_listClearedStage[i].cnt < 5)
            {
                return false;
            }
        }

        return true;
    }
}

[System.Serializable]
public class UserEtcDataV1
{
    public UserEtcDataV1()
    {

    }

    public void clear()
    {

    }
}
