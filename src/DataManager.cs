/*
 * Keeps a Unity game's player profile on disk as a lazily created singleton component. The profile
 * is one header object written with BinaryFormatter, plus seven blobs (base values, items, cleared
 * stages, two string dictionaries, units and upgrades); each blob is serialized through Helper and
 * encrypted with a key string built from the header's secureKey. On Start it either seeds a new
 * profile and saves every file, or loads all files and copies the base values into Globals. The
 * header must be read before any other file, because every other key is derived from the secureKey
 * it holds. Cloud save and load move the same eight blobs under fixed names, but encrypt them with
 * keys built from Globals.instance().prefsKey2 instead of secureKey.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using System.Runtime.Serialization.Formatters.Binary;
using CodeStage.AntiCheat.ObscuredTypes;
using Core.Crypto;

/// <summary>
/// Scene singleton that owns the in-memory profile (m_secureData, m_baseData, m_userData) and
/// converts it to and from local files and cloud records.
/// </summary>
public class DataManager : StaticObject
{
    /// <summary>
    /// Written into m_secureData.version by every save_user_data. load() rewrites all files when
    /// the stored version differs, so raising this value forces a full re-save on the next load.
    /// </summary>
    public static int SL_VERSION = 1;
    /// <summary>
    /// Set only when the live singleton is destroyed. After that, instance() returns null instead
    /// of creating a fresh GameObject during teardown.
    /// </summary>
    private static bool s_appIsQuitting = false;
    private static DataManager s_instance;
    /// <summary>
    /// m_isLoaded turns true at the end of either Start branch and of load(). load() also clears
    /// m_isNeedLoad.
    /// </summary>
    [HideInInspector] public bool m_isLoaded = false;
    [HideInInspector] public bool m_isNeedLoad = false;
	[HideInInspector] public OTP m_otp = new OTP();
	[HideInInspector] public RandomDewdney m_rand = new RandomDewdney();
    /// <summary>
    /// Header holding secureKey, the three generator parameters, the two name parts and the save
    /// version. load_user_data and on_load_datas_from_cloud replace the whole object, not single
    /// fields.
    /// </summary>
    [HideInInspector] public UserSecureData m_secureData = new UserSecureData();
    [HideInInspector] public UserBaseData m_baseData = new UserBaseData();
    [HideInInspector] public UserData m_userData = new UserData();
    
	/// <summary>
	/// Each flag is true while the matching iCloud coroutine runs and false once it reaches its
	/// end.
	/// </summary>
	public bool isSaveCloudData = false;
	public bool isLoadCloudData = false;

	/// <summary>
	/// Returns the existing component, or builds a GameObject named "DataManager" and adds one on
	/// first use. Unity calls Start for a component added this way on a later frame, so the profile
	/// is not loaded when this returns.
	/// </summary>
	public static DataManager instance()
    {
        // Returns null once the singleton has been destroyed, so callers must handle null during
        // shutdown.
        if (s_appIsQuitting)
            return null;

        if (null == s_instance)
        {
            var gameObj = new GameObject();
            gameObj.name = "DataManager";
            s_instance = gameObj.AddComponent(typeof(DataManager)) as DataManager;
        }
        return s_instance;
    }

    void Awake()
    {
        // Defers to the StaticObject base hook.
        _Awake();
    }

    /// <summary>
    /// Chooses between first-run setup and a normal load, and leaves m_isLoaded true either way.
    /// </summary>
    void Start()
    {
        // Resets the flag and user data before deciding, so no stale lists survive into either
        // branch.
        m_isLoaded = false;
        m_userData.clear();

		bool isFirst = false;
		// The marker defaults to 0 when absent, so a fresh install or wiped prefs always takes the
		// first-run path.
		int versionDate = ObscuredPrefs.GetInt ("versionDate", 0);
		if (versionDate < 20180520) {
            isFirst = true;
        } else {
            // Only the header is read here, to find out whether a profile exists. A missing
            // userData.dat leaves the default header, whose secureKey of 0 also counts as first
            // run.
            load_user_data();
            if (0 == m_secureData.secureKey)
                isFirst = true;
        }

        if (true == isFirst){
            // Wipes all prefs before the marker is written, so the new marker survives the wipe.
            PlayerPrefs.DeleteAll();
			ObscuredPrefs.SetInt ("versionDate", 20180520);
            // Seeds Unity's generator from the clock ticks truncated to int. Range's upper bound
            // is exclusive, so randomS and randomK fall in 1001..65534 and randomM in 1001..32766.
            UnityEngine.Random.InitState((int)DateTime.Now.Ticks);
            m_secureData.randomS = UnityEngine.Random.Range(1001, 65535);
            m_secureData.randomM = (uint)UnityEngine.Random.Range(1001, 32767);
            m_secureData.randomK = (uint)UnityEngine.Random.Range(1001, 65535);

            // Seeds m_rand with the three stored parameters and takes the key as its next output
            // plus one. The key must exist before save(), because every encrypted file's key
            // string embeds it.
            m_rand.init(instance().m_secureData.randomS, instance().m_secureData.randomM, instance().m_secureData.randomK, 1000000u);
            m_secureData.secureKey = m_rand.rand() + 1;

			// A default GUID string is 36 characters, so name2 gets the first 20 and name gets the
			// last 16.
			string _name = Guid.NewGuid().ToString();
			m_secureData.name = _name.Substring (20);
			m_secureData.name2 = _name.Substring (0, 20);

            // Starting roster: Hero ids 1 and 2, Hon ids 1 to 26, and HonPiece items 24 to 26 with
            // 100 each. The Mercenary entry is the only one whose last argument is 1.
            m_userData.add_unit (new UnitUserData (1, "Hero", 0, 0));
            m_userData.add_unit (new UnitUserData (2, "Hero", 0, 0));
            m_userData.add_unit (new UnitUserData (1, "Hon", 0, 0));
            m_userData.add_unit (new UnitUserData (2, "Hon", 0, 0));
            m_userData.add_unit (new UnitUserData (3, "Hon", 0, 0));
            m_userData.add_unit (new UnitUserData (4, "Hon", 0, 0));
            m_userData.add_unit (new UnitUserData (5, "Hon", 0, 0));
            m_userData.add_unit (new UnitUserData (6, "Hon", 0, 0));
            m_userData.add_unit (new UnitUserData (7, "Hon", 0, 0));
            m_userData.add_unit (new UnitUserData (8, "Hon", 0, 0));
            m_userData.add_unit (new UnitUserData (9, "Hon", 0, 0));
            m_userData.add_unit (new UnitUserData (10, "Hon", 0, 0));
            m_userData.add_unit (new UnitUserData (11, "Hon", 0, 0));
            m_userData.add_unit (new UnitUserData (12, "Hon", 0, 0));
            m_userData.add_unit (new UnitUserData (13, "Hon", 0, 0));
            m_userData.add_unit (new UnitUserData (14, "Hon", 0, 0));
            m_userData.add_unit (new UnitUserData (15, "Hon", 0, 0));
            m_userData.add_unit (new UnitUserData (16, "Hon", 0, 0));
            m_userData.add_unit (new UnitUserData (17, "Hon", 0, 0));
            m_userData.add_unit (new UnitUserData (18, "Hon", 0, 0));
            m_userData.add_unit (new UnitUserData (19, "Hon", 0, 0));
            m_userData.add_unit (new UnitUserData (20, "Hon", 0, 0));
            m_userData.add_unit (new UnitUserData (21, "Hon", 0, 0));
            m_userData.add_unit (new UnitUserData (22, "Hon", 0, 0));
            m_userData.add_unit (new UnitUserData (23, "Hon", 0, 0));
            m_userData.add_unit (new UnitUserData (24, "Hon", 0, 0));
            m_userData.add_unit (new UnitUserData (25, "Hon", 0, 0));
            m_userData.add_unit (new UnitUserData (26, "Hon", 0, 0));
            m_userData.add_item (new ItemUserData (24, "HonPiece", 100, 0));
            m_userData.add_item (new ItemUserData (25, "HonPiece", 100, 0));
            m_userData.add_item (new ItemUserData (26, "HonPiece", 100, 0));
            m_userData.add_unit (new UnitUserData (1, "Mercenary", 0, 1));
            
			// Flushes the marker first, then lets Globals set its defaults, then writes all eight
			// files with the new key.
			ObscuredPrefs.Save ();
			Globals.instance ().init_data ();
            save();
            m_isLoaded = true;
        }else{
            // Loads every file, then pushes the base values into Globals, casting the numeric
            // fields to int. on_load_data_from_cloud repeats the same copy.
            load();

            Globals.instance().Set_curGold((int)m_baseData.gold);
            Globals.instance().Set_curGems((int)m_baseData.gem);
            Globals.instance().Set_curStar((int)m_baseData.star);
            Globals.instance().Set_curTrophy((int)m_baseData.trophy);
            Globals.instance().Set_curTrophyOpenCount((int)m_baseData.trophyOpen);
            Globals.instance().Set_soundOn(m_baseData.soundOn);
            Globals.instance().Set_musicOn(m_baseData.musicOn);
			Globals.instance ().Set_tutorialStep (m_baseData.tutorialStep);
			Globals.instance ().Set_firstHeroIndex (m_baseData.firstHero);
			Globals.instance ().Set_secondHeroIndex (m_baseData.secondHero);
			Globals.instance ().Set_firstPetIndex (m_baseData.firstPet);
			Globals.instance ().Set_firstMercenaryIndex (m_baseData.firstMercenary);
			Globals.instance ().Set_firstHonIndex (m_baseData.firstHon);
			Globals.instance ().Set_secondHonIndex (m_baseData.secondHon);
			Globals.instance ().Set_thirdHonIndex (m_baseData.thirdHon);
			Globals.instance ().Set_fourthHonIndex (m_baseData.fourthHon);
        }
    }

    /// <summary>
    /// Only the registered singleton sets the quitting flag, so destroying a duplicate component
    /// does not disable instance().
    /// </summary>
    void OnDestroy()
    {
        if (s_instance == this)
            s_appIsQuitting = true;
    }

    void OnApplicationQuit()
    {
    }

    void OnApplicationPause(bool pause)
    {
    }

    /// <summary>
    /// The cleared-stage list is indexed by stage id minus one, with ids starting at 1. Ids may
    /// only overwrite an existing entry or append the next one. For example, with Count 3, id 5 is
    /// ignored (3 + 1 &lt; 5), id 4 is appended, and id 2 updates index 1.
    /// </summary>
    public void clear_stage(int _id, int _star, bool _save = true){
        if (m_userData.m_listClearedStage.Count + 1 < _id)
            return;

        // Append case: the id is exactly Count + 1, so the new entry lands at index _id - 1.
        if (m_userData.m_listClearedStage.Count < _id){
            m_userData.m_listClearedStage.Add (new _DataIC(_id, _star));
            if(true == _save)
                save_etc_data2();
            return;
        }

        // Copies the element out, sets cnt and stores it back. If _DataIC is a struct, changing
        // the copy alone would not update the list. The star value replaces the old one even when
        // it is lower.
        _DataIC data = m_userData.m_listClearedStage [_id - 1];
        data.cnt = (ObscuredInt)_star;
        m_userData.m_listClearedStage [_id - 1] = data;
        if(true == _save)
            save_etc_data2();
    }

	public void connect_to_server()
	{
	}

	public void send_chat(String _message)
	{
	}

	public void disconnect()
	{
	}

	#region save & load

	/// <summary>
	/// Order matters: load_user_data runs first because every other file's key is built from the
	/// secureKey it restores. Any missing file keeps its current in-memory value.
	/// </summary>
	public void load(){
        load_user_data ();
        load_user_data1 ();
        load_etc_data1 ();
        load_etc_data2 ();
        	load_etc_data3 ();
       	 	load_etc_data4 ();
        	load_etc_data5 ();
        	load_etc_data6 ();

            // A version mismatch rewrites every file, stamping the current SL_VERSION into the
            // header.
            if (m_secureData.version != SL_VERSION)
                save ();

        m_isLoaded = true;
        m_isNeedLoad = false;
    }

	/// <summary>
	/// Reads the header with BinaryFormatter and replaces m_secureData wholesale. It returns early
	/// without a file, leaving the current header in place.
	/// </summary>
	public void load_user_data(){
		string path = Application.persistentDataPath + "/userData.dat";
		if (!File.Exists (path))
			return;

		BinaryFormatter bf = new BinaryFormatter ();
		FileStream file = File.Open (path, FileMode.Open);
		m_secureData = (UserSecureData)bf.Deserialize (file);
		file.Close ();
    }

    /// <summary>
    /// Reads the whole file and decrypts it with key string ".1" plus secureKey, the same string
    /// save_user_data1 builds. Changing either side alone makes existing files unreadable.
    /// </summary>
    public void load_user_data1() {
		string path = Application.persistentDataPath + "/userData1.dat";
		if (!File.Exists (path))
			return;

        FileStream stream = File.Open(Application.persistentDataPath + "/userData1.dat", FileMode.Open);
        byte[] data = new byte[stream.Length];
        stream.Read(data, 0, (int)stream.Length);

        string secureKey = "WDD^^.1" + m_secureData.secureKey + "Hello~!";
        UserBaseData result = Helper.Deserialize<UserBaseData>(Helper.Decrypt(data, secureKey));
        m_baseData = result;
        stream.Close();
    }

    /// <summary>
    /// The etc files pair userEtcDataN with key digit N+1 (".2" to ".7"). Each loader and its
    /// save_etc_dataN must build identical strings.
    /// </summary>
    public void load_etc_data1() {
		string path = Application.persistentDataPath + "/userEtcData1.dat";
		if (!File.Exists (path))
			return;

        FileStream stream = File.Open(Application.persistentDataPath + "/userEtcData1.dat", FileMode.Open);
        byte[] data = new byte[stream.Length];
        stream.Read(data, 0, (int)stream.Length);

        string secureKey = "WDD^^.2" + m_secureData.secureKey + "Hello~!";
        Dictionary<string, List<ItemUserData>> result = Helper.Deserialize<Dictionary<string, List<ItemUserData>>>(Helper.Decrypt(data, secureKey));
        m_userData.m_itemUserData = result;
        stream.Close();
    }

    public void load_etc_data2() {
		string path = Application.persistentDataPath + "/userEtcData2.dat";
		if (!File.Exists (path))
			return;

        FileStream stream = File.Open(Application.persistentDataPath + "/userEtcData2.dat", FileMode.Open);
        byte[] data = new byte[stream.Length];
        stream.Read(data, 0, (int)stream.Length);

        string secureKey = "WDD^^.3" + m_secureData.secureKey + "Hello~!";
        // Replaces the cleared-stage list. clear_stage relies on its positions matching stage ids.
        m_userData.m_listClearedStage = Helper.Deserialize<List<_DataIC>>(Helper.Decrypt(data, secureKey));
        stream.Close();
    }

    public void load_etc_data3() {
		string path = Application.persistentDataPath + "/userEtcData3.dat";
		if (!File.Exists (path))
			return;

        FileStream stream = File.Open(Application.persistentDataPath + "/userEtcData3.dat", FileMode.Open);
        byte[] data = new byte[stream.Length];
        stream.Read(data, 0, (int)stream.Length);

        string secureKey = "WDD^^.4" + m_secureData.secureKey + "Hello~!";
		Dictionary<string, ObscuredString> result = Helper.Deserialize<Dictionary<string, ObscuredString>>(Helper.Decrypt(data, secureKey));
        // Fills m_seure. load_etc_data4 decodes the same dictionary type into m_coupon with a
        // different key.
        m_userData.m_seure = result;
        stream.Close();
    }

    public void load_etc_data4() {
    	string path = Application.persistentDataPath + "/userEtcData4.dat";
		if (!File.Exists (path))
			return;

        FileStream stream = File.Open(Application.persistentDataPath + "/userEtcData4.dat", FileMode.Open);
        byte[] data = new byte[stream.Length];
        stream.Read(data, 0, (int)stream.Length);

        string secureKey = "WDD^^.5" + m_secureData.secureKey + "Hello~!";
		Dictionary<string, ObscuredString> result = Helper.Deserialize<Dictionary<string, ObscuredString>>(Helper.Decrypt(data, secureKey));
        m_userData.m_coupon = result;
        stream.Close();
    }

    public void load_etc_data5() {
    	string path = Application.persistentDataPath + "/userEtcData5.dat";
		if (!File.Exists (path))
			return;

        FileStream stream = File.Open(Application.persistentDataPath + "/userEtcData5.dat", FileMode.Open);
        byte[] data = new byte[stream.Length];
        stream.Read(data, 0, (int)stream.Length);

        string secureKey = "WDD^^.6" + m_secureData.secureKey + "Hello~!";
		Dictionary<string, List<UnitUserData>> result = Helper.Deserialize<Dictionary<string, List<UnitUserData>>>(Helper.Decrypt(data, secureKey));
        // Replaces the whole unit dictionary, including the roster seeded on first run.
        m_userData.m_units = result;
        stream.Close();
    }

    public void load_etc_data6() {
    	string path = Application.persistentDataPath + "/userEtcData6.dat";
		if (!File.Exists (path))
			return;

        FileStream stream = File.Open(Application.persistentDataPath + "/userEtcData6.dat", FileMode.Open);
        byte[] data = new byte[stream.Length];
        stream.Read(data, 0, (int)stream.Length);

        string secureKey = "WDD^^.7" + m_secureData.secureKey + "Hello~!";
        List<UpgradeUserData> result = Helper.Deserialize<List<UpgradeUserData>>(Helper.Decrypt(data, secureKey));
        m_userData.m_upgrades = result;
        stream.Close();
    }


    /// <summary>
    /// Writes all eight files in the same order load reads them. It does not check dirty flags.
    /// </summary>
    public void save(){
        save_user_data();
        save_user_data1();
        save_etc_data1();
        save_etc_data2();
		save_etc_data3();
		save_etc_data4();
		save_etc_data5();
		save_etc_data6();

        Debug.Log(">>> data saved succssfully.");
    }

    /// <summary>
    /// Rewrites only the etc files whose dirty flag is set. The header and base-data files are
    /// never written here.
    /// </summary>
    public void save_etc(){
        if (m_userData.m_dirty1)
            save_etc_data1();
        if (m_userData.m_dirty2)
            save_etc_data2();
        if (m_userData.m_dirty3)
            save_etc_data3();
        if (m_userData.m_dirty4)
            save_etc_data4();
        if (m_userData.m_dirty5)
            save_etc_data5();
        if (m_userData.m_dirty6)
            save_etc_data6();
    }

    /// <summary>
    /// File.Create truncates any existing file. The version is stamped just before serializing so
    /// the stored header always carries SL_VERSION.
    /// </summary>
    public void save_user_data(){
        BinaryFormatter bf = new BinaryFormatter();
        FileStream file = File.Create(Application.persistentDataPath + "/userData.dat");
        m_secureData.version = SL_VERSION;
        bf.Serialize(file, m_secureData);
        file.Close();
    }

    /// <summary>
    /// Serializes m_baseData, encrypts it with the ".1" key and overwrites userData1.dat.
    /// </summary>
    public void save_user_data1() {
        FileStream stream = File.Create(Application.persistentDataPath + "/userData1.dat");

        string secureKey = "WDD^^.1" + m_secureData.secureKey + "Hello~!";
        byte[] data = Helper.Encrypt(Helper.SerializeToByteArray(m_baseData), secureKey);
        stream.Write(data, 0, data.Length);
        stream.Close();
    }

    /// <summary>
    /// Clears the dirty flag before writing, so save_etc skips this file until the data is marked
    /// dirty again. Each save_etc_dataN follows this pattern.
    /// </summary>
    public void save_etc_data1() {
        m_userData.m_dirty1 = false;
        FileStream stream = File.Create(Application.persistentDataPath + "/userEtcData1.dat");

        string secureKey = "WDD^^.2" + m_secureData.secureKey + "Hello~!";
        byte[] data = Helper.Encrypt(Helper.SerializeToByteArray(m_userData.m_itemUserData), secureKey);
        stream.Write(data, 0, data.Length);
        stream.Close();
    }

    public void save_etc_data2() {
        m_userData.m_dirty2 = false;

        FileStream stream = File.Create(Application.persistentDataPath + "/userEtcData2.dat");

        string secureKey = "WDD^^.3" + m_secureData.secureKey + "Hello~!";
        byte[] data = Helper.Encrypt(Helper.SerializeToByteArray(m_userData.m_listClearedStage), secureKey);
        stream.Write(data, 0, data.Length);
        stream.Close();
    }

    public void save_etc_data3(){
		m_userData.m_dirty3 = false;

        FileStream stream = File.Create(Application.persistentDataPath + "/userEtcData3.dat");

        string secureKey = "WDD^^.4" + m_secureData.secureKey + "Hello~!";
        byte[] data = Helper.Encrypt(Helper.SerializeToByteArray(m_userData.m_seure), secureKey);
        stream.Write(data, 0, data.Length);
        stream.Close();
	}

	public void save_etc_data4(){
		m_userData.m_dirty4 = false;

        FileStream stream = File.Create(Application.persistentDataPath + "/userEtcData4.dat");

        string secureKey = "WDD^^.5" + m_secureData.secureKey + "Hello~!";
        byte[] data = Helper.Encrypt(Helper.SerializeToByteArray(m_userData.m_coupon), secureKey);
        stream.Write(data, 0, data.Length);
        stream.Close();
	}

	public void save_etc_data5(){
		m_userData.m_dirty5 = false;

        FileStream stream = File.Create(Application.persistentDataPath + "/userEtcData5.dat");

        string secureKey = "WDD^^.6" + m_secureData.secureKey + "Hello~!";
        byte[] data = Helper.Encrypt(Helper.SerializeToByteArray(m_userData.m_units), secureKey);
        stream.Write(data, 0, data.Length);
        stream.Close();
    }

    public void save_etc_data6() {
        m_userData.m_dirty6 = false;

        FileStream stream = File.Create(Application.persistentDataPath + "/userEtcData6.dat");

        string secureKey = "WDD^^.7" + m_secureData.secureKey + "Hello~!";
        byte[] data = Helper.Encrypt(Helper.SerializeToByteArray(m_userData.m_upgrades), secureKey);
        stream.Write(data, 0, data.Length);
        stream.Close();
	}

	#endregion

	#region cloud

	/// <summary>
	/// Pushes the eight blobs to GpgsCloud without waiting between calls. Cloud names run one
	/// behind the local etc files: cloud "userData1" holds the items kept locally in
	/// userEtcData1.dat.
	/// </summary>
	public void save_to_cloud(){
		// The header is stored serialized but not encrypted, unlike the other seven records.
		_CloudSaveData save1 = new _CloudSaveData("userDatas", Helper.SerializeToByteArray(m_secureData));
		GpgsCloud.instance ().Save (ref save1);

		// Cloud keys use digits 1 to 7 with prefsKey2 instead of secureKey, so they depend on
		// Globals rather than the header.
		string secureKey1 = "1Win~!" + Globals.instance().prefsKey2 + ".Native()";
		byte[] byteArray2 = Helper.SerializeToByteArray(m_baseData);
		_CloudSaveData save2 = new _CloudSaveData("userData", Helper.Encrypt(byteArray2, secureKey1));
		GpgsCloud.instance ().Save (ref save2);

		string secureKey2 = "2Win~!" + Globals.instance().prefsKey2 + ".Native()";
		byte[] byteArray3 = Helper.SerializeToByteArray(m_userData.m_itemUserData);
		_CloudSaveData save3 = new _CloudSaveData("userData1", Helper.Encrypt(byteArray3, secureKey2));
		GpgsCloud.instance ().Save (ref save3);

		string secureKey3 = "3Win~!" + Globals.instance().prefsKey2 + ".Native()";
		byte[] byteArray4 = Helper.SerializeToByteArray(m_userData.m_listClearedStage);
		_CloudSaveData save4 = new _CloudSaveData("userData2", Helper.Encrypt(byteArray4, secureKey3));
		GpgsCloud.instance ().Save (ref save4);

		string secureKey4 = "4Win~!" + Globals.instance().prefsKey2 + ".Native()";
		byte[] byteArray5 = Helper.SerializeToByteArray(m_userData.m_seure);
		_CloudSaveData save5 = new _CloudSaveData("userData3", Helper.Encrypt(byteArray5, secureKey4));
		GpgsCloud.instance ().Save (ref save5);

		string secureKey5 = "5Win~!" + Globals.instance().prefsKey2 + ".Native()";
		byte[] byteArray6 = Helper.SerializeToByteArray(m_userData.m_coupon);
		_CloudSaveData save6 = new _CloudSaveData("userData4", Helper.Encrypt(byteArray6, secureKey5));
		GpgsCloud.instance ().Save (ref save6);

		string secureKey6 = "6Win~!" + Globals.instance().prefsKey2 + ".Native()";
		byte[] byteArray7 = Helper.SerializeToByteArray(m_userData.m_units);
		_CloudSaveData save7 = new _CloudSaveData("userData5", Helper.Encrypt(byteArray7, secureKey6));
		GpgsCloud.instance ().Save (ref save7);

		string secureKey7 = "7Win~!" + Globals.instance().prefsKey2 + ".Native()";
		byte[] byteArray8 = Helper.SerializeToByteArray(m_userData.m_upgrades);
		_CloudSaveData save8 = new _CloudSaveData("userData6", Helper.Encrypt(byteArray8, secureKey7));
		GpgsCloud.instance ().Save (ref save8);
	}

	/// <summary>
	/// iCloud counterpart of save_to_cloud. Before and after each Save it yields frames until
	/// m_isWorking clears, so only one request is in flight at a time.
	/// </summary>
	IEnumerator co_save_cloud_data(){
		isSaveCloudData = true;
		while (iOS_iCloud.instance ().m_isWorking) {
			yield return null;
		}
		// Same record names and key strings as save_to_cloud, so records written through either
		// path decode with the same handlers.
		iOS_iCloud.instance ().Save ("userDatas", Helper.SerializeToByteArray(m_secureData));
		while (iOS_iCloud.instance ().m_isWorking) {
			yield return null;
		}

		string secureKey1 = "1Win~!" + Globals.instance().prefsKey2 + ".Native()";
		byte[] byteArray2 = Helper.SerializeToByteArray(m_baseData);
		iOS_iCloud.instance ().Save ("userData", Helper.Encrypt(byteArray2, secureKey1));
		while (iOS_iCloud.instance ().m_isWorking) {
			yield return null;
		}

		string secureKey2 = "2Win~!" + Globals.instance().prefsKey2 + ".Native()";
		byte[] byteArray3 = Helper.SerializeToByteArray(m_userData.m_itemUserData);
		iOS_iCloud.instance ().Save ("userData1", Helper.Encrypt(byteArray3, secureKey2));
		while (iOS_iCloud.instance ().m_isWorking) {
			yield return null;
		}

		string secureKey3 = "3Win~!" + Globals.instance().prefsKey2 + ".Native()";
		byte[] byteArray4 = Helper.SerializeToByteArray(m_userData.m_listClearedStage);
		iOS_iCloud.instance ().Save ("userData2", Helper.Encrypt(byteArray4, secureKey3));
		while (iOS_iCloud.instance ().m_isWorking) {
			yield return null;
		}

		string secureKey4 = "4Win~!" + Globals.instance().prefsKey2 + ".Native()";
		byte[] byteArray5 = Helper.SerializeToByteArray(m_userData.m_seure);
		iOS_iCloud.instance ().Save ("userData3", Helper.Encrypt(byteArray5, secureKey4));
		while (iOS_iCloud.instance ().m_isWorking) {
			yield return null;
		}

		string secureKey5 = "5Win~!" + Globals.instance().prefsKey2 + ".Native()";
		byte[] byteArray6 = Helper.SerializeToByteArray(m_userData.m_coupon);
		iOS_iCloud.instance ().Save ("userData4", Helper.Encrypt(byteArray6, secureKey5));
		while (iOS_iCloud.instance ().m_isWorking) {
			yield return null;
		}

		string secureKey6 = "6Win~!" + Globals.instance().prefsKey2 + ".Native()";
		byte[] byteArray7 = Helper.SerializeToByteArray(m_userData.m_units);
		iOS_iCloud.instance ().Save ("userData5", Helper.Encrypt(byteArray7, secureKey6));
		while (iOS_iCloud.instance ().m_isWorking) {
			yield return null;
		}

		string secureKey7 = "7Win~!" + Globals.instance().prefsKey2 + ".Native()";
		byte[] byteArray8 = Helper.SerializeToByteArray(m_userData.m_upgrades);
		iOS_iCloud.instance ().Save ("userData6", Helper.Encrypt(byteArray8, secureKey7));
		while (iOS_iCloud.instance ().m_isWorking) {
			yield return null;
		}
		isSaveCloudData = false;
	}

	/// <summary>
	/// Requests all eight records at once. Callback order depends on GpgsCloud, so the handlers
	/// must not rely on one another. Unlike co_load_cloud_data, nothing here writes the loaded data
	/// back to local files.
	/// </summary>
	public void load_from_cloud(){
		GpgsCloud.instance ().Load ("userDatas", on_load_datas_from_cloud);
        GpgsCloud.instance ().Load ("userData", on_load_data_from_cloud);
		GpgsCloud.instance ().Load ("userData1", on_load_data1_from_cloud);
		GpgsCloud.instance ().Load ("userData2", on_load_data2_from_cloud);
		GpgsCloud.instance ().Load ("userData3", on_load_data3_from_cloud);
		GpgsCloud.instance ().Load ("userData4", on_load_data4_from_cloud);
		GpgsCloud.instance ().Load ("userData5", on_load_data5_from_cloud);
		GpgsCloud.instance ().Load ("userData6", on_load_data6_from_cloud);
	}

	/// <summary>
	/// Waits for any running iCloud job, fetches, then loads the eight records one at a time,
	/// waiting between each.
	/// </summary>
	IEnumerator co_load_cloud_data(){
		isLoadCloudData = true;
		while (iOS_iCloud.instance ().m_isWorking) {
			yield return null;
		}
		iOS_iCloud.instance ().Fetch ();
		while (iOS_iCloud.instance ().m_isWorking) {
			yield return null;
		}

		iOS_iCloud.instance ().Load ("userDatas", (byteArray) => {
			on_load_datas_from_cloud(byteArray);
		});
		// This first wait polls isReceiving. Every later wait polls m_isWorking.
		while(iOS_iCloud.instance().isReceiving) {
			yield return null;
		}

		iOS_iCloud.instance ().Load ("userData", (byteArray) => {
			on_load_data_from_cloud(byteArray);
		});
		while(iOS_iCloud.instance().m_isWorking) {
			yield return null;
		}

		iOS_iCloud.instance ().Load ("userData1", (byteArray) => {
			on_load_data1_from_cloud(byteArray);
		});
		while(iOS_iCloud.instance().m_isWorking) {
			yield return null;
		}

		iOS_iCloud.instance ().Load ("userData2", (byteArray) => {
			on_load_data2_from_cloud(byteArray);
		});
		while(iOS_iCloud.instance().m_isWorking) {
			yield return null;
		}

		iOS_iCloud.instance ().Load ("userData3", (byteArray) => {
			on_load_data3_from_cloud(byteArray);
		});
		while(iOS_iCloud.instance().m_isWorking) {
			yield return null;
		}

		iOS_iCloud.instance ().Load ("userData4", (byteArray) => {
			on_load_data4_from_cloud(byteArray);
		});
		while(iOS_iCloud.instance().m_isWorking) {
			yield return null;
		}

		iOS_iCloud.instance ().Load ("userData5", (byteArray) => {
			on_load_data5_from_cloud(byteArray);
		});
		while(iOS_iCloud.instance().m_isWorking) {
			yield return null;
		}

		iOS_iCloud.instance ().Load ("userData6", (byteArray) => {
			on_load_data6_from_cloud(byteArray);
		});
		while(iOS_iCloud.instance().m_isWorking) {
			yield return null;
		}

		// Re-saves locally once all records are applied. The local keys now come from the cloud
		// header's secureKey, so the local files are rewritten under that key.
		instance ().save ();
		// Applies the language stored in Globals, then refreshes every TranslateText in the scene
		// and the lobby UI so the restored profile appears.
		LocalTextLoader.instance ().set_language ((SystemLanguage)Globals.instance ().selectedLanguage);
		TranslateText[] translates = FindObjectsOfType<TranslateText> ();
		for(int index = 0; index < translates.Length; ++index){
			translates [index].update_ui ();
		}

        SceneLobby.instance().update_ui(true);
		isLoadCloudData = false;
	}
		
	/// <summary>
	/// Deserializes without decrypting, matching how the header was uploaded. Replacing
	/// m_secureData also replaces secureKey, which later local saves and loads use.
	/// </summary>
	public void on_load_datas_from_cloud(byte[] byteArray){ 
		Debug.Log ("on_load_datas_from_cloud");
		UserSecureData secureData = Helper.Deserialize<UserSecureData>(byteArray);
		m_secureData = secureData;
	}

    /// <summary>
    /// Decrypts with the cloud key, replaces the base data and pushes it into Globals the same way
    /// Start's load branch does.
    /// </summary>
    public void on_load_data_from_cloud(byte[] byteArray) {
		Debug.Log ("on_load_data_from_cloud");
		string secureKey = "1Win~!" + Globals.instance().prefsKey2 + ".Native()";
        UserBaseData result = Helper.Deserialize<UserBaseData>(Helper.Decrypt(byteArray, secureKey));
        m_baseData = result;

        Globals.instance().Set_curGold((int)m_baseData.gold);
        Globals.instance().Set_curGems((int)m_baseData.gem);
        Globals.instance().Set_curStar((int)m_baseData.star);
        Globals.instance().Set_curTrophy((int)m_baseData.trophy);
        Globals.instance().Set_curTrophyOpenCount((int)m_baseData.trophyOpen);
        Globals.instance().Set_soundOn(m_baseData.soundOn);
        Globals.instance().Set_musicOn(m_baseData.musicOn);
		Globals.instance ().Set_tutorialStep (m_baseData.tutorialStep);
		Globals.instance ().Set_firstHeroIndex (m_baseData.firstHero);
		Globals.instance ().Set_secondHeroIndex (m_baseData.secondHero);
		Globals.instance ().Set_firstPetIndex (m_baseData.firstPet);
		Globals.instance ().Set_firstMercenaryIndex (m_baseData.firstMercenary);
		Globals.instance ().Set_firstHonIndex (m_baseData.firstHon);
		Globals.instance ().Set_secondHonIndex (m_baseData.secondHon);
		Globals.instance ().Set_thirdHonIndex (m_baseData.thirdHon);
		Globals.instance ().Set_fourthHonIndex (m_baseData.fourthHon);
    }

	public void on_load_data1_from_cloud(byte[] byteArray){
		Debug.Log ("on_load_data1_from_cloud");
		string secureKey = "2Win~!" + Globals.instance().prefsKey2 + ".Native()";
		// Replaces the item dictionary outright, with no merge with local items.
		Dictionary<string, List<ItemUserData>> result = Helper.Deserialize<Dictionary<string, List<ItemUserData>>> (Helper.Decrypt(byteArray, secureKey));
		m_userData.m_itemUserData = result;
	}

	public void on_load_data2_from_cloud(byte[] byteArray){
		Debug.Log ("on_load_data2_from_cloud");
		string secureKey = "3Win~!" + Globals.instance().prefsKey2 + ".Native()";
        // Replaces the cleared-stage list that clear_stage indexes by stage id.
        List<_DataIC> result = Helper.Deserialize<List<_DataIC>> (Helper.Decrypt(byteArray, secureKey));
		m_userData.m_listClearedStage = result;
	}

	public void on_load_data3_from_cloud(byte[] byteArray){
		Debug.Log ("on_load_data3_from_cloud");
		string secureKey = "4Win~!" + Globals.instance().prefsKey2 + ".Native()";
        // The next handler decodes the same dictionary type into m_coupon, but with a different
        // key digit.
        Dictionary<string, ObscuredString> result = Helper.Deserialize<Dictionary<string, ObscuredString>>(Helper.Decrypt(byteArray, secureKey));
		m_userData.m_seure = result;
	}

	public void on_load_data4_from_cloud(byte[] byteArray){
		Debug.Log ("on_load_data4_from_cloud");
		string secureKey = "5Win~!" + Globals.instance().prefsKey2 + ".Native()";
        Dictionary<string, ObscuredString> result = Helper.Deserialize<Dictionary<string, ObscuredString>>(Helper.Decrypt(byteArray, secureKey));
		m_userData.m_coupon = result;
	}

	public void on_load_data5_from_cloud(byte[] byteArray){
		Debug.Log ("on_load_data5_from_cloud");
		string secureKey = "6Win~!" + Globals.instance().prefsKey2 + ".Native()";
        // Replaces the unit dictionary. get_unit_user_data then reads the restored units.
        Dictionary<string, List<UnitUserData>> result = Helper.Deserialize<Dictionary<string, List<UnitUserData>>>(Helper.Decrypt(byteArray, secureKey));
		m_userData.m_units = result;
	}

	public void on_load_data6_from_cloud(byte[] byteArray){
		Debug.Log ("on_load_data6_from_cloud");
		string secureKey = "7Win~!" + Globals.instance().prefsKey2 + ".Native()";
        // Replaces the upgrade list that save_etc_data6 writes locally.
        List<UpgradeUserData> result = Helper.Deserialize<List<UpgradeUserData>>(Helper.Decrypt(byteArray, secureKey));
		m_userData.m_upgrades = result;
	}
	#endregion

    #region user data
    /// <summary>
    /// Forwards to m_userData with the same arguments. The forwarders below do the same, so lookups
    /// always read the current m_userData, even after a load replaced its collections.
    /// </summary>
    public UnitUserData get_unit_user_data(int _id, string _type, bool _add = false)
    {
        return m_userData.get_unit_user_data(_id, _type, _add);
    }

    public UpgradeUserData get_upgrade_user_data(int _id, string _type)
    {
        return m_userData.get_upgrade_user_data(_id, _type);
    }

    public void add_upgrade_user_data(int _id, string _type, int _level)
    {
        m_userData.add_upgrade_user_data(_id, _type, _level);
    }

    public ItemUserData get_item_user_data(int _id, string _type, bool _add = false)
    {
        return m_userData.get_item_user_data(_id, _type, _add);
    }

    #endregion
}
