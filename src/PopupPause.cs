/*
 * Pause popup: opening it hides the tutorial, clears the play scene's selection and pauses the
 * game logic, and closing it resumes play unless the game is over. Quit and restart each play a
 * click sound. They then show an interstitial ad when ads are enabled and one is loaded, and wait
 * for it to close before loading the lobby or reloading the play scene.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class PopupPause : PopupBase
{
    // Update is called once per frame
    void Update()
    {
    }

    void OnEnable()
    {
        on_pause();
    }

    void OnDisable()
    {
        // A finished game must stay paused, so resume is skipped once s_isGameOver is set.
        if (KgGameLogic.s_isGameOver == false)
        {
            on_play();
        }
    }

    public void on_pause()
    {
        TutorialProc.instance().hide();
        KgGameLogic.instance().m_scenePlay.clear_selected();
        KgGameLogic.instance().pause();
    }

    public void on_play()
    {
        if (KgGameLogic.instance())
        {
            KgGameLogic.instance().resume();
        }
    }

    public void on_btn_quit_game()
    {
        SoundPool.instance().play_sound("ui_memu_click2", null, 1.0f);
        
        StartCoroutine(co_show_ads_before_lobby());
    }

    IEnumerator co_show_ads_before_lobby()
    {
        if(GoogleAdMob.instance().isShow())
        {
            if (!GoogleAdMob.instance().IsLoadedInterstitial)
            {
                LoadScene.instance().on_lobby_scene();
                yield break;
            }
            else
            {
                yield return new WaitForSeconds(0.4f);
                GoogleAdMob.instance().ShowInterstitial();
                while (GoogleAdMob.instance().showInterstitial == true)
                {
                    yield return null;
                }
            }
            LoadScene.instance().on_lobby_scene();
        }
        else
        {
            LoadScene.instance().on_lobby_scene();
        }
    }

    public void on_btn_restart()
    {
        SoundPool.instance().play_sound("ui_memu_click2", null, 1.0f);

        StartCoroutine(co_show_ads_before_play());
    }

    IEnumerator co_show_ads_before_play()
    {
        if(GoogleAdMob.instance().isShow())
        {
            if (!GoogleAdMob.instance().IsLoadedInterstitial)
            {
                // reload_map is invoked by name after 0.125 seconds, so renaming the method breaks
                // this call without a compile error.
                Invoke("reload_map", 0.125f);
                yield break;
            }
            else
            {
                yield return new WaitForSeconds(0.4f);
                GoogleAdMob.instance().ShowInterstitial();
                while (GoogleAdMob.instance().showInterstitial == true)
                {
                    yield return null;
                }
                Invoke("reload_map", 0.125f);
            }
        }
        else
        {
            Invoke("reload_map", 0.125f);
        }
        
    }

    private void reload_map()
    {
        // All existing tweens are killed, and DOTween is reinitialized with safe mode and
        // error-only logging before the play scene loads again.
        DOTween.Clear(true);
        DOTween.Init(false, true, global::DG.Tweening.LogBehaviour.ErrorsOnly);
        LoadScene.instance().on_play_scene();
    }
}
