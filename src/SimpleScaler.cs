/*
 * After a random wait of 0.1–0.3 seconds, scales the sprite's transform on X and Y to the target
 * values and back in endless yoyo loops. The image's transform is used instead when no sprite is
 * assigned.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class SimpleScaler : MonoBehaviour {
	public float m_fScaleToX = 0f;
	public float m_fScaleToY = 0f;
	public float m_fDuration = 0.2f;
    public SpriteRenderer m_sprTarget;
    public Image m_imgTarget;
    IEnumerator Start () {
		yield return new WaitForSeconds (Random.Range (0.1f, 0.3f));
        if (null != m_sprTarget) {
            m_sprTarget.transform.DOScaleX (m_fScaleToX, m_fDuration).SetLoops (-1, LoopType.Yoyo);
            m_sprTarget.transform.DOScaleY (m_fScaleToY, m_fDuration).SetLoops (-1, LoopType.Yoyo);
        } else {
			m_imgTarget.transform.DOScaleX(m_fScaleToX, m_fDuration).SetLoops (-1, LoopType.Yoyo);
			m_imgTarget.transform.DOScaleY(m_fScaleToY, m_fDuration).SetLoops (-1, LoopType.Yoyo);
		}
	}
}
