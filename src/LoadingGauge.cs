/*
 * Drives a loading bar: init resets the fill, the percent label and the message, and set_amount
 * turns a 0 to 1 fraction into a fill and a one-decimal percentage.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoadingGauge : MonoBehaviour
{
	// Public member variables.
	public Image m_gauge;

	public Text m_percent;

	public Text m_ment;

	public void init()
	{
		m_gauge.fillAmount = 0.00f;
		m_percent.text = " 0%";
		m_ment.text = "Loading...";
	}
	
	public void set_amount(float _amount)
	{
		m_gauge.fillAmount = _amount;
		m_percent.text = string.Format(" {0:0.0}%", _amount * 100.00f);
	}
}
