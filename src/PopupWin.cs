/*
 * Runs the victory popup. Enabling it plays a star reveal and drops in a reward box; opening the
 * box deals reward cards from the game logic. The menu buttons lead to the lobby, a restart or the
 * next stage. They stay non-interactable from on_start until co_open_box has dealt every card, and
 * the box button stays disabled until the reveal ends. Each menu path plays a click sound, may
 * show an interstitial ad when GoogleAdMob allows it, and then loads the scene.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using DG.Tweening.Core;
using Spine;
using Spine.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.UI;
using AnimationState = Spine.AnimationState;

public class PopupWin : PopupBase
{
	public Transform m_body;
	public GameObject[] m_star;
	public SkeletonGraphic m_spineBox;
	public Button m_btnBox;
	public SkeletonGraphic[] m_spineCard;
	public ItemCard[] m_itemCard;
	public Button[] m_btnMenu;

	public int MAX_STAR = 3;

	void Start()
	{
	}


	private void OnEnable()
	{
		// Every activation replays the full reveal from on_start.
		on_start();
	}

	private void OnDisable()
	{

	}

	public void on_start()
	{
		for (int i = 0; i < m_btnMenu.Length; i++)
		{
            m_btnMenu[i].interactable = false;
		}
		for (int j = 0; j < m_star.Length; j++)
		{
			m_star[j].SetActive(false);
		}

		gameObject.SetActive(true);

		for (int j = 0; j < m_spineCard.Length; j++)
		{
			// Cards start collapsed at (0, 80), the first point of the deal path in co_open_box.
			m_spineCard[j].transform.parent.localPosition = new Vector3(0.00f, 80.00f);
			m_spineCard[j].transform.parent.gameObject.SetActive(false);
		}
		m_btnBox.enabled = false;

		// The star count comes from the game logic's clear result, truncated to int.
		StartCoroutine(co_star((int)KgGameLogic.instance().m_cntClearStar));
	}

	private IEnumerator co_star(int _star)
	{
		// The box is parked high above the popup at y 1400 and hidden until the stars finish.
		m_spineBox.transform.localPosition = new Vector3(-6.00f, 1400.00f);
		m_spineBox.gameObject.SetActive(false);
		yield return new WaitForSeconds(1.00f);

		{
			// The first star always shows; each later star shows only if the count exceeds its
			// index, up to five, so m_star needs an entry for each star that can show.
			m_star[0].SetActive(true);
			// Each shake fires 0.5 s after its star, but the next star waits only 0.375 s, so each
			// shake lands during the following reveal.
			StartCoroutine(co_shake(0.50f));
			yield return new WaitForSeconds(0.375f);
			if (_star > 1)
			{
				m_star[1].SetActive(true);
				StartCoroutine(co_shake(0.50f));
				yield return new WaitForSeconds(0.375f);
				if (_star > 2)
				{
					m_star[2].SetActive(true);
					StartCoroutine(co_shake(0.50f));
					yield return new WaitForSeconds(0.375f);
					if (_star > 3)
					{
						m_star[3].SetActive(true);
						StartCoroutine(co_shake(0.50f, 0.375f));
						yield return new WaitForSeconds(0.50f);
						if (_star > 4)
						{
							m_star[4].SetActive(true);
							StartCoroutine(co_shake(0.50f, 0.375f));
							yield return new WaitForSeconds(0.50f);
						}
					}
				}
			}
		}

		yield return new WaitForSeconds(0.50f);

		m_spineBox.gameObject.SetActive(true);
		m_spineBox.AnimationState.SetAnimation(0, "enter", false);
		// The box moves into place one frame after its enter animation starts, and idle is queued
		// to loop after enter.
		yield return null;
		m_spineBox.transform.localPosition = Vector3.zero;
		m_spineBox.AnimationState.AddAnimation(0, "idle", true, 0.00f);
		yield return new WaitForSeconds(1.00f);

		m_btnBox.enabled = true;
	}

	private IEnumerator co_shake(float _delay = 0.50f, float _duration = 0.25f)
	{
		yield return new WaitForSeconds(_delay);
		// Shakes the body by 10 units with vibrato 15 over the given duration.
		m_body.DOShakePosition(_duration, 10.00f, 15);
	}

	public void on_btn_quit_game()
	{
		SoundPool.instance().play_sound("ui_memu_click2", null, 1.00f);
		StartCoroutine(co_show_ads_before_lobby());
	}

	IEnumerator co_show_ads_before_lobby()
	{
		if (GoogleAdMob.instance().isShow())
		{
			// If ads are enabled but no interstitial is loaded, this goes straight to the lobby
			// without waiting.
			if (!GoogleAdMob.instance().IsLoadedInterstitial)
			{
				LoadScene.instance().on_lobby_scene();
				yield break;
			}

			yield return new WaitForSeconds(0.40f);
			GoogleAdMob.instance().ShowInterstitial();
			// Polls every frame until the ad reports it is no longer showing.
			while (GoogleAdMob.instance().showInterstitial)
			{
				yield return null;
			}
		}

		LoadScene.instance().on_lobby_scene();
	}

	public void on_btn_restart()
	{
		SoundPool.instance().play_sound("ui_memu_click2", null, 1.00f);
		DOTween.Clear(true);
		StartCoroutine(co_show_ads_before_restart());
	}

	IEnumerator co_show_ads_before_restart()
	{
		if (GoogleAdMob.instance().isShow())
		{

		if (!GoogleAdMob.instance().IsLoadedInterstitial)
		{
			// Invoke finds the method by its name string, so renaming reload_map breaks this
			// deferred reload.
			Invoke("reload_map", 0.125f);
			yield break;
		}

			yield return new WaitForSeconds(0.4f);
			GoogleAdMob.instance().ShowInterstitial();
			while (GoogleAdMob.instance().showInterstitial)
			{
				yield return null;
			}
		}

		Invoke("reload_map", 0.125f);
	}

	void reload_map()
	{
		DOTween.Clear(true);
		// Re-initializes DOTween after clearing it, with logging limited to errors.
		DOTween.Init(false, true, LogBehaviour.ErrorsOnly);
		LoadScene.instance().on_play_scene();
	}

	public void on_btn_next_stage()
	{
		SoundPool.instance().play_sound("ui_memu_click2", null, 1.00f);
		for (int i = 0; i < m_btnMenu.Length; i++)
		{
			m_btnMenu[i].interactable = false;
		}
		// The level goes up before the ad, so the play scene loads the next stage.
		Globals.instance().m_level++;
		DOTween.Clear(true);
		StartCoroutine(co_show_ads_before_play());
	}

	IEnumerator co_show_ads_before_play()
	{
		if (GoogleAdMob.instance().isShow())
		{

		if (!GoogleAdMob.instance().IsLoadedInterstitial)
		{
			LoadScene.instance().on_play_scene();
			yield break;
		}

			yield return new WaitForSeconds(0.4f);
			GoogleAdMob.instance().ShowInterstitial();
			while (GoogleAdMob.instance().showInterstitial)
			{
				yield return null;
			}
		}

		LoadScene.instance().on_play_scene();
	}

	public void on_btn_spin()
	{
	}

	public void on_btn_open_box()
	{
		m_btnBox.enabled = false;
		StartCoroutine(co_open_box());
	}

	private IEnumerator co_open_box()
	{
		m_spineBox.AnimationState.SetAnimation(0, "open", false);
		SoundPool.instance().play_sound("UI_item_BOX_1-1" , null, 1.00f);
		yield return new WaitForSeconds(0.5f);

		// Rewards are dealt in the order first, default, then random; null lists are skipped.
		List<ItemUserData> m_rewards = new List<ItemUserData>();
		if (KgGameLogic.instance().m_firstRewards != null)
		{
			m_rewards.AddRange(KgGameLogic.instance().m_firstRewards);
		}
		if (KgGameLogic.instance().m_defaultRewards != null)
		{
			m_rewards.AddRange(KgGameLogic.instance().m_defaultRewards);
		}
		if (KgGameLogic.instance().m_randomRewards != null)
		{
			m_rewards.AddRange(KgGameLogic.instance().m_randomRewards);
		}
		int max = m_rewards.Count;
		// Cards spread wider when there are fewer of them: spacing is 100 + (6 - count) * 24,
		// centred on zero. With 3 rewards the spacing is 172 and fStart is -1, so cards land at x
		// -172, 0 and 172.
		int gap = (6 - max) * 24;
		float fStart = -(max - 1) * 0.5f;

		for (int i = 0; i < max; i++)
		{
			ItemUserData itemData = m_rewards[i];
			_ItemInfo itemInfo = ItemInfoLoader.instance().find_item_by_id(itemData.id, itemData.type);
			// A reward with no matching item is skipped and its card slot stays hidden; later
			// cards keep the position of their own index.
			if (itemInfo.id <= 0)
			{
				continue;
			}
			m_spineBox.AnimationState.SetAnimation(0, "hit", false);

			// Card slot i pairs with reward i, so m_spineCard and m_itemCard need at least as many
			// entries as there are rewards.
			m_itemCard[i].gameObject.SetActive(false);
			m_spineCard[i].transform.parent.gameObject.SetActive(true);
			m_spineCard[i].AnimationState.SetAnimation(0, "enter", false);
			SoundPool.instance().play_sound("UI_item_BOX_1-2", null, 1.00f);
			yield return null;

			m_itemCard[i].gameObject.SetActive(true);

			float nx = (100+ gap) * (fStart + i);

			// Each card arcs from the box up through half its target x at height 240, then drops
			// to its slot at y 20 over 0.45 s.
			Vector3[] aPath = new Vector3[3];
			aPath[0] = new Vector3(0.00f, 80.00f);
			aPath[1] = new Vector3(nx * 0.5f, 240.00f);
			aPath[2] = new Vector3(nx, 20.00f);

			m_spineCard[i].transform.parent.DOLocalPath(aPath
					, 0.45f, PathType.Linear, PathMode.Full3D, 10);
			m_itemCard[i].init(itemData);

			yield return new WaitForSeconds(0.50f);
		}
		m_spineBox.AnimationState.SetAnimation(0, "open_idle", true);
		// The menu buttons become usable only after every card has been dealt.
		for (int i = 0; i < m_btnMenu.Length; i++)
		{
            m_btnMenu[i].interactable = true;
		}
	}
}
