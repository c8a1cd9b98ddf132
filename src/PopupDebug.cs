/*
 * Keeps the most recently awakened instance as a static singleton, appends text to a UI label, and
 * scrolls the attached scroll view to its bottom half a second after each append.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopupDebug : MonoBehaviour
{
    public Text m_text;
    public ScrollRect m_scrollRect;

    private static PopupDebug s_instance = null;

    public static PopupDebug instance()
    {
        return s_instance;
    }

    void Awake()
    {
        s_instance = this;
    }

	// Use this for initialization
	void Start ()
    {
        m_text.text = string.Empty;
        m_scrollRect.verticalNormalizedPosition = 0f;
	}

    void OnDestroy()
    {
        s_instance = null;
    }

    public void add_string(string _text, string _end = "\n")
    {
        m_text.text += _text + _end;
        // A normalized position of 0 is the bottom of the scroll range, and each call queues one
        // more delayed scroll.
        Invoke("update_pos", 0.5f);
    }

    void update_pos()
    {
        m_scrollRect.verticalNormalizedPosition = 0f;
    }
}
