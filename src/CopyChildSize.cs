/*
 * Once, two frames after Start, copies m_rtChild's width and/or height (chosen by the flags) onto
 * this object's sizeDelta.
 */
using UnityEngine;
using System.Collections;

public class CopyChildSize : MonoBehaviour
{
    public bool m_width;
    public bool m_height = true;

    public RectTransform m_rtChild;

    IEnumerator Start()
    {
        yield return null;
        yield return null;

        // An axis whose flag is off keeps its own current value.
        Vector2 vSize = GetComponent<RectTransform>().sizeDelta;

        if (m_width)
        {
            vSize.x = m_rtChild.sizeDelta.x;
        }

        if (m_height)
        {
            vSize.y = m_rtChild.sizeDelta.y;
        }

        GetComponent<RectTransform>().sizeDelta = vSize;
    }
}
