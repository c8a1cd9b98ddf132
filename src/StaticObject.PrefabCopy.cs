using UnityEngine;

using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// static objects are only one instance runing in a scene
/// static objects call _Awake in their Awake instead of Awake
/// if you inherit a scene object from static objects and want overri Awake, don't forget to call base._Awake
/// </summary>
public class StaticObject : MonoBehaviour
{
    /// <summary>
    /// this must be called before Awake's is reached
    /// It better to save your variable that have updated by script in _Awake().
    /// At the time of Awake, you can't initialize the variable since it not yet assigned value by script because same with your static object, it is running too.
    /// </summary>
    protected virtual void _Awake()
    {
        // Instantiates a fresh copy of the prefab named after this object's own GameObject from
        // the Prefabs folder; the scene object only supplies the values copied below.
        StaticObject _inst = BundleManager.instance().instantiate_resource<GameObject>("/Prefabs/", gameObject.name).GetComponent(GetType()) as StaticObject;

        // copy attributes to sigleton instance that dynamicly generated
        System.Reflection.FieldInfo[] _fieldInfo = GetType().GetFields();
        // Only public instance fields are copied, since GetFields() with no binding flags skips
        // private and serialized-private fields.
        foreach (System.Reflection.FieldInfo _info in _fieldInfo)
        { _info.SetValue(_inst, _info.GetValue(this)); }

        // Properties are copied after fields, so a writable property whose setter touches a field
        // overwrites the value that field just received.
        System.Reflection.PropertyInfo[] _propInfo = _inst.GetType().GetProperties();
        foreach (System.Reflection.PropertyInfo _info in _propInfo)
        { if (_info.CanWrite)_info.SetValue(_inst, _info.GetValue(this, null), null); }
    }
}
