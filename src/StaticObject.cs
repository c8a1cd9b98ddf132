/*
 * Keeps one persistent object per GameObject name: the first to wake survives scene loads and is
 * recorded in a shared static list, while a later object with the same name destroys its whole
 * GameObject.
 */
using UnityEngine;
using System.Collections.Generic;

public class StaticObject : MonoBehaviour 
{
//-------------------------------------------------------------------
    private static List<StaticObject> s_listStaticObject = new List<StaticObject>();
//-------------------------------------------------------------------    
    private void Awake()
    {
        _Awake();
    }
//-------------------------------------------------------------------
    protected void _Awake()
    {
        for (int i = 0; i < s_listStaticObject.Count; i++)
        { 
            // Matched by GameObject name, not by type.
            if (name == s_listStaticObject[i].name)
            {
                Destroy(gameObject);
                return;
            }
        }
        DontDestroyOnLoad(this);
        s_listStaticObject.Add(this);   
    }
//-------------------------------------------------------------------
}
