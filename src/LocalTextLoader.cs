/*
 * Loads localized strings from one XML resource into a dictionary keyed by id, keeping for each
 * entry the attribute whose name matches the current language code, and serves them by key or by
 * item id and type. The single instance is created on first use, persists through StaticObject,
 * and instance() returns null once it has been destroyed. Awake and set_language both map a
 * SystemLanguage to a code, then reload.
 */
using UnityEngine;
using System;
using System.Xml;
using System.Collections.Generic;


public class LocalTextLoader : StaticObject
{
	static private LocalTextLoader s_instance = null;
	static private bool s_appIsQuitting = false;

	/// <summary>
	/// The name is set before AddComponent because Awake runs inside AddComponent, and the base
	/// duplicate check compares names.
	/// </summary>
	public static LocalTextLoader instance()
	{
		if (s_appIsQuitting == true)
		{
			return null;
		}

		if (null == s_instance)
		{
			GameObject go = new GameObject();
			go.name = "LocalTextLoader";
			s_instance = go.AddComponent(typeof(LocalTextLoader)) as LocalTextLoader;
		}

		return s_instance;
	}
	//-------------------------------------------------------------------
	public string m_language { get; private set; }
	[HideInInspector]
	public Dictionary<string, _LocalText> m_localTexts = new Dictionary<string, _LocalText>();
	static Dictionary<string, int> ati;
	//-------------------------------------------------------------------
	void Awake()
	{
		// Called explicitly because this class declares its own Awake, which Unity runs instead of
		// the base one.
		_Awake();

		m_localTexts.Clear();
		m_language = string.Empty;

		switch ((SystemLanguage)Globals.instance().selectedLanguage)
		{
			case SystemLanguage.Korean: m_language = "ko"; break;
			case SystemLanguage.Chinese: m_language = "zh"; break;
			case SystemLanguage.Japanese: m_language = "ja"; break;
			case SystemLanguage.German: m_language = "de"; break;
			case SystemLanguage.Italian: m_language = "it"; break;

			case SystemLanguage.English:
			default:
				m_language = "en"; break;
		}

		init(m_language);
	}

	void OnDestroy()
	{
		// Only the registered instance marks shutdown, so a destroyed duplicate does not stop
		// instance() from working.
		if (s_instance == this)
			s_appIsQuitting = true;
	}
	//-------------------------------------------------------------------
	void init(string _lang)
	{
		XmlDocument doc = new XmlDocument();

		doc.LoadXml(Helper.getTextFromEncryptedResource("common/Data/localText", "localText"));

		XmlNodeList nList = doc.GetElementsByTagName("text");
		for (int i = 0; i < nList.Count; i++)
		{
			_LocalText sShopCategory = new _LocalText();
			string strId = string.Empty;

			XmlNode n = nList[i];
			XmlAttributeCollection aC = n.Attributes;
			// Each text element gives its id attribute and the attribute named by m_language; an
			// element missing the language attribute is still stored with strText left unassigned.
			for (int j = 0; j < aC.Count; j++)
			{
				XmlAttribute a = aC[j];
				if (a.Name == m_language)
				{
					// Escaped line breaks and entities are turned back into plain characters;
					// &amp; goes first, so "&amp;lt;" becomes "<", not "&lt;".
					sShopCategory.strText = a.InnerText.Replace("\\n", "\n").Replace("&amp;", "&").Replace("&lt;", "<").Replace("&gt;", ">").Replace("&quot;", "\"");
				}
				else if (a.Name == "id")
				{
					strId = a.InnerText;
				}
			}
			// A repeated id overwrites the earlier entry; a reload through set_language replaces
			// entries by id without clearing the dictionary.
			m_localTexts[strId] = sShopCategory;
		}
	}

	//-------------------------------------------------------------------
	public void set_language(SystemLanguage _lang)
	{
		// Stores the choice where Awake reads it, so a later Awake maps to the same code.
		Globals.instance().selectedLanguage = (int)_lang;
		m_language = string.Empty;
		switch (_lang)
		{
			case SystemLanguage.Korean: m_language = "ko"; break;
			case SystemLanguage.Chinese: m_language = "zh"; break;
			case SystemLanguage.Japanese: m_language = "ja"; break;
			case SystemLanguage.German: m_language = "de"; break;
			case SystemLanguage.Italian: m_language = "it"; break;

			case SystemLanguage.English:
			default:
				m_language = "en"; break;
		}

		init(m_language);
	}

	//-------------------------------------------------------------------
	public string get_string(string strKey)
	{
		if (m_localTexts.ContainsKey(strKey) == false) { return string.Empty; }

		return m_localTexts[strKey].strText;
	}

	//-------------------------------------------------------------------
	public string get_item_name(string _id, string _type)
	{
		// Builds the lookup key from type and id, e.g. ("12", "Hero") gives "hero12.name"; unknown
		// types try type+id first, e.g. "Weapon5", then "Weapon5.name", and a key still missing
		// yields an empty string.
		switch (_type)
		{
			case "Hero": _type = "hero" + _id + ".name"; break;
			case "Mercenary": _type = "Mercenary" + _id + ".name"; break;
			case "Monster": _type = "mon" + _id + ".name"; break;
			case "Hon":
			// Gives "<ui_hon text>: <monster name>", or only the ui_hon text when the monster name
			// is missing; an absent ui_hon key throws KeyNotFoundException.
			case "HonPiece": _type = "mon" + _id + ".name"; if (!m_localTexts.ContainsKey(_type)) { return m_localTexts["ui_hon"].strText; } return m_localTexts["ui_hon"].strText + ": " + m_localTexts[_type].strText;
			case "Pet": _type = "pet" + _id + ".name"; break;
			case "Cash": _type = "ui_gem"; break;
			case "Gold": _type = "ui_gold"; break;
			case "InGame": _type = "InGame.name" + _id; break;
			default: _type += _id; if (m_localTexts.ContainsKey(_type)) { return m_localTexts[_type].strText; } _type += ".name"; break;
		}

		if (m_localTexts.ContainsKey(_type) == false) { return string.Empty; }

		return m_localTexts[_type].strText;
	}

	//-------------------------------------------------------------------
	public string get_item_desc(string _id, string _type)
	{
		// Same scheme with ".desc"; Cash, Gold and InGame have no case here and fall to the
		// default type+id lookup.
		switch (_type)
		{
			case "Hero": _type = "hero" + _id + ".desc"; break;
			case "Mercenary": _type = "Mercenary" + _id + ".desc"; break;
			case "Monster":
			case "Hon": _type = "mon" + _id + ".desc"; break;
			case "Pet": _type = "pet" + _id + ".desc"; break;
			default: _type += _id; if (m_localTexts.ContainsKey(_type)) { return m_localTexts[_type].strText; } _type += ".desc"; break;
		}

		if (m_localTexts.ContainsKey(_type) == false) { return string.Empty; }

		return m_localTexts[_type].strText;
	}

}
