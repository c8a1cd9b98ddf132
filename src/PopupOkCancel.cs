/*
 * Provides one shared message popup in two forms, OK-only and OK/Cancel, reached through the
 * static instance set in Awake. A show call stores the caller and callbacks, opens the chosen form
 * through PopupManager when there is one, sets its text, turns on the blocker and the popup canvas
 * raycaster, and scales it in. Pressing OK or Cancel shrinks it and, after a short delay, closes
 * it and reports the result to the delegates passed in or, when none were given, to the caller by
 * SendMessage. Showing again before a close overwrites the stored caller, name and callbacks.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class PopupOkCancel : PopupBase
{
    static PopupOkCancel s_instance = null;
    public delegate void ClosedDelegate();

    public GameObject m_objPopupOk;
    public GameObject m_objPopupOkCancel;
    public RawImage m_blocker;

    GameObject m_objCurPopup = null;
    GameObject m_objCaller = null;
    string m_strName;
    /// <summary>
    /// Captured from the first popup shown and reused as the target scale for both forms.
    /// </summary>
    float m_fInitalScale = 0.0f;
    bool m_isPrevEnabled = false;
    /// <summary>
    /// Set by the first OK or Cancel press so repeated presses during the close do nothing; each
    /// show resets it.
    /// </summary>
    bool m_isClosing = false;
    PopupOkCancel.ClosedDelegate m_callbackOK = null;
    PopupOkCancel.ClosedDelegate m_callbackCancel = null;

    public static PopupOkCancel instance()
    {
        return s_instance;
    }

    public string getName()
    {
        return m_strName;
    }

    public bool isOn()
    {
        return (m_objCurPopup != null);
    }

    public GameObject curPopup()
    {
        return m_objCurPopup;
    }

    void Awake()
    {
        s_instance = this;
    }

    // Use this for initialization
    void Start()
    {
    }

    void OnDestroy()
    {
        s_instance = null;
    }

    /// <summary>
    /// Caller-notify overload: both callbacks are cleared, so the result goes to objCaller as
    /// on_popup_closed_ok or on_popup_closed_cancel.
    /// </summary>
    public void show_msg_popup(string strMsg, GameObject objCaller, bool withCancel = false, string strName="", Transform _pos = null)
    {
        m_strName = strName;
        m_isClosing = false;
        m_callbackOK = null;
        m_callbackCancel = null;
        GameObject go = (withCancel == true) ? m_objPopupOkCancel : m_objPopupOk;
        if (PopupManager.instance())
        {
            PopupManager.instance().on_add_popup(go);
        }
        else
        {
            go.SetActive(true);
        }
        if (_pos)
        {
            go.transform.position = _pos.position;
        }
        else
        {
            go.transform.localPosition = Vector3.zero;
        }

        // Each popup form needs a child at "Image/txtMsg" holding a Text, and the scene needs an
        // object named "CanvasPopup" with a GraphicRaycaster.
        GameObject goMsgText = go.transform.Find("Image/txtMsg").gameObject;
        Text txt = goMsgText.GetComponent<Text>();
        txt.text = strMsg;  
        m_blocker.gameObject.SetActive(true);
        GraphicRaycaster ray = GameObject.Find("CanvasPopup").GetComponent<GraphicRaycaster>();
        m_isPrevEnabled = ray.enabled;
        if (!m_isPrevEnabled) ray.enabled = true;
        m_objCaller = objCaller;
        m_objCurPopup = go;
        // Zero means not yet captured; the first popup's x scale becomes the size both forms grow
        // to from 0.01.
        if (m_fInitalScale < 0.00001f)
        {
            m_fInitalScale = go.transform.transform.localScale.x;
        }
        Helper.tween_scale(go.transform, 0.01F, m_fInitalScale, 0.3F, Ease.OutBack);
    }

    /// <summary>
    /// Delegate overload: when _ok or _cancel is given, the result goes to it and no message is
    /// sent to objCaller.
    /// </summary>
    public void show_msg_popup(string strMsg, GameObject objCaller, bool withCancel, string strName, PopupOkCancel.ClosedDelegate _ok, PopupOkCancel.ClosedDelegate _cancel = null, Transform _pos = null)
    {
        m_strName = strName;
        m_isClosing = false;
        m_callbackOK = _ok;
        m_callbackCancel = _cancel;
        GameObject go = (withCancel == true) ? m_objPopupOkCancel : m_objPopupOk;
        if (PopupManager.instance())
        {
            PopupManager.instance().on_add_popup(go);
        }
        else
        {
            go.SetActive(true);
        }
        if (_pos)
        {
            go.transform.position = _pos.position;
        }
        else
        {
            go.transform.localPosition = Vector3.zero;
        }

        GameObject goMsgText = go.transform.Find("Image/txtMsg").gameObject;
        Text txt = goMsgText.GetComponent<Text>();
        txt.text = strMsg;
        m_blocker.gameObject.SetActive(true);
        GraphicRaycaster ray = GameObject.Find("CanvasPopup").GetComponent<GraphicRaycaster>();
        m_isPrevEnabled = ray.enabled;
        if (!m_isPrevEnabled) ray.enabled = true;
        m_objCaller = objCaller;
        m_objCurPopup = go;
        if (m_fInitalScale < 0.00001f)
        {
            m_fInitalScale = go.transform.transform.localScale.x;
        }
        Helper.tween_scale(go.transform, 0.01F, m_fInitalScale, 0.3F, Ease.OutBack);
    }

    public void on_btn_blocker()
    {
        
        // Tapping the blocker counts as OK only for the OK-only form; the OK/Cancel form needs an
        // explicit button press.
        if (m_objCurPopup == m_objPopupOk)
        {
            on_btn_ok();
        }
    }

    public void on_btn_ok()
    {
        if (m_isClosing) return;
        m_isClosing = true;
        Helper.tween_scale(m_objCurPopup.transform, m_objCurPopup.transform.transform.localScale.x, 0.01F, 0.08F, Ease.Linear);
        StartCoroutine(co_finalize_popup(true));
    }

    public void on_btn_cancel()
    {
        if (m_isClosing) return;
        m_isClosing = true;
        Helper.tween_scale(m_objCurPopup.transform, m_objCurPopup.transform.transform.localScale.x, 0.01F, 0.08F, Ease.Linear);
        StartCoroutine(co_finalize_popup(false));
    }

    IEnumerator co_finalize_popup(bool isOK)
    {
        // Lets the 0.08-second shrink finish before the popup is closed and hidden.
        yield return new WaitForSeconds(0.1f);
        if (PopupManager.instance())
        {
            PopupManager.instance().on_close_one_popup();
        }
        if (m_objCurPopup)
        {
            m_objCurPopup.SetActive(false);
        }
        
        m_objCurPopup = null;
        m_blocker.gameObject.SetActive(false);
        // The delegates take priority: if either one is set, the other result does nothing, and
        // SendMessage is used only when neither was given.
        if (m_callbackOK != null || m_callbackCancel != null)
        {
            if (isOK)
            {
                if (m_callbackOK != null) m_callbackOK();
            }
            else
            {
                if (m_callbackCancel != null) m_callbackCancel();
            }
        }
        else
        {
            if (m_objCaller)
            {
                if (isOK)
                {
                    m_objCaller.SendMessage("on_popup_closed_ok", SendMessageOptions.DontRequireReceiver);
                }
                else
                {
                    m_objCaller.SendMessage("on_popup_closed_cancel", SendMessageOptions.DontRequireReceiver);
                }
            }
        }

    }

    /// <summary>
    /// Hides the popup and blocker without running callbacks or sending messages.
    /// </summary>
    public void on_hide_popup()
    {
        if (m_objCurPopup)
        {
            m_objCurPopup.SetActive(false);
        }
        
        m_blocker.gameObject.SetActive(false);
    }
}
