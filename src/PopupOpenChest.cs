/*
 * Plays a chest-opening popup for one entry of the "Gacha" item table and hands out that entry's
 * rewards. `on_start` picks the title and the Spine box asset and computes the reward list up
 * front, then `co_start` plays the box's entrance. The free chest (index 0) opens on its own; any
 * other chest waits for a tap on the box, with a finger hint after two more seconds.
 * `on_btn_open_box` grants the rewards once, and `co_open_box` then deals one card per reward into
 * a centred row before showing the close button again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Spine.Unity;
using CodeStage.AntiCheat.ObscuredTypes;
using DG.Tweening;

public class PopupOpenChest : PopupBase
{
	// EditorField
	public TMPro.TextMeshProUGUI m_title = null;
	public Transform			 m_body = null;
	public GameObject			 m_btnClose = null;
	public SkeletonGraphic		 m_spineBox = null;
	public Button				 m_btnBox = null;
	public SkeletonGraphic[]	 m_spineCard = null;
	public ItemCard[]			 m_itemCard = null;
	public GameObject			 m_spineFinger = null;
	private static PopupOpenChest s_instance = null;

	/// <summary>
	/// Index into the "Gacha" items; -1 means no chest is active, and `on_btn_open_box` ignores
	/// taps while it is -1.
	/// </summary>
	[HideInInspector] public ObscuredInt m_itemIndex = -1;
	private bool m_isOpened = false;
	private List<ItemUserData> m_rewards;
	UnityEngine.Events.UnityAction<List<ItemUserData>> m_callback = null;

	/// <summary>
	/// Entry 0 is never chosen, because `on_start` uses the chest index plus one, capped at 5.
	/// </summary>
	private string[] m_names = { string.Empty, "box_lv1", "box_lv2", "box_lv3", "box_lv4-2", "box_lv4-3" };

	public static PopupOpenChest instance()
	{
		return s_instance;
	}

	void Awake()
	{
		s_instance = this;
	}

	void Start ()
	{
	}

	void OnEnable()
	{
	}

	void OnDisable()
	{
		m_itemIndex = -1;
	}

	/// <summary>
	/// A negative index only hides the popup. Card slots are moved back to the launch point and
	/// hidden, so no cards remain from an earlier opening.
	/// </summary>
	public void on_start(ObscuredInt _index, UnityEngine.Events.UnityAction<List<ItemUserData>> _callback)
	{
		if(_index < 0)
		{
			gameObject.SetActive(false);
			return;
		}

		m_itemIndex = _index;
		m_callback = _callback;

		gameObject.SetActive(true);
		m_isOpened = false;
		m_spineFinger.SetActive(false);
		m_btnClose.SetActive(true);
		for(int i = 0; i < m_spineCard.Length; i++)
		{
			m_spineCard[i].transform.parent.localPosition = new Vector3(0, 80.0f);
			m_spineCard[i].transform.parent.gameObject.SetActive(false);
		}

		// Chest indexes 4 and above all share title key "chest_5" and the last box animation.
		int loadIndex = m_itemIndex + 1;

		if(loadIndex > 5)
		{
			loadIndex = 5;
		}

		m_title.text = LocalTextLoader.instance().get_string("chest_" + loadIndex);

		string name = m_names[loadIndex];
		m_spineBox.skeletonDataAsset = BundleManager.instance().load_resource<SkeletonDataAsset>("common", name, "/Ani_Spine/UI/");
		m_spineBox.Initialize(true);

		_ItemInfo gachaItemInfo = ItemInfoLoader.instance().m_items["Gacha"][m_itemIndex];
		m_rewards = gachaItemInfo.get_reward();

		// Stays disabled until `co_start` has played the entrance, so the box cannot be opened
		// mid-animation.
		m_btnBox.enabled = false;
		StartCoroutine(co_start());
	}
	
	private IEnumerator co_start()
	{
		// The box is placed off the top and hidden for one frame, then shown with its "enter"
		// animation and moved back to the centre.
		m_spineBox.transform.localPosition = new Vector3(-6, 1400.0f);
		m_spineBox.gameObject.SetActive(false);
		yield return null;

		m_spineBox.gameObject.SetActive(true);
		m_spineBox.AnimationState.SetAnimation(0, "enter", false);
		yield return null;

		m_spineBox.transform.localPosition = Vector3.zero;
		m_spineBox.AnimationState.AddAnimation(0, "idle", true, 0.0f);
		yield return new WaitForSeconds(1);

		// 무료 상자일 경우 바로 오픈
		if(m_itemIndex == 0)
		{
			on_btn_open_box();
		}
		else
		{
			m_btnBox.enabled = true;
			yield return new WaitForSeconds(2);
			if(m_isOpened == false)
				m_spineFinger.SetActive(true);
		}
	}

	public void on_btn_open_box()
	{
		if(m_itemIndex < 0)
			return;

		m_btnBox.enabled = false;
		m_isOpened = true;
		m_spineFinger.SetActive(false);
		m_btnClose.SetActive(false);

		// Without a callback the rewards go straight into the user data and are saved; a callback
		// is called once and then cleared, so another tap cannot deliver the rewards again.
		if(m_callback == null)
		{
			DataManager.instance().m_userData.add_item(m_rewards);
			DataManager.instance().save_etc();
		}
		else
		{
			m_callback(m_rewards);
			m_callback = null;
		}

		// 무료 상자
		if(m_itemIndex == 0)
		{
			// Restarts the lobby's free-chest cooldown, which only takes effect if that timer has
			// already run out.
			SceneLobby.instance().m_freeChestTime.save_time();

			DataManager.instance().m_userData.m_seure["FreeChest"] = "0"; // 재사용
			DataManager.instance().save_etc_data3();
		}

		StartCoroutine(co_open_box());
	}

	IEnumerator co_open_box()
	{
		m_spineBox.AnimationState.SetAnimation(0, "open", false);
		SoundPool.instance().play_sound("UI_item_BOX_1-1");

		yield return new WaitForSeconds(0.5f);
		// 아이템 나오기
		int count = m_rewards.Count;
		// Spreads the cards around the centre with wider spacing when there are fewer of them. For
		// 3 rewards, the gap is 72 and the step is 172, giving x = -172, 0 and 172. The card
		// arrays must hold at least as many slots as there are rewards.
		int gap = (6 - count) * 24;
		float fStart = -(count - 1) * 0.5f;
		for(int i = 0; i < count; ++i)
		{
			ItemUserData itemData = m_rewards[i];
			_ItemInfo info = ItemInfoLoader.instance().find_item_by_id(itemData.id, itemData.type);
			// A reward with no matching item keeps its slot index but stays hidden, so its place
			// in the row is left empty.
			if(info.id <= 0)
				continue;

			m_spineBox.AnimationState.SetAnimation(0, "hit", false);

			m_itemCard[i].gameObject.SetActive(false);
			m_spineCard[i].transform.parent.gameObject.SetActive(true);
			m_spineCard[i].AnimationState.SetAnimation(0, "enter", false);
			SoundPool.instance().play_sound("UI_item_BOX_1-2");
			yield return null;

			m_itemCard[i].gameObject.SetActive(true);

			float nx = (100 + gap) * (fStart + i);

			// Each card rises from the launch point to a peak at half its final x and a height of
			// 240, then drops to its place on the row.
			Vector3[] aPath = new Vector3[3];
			aPath[0] = new Vector3(0, 80.0f);
			aPath[1] = new Vector3(nx * 0.5f, 240f);
			aPath[2] = new Vector3(nx, 0.0f);

            m_spineCard[i].transform.parent.DOLocalPath(aPath, 0.45f, PathType.Linear, PathMode.Full3D, 10);

            m_itemCard[i].init(itemData);
			yield return new WaitForSeconds(0.5f);
		}

		m_spineBox.AnimationState.SetAnimation(0, "open_idle", true);
		yield return new WaitForSeconds(0.5f);
		m_btnClose.SetActive(true);
	}

	public void on_btn_close()
	{
		// Index 0 is the free chest, so the shop's flag for it is cleared before the popup closes.
		if(m_itemIndex == 0)
		{
			PopupShop.m_isOpenFreeChest = false;
		}

		PopupManager.instance().on_close_one_popup();
	}
}
