/*
 * Popup that tracks at most one open child in m_curChild. Closing removes one level at a time:
 * while a child is open, on_close_popup closes only that child, through the child's own
 * on_close_popup when it is a PopupBase, so nested popups close from the inside out. The popup
 * itself hides only on a later call that finds no child.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopupBase : MonoBehaviour
{
    public GameObject m_curChild;

    public virtual void on_show_popup()
    {
        gameObject.SetActive(true);
    }

    public virtual void on_close_popup()
    {
        if (m_curChild)
        {
            PopupBase popupBase = m_curChild.GetComponent<PopupBase>();
            if(popupBase == null)
            {
                m_curChild.SetActive(false);
            }
            else
            {
                popupBase.on_close_popup();
            }
            m_curChild = null;
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    public void on_show_child(GameObject _child)
    {
        // Passing null closes the current child instead.
        if(_child == null)
        {
            on_close_child();
            return;
        }
        if (m_curChild)
        {
            // The previous child is hidden with SetActive only, not through its on_close_popup.
            m_curChild.SetActive(false);
        }
        m_curChild = _child;
        m_curChild.SetActive(true);
    }

    public void on_close_child()
    {
        if (m_curChild)
        {
            PopupBase popupBase = m_curChild.GetComponent<PopupBase>();
            if (popupBase == null)
            {
                m_curChild.SetActive(false);
            }
            else
            {
                popupBase.on_close_popup();
            }
            m_curChild = null;
        }
    }
}
