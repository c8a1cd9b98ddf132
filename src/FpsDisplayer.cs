/*
 * Counts frames until at least one second has passed, then shows the average rate as a whole
 * number and starts a new window.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class FpsDisplayer : MonoBehaviour
{
    float m_fElTime;
    int m_cntFrame;
    float m_fCurFPS;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        m_cntFrame++;
        m_fElTime += Time.deltaTime;

        if (m_fElTime >= 1.0f)
        {
            // For example, 62 frames over 1.02 s gives 60.78, which is shown truncated as "fps :
            // 60".
            float fFPS = m_cntFrame / m_fElTime;

            GetComponent<Text>().text = string.Format("fps : {0}", (int)fFPS);

            m_fElTime = 0.0f;
            m_cntFrame = 0;
        }
    }
}
