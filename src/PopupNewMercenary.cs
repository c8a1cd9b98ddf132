/*
 * Shows a mercenary's animated avatar and name in a popup while play is paused. Enabling it hides
 * the tutorial, clears the play scene's selection and pauses; disabling it resumes. set_key
 * reloads the avatar and collects every animation except idle, death and revive. Clicking the
 * avatar plays one of these at random, then queues idle to loop.
 */
using UnityEngine;
using UnityEngine.UI;
using Spine.Unity;
using Spine;
using System.Collections.Generic;

public class PopupNewMercenary : PopupBase
{
	public SkeletonGraphic	m_spineMon;
	public Text				m_nameMon;
	public Text				m_descriptionMon;

	string					m_key			= string.Empty;
	int						m_honIndex		= 0;

	List<string>			m_listHonMotion	= new List<string>();

	//------------------------------------------------------------------------
	void OnEnable()
    {
		on_pause();
	}

	//------------------------------------------------------------------------
	void OnDisable()
    {
		on_play();
	}

	//------------------------------------------------------------------------
	public void set_key(int _index)
	{
		m_honIndex = _index;
		update_hon();
	}

	//------------------------------------------------------------------------
	public void on_pause()
    {
		TutorialProc.instance().hide();
		KgGameLogic.instance().m_scenePlay.clear_selected();
		KgGameLogic.instance().pause();
	}

	//------------------------------------------------------------------------
	public void on_play()
    {
		KgGameLogic.instance().resume();
	}

	//------------------------------------------------------------------------
	public void on_btn_mon_clicked()
	{
		// Needs at least one collected animation; integer Random.Range excludes its upper bound,
		// so every list index can be chosen.
		int rnd = UnityEngine.Random.Range(0, m_listHonMotion.Count);
		m_spineMon.AnimationState.SetAnimation(0, m_listHonMotion[rnd], false);
		m_spineMon.AnimationState.AddAnimation(0, "idle", true, 0.0f);
	}

	//------------------------------------------------------------------------
	void update_hon()
	{
		// The key is D plus the index padded to two digits, so index 7 gives D07 and the name key
		// Mercenary7.name.
		string key = string.Format("D{0:D2}", m_honIndex);
		
		m_spineMon.skeletonDataAsset = BundleManager.instance().load_resource<SkeletonDataAsset>("sp_avatar", key, "/Warrior/");
		m_spineMon.Initialize(true);
		m_listHonMotion.Clear();
		ExposedList<Spine.Animation> list = m_spineMon.SkeletonData.Animations;
		for (int i = 0; i < list.Count; ++i)
		{
			Spine.Animation ani = list.Items[i];
			if (ani.Name != "idle"
				&& ani.Name != "death"
				&& ani.Name != "revive")
			{
				m_listHonMotion.Add(ani.Name);
			}
		}

		m_spineMon.AnimationState.SetAnimation(0, "idle", true);

		m_nameMon.text = LocalTextLoader.instance().get_string($"Mercenary{m_honIndex}.name");
	}
}
