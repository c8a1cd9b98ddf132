#define NEW_SPINE
#if NEW_SPINE
using Spine.Unity;
#endif
using System.Collections;
using UnityEngine;

public class PlaySpine : MonoBehaviour
{
    public float m_preDealy = 0;
    public string[] m_motions;
    public bool m_autoDisable = false;
    public float m_fAutoDisable = 0;
    SkeletonAnimation m_spineAni;
    SkeletonGraphic m_spineGraphicAni;

    private string m_lastAni = string.Empty;
    // Use this for initialization
    void Start()
    {
        m_spineAni = GetComponent<SkeletonAnimation>();
        if (m_spineAni)
        {
            StartCoroutine(co_play());
            if (m_autoDisable && m_spineAni.state != null)
            {
                m_spineAni.state.Complete += delegate (Spine.TrackEntry entry)
                {
                    if (entry.Animation.name == m_lastAni)
                    {
                        Invoke("on_disable", 0.125f);
                    }
                };
            }
        }
        else
        {
            m_spineGraphicAni = GetComponent<SkeletonGraphic>();
            if (m_spineGraphicAni)
            {
                StartCoroutine(co_play_graphic());
                if (m_autoDisable && m_spineGraphicAni.AnimationState != null)
                {
                    m_spineGraphicAni.AnimationState.Complete += delegate (Spine.TrackEntry entry)
                    {
                        if (entry.Animation.name == m_lastAni)
                        {
                            Invoke("on_disable", 0.125f);
                        }
                    };
                }
            }
        }
    }

    void OnEnable()
    {
        if (m_spineGraphicAni)
        {
            StartCoroutine(co_play_graphic());
        }
        else
        {
            StartCoroutine(co_play());
            if (0 != m_fAutoDisable)
            {
                StartCoroutine(co_disable());
            }
        }
    }

    void on_disable()
    {
        gameObject.SetActive(false);
    }

    IEnumerator co_play()
    {
        if (null == m_spineAni)
            yield break;
        if (0 == m_motions.Length)
            yield break;
        if (m_preDealy > 0)
            yield return new WaitForSeconds(m_preDealy);
        string[] info = m_motions[0].Split(',');
        var isLoop = m_motions.Length == 1;
        if (info.Length > 1)
        {
            isLoop = bool.Parse(info[1]);
        }
        if (m_spineAni.state == null)
            yield break;
        m_spineAni.state.SetAnimation(0, info[0], isLoop);
        if (1 == m_motions.Length)
        {
            m_lastAni = info[0];
            yield break;
        }
        for (int i = 1; i < m_motions.Length; i++)
        {
            var info2 = m_motions[i].Split(',');
            var isLoop2 = false;
            if (info2.Length >= 2)
            {
                isLoop2 = info2[1] == "true";
            }
            else
            {
                isLoop2 = i == m_motions.Length - 1;
            }

            var delay = 0f;
            if (info2.Length >= 3)
            {
                delay = float.Parse(info2[2], System.Globalization.CultureInfo.InvariantCulture);
            }
            m_spineAni.state.AddAnimation(0, info2[0], isLoop2, delay);
            if (i == m_motions.Length - 1)
            {
                m_lastAni = info2[0];
            }

            if (4 == info2.Length)
            {
                yield return new WaitForSeconds(float.Parse(info2[3], System.Globalization.CultureInfo.InvariantCulture));
            }
            else
            {
                yield return null;
            }

        }
    }

    IEnumerator co_play_graphic()
    {
        if (null == m_spineGraphicAni)
            yield break;
        if (0 == m_motions.Length)
            yield break;
        if (m_preDealy > 0)
            yield return new WaitForSeconds(m_preDealy);
        string[] info = m_motions[0].Split(',');
        var isLoop = m_motions.Length == 1;
        if (info.Length > 1)
        {
            isLoop = bool.Parse(info[1]);
        }
        m_spineGraphicAni.AnimationState.SetAnimation(0, info[0], isLoop);
        if (1 == m_motions.Length)
        {
            m_lastAni = info[0];
            yield break;
        }
        for (int i = 1; i < m_motions.Length; i++)
        {
            var info2 = m_motions[i].Split(',');
            var isLoop2 = false;
            if (info2.Length >= 2)
            {
                isLoop2 = info2[1] == "true";
            }
            else
            {
                isLoop2 = i == m_motions.Length - 1;
            }

            var delay = 0f;
            if (info2.Length >= 3)
            {
                delay = float.Parse(info2[2], System.Globalization.CultureInfo.InvariantCulture);
            }
            m_spineGraphicAni.AnimationState.AddAnimation(0, info2[0], isLoop2, delay);
            if (i == m_motions.Length - 1)
            {
                m_lastAni = info2[0];
            }

            if (4 == info2.Length)
            {
                yield return new WaitForSeconds(float.Parse(info2[3], System.Globalization.CultureInfo.InvariantCulture));
            }
            else
            {
                yield return null;
            }

        }
    }

    IEnumerator co_disable()
    {
        yield return new WaitForSeconds(m_fAutoDisable);
        on_disable();
    }
}
