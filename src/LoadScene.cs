using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Scene switcher: goes to the next scene through a loading scene, which asks done() for the load of
/// m_nextScene.
/// </summary>
public class LoadScene : StaticObject
{
    static LoadScene s_instance = null;
    public static LoadScene instance()
    {
        if (null == s_instance)
        {
            GameObject _go = new GameObject();
            _go.name = typeof(LoadScene).Name;
            s_instance = _go.AddComponent(typeof(LoadScene)) as LoadScene;
        }
        return s_instance;
    }

    public static string m_nextScene = string.Empty;

    public void on_lobby_scene()
    {
        set_next_scene("lobby", 0.00f, "loading");
    }

    public void on_play_scene()
    {
        set_next_scene("play", 0.00f, "loading");
    }

    /// <summary>
    /// Shows the loading scene after the delay; the loading scene then loads _name.
    /// </summary>
    public void set_next_scene(string _name, float _delay, string _loadingScene)
    {
        m_nextScene = _name;
        StartCoroutine(co_load(_delay, _loadingScene));
    }

    IEnumerator co_load(float _delay, string _loadingScene)
    {
        if (_delay > 0.00f)
            yield return new WaitForSeconds(_delay);
        SceneManager.LoadScene(_loadingScene);
    }

    public AsyncOperation done()
    {
        return SceneManager.LoadSceneAsync(m_nextScene);
    }
}
