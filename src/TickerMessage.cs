/*
 * Shows short red messages stacked downward under m_root, each with an error sound, through a
 * singleton set in Awake. Each ticker holds for two seconds, then rises 200 units while fading
 * over two seconds, and goes back to the pool about four seconds after it appeared.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TickerMessage : MonoBehaviour
{
    public Transform m_root;
    int m_count = 0;
    int m_last = 0;

    private static TickerMessage s_instance = null;
    public static TickerMessage instance()
    {
        return s_instance;
    }

    private void Awake()
    {
        s_instance = this;
    }

    public void add_text(string _message)
    {
        if(m_count == 0)
        {
            m_last = 0;
        }
        // m_last is the slot number: a third message while two are live lands at -14 - 48 = -62.
        // Slots restart at the top only once m_count is back to zero.
        float fStartPosY = -14f + (-24.0f * m_last);
        GameObject ticker = PrefabPool.instance().pop_unit("TMP_Ticker",
                                    "s_play", "/Prefabs/");
        ticker.transform.SetParent(m_root, false);
        ticker.transform.localPosition = new Vector3(0f, fStartPosY);
        ticker.GetComponent<TextMeshProUGUI>().color = new Color(1f, 0f, 0f, 1f);
        ticker.GetComponent<TextMeshProUGUI>().text = _message;
        ticker.SetActive(true);
        ++m_count;
        ++m_last;
        SoundPool.instance().play_sound("error", null);
        StartCoroutine(co_show_text(ticker, fStartPosY));
    }

    IEnumerator co_show_text(GameObject _ticker, float _posY)
    {
        yield return new WaitForSeconds(2.0f);
        _ticker.transform.DOLocalMoveY(_posY + 200f, 2f);
        _ticker.GetComponent<TextMeshProUGUI>().DOFade(0, 2f);
        yield return new WaitForSeconds(0.25f);
        // m_count drops 2.25 seconds in, while the ticker is still fading, so a message that
        // arrives after all counts have dropped starts at the top again.
        --m_count;
        yield return new WaitForSeconds(1.75f);
        PrefabPool.instance().return_to_pool("TMP_Ticker", _ticker, 0.125f);
    }
}
