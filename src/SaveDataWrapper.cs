/*
 * Two string stores that round-trip through comma-separated text. SaveDataTKV keeps parallel key
 * and value lists, and SaveDataTV keeps values by position. Each is filled by init from joined
 * strings, changed with set_data, read with get_data (which falls back to m_default) and turned
 * back into text with get_string, plus get_key_string for the keys.
 */
using UnityEngine;
using System.Collections.Generic;

public class SaveDataTKV
{
    public string m_type = string.Empty;
    public List<string> m_key = new List<string>();
    public List<string> m_value = new List<string>();
    public string m_default;

    public void init(string _type, string _key, string _value, string _default = "0")
    {
        m_type = _type;

        // init appends to the existing lists rather than replacing them, and splitting an empty
        // string yields one empty entry.
        string[] _keyList = _key.Split(new char[] { ',' });
        for (int i = 0; i < _keyList.Length; ++i)
            m_key.Add(_keyList[i]);

        string[] _valueList = _value.Split(new char[] { ',' });
        for (int i = 0; i < _valueList.Length; ++i)
            m_value.Add(_valueList[i]);

        // A mismatch is only logged, and loading goes on with the lists as they stand.
        if (m_key.Count != m_value.Count)
        {
            Debug.Log("Error! SaveDataTKV m_key.Count != m_value.Count type=" + m_type);
        }

        m_default = _default;
    }

    public int find_key(string _key)
    {
        for (int i = 0; i < m_key.Count; ++i)
        {
            if (m_key[i] == _key)
                return i;
        }
        return -1;
    }

    /// <summary>
    /// Example: after init("t","a,b","1,2"), set_data("c","3") appends, so get_key_string gives
    /// "a,b,c" and get_string gives "1,2,3". set_data("a","9") replaces the value in place.
    /// </summary>
    public void set_data(string _key, string _value)
    {
        int _index = find_key(_key);
        if (_index < 0)
        {
            m_key.Add(_key);
            m_value.Add(_value);
        }
        else
        {
            m_value[_index] = _value;
        }
    }

    public string get_data(string _key)
    {
        int _index = find_key(_key);
        if(_index < 0)
            return m_default;

        return m_value[_index];
    }

    public string get_key_string()
    {
        string _str = string.Empty;
        for (int i = 0; i < m_key.Count; ++i)
        {
            if (i > 0)
                _str += ",";
            _str += m_key[i];
        }
        return _str;
    }

    public string get_string()
    {
        string _str = string.Empty;
        // Values are joined with commas, so a value that itself contains a comma comes back as two
        // entries after init.
        for (int i = 0; i < m_value.Count; ++i)
        {
            if (i > 0)
                _str += ",";
            _str += m_value[i];
        }
        return _str;
    }
}

public class SaveDataTV
{
    public string m_type = string.Empty;
    public List<string> m_value = new List<string>();
    public string m_default;

    public void init(string _type, string _value, string _default = "0")
    {
        m_type = _type;

        string[] _valueList = _value.Split(new char[] { ',' });
        for (int i = 0; i < _valueList.Length; ++i)
            m_value.Add(_valueList[i]);

        m_default = _default;
    }

    /// <summary>
    /// Grows the list with m_default up to the index. With values "5" and default "0",
    /// set_data(3,"9") yields "5,0,0,9".
    /// </summary>
    public void set_data(int _index, string _value)
    {
        if (_index >= m_value.Count)
        {
            for (int i = m_value.Count; i < _index + 1; ++i)
                m_value.Add(m_default);
        }
            
        m_value[_index] = _value;
    }

    public string get_data(int _index)
    {
        if (_index >= m_value.Count)
            return m_default;

        return m_value[_index];
    }

    public string get_string()
    {
        string _str = string.Empty;
        for (int i = 0; i < m_value.Count; ++i)
        {
            if (i > 0)
                _str += ",";
            _str += m_value[i];
        }
        return _str;
    }
}
