/*
 * Lazily created singleton component that loads assets from Resources by building a path out of a
 * bundle name, an optional path and an object name. instance() makes a GameObject holding the
 * component on first use and returns null once that instance has been destroyed. The stage methods
 * prefix the name stored by load_stage, so load_stage must run before them. m_isLoaded is the
 * shared flag the load methods set when they finish.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// 프로젝트 번들 매니저
/// 
/// 액셀번들, 에셋번들(sprite, others)
/// 
/// </summary>
public class BundleManager : StaticObject
{
    static BundleManager s_instance = null;
    static bool s_appIsQuitting = false;
    public static BundleManager instance()
    {
        // Set by OnDestroy of the live instance, this stops a new GameObject being made during
        // teardown.
        if (s_appIsQuitting) return null;

        if (null == s_instance)
        {
            GameObject _go = new GameObject();
            _go.name = typeof(BundleManager).Name;
            s_instance = _go.AddComponent(typeof(BundleManager)) as BundleManager;
        }
        return s_instance;
    }

    [HideInInspector]
    public bool m_isLoaded = false;

    string m_stageName = string.Empty;

    void Awake()
    {
        _Awake();

        // CleanCache returns false while cached content is in use, and only then is the second
        // message logged.
        if (Caching.CleanCache())
        {
            Debug.Log("Successfully cleaned the cache.");
        }
        else
        {
            Debug.Log("Cache is being used.");
        }
    }

    void OnDestroy()
    {
        if (s_instance == this)
            s_appIsQuitting = true;
    }

    public void init()
    { }

    public void load_scene(string _name)
    {
        m_isLoaded = true;
    }

    /// <summary>
    /// 스테이지 이름
    /// </summary>
    public void load_stage(string _name)
    {
        m_stageName = _name;
        m_isLoaded = true;
    }

    IEnumerator co_load_stage(string _name)
    {
        m_isLoaded = false;
        yield return null;
        m_isLoaded = true;
    }

    IEnumerator co_load_bundle(List<string> listLoad)
    {
        // Holds the coroutine until another load has set the flag true.
        while (false == m_isLoaded) { yield return null; }
        m_isLoaded = false;
        m_isLoaded = true;
    }
    IEnumerator co_load_bundle(string _name)
    {
        yield return null;
    }

    /// <summary>
    /// 번들 리소스 로드
    /// </summary>
    public T load_resource<T>(string _bundle, string _object, string _path = null) where T : Object
    {
        // With _path given no separator is added, so _path must carry its own slashes, e.g. "ui",
        // "/icons/", "star" give "ui/icons/star".
        if (null == _path)
            return Resources.Load<T>(_bundle + "/" + _object);
        else
            return Resources.Load<T>(_bundle + _path + _object);
    }

    /// <summary>
    /// 번들에서 로드 후 생성
    /// </summary>
    public T instantiate_resource<T>(string _bundle, string _object, string _path = null) where T : Object
    {
        if (null == _path)
            return GameObject.Instantiate(Resources.Load<T>(_bundle + "/" + _object));
        else
            return GameObject.Instantiate(Resources.Load<T>(_bundle + _path + _object));
    }

    public T load_stage_resource<T>(string _object) where T : Object
    {
        return Resources.Load<T>(m_stageName + "/" + _object);
    }

    /// <summary>
    /// Unlike load_stage_resource, this returns a new instance of the loaded asset rather than the
    /// asset itself.
    /// </summary>
    public T stage_resource<T>(string _object) where T : Object
    {
        return GameObject.Instantiate(Resources.Load<T>(m_stageName + "/" + _object));
    }

}
