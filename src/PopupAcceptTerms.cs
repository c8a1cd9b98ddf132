/*
 * The accept button shows, and accepted becomes true, only while both the privacy and terms
 * toggles are on. Escape toggles a quit confirmation panel whose buttons either quit the
 * application or hide the panel again.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopupAcceptTerms : PopupBase
{
    public Button m_btnAccept;
    public GameObject m_popupQuit;

    private bool m_accepted = false;
    private bool m_privacyStatement = false;
    private bool m_termOfServices = false;

    public bool accepted
    {
        get { return m_accepted; }
    }

    private void Update()
    {
		if (Input.GetKeyDown(KeyCode.Escape))
		{
            if(m_popupQuit.activeSelf)
            {
                m_popupQuit.SetActive(false);
            }
            else
            {
                m_popupQuit.SetActive(true);
            }
		}
    }

    public void on_btn_accept_privacy_statement(bool _on)
    {
        m_privacyStatement = _on;
        check_accept();
    }

    public void on_btn_accept_term_of_services(bool _on)
    {
        m_termOfServices = _on;
        check_accept();
    }

    void check_accept()
    {
        if(m_privacyStatement == true && m_termOfServices == true)
        {
            m_accepted = true;
            m_btnAccept.gameObject.SetActive(true);
        }
        else
        {
            // Turning either toggle off again resets accepted and hides the button.
            m_accepted = false;
            m_btnAccept.gameObject.SetActive(false);
        }
    }

    public void on_btn_accept()
    {
        // The button can only be visible after check_accept has found both toggles on.
        m_accepted = true;
    }

    public void on_btn_quit()
    {
        Application.Quit();
    }

    public void on_btn_cancel_quit()
    {
        m_popupQuit.SetActive(false);
    }
}
