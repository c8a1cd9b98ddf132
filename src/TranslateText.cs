/*
 * Shows the localized text for m_key on a Text and/or TextMeshProUGUI on the same object, with
 * m_value and m_value2 filling {0} and {1} and m_add appended, refreshing on every enable.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class TranslateText : UnityEngine.MonoBehaviour
{
	public string m_key = null;
	public string m_value = null;
	public string m_add = string.Empty;
	public string m_value2 = null;
	
	Text m_text = null;
	TextMeshProUGUI m_tmp = null;
	
	void Awake()
	{
		m_text = GetComponent<Text>();
		m_tmp = GetComponent<TextMeshProUGUI>();
	}

	void OnEnable()
	{
		update_ui();
	}

	public void update_ui()
	{
		if (m_text != null)
		{
			m_text.text = string.Format(LocalTextLoader.instance().get_string(m_key), m_value, m_value2) + m_add;
		}

		if (m_tmp != null)
		{
			m_tmp.text = string.Format(LocalTextLoader.instance().get_string(m_key), m_value, m_value2) + m_add;
		}
	}
}
