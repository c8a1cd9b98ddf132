/*
 * Counts a cooldown down in seconds and shows the remaining time in one or two text labels. When
 * it is given a name, `init` resumes the countdown from a timestamp stored under that name in the
 * user data. `save_time` writes a fresh timestamp and restarts the countdown, but only once it has
 * run out. `Update` ticks the time down every frame and shows the done message once after a
 * restart.
 */
using System;
using CodeStage.AntiCheat.ObscuredTypes;
using TMPro;
using UnityEngine;

public class EventPeriodTime : MonoBehaviour {

	/// <summary>
	/// Whole second last shown, so the labels are only rewritten when the integer part of the
	/// remaining time changes.
	/// </summary>
	int m_prevTime = 0;
	TextMeshProUGUI m_text = null;
	private TextMeshProUGUI m_text2 = null;
	/// <summary>
	/// Set by `save_time` when a done message exists; `Update` clears it after writing that message
	/// once the countdown reaches zero.
	/// </summary>
	bool m_done = false;
	/// <summary>
	/// Set by `set_done` to make `is_done` report false until `save_time` clears it.
	/// </summary>
	bool m_set = false;
	string m_name = string.Empty;
	ObscuredFloat m_period = 0.0f;
	ObscuredFloat m_leftTime = 0.0f;
	string m_doneMessage = string.Empty;

	void Update () {
		if(m_leftTime > 0.0f)
		{
			m_leftTime -= Time.deltaTime;
			if(m_text != null)
			{
				if((int)m_leftTime != m_prevTime)
				{
					m_prevTime = (int)m_leftTime;
					m_text.text = left_time_string();
					if(m_text2)
						m_text2.text = m_text.text;
				}
			}
		}
		else
		{
			if(m_done)
			{
				m_done = false;
				if(m_text != null)
					m_text.text = m_doneMessage;
				if(m_text2)
					m_text2.text = m_doneMessage;
			}
		}
	}

	/// <summary>
	/// With a name, the remaining time is the period minus the seconds since the saved timestamp.
	/// If there is no saved value or it fails to parse, `TryParse` gives `DateTime.MinValue`, so
	/// the remaining time is far below zero and the timer counts as already done.
	/// </summary>
	public void init(ObscuredFloat _period, string _name = "", TextMeshProUGUI _text = null, string _message = "")
	{
		m_doneMessage = _message;

		m_text = _text;
		m_text2 = null;
		m_name = _name;

		if(_name != string.Empty)
		{
			DateTime nowTime = DateTime.Now;
			DateTime curTime = DateTime.Now;

			string savedValue = string.Empty;
			if(DataManager.instance().m_userData.m_seure.ContainsKey(_name))
			{
				savedValue = (string)DataManager.instance().m_userData.m_seure[_name];
			}

			DateTime.TryParse(savedValue, out curTime);

			TimeSpan diff = nowTime - curTime;
			
			m_period = _period;
			m_leftTime = m_period - (float)diff.TotalSeconds;
		}
		else
		{
			m_period = _period;
			m_leftTime = _period;
		}
	}

    public void set_text(TextMeshProUGUI _text)
    {
        m_text = _text;
    }

    public void set_text2(TextMeshProUGUI _text)
    {
        m_text2 = _text;
        if (m_text2 && m_text)
            m_text2.text = m_text.text;
    }

    /// <summary>
    /// Returns false and changes nothing while time remains; otherwise it stores the current time
    /// under `m_name`, saves, and restarts the full period.
    /// </summary>
    public bool save_time()
	{
		if(m_leftTime > 0.0f)
			return false;
		
		m_set = false;

		DataManager.instance().m_userData.m_seure[m_name] = DateTime.Now.ToString();
		
		DataManager.instance().save_etc_data3();

		m_leftTime = m_period;

		if(m_text != null)
		{
			m_text.text = left_time_string();
			if(m_text2)
				m_text2.text = m_text.text;
		}

		m_done = (m_doneMessage != string.Empty);
		return true;
	}

	public float get_left_time()
	{
		return m_leftTime;
	}

	/// <summary>
	/// Breaks whole seconds into days, hours, minutes and seconds and drops the leading units that
	/// are zero. For example, 90061 gives "1D 1:01:01" and 75 gives "1:15".
	/// </summary>
	public string left_time_string()
	{
		int nLeftSeconds = (int)m_leftTime;
		int nSeconds = nLeftSeconds % 60;
		nLeftSeconds /= 60;
		int nMinute = nLeftSeconds % 60;
		nLeftSeconds /= 60;
		int nHour = nLeftSeconds % 24;
		int nDay = nLeftSeconds / 24;

		if(nDay > 0)
			return string.Format("{0:0}D {1:0}:{2:00}:{3:00}", nDay, nHour, nMinute, nSeconds);

		if(nHour > 0)
			return string.Format("{0:0}:{1:00}:{2:00}", nHour, nMinute, nSeconds);

		if(nMinute > 0)
			return string.Format("{0:0}:{1:00}", nMinute, nSeconds);

		return string.Format("{0:0}", nSeconds);
	}

	public bool is_done()
	{
		if(m_set == true)
			return false;

		return (m_leftTime <= 0.0f);
	}

	public void set_done()
	{
		m_set = true;
	}
}
