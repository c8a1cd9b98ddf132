/*
 * Runs the lobby shop popup. It sells chests, gold, in-game items and heroes, and starts store
 * purchases for gems. Each time the popup is enabled, a coroutine rebuilds the gem, gold, item and
 * hero scroll lists one frame apart, then loads the daily silver-chest counter from saved user
 * data. Each button handler checks the player's gems or gold held in Globals, takes the cost,
 * writes the change through DataManager and redraws the affected list. Update and the free-bomb
 * coroutine share the static m_isOpenFreeBomb flag, so the per-frame button refresh stays out of
 * the way while an ad is in progress.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Analytics;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using DG.Tweening;
using CodeStage.AntiCheat.ObscuredTypes;
using Spine.Unity;
using Spine;

public class PopupShop : PopupBase
{
	/// <summary>
	/// The free-chest widgets are driven each frame by Update from the lobby's free-chest timer and
	/// the ad state.
	/// </summary>
	public TextMeshProUGUI m_txtFreeChestTime = null;
	public Button m_btnFreeChest = null;
	public GameObject m_freeChestCover = null;

	/// <summary>
	/// These three are assigned in the inspector, but refresh_item_list overwrites them with the
	/// widgets of the zero-price item row whenever it rebuilds that list.
	/// </summary>
	public Button m_btnFreeBomb = null;
	public GameObject m_freeBombCover = null;
	public GameObject m_freeBombTimeBG = null;

	public TextMeshProUGUI m_txtSilverChestLimit = null;
	public Button m_btnSilverChest = null;
	public TextMeshProUGUI m_txtSilverChestPrice = null;
	public GameObject m_silverChestCover = null;

	public ScrollRect m_scrollRectChest;

	public DynamicScrollView m_gemList = null;
	public DynamicScrollView m_goldList = null;
	public DynamicScrollView m_itemList = null;
	public DynamicScrollView m_heroList = null;
	public Toggle m_tglViewChest = null;
	public Toggle m_tglViewGem = null;
	public Toggle m_tglViewGold = null;

	public Transform m_selectedItemDlg;

	public GameObject m_heroInfo;
	public RawImage m_rawAvatarBG;
	public SkeletonGraphic m_avatar;
	public SkeletonGraphic m_shadow;

	public Text m_name;
	public Text m_description;

	public TextMeshProUGUI m_hp;
	public Slider m_sliderHP;

	public TextMeshProUGUI m_attack;
	public Slider m_sliderAttack;
	public GameObject m_bow;
	public TextMeshProUGUI m_attackBow;
	public Slider m_sliderBow;

	public TextMeshProUGUI m_defence;
	public Slider m_sliderDefence;

	public TextMeshProUGUI m_magicDefence;
	public Slider m_sliderMagicDefence;

	public TextMeshProUGUI m_mobility;
	public Slider m_sliderMobility;

	public RawImage m_skillIcon1;
	public Text m_skillName1;
	public Text m_skillDesc1;
	public Text m_skillType1;
	public Text m_skillOpen1;

	public RawImage m_skillIcon2;
	public Text m_skillName2;
	public Text m_skillDesc2;
	public Text m_skillType2;
	public Text m_skillOpen2;

	public RawImage m_skillIcon3;
	public Text m_skillName3;
	public Text m_skillDesc3;
	public Text m_skillType3;
	public Text m_skillOpen3;

	/// <summary>
	/// Holds the in-game item picked in the item list; cb_ask_buy_item reads it for price, id and
	/// type.
	/// </summary>
	_ItemInfo m_selectedItemInfo;

	/// <summary>
	/// Catalog index into the "Gem" list of the last gem row clicked; on_iap_success reads the
	/// product id from it.
	/// </summary>
	int m_idxCurSelectedGem = -1;

	/// <summary>
	/// Set in Awake, so the most recently awakened popup is the one instance() returns.
	/// </summary>
	static PopupShop s_instance = null;

	/// <summary>
	/// Silver chest gold cost, indexed by today's purchase count: count 0 costs 1000, 1 costs 2000,
	/// 2 costs 3000. The fourth entry is only displayed once the limit of 3 is reached and the
	/// button is disabled. ObscuredInt keeps the values obscured in memory.
	/// </summary>
	static ObscuredInt[] s_silverChestPrice = { 1000, 2000, 3000, 3000 };
	/// <summary>
	/// Gem costs: entry 0 for the gold chest, entry 1 for the ghost chest.
	/// </summary>
	static ObscuredInt[] s_chestPrice = { 600, 1300 };

	/// <summary>
	/// Hero animation names that on_btn_hero_clicked picks from at random; update_hero fills the
	/// list.
	/// </summary>
	List<string> m_listHeroMotion = new List<string>();

	// ----------------------------------------------------------------------

	public static PopupShop instance() { return s_instance; }

	// ----------------------------------------------------------------------

	void Awake()
	{
		s_instance = this;
	}

	void Start()
	{
		// Default selection so that m_selectedItemInfo is never null before the player picks an
		// item.
		m_selectedItemInfo 	= ItemInfoLoader.instance().m_items["InGame"][0];
	}

	void Update()
	{
		
		// The free chest is claimable only when a reward video is loaded and the timer has run
		// down. Until then the cover is shown and the button is disabled.
		if (m_btnFreeChest && SceneLobby.instance().m_freeChestTime)
		{
			if (GoogleAdMob.instance().IsLoadedRewardVideo)
			{
				m_btnFreeChest.interactable = SceneLobby.instance().m_freeChestTime.get_left_time() <= 0.0f;

				m_freeChestCover .SetActive(SceneLobby.instance().m_freeChestTime.get_left_time() > 0.0f);
			}
			else
			{
				m_btnFreeChest.interactable = false;
				m_freeChestCover.SetActive(true);
			}
		}


		// Skipped while a free-bomb ad flow is running, so the button that on_btn_free_bomb
		// disabled is not re-enabled mid-flow.
		if (m_btnFreeBomb && SceneLobby.instance().m_freeBombTime && !m_isOpenFreeBomb)
		{
			if (GoogleAdMob.instance().IsLoadedInterstitial)
			{
				m_btnFreeBomb.interactable = SceneLobby.instance().m_freeBombTime.get_left_time() <= 0.0f;

				m_freeBombCover .SetActive  (SceneLobby.instance().m_freeBombTime.get_left_time() > 0.0f);
				m_freeBombTimeBG.SetActive  (SceneLobby.instance().m_freeBombTime.get_left_time() > 0.0f);
			}
			else
			{
				m_btnFreeBomb.interactable = false;
				m_freeBombCover.SetActive  (true);
				// With no interstitial loaded the countdown background is hidden even if the timer
				// is still running; only the cover is shown.
				m_freeBombTimeBG.SetActive(false);
				
			}
		}
	}

	void OnEnable()
	{
		// Runs as a coroutine so the heavy list rebuilds are spread over several frames instead of
		// stalling the enable frame.
		StartCoroutine(co_on_enable());
	}

	IEnumerator co_on_enable()
	{
		refresh_gem_list();

		yield return null;

		refresh_gold_list();

		yield return null;

		refresh_item_list();

		yield return null;

		refresh_hero_list();

		yield return null;

		// The withdrawal node is shown only when the selected language index is 23.
		Transform withrawal = transform.Find("Root/Scroll_Gem/Withdrawal");
		if (withrawal)
		{
			withrawal.gameObject.SetActive(Globals.instance().selectedLanguage == 23);
		}

		yield return null;

		// Resets the chest carousel to its leftmost page on every open.
		m_scrollRectChest.horizontalNormalizedPosition = 0f;

		string count = "0";
		// The saved count is a string in m_seure; a missing key means no silver chests bought yet.
		if (DataManager.instance().m_userData.m_seure.ContainsKey("silverCount"))
		{
			count = DataManager.instance().m_userData.m_seure["silverCount"];
		}
		SceneLobby.instance().m_silverChestCount = int.Parse(count);

		System.DateTime curTime = System.DateTime.Now;
		string strSilverTime = string.Empty;
		if (DataManager.instance().m_userData.m_seure.ContainsKey("silverTime"))
		{
			strSilverTime = DataManager.instance().m_userData.m_seure["silverTime"];
		}
		// Daily reset: the stored date is compared with today's yyyyMMdd string. On the first open
		// of a new day the count returns to 0, and the new date and count are saved together.
		if (strSilverTime != curTime.ToString("yyyyMMdd"))
		{
			DataManager.instance().m_userData.m_seure["silverTime"] = curTime.ToString("yyyyMMdd");
			DataManager.instance().m_userData.m_seure["silverCount"] = "0";

			DataManager.instance().save_etc_data3();

			SceneLobby.instance().m_silverChestCount = 0;


		}

		m_txtSilverChestLimit.text = string.Format(LocalTextLoader.instance().get_string("chest_limit")
		, SceneLobby.instance().m_silverChestCount
		, 3);

		// A count of 3 or more locks the silver chest for the rest of the day.
		m_btnSilverChest.interactable = SceneLobby.instance().m_silverChestCount < 3;
		m_silverChestCover.SetActive(SceneLobby.instance().m_silverChestCount >= 3);

		// Indexes the price table by count, so the count must stay between 0 and 3 for this lookup
		// to stay in range.
		m_txtSilverChestPrice.text = s_silverChestPrice[SceneLobby.instance().m_silverChestCount].ToString("n0");
	}

	public void on_btn_store()
	{
		gameObject.SetActive(true);
	}

	public void on_btn_close_store()
	{
		gameObject.SetActive(false);
	}

	/// <summary>
	/// Index 1 opens the chest view and 2 and 3 do nothing. Any other value rebuilds the item list
	/// at scroll position 0 and opens the in-game item view.
	/// </summary>
	public void update_ui(int index)
	{
		switch (index)
		{
			case 1: Globals.instance().on_open_chest();								break;			
			case 2:																		break;
			case 3:																		break;
			default: refresh_item_list(0); Globals.instance().on_open_ingame();		break;
		}
	}

	public void on_btn_go_shop_gold()
	{
		// Opens the store through PopupManager and switches the gold tab on whatever popup became
		// current. That popup may be a different PopupShop from this one.
		PopupManager.instance().on_popnadd_popup("popupStore");
		GameObject popup = PopupManager.instance().curPopup;
		if (popup)
		{
			PopupShop scr = popup.GetComponent<PopupShop>();
			scr.m_tglViewGold.isOn = true;
		}
	}

	public void on_btn_go_shop_gem()
	{
		PopupManager.instance().on_popnadd_popup("popupStore");
		GameObject popup = PopupManager.instance().curPopup;
		if (popup)
		{
			PopupShop scr = popup.GetComponent<PopupShop>();
			scr.m_tglViewGem.isOn = true;
		}
	}

	public static bool m_isOpenFreeChest = false;

	/// <summary>
	/// Delegates entirely to the lobby, which owns the free-chest timer.
	/// </summary>
	public void on_btn_free_chest()
	{
		SceneLobby.instance().on_btn_free_chest();
	}

	public void on_btn_silver_chest()
	{
		// Repeats the daily-limit check because the handler can be reached even though the button
		// is disabled at the limit.
		if ((int)SceneLobby.instance().m_silverChestCount >= 3)
		{
			return;
		}

		// The price is read before the popup opens and captured by the callback. Gold is deducted
		// at the price that was shown, even though the count changes afterwards.
		ObscuredInt price = s_silverChestPrice[SceneLobby.instance().m_silverChestCount];
		if (price > Globals.instance().curGold)
		{
			PopupOkCancel.instance().show_msg_popup(
					LocalTextLoader.instance().get_string("need_more_gold")
				, gameObject, true, "moreGold", () => { m_tglViewGold.isOn = true; }, null, null);
			return;
		}
		
		
		PopupManager.instance().on_add_popup("popupOpenChest");

		PopupOpenChest openPopup = PopupManager.instance().curPopup.GetComponent<PopupOpenChest>();
		if (openPopup)
		{
			// Nothing is charged or counted until PopupOpenChest hands back the rewards. Example
			// at count 1: rewards are added, 2000 gold is taken, the count becomes 2, the label
			// shows the next price of 3000, and the new count is saved.
			openPopup.on_start(1, (List<ItemUserData> _rewards) =>
			{
				DataManager.instance().m_userData.add_item(_rewards);
				DataManager.instance().save_etc();

				Globals.instance().curGold = Globals.instance().curGold - price;

				SceneLobby.instance().m_silverChestCount++;

				m_txtSilverChestPrice.text = s_silverChestPrice[SceneLobby.instance().m_silverChestCount].ToString("n0");
				m_txtSilverChestLimit.text = string.Format(LocalTextLoader.instance().get_string("chest_limit")
				, SceneLobby.instance().m_silverChestCount
				, 3);

				DataManager.instance().m_userData.m_seure["silverCount"] = SceneLobby.instance().m_silverChestCount.ToString();
				DataManager.instance().save_etc_data3();
				
				m_btnSilverChest.interactable = SceneLobby.instance().m_silverChestCount < 3;
				m_silverChestCover.SetActive(SceneLobby.instance().m_silverChestCount >= 3);
			});
		}

	}

	public void on_btn_gold_chest()
	{
		// Both sides are cast to int so the ObscuredInt price and the current gems compare as
		// plain numbers.
		if ((int)s_chestPrice[0] > (int)Globals.instance().curGems)
		{
			PopupOkCancel.instance().show_msg_popup(LocalTextLoader.instance().get_string("need_more_jade")
			, gameObject, true, "moreJade", () => { m_tglViewGem.isOn = true; }, null, null);
			return;
		}

		PopupManager.instance().on_add_popup("popupOpenChest");

		PopupOpenChest openPopup = PopupManager.instance().curPopup.GetComponent<PopupOpenChest>();
		if (openPopup)
		{
			// Chest type 2 is the gold chest; its 600 gems are taken only after the rewards have
			// been added and saved.
			openPopup.on_start(2, (List<ItemUserData> _rewards) => 
			{
				DataManager.instance().m_userData.add_item(_rewards);
				DataManager.instance().save_etc();

				Globals.instance().curGems = Globals.instance().curGems - s_chestPrice[0];
			});
		}
	}

	public void on_btn_ghost_chest()
	{
		if ((int)s_chestPrice[1] > (int)Globals.instance().curGems)
		{
			PopupOkCancel.instance().show_msg_popup(LocalTextLoader.instance().get_string("need_more_jade")
			, gameObject, true, "moreJade", () => { m_tglViewGem.isOn = true; }, null, null);
			return;
		}

		PopupManager.instance().on_add_popup("popupOpenChest");

		PopupOpenChest openPopup = PopupManager.instance().curPopup.GetComponent<PopupOpenChest>();
		if (openPopup)
		{
			// Chest type 3 is the ghost chest; its charge is s_chestPrice[1] (1300 gems), taken
			// inside the reward callback.
			openPopup.on_start(3, (List<ItemUserData> _rewards) => 
			{
				DataManager.instance().m_userData.add_item(_rewards);
				DataManager.instance().save_etc();

				Globals.instance().curGems = Globals.instance().curGems - s_chestPrice[1];
			});
		}
	}

	/// <summary>
	/// Static so that the static ad callbacks below can clear it; Update reads it to keep away from
	/// the free-bomb button while it is set.
	/// </summary>
	public static bool m_isOpenFreeBomb = false;

	/// <summary>
	/// Setting the flag and disabling the button before the coroutine starts stops a second tap
	/// from starting a parallel ad flow.
	/// </summary>
	public void on_btn_free_bomb()
	{
		m_isOpenFreeBomb = true;

		m_btnFreeBomb.interactable = false;

		

		StartCoroutine(co_show_ads_free_bomb());

	}

	public IEnumerator co_show_reward_video_free_bomb()
	{
		yield return null;

		// Asks for a video only if none is loaded, then polls each frame.
		if (GoogleAdMob.instance().IsLoadedRewardVideo == false)
		{
			GoogleAdMob.instance().RequestRewardBasedVideo();
		}

		float duration = 2f;
		// The reward video gets 2 seconds to load. On timeout this path clears m_isOpenFreeBomb.
		while (GoogleAdMob.instance().IsLoadedRewardVideo == false)
		{
			yield return null;

			duration -= Time.deltaTime;
			if (duration < 0f)
			{
				TickerMessage.instance().add_text(LocalTextLoader.instance().get_string("ads_failed"));
				// The popup is closed one second later through Invoke, so the failure ticker is
				// visible first.
				PopupManager.instance().Invoke("close_one_popup", 1f);
				m_isOpenFreeBomb = false;
				yield break;
			}
		}

		GoogleAdMob.instance().ShowRewardBasedVideo();
	}

	/// <summary>
	/// Ad callback for when the reward video ends; it only releases the flag and grants nothing.
	/// </summary>
	public static void cb_end_of_reward_video_free_bomb()
	{
		m_isOpenFreeBomb = false;
	}

	/// <summary>
	/// Reward-video callback. save_time returning true gates the grant: one item with id 7 of type
	/// "InGame" is added, saved, and one popup is closed. The flag is cleared whether or not the
	/// grant happens.
	/// </summary>
	public static void cb_reward_free_bomb()
	{
		if (SceneLobby.instance().m_freeBombTime.save_time())
		{
			DataManager.instance().m_userData.add_item(new ItemUserData(7, "InGame", 1, 0));
			DataManager.instance().save_etc_data1();

			PopupManager.instance().on_close_one_popup(false);
		}

		m_isOpenFreeBomb = false;
	}

	/// <summary>
	/// Interstitial path of the free bomb: wait for the ad to load, show it, wait for it to finish,
	/// then grant the item.
	/// </summary>
	IEnumerator co_show_ads_free_bomb()
	{
		{
			float duration = 2f;
			// If no interstitial loads within 2 seconds, the player is sent back to the lobby
			// scene with no reward. m_isOpenFreeBomb is cleared on this path.
			while (GoogleAdMob.instance().loadedInterstitial == false)
			{
				yield return null;

				duration -= Time.deltaTime;
				if (duration < 0f)
				{
					LoadScene.instance().on_lobby_scene();
					m_isOpenFreeBomb = false;
					yield break;
				}
			}

			//광고 보여주기 시도
			yield return null;

			GoogleAdMob.instance()
				.ShowInterstitial()
			;

			// Waits at most 5 seconds for showInterstitial to go false. The grant below goes ahead
			// even if the ad is still flagged as showing when time runs out.
			duration = 5f;
			//광고 노출 될때까지 기다리기.
			while (GoogleAdMob.instance().showInterstitial &&
				duration > 0f)
			{
				yield return null;
				duration -= Time.deltaTime;
			}
		}

		// Same grant as cb_reward_free_bomb. Here the item list is redrawn so the owned count and
		// timer update, and no popup is closed.
		if (SceneLobby.instance().m_freeBombTime.save_time())
		{
			DataManager.instance().m_userData.add_item(new ItemUserData(7, "InGame", 1, 0));
			DataManager.instance().save_etc_data1();
			refresh_item_list();
		}

		m_isOpenFreeBomb = false;
	}

	public void on_btn_shop_item_list(Component caller)
	{
		ScrollViewItem item = caller.GetComponent<ScrollViewItem>();
		if (null == item)
			return;

		// ScrollViewItem.m_index holds an index into the "InGame" list, as set by
		// refresh_item_list, not a row position.
		m_selectedItemInfo = ItemInfoLoader.instance().m_items["InGame"][item.m_index];
		if (Globals.instance().curGems < m_selectedItemInfo.nPrice)
		{
			PopupOkCancel.instance().show_msg_popup(LocalTextLoader.instance().get_string("need_more_jade")
			, gameObject, true, "moreJade", () => { m_tglViewGem.isOn = true; }, null, null);
			return;
		}

		SoundPool.instance().play_sound("ui_memu_click2");

		// The purchase is applied at once; the popup that follows only reports success.
		cb_ask_buy_item();

		PopupOkCancel.instance().show_msg_popup(
				"\"" + LocalTextLoader.instance().get_string(m_selectedItemInfo.type + ".name" + m_selectedItemInfo.id) + "\"\n"
				+ LocalTextLoader.instance().get_string("purchasing_successed")
		, gameObject, false, "popupItemBuy", null);
	}

	void cb_ask_buy_item()
	{
		// Gems are taken before the item is added; the price check is done by the caller.
		Globals.instance().curGems = Globals.instance().curGems - m_selectedItemInfo.nPrice;

		DataManager.instance().m_userData.add_item(m_selectedItemInfo.id, m_selectedItemInfo.type, 1, 0);
		DataManager.instance().save_etc();

		refresh_item_list();



		// Analytics event with the purchased item's name.
		Analytics.CustomEvent("BuyItem", new Dictionary<string, object> {
			{ "name", m_selectedItemInfo.strName }
		});
	}

	public void on_btn_shop_gold_list(Component caller)
	{
		ScrollViewItem item = caller.GetComponent<ScrollViewItem>();
		if (null == item)
			return;
		int idx = item.m_index;

		_ItemInfo goldInfo = ItemInfoLoader.instance().m_items["Gold"][idx];
		// Entries with id 0 or below are taken as the "more" button and bought nothing.
		if (goldInfo.id <= 0)
			return;                                  // 더보기 버튼 선택함.

		if (Globals.instance().curGems < goldInfo.nPrice)
		{
			PopupOkCancel.instance().show_msg_popup(
				LocalTextLoader.instance().get_string("need_more_jade")
			, gameObject, true, "moreJade", () => { m_tglViewGem.isOn = true; }, null, null);
			return;
		}

		Analytics.CustomEvent("BuyGold", new Dictionary<string, object> {
			{ "amount", (float)goldInfo.fValue + (float)goldInfo.fValue2 }
		});

		int price 	= goldInfo.nPrice;
		// Gold granted is base plus bonus, truncated to int. For example fValue 1000 and fValue2
		// 200 give 1200 gold for nPrice gems.
		int value 	= (int)((float)goldInfo.fValue + (float)goldInfo.fValue2);
		Globals.instance().curGems = Globals.instance().curGems - price;
		Globals.instance().curGold = Globals.instance().curGold + value;

		PopupOkCancel.instance().show_msg_popup(
				"\"" + LocalTextLoader.instance().get_string(goldInfo.type + ".name" + goldInfo.id) + "\"\n"
				+ LocalTextLoader.instance().get_string("purchasing_successed")
		, gameObject, false, "popupGoldBuy", null);
	}

	public void on_btn_shop_gem_list(Component caller)
	{
		ScrollViewItem item = caller.GetComponent<ScrollViewItem>();
		if (null == item)
			return;

		m_idxCurSelectedGem = item.m_index;
		// An id of 0 marks a non-product row, which is ignored.
		if (ItemInfoLoader.instance().m_items["Gem"][m_idxCurSelectedGem].id == 0)
		{
			return;
		}

		on_iap_success();
	}

	/// <summary>
	/// Starts a store purchase for the product id in dicStat["pid"]. Nothing is bought when the
	/// entry has no "pid"; gems are not credited here.
	/// </summary>
	void on_iap_success()
	{
		_ItemInfo selData = ItemInfoLoader.instance().m_items["Gem"][m_idxCurSelectedGem];
		if (selData.dicStat.ContainsKey("pid"))
		{
			IapManager.instance().BuyConsumable(selData.dicStat["pid"]);
		}
	}

	public void on_btn_shop_hero_list(Component caller)
	{
		ScrollViewItem item = caller.GetComponent<ScrollViewItem>();
		if (null == item)
			return;

		int idx = item.m_index;

		_ItemInfo heroShopInfo = ItemInfoLoader.instance().m_items["HeroShop"][idx];
		// fValue in a HeroShop entry is a 1-based index into the "Hero" list, so fValue 3 gives
		// heroIdx 2.
		int heroIdx = (int)(float)heroShopInfo.fValue - 1;

		_ItemInfo heroInfo = ItemInfoLoader.instance().m_items["Hero"][heroIdx];
		if (heroInfo.id == 0)
			return;                             // 더보기 버튼 선택함.

		if (Globals.instance().curGems < heroShopInfo.nPrice)
		{
			PopupOkCancel.instance().show_msg_popup(
				LocalTextLoader.instance().get_string("need_more_jade")
			, gameObject, true, "moreJade", () => { m_tglViewGem.isOn = true; }, null, null);
			return;
		}

		// The purchase is logged three times under "BuyHero": before the charge with current gems,
		// after the unit is added, and after the success popup with the remaining gems.
		Analytics.CustomEvent("BuyHero", new Dictionary<string, object> {
			{ "begin", heroInfo.id },
			{ "gems", Globals.instance().curGems },
		});

		ObscuredInt indexHero = (int)(float)heroShopInfo.fValue;
		Globals.instance().curGems = Globals.instance().curGems - heroShopInfo.nPrice;
		// The unit is stored under the 1-based number heroIdx + 1, which matches the hero's
		// position in the catalog again.
		DataManager.instance().m_userData.add_unit(new UnitUserData(heroIdx + 1, "Hero", 0, 0));
		DataManager.instance().save_etc_data5();

		

		Analytics.CustomEvent("BuyHero", new Dictionary<string, object> {
			{ "buy", heroInfo.id }
		});
		
		

		// Redrawn so the Buy button of the now-owned hero is hidden.
		refresh_hero_list();

		PopupOkCancel.instance().show_msg_popup(
				"\"" + LocalTextLoader.instance().get_string("hero" + heroInfo.id + ".name") + "\"\n"
				+ LocalTextLoader.instance().get_string("purchasing_successed")
		, gameObject, false, "popupHeroBuy", null);

		Analytics.CustomEvent("BuyHero", new Dictionary<string, object> {
			{ "end", heroInfo.id },
			{ "gems", Globals.instance().curGems },
		});
	}

	public void on_btn_show_hero_info(GameObject _hero)
	{
		// The row's GameObject name holds the hero id, written by refresh_hero_list; the name must
		// parse as an int.
		int heroIndex = int.Parse(_hero.name);
		on_show_child(m_heroInfo);

		// update_hero must come first; it loads the avatar and fills m_listHeroMotion.
		update_hero(heroIndex);
		update_hero_info(heroIndex);
	}

	public void on_btn_hero_clicked()
	{
		// Plays one random non-idle motion once, then queues a looping "idle" on the same track so
		// the avatar returns to rest. update_hero must have run first, since it fills the motion
		// list.
		int nRand = UnityEngine.Random.Range(0, m_listHeroMotion.Count);
		m_avatar.AnimationState.SetAnimation(0, m_listHeroMotion[nRand], false);
		m_avatar.AnimationState.AddAnimation(0, "idle", true, 0f);
	}


	// ----------------------------------------------------------------------

	void refresh_gem_list(int _position = 0)
	{
		if (null == m_gemList)
			return;

		// First pass counts closed entries so the view is sized to the open ones only.
		int skipCount = 0;
		for (int i = 0; i < ItemInfoLoader.instance().m_items["Gem"].Count; i++)
		{
			if (ItemInfoLoader.instance().m_items["Gem"][i].isOpen == false)
			{
				skipCount++;
			}
		}

		m_gemList.m_noOfItems = ItemInfoLoader.instance().m_items["Gem"].Count - skipCount;
		m_gemList.initialize_list();

		// Starts at -1 and advances only for open entries, so UI row k shows the k-th open entry.
		// Example: entries [open, closed, open] fill rows 0 and 1 with m_index 0 and 2.
		int listIndex = -1;

		Transform grid = m_gemList.m_scrollContent.transform;

		for (int i = 0; i < ItemInfoLoader.instance().m_items["Gem"].Count; i++)
		{
			_ItemInfo info	 = ItemInfoLoader.instance().m_items["Gem"][i];

			if (info.isOpen == false)
			{
				continue;
			}

			listIndex++;
			
			ScrollViewItem item = grid.GetChild(listIndex).GetComponent<ScrollViewItem>();
			if (null == item)
				continue;

			// Stores the full catalog index, not the row, so click handlers can look the entry up
			// directly.
			item.m_index = i;

			RawImage img = item.transform.Find("Image_ItemBG/Raw_Item").GetComponent<RawImage>();
			if (null != img)
			{
				img.texture = BundleManager.instance().load_resource<Texture>(
					"image", info.strPicFile, "/03_Item/");
				img.SetNativeSize();
			}

			TextMeshProUGUI txt = item.transform.Find("TMP_Name").GetComponent<TextMeshProUGUI>();
			if (null != txt)
			{
				txt.text = LocalTextLoader.instance().get_string(info.type + ".name" + info.id);
			}

			Text desc = item.transform.Find("Text_Desc").GetComponent<Text>();
			if (null != desc)
			{
				// Format arguments: {0} is the total amount, {1} the base and {2} the bonus.
				desc.text = string.Format(LocalTextLoader.instance().get_string(info.type + info.id)
					, (float)info.fValue + (float)info.fValue2
					, info.fValue, info.fValue2
				);
			}

			// Gem rows always use the "Buy_F" button set and hide "Buy"; both children must exist.
			Transform buy = item.transform.Find("Buy");
			Transform fn = item.transform.Find("Buy_F");
			buy.gameObject.SetActive(false);
			fn.gameObject.SetActive(true);

			txt = fn.Find("Button_Buy/TMP_Buy").GetComponent<TextMeshProUGUI>();
			if (null != txt)
			{
				txt.text = LocalTextLoader.instance().get_string("ui_buy");
			}

			txt = item.transform.Find("Image_PriceBG/Text").GetComponent<TextMeshProUGUI>();
			if (null != txt)
			{
				// The displayed price is the store's localized string for the product id in
				// dicStat["pid"]. If the product is not found, the label keeps its previous text.
				UnityEngine.Purchasing.Product pd = IapManager.instance().GetProductInfo(info.dicStat["pid"]);
				if (pd != null)
				{
					txt.text = pd.metadata.localizedPriceString;
					
				}
				
			}
		}

		// Scrolls to _position with a 0.5 argument once all rows are filled.
		m_gemList.set_position(_position, 0.5f);

		
	}

	void refresh_gold_list(int _position = 0)
	{
		if (null == m_goldList)
			return;

		int skipCount = 0;
		for (int i = 0; i < ItemInfoLoader.instance().m_items["Gold"].Count; i++)
		{
			if (ItemInfoLoader.instance().m_items["Gold"][i].isOpen == false)
			{
				skipCount++;
			}
		}

		// Sized to the open entries, as in refresh_gem_list; the row-to-entry mapping below
		// follows the same scheme.
		m_goldList.m_noOfItems = ItemInfoLoader.instance().m_items["Gold"].Count - skipCount;
		m_goldList.initialize_list();

		int listIndex = -1;

		Transform grid = m_goldList.m_scrollContent.transform;

		for (int i = 0; i < ItemInfoLoader.instance().m_items["Gold"].Count; i++)
		{
			_ItemInfo info	 = ItemInfoLoader.instance().m_items["Gold"][i];

			if (info.isOpen == false)
			{
				continue;
			}

			listIndex++;
			
			ScrollViewItem item = grid.GetChild(listIndex).GetComponent<ScrollViewItem>();
			if (null == item)
				continue;

			item.m_index = i;

			RawImage img = item.transform.Find("Image_ItemBG/Raw_Item").GetComponent<RawImage>();
			if (null != img)
			{
				img.texture = BundleManager.instance().load_resource<Texture>(
					"image", info.strPicFile, "/03_Item/");
				img.SetNativeSize();
			}

			TextMeshProUGUI txt = item.transform.Find("TMP_Name").GetComponent<TextMeshProUGUI>();
			if (null != txt)
			{
				txt.text = LocalTextLoader.instance().get_string(info.type + ".name" + info.id);
			}

			Text desc = item.transform.Find("Text_Desc").GetComponent<Text>();
			if (null != desc)
			{
				desc.text = string.Format(LocalTextLoader.instance().get_string(info.type + info.id)
					, (float)info.fValue + (float)info.fValue2
					, info.fValue, info.fValue2
				);
			}

			txt = item.transform.Find("Image_PriceBG/TMP_Price").GetComponent<TextMeshProUGUI>();
			if (null != txt)
			{
				// A price of 0 shows the localized free label instead of a number.
				if (info.nPrice == 0)
				{
					txt.text = LocalTextLoader.instance().get_string("ui_get_free");
				}
				else
				{
					txt.text = string.Format("{0}", info.nPrice);
				}
			}
		}

		m_goldList.set_position(_position, 0.5f);
	}

	void refresh_item_list(int _position = 0)
	{
		if (null == m_itemList)
			return;

		// Sized to the whole "InGameShop" list. Row i maps straight to shop entry i, so a row
		// whose item is closed keeps whatever initialize_list left in it.
		m_itemList.m_noOfItems = ItemInfoLoader.instance().m_items["InGameShop"].Count;
		m_itemList.initialize_list();

		Transform grid = m_itemList.m_scrollContent.transform;

		for (int i = 0; i < ItemInfoLoader.instance().m_items["InGameShop"].Count; i++)
		{
			 _ItemInfo shopInfo = ItemInfoLoader.instance().m_items["InGameShop"][i];

			// Shop entries point at "InGame" items through a 1-based fValue, so fValue 1 selects
			// InGame[0].
			int idx = (int)(float)shopInfo.fValue - 1;

			_ItemInfo info	 = ItemInfoLoader.instance().m_items["InGame"][idx];

			if (info.isOpen == false)
			{
				continue;
			}
			
			ScrollViewItem item = grid.GetChild(i).GetComponent<ScrollViewItem>();
			if (null == item)
				continue;			
			item.m_index = idx;

			RawImage img = item.transform.Find("Image_ItemBG/Raw_Item").GetComponent<RawImage>();
			if (null != img)
			{
				img.texture = BundleManager.instance().load_resource<Texture>(
					"image", shopInfo.strPicFile, "/03_Item/");
				img.SetNativeSize();
			}

			
			TextMeshProUGUI txt = item.transform.Find("TMP_Name").GetComponent<TextMeshProUGUI>();
			if (null != txt)
			{
				txt.text = LocalTextLoader.instance().get_string(info.type + ".name" + info.id);
			}

			Text desc = item.transform.Find("Text_Desc").GetComponent<Text>();
			if (null != desc)
			{
				desc.text = LocalTextLoader.instance().get_string(info.type + info.id);
			}


			Text inven = item.transform.Find("Image_HaveCount/Text_Count").GetComponent<Text>();
			if (null != inven)
			{
				// The owned count is 0 when the player has no record of the item.
				ItemUserData iud = DataManager.instance().m_userData.find_item(info.id, "InGame", false);
				if (iud != null)
				{
					inven.text = string.Format(LocalTextLoader.instance().get_string("ui_have_count")
						, iud.cnt);
				}
				else
				{
					inven.text = string.Format(LocalTextLoader.instance().get_string("ui_have_count")
						, 0);
				}

				
			}


			Transform buyFree = item.transform.Find("Buy_Free");
			if (buyFree)
			{
				// The free item (price 0) gets the Buy_Free controls. Its button, cover and timer
				// background are captured in the fields Update uses, and the cover and timer are
				// shown while the free-bomb timer is still running.
				buyFree.gameObject.SetActive(info.nPrice == 0);

				if (info.nPrice == 0)
				{
					var btn = buyFree.Find("Button_Buy").GetComponent<Button>();
					if (btn)
					{
						m_btnFreeBomb = btn;
					}

					bool isFree = SceneLobby.instance().m_freeBombTime.get_left_time() > 0.0f;
					var obj		= item.transform.Find("Image_Cover");
					if (obj)
					{
						m_freeBombCover = obj.gameObject;
						obj.gameObject.SetActive(isFree);
					}
					
					obj 		= item.transform.Find("Image_TimeBG");
					if (obj)
					{
						m_freeBombTimeBG = obj.gameObject;
						obj.gameObject.SetActive(isFree);

						var txtTime = obj.transform.Find("TMP_Time").GetComponent<TextMeshProUGUI>();
						if (txtTime)
						{
							// Hands the label to the timer object, then writes the current time
							// text straight away so it is right before the next tick.
							SceneLobby.instance().m_freeBombTime.set_text(txtTime);
							txtTime.text = SceneLobby.instance().m_freeBombTime.ToString();
						}
					}
				}
			}

			Transform buy = item.transform.Find("Buy");
			if (buy)
			{
				// Paid items show the regular Buy button and price plate; both are hidden for the
				// free item.
				buy.gameObject.SetActive(info.nPrice != 0);
			}
			

			txt = item.transform.Find("Image_PriceBG/TMP_Price").GetComponent<TextMeshProUGUI>();
			if (null != txt)
			{
				txt.transform.parent.gameObject.SetActive(info.nPrice != 0);
				txt.text = string.Format("{0}", info.nPrice);
			}
		}

		m_itemList.set_position(_position, 0.5f);
	}

	void refresh_hero_list(int _position = 0)
	{
		if (null == m_heroList)
			return;

		// Sized to the HeroShop list; row i shows shop entry i, and rows whose hero id is 0 are
		// left as initialized.
		m_heroList.m_noOfItems = ItemInfoLoader.instance().m_items["HeroShop"].Count;
		m_heroList.initialize_list();

		Transform grid = m_heroList.m_scrollContent.transform;

		for (int i = 0; i < ItemInfoLoader.instance().m_items["HeroShop"].Count; i++)
		{
			 _ItemInfo shopInfo = ItemInfoLoader.instance().m_items["HeroShop"][i];

			int idx = (int)(float)shopInfo.fValue - 1;			// float to int

			_ItemInfo info	 = ItemInfoLoader.instance().m_items["Hero"][idx];
			if (info.id == 0)
				continue;

			ScrollViewItem item = grid.GetChild(i).GetComponent<ScrollViewItem>();
			if (null == item)
				continue;

			item.m_index	= i;

			// Names the row after the hero id so on_btn_show_hero_info can recover it with
			// int.Parse.
			item.name = info.id.ToString();

			// Spine assets are named by the hero id padded to two digits, so id 3 loads "H03" from
			// the Warrior folder.
			string strHeroName  = string.Format("H{0:D2}", info.id);
			SkeletonGraphic avatar = item.transform.Find("Image_ItemBG/spineHero").GetComponent<SkeletonGraphic>();
			avatar.skeletonDataAsset = BundleManager.instance().load_resource<SkeletonDataAsset>(
						"sp_avatar", strHeroName, "/Warrior/");
			avatar.Initialize(true);

			TextMeshProUGUI txt = item.transform.Find("TMP_Name").GetComponent<TextMeshProUGUI>();
			if (null != txt)
			{
				txt.text = LocalTextLoader.instance().get_string("hero" + info.id + ".name");
			}

			Text desc = item.transform.Find("Text_Desc").GetComponent<Text>();
			if (null != desc)
			{
				desc.text = LocalTextLoader.instance().get_string("hero" + info.id + ".type");
			}

			txt = item.transform.Find("Image_PriceBG/TMP_Price").GetComponent<TextMeshProUGUI>();
			if (null != txt)
			{
				txt.text = string.Format("{0}", shopInfo.nPrice);
			}

			GameObject buy = item.transform.Find("Buy").gameObject;
			// The Buy button is hidden once the player owns this hero.
			UnitUserData uud = DataManager.instance().get_unit_user_data(info.id, "Hero", false);
			buy.SetActive(uud == null);
		}

		
		m_heroList.set_position(_position, 0.5f);
	}



	// ----------------------------------------------------------------------

	void update_hero(int heroIndex)
	{
		string strLabel = "hero" + heroIndex;

		// ui
		{
			// The background is hidden when no HeroBG texture exists for this hero.
			m_rawAvatarBG.texture = BundleManager.instance().load_resource<Texture>("image", "HeroBG_" + heroIndex, "/Picture/");
			m_rawAvatarBG.gameObject.SetActive(m_rawAvatarBG.texture != null);

			string strHeroName  = string.Format("H{0:D2}", heroIndex);
			m_avatar.skeletonDataAsset = BundleManager.instance().load_resource<SkeletonDataAsset>("sp_avatar", strHeroName, "/Warrior/");
			m_avatar.Initialize(true);

			m_listHeroMotion.Clear();

			// Every animation except idle, death and revive becomes a candidate for the tap
			// motion.
			var list = m_avatar.SkeletonData.Animations;
			for (int i = 0; i < list.Count; ++i)
			{
				var anim = list.Items[i];
				if (anim.Name != "idle" && anim.Name != "death" && anim.Name != "revive")
				{
					m_listHeroMotion.Add(anim.Name);
				}
			}

			m_name.text = LocalTextLoader.instance().get_string(strLabel + ".name");
			m_description.text = LocalTextLoader.instance().get_string(strLabel + ".desc");
		}

		
	}

	void update_hero_info(int heroIndex)
	{
		string strLabel = "hero" + heroIndex;
		// Stats come from the fighter entry for the "hero" plus index label; growth for level 0 is
		// added to a copy before display.
		_Fighter fighter = FighterInfoLoader.instance().get_data(strLabel);

		_UnitStat stat = fighter.stat;

		fighter.add_growth_data(ref stat, 0);

		// All stats are shown at level 0; each slider divides by a fixed ceiling. For example,
		// 1000 HP fills half of the 2000 HP bar.
		int lv = 0;				if (lv >= stat.fHp.Length)  { lv = stat.fHp.Length - 1; }
		int hp = (int)stat.fHp[lv];
		m_hp.text = hp.ToString();
		m_sliderHP.value = hp / 2000.0f;

		// Heroes with a magic max use the magic attack range; all others use the physical range.
		// The slider shows the mean against 200, so a range of 40~60 fills 0.25.
		if (stat.fMapMax != null)
		{
			lv = 0;				if (lv >= stat.fMap.Length) { lv = stat.fMap.Length - 1; }	
			int min = (int)stat.fMap[lv];
			int max = (int)stat.fMapMax[lv];
			m_attack.text = min.ToString() + "~" + max.ToString();
			m_sliderAttack.value = (min+max) * 0.5f / 200.0f;
		}
		else
		{
			lv = 0;				if (lv >= stat.fAp.Length)  { lv = stat.fAp.Length - 1; }
			int min = (int)stat.fAp[lv];
			int max = (int)stat.fApMax[lv];
			m_attack.text = min.ToString() + "~" + max.ToString();
			m_sliderAttack.value = (min+max) * 0.5f / 200.0f;
		}		

		// The bow row appears only when the second skill is an "Arrow" weapon with a function
		// entry for its bullet.
		if (fighter.info.arrSkills.Length > 1)
		{
			if (fighter.info.arrSkills[1].weapon == "Arrow" && fighter.info.arrSkills[1].funcs.ContainsKey(fighter.info.arrSkills[1].bullet))
			{
				_FuncParam func = fighter.info.arrSkills[1].funcs[fighter.info.arrSkills[1].bullet];

				int valNPC = 0;
				// The bonus is the first value in the skill's "ap" growth array; it is added to
				// both ends of the bow range.
				if (fighter.info.arrSkills[1].growth.ContainsKey("ap"))
				{
					int lvNPC = fighter.info.arrSkills[1].growth["ap"].Length - 1;
					if (lvNPC > 0)	{ lvNPC = 0; }

					valNPC = (int)fighter.info.arrSkills[1].growth["ap"][lvNPC];
				}

				int min = 0;
				// "aap" takes precedence over "ap" for the minimum. The maximum always comes from
				// "ap_max", which must exist.
				if (func.param.ContainsKey("aap"))
				{
					min = int.Parse(func.param["aap"][0]) +
						valNPC;
				}
				else
				{
					min = int.Parse(func.param["ap"][0]) +
						valNPC;
				}

				int max = int.Parse(func.param["ap_max"][0]) +
						valNPC;

				m_attackBow.text = min.ToString() + "~" + max.ToString();
				m_sliderBow.value = (min+max) * 0.5f / 200.0f;
				m_bow.SetActive(true);
			}
			else
			{
				m_bow.SetActive(false);
			}
		}



		lv = 0;				if (lv >= stat.fDp.Length)  { lv = stat.fDp.Length - 1; }
		// Defence is shown as a damage reduction percentage, 100 - 10000 / (100 + dp). dp 100
		// gives 100 - 50 = 50%, dp 0 gives 0%, and higher values approach but never reach 100%.
		int reduce = (int)(100.0f - (10000.0f / (100.0f + stat.fDp[lv])));
		m_defence.text = reduce + "%";
		m_sliderDefence.value = reduce / 100.0f;

		lv = 0;				if (lv >= stat.fMdp.Length)  { lv = stat.fMdp.Length - 1; }
		// Magic defence uses the same reduction formula with the magic defence value.
		reduce = (int)(100.0f - (10000.0f / (100.0f + stat.fMdp[lv])));
		m_magicDefence.text = reduce + "%";
		m_sliderMagicDefence.value = reduce / 100.0f;

		lv = 0;				if (lv >= stat.fSpeed.Length)  { lv = stat.fSpeed.Length - 1; }
		int speed = (int)stat.fSpeed[lv];
		m_mobility.text = speed.ToString();
		// Mobility fills its slider against a ceiling of 100.
		m_sliderMobility.value = speed / 100.0f;

		// The three skill slots read icons named by hero label and slot number, plus the matching
		// localized keys.
		m_skillIcon1.texture = BundleManager.instance().load_resource<Texture>(
			"image", "icon_skill_" + strLabel + "_1", "/03_Skill/");
		m_skillName1.text 	 = LocalTextLoader.instance().get_string(strLabel + ".skill1");
		m_skillType1.text 	 = LocalTextLoader.instance().get_string(strLabel + ".skill1_type");
		m_skillDesc1.text 	 = LocalTextLoader.instance().get_string(strLabel + ".skill1_detail");

		m_skillIcon2.texture = BundleManager.instance().load_resource<Texture>(
			"image", "icon_skill_" + strLabel + "_2", "/03_Skill/");
		m_skillName2.text 	 = LocalTextLoader.instance().get_string(strLabel + ".skill2");
		m_skillType2.text 	 = LocalTextLoader.instance().get_string(strLabel + ".skill2_type");
		m_skillDesc2.text 	 = LocalTextLoader.instance().get_string(strLabel + ".skill2_detail");

		m_skillIcon3.texture = BundleManager.instance().load_resource<Texture>(
			"image", "icon_skill_" + strLabel + "_3", "/03_Skill/");
		m_skillName3.text 	 = LocalTextLoader.instance().get_string(strLabel + ".skill3");
		m_skillType3.text 	 = LocalTextLoader.instance().get_string(strLabel + ".skill3_type");
		m_skillDesc3.text 	 = LocalTextLoader.instance().get_string(strLabel + ".skill3_detail");
	}

}
