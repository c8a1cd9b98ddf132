/*
 * Sets the assigned RawImage to 30% alpha while this component is disabled and back to full white
 * when it is enabled. Other handlers tint this object's own RawImage from a toggle or set the
 * object's active state to the opposite of a flag.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIObject : MonoBehaviour
{
    public RawImage m_iconAlpha;
    void OnEnable()
    {
        if (null != m_iconAlpha)
        {
            m_iconAlpha.color = Color.white;
        }
    }

    void OnDisable()
    {
        if (null != m_iconAlpha)
        {
            m_iconAlpha.color = new Color(1, 1, 1, 0.3f);
        }
    }

    public void SetAlpha(Toggle _toggle)
    {
        if (_toggle.isOn)
        {
            // SetAlpha needs a RawImage on this same object.
            GetComponent<RawImage>().color = Color.white;
        }
        else
        {
            GetComponent<RawImage>().color = new Color(1, 1, 1, 0.6f);
        }
    }

    public void SetActiveInverse(bool _active)
    {
        gameObject.SetActive(!_active);
    }
}
