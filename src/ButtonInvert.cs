/*
 * Keeps two objects in opposite active states, either by swapping them on a button press or by
 * following a toggle's value.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonInvert : MonoBehaviour
{
    public GameObject m_gameObject;
    public GameObject m_invertObject;

    public void on_invert_active()
    {
        bool bState = m_gameObject.activeSelf;

        m_invertObject.SetActive(bState);
        m_gameObject.SetActive(!bState);
    }

    public void on_toggle(Toggle _toggle)
    {
        m_invertObject.SetActive(!_toggle.isOn);
        m_gameObject.SetActive(_toggle.isOn);
    }
}
