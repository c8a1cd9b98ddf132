/*
 * Rating prompt shown at most once, after get_clear_state_star(5) becomes positive; accepting
 * opens the store page and grants 100 gems.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopupStarRating : PopupBase
{
    /// <summary>
    /// Set in Awake, so it holds the most recently awakened instance and is null before any
    /// instance has awakened.
    /// </summary>
    static PopupStarRating s_instance = null;
	public static PopupStarRating instance()
	{
		return s_instance;
	}

    void Awake()
    {
        s_instance = this;
    }

	void OnEnable()
	{
	}

    public void check_rating()
    {
        if (Globals.instance().get_clear_state_star(5) <= 0)
        {
            return;
        }

        int ratingDate = CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetInt("ratingDate", 0);
		if (ratingDate == 0)
        {
			// Any nonzero value marks the prompt as shown, so later calls fall through without
			// adding the popup.
			CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetInt("ratingDate", 2018);
			CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.Save();
            PopupManager.instance().on_add_popup(this.gameObject);
            return;
		}
    }

	public void on_btn_ok()
	{
		SoundPool.instance().play_sound("ui_memu_click2", null, 1.0f);
		Application.OpenURL("market://details?id=com.example.hdking");
		Globals G = Globals.instance();
		G.curGems += 100;
		PopupManager.instance().on_close_one_popup(false);
	}

	public void on_btn_cancel()
	{
		SoundPool.instance().play_sound("ui_memu_click2", null, 1.0f);
		PopupManager.instance().on_close_one_popup(false);
	}
}
