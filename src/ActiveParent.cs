/*
 * Each time the object is enabled, a coroutine waits m_deactiveTime seconds and then deactivates
 * the object again.
 */
using UnityEngine;
using System.Collections;

public class ActiveParent : MonoBehaviour
{
    public float m_deactiveTime = 1.0f;

    void OnEnable()
    {
        StartCoroutine("co_deactive");
    }

    IEnumerator co_deactive()
    {
        yield return new WaitForSeconds(m_deactiveTime);
        this.gameObject.SetActive(false);
    }
}
